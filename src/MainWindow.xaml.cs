/*
 * Lays out the bookmark bar and lets bookmarks be reordered and regrouped by drag and drop. It
 * also holds two JavaScript function sources for password filling and for reporting password-field
 * events, plus the Win32 imports the window uses. Bookmarks are one ordered list of SavedPage
 * items in the window's settings, with folders written as '/'-separated paths. Placeholder items
 * keep an empty folder alive. DirectBookmarks derives the pages and first-level subfolders of any
 * folder from that list, and both the bar and the menus are built from it. A drag keeps its state
 * in static fields shared by every MainWindow in the process. A drop changes the list through
 * CanMoveBookmark and MoveBookmark, then saves it and rebuilds the bar of every window that uses
 * the same settings object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DragDrop = System.Windows.DragDrop;
using Path = System.IO.Path;
using Binding = System.Windows.Data.Binding;

namespace BrinoLio;

public partial class MainWindow : Window
{
    /// <summary>
    /// Custom data format name. The drag data carries only a random token under this name, never
    /// the bookmark itself.
    /// </summary>
    private const string BookmarkDragFormat = "BrinoLio.Bookmark";
    /// <summary>
    /// Static so that any window in this process can recognise a drag started in another window. It
    /// is set only while DoDragDrop runs.
    /// </summary>
    private static BookmarkDrag? activeBookmarkDrag;
    /// <summary>
    /// Only one drop indicator exists at a time across all windows, so a new one always replaces
    /// the old.
    /// </summary>
    private static BookmarkDropMark? bookmarkDropMark;
    /// <summary>
    /// Set while a bar rebuild is queued, so several width changes in one dispatcher pass cause
    /// only one rebuild.
    /// </summary>
    private bool bookmarkResizePending;
    private Popup? passwordSuggestions;
    private Popup? passwordSavePrompt;
    private Action? dismissPasswordSavePrompt;
    private BrowserTab? activeTab;
    /// <summary>
    /// Takes the expected origin, a username, a password and a mode ("Manual", "FieldClick" or
    /// "AutoSignIn") and returns whether it filled anything. It works only in the top frame over
    /// https at exactly the expected origin. It uses the focused password field, or else the only
    /// visible enabled one. That field's form must contain exactly one such field and post to the
    /// same origin. Modes other than Manual never overwrite a typed password or a different
    /// username. AutoSignIn submits the form only after a stricter set of checks passes twice.
    /// </summary>
    private const string PasswordFillScript = @"function(expectedOrigin, username, password, mode) {
    if (window !== window.top || !window.isSecureContext ||
        location.protocol !== ""https:"" || location.origin !== expectedOrigin) return false;
    const usable = field => !field.matches("":disabled"") && !field.readOnly &&
        field.getClientRects().length > 0 &&
        field.checkVisibility({visibilityProperty:true,opacityProperty:true});
    const candidates = [...document.querySelectorAll('input[type=""password""]')].filter(usable);
    const field = candidates.includes(document.activeElement) ? document.activeElement :
        candidates.length === 1 ? candidates[0] : null;
    if (!field || !field.form) return false;
    const form = field.form;
    if ([...form.elements].filter(item => candidates.includes(item)).length !== 1 ||
        /(^|\s)(new-password|one-time-code)(\s|$)/i.test(field.autocomplete)) return false;
    const safeAction = address => new URL(address, document.baseURI).origin === expectedOrigin;
    if (form.method !== ""post"" || !safeAction(form.action)) return false;
    const submitters = [];
    for (const button of form.elements) {
        if (![""submit"",""image""].includes(button.type) || button.matches("":disabled"")) continue;
        if (button.hasAttribute(""formaction"") && !safeAction(button.formAction)) return false;
        if (button.hasAttribute(""formmethod"") && button.formMethod.toLowerCase() !== ""post"") return false;
        if (button.getClientRects().length && button.checkVisibility({visibilityProperty:true,opacityProperty:true}))
            submitters.push(button);
    }

    const users = [...form.elements].filter(item => item instanceof HTMLInputElement && item !== field &&
        [""text"",""email"",""tel"",""number""].includes(item.type) && usable(item) &&
        !/(^|\s)(one-time-code|new-password)(\s|$)/i.test(item.autocomplete));
    const user = users.find(item => /(^|\s)username(\s|$)/i.test(item.autocomplete)) ??
        (users.length === 1 ? users[0] : null);
    if (username && users.length > 1 && !user) return false;
    if (mode !== ""Manual"" && (field.value || (user?.value && user.value !== username))) return false;
    if (mode === ""FieldClick"" && document.activeElement !== field) return false;
    if (mode === ""AutoSignIn"" && (!username || !user || users.length !== 1 ||
        !/(^|\s)username(\s|$)/i.test(user.autocomplete) ||
        !/(^|\s)current-password(\s|$)/i.test(field.autocomplete) ||
        form.autocomplete === ""off"" || submitters.length !== 1 ||
        (form.target && form.target.toLowerCase() !== ""_self"") ||
        document.querySelector(""base[target]"") ||
        submitters[0].hasAttribute(""formtarget"") || document.visibilityState !== ""visible"" ||
        field.getBoundingClientRect().bottom <= 0 ||
        field.getBoundingClientRect().top >= innerHeight)) return false;
    const setValue = Object.getOwnPropertyDescriptor(HTMLInputElement.prototype, ""value"").set;
    if (username && user) setValue.call(user, username);
    setValue.call(field, password);
    if (username && user) user.dispatchEvent(new Event(""input"", {bubbles:true}));
    field.dispatchEvent(new Event(""input"", {bubbles:true}));
    if (mode === ""AutoSignIn"") {
        const submitter = submitters[0];
        if (!form.isConnected || submitter.form !== form || field.form !== form ||
            form.method !== ""post"" || !safeAction(form.action) ||
            (form.target && form.target.toLowerCase() !== ""_self"") ||
            document.querySelector(""base[target]"") || submitter.hasAttribute(""formtarget"") ||
            (submitter.hasAttribute(""formaction"") && !safeAction(submitter.formAction)) ||
            (submitter.hasAttribute(""formmethod"") && submitter.formMethod.toLowerCase() !== ""post"")) return false;
        HTMLFormElement.prototype.requestSubmit.call(form, submitter);
    }
    return true;
}";
    private CoreWebView2Environment? environment;
    private bool showingTabOverview;
    private bool hasNewDownloads;
    private bool downloadArrowAnimating;
    private SettingsWindow? settingsWindow;
    private bool startingTabs;
    /// <summary>
    /// Takes the name of a host-injected callback and posts JSON messages to it: "focus" or "click"
    /// with the viewport position of a password field's bottom-left corner, "close" when the
    /// suggestion list should go away, and "username" or "submit" when a same-origin POST form is
    /// submitted by a trusted event while the user is active. Listeners use the capture phase, so
    /// they fire before handlers on the target itself. Lengths are capped: 512 characters for a
    /// username and 4096 for a password.
    /// </summary>
    private const string PasswordEventsScript = @"function(binding) {
    if (window !== window.top || !isSecureContext || location.protocol !== ""https:"") return;
    const send = (kind, extra = {}) => {
        const notify = globalThis[binding];
        if (typeof notify === ""function"")
            notify(JSON.stringify({kind, origin: location.origin, ...extra}));
    };
    const visible = field => field.getClientRects().length > 0 &&
        field.checkVisibility({visibilityProperty:true, opacityProperty:true});
    const hasToken = (field, token) => field.autocomplete.toLowerCase().split(/\s+/).includes(token);
    const passwordField = field => field instanceof HTMLInputElement && field.type === ""password"" &&
        !field.matches("":disabled"") && !field.readOnly && visible(field) &&
        !hasToken(field, ""new-password"") && !hasToken(field, ""one-time-code"");
    const safeUrl = address => new URL(address, document.baseURI).origin === location.origin;
    const permitted = (form, button) => form instanceof HTMLFormElement &&
        form.method === ""post"" && safeUrl(form.action) &&
        (!button || (!button.hasAttribute(""formaction"") || safeUrl(button.formAction)) &&
            (!button.hasAttribute(""formmethod"") || button.formMethod.toLowerCase() === ""post""));
    const announce = (kind, field) => {
        const box = field.getBoundingClientRect();
        if (box.bottom >= 0 && box.right >= 0 && box.left <= innerWidth && box.top <= innerHeight)
            send(kind, {x: Math.max(0, box.left), y: Math.max(0, box.bottom)});
    };

    document.addEventListener(""focusin"", event => {
        if (!event.isTrusted) return;
        if (passwordField(event.target)) announce(""focus"", event.target);
        else send(""close"");
    }, true);
    document.addEventListener(""pointerup"", event => {
        if (!event.isTrusted || event.pointerType !== ""mouse"" || event.button !== 0) return;
        if (passwordField(event.target) && event.target === document.activeElement)
            announce(""click"", event.target);
    }, true);
    document.addEventListener(""pointerdown"", event => {
        if (event.isTrusted && !passwordField(event.target)) send(""close"");
    }, true);
    document.addEventListener(""keydown"", event => {
        if (event.isTrusted && event.key === ""Escape"") send(""close"");
    }, true);
    window.addEventListener(""scroll"", () => send(""close""), true);
    window.addEventListener(""resize"", () => send(""close""));
    document.addEventListener(""submit"", event => {
        if (!event.isTrusted || !navigator.userActivation.isActive) return;
        const form = event.target;
        if (!permitted(form, event.submitter)) return;
        const inputs = [...form.elements].filter(item => item instanceof HTMLInputElement && !item.matches("":disabled""));
        const passwords = inputs.filter(item => item.type === ""password"" && visible(item));
        const markedUser = inputs.find(item => hasToken(item, ""username"") &&
            [""text"",""email"",""tel"",""number"",""hidden""].includes(item.type));
        if (passwords.length === 0) {
            if (markedUser && markedUser.value.length > 0 && markedUser.value.length <= 512)
                send(""username"", {username: markedUser.value});
            return;
        }
        if (passwords.length !== 1 || !passwordField(passwords[0])) return;
        const secret = passwords[0].value;
        if (!secret || secret.length > 4096) return;
        const users = inputs.filter(item => [""text"",""email"",""tel"",""number""].includes(item.type) &&
            visible(item) && !hasToken(item, ""one-time-code""));
        const username = (markedUser ?? (users.length === 1 ? users[0] : null))?.value ?? """";
        if (username.length <= 512) send(""submit"", {username, password: secret});
    }, true);
}";

    private void RenderBookmarks()
    {
        // Rebuilds from scratch. Entries that did not fit on the last pass go back into the pool.
        BookmarkBar.Children.Clear();
        hiddenBookmarks.Clear();
        List<BookmarkEntry> entries = DirectBookmarks("").ToList();
        Button[] buttons = entries.Select(CreateBookmarkButton).ToArray();
        foreach (Button button in buttons)
        {
            // Measures with unlimited width so each button reports its natural width, which is
            // capped by MaxWidth 160, before any of them are placed.
            button.Measure(new System.Windows.Size(
                double.PositiveInfinity,
                38));
        }

        // Keeps 20 units of the host free. If the buttons will not all fit, 31 more are kept for
        // the overflow button. Example: a host of 400 gives a budget of 380. Four buttons of 120
        // need 480, so the budget drops to 349. Two buttons fit (240), and the third would need
        // 360, so the third and fourth are hidden.
        double budget = Math.Max(0, BookmarkBarHost.ActualWidth - 20);
        if (buttons.Sum(item => item.DesiredSize.Width) > budget)
            budget = Math.Max(0, budget - 31);
        double used = 0;
        for (int index = 0; index < buttons.Length; index++)
        {
            double width = buttons[index].DesiredSize.Width;

            // Buttons are placed strictly in list order. After the first one that overflows, every
            // later entry goes to the overflow menu, even one small enough to fit.
            if (used + width > budget)
            {
                hiddenBookmarks.AddRange(entries.Skip(index));
                break;
            }

            used += width;
            BookmarkBar.Children.Add(buttons[index]);
        }
        BookmarkOverflow.Visibility = hiddenBookmarks.Count == 0
            ? Visibility.Collapsed : Visibility.Visible;
    }

    private Button CreateBookmarkButton(BookmarkEntry entry)
    {
        Button button = new()
        {
            Height = 28,
            MaxWidth = 160,
            Margin = new Thickness(2, 0, 2, 0),
            Padding = new Thickness(8, 2, 8, 2),
            BorderThickness = new Thickness(0),
            Background = System.Windows.Media.Brushes.Transparent,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(36, 66, 85)),
            Cursor = Cursors.Hand,
            ToolTip = entry.Page?.Url ?? entry.Name,
            Content = new TextBlock
            {
                Text = (entry.IsFolder ? "▱  " : "◉  ") + entry.Name,
                TextTrimming = TextTrimming.CharacterEllipsis
            }
        };
        // A folder's menu is built at click time from the current settings, so it reflects moves
        // made since the bar was rendered.
        button.Click += (_, _) =>
        {
            if (entry.Page is { } link) NavigateInput(link.Url);
            else OpenBookmarkMenu(button, DirectBookmarks(entry.Folder));
        };
        WireBookmarkDrag(button, entry, horizontal: true);
        return button;
    }

    private void BookmarkBar_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        // Only width affects how many buttons fit, so height-only changes are ignored.
        if (!e.WidthChanged || bookmarkResizePending) return;
        bookmarkResizePending = true;
        Dispatcher.BeginInvoke(new Action(() =>
        {
            bookmarkResizePending = false;
            // The rebuild is skipped during a drag, because clearing the bar would remove the
            // element the drag started from. After a successful drop, the Drop handler triggers
            // its own rebuild.
            if (activeBookmarkDrag is null) RenderBookmarks();
        }));
    }

    private void BookmarkOverflow_Click(object sender, RoutedEventArgs e) =>
        OpenBookmarkMenu(BookmarkOverflow, hiddenBookmarks);

    private void OpenBookmarkMenu(Button anchor, IEnumerable<BookmarkEntry> entries)
    {
        ContextMenu menu = new();
        PopulateBookmarkMenu(menu.Items, entries);
        // Only the overflow button's menu may flip to align right edges. Folder menus always open
        // left-aligned under their button.
        OpenBrowserMenu(menu, anchor, anchor == BookmarkOverflow);
    }

    /// <summary>
    /// Opens the menu under the anchor with left edges aligned. With allowHorizontalFlip, WPF may
    /// take the second placement instead, right edges aligned, when the first does not fit on
    /// screen.
    /// </summary>
    private static void OpenBrowserMenu(ContextMenu menu, FrameworkElement anchor, bool allowHorizontalFlip)
    {
        menu.PlacementTarget = anchor;
        menu.Placement = PlacementMode.Custom;
        menu.CustomPopupPlacementCallback = (popupSize, targetSize, _) =>
        {
            // Offsets are relative to the anchor's top-left corner. Both candidate placements put
            // the menu's top at the anchor's bottom edge.
            CustomPopupPlacement left = new(new System.Windows.Point(0, targetSize.Height), PopupPrimaryAxis.Horizontal);
            CustomPopupPlacement right = new(new System.Windows.Point(targetSize.Width - popupSize.Width, targetSize.Height),
                PopupPrimaryAxis.Horizontal);
            return allowHorizontalFlip ? [left, right] : [left];
        };
        menu.IsOpen = true;
    }

    /// <summary>
    /// Recurses into every subfolder, so the whole tree below these entries is built as nested menu
    /// items when the menu opens. Folder items get no click action of their own.
    /// </summary>
    private void PopulateBookmarkMenu(ItemCollection items, IEnumerable<BookmarkEntry> entries)
    {
        foreach (BookmarkEntry entry in entries)
        {
            System.Windows.Controls.MenuItem item = entry.Page is { } link
                ? BookmarkLinkMenu(link) : BookmarkFolderMenu(entry.Name);
            if (entry.Page is { } page) item.Click += (_, _) => NavigateInput(page.Url);
            else PopulateBookmarkMenu(item.Items, DirectBookmarks(entry.Folder));
            WireBookmarkDrag(item, entry, horizontal: false);
            items.Add(item);
        }
    }

    private void WireBookmarkDrag(FrameworkElement element, BookmarkEntry entry, bool horizontal)
    {
        // Captured by the lambdas below, so each wired element tracks its own press point.
        System.Windows.Point? pressed = null;
        element.PreviewMouseLeftButtonDown += (_, e) =>
        {
            if (activeBookmarkDrag is null)
                pressed = e.GetPosition(element);
        };
        element.PreviewMouseLeftButtonUp += (_, _) => pressed = null;
        element.PreviewMouseMove += (_, e) =>
        {
            // A drag begins only after a press on this element that is still held, and only while
            // no other bookmark drag is running.
            if (pressed is not { } start || e.LeftButton != MouseButtonState.Pressed ||
                activeBookmarkDrag is not null) return;
            System.Windows.Vector delta = e.GetPosition(element) - start;
            // The drag starts once the pointer moves past the system drag distance on either axis.
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            pressed = null;
            // Handling the move stops the button or menu item from also reacting to this gesture
            // while the drag starts.
            e.Handled = true;
            BookmarkDrag drag = new(settings, entry, Guid.NewGuid().ToString("N"));
            activeBookmarkDrag = drag;
            // DoDragDrop blocks until the drop or cancel. The finally block therefore always
            // clears the shared drag state and any leftover drop indicator, even if the drag
            // fails.
            try { DragDrop.DoDragDrop(element, new System.Windows.DataObject(BookmarkDragFormat, drag.Token),
                System.Windows.DragDropEffects.Move); }
            finally
            {
                activeBookmarkDrag = null;
                ClearBookmarkDropMark();
            }
        };
        element.AllowDrop = true;
        element.DragOver += (_, e) =>
        {
            BookmarkPlacement placement = GetBookmarkPlacement(element, entry, horizontal,
                e.GetPosition(element));
            BookmarkEntry? dragged = ReadBookmarkDrag(e);
            bool allowed = dragged is not null && CanMoveBookmark(dragged, entry, placement);
            e.Effects = allowed ? System.Windows.DragDropEffects.Move : System.Windows.DragDropEffects.None;
            e.Handled = true;
            if (!allowed)
            {
                ClearBookmarkDropMark();
                return;
            }

            // The indicator is kept if it already marks the same element and side, so it is not
            // rebuilt on every DragOver event.
            if (bookmarkDropMark?.AdornedElement == element && bookmarkDropMark.Position == placement)
                return;
            ClearBookmarkDropMark();
            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(element);
            // An element with no adorner layer still accepts the drop. It just shows no indicator.
            if (layer is null) return;
            bookmarkDropMark = new BookmarkDropMark(element, placement, horizontal);
            layer.Add(bookmarkDropMark);
        };
        element.DragLeave += (_, _) =>
        {
            if (bookmarkDropMark?.AdornedElement == element) ClearBookmarkDropMark();
        };
        element.Drop += (_, e) =>
        {
            e.Handled = true;
            ClearBookmarkDropMark();
            BookmarkEntry? dragged = ReadBookmarkDrag(e);
            BookmarkPlacement placement = GetBookmarkPlacement(element, entry, horizontal,
                e.GetPosition(element));
            // MoveBookmark checks the move again at drop time, because the list may have changed
            // since the last DragOver.
            if (dragged is null || !MoveBookmark(dragged, entry, placement))
            {
                e.Effects = System.Windows.DragDropEffects.None;
                return;
            }

            e.Effects = System.Windows.DragDropEffects.Move;
            SaveSettings();
            // The rebuild is deferred so that no bar is torn down while one of its own elements is
            // still handling this drop. It covers every open window that shares this settings
            // object.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (MainWindow window in Application.Current.Windows.OfType<MainWindow>()
                    .Where(window => ReferenceEquals(window.settings, settings)))
                    window.RenderBookmarks();
            }));
        };
    }

    private BookmarkEntry? ReadBookmarkDrag(DragEventArgs e)
    {
        // A drag is accepted only if it was started in this process with the same settings object,
        // and if the token in the data matches the active drag. Data from any other source reads
        // as null.
        if (activeBookmarkDrag is { } active && ReferenceEquals(active.Settings, settings) &&
            e.Data.GetDataPresent(BookmarkDragFormat, false) &&
            e.Data.GetData(BookmarkDragFormat, false) is string token && token == active.Token)
            return active.Entry;
        return null;
    }

    private static BookmarkPlacement GetBookmarkPlacement(FrameworkElement element,
        BookmarkEntry target, bool horizontal, System.Windows.Point pointer)
    {
        double position = horizontal ? pointer.X : pointer.Y;
        double length = horizontal ? element.ActualWidth : element.ActualHeight;
        // A folder's middle half means "into" and its outer quarters mean before or after.
        // Example: for a folder 100 wide, x=30 is Into, x=80 is After and x=10 is Before. A page
        // splits at the middle only, so x=50 is After.
        if (target.IsFolder && position >= length * 0.25 && position <= length * 0.75)
            return BookmarkPlacement.Into;
        return position >= length / 2 ? BookmarkPlacement.After : BookmarkPlacement.Before;
    }

    /// <summary>
    /// Example: "a/b/c" gives "a/b", and "a" gives "", the bar itself.
    /// </summary>
    private static string ParentFolder(string folder) =>
        folder.LastIndexOf('/') is var end and >= 0 ? folder[..end] : "";

    /// <summary>
    /// Case-insensitive, and the folder itself counts. The "/" suffix keeps "ab" from counting as
    /// inside "a".
    /// </summary>
    private static bool InFolder(string path, string folder) =>
        path.Equals(folder, StringComparison.OrdinalIgnoreCase) ||
        path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The entries shown directly in a folder ("" is the bar), in list order: its own pages, and
    /// each subfolder one level down once, wherever a page or placeholder first reaches it.
    /// </summary>
    private List<BookmarkEntry> DirectBookmarks(string folder)
    {
        List<BookmarkEntry> entries = [];
        HashSet<string> subfolders = new(StringComparer.OrdinalIgnoreCase);
        foreach (SavedPage page in settings.Bookmarks)
        {
            // Placeholders stand only for a folder. They never appear as entries, but they still
            // reveal their folder through the branch below.
            if (page.Folder.Equals(folder, StringComparison.OrdinalIgnoreCase))
            {
                if (!page.IsBookmarkFolder) entries.Add(new BookmarkEntry(page, page.Folder));
            }
            else if (folder.Length == 0 || InFolder(page.Folder, folder))
            {
                // Cuts the path at the first '/' after the requested folder's prefix. For folder
                // "a" and page folder "a/b/c", the search starts at index 2, finds '/' at 3, and
                // the subfolder is "a/b". For the bar (""), the same page yields "a".
                int end = page.Folder.IndexOf('/', folder.Length == 0 ? 0 : folder.Length + 1);
                string subfolder = end < 0 ? page.Folder : page.Folder[..end];
                if (subfolders.Add(subfolder)) entries.Add(new BookmarkEntry(null, subfolder));
            }
        }
        return entries;
    }

    private static void ClearBookmarkDropMark()
    {
        if (bookmarkDropMark is null) return;
        (VisualTreeHelper.GetParent(bookmarkDropMark) as AdornerLayer)?.Remove(bookmarkDropMark);
        bookmarkDropMark = null;
    }

    /// <summary>
    /// Returns null for dropping into a page. Otherwise it gives the folder the dragged item will
    /// end up in: the target folder itself for Into, or the folder that holds the target for Before
    /// and After.
    /// </summary>
    private static string? DestinationFolder(BookmarkEntry target, BookmarkPlacement placement)
    {
        if (placement == BookmarkPlacement.Into)
            return target.IsFolder ? target.Folder : null;
        return target.IsFolder ? ParentFolder(target.Folder) : target.Folder;
    }

    private bool CanMoveBookmark(BookmarkEntry source, BookmarkEntry target,
        BookmarkPlacement placement)
    {
        string? destination = DestinationFolder(target, placement);
        if (destination is null || source == target) return false;
        // Each target and source is checked again against the live list. A page that is no longer
        // present, or a folder with no pages or placeholders left, refuses the move.
        if (target is { Page: { } page } && !settings.Bookmarks.Contains(page)) return false;
        if (target.IsFolder && !settings.Bookmarks.Any(page => InFolder(page.Folder, target.Folder)))
            return false;
        if (!source.IsFolder) return settings.Bookmarks.Contains(source.Page!);
        if (!settings.Bookmarks.Any(page => InFolder(page.Folder, source.Folder))) return false;
        // A folder cannot be dropped into itself or any folder below it, nor placed next to one of
        // its own subfolders.
        if (InFolder(destination, source.Folder) ||
            (target.IsFolder && InFolder(target.Folder, source.Folder))) return false;
        string newPath = destination.Length == 0 ? source.Name : destination + "/" + source.Name;
        // A folder keeping its path is just a reorder. Otherwise the new path must not already
        // exist, so two folders are never merged.
        return newPath.Equals(source.Folder, StringComparison.OrdinalIgnoreCase) ||
            !settings.Bookmarks.Any(page => InFolder(page.Folder, newPath));
    }

    private bool MoveBookmark(BookmarkEntry source, BookmarkEntry target,
        BookmarkPlacement placement)
    {
        if (!CanMoveBookmark(source, target, placement)) return false;
        List<SavedPage> bookmarks = settings.Bookmarks;
        // A folder moves as all the items in its subtree, kept in their current list order.
        List<SavedPage> movedPages = source.Page is { } sourcePage ? [sourcePage]
            : bookmarks.Where(item => InFolder(item.Folder, source.Folder)).ToList();
        string origin = source.IsFolder ? ParentFolder(source.Folder) : source.Folder;
        string? destination = DestinationFolder(target, placement);
        List<SavedPage> anchors = target.Page is { } page ? [page]
            : bookmarks.Where(item => InFolder(item.Folder, target.Folder)).ToList();
        // The first moved item's old index is remembered, so a placeholder can be put where the
        // source used to be.
        int hoisted = bookmarks.IndexOf(movedPages[0]);
        bookmarks.RemoveAll(movedPages.Contains);
        // Anchor indexes are looked up after the removal, since removing items shifts everything
        // behind them.
        int[] anchorPositions = anchors.Select(item => bookmarks.IndexOf(item)).Where(index => index >= 0).ToArray();
        // Before goes in front of the target's first item. After and Into go behind its last item,
        // so a bookmark dropped into a folder lands at that folder's end. If no anchor is left,
        // the items go to the end of the list.
        int insertAt = anchorPositions.Length == 0 ? bookmarks.Count
            : placement == BookmarkPlacement.Before ? anchorPositions.Min()
            : anchorPositions.Max() + 1;
        if (source.IsFolder)
        {
            string folderName = destination!.Length == 0 ? source.Name : destination + "/" + source.Name;
            foreach (SavedPage moved in movedPages)
                moved.Folder = folderName + moved.Folder[source.Folder.Length..];
        }
        else movedPages[0].Folder = destination!;
        bookmarks.InsertRange(insertAt, movedPages);
        // If the move emptied the folder it came from, a placeholder keeps that folder in place.
        // The index is clamped to the now shorter list.
        if (origin.Length > 0 && !bookmarks.Any(item => InFolder(item.Folder, origin)))
            bookmarks.Insert(Math.Clamp(hoisted, 0, bookmarks.Count),
                new SavedPage { Folder = origin, IsBookmarkFolder = true });
        return true;
    }

    /// <summary>
    /// Direct user32 imports for cursor position, key state, the z-ordered window list, window
    /// rectangles, frame sizing per DPI and window positioning.
    /// </summary>
    [DllImport("user32.dll")] private static extern bool GetCursorPos(out CursorPoint point);
    [DllImport("user32.dll")] private static extern short GetAsyncKeyState(int key);
    [DllImport("user32.dll")] private static extern nint GetTopWindow(nint window);
    [DllImport("user32.dll")] private static extern nint GetWindow(nint window,
        uint command);
    [DllImport("user32.dll")] private static extern bool IsWindowVisible(nint window);
    [DllImport("user32.dll")] private static extern bool IsIconic(nint window);
    [DllImport("user32.dll")] private static extern bool GetWindowRect(nint window,
        out NativeRect rect);
    [DllImport("user32.dll")] private static extern bool AdjustWindowRectExForDpi(
        ref NativeRect rect, uint style, bool menu, uint exStyle, uint dpi);
    [DllImport("user32.dll")] private static extern bool SetWindowPos(nint window,
        nint insertAfter, int x, int y, int width, int height, uint flags);

    /// <summary>
    /// Win32 flag values passed to SetWindowPos.
    /// </summary>
    private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOZORDER = 0x0004, SWP_NOACTIVATE = 0x0010;
    /// <summary>
    /// Asks GetWindow for the next window below in z-order.
    /// </summary>
    private const uint GW_HWNDNEXT = 2;
    /// <summary>
    /// Win32 window style bits, as passed to AdjustWindowRectExForDpi.
    /// </summary>
    private const uint WS_CAPTION = 0x00C00000, WS_SYSMENU = 0x00080000, WS_THICKFRAME = 0x00040000,
        WS_MINIMIZEBOX = 0x00020000, WS_MAXIMIZEBOX = 0x00010000;
}
