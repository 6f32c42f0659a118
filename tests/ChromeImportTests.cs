using System.Diagnostics;

namespace BrinoLio.Tests;

/// <summary>
/// Bookmarks and favicons read the same Chrome profile, so these tests share one class and run
/// one after another.
/// </summary>
public class ChromeImportTests
{
    private static readonly string UserData = TestSetup.LocalData("Google", "Chrome", "User Data");

    private static void WriteProfile(string lastUsed, string profile, string barChildren)
    {
        Directory.CreateDirectory(Path.Combine(UserData, profile));
        File.WriteAllText(Path.Combine(UserData, "Local State"), $$$"""{"profile":{"last_used":"{{{lastUsed}}}"}}""");
        File.WriteAllText(Path.Combine(UserData, profile, "Bookmarks"),
            $$$$"""{"roots":{"bookmark_bar":{"children":[{{{{barChildren}}}}]}}}""");
    }

    [Fact]
    public void ReadBarJoinsFoldersKeepsWebLinksAndPicksTheLastUsedProfile()
    {
        WriteProfile("Profile 1", "Profile 1", """
            {"type":"url","name":"Top","url":"http://top.example/"},
            {"type":"folder","name":"Dev","children":[
                {"type":"folder","name":"Work","children":[{"type":"url","name":"Deep","url":"https://deep.example/a"}]},
                {"type":"url","name":"Script","url":"javascript:alert(1)"},
                {"type":"url","name":"Files","url":"ftp://files.example/"}]}
            """);
        Assert.Equal(
            [new ImportedBookmark("Top", "http://top.example/", ""), new ImportedBookmark("Deep", "https://deep.example/a", "Dev/Work")],
            ChromeBookmarks.ReadBar());

        // A last-used profile without a Bookmarks file falls back to Default.
        WriteProfile("Default", "Default", """{"type":"url","name":"Home","url":"https://home.example/"}""");
        File.WriteAllText(Path.Combine(UserData, "Local State"), """{"profile":{"last_used":"Profile 2"}}""");
        Assert.Equal([new ImportedBookmark("Home", "https://home.example/", "")], ChromeBookmarks.ReadBar());
    }

    [Fact]
    public void FaviconsAreFoundByPageThenHostPreferringTheSmallestBitmap()
    {
        WriteProfile("Profile 3", "Profile 3", """{"type":"url","name":"News","url":"https://news.example/today"}""");
        var sqlite = Process.Start(new ProcessStartInfo("sqlite3")
        {
            ArgumentList =
            {
                Path.Combine(UserData, "Profile 3", "Favicons"),
                """
                CREATE TABLE icon_mapping(id INTEGER PRIMARY KEY, page_url TEXT, icon_id INTEGER);
                CREATE TABLE favicon_bitmaps(id INTEGER PRIMARY KEY, icon_id INTEGER, image_data BLOB, width INTEGER);
                INSERT INTO icon_mapping(page_url, icon_id) VALUES ('https://news.example/today', 1), ('https://mail.example/inbox', 2);
                INSERT INTO favicon_bitmaps(icon_id, image_data, width) VALUES (1, X'090909', 32), (1, X'0102', 16), (2, X'05', 16);
                """
            }
        })!;
        sqlite.WaitForExit();
        Assert.Equal(0, sqlite.ExitCode);

        Assert.Equal([1, 2], ChromeFavicons.Find("https://news.example/today"));
        Assert.Equal([5], ChromeFavicons.Find("https://mail.example/inbox"));
        Assert.Equal([1, 2], ChromeFavicons.Find("https://news.example/sport"));
        Assert.Null(ChromeFavicons.Find("https://unknown.example/"));
    }
}
