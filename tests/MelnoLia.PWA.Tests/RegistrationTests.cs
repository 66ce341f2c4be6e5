/*
 * Checks the DI registrations made by AddMelnoLiaPWA and WithPWA on a plain ServiceCollection
 * outside any bUnit context, with bUnit's JSInterop runtime supplied as IJSRuntime.
 */
using System;
using Bunit;
using MelnoLia.PWA.Extensions;
using MelnoLia.PWA.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Xunit;

namespace MelnoLia.PWA.Tests;

public class RegistrationTests
{
    /// <summary>
    /// Build seeds the collection with an IJSRuntime so services that need it resolve, then applies
    /// the registration under test.
    /// </summary>
    private static ServiceProvider Build(Func<IServiceCollection, IServiceCollection> register) =>
        register(new ServiceCollection().AddSingleton<IJSRuntime>(new BunitJSInterop().JSRuntime)).BuildServiceProvider();

    [Fact]
    public void GivesOnePWAServicePerScope()
    {
        using var provider = Build(services => services.AddMelnoLiaPWA());
        using var scope = provider.CreateScope();
        using var other = provider.CreateScope();

        var service = scope.ServiceProvider.GetRequiredService<PWAService>();
        // One scope gives back the same instance and another scope a different one, so the service
        // is expected to be scoped.
        Assert.Same(service, scope.ServiceProvider.GetRequiredService<PWAService>());
        Assert.NotSame(service, other.ServiceProvider.GetRequiredService<PWAService>());
    }

    [Fact]
    public void WithPWARegistersTheServiceWithTheConfiguredOrTheDefaultOptions()
    {
        using var configured = Build(services => services.WithPWA(options => options.AppName = "Configured"));
        Assert.Equal("Configured", configured.GetRequiredService<IOptions<PWAOptions>>().Value.AppName);

        using var plain = Build(services => services.WithPWA());
        Assert.NotNull(plain.GetRequiredService<PWAService>());
        // Without a configure callback, AppName is expected to keep the default MelnoLia App.
        Assert.Equal("MelnoLia App", plain.GetRequiredService<IOptions<PWAOptions>>().Value.AppName);
    }
}
