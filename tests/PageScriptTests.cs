using System.Diagnostics;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BrinoLio.Tests;

/// <summary>
/// Runs the built pages' own scripts in headless Chromium, the engine inside WebView2. The page
/// gets a stand-in for window.chrome.webview.postMessage that records what is posted, then the
/// steps in <c>act</c>, whose return value comes back as JSON.
/// </summary>
public class PageScriptTests
{
    [Fact]
    public void SearchPageMoreAndResultClicksKeepTheResults()
    {
        var result = Run(SearchPage.Build("en", "lyon weather"), """
            renderResults({page:1,results:[{url:'https://a.example/',title:'A'},{url:'https://b.example/',title:'B'}]},false);
            const seen=[];
            document.querySelector('.result-title').click();seen.push([posted.splice(0),results()]);
            document.querySelector('#more').click();seen.push([posted.splice(0),results()]);
            document.querySelector('#categories [data-category=shopping]').click();seen.push([posted.splice(0),results()]);
            return seen;
            function results(){return document.querySelectorAll('.result').length}
            """);
        Assert.Equal("""[[["open:https://a.example/"],2],[["more"],2],[["category:shopping"],0]]""", result);
    }

    [Fact]
    public void StartPageCityLineShowsTheLocalNewsLabelAsText()
    {
        var result = Run(StartPage.Build("fr", "", null, [], "Rechercher"), """
            const city=document.querySelector('#city'),input=document.querySelector('#cityinput'),seen=[];
            setNewsCity('Paris');seen.push(city.textContent);
            city.click();input.value='Lyon';input.dispatchEvent(new KeyboardEvent('keydown',{key:'Enter'}));
            seen.push(city.textContent,posted);
            return seen;
            """);
        Assert.Equal("""["Paris · Actualités locales","Lyon · Actualités locales",["city:Lyon"]]""", result);
    }

    [Fact]
    public void StartPageShowsTheShippedIcon()
    {
        var result = Run(StartPage.Build("en", "", null, [], "Search"),
            "const icon=document.querySelector('.brand img');return [icon.src.slice(0,22),icon.naturalWidth,icon.naturalHeight];");
        Assert.Equal("""["data:image/png;base64,",48,48]""", result);
    }

    private static string Run(string html, string act)
    {
        var folder = Directory.CreateTempSubdirectory("BrinoLio.Page-").FullName;
        var page = Path.Combine(folder, "page.html");
        File.WriteAllText(page, html.Replace("</body></html>", $$"""
            <pre id="test-result"></pre><script>
            const posted=[];window.chrome=window.chrome||{};window.chrome.webview={postMessage:value=>posted.push(value)};
            addEventListener('load',()=>{document.querySelector('#test-result').textContent=JSON.stringify((()=>{{{act}}})())});
            </script></body></html>
            """));
        var start = new ProcessStartInfo("chromium") { RedirectStandardOutput = true };
        foreach (var argument in new[] { "--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
                     "--disable-background-networking", "--disable-component-update", "--disable-sync",
                     "--user-data-dir=" + Path.Combine(folder, "profile"), "--virtual-time-budget=5000", "--dump-dom", new Uri(page).AbsoluteUri })
            start.ArgumentList.Add(argument);
        using var chromium = Process.Start(start)!;
        var dom = chromium.StandardOutput.ReadToEnd();
        chromium.WaitForExit();
        Directory.Delete(folder, true);
        var text = WebUtility.HtmlDecode(Regex.Match(dom, "<pre id=\"test-result\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value);
        return JsonSerializer.Serialize(JsonDocument.Parse(text).RootElement,
            new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }
}
