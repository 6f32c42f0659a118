using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BrinoLio.Tests;

static class TestSetup
{
    /// <summary>
    /// Runs before any test touches the linked classes. On Linux LocalApplicationData is
    /// $XDG_DATA_HOME, and GetFolderPath returns "" unless that folder exists. winsqlite3.dll is
    /// Windows' own SQLite; the machine's libsqlite3 stands in for it.
    /// </summary>
    [ModuleInitializer]
    internal static void Run()
    {
        var data = Path.Combine(Path.GetTempPath(), "BrinoLio.Tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        NativeLibrary.SetDllImportResolver(typeof(TestSetup).Assembly, (name, _, _) =>
            name == "winsqlite3.dll" ? NativeLibrary.Load("libsqlite3.so.0") : IntPtr.Zero);
    }

    internal static string LocalData(params string[] parts) => Path.Combine(
        [Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), .. parts]);
}
