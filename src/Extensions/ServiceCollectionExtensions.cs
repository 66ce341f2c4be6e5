using System;
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.PWA.Services;

namespace MelnoLia.PWA.Extensions;

/// <summary>
/// Extension methods for configuring PWA services
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Add MelnoLia PWA services to the service collection
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <returns>Service collection for method chaining</returns>
    public static IServiceCollection AddMelnoLiaPWA(this IServiceCollection services)
    {
        // Add PWA service; AddOptions lets it resolve IOptions<PWAOptions> when nothing configures them.
        services.AddOptions();
        services.AddScoped<PWAService>();

        // Scoped lifetime gives one PWAService per scope, so components within the same scope
        // share the same install and connectivity state.
        return services;
    }

    /// <summary>
    /// Add MelnoLia PWA services with configuration
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <param name="configure">Configuration action</param>
    /// <returns>Service collection for method chaining</returns>
    public static IServiceCollection AddMelnoLiaPWA(this IServiceCollection services, Action<PWAOptions> configure)
    {
        // Options are registered before the service so the configure action is in place whenever
        // PWAOptions is resolved. Calling this more than once adds each action, and they run in
        // registration order.
        services.Configure(configure);
        return services.AddMelnoLiaPWA();
    }

    /// <summary>
    /// Add PWA services to an existing Blazor application
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <param name="configure">Optional configuration action</param>
    /// <returns>Service collection for method chaining</returns>
    public static IServiceCollection WithPWA(this IServiceCollection services, Action<PWAOptions>? configure = null)
    {
        // With no configure action, no options configuration is registered and PWAOptions resolves
        // with the defaults declared below.
        if (configure != null)
        {
            return services.AddMelnoLiaPWA(configure);
        }
        
        // Calling this or AddMelnoLiaPWA repeatedly adds a further PWAService registration each
        // time; the most recent one is the one that gets resolved.
        return services.AddMelnoLiaPWA();
    }
}

/// <summary>
/// Configuration options for PWA features
/// </summary>
public class PWAOptions
{
    /// <summary>
    /// Application name for manifest
    /// </summary>
    public string AppName { get; set; } = "MelnoLia App";

    /// <summary>
    /// Short name for manifest
    /// </summary>
    public string ShortName { get; set; } = "MelnoLia";

    /// <summary>
    /// Description for manifest
    /// </summary>
    public string Description { get; set; } = "A Blazor application built with MelnoLia";

    /// <summary>
    /// Theme color for the app
    /// </summary>
    public string ThemeColor { get; set; } = "#1b6ec2";

    /// <summary>
    /// Background color for the app
    /// </summary>
    public string BackgroundColor { get; set; } = "#ffffff";

    /// <summary>
    /// Start URL for the app
    /// </summary>
    public string StartUrl { get; set; } = "/";

    /// <summary>
    /// Scope for the app
    /// </summary>
    public string Scope { get; set; } = "/";

    /// <summary>
    /// Display mode for the app
    /// </summary>
    public string Display { get; set; } = "standalone";

    /// <summary>
    /// Enable offline support
    /// </summary>
    public bool EnableOfflineSupport { get; set; } = true;

    /// <summary>
    /// Enable automatic updates
    /// </summary>
    public bool EnableAutoUpdates { get; set; } = true;

    /// <summary>
    /// Show install prompt automatically
    /// </summary>
    public bool ShowInstallPrompt { get; set; } = true;

    /// <summary>
    /// Cache strategy for navigation requests
    /// </summary>
    public string NavigationCacheStrategy { get; set; } = "CacheFirst";

    /// <summary>
    /// Cache strategy for API requests
    /// </summary>
    public string ApiCacheStrategy { get; set; } = "NetworkFirst";

    /// <summary>
    /// Cache strategy for asset requests
    /// </summary>
    public string AssetCacheStrategy { get; set; } = "StaleWhileRevalidate";
}
