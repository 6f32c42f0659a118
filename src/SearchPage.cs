/*
 * Builds a complete localized search results page as one HTML string, whose script talks to the
 * hosting WebView2 through window.chrome.webview.postMessage. The page posts "search:" plus the
 * trimmed non-empty query, "category:" plus a category name, "more", and "open:" plus a result
 * URL. The host drives the page back through window.setCategory, window.searchError and
 * window.renderResults. Host text reaches the markup either HTML-encoded by H at build time or
 * through textContent in the script. Localized script labels are embedded as JSON string literals.
 */
using System.Net;
using System.Text.Json;

namespace BrinoLio;
/// <summary>
/// A category click first resets the page locally through setCategory, which clears the results,
/// shows the loading label and hides the more button, and only then posts the category. The host's
/// later renderResults call therefore fills an empty list, and a failure reported through
/// searchError replaces the loading label with the error text. Result links never navigate by
/// themselves: the click handler cancels the default action and posts the URL to the host instead.
/// </summary>
internal static class SearchPage
{
    /// <summary>
    /// In this $$ raw string, {{...}} is interpolation and single braces are literal CSS or script.
    /// The closing brace of the narrow-screen media query is written as {{"}"}} because two literal
    /// braces in a row would be taken as a delimiter. renderResults skips rows whose url is not
    /// http or https or does not parse. It shows thumbnails only over https and outside the all
    /// category, and shows the more button while rows arrived and page is under 10. A response with
    /// page 3 and two rows shows it; page 10 hides it. The empty label appears only when neither
    /// old nor new cards exist.
    /// </summary>
    public static string Build(string language,string query)=>$$"""
<!doctype html><html lang="{{H(language)}}"><head><meta charset="utf-8"><meta name="viewport" content="width=device-width,initial-scale=1">
<title>{{H(query)}}</title>
<style>
*{box-sizing:border-box}
:root{--left:clamp(24px,9vw,176px);--blue:#087fc5}
body{margin:0;background:#fff;color:#202124;font:14px Arial,'Segoe UI',sans-serif}
.masthead{display:flex;align-items:center;gap:30px;padding:23px 30px 20px;border-bottom:1px solid #e0e3e7;background:#fff}
.brand{flex:none;font-size:29px;font-weight:750;letter-spacing:-1.4px;color:#0d2b45;white-space:nowrap}.brand b{color:#087fc5}
.search{display:flex;align-items:center;width:min(850px,calc(100vw - 235px));height:50px;border:1px solid #dfe1e5;border-radius:26px;background:#fff;box-shadow:0 2px 7px #20212413;padding:0 9px 0 20px}
.search:focus-within,.search:hover{box-shadow:0 2px 9px #20212425}
.search input{flex:1;min-width:0;border:0;outline:0;color:#202124;font:17px Arial,'Segoe UI',sans-serif}
.search button{width:43px;height:40px;border:0;border-left:1px solid #e0e3e7;background:#fff;color:var(--blue);font-size:26px;cursor:pointer}
.categories{display:flex;gap:7px;overflow:auto;margin:0 0 0 var(--left);width:min(720px,calc(100vw - var(--left) - 24px));border-bottom:1px solid #dadce0}
.categories button{background:none;border:0;border-bottom:3px solid transparent;color:#5f6368;font:14px Arial,'Segoe UI',sans-serif;padding:17px 18px 14px;cursor:pointer;white-space:nowrap}
.categories button.active{color:var(--blue);border-color:var(--blue);font-weight:600}
.results-wrap{margin:24px 0 70px var(--left);width:min(720px,calc(100vw - var(--left) - 24px))}
.results{display:block}.result{padding:14px 0 20px;max-width:700px}.result+.result{margin-top:2px}
.source{display:flex;align-items:center;gap:10px;min-width:0;margin-bottom:5px;color:#202124}
.site-icon{display:grid;place-items:center;flex:none;width:28px;height:28px;border:1px solid #e0e3e7;border-radius:50%;background:#f1f6fb;color:#087fc5;font-size:13px;font-weight:700}
.site-info{min-width:0}.site-name{font-size:13px;line-height:16px}.site-url{font-size:11px;line-height:15px;color:#5f6368;overflow:hidden;text-overflow:ellipsis;white-space:nowrap;max-width:610px}
.result-title{display:block;color:#1a0dab;text-decoration:none;font-size:20px;line-height:1.35;margin:6px 0 3px}.result-title:hover{text-decoration:underline}
.result p{margin:0;color:#4d5156;font-size:14px;line-height:1.55;overflow-wrap:anywhere}
.result .price{color:#137333;font-size:15px;font-weight:700;margin-top:7px}
.result img{display:none;width:116px;height:86px;object-fit:cover;border-radius:8px;background:#eef3f7}
.results.videos .result,.results.shopping .result{position:relative;min-height:110px}
.results.videos .result.has-image,.results.shopping .result.has-image{padding-left:134px}
.results.videos .result img,.results.shopping .result img{display:block;position:absolute;left:0;top:16px}
body[data-category=images] .results-wrap{width:min(1120px,calc(100vw - var(--left) - 24px))}
.results.images{display:grid;grid-template-columns:repeat(auto-fill,minmax(190px,1fr));gap:14px}
.images .result{border:1px solid #dadce0;border-radius:12px;padding:9px;min-width:0;margin:0}.images .result img{display:block;width:100%;height:155px;margin-bottom:8px}.images .result .source{margin:0}.images .site-icon,.images .site-url,.images .result p{display:none}.images .result-title{font-size:14px;white-space:nowrap;overflow:hidden;text-overflow:ellipsis}
.state{color:#5f6368;padding:18px 0}.more{display:none;margin:22px 0;border:1px solid #dadce0;border-radius:24px;background:#fff;color:var(--blue);padding:11px 25px;font:14px Arial,'Segoe UI',sans-serif;cursor:pointer}.more.show{display:block}
@media(max-width:760px){:root{--left:18px}.masthead{gap:14px;padding:16px 18px}.brand{font-size:22px}.search{width:auto;flex:1;height:44px}.search input{font-size:15px}.categories{width:calc(100vw - 36px)}.results-wrap{width:calc(100vw - 36px)}{{"}"}}
</style></head><body data-category="all">
<header class="masthead"><div class="brand">ses<b>app</b></div>
<form class="search" id="search"><input id="query" value="{{H(query)}}" placeholder="{{H(SearchPageLocale.Get(language,0))}}"><button aria-label="{{H(Locale.Get(language,22))}}">⌕</button></form></header>
<nav class="categories" id="categories">
  <button data-category="all" class="active">{{H(BrowserExtraLocale.Get(language,0))}}</button>
  <button data-category="shopping">{{H(BrowserExtraLocale.Get(language,1))}}</button>
  <button data-category="images">{{H(BrowserExtraLocale.Get(language,2))}}</button>
  <button data-category="videos">{{H(BrowserExtraLocale.Get(language,3))}}</button>
</nav><main class="results-wrap">
<div class="state" id="state">{{H(SearchPageLocale.Get(language,1))}}</div><div class="results" id="results"></div>
<button class="more" id="more">{{H(SearchPageLocale.Get(language,3))}}</button>
</main><script>
const post=value=>window.chrome.webview.postMessage(value);
const labels={empty:{{JsonSerializer.Serialize(SearchPageLocale.Get(language,2))}},error:{{JsonSerializer.Serialize(SearchPageLocale.Get(language,4))}},loading:{{JsonSerializer.Serialize(SearchPageLocale.Get(language,1))}}};
let category='all',page=0;
document.querySelector('#search').addEventListener('submit',e=>{e.preventDefault();const q=document.querySelector('#query').value.trim();if(q)post('search:'+q)});
document.querySelectorAll('#categories [data-category]').forEach(button=>button.onclick=()=>{window.setCategory(button.dataset.category);post('category:'+button.dataset.category)});
document.querySelector('#more').onclick=()=>post('more');
window.setCategory=value=>{category=value;page=0;document.body.dataset.category=value;document.querySelectorAll('[data-category]').forEach(button=>button.classList.toggle('active',button.dataset.category===value));document.querySelector('#results').replaceChildren();document.querySelector('#results').className='results '+value;document.querySelector('#state').textContent=labels.loading;document.querySelector('#more').classList.remove('show')};
window.searchError=()=>{document.querySelector('#state').textContent=labels.error;document.querySelector('#more').classList.remove('show')};
window.renderResults=(response,append)=>{
  const box=document.querySelector('#results');if(!append)box.replaceChildren();
  const rows=Array.isArray(response.results)?response.results:[];page=response.page||1;
  document.querySelector('#state').textContent=box.children.length||rows.length?'':labels.empty;
  for(const row of rows){if(!/^https?:\/\//i.test(row.url||''))continue;
    let target;try{target=new URL(row.url)}catch{continue}
    const host=target.hostname.replace(/^www\./,'');
    const card=document.createElement('article');card.className='result';
    const source=document.createElement('div');source.className='source';
    const icon=document.createElement('span');icon.className='site-icon';icon.textContent=host.charAt(0).toUpperCase();
    const site=document.createElement('div');site.className='site-info';
    const name=document.createElement('div');name.className='site-name';name.textContent=host;
    const address=document.createElement('div');address.className='site-url';address.textContent=target.host+target.pathname;
    site.append(name,address);source.append(icon,site);
    const title=document.createElement('a');title.className='result-title';title.href=row.url;title.textContent=row.title||row.url;
    title.onclick=e=>{e.preventDefault();post('open:'+row.url)};
    const snippet=document.createElement('p');snippet.textContent=row.snippet||'';
    const picture=row.thumbnail||row.imageUrl;
    if(picture&&/^https:\/\//i.test(picture)&&category!=='all'){
      const img=document.createElement('img');img.src=picture;img.loading='lazy';img.alt='';card.classList.add('has-image');card.append(img)}
    card.append(source,title,snippet);
    if(row.price!=null){const price=document.createElement('div');price.className='price';price.textContent=(row.currency||'')+' '+row.price;card.append(price)}
    box.append(card)}
  document.querySelector('#more').classList.toggle('show',rows.length>0&&page<10);
};
</script></body></html>
""";
    /// <summary>
    /// Uses WebUtility.HtmlEncode, which escapes quotes as well as angle brackets and ampersands,
    /// so language, query and locale values stay within their double-quoted attributes and the
    /// title element.
    /// </summary>
    internal static string H(string value)=>WebUtility.HtmlEncode(value);
}
