/*
 * Builds a settings window entirely in code, with a navigation column on the left and a scrolling
 * content column on the right. Every navigation click or language change calls Render, which
 * clears both columns and rebuilds them for the current section. Choices are held in fields and
 * sent to the save callback as a snapshot each time one changes. The About page starts an update
 * check whose result only lands if that page is still the latest one shown. The password page and
 * its static editor dialog read and write through the shared PasswordVault.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BrinoLio;

/// <summary>
/// Keeps the user's choices in mutable fields; the rebuilt controls read them on each render and
/// write them back from their event handlers.
/// </summary>
internal sealed class SettingsWindow : Window
{
    private readonly Action<SettingsState> save;
    /// <summary>
    /// Called once per About render; it may throw, and CheckAboutAsync turns any exception into a
    /// failed state.
    /// </summary>
    private readonly Func<Task<AboutUpdateState>> checkUpdate;
    private string language;
    private string section = "startup";
    private string searchEngine;
    private string startupMode;
    private List<string> startupPages;
    /// <summary>
    /// Counts About renders so an update result that arrives late can tell it is stale.
    /// </summary>
    private int aboutCheckId;
	private readonly PasswordVault passwordVault;
	/// <summary>
	/// Set by RenderPasswords to its local Load function and never cleared, so RefreshPasswords
	/// must also check the current section.
	/// </summary>
	private Action? reloadPasswordList;
    private readonly StackPanel navigation = new();
    private readonly StackPanel content = new();
    /// <summary>
    /// A single TextBlock reused on every render; it must be removed from content before being
    /// added again, because a WPF element can have only one parent.
    /// </summary>
    private readonly TextBlock title = new();

    public SettingsWindow(
        string language,
        string searchEngine,
        string startupMode,
		IEnumerable<string> startupPages,
        Action<SettingsState> save,
        Func<Task<AboutUpdateState>> checkUpdate,
		PasswordVault passwordVault,
		string initialSection = "startup")
    {
        this.language = language;
        this.searchEngine = searchEngine;
        // Any unknown startup mode falls back to "restore", so the startup radio group always has
        // exactly one match.
        this.startupMode = startupMode is "newTab" or "specific" ? startupMode : "restore";
        // Takes a private copy so later changes to the caller's sequence do not reach the window.
        this.startupPages = startupPages.ToList();
        this.save = save;
        this.checkUpdate = checkUpdate;
		this.passwordVault = passwordVault;
		// Only "about" and "passwords" survive SectionKey; any other requested section, such as
		// "search", opens on startup.
		section = SectionKey(initialSection);

        Width = 900;
        Height = 610;
        MinWidth = 690;
        MinHeight = 460;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = Brush("#F5F8FB");
        FontFamily = new FontFamily("Segoe UI");

        var shell = new Grid();
        shell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(245) });
        shell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var settingsNavigation = new Border
        {
            Background = Brushes.White,
            BorderBrush = Brush("#DCE8F0"),
            BorderThickness = new Thickness(0, 0, 1, 0),
            Padding = new Thickness(18, 26, 14, 20),
            Child = navigation,
        };
        shell.Children.Add(settingsNavigation);

        var settingsScroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(32, 28, 32, 24),
            Content = content,
        };
        Grid.SetColumn(settingsScroll, 1);
        shell.Children.Add(settingsScroll);
        Content = shell;
        // Builds the first page right away, so the window has content before it is shown.
        Render();
    }

    /// <summary>
    /// Looks up text by position in the language's row of Copy, falling back to the English row for
    /// unknown codes; an index past the row's end throws.
    /// </summary>
    private string L(int index) => Copy.GetValueOrDefault(language, Copy["en"])[index];
    private string A(int index) => AboutLocale.Get(language, index);
    private static SolidColorBrush Brush(string color) => new((Color)ColorConverter.ConvertFromString(color));

    /// <summary>
    /// Lets other code switch an open window to a section and bring it to the front; the key is
    /// normalized the same way as in the constructor.
    /// </summary>
    public void ShowSection(string key)
    {
        section = SectionKey(key);
        Render();
        Activate();
    }

    private static string SectionKey(string key) => key is "about" or "passwords" ? key : "startup";

    private string P(PasswordText text) => PasswordLocale.Get(language, text);

    /// <summary>
    /// Rebuilds the whole window from the fields, so any state held only in the old controls is
    /// lost, such as unsaved text in the addresses box.
    /// </summary>
    private void Render()
    {
        Title = L(0) + " · PribeRo Browser";
        // Clearing content here also detaches the shared title block, which makes re-adding it
        // further down legal.
        navigation.Children.Clear();
        content.Children.Clear();

        navigation.Children.Add(new TextBlock()
        {
            Text = L(0),
            FontSize = 22,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brush("#15364A"),
            Margin = new Thickness(10, 0, 0, 24),
        });
		// Keys in this list must match the section strings tested below, or the button would open
		// the About page through the final else.
		foreach (var (key, item, icon) in new[]
        {
            ("startup", L(1), "◷"),
            ("default", L(6), "▣"),
            ("search", L(9), "⌕"),
            ("language", L(10), "◎"),
            ("passwords", P(PasswordText.Title), "⚿"),
            ("about", A(0), "ⓘ")
        })
        {
            var selected = section == key;
            var button = new Button()
            {
                Content = icon + "     " + item,
                Height = 43,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(12, 0, 8, 0),
                Background = selected ? Brush("#DDEFFA") : Brushes.Transparent,
                Foreground = selected ? Brush("#076FA8") : Brush("#385366"),
                BorderThickness = new Thickness(0),
                FontSize = 14,
                FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 0, 5),
            };
            button.Click += (_, _) =>
            {
                // Assigns the key directly without SectionKey, so every listed section can be
                // reached from here.
                section = key;
                Render();
            };
            navigation.Children.Add(button);
        }

        // The default arm covers "startup" and any unexpected key.
        title.Text = section switch
        {
            "default" => L(6),
            "search" => L(9),
            "language" => L(10),
			"passwords" => P(PasswordText.Title),
            "about" => A(0),
            _ => L(1),
        };
        title.FontSize = 23;
        title.FontWeight = FontWeights.SemiBold;
        title.Foreground = Brush("#15364A");
        title.Margin = new Thickness(0, 0, 0, 22);
        content.Children.Add(title);

        // About is the fallback branch, so a section string not matched above still shows a page.
        if (section == "startup") RenderStartup();
        else if (section == "default") RenderDefault();
        else if (section == "search") RenderSearch();
        else if (section == "language") RenderLanguage();
		else if (section == "passwords") RenderPasswords();
        else RenderAbout();
    }

    /// <summary>
    /// Creates a styled card, adds it to the content column right away, and returns it so the
    /// caller can set its child.
    /// </summary>
    private Border Card()
    {
        var card = new Border
        {
            Background = Brushes.White,
            BorderBrush = Brush("#DCE8F0"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(18),
            MaxWidth = 590,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        content.Children.Add(card);
        return card;
    }

    private void RenderStartup()
    {
        var stack = new StackPanel();
        Card().Child = stack;

        foreach (var (key, label) in new[]
        {
            ("newTab", L(2)),
            ("restore", L(3)),
            ("specific", L(4)),
        })
        {
            // IsChecked is set before the Checked handler is attached, so building the group does
            // not trigger a save.
            var option = new RadioButton()
            {
                Content = label,
                GroupName = "StartupMode",
                IsChecked = startupMode == key,
                FontSize = 15,
                Foreground = Brush("#233F52"),
                Margin = new Thickness(2, 11, 2, 13),
            };
            // Only the newly checked button raises Checked, so each user choice saves once.
            option.Checked += (_, _) =>
            {
                startupMode = key;
                Save();
            };
            stack.Children.Add(option);
        }
        stack.Children.Add(new Border
        {
            BorderBrush = Brush("#E8EEF3"),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Margin = new Thickness(0, 7, 0, 15),
        });
        stack.Children.Add(new TextBlock()
        {
            Text = L(5),
            Foreground = Brush("#5B7383"),
            FontSize = 13,
            Margin = new Thickness(2, 0, 0, 8),
        });
        var addresses = new TextBox()
        {
            Text = string.Join(Environment.NewLine, startupPages),
            AcceptsReturn = true,
            TextWrapping = TextWrapping.NoWrap,
            MinHeight = 96,
            MaxHeight = 170,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(10),
            FontSize = 14,
            BorderBrush = Brush("#C8DBE8"),
            BorderThickness = new Thickness(1),
        };
        void SyncAddresses()
        {
            // Take(10) runs after filtering and de-duplication, so invalid lines do not use up the
            // limit.
            startupPages = addresses.Text
                .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(value => value.Contains("://", StringComparison.Ordinal)
                    ? value
                    : "https://" + value)
                .Where(value => Uri.TryCreate(value, UriKind.Absolute, out var uri)
                    && uri.Scheme is "http" or "https")
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(10)
                .ToList();
            Save();
        }
        stack.Children.Add(addresses);

        var saveAddresses = new Button()
        {
            Content = L(11),
            Width = 94,
            Height = 34,
            HorizontalAlignment = HorizontalAlignment.Right,
            Background = Brush("#0B81BE"),
            Foreground = Brushes.White,
            BorderThickness = new Thickness(0),
            Cursor = Cursors.Hand,
            Margin = new Thickness(0, 12, 0, 0),
        };
        saveAddresses.Click += (_, _) => SyncAddresses();
        // Saving when focus leaves the box keeps the list in step even if the Save button is never
        // pressed.
        addresses.LostKeyboardFocus += (_, _) => SyncAddresses();
        stack.Children.Add(saveAddresses);
    }

    private void RenderDefault()
    {
        var stack = new StackPanel();
        Card().Child = stack;
        stack.Children.Add(new TextBlock()
        {
            Text = "PribeRo Browser",
            FontSize = 19,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brush("#15364A"),
            Margin = new Thickness(0, 0, 0, 8),
        });
        stack.Children.Add(new TextBlock()
        {
            Text = L(8),
            FontSize = 14,
            Foreground = Brush("#5B7383"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 21),
        });
        var button = new Button()
        {
            Content = L(7),
            MinWidth = 240,
            Height = 40,
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(15, 0, 15, 0),
            Background = Brush("#0B81BE"),
            Foreground = Brushes.White,
            BorderThickness = new Thickness(0),
            FontSize = 14,
            Cursor = Cursors.Hand,
        };
        // Opens the Windows default apps settings page for this app's registered name through the
        // shell; this window changes no setting itself.
        button.Click += (_, _) => Process.Start(new ProcessStartInfo(
            "ms-settings:defaultapps?registeredAppUser=PribeRo%20Browser")
        { UseShellExecute = true });
        stack.Children.Add(button);
    }

    private void RenderSearch()
    {
        var stack = new StackPanel();
        Card().Child = stack;
        // The engine's display name is also the value stored and compared, so these strings must
        // match what the save receiver expects.
        foreach (var engine in new[] { "PribeRo", "Bing", "Brave", "DuckDuckGo" })
        {
            var option = new RadioButton()
            {
                Content = engine,
                GroupName = "Engine",
                IsChecked = searchEngine == engine,
                FontSize = 15,
                Foreground = Brush("#233F52"),
                Margin = new Thickness(2, 11, 2, 13),
            };
            option.Checked += (_, _) =>
            {
                searchEngine = engine;
                Save();
            };
            stack.Children.Add(option);
        }
    }

    private void RenderLanguage()
    {
        var stack = new StackPanel();
        Card().Child = stack;
        var selector = new ComboBox
        {
            Height = 39,
            MaxWidth = 300,
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = 14,
            Padding = new Thickness(8, 3, 8, 3),
        };
        // Every item is marked selected or not before the handler is attached, so filling the list
        // raises no save.
        foreach (var (code, label) in Locale.Languages)
        {
            selector.Items.Add(new ComboBoxItem
            {
                Content = label,
                Tag = code,
                IsSelected = code == language,
            });
        }
        // Only a real change of language saves and re-renders; the re-render swaps every label
        // into the new language and replaces this selector.
        selector.SelectionChanged += (_, _) =>
        {
            if (selector.SelectedItem is ComboBoxItem { Tag: string newLanguage }
                && newLanguage != language)
            {
                language = newLanguage;
                Save();
                Render();
            }
        };
        stack.Children.Add(selector);
    }

    private void RenderAbout()
    {
        // ToString(3) gives major.minor.build; "0.0.0" is shown when the assembly has no version.
        var version = typeof(SettingsWindow).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        var stack = new StackPanel();
        Card().Child = stack;
        var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 18) };
        var icon = Path.Combine(AppContext.BaseDirectory, "Assets", "pribero-browser.png");
        // The logo is optional; when the asset file is missing the header shows only the name.
        if (File.Exists(icon))
        {
            header.Children.Add(new Image
            {
                Source = new BitmapImage(new Uri(icon)),
                Width = 36,
                Height = 36,
                Margin = new Thickness(0, 0, 12, 0),
            });
        }
        header.Children.Add(new TextBlock
        {
            Text = "PribeRo Browser",
            FontSize = 22,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brush("#15364A"),
            VerticalAlignment = VerticalAlignment.Center,
        });
        stack.Children.Add(header);
        // Starts with A(1) and is rewritten by CheckAboutAsync once the update check finishes.
        var status = new TextBlock
        {
            Text = A(1),
            FontSize = 15,
            Foreground = Brush("#087FC5"),
            Margin = new Thickness(0, 0, 0, 7),
            TextWrapping = TextWrapping.Wrap,
        };
        stack.Children.Add(status);
        stack.Children.Add(new TextBlock
        {
            Text = string.Format(A(4), version),
            FontSize = 13,
            Foreground = Brush("#5B7383"),
            Margin = new Thickness(0, 0, 0, 20),
        });
        stack.Children.Add(new Border
        {
            BorderBrush = Brush("#E8EEF3"),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Margin = new Thickness(0, 0, 0, 6),
        });
        foreach (var (item, url) in new[]
        {
            (A(5), "https://browser-home.example/"),
            (A(6), "https://browser-home.example/gizlilik-politikasi.html"),
            (A(7), "https://browser-home.example/kullanim-kosullari.html")
        })
        {
            var button = new Button
            {
                Content = item + "  ↗",
                Height = 39,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = Brush("#12638D"),
                Cursor = Cursors.Hand,
                FontSize = 14,
            };
            // Shell execute hands the address to the system's default handler instead of treating
            // it as an executable.
            button.Click += (_, _) => Process.Start(new ProcessStartInfo(url)
            { UseShellExecute = true });
            stack.Children.Add(button);
        }

        var updateStack = new StackPanel();
        var updateCard = Card();
        updateCard.Margin = new Thickness(0, 20, 0, 0);
        updateCard.Child = updateStack;
        updateStack.Children.Add(new TextBlock
        {
            Text = A(8),
            FontSize = 14,
            Foreground = Brush("#385366"),
            Margin = new Thickness(0, 0, 0, 10),
        });
        updateStack.Children.Add(new TextBlock
        {
            Text = A(9),
            FontSize = 12,
            Foreground = Brush("#6A8090"),
        });
        // Each About render gets a new id, and the check started here holds on to it to compare
        // later.
        var requestId = ++aboutCheckId;
        // The task is not awaited so the page shows at once; CheckAboutAsync catches errors from
        // the check itself.
        _ = CheckAboutAsync(status, requestId);
    }

    /// <summary>
    /// Awaits the update check and shows its outcome in the status block. Because it is started
    /// from the UI thread, the await resumes there, so the block can be changed directly.
    /// </summary>
    private async Task CheckAboutAsync(TextBlock status, int requestId)
    {
        AboutUpdateState state;
        try
        {
            state = await checkUpdate();
        }
        catch
        {
            state = new AboutUpdateState(false, false);
        }
        // Drops the result if the user has left About or a newer render started its own check; the
        // old status block is then no longer shown.
        if (section != "about" || requestId != aboutCheckId)
            return;
        // Ready wins. Otherwise only CheckSucceeded == true shows A(2), and false or null both
        // show A(3).
        status.Text = state.Ready
            ? UpdateLocale.Get(language)
            : state.CheckSucceeded == true ? A(2) : A(3);
        // The alternate color is used only when CheckSucceeded is exactly false; a null result
        // keeps the normal color.
        status.Foreground = Brush(state.CheckSucceeded == false ? "#B3503D" : "#087FC5");
    }

    /// <summary>
    /// Sends a snapshot of all four choices every time; the pages list is copied so the receiver
    /// does not share the window's list.
    /// </summary>
    private void Save()
    {
        save(new(language, searchEngine, startupMode, startupPages.ToList()));
    }

	/// <summary>
	/// Lets other code reload the password list after the vault changes, and does nothing when
	/// another section is showing.
	/// </summary>
	internal void RefreshPasswords()
	{
		if (section == "passwords")
			reloadPasswordList?.Invoke();
	}

	/// <summary>
	/// Builds the password page. Load reads all accounts from the vault into the captured accounts
	/// list, and Filter redraws matching rows from that list. The add button's enabled state
	/// doubles as the record of whether the last Load succeeded.
	/// </summary>
	private void RenderPasswords()
	{
		var stack = new StackPanel();
		Card().Child = stack;
		stack.Children.Add(new TextBlock
		{
			Text = P(PasswordText.Description),
			TextWrapping = TextWrapping.Wrap,
			Foreground = Brush("#5B7383"),
			Margin = new Thickness(0, 0, 0, 16)
		});
		var searchLabel = new Label { Content = P(PasswordText.Search), Padding = new Thickness(0, 0, 0, 5) };
		stack.Children.Add(searchLabel);
		var searchRow = new DockPanel();
		stack.Children.Add(searchRow);
		var addButton = PasswordButton(P(PasswordText.Add), true);
		addButton.Margin = new Thickness(10, 0, 0, 0);
		// The add button is added first and docked right, so the search box fills the rest of the
		// row as the DockPanel's last child.
		DockPanel.SetDock(addButton, Dock.Right);
		searchRow.Children.Add(addButton);
		var search = new TextBox { Padding = new Thickness(8, 5, 8, 5), MaxLength = 512 };
		searchLabel.Target = search;
		// Gives screen readers the visible label as the box's name.
		AutomationProperties.SetLabeledBy(search, searchLabel);
		searchRow.Children.Add(search);
		var results = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
		stack.Children.Add(results);
		IReadOnlyList<PasswordVault.Account> accounts = Array.Empty<PasswordVault.Account>();
		// Typing is ignored after a failed load, so the failure message stays instead of being
		// replaced by the empty-list text.
		search.TextChanged += (_, _) =>
		{
			if (addButton.IsEnabled)
				Filter();
		};
		addButton.Click += (_, _) =>
		{
			if (EditPassword(this, language, passwordVault))
				Load();
		};
		// Exposes Load to RefreshPasswords; the local function can be used here before its
		// declaration.
		reloadPasswordList = Load;
		Load();
		void Filter()
		{
			results.Children.Clear();
			// An empty query matches every account, since Contains with an empty string is always
			// true.
			var query = search.Text.Trim();
			foreach (var account in accounts.Where(account =>
				account.Origin.Contains(query, StringComparison.OrdinalIgnoreCase)
				|| account.Username.Contains(query, StringComparison.CurrentCultureIgnoreCase)))
			{
				var row = new DockPanel { Margin = new Thickness(0, 7, 0, 7) };
				var edit = PasswordButton(P(PasswordText.Edit));
				var delete = PasswordButton(P(PasswordText.Delete));
				delete.Margin = new Thickness(6, 0, 0, 0);
				// The accessible names add the site and user, so screen readers can tell the many
				// Edit and Delete buttons apart.
				AutomationProperties.SetName(edit, P(PasswordText.Edit) + " " + account.Origin + " " + account.Username);
				AutomationProperties.SetName(delete, P(PasswordText.Delete) + " " + account.Origin + " " + account.Username);
				// Delete is docked right first and Edit next to it, so Delete ends up rightmost
				// and the text block fills the remaining space.
				DockPanel.SetDock(delete, Dock.Right);
				DockPanel.SetDock(edit, Dock.Right);
				row.Children.Add(delete);
				row.Children.Add(edit);
				var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
				text.Children.Add(new TextBlock
				{
					Text = account.Origin,
					FontWeight = FontWeights.SemiBold,
					TextTrimming = TextTrimming.CharacterEllipsis,
					ToolTip = account.Origin
				});
				// The username line is left out for accounts with an empty username.
				if (account.Username.Length > 0)
				{
					text.Children.Add(new TextBlock
					{
						Text = account.Username,
						Foreground = Brush("#5B7383"),
						TextTrimming = TextTrimming.CharacterEllipsis
					});
				}
				row.Children.Add(text);
				results.Children.Add(row);
				// Each handler captures this iteration's account, since foreach gives each pass
				// its own variable.
				edit.Click += (_, _) =>
				{
					if (EditPassword(this, language, passwordVault, account: account))
						Load();
				};
				delete.Click += (_, _) =>
				{
					// No is the default button, so pressing Enter does not delete.
					if (MessageBox.Show(this, P(PasswordText.DeleteConfirm), P(PasswordText.Title),
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
						== MessageBoxResult.Yes)
					{
						try
						{
							passwordVault.Delete(account.Id);
							Load();
						}
						catch
						{
							// On failure the list is not reloaded, so it still shows the account.
							ShowPasswordError(this, language, PasswordText.Failure);
						}
					}
				};
			}
			// Also covers a query that matches nothing, not only an empty vault.
			if (results.Children.Count == 0)
			{
				results.Children.Add(new TextBlock
				{
					Text = P(PasswordText.Empty),
					Foreground = Brush("#5B7383")
				});
			}
		}
		// Reads the vault again and redraws. On success it re-enables adding and filters with the
		// current query. On failure it clears the cached accounts, disables adding and shows the
		// failure text.
		void Load()
		{
			try
			{
				accounts = passwordVault.List();
				addButton.IsEnabled = true;
				Filter();
			}
			catch
			{
				accounts = Array.Empty<PasswordVault.Account>();
				addButton.IsEnabled = false;
				results.Children.Clear();
				results.Children.Add(new TextBlock
				{
					Text = P(PasswordText.Failure),
					TextWrapping = TextWrapping.Wrap
				});
			}
		}
	}

	/// <summary>
	/// Shows a modal editor for a new or existing account and returns true only if the vault
	/// accepted a save. When account is set it is an edit; site, when given, fixes the address of a
	/// new entry. The dialog stays open on invalid input, duplicates or vault errors, showing a
	/// message in its error block.
	/// </summary>
	internal static bool EditPassword(
		Window owner,
		string language,
		PasswordVault vault,
		string? site = null,
		PasswordVault.Account? account = null)
	{
		string Text(PasswordText text) => PasswordLocale.Get(language, text);

		var editor = new Window
		{
			Owner = owner,
			Title = Text(account is null ? PasswordText.Add : PasswordText.Edit),
			SizeToContent = SizeToContent.Height,
			Width = 470,
			MaxHeight = SystemParameters.WorkArea.Height,
			ResizeMode = ResizeMode.NoResize,
			ShowInTaskbar = false,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			Background = Brush("#F5F8FB"),
			FontFamily = new FontFamily("Segoe UI")
		};
		var form = new StackPanel { Margin = new Thickness(25) };

		// Adds a label tied to the control for keyboard access and screen readers, then the
		// control itself or a wrapping element. Only a bare control gets the standard padding; a
		// wrapper keeps its own layout and gets only the margin.
		void Field(PasswordText label, Control control,
			FrameworkElement? content = null)
		{
			var labelControl = new Label { Content = Text(label), Target = control,
				Padding = new Thickness(0, 4, 0, 4) };
			AutomationProperties.SetLabeledBy(control, labelControl);
			form.Children.Add(labelControl);
			var element = content ?? control;
			element.Margin = new Thickness(0, 0, 0, 10);
			if (content is null)
				control.Padding = new Thickness(8, 5, 8, 5);
			form.Children.Add(element);
		}

		editor.Content = new ScrollViewer { Content = form, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
		var address = new TextBox
		{
			Text = account?.Origin ?? site ?? "https://",
			IsReadOnly = account is not null || site is not null,
			MaxLength = 2048
		};
		var username = new TextBox { Text = account?.Username ?? "", MaxLength = 512 };
		Field(PasswordText.Site, address);
		Field(PasswordText.Username, username);
		var error = new TextBlock { Foreground = Brush("#A22828"), TextWrapping = TextWrapping.Wrap };
		// The password field gets the text lookup, a loader for the stored password (none for a
		// new entry), and a callback that shows the failure text if loading fails.
		var password = new PasswordEditorField(
			Text,
			account is null ? null : () => vault.GetPassword(account),
			() => error.Text = Text(PasswordText.Failure));
		Field(PasswordText.Password, password.MaskedInput, password);
		// Copies the masked input's label to the revealed input, so both states of the field are
		// announced the same way.
		AutomationProperties.SetLabeledBy(password.RevealedInput,
			AutomationProperties.GetLabeledBy(password.MaskedInput));
		// Shown only when editing, where an empty password field is accepted.
		if (account is not null)
			form.Children.Add(new TextBlock
			{
				Text = Text(PasswordText.KeepPassword),
				TextWrapping = TextWrapping.Wrap
			});
		var autoSignIn = new CheckBox
		{
			Content = Text(PasswordText.AutoSignIn),
			IsChecked = account?.AutoSignIn ?? false,
			Margin = new Thickness(0, 8, 0, 6)
		};
		form.Children.Add(autoSignIn);
		form.Children.Add(error);
		var buttons = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(0, 14, 0, 0)
		};
		form.Children.Add(buttons);
		var cancel = PasswordButton(Text(PasswordText.Cancel));
		cancel.IsCancel = true;
		var save = PasswordButton(Text(PasswordText.Save), true);
		save.IsDefault = true;
		save.Margin = new Thickness(8, 0, 0, 0);
		buttons.Children.Add(cancel);
		buttons.Children.Add(save);
		save.Click += (_, _) =>
		{
			// Rejects an address that SiteOrigin cannot turn into an origin. A new entry also
			// needs a non-empty password, while an edit may leave it empty.
			var origin = PasswordVault.SiteOrigin(address.Text.Trim());
			var replacement = password.GetReplacement();
			if (origin is null || (account is null && replacement.Length == 0))
			{
				error.Text = Text(PasswordText.Invalid);
				return;
			}
			try
			{
				// A false result is reported as a duplicate and keeps the dialog open for changes.
				if (!vault.Save(account?.Id, origin, username.Text, replacement, autoSignIn.IsChecked == true))
				{
					error.Text = Text(PasswordText.Duplicate);
					return;
				}
				// Setting DialogResult closes the dialog and makes ShowDialog return true.
				editor.DialogResult = true;
			}
			catch
			{
				error.Text = Text(PasswordText.Failure);
			}
		};
		// Hides the password again whenever the dialog loses activation, and clears the field when
		// the dialog closes.
		editor.Deactivated += (_, _) => password.Hide();
		editor.Closed += (_, _) => password.Clear();
		editor.Loaded += (_, _) =>
		{
			// Focus goes to the first field the user can edit.
			if (address.IsReadOnly)
				username.Focus();
			else
				address.Focus();
		};
		// Cancel, Escape or closing the window leaves DialogResult unset or false, so the result
		// is false.
		return editor.ShowDialog() == true;
	}

	/// <summary>
	/// Shows a password message with an OK button under the localized password title.
	/// </summary>
	internal static void ShowPasswordError(Window owner, string language, PasswordText text)
	{
		MessageBox.Show(owner, PasswordLocale.Get(language, text),
			PasswordLocale.Get(language, PasswordText.Title),
			MessageBoxButton.OK, MessageBoxImage.Information);
	}

	/// <summary>
	/// Builds the shared password page button; accent gives the filled primary look, and all other
	/// buttons use the light one.
	/// </summary>
	private static Button PasswordButton(string label, bool accent = false)
	{
		return new Button
		{
			Content = label,
			MinHeight = 32,
			Padding = new Thickness(10, 4, 10, 4),
			Background = accent ? Brush("#0B81BE") : Brush("#F0F6FB"),
			Foreground = accent ? Brushes.White : Brush("#15364A"),
			BorderBrush = Brush("#DCE8F0"),
			BorderThickness = new Thickness(1),
			Cursor = Cursors.Hand
		};
	}

    /// <summary>
    /// One row of text per language code, read by position through L. Indices 0 to 11 are used and
    /// the English row has twelve entries, so every row must keep the same order and length.
    /// </summary>
    private static readonly Dictionary<string, string[]> Copy = new()
    {
        ["tr"] = new[] { "Ayarlar", "Açılış", "Yeni sekme sayfasını aç", "Kaldığım yerden devam et", "Belirli sayfaları aç", "Açılacak adresler (her satıra bir adres)", "Varsayılan tarayıcı", "Windows'ta varsayılan olarak ayarla", "Seçimi Windows ayarlarında onayla", "Arama motoru", "Dil", "Kaydet" },
        ["az"] = new[] { "Parametrlər", "Başlanğıc", "Yeni vərəq səhifəsini aç", "Qaldığım yerdən davam et", "Müəyyən səhifələri aç", "Açılacaq ünvanlar (hər sətirdə bir ünvan)", "Standart brauzer", "Windows-da standart olaraq seç", "Seçimi Windows parametrlərində təsdiqləyin", "Axtarış sistemi", "Dil", "Yadda saxla" },
        ["kk"] = new[] { "Параметрлер", "Іске қосылғанда", "Жаңа қойынды бетін ашу", "Қалған жерден жалғастыру", "Белгілі беттерді ашу", "Ашылатын мекенжайлар (әр жолға біреу)", "Әдепкі браузер", "Windows жүйесінде әдепкі етіп орнату", "Таңдауды Windows параметрлерінде растаңыз", "Іздеу жүйесі", "Тіл", "Сақтау" },
        ["ky"] = new[] { "Жөндөөлөр", "Ишке киргенде", "Жаңы өтмөк барагын ачуу", "Калган жерден улантуу", "Белгилүү барактарды ачуу", "Ачыла турган даректер (ар сапка бирөө)", "Демейки браузер", "Windows ичинде демейки кылып коюу", "Тандоону Windows жөндөөлөрүнөн ырастаңыз", "Издөө тутуму", "Тил", "Сактоо" },
        ["uz"] = new[] { "Sozlamalar", "Ishga tushganda", "Yangi varaq sahifasini ochish", "Qolgan joydan davom etish", "Belgilangan sahifalarni ochish", "Ochiladigan manzillar (har qatorga bittadan)", "Standart brauzer", "Windows'da standart qilib belgilash", "Tanlovni Windows sozlamalarida tasdiqlang", "Qidiruv tizimi", "Til", "Saqlash" },
        ["tk"] = new[] { "Sazlamalar", "Başlanda", "Täze sahypany aç", "Galan ýerimden dowam et", "Belli sahypalary aç", "Açyljak salgylar (her setire bir salgy)", "Adaty brauzer", "Windows-da adaty edip belle", "Saýlawy Windows sazlamalarynda tassyklaň", "Gözleg ulgamy", "Dil", "Ýatda sakla" },
        ["de"] = new[] { "Einstellungen", "Beim Start", "Seite „Neuer Tab“ öffnen", "Zuletzt angesehene Seiten öffnen", "Bestimmte Seite oder Seiten öffnen", "Adressen beim Start (eine pro Zeile)", "Standardbrowser", "In Windows als Standard festlegen", "Auswahl in den Windows-Einstellungen bestätigen", "Suchmaschine", "Sprache", "Speichern" },
        ["en"] = new[] { "Settings", "On startup", "Open the New Tab page", "Continue where you left off", "Open a specific page or set of pages", "Startup addresses (one per line)", "Default browser", "Set as default in Windows", "Confirm your choice in Windows Settings", "Search engine", "Language", "Save" },
        ["fr"] = new[] { "Paramètres", "Au démarrage", "Ouvrir la page Nouvel onglet", "Reprendre là où vous vous êtes arrêté", "Ouvrir une ou plusieurs pages spécifiques", "Adresses à ouvrir (une par ligne)", "Navigateur par défaut", "Définir par défaut dans Windows", "Confirmez votre choix dans les paramètres Windows", "Moteur de recherche", "Langue", "Enregistrer" },
        ["it"] = new[] { "Impostazioni", "All'avvio", "Apri la pagina Nuova scheda", "Continua da dove avevi interrotto", "Apri una o più pagine specifiche", "Indirizzi da aprire (uno per riga)", "Browser predefinito", "Imposta come predefinito in Windows", "Conferma la scelta nelle impostazioni di Windows", "Motore di ricerca", "Lingua", "Salva" },
        ["ru"] = new[] { "Настройки", "При запуске", "Открывать новую вкладку", "Продолжать с того же места", "Открывать заданные страницы", "Адреса при запуске (по одному в строке)", "Браузер по умолчанию", "Сделать браузером по умолчанию в Windows", "Подтвердите выбор в настройках Windows", "Поисковая система", "Язык", "Сохранить" },
    };
}
