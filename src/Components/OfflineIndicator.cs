using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MelnoLia.PWA.Services;

namespace MelnoLia.PWA.Components;

/// <summary>
/// Offline status indicator component
/// </summary>
public class OfflineIndicator : ComponentBase, IDisposable
{
    /// <summary>
    /// Scope attribute for CSS isolation.
    /// </summary>
    private const string ScopeId = "b-5o3dndiv22";

    private const string IconMarkup =
        "<div class=\"offline-icon\" " + ScopeId + ">" +
        "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"currentColor\" " + ScopeId + ">" +
        "<path d=\"M23.64 7c-.45-.34-4.93-4-11.64-4C5.28 3 .81 6.66.36 7L12 21.5 23.64 7zM3.53 10.95l8.47 8.47 8.47-8.47c-.81-.61-2.1-1.48-3.47-2.25-1.53-1.33-3.54-2.14-5-2.25v4.5h-2v-4.5c-1.46.11-3.47.92-5 2.25-1.37.77-2.66 1.64-3.47 2.25z\" " + ScopeId + "></path>" +
        "<path d=\"M3 3l18 18\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" " + ScopeId + "></path>" +
        "</svg></div>";

    [Inject]
    private PWAService PWAService { get; set; } = null!;

    /// <summary>
    /// Title text for offline status
    /// </summary>
    [Parameter]
    public string Title { get; set; } = "Offline";

    /// <summary>
    /// Message text for offline status
    /// </summary>
    [Parameter]
    public string Message { get; set; } = "You're currently offline";

    /// <summary>
    /// Additional CSS class for styling
    /// </summary>
    [Parameter]
    public string CssClass { get; set; } = "";

    /// <summary>
    /// Whether to automatically show/hide based on connectivity
    /// </summary>
    [Parameter]
    public bool AutoShow { get; set; } = true;

    /// <summary>
    /// Whether this component is enabled
    /// </summary>
    [Parameter]
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Starts true, so the indicator renders whenever the service reports offline, even before any
    /// event arrives.
    /// </summary>
    private bool ShowIndicator = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Visibility also depends on the live offline state, so Show has no visible effect while
        // online.
        if (ShowIndicator && PWAService.IsOffline)
        {
            // CssClass is appended after a space; with the empty default the class value ends in a
            // trailing space, which is harmless.
            OpenScopedElement(builder, 0, "div", "melnolia-offline-indicator " + CssClass);
            OpenScopedElement(builder, 3, "div", "offline-content");
            builder.AddMarkupContent(6, IconMarkup);

            OpenScopedElement(builder, 7, "div", "offline-text");
            OpenScopedElement(builder, 10, "span", "offline-title");
            builder.AddContent(13, Title);
            builder.CloseElement();
            OpenScopedElement(builder, 14, "span", "offline-message");
            builder.AddContent(17, Message);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string cssClass)
    {
        builder.OpenElement(sequence, elementName);
        builder.AddAttribute(sequence + 1, "class", cssClass);
        builder.AddAttribute(sequence + 2, ScopeId);
    }

    protected override void OnInitialized()
    {
        // Handlers are attached only when AutoShow is true at initialisation; changing AutoShow
        // later neither adds nor removes them.
        if (AutoShow)
        {
            PWAService.AppOffline += OnAppOffline;
            PWAService.AppOnline += OnAppOnline;
        }
    }

    private void OnAppOffline(object? sender, EventArgs e)
    {
        // Only going offline respects Enabled; coming back online always hides the indicator.
        if (Enabled)
        {
            ShowIndicator = true;
            InvokeAsync(StateHasChanged);
        }
    }

    private void OnAppOnline(object? sender, EventArgs e)
    {
        ShowIndicator = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Show the offline indicator manually
    /// </summary>
    public void Show()
    {
        if (Enabled)
        {
            ShowIndicator = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Hide the offline indicator manually
    /// </summary>
    public void Hide()
    {
        ShowIndicator = false;
        StateHasChanged();
    }

    public void Dispose()
    {
        // Removing a handler that OnInitialized never attached does nothing, so AutoShow, which may
        // have changed since, is not consulted.
        PWAService.AppOffline -= OnAppOffline;
        PWAService.AppOnline -= OnAppOnline;
    }
}
