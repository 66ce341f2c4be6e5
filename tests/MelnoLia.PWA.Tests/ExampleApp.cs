using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Playwright;
using Xunit;

namespace MelnoLia.PWA.Tests;

/// <summary>
/// The example app started as the README starts it, on a free port, and Debian's Chromium to open it in.
/// </summary>
public sealed class ExampleApp : IAsyncLifetime
{
    private Process? _server;
    private IPlaywright? _playwright;

    public string Url { get; private set; } = "";
    public IBrowser Browser { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "MelnoLia.PWA.slnx")))
            root = Path.GetDirectoryName(root)!;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();

        // The test project's reference has built the example already.
        _server = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project examples/MelnoLia.PWA.Example --urls {Url}")
        {
            WorkingDirectory = root
        });
        using var http = new HttpClient();
        for (var tries = 0; ; tries++)
        {
            try
            {
                (await http.GetAsync(Url)).EnsureSuccessStatusCode();
                break;
            }
            catch (HttpRequestException) when (tries < 240)
            {
                await Task.Delay(250);
            }
        }

        _playwright = await Playwright.CreateAsync();
        Browser = await _playwright.Chromium.LaunchAsync(new() { ExecutablePath = "/usr/bin/chromium", Args = ["--disable-gpu", "--disable-quic"] });
    }

    public async Task DisposeAsync()
    {
        // The server goes first: Browser is null when Chromium failed to launch, and that must not leave it running.
        _server?.Kill(entireProcessTree: true);
        await Browser.CloseAsync();
        _playwright?.Dispose();
    }
}
