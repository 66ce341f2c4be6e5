/*
 * Connects a Blazor app to a JavaScript PWA helper. InitializeAsync gives the script a reference
 * to this instance and the configured options. The script then calls the JSInvokable handlers,
 * which update CanInstall and IsOffline and raise the matching events. Calls to install, check for
 * updates or apply updates go the other way through IJSRuntime, and each turns a JSException into
 * a false result or a no-op. InitializeAsync, InstallAppAsync, CheckForUpdatesAsync and
 * ApplyUpdatesAsync throw ObjectDisposedException after Dispose.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using MelnoLia.PWA.Extensions;

namespace MelnoLia.PWA.Services;

/// <summary>
/// Provides services for PWA (Progressive Web App) functionality including 
/// installation prompts and service worker updates
/// </summary>
public class PWAService : IDisposable
{
    private readonly IJSRuntime _jsRuntime;
    private readonly PWAOptions _options;
    /// <summary>
    /// Created in InitializeAsync and passed to the script so it can call the handlers below;
    /// released and cleared in Dispose.
    /// </summary>
    private DotNetObjectReference<PWAService>? _objRef;
    private bool _disposed;
    /// <summary>
    /// Starting at MinValue lets the first CheckForUpdatesAsync call pass the debounce test.
    /// </summary>
    private DateTime _lastUpdateCheck = DateTime.MinValue;
    private readonly TimeSpan _updateCheckDebounce = TimeSpan.FromMinutes(5);
    public PWAService(IJSRuntime jsRuntime, IOptions<PWAOptions> options)
    {
        _jsRuntime = jsRuntime;
        _options = options.Value;
    }

    public event EventHandler? InstallPromptAvailable;
    public event EventHandler? AppInstalled;
    public event EventHandler? AppOffline;
    public event EventHandler? AppOnline;

    public bool CanInstall { get; private set; }
    public bool IsOffline { get; private set; }

    public async Task InitializeAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(PWAService));

        _objRef = DotNetObjectReference.Create(this);
        try
        {
            await _jsRuntime.InvokeVoidAsync("MelnoLiaPWA.initialize", _objRef, _options).ConfigureAwait(false);

            // Check current connection status
            bool isOnline = await _jsRuntime.GetValueAsync<bool>("navigator.onLine").ConfigureAwait(false);
            IsOffline = !isOnline;
            // Components that rendered before this call learn of an offline start through the event.
            if (IsOffline)
                AppOffline?.Invoke(this, EventArgs.Empty);
        }
        catch (JSException)
        {
            // JavaScript not available or failed to load - PWA features will be disabled
        }
    }

    public async Task<bool> InstallAppAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(PWAService));

        try
        {
            // A JSException from the script also yields false, so callers cannot tell a refused
            // prompt from a script failure.
            return await _jsRuntime.InvokeAsync<bool>("MelnoLiaPWA.installApp").ConfigureAwait(false);
        }
        catch (JSException)
        {
            return false;
        }
    }

    public async Task<bool> CheckForUpdatesAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(PWAService));

        // Debounce update checks to avoid spamming the service worker
        var now = DateTime.UtcNow;
        // With the five-minute window, a call four minutes after the last recorded check returns
        // false without reaching JavaScript, and a call five or more minutes later goes through.
        if (now - _lastUpdateCheck < _updateCheckDebounce)
        {
            return false; // Skip check - too recent
        }
        // The time is recorded before the script runs, so a check that throws a JSException still
        // starts a new window.
        _lastUpdateCheck = now;

        try
        {
            return await _jsRuntime.InvokeAsync<bool>("MelnoLiaPWA.checkForUpdates").ConfigureAwait(false);
        }
        catch (JSException)
        {
            return false;
        }
    }

    public async Task ApplyUpdatesAsync()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(PWAService));

        try
        {
            await _jsRuntime.InvokeVoidAsync("MelnoLiaPWA.applyUpdates").ConfigureAwait(false);
        }
        catch (JSException)
        {
            // Failure to apply updates is ignored
        }
    }

    [JSInvokable]
    public void OnInstallPromptAvailable()
    {
        // The flag is set before the event fires, so handlers see the new value.
        CanInstall = true;
        InstallPromptAvailable?.Invoke(this, EventArgs.Empty);
    }

    [JSInvokable]
    public void OnAppInstalled()
    {
        // The prompt no longer applies once installed, so CanInstall stays false until the script
        // reports another prompt.
        CanInstall = false;
        AppInstalled?.Invoke(this, EventArgs.Empty);
    }

    [JSInvokable]
    public void OnAppOffline()
    {
        IsOffline = true;
        AppOffline?.Invoke(this, EventArgs.Empty);
    }

    [JSInvokable]
    public void OnAppOnline()
    {
        IsOffline = false;
        AppOnline?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Releasing the reference stops the script from calling back into this instance.
                // Because _disposed is set afterwards, repeated Dispose calls do nothing.
                _objRef?.Dispose();
                _objRef = null;
            }

            _disposed = true;
        }
    }
}
