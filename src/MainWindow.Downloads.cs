/*
 * Tracks WebView2 downloads in the window's shared downloads list and shows them in the toolbar, a
 * status panel, the taskbar and a popup. Progress and state events from each operation reach
 * UpdateDownload on the dispatcher. UpdateDownload copies byte counts and state into the entry and
 * keeps a smoothed transfer rate. It redraws at most every 350 ms, except on state changes, which
 * always redraw and also save the list as JSON. The redraw refreshes the button's indicator, arrow
 * animation and status timer, then the status text, taskbar progress and the popup rows, which are
 * rebuilt from scratch each time.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;

namespace BrinoLio;

public partial class MainWindow
{
    /// <summary>
    /// Finds a path in DownloadDirectory that no file occupies at the moment of the check, by
    /// appending " (n)" to the stem and counting up from 1. Example: if "report.pdf" and "report
    /// (1).pdf" both exist, the loop tries "report (1).pdf" and then returns "report (2).pdf".
    /// </summary>
    private static string UniqueDownloadPath(string fileName)
    {
        var stem = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var path = Path.Combine(DownloadDirectory, fileName);
        var index = 1;
        while (File.Exists(path)) path = Path.Combine(DownloadDirectory, $"{stem} ({index++}){extension}");
        return path;
    }
    /// <summary>
    /// Overwrites DownloadHistoryFile with the whole list as JSON. Any exception is swallowed, so a
    /// failed write never reaches the UI event that triggered it.
    /// </summary>
    private void SaveDownloads() { try { File.WriteAllText(DownloadHistoryFile, JsonSerializer.Serialize(downloads)); } catch { } }
    private void UpdateDownload(DownloadEntry entry, bool force = false)
    {
        // Entries with no live Operation keep their stored values and are not redrawn.
        var operation = entry.Operation; if (operation == null) return;
        entry.BytesReceived = operation.BytesReceived;
        // TotalBytesToReceive is a nullable ulong. An unknown size becomes 0, and sizes above
        // long.MaxValue are capped so the cast cannot turn negative.
        entry.TotalBytes = (long)Math.Min(operation.TotalBytesToReceive ?? 0, (ulong)long.MaxValue);
        // State is stored as the enum name, and the rest of the code compares these strings.
        entry.State = operation.State.ToString();
        var now = DateTime.UtcNow;
        var elapsed = (now - entry.LastSpeedSampleAt).TotalSeconds;
        // Samples are taken at least 0.5 s apart, so bursts of byte events do not give noisy
        // rates.
        if (entry.State == "InProgress" && elapsed >= 0.5)
        {
            var delta = entry.BytesReceived - entry.LastSpeedSampleBytes;
            // With no new bytes, the sample point stays put and its age keeps growing.
            // UpdateDownloadStatus uses that age to drop the estimate once it passes 5 s.
            if (delta > 0)
            {
                var rate = delta / elapsed;
                // Exponential moving average: the first rate is taken as is, and later ones blend
                // 70% old with 30% new. Example: smoothed 1,000,000 B/s and a new rate of
                // 2,000,000 B/s give 1,300,000 B/s.
                entry.SmoothedBytesPerSecond = entry.SmoothedBytesPerSecond <= 0 ? rate
                    : entry.SmoothedBytesPerSecond * 0.7 + rate * 0.3;
                entry.LastSpeedSampleAt = now;
                entry.LastSpeedSampleBytes = entry.BytesReceived;
            }
        }
        // A cancel by the user is given its own "Canceled" state, so its row shows the cancel text
        // rather than the interrupted text.
        if (entry.State == "Interrupted" && operation.InterruptReason == Microsoft.Web.WebView2.Core.CoreWebView2DownloadInterruptReason.UserCanceled)
            entry.State = "Canceled";
        // Only forced updates come from state changes, so the completion message is shown once and
        // not on every byte event.
        if (force && entry.State == "Completed")
            StatusText.Text = T(Strings.DownloadCompleted) + ": " + Path.GetFileName(entry.Path);
        // Byte events redraw at most every 350 ms. Forced updates always redraw and also save the
        // list.
        if (force || (DateTime.UtcNow - entry.LastRenderedAt).TotalMilliseconds > 350)
        {
            entry.LastRenderedAt = DateTime.UtcNow;
            if (force) SaveDownloads();
            UpdateDownloadsButton();
            RenderDownloads();
        }
    }
    private void UpdateDownloadsButton()
    {
        if (DownloadsButton == null) return;
        var hasActive = downloads.Any(item => item.State == "InProgress");
        // hasNewDownloads keeps the indicator lit after every download has finished.
        var showIndicator = hasActive || hasNewDownloads;
        DownloadsButton.Foreground = new SolidColorBrush(showIndicator ? Color.FromRgb(0, 119, 185) : Color.FromRgb(23, 53, 74));
        DownloadsButton.Background = showIndicator ? new SolidColorBrush(Color.FromRgb(226, 243, 252)) : Brushes.Transparent;
        DownloadsButton.BorderBrush = showIndicator ? new SolidColorBrush(Color.FromRgb(0, 119, 185)) : Brushes.Transparent;
        DownloadsButton.BorderThickness = showIndicator ? new Thickness(0, 0, 0, 2) : new Thickness(0);
        // The animation is only replaced when the active state flips, so repeated calls do not
        // restart the bounce.
        if (hasActive != downloadArrowAnimating)
        {
            downloadArrowAnimating = hasActive;
            DownloadArrowTransform.BeginAnimation(TranslateTransform.YProperty,
                hasActive ? new DoubleAnimation(-2, 2, TimeSpan.FromSeconds(0.9)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever, EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } } : null);
            // Passing null removes the animation. Setting Y to 0 then leaves the arrow in its
            // neutral position.
            if (!hasActive) DownloadArrowTransform.Y = 0;
        }
        // The status timer runs only while at least one download is in progress.
        if (hasActive && !downloadStatusTimer.IsEnabled) downloadStatusTimer.Start();
        else if (!hasActive && downloadStatusTimer.IsEnabled) downloadStatusTimer.Stop();
        UpdateDownloadStatus();
    }
    private void UpdateDownloadStatus()
    {
        if (DownloadStatusPanel == null) return;
        // Shows the first in-progress entry. New downloads are inserted at index 0, so this is the
        // newest active one.
        var active = downloads.FirstOrDefault(item => item.State == "InProgress");
        DownloadStatusPanel.Visibility = active == null ? Visibility.Collapsed : Visibility.Visible;
        if (active == null)
        {
            if (TaskbarItemInfo != null) TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            return;
        }
        string size = active.TotalBytes > 0 ? FormatBytes(active.BytesReceived) + " / " + FormatBytes(active.TotalBytes) : FormatBytes(active.BytesReceived);
        // Remaining time is the remaining bytes divided by the smoothed rate, minus the age of the
        // last sample, clamped to 0–359999 s. It is -1 when the size is unknown, no rate exists
        // yet, or the sample is 5 s old or more. Example: 10,000,000 bytes left at 2,000,000 B/s
        // with a 1 s old sample gives 4 s.
        double remainingSeconds = active.TotalBytes > active.BytesReceived && active.SmoothedBytesPerSecond > 0
            && (DateTime.UtcNow - active.LastSpeedSampleAt).TotalSeconds < 5
            ? Math.Clamp((active.TotalBytes - active.BytesReceived) / active.SmoothedBytesPerSecond
                         - (DateTime.UtcNow - active.LastSpeedSampleAt).TotalSeconds, 0, 359999)
            : -1;
        var estimate = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(0, remainingSeconds)));
        // Rounded-up seconds are shown as h:mm:ss from one hour up and m:ss below that. Example:
        // 3725 s gives "1:02:05" and 65 s gives "1:05".
        var timeText = estimate.TotalHours >= 1 ? $"{(int)estimate.TotalHours}:{estimate.Minutes:00}:{estimate.Seconds:00}" : $"{estimate.Minutes}:{estimate.Seconds:00}";
        // The time part is appended only when an estimate exists.
        var remaining = remainingSeconds >= 0 ? " · " + string.Format(DownloadLocale.Get(settings.Language, 7), timeText) : "";
        DownloadStatusText.Text = DownloadLocale.Get(settings.Language, 0) + " · " + size + remaining;
        if (TaskbarItemInfo == null) return;
        // Completed entries still in the list count toward taskbar progress, so finished files add
        // their full size. Any in-progress entry of unknown size switches the bar to
        // indeterminate.
        var counted = downloads.Where(item => item.State is "InProgress" or "Completed").ToList();
        bool anyUnknown = counted.Any(item => item.State == "InProgress" && item.TotalBytes <= 0);
        if (anyUnknown) TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
        else
        {
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            // Each total is at least 1, which keeps the divisor above zero. Example: a completed
            // 100 MB file plus 50 of 100 MB in progress gives 150/200 = 0.75.
            TaskbarItemInfo.ProgressValue = Math.Clamp((double)counted.Sum(item => item.BytesReceived) / counted.Sum(item => Math.Max(1, item.TotalBytes)), 0, 1);
        }
    }
    private void RenderDownloads()
    {
        if (DownloadItemsPanel == null) return;
        DownloadItemsPanel.Children.Clear();
        if (downloads.Count == 0)
        {
            DownloadItemsPanel.Children.Add(new TextBlock { Text = T(Strings.NoEntries), Margin = new Thickness(18, 24, 18, 30), Foreground = new SolidColorBrush(Color.FromRgb(91, 115, 131)), FontSize = 14 });
            return;
        }
        // Shows at most the 40 newest entries. The list itself can hold up to 100.
        foreach (var entry in downloads.Take(40))
        {
            var row = new Border { Padding = new Thickness(16, 10, 12, 10), BorderBrush = new SolidColorBrush(Color.FromRgb(228, 238, 245)), BorderThickness = new Thickness(0, 0, 0, 1) };
            var rowPanel = new StackPanel();
            var top = new DockPanel { LastChildFill = true };
            var actions = new StackPanel { Orientation = Orientation.Horizontal };
            // Cancel appears only while a download is in progress and has a live operation. The
            // open-file and show-in-folder actions appear only for completed files still on disk.
            if (entry.State == "InProgress" && entry.Operation != null)
                actions.Children.Add(DownloadAction("×", DownloadLocale.Get(settings.Language, 5), () => entry.Operation.Cancel()));
            else if (entry.State == "Completed" && File.Exists(entry.Path))
            {
                actions.Children.Add(DownloadAction("folder", DownloadLocale.Get(settings.Language, 4), () => ShowDownloadInFolder(entry.Path)));
                actions.Children.Add(DownloadAction("file", DownloadLocale.Get(settings.Language, 3), () => OpenDownloadedFile(entry.Path)));
            }
            DockPanel.SetDock(actions, Dock.Right); top.Children.Add(actions);
            var name = new TextBlock { Text = Path.GetFileName(entry.Path), FontSize = 13, FontWeight = FontWeights.Medium, Foreground = new SolidColorBrush(Color.FromRgb(17, 44, 65)), TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center, ToolTip = entry.Path };
            if (entry.State == "Completed" && File.Exists(entry.Path))
            {
                name.Cursor = Cursors.Hand; name.MouseLeftButtonUp += (_, _) => OpenDownloadedFile(entry.Path);
            }
            top.Children.Add(name); rowPanel.Children.Add(top);
            // A completed entry whose file has been removed shows the missing-file text. Any state
            // not listed falls back to the same text as in progress.
            var status = entry.State == "InProgress" ? DownloadLocale.Get(settings.Language, 0)
                         : entry.State == "Completed" ? File.Exists(entry.Path) ? DownloadLocale.Get(settings.Language, 1) : T(Strings.DownloadMissingFile)
                         : entry.State == "Canceled" ? DownloadLocale.Get(settings.Language, 6)
                         : entry.State == "Interrupted" ? DownloadLocale.Get(settings.Language, 2) : DownloadLocale.Get(settings.Language, 0);
            string size = entry.TotalBytes > 0 ? FormatBytes(entry.BytesReceived) + " / " + FormatBytes(entry.TotalBytes) : FormatBytes(entry.BytesReceived);
            // Finished rows show only the received bytes. In-progress rows show received / total
            // when the total is known.
            rowPanel.Children.Add(new TextBlock { Text = entry.State == "InProgress" ? size + " · " + status : FormatBytes(entry.BytesReceived) + " · " + status, Foreground = new SolidColorBrush(Color.FromRgb(91, 115, 131)), FontSize = 11, Margin = new Thickness(0, 3, 0, 0) });
            // The bar is indeterminate when the total is unknown. A Maximum of at least 1 keeps
            // the range valid.
            if (entry.State == "InProgress")
                rowPanel.Children.Add(new ProgressBar { Height = 3, Margin = new Thickness(0, 8, 0, 0), IsIndeterminate = entry.TotalBytes <= 0, Maximum = Math.Max(1, entry.TotalBytes), Value = entry.BytesReceived,
                    Foreground = new SolidColorBrush(Color.FromRgb(0, 119, 185)), Background = new SolidColorBrush(Color.FromRgb(224, 238, 247)) });
            row.Child = rowPanel;
            DownloadItemsPanel.Children.Add(row);
        }
    }
    /// <summary>
    /// "folder" and "file" become vector path icons, and any other string is shown as a text glyph.
    /// The tooltip is also set as the automation name for screen readers.
    /// </summary>
    private static Button DownloadAction(string icon, string tooltip, Action action)
    {
        object content = icon switch
        {
            "folder" => DownloadActionIcon("M3,7 L9,7 L11,9 L20,9 C20.55,9 21,9.45 21,10 L21,19 C21,19.55 20.55,20 20,20 L4,20 C3.45,20 3,19.55 3,19 Z"),
            "file" => DownloadActionIcon("M5,3 L14,3 L19,8 L19,21 L5,21 Z M14,3 L14,8 L19,8 M8,12 L16,12 M8,16 L15,16"),
            _ => new TextBlock { Text = icon, FontSize = 17 }
        };
        var button = new Button { Content = content, ToolTip = tooltip, Width = 30, Height = 28, BorderThickness = new Thickness(0), Background = Brushes.Transparent, Foreground = new SolidColorBrush(Color.FromRgb(69, 96, 113)) };
        AutomationProperties.SetName(button, tooltip);
        button.Click += (_, _) => action();
        return button;
    }
}
