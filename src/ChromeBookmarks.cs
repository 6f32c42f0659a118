/*
 * Collects http and https links from the bookmark bar of a local Chrome profile, each with its
 * slash-joined folder path. ReadBar parses the Bookmarks JSON of the profile that
 * GetProfileDirectory picks. Walk then recurses through folders and adds to one shared list capped
 * at 500.
 */
using System.IO;
using System.Text.Json;

namespace BrinoLio;

sealed record ImportedBookmark(string Title, string Url, string Folder);

static class ChromeBookmarks
{
	public static IReadOnlyList<ImportedBookmark> ReadBar()
	{
		var path = Path.Combine(GetProfileDirectory(), "Bookmarks");
		// A profile without a Bookmarks file yields an empty list rather than an error.
		if (!File.Exists(path)) return [];
		using var doc = ReadJson(path);
		var bar = doc.RootElement.GetProperty("roots").GetProperty("bookmark_bar");
		var output = new List<ImportedBookmark>();
		Walk(bar.GetProperty("children"), "", output);
		return output;
	}

	internal static string GetProfileDirectory()
	{
		var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"Google", "Chrome", "User Data");
		var profile = "Default";
		var local = Path.Combine(root, "Local State");
		if (File.Exists(local))
		{
			try
			{
				using var doc = ReadJson(local);
				var value = doc.RootElement.GetProperty("profile").GetProperty("last_used").GetString();
				// Names containing a path separator are ignored, so the result stays one directory
				// under User Data.
				if (!string.IsNullOrWhiteSpace(value) && !value.Contains('/') && !value.Contains('\\')) profile = value;
			}
			catch { }
		}
		var directory = Path.Combine(root, profile);
		// If the chosen profile has no Bookmarks file, Default is returned even if it has none
		// either.
		return File.Exists(Path.Combine(directory, "Bookmarks"))
			? directory : Path.Combine(root, "Default");
	}

	private static JsonDocument ReadJson(string file)
	{
		// FileShare.ReadWrite lets this open succeed while another process has the file open for
		// writing.
		using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		return JsonDocument.Parse(stream);
	}

	private static void Walk(JsonElement children, string folder, List<ImportedBookmark> output)
	{
		foreach (var item in children.EnumerateArray())
		{
			// Checked before every item, so the list never passes 500, and a full list also ends
			// each enclosing loop in turn.
			if (output.Count >= 500) return;
			if (!item.TryGetProperty("type", out var kind)) continue;
			var name = item.TryGetProperty("name", out var nameElement) ? nameElement.GetString() ?? "" : "";
			// Nested folders join with slashes, so Work containing Tools gives Work/Tools.
			if (kind.GetString() == "folder" && item.TryGetProperty("children", out var child))
				Walk(child, string.IsNullOrEmpty(folder) ? name : folder + "/" + name, output);
			else if (kind.GetString() == "url" && item.TryGetProperty("url", out var urlElement))
			{
				var text = urlElement.GetString() ?? "";
				if (Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
					(uri.Scheme == "http" || uri.Scheme == "https"))
					output.Add(new ImportedBookmark(name, text, folder));
			}
		}
	}
}
