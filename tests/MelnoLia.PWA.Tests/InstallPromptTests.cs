/*
 * Renders InstallPrompt with bUnit over the real PWAService from AddMelnoLiaPWA, calling the
 * service's callbacks directly in place of browser events. The tests check when the prompt
 * appears, that Install hides it only when MelnoLiaPWA.installApp answers true, that Later or an
 * installed app hides it, and that without AutoShow only Show can display it.
 */
using System.Threading.Tasks;
using Bunit;
using MelnoLia.PWA.Components;
using MelnoLia.PWA.Extensions;
using MelnoLia.PWA.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MelnoLia.PWA.Tests;

public class InstallPromptTests : BunitContext
{
    private readonly PWAService _service;

    public InstallPromptTests()
    {
        Services.AddMelnoLiaPWA();
        _service = Services.GetRequiredService<PWAService>();
    }

    [Fact]
    public void AppearsWhenInstallIsPossibleAndInstallHidesItOnlyWhenAccepted()
    {
        var cut = Render<InstallPrompt>();
        Assert.Empty(cut.FindAll(".melnolia-install-prompt"));

        // Calling the callback stands in for the browser's install event reaching the service.
        _service.OnInstallPromptAvailable();
        var install = JSInterop.Setup<bool>("MelnoLiaPWA.installApp");
        // A false answer, as from a dismissed install, must leave the prompt showing.
        install.SetResult(false);
        cut.Find("button.btn-primary").Click();
        Assert.Single(cut.FindAll(".melnolia-install-prompt"));

        install.SetResult(true);
        cut.Find("button.btn-primary").Click();
        Assert.Empty(cut.FindAll(".melnolia-install-prompt"));
    }

    [Fact]
    public void LaterOrAnInstalledAppHidesThePrompt()
    {
        _service.OnInstallPromptAvailable();
        var cut = Render<InstallPrompt>();
        cut.Find("button.btn-secondary").Click();
        Assert.Empty(cut.FindAll(".melnolia-install-prompt"));

        // A second instance still shows after the first was dismissed, so Later is expected to
        // hide only its own component.
        var other = Render<InstallPrompt>();
        Assert.Single(other.FindAll(".melnolia-install-prompt"));
        _service.OnAppInstalled();
        Assert.Empty(other.FindAll(".melnolia-install-prompt"));
    }

    [Fact]
    public async Task WithoutAutoShowOnlyShowDisplaysItAndOnlyOnceInstallIsPossible()
    {
        var cut = Render<InstallPrompt>(parameters => parameters.Add(p => p.AutoShow, false));
        // Show before an install is possible must do nothing, and AutoShow false keeps the later
        // event from showing the prompt by itself.
        await cut.InvokeAsync(cut.Instance.Show);
        _service.OnInstallPromptAvailable();
        Assert.Empty(cut.FindAll(".melnolia-install-prompt"));

        await cut.InvokeAsync(cut.Instance.Show);
        Assert.Single(cut.FindAll(".melnolia-install-prompt"));
    }
}
