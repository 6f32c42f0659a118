/*
 * Builds and maintains the browser's tab chrome: the tab strip, the tab overview with live and
 * recently closed cards, toolbar state, bookmark menu items, download helpers and the in-tab
 * search results page. SelectTab, CloseTab and ShowTabOverview change which WebView is visible and
 * then call RenderTabs and UpdateToolbar to redraw from the shared tabs list and activeTab.
 * Preview bitmaps are captured only while a tab's view is visible, so callers capture before
 * hiding a view. Search loading uses a per-tab request counter so that a newer request always
 * supersedes an older one still in flight.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Web.WebView2.Core;
using Path = System.Windows.Shapes.Path;
namespace BrinoLio;
public partial class MainWindow : Window
{
    /// <summary>
    /// Draws the path on a 24×24 canvas and scales it into an 18×18 box, so path data must use
    /// 24-unit coordinates.
    /// </summary>
    private static Viewbox DownloadActionIcon(string data)
    {
        var canvas = new Canvas { Width = 24, Height = 24 };
        canvas.Children.Add(new Path
        {
            Data = Geometry.Parse(data),
            Stroke = new SolidColorBrush(Color.FromRgb(69, 96, 113)),
            StrokeThickness = 1.8,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round
        });
        return new Viewbox { Width = 18, Height = 18, Child = canvas };
    }

    /// <summary>
    /// Uses 1024-based units with at most one decimal, e.g. 1536 gives 1.5 KB and 5242880 gives 5
    /// MB.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024d:0.#} KB";
        return $"{bytes / (1024d * 1024d):0.#} MB";
    }

    /// <summary>
    /// Opens the file with its associated program through the shell, and does nothing if it no
    /// longer exists.
    /// </summary>
    private static void OpenDownloadedFile(string path)
    {
        if (File.Exists(path)) Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }

    private static void ShowDownloadInFolder(string path)
    {
        if (File.Exists(path)) Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
    }

    /// <summary>
    /// Fetches one page (1 to 10) of results and hands the raw JSON to the page script, appending
    /// when page is above 1. A later page is dropped while a load is running, but page 1 always
    /// proceeds and supersedes older requests through SearchRequestId.
    /// </summary>
    private async Task LoadSearchResultsAsync(BrowserTab tab, int page)
    {
        var query = tab.SearchQuery;
        // Pages above 1 are skipped while loading so repeated load-more calls cannot overlap.
        if (query is null || page is < 1 or > 10 || (page > 1 && tab.SearchLoading)) return;
        var category = tab.SearchCategory;
        // Each call takes a new id, and later checks compare against it to spot that a newer
        // request has started.
        var requestId = ++tab.SearchRequestId;
        tab.SearchLoading = true;
        try
        {
            try
            {
                if (page == 1) await tab.View.CoreWebView2.ExecuteScriptAsync($"window.setCategory({JsonSerializer.Serialize(category)})");
                var engine = settings.SearchEngine switch { "DuckDuckGo" => "duckduckgo", "Brave" => "brave", _ => "bing" };
                var endpoint = $"https://api.search-service.example/v1/browser/search?q={Uri.EscapeDataString(query)}&language={Uri.EscapeDataString(settings.Language)}&page={page}&engine={engine}&category={category}";
                var json = await SearchClient.GetStringAsync(endpoint);
                // The tab may have closed, left the search page or changed query or category
                // during the fetch, so stale responses are dropped silently.
                if (!tab.Host.tabs.Contains(tab) || !tab.SearchPageVisible || tab.SearchQuery != query || tab.SearchCategory != category || tab.SearchRequestId != requestId) return;
                using var document = JsonDocument.Parse(json);
                // Parsing only validates that a results array exists; a missing one is routed to
                // the error display below.
                if (!document.RootElement.TryGetProperty("results", out var results) || results.ValueKind != JsonValueKind.Array) throw new InvalidDataException();
                tab.SearchPage = page;
                // The JSON is serialized as a JavaScript string literal and parsed in the page, so
                // it cannot break out of the script.
                await tab.View.CoreWebView2.ExecuteScriptAsync($"window.renderResults(JSON.parse({JsonSerializer.Serialize(json)}), {(page > 1 ? "true" : "false")})");
            }
            catch
            {
                // Only the current request on a live, visible search page may show the error.
                if (tab.Host.tabs.Contains(tab) && tab.SearchPageVisible && tab.SearchRequestId == requestId)
                    await tab.View.CoreWebView2.ExecuteScriptAsync("window.searchError()");
            }
        }
        finally { if (tab.SearchRequestId == requestId) tab.SearchLoading = false; }
    }
    /// <summary>
    /// Switches the visible WebView and redraws the chrome. The outgoing tab's preview capture is
    /// started before views are hidden, because the capture checks visibility synchronously before
    /// its first await.
    /// </summary>
    private void SelectTab(BrowserTab tab)
    {
        if (activeTab != tab) ClosePasswordPanels();
        if (activeTab is { } current && current != tab && current.View.Visibility == Visibility.Visible)
            _ = CapturePreviewAsync(current);
        activeTab = tab;
        showingTabOverview = false;
        TabOverview.Visibility = Visibility.Collapsed;
        foreach (var item in tabs) item.View.Visibility = item == tab ? Visibility.Visible : Visibility.Collapsed;
        Title = $"{tab.Title} · PribeRo Browser";
        RenderTabs();
        UpdateToolbar();
    }
    /// <summary>
    /// Rebuilds every tab surface from scratch on each call; the event closures capture each tab
    /// object, not an index.
    /// </summary>
    private void RenderTabs()
    {
        TabStrip.Children.Clear();
        TabOverviewButton.Content = tabs.Count.ToString();
        foreach (var tab in tabs)
        {
            var isActive = tab == activeTab;
            var surface = new Border
            {
                Background = new SolidColorBrush(isActive ? Color.FromRgb(255, 255, 255) : Color.FromRgb(221, 233, 242)),
                CornerRadius = new CornerRadius(12, 12, 0, 0), Margin = new Thickness(3, 0, 0, 0),
                MinWidth = 150, MaxWidth = 240, Height = 37
            };
            var content = new DockPanel { LastChildFill = true };
            var close = new Button
            {
                Content = "×", Width = 28, FontSize = 17, Background = Brushes.Transparent, BorderThickness = new Thickness(0),
                ToolTip = T(21)
            };
            close.Click += (_, _) => CloseTab(tab);
            DockPanel.SetDock(close, Dock.Right);
            content.Children.Add(close);
            var title = new TextBlock
            {
                Text = tab.Title, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(13, 0, 4, 0), Foreground = new SolidColorBrush(Color.FromRgb(23, 53, 74))
            };
            content.Children.Add(title);
            surface.Child = content;
            surface.MouseLeftButtonDown += (_, e) =>
            {
                // Presses on the close button are left to the button so they close instead of
                // starting a drag.
                if (e.OriginalSource is DependencyObject source && FindParent<Button>(source) is not null) return;
                BeginTabDrag(tab, surface, e);
                e.Handled = true;
            };
            TabStrip.Children.Add(surface);
        }
        if (showingTabOverview) RenderTabOverview();
    }
    /// <summary>
    /// Walks up the visual tree starting at the parent, so the element itself is never tested;
    /// returns null at the root.
    /// </summary>
    private static T? FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        for (var parent = VisualTreeHelper.GetParent(child); parent is not null; parent = VisualTreeHelper.GetParent(parent))
            if (parent is T match) return match;
        return null;
    }
    private static MenuItem BookmarkFolderMenu(string name) => new()
    {
        Header = BookmarkHeader(name),
        Icon = new Path
        {
            Data = Geometry.Parse("M2 5 H8 L10.5 7.5 H20 V17.5 H2 Z"),
            Stroke = new SolidColorBrush(Color.FromRgb(68, 113, 142)),
            StrokeThickness = 1.5,
            Stretch = Stretch.Uniform,
            Width = 16,
            Height = 16,
            StrokeLineJoin = PenLineJoin.Round
        },
        ToolTip = name
    };

    private static MenuItem BookmarkLinkMenu(SavedPage page) => new()
    {
        Header = BookmarkHeader(page.Title),
        Icon = BookmarkIcon(page.Url),
        ToolTip = page.Url
    };

    private static TextBlock BookmarkHeader(string title) => new()
    {
        Text = title,
        TextTrimming = TextTrimming.CharacterEllipsis,
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// Uses an imported favicon when one decodes, otherwise the uppercased first letter of the
    /// host. A string that is not an absolute URI uses its own first character, and an empty one
    /// shows a symbol.
    /// </summary>
    private static FrameworkElement BookmarkIcon(string url)
    {
        var imported = ChromeFavicons.Find(url);
        if (imported is not null)
        {
            try
            {
                using var stream = new MemoryStream(imported);
                // OnLoad decodes immediately so the stream can be disposed, and Freeze makes the
                // bitmap shareable; a decode failure falls back to the letter icon.
                var image = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                image.Freeze();
                return new Image { Source = image, Width = 16, Height = 16 };
            }
            catch
            {
            }
        }

        var host = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;
        return new TextBlock
        {
            Text = host.Length > 0 ? host[..1].ToUpperInvariant() : "◉",
            Width = 16,
            Height = 16,
            TextAlignment = TextAlignment.Center,
            Foreground = new SolidColorBrush(Color.FromRgb(17, 127, 187)),
            FontWeight = FontWeights.Bold,
            FontSize = 12
        };
    }
    /// <summary>
    /// Records the closed page for reopening, removes and disposes its view, and selects a
    /// neighbour. Ignored while a tab drag is running.
    /// </summary>
    private void CloseTab(BrowserTab tab)
    {
        if (TabDrag.Current is not null) return;
        var index = tabs.IndexOf(tab);
        if (index < 0) return;
        if (activeTab == tab) ClosePasswordPanels();
        // A search results tab is remembered by its rebuilt search URL; other tabs only when their
        // source is http or https, so other schemes are not recorded.
        var closedUrl = tab.SearchPageVisible && tab.SearchQuery is { } query
            ? SearchUrl(query, tab.SearchCategory)
            : tab.View.Source is { Scheme: "http" or "https" } ? tab.View.Source.ToString() : null;
        if (!tab.IsHome && closedUrl is not null)
        {
            if (tab.Preview is not null) closedTabPreviews[closedUrl] = tab.Preview;
            closedTabUrls.Push(closedUrl);
            settings.ClosedTabs ??= [];
            // Keeps the saved list de-duplicated, newest first and capped at 20 entries.
            settings.ClosedTabs.RemoveAll(page => page.Url == closedUrl);
            settings.ClosedTabs.Insert(0, new SavedPage { Url = closedUrl, Title = tab.Title });
            if (settings.ClosedTabs.Count > 20) settings.ClosedTabs.RemoveRange(20, settings.ClosedTabs.Count - 20);
            SaveSettings();
            if (closedTabUrls.Count > 20)
            {
                // A stack enumerates newest first, so Take(20) keeps the newest and Reverse pushes
                // them oldest first, leaving the newest on top again.
                var remaining = closedTabUrls.Take(20).Reverse().ToArray();
                closedTabUrls.Clear();
                foreach (var url in remaining) closedTabUrls.Push(url);
            }
        }
        tabs.RemoveAt(index);
        WebHost.Children.Remove(tab.View);
        tab.View.Dispose();
        // The window never stays without tabs; closing the last one opens a fresh tab.
        if (tabs.Count == 0) { _ = AddTabAsync(); return; }
        // Selects the tab to the left, e.g. closing index 3 selects 2, and closing index 0 selects
        // the new index 0.
        if (activeTab == tab) SelectTab(tabs[Math.Clamp(index - 1, 0, tabs.Count - 1)]);
        else RenderTabs();
    }
    /// <summary>
    /// Refreshes navigation buttons, address text, bookmark state and category highlighting from
    /// the active tab.
    /// </summary>
    private void UpdateToolbar()
    {
        var core = activeTab?.View.CoreWebView2;
        BackButton.IsEnabled = core?.CanGoBack == true;
        ForwardButton.IsEnabled = core?.CanGoForward == true;
        ReloadButton.IsEnabled = core is not null;
        // Home and search pages show an empty address, so they can never match a bookmark.
        var url = activeTab?.IsHome == true || activeTab?.SearchPageVisible == true ? "" : activeTab?.View.Source?.ToString() ?? "";
        // Text is not overwritten while the user is typing in the box.
        if (!AddressBox.IsKeyboardFocusWithin) AddressBox.Text = activeTab?.SearchPageVisible == true ? activeTab.SearchQuery ?? "" : url;
        var saved = settings.Bookmarks.Any(page => page.Url == url);
        BookmarkButton.Content = saved ? "★" : "☆";
        BookmarkButton.ToolTip = saved ? T(7) : T(6);
        BookmarkButton.IsEnabled = url.StartsWith("http", StringComparison.OrdinalIgnoreCase);
        SearchCategoryPanel.Visibility = Visibility.Collapsed;
        foreach (var button in new[] { AllCategoryButton, ShoppingCategoryButton, ImagesCategoryButton, VideosCategoryButton })
        {
            // A button is highlighted when its Tag equals the active tab's category.
            var selected = button.Tag as string == activeTab?.SearchCategory;
            button.Foreground = new SolidColorBrush(selected ? Color.FromRgb(0, 127, 197) : Color.FromRgb(91, 115, 131));
            button.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
        }
    }
    /// <summary>
    /// Switching category restarts at page 1; the new request id makes any in-flight load stale.
    /// </summary>
    private void SearchCategory_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button || button.Tag is not string category || activeTab?.SearchQuery is null) return;
        activeTab.SearchCategory = category;
        _ = activeTab.View.CoreWebView2.ExecuteScriptAsync($"window.setCategory({JsonSerializer.Serialize(category)})");
        _ = LoadSearchResultsAsync(activeTab, 1);
        UpdateToolbar();
    }

    private async void TabOverview_Click(object sender, RoutedEventArgs e)
    {
        // A fresh preview is taken before opening the overview, since the overview hides every
        // view and capture requires a visible one.
        if (!showingTabOverview && activeTab is not null) await CapturePreviewAsync(activeTab);
        ShowTabOverview(!showingTabOverview);
    }

    /// <summary>
    /// Waits 1.3 seconds and captures only if the tab is still active and visible then.
    /// </summary>
    private async Task CapturePreviewLaterAsync(BrowserTab tab)
    {
        await Task.Delay(1300);
        if (tab == tab.Host.activeTab && tab.View.Visibility == Visibility.Visible) await CapturePreviewAsync(tab);
    }

    /// <summary>
    /// Failures are ignored and leave the previous preview in place. OnLoad lets the memory stream
    /// be disposed and Freeze makes the bitmap usable across threads.
    /// </summary>
    private async Task CapturePreviewAsync(BrowserTab tab)
    {
        try
        {
            if (tab.View.CoreWebView2 is null || tab.View.Visibility != Visibility.Visible) return;
            using var stream = new MemoryStream();
            await tab.View.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
            stream.Position = 0;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            tab.Preview = bitmap;
        }
        catch { }
    }
    private void ShowTabOverview(bool show)
    {
        showingTabOverview = show;
        // Showing hides every view; hiding restores only the active tab's view.
        foreach (var tab in tabs) tab.View.Visibility = show ? Visibility.Collapsed : tab == activeTab ? Visibility.Visible : Visibility.Collapsed;
        TabOverview.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        if (show) { RenderTabOverview(); TabSearchBox.Focus(); }
    }

    private void TabSearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The guard covers change events raised before TabCards is available.
        if (TabCards is not null) RenderTabOverview();
    }

    private void WebHost_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Clamps the overview to 440 to 900 with 24 pixels on each side, e.g. width 600 gives 552
        // and 1000 gives 900.
        if (TabOverviewContent is not null) TabOverviewContent.Width = Math.Min(900, Math.Max(440, e.NewSize.Width - 48));
    }
    /// <summary>
    /// The title counts all open tabs while the cards are filtered. Closed-page cards reopen their
    /// URL in a new tab, have no close action, and are limited to 20.
    /// </summary>
    private void RenderTabOverview()
    {
        if (TabCards is null || RecentTabCards is null) return;
        TabOverviewTitle.Text = $"{tabs.Count} {BrowserExtraLocale.Get(settings.Language, 5)}";
        TabCards.Children.Clear();
        RecentTabCards.Children.Clear();
        var filter = TabSearchBox?.Text.Trim() ?? "";
        foreach (var tab in tabs.Where(tab => Matches(tab.Title, tab.View.Source?.ToString(), filter)))
            TabCards.Children.Add(TabCard(tab.Title, tab.IsHome ? "" : tab.View.Source?.ToString() ?? "", tab.Preview,
                () => { SelectTab(tab); }, () => { CloseTab(tab); RenderTabOverview(); }));
        foreach (var page in (settings.ClosedTabs ?? []).Where(page => Matches(page.Title, page.Url, filter)).Take(20))
            RecentTabCards.Children.Add(TabCard(page.Title, page.Url, closedTabPreviews.GetValueOrDefault(page.Url),
                () => { _ = AddTabAsync(page.Url); }, null));
        RecentTabsTitle.Visibility = RecentTabCards.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// An empty filter matches everything; titles compare by current culture, URLs ordinally, both
    /// ignoring case, and a null URL never matches.
    /// </summary>
    private static bool Matches(string title, string? url, string filter)
    {
        return filter.Length == 0 || title.Contains(filter, StringComparison.CurrentCultureIgnoreCase)
            || (url?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false);
    }
}
