/*
 * Names the password manager's interface texts as keys, from titles and field labels to save
 * prompts and show/hide toggles.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace BrinoLio;

internal enum PasswordText
{
    Title, Description, Search, Add, Edit, Delete, Empty, Site, Username, Password,
    Save, Cancel, Invalid, Duplicate, DeleteConfirm, Failure, KeepPassword, Fill, NoMatch,
    FillUnavailable, SavePrompt, UpdatePrompt, NotNow, AutoSignIn, ShowPassword, HidePassword
}
