using System.IO;
using System.Runtime.InteropServices;

namespace BrinoLio;

static partial class ChromeFavicons
{
	/// <summary>
	/// Filled on the first Find and never reset here, so favicons added later are not seen until
	/// the process restarts.
	/// </summary>
	private static Dictionary<string, byte[]>? cache;

	public static byte[]? Find(string pageUrl)
	{
		cache ??= ReadAll();
		if (cache.TryGetValue(pageUrl, out var exact)) return exact;
		return Uri.TryCreate(pageUrl, UriKind.Absolute, out var uri) &&
			cache.TryGetValue(uri.Host, out var byHost) ? byHost : null;
	}

	/// <summary>
	/// Reads a temporary copy of the Favicons file of the profile the bookmarks come from, because
	/// Chrome keeps the file open while it runs. Rows come smallest bitmap first, so the first entry
	/// for a page URL or host wins. A missing or unreadable file gives an empty dictionary.
	/// </summary>
	private static Dictionary<string, byte[]> ReadAll()
	{
		var icons = new Dictionary<string, byte[]>();
		var source = Path.Combine(ChromeBookmarks.GetProfileDirectory(), "Favicons");
		if (!File.Exists(source)) return icons;
		var copy = Path.Combine(Path.GetTempPath(), "BrinoLio-" + Guid.NewGuid().ToString("N") + ".db");
		IntPtr database = IntPtr.Zero, statement = IntPtr.Zero;
		try
		{
			using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			using (var output = File.Create(copy)) input.CopyTo(output);
			if (sqlite3_open_v2(copy, out database, OpenReadOnly, IntPtr.Zero) != 0 ||
				sqlite3_prepare_v2(database, "SELECT icon_mapping.page_url, favicon_bitmaps.image_data FROM icon_mapping " +
					"JOIN favicon_bitmaps ON favicon_bitmaps.icon_id = icon_mapping.icon_id ORDER BY favicon_bitmaps.width",
					-1, out statement, IntPtr.Zero) != 0) return icons;
			while (sqlite3_step(statement) == Row)
			{
				var pageUrl = Marshal.PtrToStringUTF8(sqlite3_column_text(statement, 0));
				// The blob is read before its size, as SQLite asks.
				var blob = sqlite3_column_blob(statement, 1);
				var length = sqlite3_column_bytes(statement, 1);
				if (pageUrl is null || length == 0) continue;
				var image = new byte[length];
				Marshal.Copy(blob, image, 0, length);
				icons.TryAdd(pageUrl, image);
				if (Uri.TryCreate(pageUrl, UriKind.Absolute, out var uri)) icons.TryAdd(uri.Host, image);
			}
			return icons;
		}
		catch
		{
			return new Dictionary<string, byte[]>();
		}
		finally
		{
			// Both calls accept a null handle, and a failed open still allocates one to close.
			sqlite3_finalize(statement);
			sqlite3_close(database);
			try { File.Delete(copy); } catch { }
		}
	}

	private const int OpenReadOnly = 1, Row = 100;

	/// <summary>
	/// SQLite's API uses the C calling convention and takes UTF-8 strings, which is why every
	/// import below is declared Cdecl with LPUTF8Str.
	/// </summary>
	private const string Library = "winsqlite3.dll";
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern int sqlite3_open_v2([MarshalAs(UnmanagedType.LPUTF8Str)] string filename, out IntPtr database,
		int flags, IntPtr vfs);
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern int sqlite3_prepare_v2(IntPtr database, [MarshalAs(UnmanagedType.LPUTF8Str)] string query,
		int length, out IntPtr statement, IntPtr tail);
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern int sqlite3_step(IntPtr statement);
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr sqlite3_column_text(IntPtr statement, int column);
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr sqlite3_column_blob(IntPtr statement, int column);
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern int sqlite3_column_bytes(IntPtr statement, int column);
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern int sqlite3_finalize(IntPtr statement);
	[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
	private static extern int sqlite3_close(IntPtr database);
}
