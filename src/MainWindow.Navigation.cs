/*
 * Wires each tab's WebView2 events to the window's state. When a navigation starts, the code
 * resets password-fill readiness, drops a saved login for another origin, and works out whether
 * the tab shows home, search results or an ordinary page. When it completes, the code records
 * http/https pages in history, capped at 500, and starts news refresh, search loading, automatic
 * sign-in and preview capture. Web messages from the active tab drive search or news actions.
 * Downloads are redirected to a unique path, put at the front of the shared list (capped at 100),
 * and tracked through dispatcher-marshaled events.
 */
using System.IO;
using System.Windows;

namespace BrinoLio;

public partial class MainWindow
{
    private void ConfigureView(BrowserTab tab)
    {
        // Reads CoreWebView2 at once, so it must already be initialized before this is called.
        var core = tab.View.CoreWebView2;
        tab.View.AcceleratorKeyPressed += (_, args) => ForwardBrowserShortcut(tab, args);
        core.Settings.IsStatusBarEnabled = false;
        core.Settings.AreDevToolsEnabled = true;

        core.NavigationStarting += (_, args) =>
        {
            // Keeps the id so that only this navigation's completion can mark the page ready for
            // password filling.
            tab.PasswordNavigationId = args.NavigationId;
            tab.PasswordPageReady = false;
            tab.Host.ClosePasswordSuggestions();
            // A saved login is discarded once the tab navigates to a different origin.
            if (tab.LoginUsername is { } login && login.Origin != PasswordVault.SiteOrigin(args.Uri))
                tab.LoginUsername = null;
            if (!args.Uri.Equals("about:blank", StringComparison.OrdinalIgnoreCase) &&
                !args.Uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                tab.IsHome = false;
            // A data: navigation on a non-home tab that has a previous query brings the search
            // page back with that query.
            if (args.Uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && !tab.IsHome && tab.LastSearchQuery != null)
            {
                tab.SearchQuery = tab.LastSearchQuery;
                tab.SearchPageVisible = true;
            }
            else if (IsSearchResultsUrl(args.Uri))
            {
                // Keeps the previous query when the URL carries none.
                tab.SearchQuery = ReadQuery(args.Uri) ?? tab.SearchQuery;
                tab.SearchCategory = SearchCategoryFromUrl(args.Uri);
                tab.SearchPageVisible = false;
            }
            else if (!args.Uri.Equals("about:blank", StringComparison.OrdinalIgnoreCase))
            {
                tab.SearchPageVisible = false;
            }
            var host = tab.Host;
            if (host.activeTab == tab) host.UpdateToolbar();
            if (host.activeTab == tab && !tab.IsHome) host.StatusText.Text = args.Uri;
        };
        core.NavigationCompleted += (_, args) =>
        {
            // Completions of older navigations leave readiness unchanged.
            if (tab.PasswordNavigationId == args.NavigationId)
                tab.PasswordPageReady = args.IsSuccess;
            var host = tab.Host;
            // Automatic sign-in runs only for the active tab while the window is active.
            if (args.IsSuccess && host.activeTab == tab && host.IsActive)
                _ = host.TryAutomaticSignInAsync(tab, args.NavigationId);
            if (!tab.IsHome && args.IsSuccess && tab.View.Source is { Scheme: "http" or "https" } source)
            {
                var url = source.ToString();
                var title = string.IsNullOrWhiteSpace(core.DocumentTitle) ? source.Host : core.DocumentTitle;
                // Removing the URL before inserting it at index 0 moves a revisited page to the
                // front instead of duplicating it. The list is then trimmed to 500 entries.
                host.settings.History.RemoveAll(page => page.Url == url);
                host.settings.History.Insert(0, new SavedPage { Url = url, Title = title });
                if (host.settings.History.Count > 500) host.settings.History.RemoveRange(500, host.settings.History.Count - 500);
                host.SaveSettings();
            }
            if (host.activeTab == tab)
            {
                host.StatusText.Text = "";
                host.UpdateToolbar();
            }
            if (tab.IsHome && args.IsSuccess) _ = host.RefreshNewsAsync(tab);
            else if (tab.SearchPageVisible && args.IsSuccess && tab.SearchQuery != null)
                _ = host.LoadSearchResultsAsync(tab, 1);
            if (args.IsSuccess) _ = host.CapturePreviewLaterAsync(tab);
        };
        core.DocumentTitleChanged += (_, _) =>
        {
            var host = tab.Host;
            tab.Title = tab.IsHome || string.IsNullOrWhiteSpace(core.DocumentTitle) ? host.T(Strings.NewTab) : core.DocumentTitle;
            host.RenderTabs();
            if (host.activeTab == tab) host.Title = tab.Title + " · PribeRo Browser";
        };
        core.HistoryChanged += (_, _) => { if (tab.Host.activeTab == tab) tab.Host.UpdateToolbar(); };
        core.SourceChanged += (_, _) => { if (tab.Host.activeTab == tab) tab.Host.UpdateToolbar(); };

        core.NewWindowRequested += (_, args) =>
        {
            // Marking the event handled stops WebView2 from opening its own window. The URL opens
            // in a new tab instead, or a blank tab when the URL is empty.
            args.Handled = true;
            _ = tab.Host.AddTabAsync(string.IsNullOrWhiteSpace(args.Uri) ? null : args.Uri);
        };

        core.WebMessageReceived += (_, args) =>
        {
            var host = tab.Host;
            // Messages from background tabs are ignored.
            if (tab != host.activeTab) return;
            var message = args.TryGetWebMessageAsString();
            if (tab.SearchPageVisible && tab.SearchQuery != null)
            {
                // The slices drop the prefixes: 7 characters for "search:", 9 for "category:" and
                // 5 for "open:".
                if (message.StartsWith("search:", StringComparison.Ordinal))
                    host.NavigateSearch(message[7..]);
                else if (message.StartsWith("category:", StringComparison.Ordinal) &&
                         message[9..] is "all" or "shopping" or "images" or "videos")
                {
                    tab.SearchCategory = message[9..];
                    _ = host.LoadSearchResultsAsync(tab, 1);
                }
                else if (message == "more")
                {
                    _ = host.LoadSearchResultsAsync(tab, tab.SearchPage + 1);
                }
                else if (message.StartsWith("open:", StringComparison.Ordinal) &&
                         Uri.TryCreate(message[5..], UriKind.Absolute, out var uri) &&
                         uri.Scheme is "http" or "https")
                {
                    tab.SearchPageVisible = false;
                    tab.View.CoreWebView2.Navigate(uri.ToString());
                }
                return;
            }
            // The remaining messages are handled only on the home page.
            if (!tab.IsHome) return;
            if (message.StartsWith("city:", StringComparison.Ordinal))
            {
                host.settings.NewsCity = message[5..].Trim();
                host.SaveSettings();
                _ = host.RefreshNewsAsync(tab);
            }
            else if (message == "refreshnews")
            {
                _ = host.RefreshNewsAsync(tab);
            }
            else if (message.StartsWith("search:", StringComparison.Ordinal))
            {
                host.NavigateSearch(message[7..]);
            }
        };

        core.DownloadStarting += (_, args) =>
        {
            var host = tab.Host;
            // Only the suggested file name is kept. A blank name falls back to "download".
            var original = Path.GetFileName(args.ResultFilePath); if (string.IsNullOrWhiteSpace(original)) original = "download";
            var path = UniqueDownloadPath(original);
            // Setting Handled suppresses WebView2's own download UI, and the file goes to the
            // unique path.
            args.ResultFilePath = path; args.Handled = true;
            var operation = args.DownloadOperation;
            var entry = new DownloadEntry { Path = path, Url = operation.Uri, Operation = operation, TotalBytes = (long)Math.Min(operation.TotalBytesToReceive ?? 0, (ulong)long.MaxValue), LastSpeedSampleAt = DateTime.UtcNow };
            host.downloads.Insert(0, entry);
            host.hasNewDownloads = true;
            // The list keeps the 100 newest entries and drops the rest.
            if (host.downloads.Count > 100) host.downloads.RemoveRange(100, host.downloads.Count - 100);
            // Handlers are marshaled to the UI thread. State changes pass force = true, so they
            // always redraw and save.
            operation.BytesReceivedChanged += (_, _) => host.Dispatcher.BeginInvoke(() => host.UpdateDownload(entry));
            operation.StateChanged += (_, _) => host.Dispatcher.BeginInvoke(() => host.UpdateDownload(entry, true));
            host.SaveDownloads(); host.UpdateDownloadsButton(); host.RenderDownloads();
            host.DownloadsPopup.IsOpen = true;
            host.StatusText.Text = DownloadLocale.Get(host.settings.Language, 0) + ": " + Path.GetFileName(path);
        };
    }
}
