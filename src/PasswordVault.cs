/*
 * Keeps saved site logins on disk as one DPAPI-protected JSON list, and each password is sealed
 * again in its own DPAPI blob. Save and Delete read and decrypt the whole file through Read,
 * change the list in memory, and rewrite it through Write. List and GetPassword only read. No
 * state lives between calls besides the path. Save accepts only origins in SiteOrigin form, and
 * decrypted buffers are zeroed after use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BrinoLio;

/// <summary>
/// Encrypted storage bound to the current Windows user. A single JSON array is
/// serialized as a whole and protected with DPAPI; every password also has its
/// own DPAPI blob. The stored origin is the exact, normalized HTTPS scheme,
/// host and port and is not a prefix grouping.
/// </summary>
internal sealed class PasswordVault
{
    /// <summary>
    /// Separate DPAPI entropy for the vault file and for per-entry blobs, so a blob from one layer
    /// will not unprotect as the other.
    /// </summary>
    private static readonly byte[] VaultPurpose = Encoding.UTF8.GetBytes("PribeRo Browser password vault v1");
    private static readonly byte[] EntryPurpose = Encoding.UTF8.GetBytes("PribeRo Browser password entry v1");
    /// <summary>
    /// This 8 MiB cap is checked before reading and after encrypting on write, which also keeps the
    /// int cast of the file length in Read in range.
    /// </summary>
    private const long MaxVaultSize = 8 * 1024 * 1024;
    private string path;

    internal sealed record Account(Guid Id, string Origin, string Username, bool AutoSignIn = false);
    private sealed record Entry(Account Account, byte[] Ciphertext);

    public PasswordVault(string path) => this.path = path;
    internal static string? SiteOrigin(string address)
    {
        if (!Uri.TryCreate(address, UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttps || uri.HostNameType == UriHostNameType.Unknown ||
            uri.UserInfo.Length > 0) return null;
        var host = uri.IdnHost.ToLowerInvariant();
        if (uri.HostNameType == UriHostNameType.IPv6) host = "[" + host.Trim('[', ']') + "]";
        return uri.IsDefaultPort ? $"https://{host}" : $"https://{host}:{uri.Port}";
    }

    internal IReadOnlyList<Account> List() => Read().Select(entry => entry.Account)
        .OrderBy(account => account.Origin, StringComparer.Ordinal).ThenBy(account => account.Username, StringComparer.CurrentCultureIgnoreCase).ToArray();

    /// <summary>
    /// A null id creates an entry; otherwise that entry is edited and its origin cannot change. The
    /// origin must already equal its SiteOrigin form, so a trailing slash throws. An empty password
    /// is allowed only on edit and keeps the stored blob, and a null autoSignIn keeps the stored
    /// flag. Returns false without writing when another entry has the same origin and an ordinally
    /// equal username.
    /// </summary>
    internal bool Save(Guid? id, string origin, string username, string password, bool? autoSignIn = null)
    {
        if (origin != SiteOrigin(origin) || username.Length > 512 || password.Length > 4096 || (id is null && password.Length == 0)) throw new ArgumentException();
        var entries = Read();
        var existing = entries.SingleOrDefault(entry => entry.Account.Id == id);
        if (id is not null && existing is null) throw new InvalidOperationException();
        if (existing is not null && existing.Account.Origin != origin) throw new InvalidOperationException();
        if (entries.Any(entry => entry.Account.Id != id && entry.Account.Origin == origin && entry.Account.Username == username)) return false;
        var account = new Account(id ?? Guid.NewGuid(), origin, username, autoSignIn ?? existing?.Account.AutoSignIn ?? false);
        var ciphertext = password.Length > 0 ? ProtectPassword(password) : existing!.Ciphertext;
        if (existing is not null) entries.Remove(existing);
        entries.Add(new Entry(account, ciphertext));
        Write(entries);
        return true;
    }
    internal void Delete(Guid id)
    {
        var entries = Read();
        if (entries.RemoveAll(entry => entry.Account.Id == id) > 0) Write(entries);
    }
    internal string? GetPassword(Account selected)
    {
        // Matches by record equality over all Account members, so a stale copy whose username or
        // flag differs gives null.
        var entry = Read().SingleOrDefault(candidate => candidate.Account == selected);
        if (entry is null) return null;
        var bytes = ProtectedData.Unprotect(entry.Ciphertext, EntryPurpose, DataProtectionScope.CurrentUser);
        try { return Encoding.UTF8.GetString(bytes); }
        finally { CryptographicOperations.ZeroMemory(bytes); }
    }

    private static byte[] ProtectPassword(string password)
    {
        var bytes = Encoding.UTF8.GetBytes(password);
        try { return ProtectedData.Protect(bytes, EntryPurpose, DataProtectionScope.CurrentUser); }
        finally { CryptographicOperations.ZeroMemory(bytes); }
    }

    /// <summary>
    /// A missing file or folder reads as an empty vault, while an oversize file or a JSON null
    /// throws InvalidDataException.
    /// </summary>
    private List<Entry> Read()
    {
        try
        {
            using var file = File.OpenRead(path);
            if (file.Length > MaxVaultSize) throw new InvalidDataException();
            var cipher = new byte[(int)file.Length]; file.ReadExactly(cipher);
            var json = ProtectedData.Unprotect(cipher, VaultPurpose, DataProtectionScope.CurrentUser);
            try { return JsonSerializer.Deserialize<List<Entry>>(json) ?? throw new InvalidDataException(); }
            finally { CryptographicOperations.ZeroMemory(json); }
        }
        catch (FileNotFoundException) { return []; }
        catch (DirectoryNotFoundException) { return []; }
    }
    private void Write(List<Entry> entries)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(entries);
        byte[] protectedJson;
        try { protectedJson = ProtectedData.Protect(json, VaultPurpose, DataProtectionScope.CurrentUser); }
        finally { CryptographicOperations.ZeroMemory(json); }
        if (protectedJson.Length > MaxVaultSize) throw new InvalidDataException();
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Writes a uniquely named sibling file, flushes it to disk and moves it over the vault, so
        // a failed write leaves the old file in place. The finally removes the temporary file if
        // the move did not happen.
        var temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            using (var stream = new FileStream(temporaryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(protectedJson);
                stream.Flush(true);
            }
            File.Move(temporaryPath, path, overwrite: true);
        }
        finally { File.Delete(temporaryPath); }
    }
}
