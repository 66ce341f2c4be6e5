using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Playwright;
using Xunit;

namespace MelnoLia.PWA.Tests;

public class BrowserTests(ExampleApp app) : IClassFixture<ExampleApp>
{
    private readonly List<string> _errors = [];

    private async Task<IPage> OpenAsync(IBrowserContext context)
    {
        var page = await context.NewPageAsync();
        page.Console += (_, message) => { if (message.Type == "error") _errors.Add($"{message.Text} {message.Location}"); };
        page.PageError += (_, error) => _errors.Add(error);
        await page.GotoAsync(app.Url);
        // MelnoLiaPWA.initialize has run once the manifest has moved to its blob: URL.
        await page.WaitForFunctionAsync("() => document.querySelector('link[rel=manifest]')?.href.startsWith('blob:')");
        return page;
    }

    [Fact]
    public async Task TheIndicatorShowsOfflineAndHidesOnline()
    {
        await using var context = await app.Browser.NewContextAsync();
        var page = await OpenAsync(context);

        await context.SetOfflineAsync(true);
        await page.Locator(".melnolia-offline-indicator").WaitForAsync();
        await context.SetOfflineAsync(false);
        await page.Locator(".melnolia-offline-indicator").WaitForAsync(new() { State = WaitForSelectorState.Detached });
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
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
        await page.GetByText("Install", new() { Exact = true }).ClickAsync();
        await page.Locator(".melnolia-install-prompt").WaitForAsync(new() { State = WaitForSelectorState.Detached });
        Assert.True(await page.EvaluateAsync<bool>("window.prompted"));
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }

    [Fact]
    public async Task ThePageManifestNamesTheAppName()
    {
        await using var context = await app.Browser.NewContextAsync();
        var page = await OpenAsync(context);

        var name = await page.EvaluateAsync<string>("async () => (await (await fetch(document.querySelector('link[rel=manifest]').href)).json()).name");
        Assert.Equal("MelnoLia PWA Example", name);
        Assert.True(_errors.Count == 0, string.Join("\n", _errors));
    }
}
