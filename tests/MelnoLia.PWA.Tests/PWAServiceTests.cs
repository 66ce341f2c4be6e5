using System;
using System.Threading.Tasks;
using Bunit;
using MelnoLia.PWA.Extensions;
using MelnoLia.PWA.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace MelnoLia.PWA.Tests;

public class PWAServiceTests : BunitContext
{
    private readonly PWAService _service;

    public PWAServiceTests()
    {
        Services.AddMelnoLiaPWA();
        _service = Services.GetRequiredService<PWAService>();
    }

    [Fact]
    public async Task CallsTheScriptAndReturnsWhatItAnswers()
    {
        JSInterop.Setup<bool>("MelnoLiaPWA.installApp").SetResult(true);
        JSInterop.Setup<bool>("MelnoLiaPWA.checkForUpdates").SetResult(true);
        JSInterop.SetupVoid("MelnoLiaPWA.applyUpdates").SetVoidResult();

        Assert.True(await _service.InstallAppAsync());
        Assert.True(await _service.CheckForUpdatesAsync());
        await _service.ApplyUpdatesAsync();
        JSInterop.VerifyInvoke("MelnoLiaPWA.applyUpdates");
    }

    [Fact]
    public async Task ASecondUpdateCheckWithinFiveMinutesDoesNotReachTheScript()
    {
        JSInterop.Setup<bool>("MelnoLiaPWA.checkForUpdates").SetResult(true);

        Assert.True(await _service.CheckForUpdatesAsync());
        Assert.False(await _service.CheckForUpdatesAsync());
        JSInterop.VerifyInvoke("MelnoLiaPWA.checkForUpdates", 1);
    }

    [Fact]
    public async Task AScriptErrorGivesFalseOrIsSwallowed()
    {
        var error = new JSException("script failed");
        JSInterop.Setup<bool>("MelnoLiaPWA.installApp").SetException(error);
        JSInterop.Setup<bool>("MelnoLiaPWA.checkForUpdates").SetException(error);
        JSInterop.SetupVoid("MelnoLiaPWA.applyUpdates").SetException(error);

        Assert.False(await _service.InstallAppAsync());
        Assert.False(await _service.CheckForUpdatesAsync());
        await _service.ApplyUpdatesAsync();
    }

    [Fact]
    public async Task AfterDisposeTheAsyncMethodsThrow()
    {
        _service.Dispose();

        await Assert.ThrowsAsync<ObjectDisposedException>(_service.InitializeAsync);
        await Assert.ThrowsAsync<ObjectDisposedException>(_service.InstallAppAsync);
        await Assert.ThrowsAsync<ObjectDisposedException>(_service.CheckForUpdatesAsync);
        await Assert.ThrowsAsync<ObjectDisposedException>(_service.ApplyUpdatesAsync);
    }
}
