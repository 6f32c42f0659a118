namespace BrinoLio.Tests;

public class PageAndVaultTests
{
    [Theory]
    [InlineData("https://Example.COM/path?q=1", "https://example.com")]
    [InlineData("https://example.com:443/", "https://example.com")]
    [InlineData("https://example.com:8443/a", "https://example.com:8443")]
    [InlineData("https://[::1]:8443/", "https://[::1]:8443")]
    [InlineData("http://example.com/", null)]
    [InlineData("https://user:secret@example.com/", null)]
    [InlineData("not an address", null)]
    public void SiteOriginKeepsOnlyNormalizedHttpsOrigins(string address, string? origin) =>
        Assert.Equal(origin, PasswordVault.SiteOrigin(address));

    [Fact]
    public void StartPageEncodesTextAndDropsNonWebShortcuts()
    {
        var html = StartPage.Build("en", "<b>Town</b>", ("<i>Recent</i>", "https://recent.example/"),
            [("A&B", "https://a.example/"), ("Bad", "javascript:alert(1)")], "Search");
        Assert.Contains("&lt;b&gt;Town&lt;/b&gt;", html);
        Assert.Contains("&lt;i&gt;Recent&lt;/i&gt;", html);
        Assert.Contains("A&amp;B", html);
        Assert.DoesNotContain("<b>Town</b>", html);
        Assert.DoesNotContain("<i>Recent</i>", html);
        Assert.DoesNotContain("javascript:", html);
    }

    [Fact]
    public void SearchPageEncodesTheQuery()
    {
        var html = SearchPage.Build("en", "\"><img src=x>");
        Assert.Contains("<title>&quot;&gt;&lt;img src=x&gt;</title>", html);
        Assert.Contains("value=\"&quot;&gt;&lt;img src=x&gt;\"", html);
        Assert.DoesNotContain("<img src=x>", html);
    }
}
