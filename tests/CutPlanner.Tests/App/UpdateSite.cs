/*
 * Serves fixed byte bodies over HTTP on one loopback port, keyed by URL path; a missing path gets
 * 404. The module initializer sets this address as the update-site variable before any test runs,
 * so every instance must listen on that same port.
 */
using System.Net;
using System.Net.Sockets;

namespace CutPlanner.Tests.App;

/// <summary>A local update site serving files from a folder, on a free port of 127.0.0.1.</summary>
internal sealed class UpdateSite : IDisposable
{
    /// <summary>
    /// Static, so the initializer and every later instance see the same Address.
    /// </summary>
    private static readonly int Port = FreePort();
    private readonly HttpListener listener = new();
    private readonly Dictionary<string, byte[]> files;

    public static string Address => $"http://127.0.0.1:{Port}/";

    public UpdateSite(Dictionary<string, byte[]> files)
    {
        this.files = files;
        listener.Prefixes.Add(Address);
        listener.Start();
        _ = Serve();
    }

    public void Dispose() => listener.Close();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // Close makes the pending wait throw one of these two exceptions, which ends the
                // loop.
                context = await listener.GetContextAsync();
            }
            catch (Exception failure) when (failure is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            // The leading slash is trimmed, so the key "cut-planner/manifest.json" answers
            // "/cut-planner/manifest.json".
            var found = files.TryGetValue(context.Request.Url!.AbsolutePath.TrimStart('/'), out var body);
            context.Response.StatusCode = found ? 200 : 404;
            if (found)
                await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
