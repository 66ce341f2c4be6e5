/*
 * Boots the WebAssembly example, mounting App on #app and registering the PWA services under its
 * own app name.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MelnoLia.PWA.Example;
using MelnoLia.PWA.Extensions;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.Services.AddMelnoLiaPWA(options => options.AppName = "MelnoLia PWA Example");

await builder.Build().RunAsync();
