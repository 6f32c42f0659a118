using System.Security.Cryptography;
using System.Text.Json;

namespace BrinoLio.Tests;

/// <summary>
/// Both tests write the one pending.json, so they share a class and run one after another.
/// </summary>
public class UpdaterTests
{
    private static readonly string Updates = TestSetup.LocalData("PribeRo", "Browser", "Updates");
    private static readonly string Pending = Path.Combine(Updates, "pending.json");

    private static void WritePending(string version, string urlVersion, byte[] installer, byte[] hashed)
    {
        Directory.CreateDirectory(Updates);
        File.WriteAllBytes(Path.Combine(Updates, $"BrinoLio-{version}-Setup.exe"), installer);
        File.WriteAllText(Pending, JsonSerializer.Serialize(new
        {
            Version = version,
            Url = $"https://browser-updates.example/downloads/BrinoLio-{urlVersion}-Setup.exe",
            Sha256 = Convert.ToHexString(SHA256.HashData(hashed)),
            Size = installer.Length
        }));
    }

    [Fact]
    public void AVerifiedNewerPendingUpdateIsReady()
    {
        WritePending("99.0.0", "99.0.0", [1, 2, 3], [1, 2, 3]);
        Assert.True(new BrowserUpdater().IsReady);
        Assert.True(File.Exists(Pending));
    }

    [Theory]
    [InlineData("99.0.1", "99.0.1", new byte[] { 9, 9, 9 })]
    [InlineData("99.0.2", "98.0.0", new byte[] { 1, 2, 3 })]
    [InlineData("0.9.0", "0.9.0", new byte[] { 1, 2, 3 })]
    public void APendingUpdateThatFailsACheckIsDropped(string version, string urlVersion, byte[] hashed)
    {
        WritePending(version, urlVersion, [1, 2, 3], hashed);
        Assert.False(new BrowserUpdater().IsReady);
        Assert.False(File.Exists(Pending));
    }
}
