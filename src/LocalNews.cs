using System.Net.Http;
using System.Text.Json;

namespace BrinoLio;

internal sealed record NewsLocation(string City, string Country);

/// <summary>
/// Published stays the service's text; the start page parses it.
/// </summary>
internal sealed record NewsArticle(string Title, string Url, string Source, string? Thumbnail, string? Published);

/// <summary>
/// News near the user from the same service as the search page. An error status or a body of
/// another shape throws, and the caller shows an empty list.
/// </summary>
internal static class LocalNews
{
    private const string Service = "https://api.search-service.example/v1/browser/";
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(22) };

    /// <summary>
    /// The user's approximate place, read from {"city": …, "country": …}.
    /// </summary>
    public static async Task<NewsLocation> GetLocationAsync()
    {
        using var document = JsonDocument.Parse(await Client.GetStringAsync(Service + "location"));
        var root = document.RootElement;
        return new NewsLocation(root.GetProperty("city").GetString() ?? "", root.GetProperty("country").GetString() ?? "");
    }

    /// <summary>
    /// Reads {"articles": [{"title", "url", "source", "thumbnail", "published"}]}; thumbnail and
    /// published may be missing.
    /// </summary>
    public static async Task<IReadOnlyList<NewsArticle>> GetAsync(string city, string country, string language)
    {
        var address = $"{Service}news?city={Uri.EscapeDataString(city)}&country={Uri.EscapeDataString(country)}&language={Uri.EscapeDataString(language)}";
        using var document = JsonDocument.Parse(await Client.GetStringAsync(address));
        return document.RootElement.GetProperty("articles").EnumerateArray().Select(article => new NewsArticle(
            article.GetProperty("title").GetString() ?? "",
            article.GetProperty("url").GetString() ?? "",
            article.GetProperty("source").GetString() ?? "",
            article.TryGetProperty("thumbnail", out var thumbnail) ? thumbnail.GetString() : null,
            article.TryGetProperty("published", out var published) ? published.GetString() : null)).ToList();
    }
}
