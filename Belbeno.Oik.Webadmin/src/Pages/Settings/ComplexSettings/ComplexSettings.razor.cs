/*
 * Shows one pipe's complex settings in an editable property grid with a Save button, and asks
 * about unsaved edits when the component is torn down. OnParametersSetAsync loads the settings
 * from DbService, and the loader is drawn while that call is awaited. OnModelChanged takes each
 * edited model from the grid and sets _isModified, which enables Save. OnSave writes the model
 * back and clears the flag. DisposeAsyncCore checks the same flag so it can offer a save before
 * base disposal.
 */
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Pages.Settings.ComplexSettings;

public class ComplexSettings : OikComponent
{
  [Inject] public IDbService DbService { get; set; }

  [Parameter] [EditorRequired] public string PipeName { get; set; } = string.Empty;

  private RbsComplexSettings? _complexSettings;
  private bool _isLoading;
  private bool _isModified;

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // The loader is drawn next to the grid, not in place of it, so the grid stays in the tree
    // while loading.
    if (_isLoading)
    {
      builder.OpenComponent<Loader>(0);
      builder.CloseComponent();
    }

    builder.OpenElement(1, "div");
    builder.AddAttribute(2, "class", "flex flex-col flex-grow max-w-[1200px]");
    builder.OpenComponent<PseudoPropertyGridRow>(3);
    builder.AddAttribute(4, "ChildContent", (RenderFragment)(rowBuilder =>
    {
      rowBuilder.OpenComponent<PropertyGridButton>(5);
      rowBuilder.AddComponentParameter(6, "Icon", BelbenoSvgIcons.Save);
      // Save is enabled only after OnModelChanged has run, and it is disabled again after a
      // successful save.
      rowBuilder.AddComponentParameter(7, "disabled", !_isModified);
      rowBuilder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
      rowBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(buttonBuilder =>
      {
        buttonBuilder.AddContent(10, L.Button__Save);
      }));
      rowBuilder.CloseComponent();
    }));
    builder.CloseComponent();
    builder.OpenComponent<ModelPropertyGrid>(12);
    // This is null until a load succeeds, so the grid gets null when PipeName is empty or the
    // first load fails.
    builder.AddComponentParameter(13, "Model", (IPropertyGridModel?)_complexSettings);
    builder.AddComponentParameter(14, "ModelChanged", EventCallback.Factory.Create<IPropertyGridModel>(this, OnModelChanged));
    builder.CloseComponent();
    builder.CloseElement();
  }

  protected override async Task OnParametersSetAsync()
  {
    // An empty pipe name skips loading and keeps whatever settings were already held.
    if (PipeName == string.Empty)
    {
      return;
    }

    _isLoading = true;

    try
    {
      // If this throws, the previous settings stay in place and only a toast reports the failure.
      _complexSettings = await DbService.GetComplexSettings(PipeName);
    }
    catch (Exception)
    {
      PopupService.ShowToastError(L.ComplexSetting__Error_FailedToLoad);
    }
    finally
    {
      _isLoading = false;
    }
  }

  private async Task OnSave()
  {
    if (_complexSettings == null)
    {
      return;
    }

    try
    {
      await DbService.SetComplexSettings(PipeName, _complexSettings);
      // The flag is cleared only on success, so after a failed save the button stays enabled and
      // disposal still asks.
      _isModified = false;
      PopupService.ShowToast(L.ComplexSetting__Message_SettingsSaved);

    }
    catch (Exception)
    {
      PopupService.ShowToastError(L.ComplexSetting__Error_FailedToSave);
    }
  }

  private void OnModelChanged(IPropertyGridModel newPropertyGridModel)
  {
    // Models of any other type are ignored and do not mark the page as modified.
    if (newPropertyGridModel is not RbsComplexSettings model)
    {
      return;
    }

    _complexSettings = model;
    _isModified = true;
  }

  protected override async ValueTask DisposeAsyncCore()
  {
    // OnSave catches its own exceptions, so base disposal still runs after a failed save.
    if (_isModified)
    {
      var confirm = new ConfirmDialogModel(L.Dialog__Confirm__SaveChanges, L.Button__Save, "");
      var ok = await PopupService.ConfirmAsync(confirm);

      if (ok)
      {
        await OnSave();
      }
    }

    await base.DisposeAsyncCore();
  }

}
