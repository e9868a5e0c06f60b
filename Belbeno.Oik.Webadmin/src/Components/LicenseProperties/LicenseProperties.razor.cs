using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Belbeno.Oik.Webadmin.Components.LicenseProperties;

/// <summary>
/// Component used to edit the license properties.
/// </summary>
public partial class LicenseProperties : OikComponent
{
    private IEnumerable<TextValueItem<LicenseKeyType>> _keyTypes = Enumerable.Empty<TextValueItem<LicenseKeyType>>();
    private LicenseKeyType _selectedType;
    private string _ipAddress = string.Empty;
    private int _port;
    private bool _saveNeeded;

    /// <summary>
    /// Gets a value indicating whether the port number is needed for the current license type.
    /// </summary>
    private bool ShowPortProperty => _selectedType is LicenseKeyType.Narrow or LicenseKeyType.Wide or LicenseKeyType.AccessLimitedWide;

    /// <summary>
    /// Initalizes the page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Update();
    }

    /// <summary>
    /// Updates all the parameters on this page.
    /// </summary>
    private async Task Update()
    {
        // Get the licence values from the product
        int licenseValue = await OikConn.CfsApi.GetCurrentLicenseKeyCom();
        var license = new TmLicenseKey(licenseValue);
        _selectedType = license.Type;

        // Get the available license key types
        var availableKeys = await OikConn.CfsApi.GetAvailableLicenseKeyTypes();

        // Setup the types grid
        _keyTypes = availableKeys.Select(x => new TextValueItem<LicenseKeyType>{ Text = LocalizationUtil.GetLocalizedName($"LicenseKeyType__{x}"), Value = x });
    }

    /// <summary>
    /// Saves the settings to the product.
    /// </summary>
    private async Task OnSave()
    {
        try
        {
            await OikConn.CfsApi.SetLicenseKeyCom(new TmLicenseKey(_selectedType, _port));
        }
        catch (TmNativeException e)
        {
            // The server refuses the key: its reason is shown and the page goes on.
            await PopupService.AlertAsync(new AlertDialogModel(e.Message, "OK"));
            return;
        }
        await OikConn.ReloadInfo(false, false, true).ConfigureAwait(false);

        // Cleared only after both calls succeed; if either throws, the flag stays set, the Save
        // button stays enabled and leaving the panel still prompts.
        _saveNeeded = false;
        // The ConfigureAwait(false) above may resume off the renderer's context, so the re-render
        // is routed through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    // Event handlers
    private void OnPortChange(int newPort)
    {
        // A cleared numeric field arrives here as 0, because the markup passes
        // GetValueOrDefault().
        _port = newPort;
        _saveNeeded = true;
    }
    private void OnIpAddressChange(string newIp)
    {
        _ipAddress = newIp;
        _saveNeeded = true;
    }
    private void OnSelectedTypeChange(LicenseKeyType newType)
    {
        // Changing the type only hides the port and address rows; their values are kept, and the
        // port is still sent on save.
        _selectedType = newType;
        _saveNeeded = true;
    }

    /// <summary>
    /// When the component is removed, check if changes have been made that haven't been saved yet.
    /// </summary>
    protected override async ValueTask DisposeAsyncCore()
    {
        var msg = new ConfirmDialogModel(L.LicenseProperties__Dialog_SaveChanges, L.Button__Save, String.Empty);

        // The dialog only appears when there are unsaved changes; declining drops them.
        if (_saveNeeded && await PopupService.ConfirmAsync(msg))
        {
            await OnSave();
        }
    }
}
