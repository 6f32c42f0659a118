/*
 * Checks for browser updates and prepares them for install. The constructor restores a previously
 * downloaded installer recorded in pending.json, as long as it is still valid, newer and matches
 * its hash. CheckAsync reads a JSON manifest, downloads the installer to a temporary file with
 * size and SHA-256 checks, moves it into place, records it and raises UpdateReady. ApplyWhenClosed
 * starts a hidden PowerShell process that waits for this process to exit, hashes the file again
 * and runs the installer silently. It deletes the record when the installer succeeds. checkLock
 * lets only one check run at a time.
 */
using System.Diagnostics;using System.IO;using System.Net.Http;using System.Security.Cryptography;using System.Text;using System.Text.Json;
namespace BrinoLio;
/// <summary>Downloads checksum-verified Browser installers and installs them after close.</summary>
internal sealed class BrowserUpdater
{
 /// <summary>
 /// Defaults are empty strings and a Size of 0, so a manifest with a missing field fails IsValid.
 /// </summary>
 private sealed class ReleaseInfo{public string Version{get;set;}="";public string Url{get;set;}="";public string Sha256{get;set;}="";public long Size{get;set;}}
 private static readonly Uri ManifestUrl=new("https://browser-updates.example/downloads/pribero-browser-update.json");
 private static readonly HttpClient Client=new(){Timeout=TimeSpan.FromMinutes(8)};
 private static readonly string UpdatesDirectory=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"PribeRo","Browser","Updates");
 private static readonly string PendingFile=Path.Combine(UpdatesDirectory,"pending.json");
 private ReleaseInfo? ready;
 private readonly SemaphoreSlim checkLock=new(1,1);
 public bool IsReady=>ready is not null;
 /// <summary>
 /// Null until the first check finishes. It is true only when the manifest was valid and no later
 /// step threw.
 /// </summary>
 public bool? LastCheckSucceeded {get;private set;}
 public event Action? UpdateReady;
 public BrowserUpdater()
 {
  try{
   if(!File.Exists(PendingFile))return;
   ReleaseInfo? pending=JsonSerializer.Deserialize<ReleaseInfo>(File.ReadAllText(PendingFile));
   // A record that parses but fails any check is deleted. Read or parse errors leave both the file
   // and ready untouched.
   if(IsValid(pending)&&File.Exists(SetupPath(pending))&&IsNewer(pending)&&VerifyFile(SetupPath(pending),pending))ready=pending;else File.Delete(PendingFile);
  }catch{}
 }
 public async Task CheckAsync(bool wait=false)
 {
  // With wait false, a call made while another check holds the lock returns at once. That return
  // comes before the try block, so the lock is not released without being acquired.
  if(wait)await checkLock.WaitAsync();else if(!await checkLock.WaitAsync(0))return;
  try{
   using HttpResponseMessage response=await Client.GetAsync(ManifestUrl,HttpCompletionOption.ResponseHeadersRead);
   response.EnsureSuccessStatusCode();
   await using Stream manifestStream=await response.Content.ReadAsStreamAsync();
   var release=await JsonSerializer.DeserializeAsync<ReleaseInfo>(manifestStream);
   if(!IsValid(release)){LastCheckSucceeded=false;return;}
   LastCheckSucceeded=true;
   // The check stops when the release is not newer, or when it is already ready and its file still
   // verifies.
   if(!IsNewer(release)||ready?.Version==release.Version&&VerifyFile(SetupPath(release),release))return;
   Directory.CreateDirectory(UpdatesDirectory);
   string destination=SetupPath(release);
   // An already verified file at the destination skips the download, but it is still recorded and
   // announced.
   if(!VerifyFile(destination,release))
   {
    // A unique name together with FileMode.CreateNew keeps concurrent or leftover downloads from
    // sharing a file.
    string temporary=destination+"."+Guid.NewGuid().ToString("N")+".download";
    try{
     using HttpResponseMessage package=await Client.GetAsync(release.Url,HttpCompletionOption.ResponseHeadersRead);
     package.EnsureSuccessStatusCode();
     await using(Stream source=await package.Content.ReadAsStreamAsync())
     {
      await using FileStream output=new(temporary,FileMode.CreateNew,FileAccess.Write,FileShare.None);
      var buffer=new byte[128*1024];long total=0;int read;
      // The download aborts as soon as it grows past the declared size. With Size 1000, reads
      // totaling 1001 bytes throw.
      while((read=await source.ReadAsync(buffer))>0){total+=read;if(total>release.Size)throw new InvalidDataException("Update size exceeds manifest.");await output.WriteAsync(buffer.AsMemory(0,read));}
      if(total!=release.Size)throw new InvalidDataException("Update size differs from manifest.");
     }
     if(!VerifyFile(temporary,release))throw new InvalidDataException("Update checksum differs from manifest.");
     // Only a hash-verified temporary file replaces the destination. The finally block removes the
     // temporary file on any failure, and after a successful move it no longer exists.
     File.Move(temporary,destination,true);
    }finally{if(File.Exists(temporary))File.Delete(temporary);}
   }
   // The record is written to a .tmp file and then moved over pending.json, so the file is
   // replaced whole.
   File.WriteAllText(PendingFile+".tmp",JsonSerializer.Serialize(release));File.Move(PendingFile+".tmp",PendingFile,true);
   ready=release;UpdateReady?.Invoke();
  }
  catch(Exception){LastCheckSucceeded=false;}
  finally{checkLock.Release();}
 }
 public void ApplyWhenClosed()
 {
  ReleaseInfo? release=ready;
  // When nothing is ready in memory, the recorded release is read back from disk. Any error leaves
  // release null.
  if(release is null)try{release=JsonSerializer.Deserialize<ReleaseInfo>(File.ReadAllText(PendingFile));if(!IsValid(release)||!IsNewer(release)||!VerifyFile(SetupPath(release),release)){release=null;}}catch{}
  if(release is null||!VerifyFile(SetupPath(release),release))return;
  Process current=Process.GetCurrentProcess();string executable=Environment.ProcessPath!;
  if(string.IsNullOrEmpty(executable))return;
  try
  {
   if(!File.Exists(Path.Combine(Path.GetDirectoryName(executable)!,"unins000.exe")))return;
   // The install does not run while another process with the same name runs from the same
   // executable path. A process whose module path cannot be read counts as not matching.
   if(Process.GetProcessesByName(current.ProcessName).Any(process=>{try{return process.Id!=current.Id&&string.Equals(process.MainModule?.FileName,executable,StringComparison.OrdinalIgnoreCase);}catch{return false;}}))return;
   string script="Wait-Process -Id "+current.Id+" -ErrorAction SilentlyContinue; "+
    "$file='"+PowerShellLiteral(SetupPath(release))+"'; "+
    "if ((Get-FileHash -LiteralPath $file -Algorithm SHA256).Hash -ne '"+release.Sha256.ToUpperInvariant()+"') { exit 1 }; "+
    "$setup=Start-Process -FilePath $file -ArgumentList '/VERYSILENT','/SUPPRESSMSGBOXES','/NORESTART','/CLOSEAPPLICATIONS','/NORESTARTAPPLICATIONS' -PassThru -Wait -WindowStyle Hidden; "+
    "if ($setup.ExitCode -eq 0) { Remove-Item -LiteralPath '"+PowerShellLiteral(PendingFile)+"' -Force -ErrorAction SilentlyContinue }";
   // -EncodedCommand takes Base64 of UTF-16LE text, which is what Encoding.Unicode produces.
   string encoded=Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
   Process.Start(new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),"WindowsPowerShell","v1.0","powershell.exe")){Arguments="-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand "+encoded,UseShellExecute=false,CreateNoWindow=true,WindowStyle=ProcessWindowStyle.Hidden});
  }catch(Exception){}
 }
 /// <summary>
 /// Doubles the apostrophe and the curly single-quote characters that PowerShell also treats as
 /// quotes, so a path like a'b becomes a''b and stays inside the literal.
 /// </summary>
 private static string PowerShellLiteral(string value) => value.Replace("'","''").Replace("\u2018","\u2018\u2018").Replace("\u2019","\u2019\u2019").Replace("\u201A","\u201A\u201A").Replace("\u201B","\u201B\u201B");
 private static string SetupPath(ReleaseInfo release) => Path.Combine(UpdatesDirectory,"BrinoLio-"+release.Version+"-Setup.exe");
 private static bool IsNewer(ReleaseInfo release) => Version.TryParse(release.Version,out Version? value) && value > (typeof(BrowserUpdater).Assembly.GetName().Version ?? new Version(0,0));
 /// <summary>
 /// The size must be between 1 and 249,999,999 bytes. The hash must be 64 hex digits, the size of a
 /// SHA-256 digest. The URL must use HTTPS on the fixed update host, and its path must name the
 /// same version as SetupPath.
 /// </summary>
 private static bool IsValid(ReleaseInfo? release)
    => release is not null
       && Version.TryParse(release.Version, out _)
       && release.Size is > 0 and < 250_000_000
       && release.Sha256 is { Length: 64 }
       && release.Sha256.All(Uri.IsHexDigit)
       && Uri.TryCreate(release.Url, UriKind.Absolute, out Uri? package)
       && package.Scheme == Uri.UriSchemeHttps
       && package.Host.Equals("browser-updates.example", StringComparison.OrdinalIgnoreCase)
       && package.AbsolutePath.Equals(
           "/downloads/BrinoLio-" + release.Version + "-Setup.exe", StringComparison.Ordinal);
 /// <summary>
 /// The length is compared first, so a file of the wrong size is never hashed. Any I/O error counts
 /// as a failed check. The hex comparison ignores case because ToHexString returns upper-case
 /// digits.
 /// </summary>
 private static bool VerifyFile(string path,ReleaseInfo release){try{if(!File.Exists(path)||new FileInfo(path).Length!=release.Size)return false;using FileStream stream=File.OpenRead(path);return Convert.ToHexString(SHA256.HashData(stream)).Equals(release.Sha256,StringComparison.OrdinalIgnoreCase);}catch{return false;}}
}
