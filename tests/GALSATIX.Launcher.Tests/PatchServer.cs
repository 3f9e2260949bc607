using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

// The tests share the process environment and working directory, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALSATIX.Launcher.Tests;

/// <summary>
/// An HTTP server on 127.0.0.1 that answers each path in Files with its bytes and any other with
/// 404. GALSATIX_PATCH_SERVER points at it from its first use on.
/// </summary>
internal static class PatchServer
{
    public static readonly ConcurrentDictionary<string, byte[]> Files = new();
    public static readonly string Url;
    private static readonly HttpListener Listener = new();

    static PatchServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        Url = $"http://127.0.0.1:{port}";
        Listener.Prefixes.Add(Url + "/");
        Listener.Start();
        Environment.SetEnvironmentVariable("GALSATIX_PATCH_SERVER", Url);
        _ = Task.Run(ServeAsync);
    }

    private static async Task ServeAsync()
    {
        while (true)
        {
            var context = await Listener.GetContextAsync();
            if (Files.TryGetValue(context.Request.Url!.AbsolutePath, out var body))
            {
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
            }
            else
            {
                context.Response.StatusCode = 404;
            }

            context.Response.Close();
        }
    }
}

/// <summary>
/// Keeps every reported value, in the order reported.
/// </summary>
internal sealed class RecordingProgress : Progress<double>
{
    public List<double> Values { get; } = new();

    protected override void OnReport(double value) => Values.Add(value);
}
