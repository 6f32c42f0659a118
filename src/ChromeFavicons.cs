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
