/*
 * Drives the running example app in a real Chromium page through Playwright, checking the offline
 * indicator, the install prompt, the manifest name, the update check and an offline reload. Each
 * test opens a fresh browser context from the shared ExampleApp fixture, so offline state and
 * worker caches don't carry across tests. OpenAsync hooks console and page errors into a list
 * before navigating, and returns only once a service worker controls the page. Each test ends by
 * asserting that list is empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Playwright;
using Xunit;

namespace MelnoLia.PWA.Tests;

public class BrowserTests(ExampleApp app) : IClassFixture<ExampleApp>
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this list only gathers the errors of the one
    /// test running.
    /// </summary>
    private readonly List<string> _errors = [];

    private async Task<IPage> OpenAsync(IBrowserContext context)
    {
        var page = await context.NewPageAsync();
        // Only console messages of type error are kept, with their source location, so warnings
        // and logs don't fail a test.
        page.Console += (_, message) => { if (message.Type == "error") _errors.Add($"{message.Text} {message.Location}"); };
        page.PageError += (_, error) => _errors.Add(error);
        // The handlers are attached before navigation so errors raised while the app boots are
        // recorded too.
        await page.GotoAsync(app.Url);
        // MelnoLiaPWA.initialize has run once the service worker it registers controls the page.
        await page.WaitForFunctionAsync("() => navigator.serviceWorker.controller");
        return page;
    }

    /// <summary>
    /// The failure message joins every recorded error, one per line, so a failing test shows them
    /// all.
    /// </summary>
    private void AssertNoConsoleErrors() => Assert.True(_errors.Count == 0, string.Join("\n", _errors));

    [Fact]
    public async Task TheIndicatorShowsOfflineAndHidesOnline()
    {
        await using var context = await app.Browser.NewContextAsync();
        var page = await OpenAsync(context);

        // Going offline cuts the network for the whole context; the indicator must then appear,
        // and once back online it must leave the DOM entirely, hence the Detached state.
        await context.SetOfflineAsync(true);
        await page.Locator(".melnolia-offline-indicator").WaitForAsync();
        await context.SetOfflineAsync(false);
        await page.Locator(".melnolia-offline-indicator").WaitForAsync(new() { State = WaitForSelectorState.Detached });
        AssertNoConsoleErrors();
    }

    [Fact]
    public async Task AnInstallEventShowsThePromptAndAnAcceptedInstallHidesIt()
    {
        await using var context = await app.Browser.NewContextAsync();
        var page = await OpenAsync(context);

        // Stands in for the browser's install UI, which a headless browser does not offer.
        await page.EvaluateAsync("""
            () => {
                const event = new Event('beforeinstallprompt', { cancelable: true });
                event.prompt = async () => window.prompted = true;
                event.userChoice = Promise.resolve({ outcome: 'accepted' });
                window.dispatchEvent(event);
            }
            """);
        // Exact matching keeps the click off any other element whose text merely contains Install.
        await page.GetByText("Install", new() { Exact = true }).ClickAsync();
        await page.Locator(".melnolia-install-prompt").WaitForAsync(new() { State = WaitForSelectorState.Detached });
        // Only the fake prompt function sets window.prompted, so true shows the Install click
        // reached event.prompt.
        Assert.True(await page.EvaluateAsync<bool>("window.prompted"));
        AssertNoConsoleErrors();
    }

    [Fact]
    public async Task ThePageManifestNamesTheAppName()
    {
        await using var context = await app.Browser.NewContextAsync();
        var page = await OpenAsync(context);

        // Follows the page's manifest link and reads the name field of the served JSON, which must
        // equal the AppName set in Program.cs.
        var name = await page.EvaluateAsync<string>("async () => (await (await fetch(document.querySelector('link[rel=manifest]').href)).json()).name");
        Assert.Equal("MelnoLia PWA Example", name);
        AssertNoConsoleErrors();
    }

    [Fact]
    public async Task AnUnchangedWorkerGivesNoUpdate()
    {
        await using var context = await app.Browser.NewContextAsync();
        var page = await OpenAsync(context);

        await page.GetByText("Check for updates").ClickAsync();
        await page.GetByText("No update found").WaitForAsync();
        // The service's false also stands for a script error, so the script's own answer is read too.
        Assert.False(await page.EvaluateAsync<bool>("MelnoLiaPWA.checkForUpdates()"));
        AssertNoConsoleErrors();
    }

    [Fact]
    public async Task AnOfflineReloadRendersTheAppFromTheWorkerCache()
    {
        await using var context = await app.Browser.NewContextAsync();
        var page = await OpenAsync(context);
        // The worker caches what it fetches, so a load under its control fills the cache.
        await page.ReloadAsync();
        // Waiting for the button confirms the controlled load has finished rendering before the
        // network is cut.
        await page.GetByText("Check for updates").WaitForAsync();

        await context.SetOfflineAsync(true);
        await page.ReloadAsync();
        // The indicator showing after an offline reload proves the app booted from the cache and
        // noticed it is offline.
        await page.Locator(".melnolia-offline-indicator").WaitForAsync();
        AssertNoConsoleErrors();
    }
}
