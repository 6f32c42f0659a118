/*
 * Keyboard shortcuts from the address box, the window and each tab's WebView2 all end in
 * HandleBrowserShortcut, and only after IsBrowserShortcut accepts the exact key and modifier pair.
 * Closing a window saves its open pages and active index into settings, unless a tab drag involves
 * that window. The static paths, vault, search client and updater are shared by every MainWindow
 * instance. The nested types hold bookmark entries and drags, draw the bookmark drop marker, and
 * run a tab drag by polling the cursor on a timer rather than through mouse events.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Web.WebView2.Core;

namespace BrinoLio;

public partial class MainWindow
{
    private static readonly string DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PribeRo", "Browser");
    private static readonly string SettingsFile = Path.Combine(DataDirectory, "settings.json");
    private static readonly PasswordVault passwordVault = new(Path.Combine(DataDirectory, "passwords.dpapi"));
    private static readonly string DownloadHistoryFile = Path.Combine(DataDirectory, "downloads.json");
    private static readonly string DownloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    /// <summary>
    /// One client with a 22 second timeout serves every search in every window.
    /// </summary>
    private static readonly HttpClient SearchClient = new() { Timeout = TimeSpan.FromSeconds(22) };
    private static readonly BrowserUpdater updater = new();

    private void AddressBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        NavigateInput(AddressBox.Text);
        e.Handled = true;
    }

    private static void ForwardBrowserShortcut(BrowserTab tab, CoreWebView2AcceleratorKeyPressedEventArgs args)
    {
        // Key-up events are ignored, so each shortcut fires once. SystemKeyDown is kept because
        // Alt combinations arrive that way.
        if (args.KeyEventKind is not CoreWebView2KeyEventKind.KeyDown and not CoreWebView2KeyEventKind.SystemKeyDown) return;
        var key = KeyInterop.KeyFromVirtualKey((int)args.VirtualKey);
        // Modifiers come from WPF's keyboard state, not from the WebView2 event args.
        var modifiers = Keyboard.Modifiers;
        if (!IsBrowserShortcut(key, modifiers)) return;
        // Marking the event handled keeps the page from seeing the key. The work is queued on the
        // dispatcher of whatever window tab.Host names at that moment.
        args.Handled = true;
        tab.Host.Dispatcher.BeginInvoke(() => tab.Host.HandleBrowserShortcut(key, modifiers));
    }

    /// <summary>
    /// The whole modifier value must match, so Ctrl+Shift+T passes but Ctrl+Alt+T and Ctrl+Shift+W
    /// do not.
    /// </summary>
    private static bool IsBrowserShortcut(Key key, ModifierKeys modifiers) => modifiers switch
    {
        ModifierKeys.Control => key is Key.Tab or Key.D or Key.J or Key.L or Key.N or Key.P or Key.R or Key.T or Key.W,
        ModifierKeys.Control | ModifierKeys.Shift => key is Key.Tab or Key.T,
        ModifierKeys.Alt => key is Key.Home or Key.Left or Key.Right,
        _ => false
    };

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        // Alt combinations report Key.System, with the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var modifiers = Keyboard.Modifiers;
        if (!IsBrowserShortcut(key, modifiers)) return;
        e.Handled = true;
        HandleBrowserShortcut(key, modifiers);
    }

    private void HandleBrowserShortcut(Key key, ModifierKeys modifiers)
    {
        // This check must come before the switch, where a plain Key.T opens a blank tab. If the
        // closed-tab stack is empty, nothing happens.
        if (modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && key == Key.T)
        {
            if (closedTabUrls.TryPop(out var url)) AddTabAsync(url);
            return;
        }
        if (key == Key.Tab && activeTab is not null && tabs.Count > 0)
        {
            var direction = modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
            // Adding tabs.Count keeps the left operand non-negative, because C# % keeps the sign.
            // With 3 tabs and the first active, Shift gives (0 - 1 + 3) % 3 = 2, the last tab.
            SelectTab(tabs[(tabs.IndexOf(activeTab) + direction + tabs.Count) % tabs.Count]);
            return;
        }
        // The cases switch on the key alone because IsBrowserShortcut already tied each key to its
        // modifiers, for example Left and Right only with Alt.
        switch (key)
        {
            case Key.Left:
                if (activeTab?.View.CoreWebView2?.CanGoBack == true) activeTab.View.GoBack();
                break;
            case Key.Right:
                if (activeTab?.View.CoreWebView2?.CanGoForward == true) activeTab.View.GoForward();
                break;
            case Key.Home:
                GoHome();
                break;
            case Key.L:
                AddressBox.Focus();
                AddressBox.SelectAll();
                break;
            case Key.T:
                AddTabAsync(null);
                break;
            case Key.W:
                if (activeTab is not null) CloseTab(activeTab);
                break;
            case Key.R:
                activeTab?.View.Reload();
                break;
            case Key.J:
                OpenDownloads();
                break;
            case Key.N:
                OpenNewWindow();
                break;
            case Key.P:
                // The print task is not awaited, so the handler returns before printing ends.
                _ = PrintCurrentPageAsync();
                break;
            case Key.D:
                // Reuses the bookmark button's click handler with fresh event args.
                Bookmark_Click(this, new());
                break;
        }
    }

    private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // A drag that touches this window cancels the close, and nothing below runs.
        if (TabDrag.WindowIsClosing(this)) { e.Cancel = true; return; }
        ClosePasswordPanels();
        // The updater is static, so this unsubscribe stops it from holding and calling into a
        // closed window.
        updater.UpdateReady -= HandleUpdateReady;
        downloadStatusTimer.Stop();
        updateTimer.Stop();
        if (tabs.Count > 0)
        {
            // Keeps non-home tabs that show a search with a query or an http/https page. A search
            // page is saved as its search URL, and at most the first 12 are kept.
            settings.OpenTabs = tabs.Where(tab => !tab.IsHome
                && (tab.SearchPageVisible && tab.SearchQuery is not null
                    || tab.View.Source is { Scheme: "http" or "https" }))
                .Select(tab => new SavedPage { Url = tab.SearchPageVisible && tab.SearchQuery is { } query ? SearchUrl(query, tab.SearchCategory) : tab.View.Source.ToString(), Title = tab.Title })
                .Take(12).ToList();
            var currentUrl = activeTab?.SearchPageVisible == true && activeTab.SearchQuery is { } activeQuery ? SearchUrl(activeQuery, activeTab.SearchCategory) : activeTab?.View.Source?.ToString();
            // If the active page was not saved, for example a home tab, FindIndex gives -1 and Max
            // turns it into 0. Duplicate URLs resolve to the first match.
            settings.ActiveTabIndex = Math.Max(0, settings.OpenTabs.FindIndex(page => page.Url == currentUrl));
            SaveSettings();
        }
        foreach (var tab in tabs) tab.View.Dispose();
        // The update is applied only when no other MainWindow still has tabs.
        if (!Application.Current.Windows.OfType<MainWindow>().Any(window => window != this && window.tabs.Count > 0))
            updater.ApplyWhenClosed();
    }

    private sealed record BookmarkEntry(SavedPage? Page, string Folder)
    {
        public bool IsFolder => Page is null;
        /// <summary>
        /// A folder's name is its last path segment: "Work/News" gives "News". With no slash,
        /// LastIndexOf returns -1, so the whole string is used.
        /// </summary>
        public string Name => Page?.Title ?? Folder[(Folder.LastIndexOf('/') + 1)..];
    }
    private sealed record BookmarkDrag(BrowserSettings Settings, BookmarkEntry Entry, string Token);

    private sealed class BookmarkDropMark : System.Windows.Documents.Adorner
    {
        /// <summary>
        /// Tint is the Accent color at alpha 36 of 255, used to fill the Into marker.
        /// </summary>
        private static readonly System.Windows.Media.Brush Accent = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(8, 118, 185));
        private static readonly System.Windows.Media.Brush Tint = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(36, 8, 118, 185));
        private BookmarkPlacement position;
        private readonly bool horizontal;
        public BookmarkDropMark(System.Windows.UIElement target, BookmarkPlacement position, bool horizontal) : base(target)
        {
            this.position = position;
            this.horizontal = horizontal;
        }
        internal BookmarkPlacement Position => position;
        protected override void OnRender(System.Windows.Media.DrawingContext drawing)
        {
            // Set during rendering so the marker never takes mouse hits from the element under it.
            IsHitTestVisible = false;
            var size = AdornedElement.RenderSize;
            var pen = new System.Windows.Media.Pen(Accent, 2);
            if (position == BookmarkPlacement.Into)
            {
                drawing.DrawRoundedRectangle(Tint, pen, new System.Windows.Rect(size), 7, 7);
                return;
            }
            if (horizontal)
            {
                var x = position == BookmarkPlacement.Before ? -2 : size.Width + 2;
                drawing.DrawLine(pen, new System.Windows.Point(x, 2), new System.Windows.Point(x, size.Height - 2));
                return;
            }
            var y = position == BookmarkPlacement.Before ? 0 : size.Height;
            drawing.DrawLine(pen, new System.Windows.Point(5, y), new System.Windows.Point(size.Width - 5, y));
        }
    }

    private sealed partial class TabDrag
    {
        /// <summary>
        /// Static, so at most one drag is tracked across all windows. WindowIsClosing and Tick rely
        /// on this.
        /// </summary>
        internal static TabDrag? Current;
        internal MainWindow Origin { get; }
        private readonly BrowserTab tab;
        private readonly System.Windows.Point start;
        /// <summary>
        /// Stores a selection per window. PreviousSelection returns null for a window that has no
        /// entry.
        /// </summary>
        private readonly Dictionary<MainWindow, BrowserTab?> selections = new();
        private MainWindow? floating;
        private readonly int originalIndex;
        private readonly double grabX, grabY;
        private readonly DispatcherTimer timer;
        private bool started, detached, ticking;

        internal TabDrag(MainWindow origin, BrowserTab tab, System.Windows.Point start, double grabX, double grabY)
        {
            Origin = origin;
            this.tab = tab;
            this.start = start;
            this.grabX = grabX;
            this.grabY = grabY;
            originalIndex = origin.tabs.IndexOf(tab);
            // Polls every 15 ms at Input priority. The drag follows the cursor and button state
            // even outside the window.
            timer = new(DispatcherPriority.Input) { Interval = TimeSpan.FromMilliseconds(15) };
            timer.Tick += (_, _) => Tick();
            timer.Start();
        }

        internal BrowserTab? PreviousSelection(MainWindow window) => selections.GetValueOrDefault(window);

        internal static bool WindowIsClosing(MainWindow window) => Current is { } drag
                                                               && (drag.Origin == window || drag.floating == window || drag.tab.Host == window);

        internal void Tick()
        {
            // The ticking flag stops a tick from re-entering while one runs. If the cursor
            // position can't be read, that tick is skipped.
            if (ticking || !GetCursorPos(out var cursor)) return;
            ticking = true;
            try
            {
                // Finish(true) is called when Pressed(27) reports true, and no other step of this
                // tick runs.
                if (Pressed(27)) { Finish(true); return; }
                var screen = new System.Windows.Point(cursor.X, cursor.Y);
                var mouse = Pressed(0x01);
                // The drag starts only while the button is down and the tab's WebView2 has
                // initialized. Movement must reach the system minimum drag distance on either
                // axis, measured in Origin's coordinates.
                if (!started && mouse && tab.View.CoreWebView2 is not null)
                {
                    var delta = Origin.PointFromScreen(screen) - Origin.PointFromScreen(start);
                    started = Math.Abs(delta.X) >= System.Windows.SystemParameters.MinimumHorizontalDragDistance
                           || Math.Abs(delta.Y) >= System.Windows.SystemParameters.MinimumVerticalDragDistance;
                }
                if (started) UpdatePointer(screen);
                // As soon as Pressed(0x01) reports false, the drag ends with Finish(false),
                // whether or not it ever started.
                if (!mouse) Finish(false);
            }
            finally { ticking = false; }
        }
    }
}
