/*
 * Renders OfflineIndicator with bUnit over the real PWAService and calls its offline and online
 * callbacks directly, checking that the indicator shows only while offline, carries the CssClass
 * passed in, and stays hidden when Enabled is false.
 */
using Bunit;
using MelnoLia.PWA.Components;
using MelnoLia.PWA.Extensions;
using MelnoLia.PWA.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MelnoLia.PWA.Tests;

public class OfflineIndicatorTests : BunitContext
{
    private readonly PWAService _service;

    public OfflineIndicatorTests()
    {
        Services.AddMelnoLiaPWA();
        _service = Services.GetRequiredService<PWAService>();
    }

    [Fact]
    public void AppearsOfflineWithItsCssClassAndHidesOnline()
    {
        var cut = Render<OfflineIndicator>(parameters => parameters.Add(p => p.CssClass, "top-bar"));
        Assert.Empty(cut.FindAll(".melnolia-offline-indicator"));

        _service.OnAppOffline();
        // The extra class must sit alongside the component's own melnolia-offline-indicator class.
        Assert.Contains("top-bar", cut.Find(".melnolia-offline-indicator").ClassList);

        _service.OnAppOnline();
        Assert.Empty(cut.FindAll(".melnolia-offline-indicator"));
    }

    [Fact]
    public void WhenDisabledGoingOfflineIsIgnored()
    {
        var cut = Render<OfflineIndicator>(parameters => parameters.Add(p => p.Enabled, false));
        _service.OnAppOffline();
        Assert.Empty(cut.FindAll(".melnolia-offline-indicator"));
    }
}
