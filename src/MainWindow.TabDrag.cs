/*
 * Runs the live part of dragging a browser tab between windows. On each pointer update,
 * UpdatePointer asks FindTabStrip which window's tab bar lies under the screen point. If one does,
 * the tab moves into that strip and its surface is shifted under the cursor. If none does, the tab
 * moves into one floating window that follows the pointer. Finish ends the drag: on cancel it puts
 * the tab back, then it closes or activates the windows the move emptied or created. The drag's
 * fields (tab, Origin, floating, selections, detached, grab offsets) carry state across these
 * calls.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace BrinoLio;

public partial class MainWindow : Window
{
    private sealed partial class TabDrag
    {
        /// <summary>
        /// Screen coordinates here are physical pixels, so values held in DIPs are multiplied by
        /// the target's DPI scale before they are mixed with them.
        /// </summary>
        private void UpdatePointer(Point screen)
        {
            MainWindow? target = FindTabStrip(screen);
            if (target is not null)
            {
                MainWindow source = tab.Host;
                // The surface is found by the tab's index in its host, so its transform must be
                // cleared before the move changes that index; otherwise the leftover shift would
                // stay on whichever surface later takes the old slot.
                ResetTabOffset(source);
                if (source != target)
                {
                    // Remembers the target's active tab as the drag enters it; the entry for the
                    // window being left is removed once the move is done.
                    selections[target] = target.activeTab;
                }
                var dpi = VisualTreeHelper.GetDpi(target);
                double width = TabSurface(source)?.ActualWidth ?? 150;
                // Moves the probe point from the grab point to the tab's centre. Example: width
                // 150 and grabX 20 give 55 DIPs, which is 82.5 pixels to the right at 150% scale.
                // The width falls back to 150 when the source has no surface.
                Point targetPoint = new(screen.X + (width / 2 - grabX) * dpi.DpiScaleX, screen.Y);
                int index = target.InsertIndex(tab, targetPoint);
                target.MoveLiveTab(tab, index);
                if (source != target)
                {
                    // Raise the target window to the top without activating it.
                    SetWindowPos(new WindowInteropHelper(target).Handle, IntPtr.Zero, 0, 0, 0, 0,
                        SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
                    // The floating window is only hidden, not closed, so it can be reused if the
                    // pointer leaves the strip again.
                    if (floating?.IsVisible == true)
                    {
                        floating.Hide();
                    }
                    // An emptied Origin is hidden rather than closed, so a cancel can still move
                    // the tab back and show it again.
                    if (Origin.tabs.Count == 0 && Origin.IsVisible)
                    {
                        Origin.Hide();
                    }
                    selections.Remove(source);
                }
                AlignDraggedTab(target, screen);
                return;
            }

            // No strip is under the pointer, so the tab is detached into the floating window.
            ResetTabOffset(tab.Host);
            detached = true;
            // Only one floating window is created per drag and it is reused for the rest of the
            // drag.
            floating ??= CreateFloatingWindow();
            if (tab.Host != floating)
            {
                MainWindow old = tab.Host;
                floating.MoveLiveTab(tab, 0);
                selections.Remove(old);
            }
            PlaceFloatingWindow(screen);
            if (Origin.tabs.Count == 0 && Origin.IsVisible)
            {
                Origin.Hide();
            }
        }

        /// <summary>
        /// Pins the dragged surface so the point first grabbed stays under the cursor. The
        /// translation is pointer X in the strip, minus the slot's X, minus grabX. Example: 300 −
        /// 200 − 30 = 70 DIPs.
        /// </summary>
        private void AlignDraggedTab(MainWindow window, Point screen)
        {
            // Forces layout first, so the slot position read below reflects the MoveLiveTab that
            // just ran.
            window.TabStrip.UpdateLayout();
            FrameworkElement? surface = TabSurface(window);
            if (surface is null)
            {
                return;
            }
            Point stripPoint = window.TabStrip.PointFromScreen(screen);
            double surfaceX = surface.TranslatePoint(new Point(), window.TabStrip).X;
            surface.RenderTransform = new TranslateTransform(stripPoint.X - surfaceX - grabX, 0);
            Panel.SetZIndex(surface, 1);        // dragged surface draws above its neighbors
        }

        // The live surface must also reset at drop/cancel — including same-window drags.
        private void ResetTabOffset(MainWindow window)
        {
            FrameworkElement? surface = TabSurface(window);
            if (surface is null)
            {
                return;
            }
            surface.RenderTransform = Transform.Identity;
            Panel.SetZIndex(surface, 0);
        }

        /// <summary>
        /// Assumes the strip's children are in the same order as the window's tabs. Returns null
        /// when the tab is not in that window or the strip has fewer children.
        /// </summary>
        private FrameworkElement? TabSurface(MainWindow window)
        {
            int index = window.tabs.IndexOf(tab);
            return index >= 0 && index < window.TabStrip.Children.Count
                ? window.TabStrip.Children[index] as FrameworkElement
                : null;
        }

        /// <summary>
        /// A maximized Origin sizes the new window from its restore bounds, otherwise from its
        /// current size, and never below Origin's minimum size. It is topmost and does not activate
        /// while it follows the pointer; Finish undoes both if the tab stays in it.
        /// </summary>
        private MainWindow CreateFloatingWindow()
        {
            Rect normal = Origin.RestoreBounds;
            double width = Origin.WindowState == WindowState.Maximized && !normal.IsEmpty
                ? normal.Width : Origin.ActualWidth;
            double height = Origin.WindowState == WindowState.Maximized && !normal.IsEmpty
                ? normal.Height : Origin.ActualHeight;
            return new MainWindow(null, false, null, Origin, floatingForDrag: true)
            {
                WindowStartupLocation = WindowStartupLocation.Manual,
                Width = Math.Max(Origin.MinWidth, width),
                Height = Math.Max(Origin.MinHeight, height),
                ShowActivated = false,
                Topmost = true
            };
        }

        /// <summary>
        /// On first show the window is placed with a rough offset before any layout exists. It is
        /// then shown and laid out, the real position of the grab point inside the tab is measured,
        /// and the window is moved again using that position.
        /// </summary>
        private void PlaceFloatingWindow(Point screen)
        {
            MainWindow floating = this.floating!;
            IntPtr hwnd = new WindowInteropHelper(floating).EnsureHandle();
            if (!floating.IsVisible)
            {
                Move(floating, hwnd, screen, grabX + 11, grabY);
                floating.Show();
                floating.UpdateLayout();
            }
            // The detached tab is always moved in at index 0, so its surface is child 0.
            FrameworkElement surface = (FrameworkElement)floating.TabStrip.Children[0];
            Point tabPoint = floating.PointFromScreen(surface.PointToScreen(new Point(grabX, 0)));
            Move(floating, hwnd, screen, tabPoint.X, grabY);
        }

        /// <summary>
        /// Positions the window so that the client point (x, y), in DIPs, lands on the screen
        /// point. The offset is the distance from the outer window corner to the client origin.
        /// Example: screen (1000, 500), offset (8, 31), x=40, y=10 at scale 1.5 give a top-left of
        /// (932, 454).
        /// </summary>
        private static void Move(MainWindow window, IntPtr hwnd, Point screen, double x, double y)
        {
            var dpi = VisualTreeHelper.GetDpi(window);
            // If the window rectangle cannot be read, the window is left where it is.
            if (!GetWindowRect(hwnd, out NativeRect rect)) return;
            Point offset;
            if (window.IsVisible)
            {
                Point point = window.PointToScreen(new Point(0, 0));
                offset = new Point(point.X - rect.Left, point.Y - rect.Top);
            }
            else
            {
                // A hidden window cannot be measured, so the frame size is computed for a standard
                // captioned, resizable style. That call returns negative left and top margins,
                // which are negated to get the offset.
                NativeRect frame = new();
                AdjustWindowRectExForDpi(ref frame, WS_CAPTION | WS_SYSMENU | WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX, false, 0, (uint)dpi.PixelsPerInchX);
                offset = new Point(-frame.Left, -frame.Top);
            }
            SetWindowPos(hwnd, IntPtr.Zero,
                (int)Math.Round(screen.X - offset.X - x * dpi.DpiScaleX),
                (int)Math.Round(screen.Y - offset.Y - y * dpi.DpiScaleY),
                0, 0, SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
        }

        /// <summary>
        /// Walks top-level windows from the top of the Z order. The floating window is skipped
        /// because it sits under the pointer. Windows that are not a MainWindow with an environment
        /// are passed over, so the first matching MainWindow under the point decides. It yields
        /// null when the point misses that window's drop zone, even if a lower window's strip is
        /// there.
        /// </summary>
        private MainWindow? FindTabStrip(Point screen)
        {
            IntPtr excluded = floating == null ? IntPtr.Zero : new WindowInteropHelper(floating).Handle;
            for (IntPtr hwnd = GetTopWindow(IntPtr.Zero); hwnd != IntPtr.Zero; hwnd = GetWindow(hwnd, GW_HWNDNEXT))
            {
                if (hwnd == excluded || !IsWindowVisible(hwnd) || IsIconic(hwnd) || !GetWindowRect(hwnd, out NativeRect rect) || !rect.Contains(screen))
                {
                    continue;
                }
                if (HwndSource.FromHwnd(hwnd)?.RootVisual is MainWindow window && window.environment != null)
                {
                    var dropZone = window.TabBarDropZone;
                    Point local = dropZone.PointFromScreen(screen);
                    // The tab's own window accepts 13 DIPs above and below the bar so small
                    // vertical slips do not detach it. Example: a bar 36 high accepts Y from −13
                    // to 49 there, but only 0 to 36 in other windows.
                    const int sameWindowOverflow = 13;
                    bool sameWindow = window == tab.Host;
                    bool inXRange = local.X >= 0 && local.X <= dropZone.ActualWidth;
                    bool inYRange = local.Y >= -(sameWindow ? sameWindowOverflow : 0)
                        && local.Y <= dropZone.ActualHeight + (sameWindow ? sameWindowOverflow : 0);
                    return inXRange && inYRange ? window : null;
                }
            }
            return null;
        }

        private void Finish(bool cancel)
        {
            // The timer is stopped first so no further pointer update runs while windows are being
            // closed.
            timer.Stop();
            if (Mouse.Captured == Origin)
            {
                Mouse.Capture(null);
            }
            ResetTabOffset(tab.Host);
            if (cancel && started)
            {
                // While the tab is still in Origin it counts among Origin's tabs, so the last
                // valid index is one lower. Example: 3 tabs including the dragged one and
                // originalIndex 5 clamp to 2.
                int maximum = Origin.tabs.Count - (tab.Host == Origin ? 1 : 0);
                int target = Math.Clamp(originalIndex, 0, maximum);
                Origin.MoveLiveTab(tab, target);
                if (!Origin.IsVisible)
                {
                    Origin.Show();
                }
            }
            Current = null;
            // Read after any cancel move, so this is where the tab finally lives.
            MainWindow destination = tab.Host;
            if (detached)
            {
                // If the floating window keeps the tab, it becomes an ordinary window: no longer
                // topmost, activated when shown, with its update timer running.
                if (floating == destination)
                {
                    destination.Topmost = false;
                    destination.ShowActivated = true;
                    destination.updateTimer.Start();
                }
                else
                {
                    floating?.Close();
                }
                if (Origin != destination && Origin.tabs.Count == 0)
                {
                    Origin.Close();
                }
                destination.Activate();
            }
            // A last tab dragged straight into another window's strip also leaves Origin empty.
            else if (Origin != destination && Origin.tabs.Count == 0)
            {
                Origin.Close();
            }
        }

        /// <summary>
        /// The high-order bit of GetAsyncKeyState is set while the key is currently down.
        /// </summary>
        private static bool Pressed(int key) => (GetAsyncKeyState(key) & 0x8000) != 0;
    }

    /// <summary>
    /// Four ints in sequential order give the Win32 RECT layout (left, top, right, bottom) that the
    /// native calls fill.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct NativeRect
    {
        public int Left, Top, Right, Bottom;
        /// <summary>
        /// Right and bottom are exclusive, so a point on the far edge is outside.
        /// </summary>
        public readonly bool Contains(Point point)
        {
            return point.X >= Left && point.X < Right && point.Y >= Top && point.Y < Bottom;
        }
    }

    /// <summary>
    /// One record type serves all four page lists in BrowserSettings.
    /// </summary>
    private sealed class SavedPage
    {
        public string Title { get; set; } = "";
        public string Url { get; set; } = "";
        public bool IsBookmarkFolder { get; set; }
        public string Folder { get; set; } = "";
    }

    /// <summary>
    /// Defaults supply the language from the system locale and start in "restore" mode with empty
    /// lists.
    /// </summary>
    private sealed class BrowserSettings
    {
        public string Language { get; set; } = Locale.SystemLanguage;
        public string SearchEngine { get; set; } = "PribeRo";
        public string NewsCity { get; set; } = "";
        public bool ChromeBookmarksImported { get; set; }
        public List<SavedPage> Bookmarks { get; set; } = [];
        public List<SavedPage> History { get; set; } = [];
        public List<SavedPage> ClosedTabs { get; set; } = [];
        public List<SavedPage> OpenTabs { get; set; } = [];
        public int ActiveTabIndex { get; set; }
        public string StartupMode { get; set; } = "restore";
        public List<string> StartupPages { get; set; } = [];
    }

    /// <summary>
    /// Host is settable because a drag moves a tab between windows, and the drag code reads it to
    /// learn the current window; View is fixed at creation.
    /// </summary>
    private sealed class BrowserTab
    {
        public required MainWindow Host { get; set; }
        public required LiveWebView View { get; init; }
        public string Title { get; set; } = "PribeRo Browser";
        public bool IsHome { get; set; } = true;
        public string? SearchQuery { get; set; }
        public string? LastSearchQuery { get; set; }
        public bool SearchPageVisible { get; set; }
        public int SearchRequestId { get; set; }
        public int NewsRequestId { get; set; }
        public string SearchCategory { get; set; } = "all";
        public int SearchPage { get; set; }
        public bool SearchLoading { get; set; }
        public BitmapSource? Preview { get; set; }
        public ulong PasswordNavigationId { get; set; }
        public bool PasswordPageReady { get; set; }
        public (string Origin, string Username, DateTimeOffset SubmittedAt)? LoginUsername { get; set; }
        /// <summary>
        /// Ordinal comparison, so entries that differ only in case stay distinct.
        /// </summary>
        public HashSet<string> AutoSignInAttempts { get; } = new(StringComparer.Ordinal);
    }

    private sealed class DownloadEntry
    {
        public string Path { get; set; } = "";
        public string Url { get; set; } = "";
        public string State { get; set; } = "InProgress";
        public long BytesReceived { get; set; }
        public long TotalBytes { get; set; }
        public DateTime StartedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// The members marked JsonIgnore (the live operation and the speed-sampling state) are left
        /// out of JSON serialization; the rest are written.
        /// </summary>
        [JsonIgnore] public CoreWebView2DownloadOperation? Operation { get; set; }
        [JsonIgnore] public DateTime LastRenderedAt { get; set; }
        [JsonIgnore] public DateTime LastSpeedSampleAt { get; set; }
        [JsonIgnore] public long LastSpeedSampleBytes { get; set; }
        [JsonIgnore] public double SmoothedBytesPerSecond { get; set; }
    }

    private enum BookmarkPlacement { Before, Into, After }

    /// <summary>
    /// Two sequential ints match the Win32 POINT layout for native cursor calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct CursorPoint
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Locale indexes that T() is given by name.
    /// </summary>
    private static class Strings
    {
        public const int NewTab = 0, NoEntries = 15, DownloadCompleted = 17, DownloadMissingFile = 18;
    }

    private enum FillMode
    {
        Manual,
        FieldClick,
        AutoSignIn
    }
}
