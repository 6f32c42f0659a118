/*
 * Keeps one browser process per user and install path. The first launch takes a named mutex, shows
 * a window and then listens on a named pipe. Later launches find the mutex already taken, send
 * their parsed command line as JSON over the pipe and exit. The first process reads each message,
 * deserializes it and shows it on the UI thread, either in an existing visible window or in a new
 * one. Closing the app cancels the listener and releases the mutex.
 */
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;

namespace BrinoLio;

public partial class App : System.Windows.Application
{
    private Mutex? instance;
    private readonly CancellationTokenSource listener = new();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Arguments are parsed before the channel is chosen, so a forwarded launch sends the same
        // request it would have shown itself.
        LaunchRequest request = ReadRequest(e.Args);
        // The owner is the user SID plus the upper-cased executable path, so different users or
        // install folders never share a channel. Hashing keeps the name to hex characters: 64
        // SHA-256 hex digits plus "BrinoLio-" gives 73 characters.
        string owner = System.Security.Principal.WindowsIdentity.GetCurrent().User?.Value
                       + "|" + Environment.ProcessPath?.ToUpperInvariant();
        string hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(owner)));
        string channel = "BrinoLio-" + hash;

        // The mutex is requested as initially owned, and launched is false when another process
        // already created it. "Local\" scopes it to the current session. The mutex stays held
        // until OnExit disposes it.
        instance = new Mutex(true, @"Local\" + channel, out bool launched);
        if (!launched)
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // A secondary instance shows no window. It exits with code 0 if the request was
            // delivered and 1 if the pipe could not be reached in time.
            Shutdown(ForwardLaunch(channel, request) ? 0 : 1);
            return;
        }

        ShowBrowser(request);
        // The listener is fire-and-forget and runs until OnExit cancels the token.
        _ = ListenForLaunchesAsync(channel);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Cancelling the token ends a pending WaitForConnectionAsync, which lets the listen loop
        // break out.
        listener.Cancel();
        instance?.Dispose();
        base.OnExit(e);
    }

    private void ShowBrowser(LaunchRequest request)
    {
        string url      = ValidUrl(request.Url) ? request.Url : null;
        // A position is used only when both coordinates were given and are finite. Values such as
        // NaN or Infinity parse as doubles but are dropped here.
        Point? position = request.X is { } x && request.Y is { } y
                            && double.IsFinite(x) && double.IsFinite(y)
            ? new Point(x, y) : null;
        // A request goes to the first visible MainWindow if there is one. NewTab is passed only
        // when a new window is constructed.
        MainWindow window = Windows.OfType<MainWindow>().FirstOrDefault(window => window.IsVisible);
        if (window is not null)
            window.OpenBrowserWindow(url, position);
        else
            new MainWindow(url, request.NewTab, position).Show();
    }

    private async Task ListenForLaunchesAsync(string channel)
    {
        while (!listener.IsCancellationRequested)
        {
            try
            {
                // Only one server instance exists at a time, and CurrentUserOnly limits clients to
                // the same user. A fresh pipe is created for every message.
                await using NamedPipeServerStream pipe = new(
                    channel,
                    PipeDirection.In,
                    maxNumberOfServerInstances: 1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);

                await pipe.WaitForConnectionAsync(listener.Token).ConfigureAwait(false);

                using CancellationTokenSource deadline = CancellationTokenSource.CreateLinkedTokenSource(listener.Token);
                // A client that connects but does not finish sending within 3 seconds has its read
                // cancelled. That cancellation is not the listener's own, so the general catch
                // swallows it and the loop waits for the next client.
                deadline.CancelAfter(TimeSpan.FromSeconds(3));

                using MemoryStream request = new();
                byte[] buffer = new byte[4096];
                int count;
                while ((count = await pipe.ReadAsync(buffer, deadline.Token).ConfigureAwait(false)) > 0)
                {
                    // At most 64 KiB is kept. After sixteen full 4096-byte reads the buffer holds
                    // 65536 bytes, so any further byte stops the loop.
                    if (request.Length + count > 64 * 1024)
                        break;
                    request.Write(buffer, 0, count);
                }

                // A zero count means the sender closed the pipe, so the message is complete. A
                // nonzero count means the size limit was hit, and the whole message is discarded.
                if (count != 0)
                    continue;

                // A JSON literal null deserializes to null and is ignored.
                LaunchRequest? launch = JsonSerializer.Deserialize<LaunchRequest>(request.ToArray());
                // Work after ConfigureAwait(false) continues on a pool thread, so window work is
                // sent back to the UI dispatcher.
                if (launch is not null)
                    await Dispatcher.InvokeAsync(() => ShowBrowser(launch));
            }
            catch (OperationCanceledException) when (listener.IsCancellationRequested)
            {
                // Only cancellation caused by shutdown ends the loop. I/O, JSON and deadline
                // failures fall through and the loop keeps listening.
                break;
            }
            catch (Exception exception) when (
                exception is IOException or JsonException or OperationCanceledException)
            {
            }
        }
    }

    private static bool ForwardLaunch(string channel, LaunchRequest request)
    {
        try
        {
            using NamedPipeClientStream client = new(".", channel, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            // Waits up to 3 seconds for the primary instance's pipe to appear. A timeout returns
            // false.
            client.Connect(3000);
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(request);
            client.Write(bytes, 0, bytes.Length);
            // Disposing the client closes the pipe, which gives the server the end of stream it
            // needs to treat the message as complete.
            return true;
        }
        catch (Exception exception) when (exception is IOException or TimeoutException)
        {
            return false;
        }
    }

    /// <summary>
    /// Only absolute http, https and pribero-search URIs are accepted.
    /// </summary>
    private static bool ValidUrl(string value)
        => Uri.TryCreate(value, UriKind.Absolute, out Uri uri) && uri.Scheme is "http" or "https" or "pribero-search";

    private sealed record LaunchRequest(
        string Url,
        bool NewTab,
        double? X = null,
        double? Y = null);

    /// <summary>
    /// Arguments are checked in order and later ones overwrite earlier ones. The [11..] slice
    /// removes the 11-character "--window-x=" or "--window-y=" prefix. Coordinates that fail to
    /// parse and unrecognized arguments are ignored.
    /// </summary>
    private static LaunchRequest ReadRequest(string[] arguments)
    {
        string url      = null;
        bool newTab     = false;
        double? x       = null;
        double? y       = null;
        foreach (string argument in arguments)
        {
            if (argument == "--detached-tab")
            {
                newTab = true;
            }
            else if (argument.StartsWith("--window-x=", StringComparison.Ordinal)
                     && double.TryParse(argument[11..], System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out double windowX))
            {
                x = windowX;
            }
            else if (argument.StartsWith("--window-y=", StringComparison.Ordinal)
                     && double.TryParse(argument[11..], System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out double windowY))
            {
                y = windowY;
            }
            else if (ValidUrl(argument))
            {
                url = argument;
            }
        }
        return new LaunchRequest(url, newTab, x, y);
    }
}
