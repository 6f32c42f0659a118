using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrinoLio;

// Password input with an eye icon that switches the same field between
// masked (dots) and revealed (plain text) display. The revealed value is
// taken from either the already-typed input or the caller's saved password.
internal sealed class PasswordEditorField : DockPanel
{
    internal PasswordBox MaskedInput { get; }
    internal TextBox RevealedInput { get; }

    private readonly Func<PasswordText, string> text;
    private readonly Func<string?>? readSavedPassword;
    private readonly Action showError;
    private readonly Button visibilityButton;
    private readonly TextBlock savedMask;
    private readonly Path eye;
    private bool revealed;
    private bool editedWhileRevealed;

    internal PasswordEditorField(
        Func<PasswordText, string> text,
        Func<string?>? readSavedPassword,
        Action showError)
    {
        MaskedInput = new PasswordBox
        {
            PasswordChar = '*',
            MaxLength = 4096,
            Padding = new Thickness(8, 5, 8, 5)
        };
        // Undo is off so Ctrl+Z cannot bring back earlier plain-text values.
        RevealedInput = new TextBox
        {
            MaxLength = 4096,
            Visibility = Visibility.Collapsed,
            IsUndoEnabled = false,
            Padding = new Thickness(8, 5, 8, 5)
        };
        this.text = text;
        this.readSavedPassword = readSavedPassword;
        this.showError = showError;

        eye = new Path
        {
            Stroke = new SolidColorBrush(Color.FromRgb(31, 71, 96)),
            StrokeThickness = 1.55,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            Stretch = Stretch.Uniform,
            Width = 17,
            Height = 17
        };
        visibilityButton = new Button
        {
            Content = eye,
            Width = 36,
            Margin = new Thickness(6, 0, 0, 0),
            Background = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(209, 224, 234)),
            Cursor = Cursors.Hand
        };
        visibilityButton.Click += (_, _) =>
        {
            if (revealed) Hide();
            else Reveal();
        };
        DockPanel.SetDock(visibilityButton, Dock.Right);
        Children.Add(visibilityButton);

        // PasswordBox exposes no caret/selection API, so revealing is done
        // by swapping which control is visible rather than by filling one
        // PasswordBox with plain text.
        var swap = new Grid();
        swap.Children.Add(MaskedInput);
        // It is not hit-testable, so clicks reach the PasswordBox underneath. Grid stacks later
        // children on top, with RevealedInput above both and collapsed while masked.
        savedMask = new TextBlock
        {
            Text = "********",
            IsHitTestVisible = false,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(9, 0, 0, 0),
            Foreground = SystemColors.ControlTextBrush
        };
        swap.Children.Add(savedMask);
        swap.Children.Add(RevealedInput);
        // Added last, so the DockPanel's default last-child fill gives the inputs all the width
        // left beside the button.
        Children.Add(swap);
        MaskedInput.PasswordChanged += (_, _) => UpdateMask();
        RevealedInput.TextChanged += (_, _) => { if (revealed) editedWhileRevealed = true; };

        UpdateMask();
        UpdateEyeButton();
    }

    private void Reveal()
    {
        // Emptiness is read from the SecurePassword copy, so a plain string is built only when
        // something was typed. The copy is disposed when the method ends.
        using var secure = MaskedInput.SecurePassword;
        var value = "";
        // Prefer what the user has already typed. If the field is empty,
        // ask the caller for the password saved for this entry.
        if (secure.Length > 0) value = MaskedInput.Password;
        else if (readSavedPassword is not null)
        {
            // A null result or an exception shows the error and returns with the field still
            // masked and unchanged. With no callback and nothing typed, an empty field is
            // revealed.
            try { var saved = readSavedPassword(); if (saved is null) { showError(); return; } value = saved; }
            catch { showError(); return; }
        }
        // The text is assigned before revealed is set, so the TextChanged it raises is not counted
        // as a user edit.
        RevealedInput.Text = value;
        editedWhileRevealed = false;
        revealed = true;
        MaskedInput.Visibility = Visibility.Collapsed;
        RevealedInput.Visibility = Visibility.Visible;
        UpdateMask();
        UpdateEyeButton();
    }

    // What to write back when saving: the revealed text if it was edited,
    // otherwise the masked input (empty keeps the existing password downstream).
    internal string GetReplacement()
    {
        // After Hide, any edits already sit in MaskedInput, so only a field that is still revealed
        // and edited needs the text box. A revealed but unedited field returns the masked value,
        // which stays empty when the shown text came from the saved password.
        if (!revealed || !editedWhileRevealed) return MaskedInput.Password;
        return RevealedInput.Text;
    }

    // Masks again. Edits made while revealed are carried back into the
    // masked input instead of being discarded.
    internal void Hide()
    {
        if (!revealed) return;
        // Unedited text is not copied back, so a fetched saved password never lands in the masked
        // box.
        if (editedWhileRevealed) MaskedInput.Password = RevealedInput.Text;
        // Set before Clear so that clearing the text box does not mark an edit. The leftover edit
        // flag does no harm, because GetReplacement checks revealed first and Reveal resets the
        // flag.
        revealed = false;
        RevealedInput.Clear();
        RevealedInput.Visibility = Visibility.Collapsed;
        MaskedInput.Visibility = Visibility.Visible;
        UpdateMask();
        UpdateEyeButton();
    }

    internal void Clear()
    {
        // Cleared first for the same reason: with revealed false, emptying RevealedInput leaves
        // editedWhileRevealed as it is.
        revealed = false;
        RevealedInput.Clear();
        MaskedInput.Clear();
        RevealedInput.Visibility = Visibility.Collapsed;
        MaskedInput.Visibility = Visibility.Visible;
        UpdateMask();
        UpdateEyeButton();
    }

    private void UpdateMask()
    {
        using var secure = MaskedInput.SecurePassword;
        // Saved-password placeholder only while masked with nothing typed yet.
        savedMask.Visibility = !revealed && readSavedPassword is not null && secure.Length == 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private void UpdateEyeButton()
    {
        // The label names the action a click will take, not the current state.
        var label = text(revealed ? PasswordText.HidePassword : PasswordText.ShowPassword);
        visibilityButton.ToolTip = label;
        AutomationProperties.SetName(visibilityButton, label);
        // Stretch.Uniform scales by the wider side. The outline spans x 2 to 22, so the scale is
        // 17/20 = 0.85 with or without the slash, and the eye keeps its size when the slash is
        // added.
        eye.Data = Geometry.Parse(
            "M2,12 Q12,-1 22,12 Q12,25 2,12 Z M15,12 A3,3 0 1 1 9,12 A3,3 0 1 1 15,12 Z" +
            (revealed ? " M4,4 L20,20" : ""));
    }
}
