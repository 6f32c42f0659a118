/*
 * Handles the browser window's commands: deciding whether address-bar text is a URL or a search,
 * loading search and home pages into the active tab, refreshing news on the home page, toggling
 * bookmarks, and building the main menu and tab cards. Most methods read or change the shared
 * activeTab and settings fields. Navigation methods set the tab's home and search flags before
 * loading content, then call UpdateToolbar so the toolbar matches the new state. NavigateInput
 * chooses between NavigateSearch and a direct Navigate, and ResolveAddress turns the text into the
 * URL to load. Changes to settings are stored through SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Web.WebView2.Core;

namespace BrinoLio;

public partial class MainWindow : Window
{
	/// <summary>
	/// Builds a clickable card 168 units high. A header holds an optional close button on the
	/// right, a globe badge on the left and the title in between. Below it, a preview area shows
	/// the bitmap or, when there is none, the URL as wrapped text. Releasing the left mouse button
	/// anywhere on the card runs open. When close is null, no close button is created.
	/// </summary>
	private Border TabCard(string title, string url, BitmapSource? preview, Action open, Action? close)
	{
		Border card = new Border
		{
			Height = 168.0,
			Margin = new Thickness(4.0, 0.0, 4.0, 10.0),
			Padding = new Thickness(6.0),
			Background = new SolidColorBrush(Color.FromRgb(231, 242, 251)),
			BorderBrush = new SolidColorBrush(Color.FromRgb(188, 210, 227)),
			BorderThickness = new Thickness(1.0),
			CornerRadius = new CornerRadius(10.0),
			Cursor = Cursors.Hand
		};
		DockPanel content = new DockPanel
		{
			LastChildFill = true
		};
		DockPanel header = new DockPanel
		{
			Height = 28.0,
			LastChildFill = true
		};
		if (close != null)
		{
			Button closeButton = new Button
			{
				Content = "×",
				Width = 22.0,
				Height = 22.0,
				FontSize = 17.0,
				ToolTip = T(21),
				Foreground = new SolidColorBrush(Color.FromRgb(91, 115, 131)),
				BorderThickness = new Thickness(0.0),
				Background = Brushes.Transparent
			};
			closeButton.Click += delegate(object _, RoutedEventArgs args)
			{
				// Marks the routed Click as handled before closing, so the event does not keep
				// bubbling up to ancestors after the tab is closed.
				args.Handled = true;
				close();
			};
			DockPanel.SetDock(closeButton, Dock.Right);
			header.Children.Add(closeButton);
		}
		Border iconBorder = new Border
		{
			Width = 20.0,
			Height = 20.0,
			CornerRadius = new CornerRadius(5.0),
			Background = new SolidColorBrush(Color.FromRgb(0, 127, 187)),
			Margin = new Thickness(0.0, 0.0, 5.0, 0.0)
		};
		iconBorder.Child = new TextBlock
		{
			Text = "🌐",
			FontSize = 11.0,
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center
		};
		DockPanel.SetDock(iconBorder, Dock.Left);
		header.Children.Add(iconBorder);
		TextBlock titleText = new TextBlock
		{
			Text = title,
			FontSize = 11.0,
			FontWeight = FontWeights.SemiBold,
			Foreground = new SolidColorBrush(Color.FromRgb(17, 44, 65)),
			TextTrimming = TextTrimming.CharacterEllipsis,
			VerticalAlignment = VerticalAlignment.Center
		};
		// The title is added after the icon and the optional close button, so LastChildFill gives
		// it the remaining width and long titles end in an ellipsis.
		header.Children.Add(titleText);
		DockPanel.SetDock(header, Dock.Top);
		content.Children.Add(header);
		Border previewBorder = new Border
		{
			Background = Brushes.White,
			CornerRadius = new CornerRadius(8.0),
			ClipToBounds = true
		};
		if (preview != null)
		{
			previewBorder.Child = new Image
			{
				Source = preview,
				Stretch = Stretch.UniformToFill,
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};
		}
		else
		{
			previewBorder.Child = new TextBlock
			{
				Text = url,
				FontSize = 10.0,
				FontWeight = FontWeights.SemiBold,
				Foreground = new SolidColorBrush(Color.FromRgb(91, 115, 131)),
				TextTrimming = TextTrimming.CharacterEllipsis,
				Margin = new Thickness(8.0),
				TextWrapping = TextWrapping.Wrap
			};
		}
		// The content DockPanel also fills with its last child, so the preview takes all the card
		// height left under the 28-unit header.
		content.Children.Add(previewBorder);
		card.MouseLeftButtonUp += delegate
		{
			open();
		};
		card.Child = content;
		return card;
	}

	private static bool LooksLikeAddress(string value)
	{
		if (value.Any(char.IsWhiteSpace))
		{
			return false;
		}
		if (!value.StartsWith("localhost", StringComparison.OrdinalIgnoreCase))
		{
			return Regex.IsMatch(value, "^(?:[\\p{L}\\p{N}-]+\\.)+[\\p{L}]{2,}(?::\\d+)?(?:[/?#].*)?$");
		}
		return true;
	}

	private static bool IsSearchResultsUrl(string value)
	{
		if (!Uri.TryCreate(value, UriKind.Absolute, out Uri? result))
		{
			return false;
		}
		if (!(result.Scheme == "pribero-search") || !(result.Host == "results"))
		{
			if (!result.Host.EndsWith("google.com", StringComparison.OrdinalIgnoreCase) || !(result.AbsolutePath == "/search"))
			{
				if (!result.Host.EndsWith("bing.com", StringComparison.OrdinalIgnoreCase) || (!(result.AbsolutePath == "/search") && !result.AbsolutePath.StartsWith("/images/search") && !result.AbsolutePath.StartsWith("/videos/search") && !result.AbsolutePath.StartsWith("/shop")))
				{
					if (result.Host.EndsWith("duckduckgo.com", StringComparison.OrdinalIgnoreCase))
					{
						return result.Query.Contains("q=");
					}
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Takes the first query parameter whose name is "q" in any case, and returns null for a
	/// non-absolute URL or when none is found. Plus signs become spaces before unescaping, so an
	/// encoded plus survives: "?q=a+b%2Bc" gives "a b+c".
	/// </summary>
	private static string? ReadQuery(string url)
	{
		if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? result))
		{
			return null;
		}
		string? queryPart = (from part in result.Query.TrimStart('?').Split('&')
			where part.StartsWith("q=", StringComparison.OrdinalIgnoreCase)
			select part).FirstOrDefault();
		if (queryPart == null)
		{
			return null;
		}
		return Uri.UnescapeDataString(queryPart.Substring(2).Replace('+', ' '));
	}

	/// <summary>
	/// The app's own search URLs carry an explicit category, which wins when it is one of the four
	/// known names. Otherwise substring checks run in a fixed order: images, then videos, then
	/// shopping, with "all" as the default. A URL containing both "/images/" and "tbm=shop"
	/// therefore reads as images.
	/// </summary>
	private static string SearchCategoryFromUrl(string url)
	{
		if (Uri.TryCreate(url, UriKind.Absolute, out Uri? result) && result.Scheme == "pribero-search")
		{
			string? categoryPart = (from part in result.Query.TrimStart('?').Split('&')
				where part.StartsWith("category=", StringComparison.OrdinalIgnoreCase)
				select part).FirstOrDefault();
			if (categoryPart != null)
			{
				// Substring(9) skips the text "category=". An unknown value falls through to the
				// substring checks below.
				string category = Uri.UnescapeDataString(categoryPart.Substring(9));
				if (category == "all" || category == "shopping" || category == "images" || category == "videos")
				{
					return category;
				}
			}
		}
		if (url.Contains("tbm=isch", StringComparison.OrdinalIgnoreCase) || url.Contains("udm=2", StringComparison.OrdinalIgnoreCase) || url.Contains("/images/", StringComparison.OrdinalIgnoreCase) || url.Contains("ia=images", StringComparison.OrdinalIgnoreCase))
		{
			return "images";
		}
		if (url.Contains("tbm=vid", StringComparison.OrdinalIgnoreCase) || url.Contains("udm=7", StringComparison.OrdinalIgnoreCase) || url.Contains("/videos/", StringComparison.OrdinalIgnoreCase) || url.Contains("ia=videos", StringComparison.OrdinalIgnoreCase))
		{
			return "videos";
		}
		if (url.Contains("tbm=shop", StringComparison.OrdinalIgnoreCase) || url.Contains("udm=28", StringComparison.OrdinalIgnoreCase) || url.Contains("/shop", StringComparison.OrdinalIgnoreCase) || url.Contains("ia=shopping", StringComparison.OrdinalIgnoreCase))
		{
			return "shopping";
		}
		return "all";
	}

	private string ResolveAddress(string value)
	{
		value = value.Trim();
		if (Uri.TryCreate(value, UriKind.Absolute, out Uri? result) && (result.Scheme == "http" || result.Scheme == "https"))
		{
			return result.ToString();
		}
		if (LooksLikeAddress(value))
		{
			return "https://" + value;
		}
		return SearchUrl(value, "all");
	}

	private string SearchUrl(string query, string category)
	{
		// Only the query is escaped. The category is inserted as given, so callers pass one of the
		// fixed category names.
		return "pribero-search://results/?q=" + Uri.EscapeDataString(query) + "&category=" + category;
	}

	/// <summary>
	/// Renders the search page HTML directly with NavigateToString instead of loading a search URL.
	/// It resets the category to "all" and the page to 0. It does nothing until the tab's
	/// CoreWebView2 exists, and it clears keyboard focus so the address box stops holding focus.
	/// </summary>
	private void NavigateSearch(string query)
	{
		if (string.IsNullOrWhiteSpace(query) || activeTab?.View.CoreWebView2 == null)
		{
			return;
		}
		query = query.Trim();
		activeTab.SearchQuery = query;
		activeTab.LastSearchQuery = query;
		activeTab.SearchCategory = "all";
		activeTab.SearchPage = 0;
		activeTab.SearchPageVisible = true;
		activeTab.IsHome = false;
		activeTab.View.NavigateToString(SearchPage.Build(settings.Language, query));
		UpdateToolbar();
		Keyboard.ClearFocus();
	}

	private void NavigateInput(string input)
	{
		if (string.IsNullOrWhiteSpace(input) || activeTab?.View.CoreWebView2 == null)
		{
			return;
		}
		if (!LooksLikeAddress(input.Trim()) && (!Uri.TryCreate(input.Trim(), UriKind.Absolute, out Uri? result) || (result.Scheme != "http" && result.Scheme != "https")))
		{
			NavigateSearch(input);
			return;
		}
		// Clearing SearchQuery and SearchPageVisible marks the tab as showing an ordinary page,
		// while LastSearchQuery keeps the previous search.
		activeTab.SearchQuery = null;
		activeTab.SearchPageVisible = false;
		activeTab.IsHome = false;
		activeTab.View.CoreWebView2.Navigate(ResolveAddress(input));
		UpdateToolbar();
		Keyboard.ClearFocus();
	}

	/// <summary>
	/// IsHome is set before the home HTML loads; RefreshNewsAsync checks this flag before it
	/// touches the page. RenderTabs runs because the tab title changes to the new-tab text.
	/// </summary>
	private void GoHome()
	{
		if (activeTab?.View.CoreWebView2 != null)
		{
			activeTab.IsHome = true;
			activeTab.SearchQuery = null;
			activeTab.SearchPageVisible = false;
			activeTab.Title = T(Strings.NewTab);
			activeTab.View.NavigateToString(HomeHtml());
			AddressBox.Text = "";
			RenderTabs();
			UpdateToolbar();
		}
	}

	/// <summary>
	/// Lists bookmarks first and then history, keeping only http or https entries and one entry per
	/// host. The first entry seen wins, so a bookmark beats a history entry for the same host. The
	/// most recent history item is passed separately as the last page, whatever its scheme.
	/// </summary>
	private string HomeHtml()
	{
		IEnumerable<(string Title, string Url)> values = settings.Bookmarks.Concat(settings.History)
			.Where(page => Uri.TryCreate(page.Url, UriKind.Absolute, out Uri? result) && (result.Scheme == "http" || result.Scheme == "https"))
			.DistinctBy(page => new Uri(page.Url).Host)
			.Select(page => (page.Title, page.Url));
		SavedPage? savedPage = settings.History.FirstOrDefault();
		(string Title, string Url)? lastPage = (savedPage != null) ? (savedPage.Title, savedPage.Url) : null;
		return StartPage.Build(settings.Language, settings.NewsCity, lastPage, values, T(22));
	}

	/// <summary>
	/// Increments the tab's NewsRequestId and keeps the new value. After the network awaits,
	/// results are applied only if the tab is still open and still home, no newer request has
	/// started, and its WebView is alive. For example, with calls 1 and 2 overlapping, call 1
	/// finishes with id 1 against a current id of 2 and is dropped.
	/// </summary>
	private async Task RefreshNewsAsync(BrowserTab tab)
	{
		int requestId = ++tab.NewsRequestId;
		bool failed = false;
		try
		{
			await tab.View.CoreWebView2.ExecuteScriptAsync("window.setNewsLoading(true)");
			NewsLocation newsLocation = await LocalNews.GetLocationAsync();
			// A city set in the settings overrides the detected location's city, while the country
			// always comes from the detected location.
			string city = (string.IsNullOrWhiteSpace(settings.NewsCity) ? newsLocation.City : settings.NewsCity);
			IReadOnlyList<NewsArticle> articles = await LocalNews.GetAsync(city, newsLocation.Country, settings.Language);
			if (!tab.Host.tabs.Contains(tab) || !tab.IsHome || tab.NewsRequestId != requestId || tab.View.CoreWebView2 == null)
			{
				return;
			}
			// The lowercase property names become the JSON keys that window.renderNews receives.
			// Dates that cannot be parsed are sent as an empty string; the rest are shown in local
			// time in the short "g" format.
			string json = JsonSerializer.Serialize(from article in articles
				select new
				{
					title = article.Title,
					url = article.Url,
					source = article.Source,
					thumbnail = article.Thumbnail,
					published = (DateTimeOffset.TryParse(article.Published, out DateTimeOffset result) ? result.ToLocalTime().ToString("g") : "")
				});
			if (!string.IsNullOrWhiteSpace(city))
			{
				// The city is serialized to JSON so it reaches the script as a quoted string
				// literal.
				await tab.View.CoreWebView2.ExecuteScriptAsync("window.setNewsCity(" + JsonSerializer.Serialize(city) + ")");
			}
			await tab.View.CoreWebView2.ExecuteScriptAsync($"window.renderNews({json})");
		}
		catch
		{
			// Any exception, including from the loading script call, is swallowed here. It is then
			// reported to the page as an empty news list, under the same freshness checks as a
			// success.
			failed = true;
		}
		if (failed && tab.Host.tabs.Contains(tab) && tab.IsHome && tab.NewsRequestId == requestId && tab.View.CoreWebView2 != null)
		{
			await tab.View.CoreWebView2.ExecuteScriptAsync("window.renderNews([])");
		}
	}

	/// <summary>
	/// Toggles a bookmark for the current page: an exact URL match is removed, otherwise a new
	/// entry goes to the front with the tab title, or the URL when there is no title. Home pages
	/// and tabs without a source are ignored.
	/// </summary>
	private void Bookmark_Click(object sender, RoutedEventArgs e)
	{
		string? url = activeTab?.View.Source?.ToString();
		if (string.IsNullOrWhiteSpace(url) || (activeTab?.IsHome ?? false))
		{
			return;
		}
		int index = settings.Bookmarks.FindIndex((SavedPage page) => page.Url == url);
		if (index >= 0)
		{
			settings.Bookmarks.RemoveAt(index);
		}
		else
		{
			settings.Bookmarks.Insert(0, new SavedPage
			{
				Url = url,
				Title = activeTab?.Title ?? url
			});
		}
		SaveSettings();
		UpdateToolbar();
		RenderBookmarks();
	}

	/// <summary>
	/// Lists at most the first 20 pages. Each item goes through NavigateInput, so the saved URL is
	/// classified again as an address or a search. A disabled placeholder appears when the list is
	/// empty.
	/// </summary>
	private MenuItem PageMenu(string title, IEnumerable<SavedPage> pages)
	{
		MenuItem menuItem = new MenuItem
		{
			Header = title
		};
		foreach (SavedPage page in pages.Take(20))
		{
			MenuItem pageItem = BookmarkLinkMenu(page);
			pageItem.Click += delegate
			{
				NavigateInput(page.Url);
			};
			menuItem.Items.Add(pageItem);
		}
		if (menuItem.Items.Count == 0)
		{
			menuItem.Items.Add(new MenuItem
			{
				Header = T(Strings.NoEntries),
				IsEnabled = false
			});
		}
		return menuItem;
	}

	private MenuItem BookmarksMenu()
	{
		MenuItem menuItem = new MenuItem
		{
			Header = T(8)
		};
		// Fills the menu from DirectBookmarks("") through PopulateBookmarkMenu; the placeholder is
		// added only when that produced no items.
		PopulateBookmarkMenu(menuItem.Items, DirectBookmarks(""));
		if (menuItem.Items.Count == 0)
		{
			menuItem.Items.Add(new MenuItem
			{
				Header = T(Strings.NoEntries),
				IsEnabled = false
			});
		}
		return menuItem;
	}

	/// <summary>
	/// Builds a new context menu on every click, so the zoom checkmarks, history and bookmarks show
	/// the current state. The update item appears only when updater.IsReady, and clicking it closes
	/// the window.
	/// </summary>
	private void Menu_Click(object sender, RoutedEventArgs e)
	{
		ContextMenu contextMenu = new ContextMenu();
		ItemCollection items = contextMenu.Items;
		items.Add(new MenuItem
		{
			Header = "PribeRo Browser",
			FontWeight = FontWeights.Bold,
			Foreground = new SolidColorBrush(Color.FromRgb(10, 113, 181)),
			IsEnabled = false
		});
		items.Add(new Separator());
		if (updater.IsReady)
		{
			MenuItem updateItem = MenuAction(UpdateLocale.MenuAction(settings.Language), "↻");
			updateItem.ToolTip = UpdateLocale.Get(settings.Language);
			updateItem.Click += delegate
			{
				Close();
			};
			items.Add(updateItem);
			items.Add(new Separator());
		}
		MenuItem newTabItem = MenuAction(T(Strings.NewTab), "＋", "Ctrl+T");
		newTabItem.Click += async delegate
		{
			await AddTabAsync(null);
		};
		items.Add(newTabItem);
		MenuItem newWindowItem = MenuAction(MenuLocale.Get(settings.Language, 0), "▣", "Ctrl+N");
		newWindowItem.Click += delegate
		{
			OpenNewWindow();
		};
		items.Add(newWindowItem);
		items.Add(new Separator());
		items.Add(DecorateMenu(BookmarksMenu(), "☆"));
		MenuItem importItem = MenuAction(MenuLocale.Get(settings.Language, 1), "⇢");
		importItem.Click += delegate
		{
			int imported = ImportChromeBookmarks(true);
			RenderBookmarks();
			// Shows the imported count through the localized format string, or a different message
			// when nothing was imported.
			StatusText.Text = ((imported > 0) ? string.Format(MenuLocale.Get(settings.Language, 2), imported) : MenuLocale.Get(settings.Language, 3));
		};
		items.Add(importItem);
		MenuItem historyItem = DecorateMenu(PageMenu(T(9), settings.History), "◷");
		historyItem.Items.Add(new Separator());
		MenuItem clearHistoryItem = new MenuItem
		{
			Header = T(13)
		};
		clearHistoryItem.Click += delegate
		{
			// Clears history and saves. The open menu is not refreshed, but the next click
			// rebuilds it.
			settings.History.Clear();
			SaveSettings();
		};
		historyItem.Items.Add(clearHistoryItem);
		items.Add(historyItem);
		MenuItem downloadsItem = MenuAction(T(10), "↓", "Ctrl+J");
		downloadsItem.Click += delegate
		{
			OpenDownloads();
		};
		items.Add(downloadsItem);
		items.Add(new Separator());
		MenuItem zoomItem = MenuAction(MenuLocale.Get(settings.Language, 4), "⊕");
		// A level is checked when it is within 0.01 of the current ZoomFactor; for example, 1.1
		// matches 110. Each click handler captures its own percent, because the foreach variable
		// is new on every pass.
		int[] zoomLevels = new int[6] { 75, 90, 100, 110, 125, 150 };
		foreach (int percent in zoomLevels)
		{
			double? zoom = activeTab?.View.ZoomFactor;
			MenuItem zoomLevelItem = new MenuItem
			{
				Header = $"{percent}%",
				IsCheckable = true,
				IsChecked = zoom.HasValue && Math.Abs(zoom.Value - percent / 100.0) < 0.01
			};
			zoomLevelItem.Click += delegate
			{
				if (activeTab != null)
				{
					activeTab.View.ZoomFactor = percent / 100.0;
				}
			};
			zoomItem.Items.Add(zoomLevelItem);
		}
		items.Add(zoomItem);
		MenuItem printItem = MenuAction(MenuLocale.Get(settings.Language, 5), "▤", "Ctrl+P");
		printItem.Click += async delegate
		{
			await PrintCurrentPageAsync();
		};
		items.Add(printItem);
		items.Add(new Separator());
		MenuItem settingsItem = MenuAction(MenuLocale.Get(settings.Language, 6), "⚙");
		settingsItem.Click += delegate
		{
			OpenSettings();
		};
		items.Add(settingsItem);
		items.Add(new Separator());
		MenuItem aboutItem = MenuAction(AboutLocale.Get(settings.Language, 0), "ⓘ");
		aboutItem.Click += delegate
		{
			OpenSettings("about");
		};
		items.Add(aboutItem);
		OpenBrowserMenu(contextMenu, MenuButton, true);
	}

	/// <summary>
	/// Uses an empty gesture text when no shortcut is given, so only items with shortcuts show one.
	/// </summary>
	private static MenuItem MenuAction(string title, string icon, string? shortcut = null)
	{
		return DecorateMenu(new MenuItem
		{
			Header = title,
			InputGestureText = (shortcut ?? "")
		}, icon);
	}

	/// <summary>
	/// Keeps one settings window. If it is visible, the call only switches section; the Closed
	/// handler clears the field so the next call creates a new window. The first callback stores
	/// the chosen options and saves them. The second runs an update check with true and reports the
	/// updater's state.
	/// </summary>
	private void OpenSettings(string section = "startup")
	{
		if (this.settingsWindow != null && this.settingsWindow.IsVisible)
		{
			this.settingsWindow.ShowSection(section);
			return;
		}
		this.settingsWindow = new SettingsWindow(settings.Language, settings.SearchEngine, settings.StartupMode, settings.StartupPages, delegate(SettingsState state)
		{
			settings.SearchEngine = state.SearchEngine;
			settings.StartupMode = state.StartupMode;
			settings.StartupPages = state.StartupPages;
			// The change test has to run before settings.Language is overwritten, or ApplyLanguage
			// would never run.
			bool languageChanged = settings.Language != state.Language;
			settings.Language = state.Language;
			SaveSettings();
			if (languageChanged)
			{
				ApplyLanguage();
			}
		}, async () =>
		{
			await updater.CheckAsync(true);
			return new AboutUpdateState(updater.IsReady, updater.LastCheckSucceeded);
		}, passwordVault, section)
		{
			Owner = this
		};
		this.settingsWindow.Closed += delegate
		{
			this.settingsWindow = null;
		};
		this.settingsWindow.Show();
	}

	private static MenuItem DecorateMenu(MenuItem item, string icon)
	{
		item.Icon = new TextBlock
		{
			Text = icon,
			Width = 22.0,
			TextAlignment = TextAlignment.Center,
			FontFamily = new FontFamily("Segoe UI Symbol"),
			Foreground = new SolidColorBrush(Color.FromRgb(48, 97, 126)),
			FontSize = 17.0
		};
		return item;
	}

	private void OpenNewWindow()
	{
		OpenBrowserWindow(null, null);
	}

	private async Task PrintCurrentPageAsync()
	{
		CoreWebView2? coreWebView = activeTab?.View.CoreWebView2;
		if (coreWebView != null)
		{
			// Printing relies on the page's own window.print(), and nothing happens until a
			// CoreWebView2 exists.
			await coreWebView.ExecuteScriptAsync("window.print()");
		}
	}

	private void OpenDownloads()
	{
		// Opening the popup clears the new-downloads flag and refreshes both the button and the
		// list.
		DownloadsPopup.IsOpen = true;
		hasNewDownloads = false;
		UpdateDownloadsButton();
		RenderDownloads();
	}

	private void OpenDownloadsFolder()
	{
		// Starts Explorer with the download directory as its argument.
		Process.Start(new ProcessStartInfo("explorer.exe", DownloadDirectory)
		{
			UseShellExecute = true
		});
	}

	private void DownloadsFolder_Click(object sender, RoutedEventArgs e)
	{
		OpenDownloadsFolder();
	}

	private void DownloadsClose_Click(object sender, RoutedEventArgs e)
	{
		DownloadsPopup.IsOpen = false;
	}

	/// <summary>
	/// Closing the popup by any route also clears the new-downloads flag.
	/// </summary>
	private void DownloadsPopup_Closed(object sender, EventArgs e)
	{
		hasNewDownloads = false;
		UpdateDownloadsButton();
	}

	private void AddTab_Click(object sender, RoutedEventArgs e)
	{
		AddTabAsync(null);
	}

	private void Back_Click(object sender, RoutedEventArgs e)
	{
		// The null-safe checks make Back, and Forward below, do nothing until the WebView core has
		// initialized.
		if (activeTab?.View.CoreWebView2?.CanGoBack ?? false)
		{
			activeTab.View.GoBack();
		}
	}

	private void Forward_Click(object sender, RoutedEventArgs e)
	{
		if (activeTab?.View.CoreWebView2?.CanGoForward ?? false)
		{
			activeTab.View.GoForward();
		}
	}

	private void Reload_Click(object sender, RoutedEventArgs e)
	{
		activeTab?.View.Reload();
	}

	private void Home_Click(object sender, RoutedEventArgs e)
	{
		GoHome();
	}

	/// <summary>
	/// The button toggles the popup, so a second click closes it.
	/// </summary>
	private void Downloads_Click(object sender, RoutedEventArgs e)
	{
		if (DownloadsPopup.IsOpen)
		{
			DownloadsPopup.IsOpen = false;
		}
		else
		{
			OpenDownloads();
		}
	}

	/// <summary>
	/// Selecting all text on focus lets typing replace the current address.
	/// </summary>
	private void AddressBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
		AddressBox.SelectAll();
	}
}
