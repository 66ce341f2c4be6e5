/*
 * Tests PWAService through bUnit's JSInterop: it must hand its configured options to
 * MelnoLiaPWA.initialize, pass script answers through, throttle update checks, turn script errors
 * into false or nothing, and throw once disposed. The Service property resolves from the container
 * on access, so a test can override IJSRuntime before the service is first built.
 * OnlineStateJSRuntime wraps bUnit's runtime to answer navigator.onLine, which bUnit's runtime
 * doesn't implement.
 */
using System;
using System.Threading;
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
    public PWAServiceTests()
    {
        Services.AddMelnoLiaPWA(options => options.AppName = "Configured");
    }

    private PWAService Service => Services.GetRequiredService<PWAService>();

    [Fact]
    public async Task InitializeHandsTheOptionsToTheScriptAndReadsTheConnectionState()
    {
        // Registering this wrapper before Service is first resolved makes the service use it, and
        // it reports navigator.onLine as false.
        Services.AddSingleton<IJSRuntime>(new OnlineStateJSRuntime(JSInterop.JSRuntime, onLine: false));
        // The matcher accepts any arguments, so the call succeeds and its arguments can be checked
        // afterwards.
        JSInterop.SetupVoid("MelnoLiaPWA.initialize", _ => true).SetVoidResult();

        await Service.InitializeAsync();

        // The second argument must be a PWAOptions carrying the AppName set in the constructor.
        var options = Assert.IsType<PWAOptions>(JSInterop.VerifyInvoke("MelnoLiaPWA.initialize").Arguments[1]);
        Assert.Equal("Configured", options.AppName);
        Assert.True(Service.IsOffline);
    }

    [Fact]
    public async Task CallsTheScriptAndReturnsWhatItAnswers()
    {
        JSInterop.Setup<bool>("MelnoLiaPWA.installApp").SetResult(true);
        JSInterop.Setup<bool>("MelnoLiaPWA.checkForUpdates").SetResult(true);
        JSInterop.SetupVoid("MelnoLiaPWA.applyUpdates").SetVoidResult();

        Assert.True(await Service.InstallAppAsync());
        Assert.True(await Service.CheckForUpdatesAsync());
        await Service.ApplyUpdatesAsync();
        JSInterop.VerifyInvoke("MelnoLiaPWA.applyUpdates");
    }

    [Fact]
    public async Task ASecondUpdateCheckWithinFiveMinutesDoesNotReachTheScript()
    {
        JSInterop.Setup<bool>("MelnoLiaPWA.checkForUpdates").SetResult(true);

        Assert.True(await Service.CheckForUpdatesAsync());
        // The second call within five minutes must answer false without invoking the script, so
        // the script is counted once.
        Assert.False(await Service.CheckForUpdatesAsync());
        JSInterop.VerifyInvoke("MelnoLiaPWA.checkForUpdates", 1);
    }

    [Fact]
    public async Task AScriptErrorGivesFalseOrIsSwallowed()
    {
        // One JSException feeds every script call: initialize and applyUpdates are expected to
        // swallow it, installApp and checkForUpdates to return false.
        var error = new JSException("script failed");
        JSInterop.SetupVoid("MelnoLiaPWA.initialize", _ => true).SetException(error);
        JSInterop.Setup<bool>("MelnoLiaPWA.installApp").SetException(error);
        JSInterop.Setup<bool>("MelnoLiaPWA.checkForUpdates").SetException(error);
        JSInterop.SetupVoid("MelnoLiaPWA.applyUpdates").SetException(error);

        await Service.InitializeAsync();
        Assert.False(await Service.InstallAppAsync());
        Assert.False(await Service.CheckForUpdatesAsync());
        await Service.ApplyUpdatesAsync();
    }

    [Fact]
    public async Task AfterDisposeTheAsyncMethodsThrow()
    {
        var service = Service;
        service.Dispose();

        // After disposal, all four async methods must throw ObjectDisposedException.
        await Assert.ThrowsAsync<ObjectDisposedException>(service.InitializeAsync);
        await Assert.ThrowsAsync<ObjectDisposedException>(service.InstallAppAsync);
        await Assert.ThrowsAsync<ObjectDisposedException>(service.CheckForUpdatesAsync);
        await Assert.ThrowsAsync<ObjectDisposedException>(service.ApplyUpdatesAsync);
    }
}

/// <summary>
/// Hands every call on to bunit's JSInterop and answers GetValueAsync, which that does not implement.
/// </summary>
internal sealed class OnlineStateJSRuntime(IJSRuntime inner, bool onLine) : IJSRuntime
{
    /// <summary>
    /// Both InvokeAsync overloads pass straight through, so bUnit's setups and verifications still
    /// see every call.
    /// </summary>
    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        inner.InvokeAsync<TValue>(identifier, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
        inner.InvokeAsync<TValue>(identifier, cancellationToken, args);

    /// <summary>
    /// The cast through object only works for bool, so any other TValue throws
    /// InvalidCastException; any other identifier throws JSException.
    /// </summary>
    public ValueTask<TValue> GetValueAsync<TValue>(string identifier) =>
        identifier == "navigator.onLine" ? ValueTask.FromResult((TValue)(object)onLine) : throw new JSException(identifier);
}
