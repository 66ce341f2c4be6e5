/*
 * Renders a dismissible prompt offering to install the app, drawn only while the local flag is set
 * and the injected PWAService reports that installation is possible. The flag is set at
 * initialization when AutoShow holds and CanInstall is true, by the service's install-available
 * event, or by Show. It is cleared by the app-installed event, a successful install, the dismiss
 * button or Hide. Handlers attached in OnInitialized are detached again in Dispose.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MelnoLia.PWA.Services;

namespace MelnoLia.PWA.Components;

/// <summary>
/// App installation prompt component
/// </summary>
public class InstallPrompt : ComponentBase, IDisposable
{
    /// <summary>
    /// Every element carries this attribute so CSS isolation rules for the component match.
    /// </summary>
    private const string ScopeId = "b-7vqa1xcirs";

    /// <summary>
    /// The icon is emitted as one raw markup frame, so each tag repeats ScopeId by hand for the
    /// isolated styles to match.
    /// </summary>
    private const string IconMarkup =
        "<div class=\"install-prompt-icon\" " + ScopeId + ">" +
        "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"currentColor\" " + ScopeId + ">" +
        "<path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\" " + ScopeId + "></path>" +
        "</svg></div>";

    [Inject]
    private PWAService PWAService { get; set; } = null!;

    /// <summary>
    /// Title text for the install prompt
    /// </summary>
    [Parameter]
    public string Title { get; set; } = "Install App";

    /// <summary>
    /// Description text for the install prompt
    /// </summary>
    [Parameter]
    public string Description { get; set; } = "Install this app for a better experience";

    /// <summary>
    /// Install button text
    /// </summary>
    [Parameter]
    public string InstallButtonText { get; set; } = "Install";

    /// <summary>
    /// Dismiss button text
    /// </summary>
    [Parameter]
    public string DismissButtonText { get; set; } = "Later";

    /// <summary>
    /// Whether to automatically show the prompt when available
    /// </summary>
    [Parameter]
    public bool AutoShow { get; set; } = true;

    /// <summary>
    /// Rendering also checks CanInstall, so a true flag shows nothing once installation stops being
    /// possible.
    /// </summary>
    private bool ShowPrompt = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ShowPrompt && PWAService.CanInstall)
        {
            // Each OpenScopedElement call takes three sequence numbers (element, class, scope), so
            // the next call starts three higher: 0 uses 0–2, and 3 uses 3–5.
            OpenScopedElement(builder, 0, "div", "melnolia-install-prompt");
            OpenScopedElement(builder, 3, "div", "install-prompt-content");
            builder.AddMarkupContent(6, IconMarkup);

            OpenScopedElement(builder, 7, "div", "install-prompt-text");
            // With a null class, sequence 11 goes unused and the scope attribute still takes 12;
            // gaps in sequence numbers are allowed.
            OpenScopedElement(builder, 10, "h4", null);
            builder.AddContent(13, Title);
            builder.CloseElement();
            OpenScopedElement(builder, 14, "p", null);
            builder.AddContent(17, Description);
            builder.CloseElement();
            builder.CloseElement();

            OpenScopedElement(builder, 18, "div", "install-prompt-actions");

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "btn btn-primary");
            // The callback is bound to this component, so Blazor re-renders after InstallApp or
            // DismissPrompt finishes, and neither needs its own StateHasChanged.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstallApp));
            builder.AddAttribute(25, ScopeId);
            builder.AddContent(26, InstallButtonText);
            builder.CloseElement();

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "btn btn-secondary");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissPrompt));
            builder.AddAttribute(31, ScopeId);
            builder.AddContent(32, DismissButtonText);
            builder.CloseElement();

            // Closes the actions, content and outer divs, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The sequence numbers must be literal constants at each call site, so that the diff can match
    /// frames between renders.
    /// </summary>
    private static void OpenScopedElement(RenderTreeBuilder builder, int sequence, string elementName, string? cssClass)
    {
        builder.OpenElement(sequence, elementName);
        if (cssClass != null)
        {
            builder.AddAttribute(sequence + 1, "class", cssClass);
        }
        builder.AddAttribute(sequence + 2, ScopeId);
    }

    protected override void OnInitialized()
    {
        PWAService.InstallPromptAvailable += OnInstallPromptAvailable;
        PWAService.AppInstalled += OnAppInstalled;

        if (AutoShow && PWAService.CanInstall)
        {
            ShowPrompt = true;
        }
    }

    private void OnInstallPromptAvailable(object? sender, EventArgs e)
    {
        if (AutoShow)
        {
            ShowPrompt = true;
            // InvokeAsync runs the re-render on the component's dispatcher, whichever thread
            // raised the service event.
            InvokeAsync(StateHasChanged);
        }
    }

    private void OnAppInstalled(object? sender, EventArgs e)
    {
        ShowPrompt = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// If installation fails, the flag stays set and the prompt remains for another try.
    /// </summary>
    private async Task InstallApp()
    {
        var success = await PWAService.InstallAppAsync();
        if (success)
        {
            ShowPrompt = false;
        }
    }

    private void DismissPrompt()
    {
        ShowPrompt = false;
    }

    /// <summary>
    /// Show the install prompt manually
    /// </summary>
    public void Show()
    {
        // Does nothing when installation isn't possible. StateHasChanged is called directly, so
        // the caller must already be on the renderer's context.
        if (PWAService.CanInstall)
        {
            ShowPrompt = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Hide the install prompt manually
    /// </summary>
    public void Hide()
    {
        ShowPrompt = false;
        StateHasChanged();
    }

    /// <summary>
    /// Detaching both handlers stops the scoped service from calling back into a component that has
    /// been removed.
    /// </summary>
    public void Dispose()
    {
        PWAService.InstallPromptAvailable -= OnInstallPromptAvailable;
        PWAService.AppInstalled -= OnAppInstalled;
    }
}
