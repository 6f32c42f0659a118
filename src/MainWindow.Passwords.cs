using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BrinoLio;

public partial class MainWindow
{
    /// <summary>
    /// The binding exists only in the isolated world that runs PasswordEventsScript, so page scripts
    /// can neither see nor call it.
    /// </summary>
    private const string PasswordEventsWorld = "BrinoLio.PasswordEvents";
    private const string PasswordEventsBinding = "brinoLioPasswordEvent";

    private async Task InstallPasswordEventsAsync(BrowserTab tab)
    {
        var core = tab.View.CoreWebView2;
        core.GetDevToolsProtocolEventReceiver("Runtime.bindingCalled").DevToolsProtocolEventReceived += (_, args) =>
        {
            using var call = JsonDocument.Parse(args.ParameterObjectAsJson);
            // The tab's window is read when the report arrives, because a dragged tab changes windows.
            if (call.RootElement.GetProperty("name").GetString() == PasswordEventsBinding)
                tab.Host.HandlePasswordEvent(tab, call.RootElement.GetProperty("payload").GetString() ?? "");
        };
        // Chromium runs scripts added for new documents, and installs bindings into new contexts,
        // only while the Page and Runtime domains are enabled in this session.
        await core.CallDevToolsProtocolMethodAsync("Page.enable", "{}");
        await core.CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
        await core.CallDevToolsProtocolMethodAsync("Runtime.addBinding",
            JsonSerializer.Serialize(new { name = PasswordEventsBinding, executionContextName = PasswordEventsWorld }));
        await core.CallDevToolsProtocolMethodAsync("Page.addScriptToEvaluateOnNewDocument", JsonSerializer.Serialize(new
        {
            source = $"({PasswordEventsScript})({JsonSerializer.Serialize(PasswordEventsBinding)})",
            worldName = PasswordEventsWorld
        }));
    }

    /// <summary>
    /// A report counts only for this window's active tab, and only when its origin is the origin of
    /// the tab's current page.
    /// </summary>
    private void HandlePasswordEvent(BrowserTab tab, string payload)
    {
        using var report = JsonDocument.Parse(payload);
        var root = report.RootElement;
        var origin = PasswordVault.SiteOrigin(tab.View.Source?.AbsoluteUri);
        if (!ReferenceEquals(activeTab, tab) || origin is null || root.GetProperty("origin").GetString() != origin) return;
        switch (root.GetProperty("kind").GetString())
        {
            case "focus" or "click":
                OpenPasswordSuggestions(tab, origin, root.GetProperty("x").GetDouble(), root.GetProperty("y").GetDouble());
                break;
            case "close":
                ClosePasswordSuggestions();
                break;
            case "username":
                tab.LoginUsername = (origin, root.GetProperty("username").GetString() ?? "", DateTimeOffset.UtcNow);
                break;
            case "submit":
                OfferPasswordSave(tab, origin, root.GetProperty("username").GetString() ?? "",
                    root.GetProperty("password").GetString() ?? "");
                break;
        }
    }

    /// <summary>
    /// x and y are the field's lower left in page pixels, so they are scaled by the view's zoom.
    /// A pick fills only while the tab still shows the page load that opened the list.
    /// </summary>
    private void OpenPasswordSuggestions(BrowserTab tab, string origin, double x, double y)
    {
        ClosePasswordSuggestions();
        if (!tab.PasswordPageReady) return;
        List<PasswordVault.Account> accounts;
        try
        {
            accounts = passwordVault.List().Where(account => account.Origin == origin).ToList();
        }
        catch
        {
            return;
        }
        if (accounts.Count == 0) return;
        var navigation = tab.PasswordNavigationId;
        var rows = new StackPanel();
        foreach (var account in accounts)
        {
            var row = new Button
            {
                Content = new TextBlock
                {
                    Text = account.Username.Length > 0 ? P(PasswordText.Fill) + " · " + account.Username : P(PasswordText.Fill),
                    MaxWidth = 260,
                    TextTrimming = TextTrimming.CharacterEllipsis
                },
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(10, 6, 10, 6),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0)
            };
            row.Click += async (_, _) =>
            {
                ClosePasswordSuggestions();
                await FillPasswordAsync(tab, navigation, account, FillMode.FieldClick);
            };
            rows.Children.Add(row);
        }
        passwordSuggestions = new Popup
        {
            PlacementTarget = tab.View,
            Placement = PlacementMode.Relative,
            HorizontalOffset = x * tab.View.ZoomFactor,
            VerticalOffset = y * tab.View.ZoomFactor,
            StaysOpen = true,
            Child = new Border
            {
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(209, 224, 235)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(4),
                Child = rows
            }
        };
        passwordSuggestions.IsOpen = true;
    }

    private void ClosePasswordSuggestions()
    {
        if (passwordSuggestions is not null) passwordSuggestions.IsOpen = false;
        passwordSuggestions = null;
    }

    private void ClosePasswordPanels()
    {
        ClosePasswordSuggestions();
        dismissPasswordSavePrompt?.Invoke();
    }

    /// <summary>
    /// A submit without a username takes the one a form of the same site sent in the last five
    /// minutes. Nothing is offered when the vault already holds this account with this password.
    /// The prompt stays open across the navigation that follows the submit.
    /// </summary>
    private void OfferPasswordSave(BrowserTab tab, string origin, string username, string password)
    {
        if (username.Length == 0 && tab.LoginUsername is { } login && login.Origin == origin
            && DateTimeOffset.UtcNow - login.SubmittedAt <= TimeSpan.FromMinutes(5))
            username = login.Username;
        PasswordVault.Account? existing;
        try
        {
            existing = passwordVault.List().FirstOrDefault(account => account.Origin == origin && account.Username == username);
            if (existing is not null && passwordVault.GetPassword(existing) == password) return;
        }
        catch
        {
            return;
        }
        dismissPasswordSavePrompt?.Invoke();
        string? secret = password;
        var panel = new StackPanel { Margin = new Thickness(16), MaxWidth = 320 };
        panel.Children.Add(new TextBlock
        {
            Text = P(existing is null ? PasswordText.SavePrompt : PasswordText.UpdatePrompt),
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(17, 44, 65)),
            Margin = new Thickness(0, 0, 0, 8)
        });
        panel.Children.Add(new TextBlock { Text = origin, TextTrimming = TextTrimming.CharacterEllipsis });
        panel.Children.Add(new TextBlock
        {
            Text = username,
            Foreground = new SolidColorBrush(Color.FromRgb(91, 115, 131)),
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        var notNow = new Button { Content = P(PasswordText.NotNow), Padding = new Thickness(10, 4, 10, 4) };
        var save = new Button
        {
            Content = P(PasswordText.Save),
            Padding = new Thickness(10, 4, 10, 4),
            Margin = new Thickness(8, 0, 0, 0),
            Background = new SolidColorBrush(Color.FromRgb(11, 129, 190)),
            Foreground = Brushes.White
        };
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        };
        buttons.Children.Add(notNow);
        buttons.Children.Add(save);
        panel.Children.Add(buttons);
        var prompt = new Popup
        {
            PlacementTarget = PasswordButton,
            Placement = PlacementMode.Bottom,
            StaysOpen = true,
            Child = new Border
            {
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(209, 224, 235)),
                BorderThickness = new Thickness(1),
                Child = panel
            }
        };
        // Dismissing also lets go of the password.
        dismissPasswordSavePrompt = () =>
        {
            prompt.IsOpen = false;
            secret = null;
            passwordSavePrompt = null;
            dismissPasswordSavePrompt = null;
        };
        notNow.Click += (_, _) => dismissPasswordSavePrompt?.Invoke();
        save.Click += (_, _) =>
        {
            var value = secret;
            dismissPasswordSavePrompt?.Invoke();
            if (value is null) return;
            try
            {
                passwordVault.Save(existing?.Id, origin, username, value);
                foreach (var window in Application.Current.Windows.OfType<SettingsWindow>()) window.RefreshPasswords();
            }
            catch
            {
                SettingsWindow.ShowPasswordError(this, settings.Language, PasswordText.Failure);
            }
        };
        passwordSavePrompt = prompt;
        prompt.IsOpen = true;
    }

    /// <summary>
    /// Only when exactly one account of the page's origin signs in automatically. The attempt is
    /// recorded before the fill, so a failing sign-in is not retried on every load in this tab.
    /// </summary>
    private async Task TryAutomaticSignInAsync(BrowserTab tab, ulong navigation)
    {
        try
        {
            var origin = PasswordVault.SiteOrigin(tab.View.Source?.AbsoluteUri);
            if (origin is null) return;
            var accounts = passwordVault.List().Where(account => account.Origin == origin && account.AutoSignIn).ToList();
            if (accounts.Count != 1 || !tab.AutoSignInAttempts.Add(accounts[0].Id.ToString())) return;
            await TryFillPasswordAsync(tab, navigation, accounts[0], FillMode.AutoSignIn);
        }
        catch
        {
        }
    }
}
