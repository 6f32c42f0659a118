/*
 * Builds the toolbar's password menu and fills saved credentials into the current page, moves tabs
 * within and between browser windows while a drag is under way, and sets up each window and its
 * first tabs. Password filling runs through WebView2 DevTools calls (frame tree, then isolated
 * world, then function call) and runs CanFillPassword again after every await, so a fill meant for
 * one page never lands on another. Tab dragging keeps one TabDrag.Current at a time: BeginTabDrag
 * creates it and captures the mouse, the preview mouse handlers forward to its Tick, and
 * MoveLiveTab moves the tab and its view between hosts. The constructor either shares another
 * window's state or loads settings and download history from disk, then opens startup tabs from
 * the Loaded handler.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace BrinoLio;

public partial class MainWindow : Window
{
    private void Passwords_Click(object sender, RoutedEventArgs e)
    {
        var menu = new ContextMenu();
        // The tab is captured when the menu opens, so later clicks act on this tab;
        // CanFillPassword rejects the action if another tab has become active since.
        var tab = activeTab;
        var origin = PasswordVault.SiteOrigin(tab?.View.Source?.AbsoluteUri);
        if (tab is not null && tab.PasswordPageReady && origin is not null)
        {
            // Remembering the navigation id lets a later click be ignored when the page has
            // navigated while the menu was open.
            var navigation = tab.PasswordNavigationId;
            menu.Items.Add(new MenuItem { Header = BookmarkHeader(origin), IsEnabled = false });
            List<PasswordVault.Account> accounts;
            try
            {
                // Only accounts whose stored origin exactly equals the page's origin are offered;
                // if the vault throws, the catch below replaces the list with a disabled failure
                // line.
                accounts = passwordVault.List().Where(account => account.Origin == origin).ToList();
                if (accounts.Count == 0)
                {
                    menu.Items.Add(new MenuItem { Header = new TextBlock { Text = P(PasswordText.NoMatch), TextWrapping = TextWrapping.Wrap }, IsEnabled = false });
                }
                foreach (var account in accounts)
                {
                    var item = new MenuItem
                    {
                        Header = new TextBlock
                        {
                            Text = account.Username.Length > 0 ? P(PasswordText.Fill) + " · " + account.Username : P(PasswordText.Fill),
                            MaxWidth = 260,
                            TextTrimming = TextTrimming.CharacterEllipsis
                        }
                    };
                    // Each item carries the tab, navigation id and account captured here;
                    // FillPasswordAsync handles its own errors, so the handler needs no try.
                    item.Click += async (_, _) => await FillPasswordAsync(tab, navigation, account);
                    menu.Items.Add(item);
                }
                var add = MenuAction(P(PasswordText.Add), "+", null);
                add.Click += (_, _) =>
                {
                    // The editor opens only if the same page is still active and unchanged, so a
                    // new password is never tied to an origin the user has left.
                    if (CanFillPassword(tab, navigation, origin)) SettingsWindow.EditPassword(this, settings.Language, passwordVault, origin, null);
                };
                menu.Items.Add(add);
            }
            catch
            {
                menu.Items.Add(new MenuItem { Header = new TextBlock { Text = P(PasswordText.Failure), TextWrapping = TextWrapping.Wrap }, IsEnabled = false });
            }
            // The separator is added only when the site-specific section above was built.
            menu.Items.Add(new Separator());
        }
        // The manage entry is always present, even when the page is not ready or has no usable
        // origin.
        var manage = MenuAction(P(PasswordText.Title), "⚿", null);
        manage.Click += (_, _) => OpenSettings("passwords");
        menu.Items.Add(manage);
        OpenBrowserMenu(menu, PasswordButton, allowHorizontalFlip: true);
    }

    /// <summary>
    /// True only if the tab is still this window's active tab and hosted here, the tab overview is
    /// hidden, the page is ready, the navigation id is unchanged and the origin still matches. For
    /// example, moving from one site to another changes the navigation id, so an old fill request
    /// returns false.
    /// </summary>
    private bool CanFillPassword(BrowserTab tab, ulong navigation, string origin)
    {
        return ReferenceEquals(activeTab, tab) && ReferenceEquals(tab.Host, this) && tabs.Contains(tab)
            && !showingTabOverview
            && tab.PasswordPageReady && tab.PasswordNavigationId == navigation
            && PasswordVault.SiteOrigin(tab.View.Source?.AbsoluteUri) == origin;
    }

    /// <summary>
    /// A failed or refused fill shows an error only if the same page is still in front; if the user
    /// switched tabs or navigated away, it fails silently.
    /// </summary>
    private async Task FillPasswordAsync(
        BrowserTab tab, ulong navigation, PasswordVault.Account account, FillMode mode = FillMode.Manual)
    {
        try
        {
            if (await TryFillPasswordAsync(tab, navigation, account, mode)) return;
        }
        catch
        {
            // The panel can close, the page can navigate, or the stored value can become unavailable while the isolated call is in flight.
        }
        if (CanFillPassword(tab, navigation, account.Origin))
        {
            SettingsWindow.ShowPasswordError(this, settings.Language, PasswordText.FillUnavailable);
        }
    }

    private async Task<bool> TryFillPasswordAsync(
        BrowserTab tab, ulong navigation, PasswordVault.Account account,
        FillMode mode = FillMode.Manual)
    {
        var origin = account.Origin;
        if (!CanFillPassword(tab, navigation, origin) || tab.View.CoreWebView2 is not { } core) return false;
        // The root of Page.getFrameTree is the top-level frame; its url and securityOrigin must
        // both reduce to the account's origin, or nothing is filled.
        using var frames = JsonDocument.Parse(await core.CallDevToolsProtocolMethodAsync("Page.getFrameTree", "{}"));
        var frame = frames.RootElement.GetProperty("frameTree").GetProperty("frame");
        if (PasswordVault.SiteOrigin(frame.GetProperty("url").GetString()) != origin
            || PasswordVault.SiteOrigin(frame.GetProperty("securityOrigin").GetString()) != origin)
        {
            return false;
        }
        // The check is run again after every await, because the tab, window or page can change
        // while a DevTools call is pending.
        if (!CanFillPassword(tab, navigation, origin)) return false;
        // Scripts in an isolated world share the page's DOM but not its JavaScript globals, so
        // page scripts cannot reach the fill function's variables.
        var worldRequest = JsonSerializer.Serialize(new
        {
            frameId = frame.GetProperty("id").GetString(),
            worldName = "BrinoLio.PasswordFill"
        });
        using var world = JsonDocument.Parse(
            await core.CallDevToolsProtocolMethodAsync("Page.createIsolatedWorld", worldRequest));
        var context = world.RootElement.GetProperty("executionContextId").GetInt32();
        // Automatic sign-in also requires this window to be the active window; manual fills skip
        // that condition.
        if (!CanFillPassword(tab, navigation, origin)
            || mode == FillMode.AutoSignIn && !IsActive)
        {
            return false;
        }
        // The password is read from the vault only after every check has passed, so an aborted
        // fill never retrieves it.
        var password = passwordVault.GetPassword(account);
        if (password is null) return false;
        // Origin, username, password and mode go in as call arguments rather than being placed in
        // the script text; returnByValue and awaitPromise make the response carry the script's
        // final resolved value.
        var request = JsonSerializer.Serialize(new
        {
            executionContextId = context,
            functionDeclaration = PasswordFillScript,
            arguments = new[]
            {
                new { value = origin },
                new { value = account.Username },
                new { value = password },
                new { value = mode.ToString() }
            },
            returnByValue = true,
            awaitPromise = true
        });
        using var response = JsonDocument.Parse(
            await core.CallDevToolsProtocolMethodAsync("Runtime.callFunctionOn", request));
        // Only a result value that is the JSON literal true counts as success; a missing result,
        // false or any other value returns false and leads to the error dialog.
        return response.RootElement.TryGetProperty("result", out var result)
            && result.TryGetProperty("value", out var filled)
            && filled.ValueKind == JsonValueKind.True;
    }

    /// <summary>
    /// Only one drag can exist at a time. It records the press point on screen, the horizontal
    /// offset inside the tab and the vertical position in the window, then captures the mouse for
    /// the window's subtree so moves outside the tab still arrive here.
    /// </summary>
    private void BeginTabDrag(BrowserTab tab, Border surface, MouseButtonEventArgs e)
    {
        if (TabDrag.Current is not null) return;
        var tabPoint = e.GetPosition(surface);
        var screenPoint = surface.PointToScreen(tabPoint);
        var windowPoint = PointFromScreen(screenPoint);
        SelectTab(tab);
        TabDrag.Current = new TabDrag(this, tab, screenPoint, tabPoint.X, windowPoint.Y);
        Mouse.Capture(this, CaptureMode.SubTree);
    }

    private void Window_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        // Only the window that started the drag forwards moves, and only while the left button is
        // held.
        if (TabDrag.Current is { Origin: var origin } drag && ReferenceEquals(origin, this)
            && e.LeftButton == MouseButtonState.Pressed)
        {
            drag.Tick();
        }
    }

    private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Release triggers one last Tick so the drag can finish, and marking the event handled
        // stops the button-up from routing on to the controls underneath.
        if (TabDrag.Current is not { Origin: var origin } drag || !ReferenceEquals(origin, this)) return;
        drag.Tick();
        e.Handled = true;
    }

    /// <summary>
    /// Counts the other tabs whose horizontal center lies left of the pointer, which gives an index
    /// in the list without the moving tab. It relies on TabStrip.Children lining up index for index
    /// with tabs. For example, other tabs centered at 50, 150 and 250 with the pointer at x=180
    /// give 2.
    /// </summary>
    private int InsertIndex(BrowserTab moving, Point screen)
    {
        var point = TabStrip.PointFromScreen(screen);
        var crossed = 0;
        for (var index = 0; index < tabs.Count; index++)
        {
            if (ReferenceEquals(tabs[index], moving)) continue;
            var element = (FrameworkElement)TabStrip.Children[index];
            var center = element.TranslatePoint(new Point(element.ActualWidth / 2, 0), TabStrip).X;
            if (point.X < center) break;
            crossed++;
        }
        return crossed;
    }

    /// <summary>
    /// Within one window it reorders the list in place. Across windows it removes the tab and its
    /// view from the source host, adds them here, and repairs the source's selection.
    /// </summary>
    private void MoveLiveTab(BrowserTab tab, int index)
    {
        var source = tab.Host;
        var sourceIndex = source.tabs.IndexOf(tab);
        if (ReferenceEquals(source, this))
        {
            // Removing first and inserting second matches InsertIndex, which already leaves the
            // moving tab out of its count.
            if (sourceIndex == index) return;
            tabs.RemoveAt(sourceIndex);
            tabs.Insert(index, tab);
            RenderTabs();
            return;
        }

        // The source's password panels are closed before the tab changes host, because a pending
        // fill checks the tab against its host.
        source.ClosePasswordPanels();
        // The previous selection is read before the tab leaves the source's list.
        var previous = TabDrag.Current?.PreviousSelection(source);
        source.tabs.RemoveAt(sourceIndex);
        source.WebHost.Children.Remove(tab.View);
        tab.Host = this;
        tabs.Insert(index, tab);
        WebHost.Children.Add(tab.View);
        SelectTab(tab);

        // An emptied source window is left with no active tab and only re-rendered.
        if (source.tabs.Count == 0)
        {
            source.activeTab = null;
            source.RenderTabs();
            return;
        }
        // If the moved tab was the source's active tab, the source selects its remembered previous
        // tab if that tab is still present, otherwise the left neighbour. From index 0 the clamp
        // gives 0, the tab that has shifted into that slot; from index 3 with 3 tabs left it gives
        // 2.
        if (ReferenceEquals(source.activeTab, tab))
        {
            source.activeTab = null;
            source.SelectTab(previous is not null && source.tabs.Contains(previous)
                ? previous : source.tabs[Math.Clamp(sourceIndex - 1, 0, source.tabs.Count - 1)]);
        }
        else
        {
            source.RenderTabs();
        }
    }

    private readonly List<BookmarkEntry> hiddenBookmarks = new();
    private readonly List<BrowserTab> tabs = new();
    private readonly Stack<string> closedTabUrls = new();
    private readonly List<DownloadEntry> downloads = new();
    /// <summary>
    /// Keys for closed-tab previews are compared ignoring case.
    /// </summary>
    private readonly Dictionary<string, BitmapSource> closedTabPreviews = new(StringComparer.OrdinalIgnoreCase);
    private BrowserSettings settings = new();
    /// <summary>
    /// Download status is refreshed every second; the update check below runs every two minutes.
    /// </summary>
    private readonly DispatcherTimer downloadStatusTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer updateTimer = new() { Interval = TimeSpan.FromMinutes(2) };

    internal MainWindow(string initialUrl = null, bool newTab = false, Point? position = null,
        MainWindow sharedState = null, bool floatingForDrag = false)
    {
        InitializeComponent();
        // A given position puts the window's top-left 90 pixels left of and 18 pixels above that
        // point, at a fixed 1050 by 720 size.
        if (position is { } point)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = point.X - 90;
            Top = point.Y - 18;
            Width = 1050;
            Height = 720;
        }
        PreviewMouseMove += Window_PreviewMouseMove;
        PreviewMouseLeftButtonUp += Window_PreviewMouseLeftButtonUp;
        downloadStatusTimer.Tick += (_, _) => UpdateDownloadStatus();
        updater.UpdateReady += HandleUpdateReady;
        updateTimer.Tick += async (_, _) => await updater.CheckAsync(false);
        // Floating windows created for a drag do not start the periodic update check.
        if (!floatingForDrag) updateTimer.Start();

        // A window opened from another one reuses that window's settings, download list and
        // WebView2 environment instead of reading them from disk.
        if (sharedState is not null)
        {
            settings = sharedState.settings;
            downloads = sharedState.downloads;
            environment = sharedState.environment;
        }
        else
        {
            Directory.CreateDirectory(DataDirectory);
            Directory.CreateDirectory(DownloadDirectory);
            // Missing or unreadable files are ignored; anything already read is kept, and the
            // defaults cover the rest.
            try
            {
                if (File.Exists(SettingsFile))
                {
                    settings = JsonSerializer.Deserialize<BrowserSettings>(File.ReadAllText(SettingsFile)) ?? new BrowserSettings();
                }
                if (File.Exists(DownloadHistoryFile))
                {
                    downloads.AddRange(JsonSerializer.Deserialize<List<DownloadEntry>>(File.ReadAllText(DownloadHistoryFile)) ?? new List<DownloadEntry>());
                }
                // Downloads still recorded as in progress in the loaded history are marked
                // Interrupted.
                foreach (var entry in downloads.Where(item => item.State == "InProgress"))
                {
                    entry.State = "Interrupted";
                }
            }
            catch
            {
            }
        }

        // An unknown language code falls back to the system language; a stored "Google" search
        // engine is replaced below.
        if (!Locale.Languages.Any(item => item.Code == settings.Language))
        {
            settings.Language = Locale.SystemLanguage;
        }
        if (settings.SearchEngine == "Google")
        {
            settings.SearchEngine = "PribeRo";
        }
        // Without force, the import runs only while ChromeBookmarksImported is false.
        ImportChromeBookmarks(false);

        if (!floatingForDrag)
        {
            Loaded += async (_, _) =>
            {
                // startingTabs keeps startup from running twice if Loaded fires again before any
                // tab exists.
                if (tabs.Count != 0 || startingTabs) return;
                startingTabs = true;
                _ = updater.CheckAsync(false);
                try
                {
                    // A shared environment is reused; otherwise one is created with its user data
                    // folder in Profile under DataDirectory.
                    environment ??= await CoreWebView2Environment.CreateAsync(null, Path.Combine(DataDirectory, "Profile"), null);
                    // The order of precedence is an explicit URL, then the new-tab request or
                    // setting, then specific pages (only http/https, at most 10), then restored
                    // tabs (http, https or pribero-search, at most 12). An empty result at any
                    // level opens the home page.
                    if (initialUrl is not null)
                    {
                        await AddTabAsync(initialUrl);
                        return;
                    }
                    if (newTab || settings.StartupMode == "newTab")
                    {
                        await AddTabAsync(null);
                        return;
                    }
                    if (settings.StartupMode == "specific")
                    {
                        var startupPages = settings.StartupPages
                            .Where(page => Uri.TryCreate(page, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https")
                            .Take(10)
                            .ToList();
                        if (startupPages.Count == 0)
                        {
                            await AddTabAsync(null);
                            return;
                        }
                        foreach (var url in startupPages)
                        {
                            await AddTabAsync(url);
                        }
                        return;
                    }
                    var savedTabs = settings.OpenTabs?
                        .Where(page => Uri.TryCreate(page.Url, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" or "pribero-search")
                        .Take(12)
                        .ToList() ?? new List<SavedPage>();
                    if (savedTabs.Count == 0)
                    {
                        await AddTabAsync(null);
                        return;
                    }
                    foreach (var saved in savedTabs)
                    {
                        await AddTabAsync(saved.Url);
                    }
                    if (tabs.Count > 0)
                    {
                        // The saved active index is clamped; for example, index 7 with 5 restored
                        // tabs selects the fifth.
                        SelectTab(tabs[Math.Clamp(settings.ActiveTabIndex, 0, tabs.Count - 1)]);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during startup, including one rethrown by AddTabAsync, ends in a
                    // single error dialog.
                    MessageBox.Show(T(19) + "\n\n" + ex.Message, "PribeRo Browser", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
        }
        ApplyLanguage();
        // If an update was already ready before this window existed, its notice is shown straight
        // away.
        if (updater.IsReady)
        {
            StatusText.Text = UpdateLocale.Get(settings.Language);
        }
    }

    private void HandleUpdateReady()
    {
        // The status text is set through the window's Dispatcher, so the event can be raised from
        // any thread.
        Dispatcher.BeginInvoke(new Action(() => StatusText.Text = UpdateLocale.Get(settings.Language)));
    }

    internal void OpenBrowserWindow(string url = null, Point? position = null)
    {
        // The new window shares this window's state, and it opens a new tab when no URL is given.
        new MainWindow(url, true, position, this).Show();
    }

    /// <summary>
    /// Returns how many bookmarks were added. URLs are compared ignoring case, both with existing
    /// bookmarks and within the imported batch. An empty import or a failure returns 0 without
    /// setting the imported flag, so a later call tries again.
    /// </summary>
    private int ImportChromeBookmarks(bool force = false)
    {
        if (settings.ChromeBookmarksImported && !force) return 0;
        try
        {
            var imported = ChromeBookmarks.ReadBar();
            if (imported.Count == 0) return 0;
            var known = new HashSet<string>(settings.Bookmarks.Select(page => page.Url), StringComparer.OrdinalIgnoreCase);
            var added = 0;
            foreach (var bookmark in imported)
            {
                if (!known.Add(bookmark.Url)) continue;
                settings.Bookmarks.Add(new SavedPage { Title = bookmark.Title, Url = bookmark.Url, Folder = bookmark.Folder });
                added++;
            }
            settings.ChromeBookmarksImported = true;
            SaveSettings();
            return added;
        }
        catch
        {
            return 0;
        }
    }

    private string T(int key) => Locale.Get(settings.Language, key);

    private string P(PasswordText text) => PasswordLocale.Get(settings.Language, text);

    /// <summary>
    /// Home tabs are reloaded because their HTML is built in the current language; the re-render
    /// calls at the end refresh the other localized text.
    /// </summary>
    private void ApplyLanguage()
    {
        AddTabButton.ToolTip = T(Strings.NewTab);
        AddressBox.ToolTip = T(1);
        BackButton.ToolTip = T(2);
        ForwardButton.ToolTip = T(3);
        ReloadButton.ToolTip = T(4);
        HomeButton.ToolTip = T(5);
        DownloadsButton.ToolTip = T(10);
        AutomationProperties.SetName(DownloadsButton, T(10));
        DownloadsPanelTitle.Text = T(10);
        DownloadsFolderButton.Content = T(20);
        MenuButton.ToolTip = MenuLocale.Get(settings.Language, 7);
        BookmarkOverflow.ToolTip = T(8);
        AutomationProperties.SetName(BookmarkOverflow, T(8));
        PasswordButton.ToolTip = PasswordLocale.Get(settings.Language, PasswordText.Title);
        AutomationProperties.SetName(PasswordButton, (string)PasswordButton.ToolTip);
        TabOverviewButton.ToolTip = BrowserExtraLocale.Get(settings.Language, 5);
        TabSearchBox.ToolTip = BrowserExtraLocale.Get(settings.Language, 4);
        TabSearchPlaceholder.Text = BrowserExtraLocale.Get(settings.Language, 4);
        TabOverviewTitle.Text = $"{tabs.Count} {BrowserExtraLocale.Get(settings.Language, 5)}";
        RecentTabsTitle.Text = BrowserExtraLocale.Get(settings.Language, 6);
        AllCategoryButton.Content = BrowserExtraLocale.Get(settings.Language, 0);
        ShoppingCategoryButton.Content = BrowserExtraLocale.Get(settings.Language, 1);
        ImagesCategoryButton.Content = BrowserExtraLocale.Get(settings.Language, 2);
        VideosCategoryButton.Content = BrowserExtraLocale.Get(settings.Language, 3);
        UpdateToolbar();
        foreach (var homeTab in tabs.Where(tab => tab.IsHome))
        {
            homeTab.View.NavigateToString(HomeHtml());
        }
        RenderTabs();
        RenderBookmarks();
        RenderTabOverview();
        RenderDownloads();
        UpdateDownloadsButton();
    }

    private void SaveSettings()
    {
        try
        {
            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            // The settings are written to a temporary file and then moved over the real one, so a
            // failed write leaves the old file in place; errors are ignored.
            File.WriteAllText(SettingsFile + ".tmp", json);
            File.Move(SettingsFile + ".tmp", SettingsFile, true);
        }
        catch
        {
        }
    }

    private async Task<BrowserTab> AddTabAsync(string target = null)
    {
        // Returns null until a WebView2 environment exists.
        if (environment is null) return null;
        var view = new LiveWebView { Visibility = Visibility.Collapsed };
        var searchResults = target is not null && IsSearchResultsUrl(target);
        var tab = new BrowserTab
        {
            Host = this,
            View = view,
            IsHome = target is null,
            Title = T(Strings.NewTab),
            SearchQuery = searchResults ? ReadQuery(target) : null,
            LastSearchQuery = searchResults ? ReadQuery(target) : null,
            SearchCategory = searchResults ? SearchCategoryFromUrl(target) : "all",
            SearchPageVisible = searchResults
        };
        // The tab is listed and selected before its WebView finishes initializing, so the strip
        // shows it at once.
        tabs.Add(tab);
        WebHost.Children.Add(view);
        SelectTab(tab);
        try
        {
            await view.EnsureCoreWebView2Async(environment);
            ConfigureView(tab);
            await InstallPasswordEventsAsync(tab);
            // The tab opens the home page when no target is given, the built search page for a
            // search-results URL with a query, and otherwise navigates to the target directly.
            if (target is null)
            {
                view.NavigateToString(HomeHtml());
            }
            else if (tab.SearchPageVisible && tab.SearchQuery is { } query)
            {
                view.NavigateToString(SearchPage.Build(settings.Language, query));
            }
            else
            {
                view.CoreWebView2.Navigate(target);
            }
            RenderTabs();
            return tab;
        }
        catch
        {
            // If initialization or navigation setup fails, the tab and its view are removed and
            // disposed, and the exception is passed on to the caller.
            tabs.Remove(tab);
            WebHost.Children.Remove(view);
            view.Dispose();
            RenderTabs();
            throw;
        }
    }
}
