/*
 * Builds the browser's start page as one self-contained HTML string. The page has an inlined icon,
 * a search form, up to six shortcut tiles, an optional recent-site card and a local news panel.
 * Build fills a raw-string template through chained Replace calls, taking the localized text from
 * StartLocale by index. The page reports back to the host through
 * window.chrome.webview.postMessage with "search:", "city:" and "refreshnews" messages. It also
 * exposes renderNews, setNewsLoading and setNewsCity, which the host can call once the page has
 * loaded.
 */
using System.IO;
using System.Net;
using System.Text;

namespace BrinoLio;

internal static class StartPage
{
    /// <summary>
    /// Only searchLabel, the search button text, comes from the caller rather than StartLocale.
    /// renderNews expects an array of objects with url, title and source, plus optional thumbnail
    /// and published fields, and it clears the spinner itself. Pressing Enter in the city box posts
    /// "city:" and relabels the city button at once, without waiting for the host.
    /// </summary>
    public static string Build(string language, string city, (string Title, string Url)? recent,
        IEnumerable<(string Name, string Url)> links, string searchLabel)
    {
        // The icon is looked for in an Assets folder next to the application binaries.
        string icon = Path.Combine(AppContext.BaseDirectory, "Assets", "pribero-browser.png");
        // The image is inlined as a base64 data URL so the page needs no file access. When the
        // file is missing, the img src is left empty.
        string iconUrl = File.Exists(icon) ? "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(icon)) : "";
        var shortcuts = new StringBuilder();
        // Take(6) caps the candidates before the scheme filter runs. Six links with one ftp
        // address give five tiles, and a seventh valid link is never reached.
        foreach (var item in links.Take(6))
        {
            // Relative URLs and any scheme other than http or https are skipped, so javascript: or
            // file: links never become tiles.
            if (!Uri.TryCreate(item.Url, UriKind.Absolute, out var link) || link.Scheme is not ("https" or "http")) continue;
            string host = link.Host.Replace("www.", "", StringComparison.OrdinalIgnoreCase);
            // A blank name falls back to the shortened host. The URL and the name are both
            // HTML-encoded, and HtmlEncode turns apostrophes into &#39;, so a quote in the URL
            // cannot close the single-quoted href.
            shortcuts.Append($"<a class='shortcut' href='{Html(item.Url)}'><span class='globe'>◎</span><span>{Html(string.IsNullOrWhiteSpace(item.Name) ? host : item.Name)}</span></a>");
        }
        // The card appears only for an absolute http or https URL. It shows the localized
        // "recently visited" label, the title and the host. In every other case the string is
        // empty, so __RECENT__ vanishes from the page.
        string recentHtml = recent is not null && Uri.TryCreate(recent.Value.Url, UriKind.Absolute, out var ru) && ru.Scheme is "http" or "https"
            ? $"<a class='recent' href='{Html(recent.Value.Url)}'><small>{Html(StartLocale.Get(language, 1))}</small><strong>{Html(recent.Value.Title)}</strong><span>{Html(ru.Host)}</span></a>" : "";
        // A blank city shows the language's country name instead. __CITY_JSON__ still uses the raw
        // city, so with "" and "de" the button reads "Deutschland · Lokale Nachrichten" while the
        // edit box opens empty.
        string cityName = string.IsNullOrWhiteSpace(city) ? StartLocale.Get(language, 7) : city;
        // Only the brand's trailing word changes. Languages not listed here, such as tr, de, en,
        // it and any unknown code, get "Browser".
        string identity = language switch { "az" or "uz" or "tk" => "Brauzer", "kk" or "ky" or "ru" => "Браузер", "fr" => "Navigateur", _ => "Browser" };
        // Placeholder names must never be substrings of one another, because Replace swaps every
        // occurrence. The pairs __CITY__/__CITY_JSON__ and __SEARCH__/__SEARCH_LABEL_HTML__ avoid
        // this only because the text after the shared part differs. Values going into markup are
        // HTML-encoded. The *_JSON values are serialized instead, because they land inside
        // script as string literals. renderNews fills titles and sources through textContent, so
        // news text is never parsed as HTML. __LOCALNEWS__/__LOCALNEWS_JSON__ is safe the same way.
        return """
<!doctype html><html lang="__LANG__"><head><meta charset="utf-8"><meta name="viewport" content="width=device-width,initial-scale=1">
<style>
*{box-sizing:border-box}body{margin:0;background:#f1f6fb;color:#112c41;font:15px 'Segoe UI',sans-serif;min-height:100vh}.wrap{width:min(900px,92vw);margin:0 auto;padding:42px 0 70px}.brand{display:flex;align-items:center;justify-content:center;gap:12px;font-size:37px;letter-spacing:1px;margin-bottom:36px}.brand img{width:48px;height:48px;object-fit:contain}.brand .ses{color:#071b50;font-weight:700}.brand .app{color:#003bf5;font-weight:700}.search{display:flex;align-items:center;background:#fff;border-radius:30px;padding:7px 10px 7px 22px;box-shadow:0 7px 30px #43698718}.search .icon{color:#087fc5;font-size:25px;margin-right:14px}.search input{flex:1;min-width:0;border:0;outline:0;font-size:19px;color:#102f45}.search button{border:0;border-radius:24px;background:#087fc5;color:white;padding:12px 25px;font-size:15px;cursor:pointer}.shortcuts{display:flex;justify-content:center;gap:20px;flex-wrap:wrap;margin:27px 0 30px}.shortcut{color:#112c41;text-decoration:none;display:flex;flex-direction:column;align-items:center;gap:5px;width:102px;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}.shortcut span:last-child{overflow:hidden;text-overflow:ellipsis;width:100%;text-align:center}.globe{display:grid;place-items:center;width:56px;height:56px;border-radius:18px;background:#fff;color:#087fc5;font-size:31px}.recent{background:#fff;border-radius:18px;display:flex;flex-direction:column;gap:5px;padding:17px 21px;text-decoration:none;color:#112c41;margin-bottom:28px}.recent small,.recent span{color:#617789}.recent strong{font-size:18px;white-space:nowrap;overflow:hidden;text-overflow:ellipsis}.newshead{display:flex;align-items:center;gap:9px}.newshead h2{font-size:22px;margin:0;flex:1}.refresh{border:0;background:transparent;color:#617789;font-size:24px;cursor:pointer;padding:4px 8px}.cityline{display:flex;align-items:center;gap:8px;margin:10px 0 18px;color:#617789}.cityline button{border:0;background:transparent;color:inherit;font-size:15px;cursor:pointer;padding:0}.cityline input{font:15px 'Segoe UI';border:1px solid #bdcfdf;border-radius:8px;padding:6px 9px;width:230px}.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(250px,1fr));gap:14px}.card{background:#fff;border:1px solid #d1e0eb;border-radius:15px;padding:19px;text-decoration:none;color:#112c41;min-height:132px;display:flex;flex-direction:column;justify-content:space-between}.card strong{font-size:17px;line-height:1.35}.card small{color:#617789;margin-top:12px}.empty{color:#617789;text-align:center;padding:25px}.shortcut:hover,.recent:hover,.card:hover{filter:brightness(.97)}
.card{padding:0;overflow:hidden;min-height:250px;justify-content:flex-start}.card img{display:block;width:100%;height:150px;object-fit:cover;background:#e4edf5}.card strong{display:block;padding:13px 16px 0}.card small{display:block;padding:10px 16px 15px;margin-top:auto}.refresh[disabled]{opacity:.55;cursor:wait}.refresh.loading{animation:spin 1s linear infinite}@keyframes spin{to{transform:rotate(360deg)}}
</style></head><body><main class="wrap"><div class="brand"><img src="__ICON__"><span><span class="ses">ses</span><span class="app">app</span> __IDENTITY__</span></div>
<form class="search"><span class="icon">⌕</span><input id="query" autofocus placeholder="__SEARCH__"><button>__SEARCH_LABEL_HTML__</button></form>
<div class="shortcuts">__SHORTCUTS__</div>__RECENT__
<div class="newshead"><span style="color:#087fc5;font-size:22px">⌖</span><h2>__NEWS__</h2><button class="refresh" id="refresh" title="__REFRESH__">↻</button></div>
<div class="cityline"><button id="city" title="__CHANGE_CITY__">__CITY__ · __LOCALNEWS__</button><input id="cityinput" hidden placeholder="__CHANGE_CITY__"></div><div id="news" class="cards"></div>
</main><script>
const post=v=>window.chrome.webview.postMessage(v);
document.querySelector('.search').addEventListener('submit',e=>{e.preventDefault();let q=document.querySelector('#query').value.trim();if(q)post('search:'+q)});
document.querySelector('#refresh').onclick=()=>{window.setNewsLoading(true);post('refreshnews')};
window.setNewsLoading=busy=>{let button=document.querySelector('#refresh');button.disabled=busy;button.classList.toggle('loading',busy)};
window.setNewsCity=city=>{document.querySelector('#city').textContent=city+' · '+__LOCALNEWS_JSON__};
document.querySelector('#city').onclick=()=>{let input=document.querySelector('#cityinput');input.hidden=false;input.value=__CITY_JSON__;input.focus()};
document.querySelector('#cityinput').onkeydown=e=>{if(e.key==='Enter'){post('city:'+e.target.value);e.target.hidden=true;document.querySelector('#city').textContent=e.target.value+' · '+__LOCALNEWS_JSON__}};
window.renderNews=items=>{window.setNewsLoading(false);let box=document.querySelector('#news');box.replaceChildren();if(!items.length){let p=document.createElement('p');p.className='empty';p.textContent=__EMPTY_JSON__;box.append(p);return}for(let a of items){let link=document.createElement('a');link.className='card';link.href=a.url;if(a.thumbnail){let picture=document.createElement('img');picture.src=a.thumbnail;picture.alt='';picture.loading='lazy';link.append(picture)}let title=document.createElement('strong');title.textContent=a.title;let meta=document.createElement('small');meta.textContent=a.source+(a.published?' · '+a.published:'');link.append(title,meta);box.append(link)}};
</script></body></html>
"""
            .Replace("__LANG__", Html(language)).Replace("__ICON__", iconUrl).Replace("__IDENTITY__", Html(identity))
            .Replace("__SEARCH__", Html(StartLocale.Get(language, 0))).Replace("__SEARCH_LABEL_HTML__", Html(searchLabel))
            .Replace("__SHORTCUTS__", shortcuts.ToString()).Replace("__RECENT__", recentHtml).Replace("__NEWS__", Html(StartLocale.Get(language, 2)))
            .Replace("__REFRESH__", Html(StartLocale.Get(language, 4))).Replace("__CHANGE_CITY__", Html(StartLocale.Get(language, 5)))
            .Replace("__CITY__", Html(cityName))
            .Replace("__LOCALNEWS__", Html(StartLocale.Get(language, 3))).Replace("__CITY_JSON__", System.Text.Json.JsonSerializer.Serialize(city))
            .Replace("__LOCALNEWS_JSON__", System.Text.Json.JsonSerializer.Serialize(StartLocale.Get(language, 3)))
            .Replace("__EMPTY_JSON__", System.Text.Json.JsonSerializer.Serialize(StartLocale.Get(language, 6)));
    }

    /// <summary>
    /// This is the single HTML-encoding helper, used for every value Build places into markup. It
    /// is internal, so the rest of the assembly can use it as well.
    /// </summary>
    internal static string Html(string text) => WebUtility.HtmlEncode(text);
}
