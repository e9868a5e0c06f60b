/*
 * A Blazor popup that lets the user stage changes to the server's license key files and then apply
 * or discard them. On init, Update fills a name-to-State dictionary with the installed keys. An
 * upload writes the chosen file into a local temp folder and marks it Added. A trash click either
 * drops an Added entry together with its temp file, or marks a server key Deleted. Ok sends Added
 * files through PutLicenseKeyFile and Deleted names through DeleteLicenseKeyFile, Cancel deletes
 * the Added temp files, and both then close the popup and rebuild the dictionary from the server.
 * The render tree reads only the dictionary and the open flag.
 */
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Webadmin.Components.LicenseProperties;

public class LicenseKeyUpload : OikComponent
{
    /// <summary>
    /// Drives both the full-screen backdrop (block/hidden) and the popup (visible/collapse). A
    /// backdrop click only hides the popup, so staged states and temp files remain until Ok or
    /// Cancel.
    /// </summary>
    private bool                   _isDropdownOpen;
    /// <summary>
    /// Filled by the reference capture during rendering; OnAddKey uses its Element to open the
    /// browser file picker.
    /// </summary>
    private InputFile              _inputFileRef;
    
    /// <summary>
    /// Limit in bytes, enforced twice: against the browser-reported size before copying and as
    /// maxAllowedSize on the read stream. For example, a 3000-byte file gets the alert and nothing
    /// is written.
    /// </summary>
    private readonly int    _maxFileSize = 2048;
    /// <summary>
    /// Relative path, so Path.GetFullPath resolves it against the process working directory.
    /// </summary>
    private readonly string _tempPath    = "tempfiles";

    /// <summary>
    /// Keyed by file name: Default is a key installed on the server, Deleted is a server key staged
    /// for removal, and Added is a file copied to the temp folder and waiting for Ok.
    /// </summary>
    private Dictionary<string, State> _installedLicenseFiles = new();

    /// <summary>
    /// Joins every key, including Deleted and Added ones, e.g. "a.id, b.id".
    /// </summary>
    private string ItemsNames => string.Join(", ", _installedLicenseFiles.Keys);
    
    [Inject]
    public IJsInterop JsInterop { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col w-[296px] relative");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex pl-4.5 w-full justify-between bg-property-grid-selector-bg rounded");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex flex-grow items-center text-base overflow-hidden");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "text-text-color truncate");
        builder.AddContent(8, ItemsNames);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n\n    ");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "flex justify-center items-center \n                                   h-8 min-w-[50px] max-w-[50px] \n                                   rounded-r\n                                   bg-property-grid-button-bg\n                                   active:bg-property-grid-button-active-bg\n                                   hover:bg-property-grid-button-hover-bg\n                                   disabled:bg-property-grid-button-disabled-bg\n                                   focus:outline-none");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isDropdownOpen = true; }));
        builder.OpenComponent<BelbenoSvgIcon>(13);
        builder.AddComponentParameter(14, "class", "fill-svg-fill h-[18px] w-[18px]");
        builder.AddComponentParameter(15, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.Key);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "\n\n  ");
        builder.OpenElement(17, "div");
        // The backdrop covers the whole viewport, so a click anywhere outside the popup lands here
        // and closes it.
        builder.AddAttribute(18, "class", "fixed " + (_isDropdownOpen ? "block" : "hidden") + " left-0 top-0 bottom-0 right-0");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isDropdownOpen = false; }));
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n\n  ");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "flex flex-col absolute top-1 left-1 w-[282px] z-10 pb-[30px] pt-6.5 px-8\n                bg-popup-bg\n                rounded\n                text-base\n                " + (_isDropdownOpen ? "visible" : "collapse"));

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "flex flex-col relative mb-3 text-text-color ");
        builder.OpenComponent<PopupHeader>(25);
        builder.AddComponentParameter(26, "Text", L.LicenseKeyUpload__InstalledKeys);
        builder.CloseComponent();
        // Deleted entries are hidden, and the rest are listed in reversed dictionary enumeration
        // order.
        foreach (var item in _installedLicenseFiles.Where(x => x.Value != State.Deleted).Reverse())
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "flex ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "w-[189px] h-[23px] bg-popup-button-bg rounded-sm mr-[1px] mb-[1px] text-center group cursor-default");
            builder.OpenElement(31, "span");
            // Added entries are drawn in white, and keys already on the server in a fixed colour.
            builder.AddAttribute(32, "class", (item.Value == State.Added ? "text-white" : "text-[#55648dff]") + " \n                         group-hover:text-property-grid-button-hover-bg");
            builder.AddContent(33, item.Key);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n\n\n          ");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "w-7 h-[23px] rounded-sm\n                         flex justify-center items-center peer\n                         bg-popup-button-bg\n                         hover:bg-button-flat-hover-color\n                         focus:outline-none\n                         transition duration-300\n                         active:bg-button-flat-pressed-color\n                         disabled:bg-button-flat-disabled-color\n                         disabled:cursor-not-allowed");
            // Each iteration captures its own item, so every trash button acts on its own row's
            // name.
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnKeyDeleted(item.Key)));
            builder.OpenComponent<BelbenoSvgIcon>(39);
            builder.AddComponentParameter(40, "class", "w-3 h-[14px] fill-grid-header-text-color");
            builder.AddComponentParameter(41, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.Trash);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(42, "\n\n    ");
        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "class", "w-max h-6.5 pl-3 pr-4 rounded mb-6.5\n                       focus:outline-none\n                       transition duration-300\n                       text-button-color hover:text-button-flat-hover-color active:text-button-flat-pressed-color\n                       border border-button-color hover:border-button-flat-hover-color active:border-button-flat-pressed-color\n                       fill-button-color hover:fill-button-flat-hover-color active:fill-button-flat-pressed-color");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddKey));
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "flex items-center w-full");
        builder.OpenComponent<BelbenoSvgIcon>(49);
        builder.AddComponentParameter(50, "class", "mr-3 h-[14px] w-[14px]");
        builder.AddComponentParameter(51, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.Key);
        builder.CloseComponent();
        builder.AddMarkupContent(52, "\n        ");
        builder.OpenElement(53, "span");
        builder.AddContent(54, L.LicenseKeyUpload__Button_AddKey);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(55, "\n\n    ");
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "flex justify-end space-x-2");
        builder.OpenComponent<ButtonPopupIcon>(58);
        builder.AddComponentParameter(59, "class", "mr-2");
        builder.AddComponentParameter(60, "Icon", (IBelbenoSvgIcon)BelbenoSvgIcons.Ok);
        builder.AddComponentParameter(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
        builder.AddComponentParameter(62, "Label", L.Button__Ok);
        builder.CloseComponent();
        builder.AddMarkupContent(63, "\n      ");
        builder.OpenComponent<ButtonPopupCancel>(64);
        builder.AddComponentParameter(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddComponentParameter(66, "Label", L.Button__Cancel);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(67, "\n\n  ");
        builder.OpenComponent<InputFile>(68);
        builder.AddComponentParameter(69, "class", "hidden");
        // accept only filters the browser's file picker; OnUploaded applies no extension check of
        // its own.
        builder.AddComponentParameter(70, "accept", ".id");
        builder.AddComponentParameter(71, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnUploaded));
        // This capture runs on render, which is why OnAddKey can find the InputFile only after the
        // first render.
        builder.AddComponentReferenceCapture(72, value => _inputFileRef = (InputFile)value);
        builder.CloseComponent();

        builder.CloseElement();
    }
    
    protected override async Task OnInitializedAsync()
    {
        await Update();
    }
    
    private async Task OnUploaded(InputFileChangeEventArgs obj)
    {
        // Checked first so an oversized file gets a specific alert instead of the generic upload
        // failure.
        if (obj.File.Size > _maxFileSize)
        {
            await PopupService.AlertAsync(new AlertDialogModel(L.LicenseProperties__Alert_FileTooBig, "OK"));
            return;
        }

        try
        {
            // The name comes from the browser, so Path.Combine could yield a path outside the temp
            // folder (a rooted name replaces the base, ".." climbs out). IsInsideTempPath rejects
            // such paths, and the IOException lands in the catch below.
            var trustedFileNameForDisplay = obj.File.Name;
            var path = Path.Combine(_tempPath, trustedFileNameForDisplay);
            if (!IsInsideTempPath(path))
                throw new IOException();
            // FileMode.Create overwrites an existing temp file of the same name. A missing temp
            // directory makes this throw, which also ends in the upload-failed alert.
            await using var fs = new FileStream(path, FileMode.Create);
            await obj.File.OpenReadStream(maxAllowedSize: _maxFileSize).CopyToAsync(fs);
            
            // Uploading a name that is already present, whether Default or Deleted, turns it into
            // Added, so Ok will put the new file.
            if (_installedLicenseFiles.ContainsKey(obj.File.Name))
                _installedLicenseFiles[obj.File.Name] = State.Added;
            else
                _installedLicenseFiles.Add(obj.File.Name, State.Added);
        }
        catch
        {
            await PopupService.AlertAsync(new AlertDialogModel(L.Dialog__Alert_UploadFailed, "OK"));
        }
    }
    
    /// <summary>
    /// Example with working directory /app: the base is "/app/tempfiles/". "k.id" resolves to
    /// "/app/tempfiles/k.id" and passes, while "../k.id" resolves to "/app/k.id" and fails. The
    /// length test rejects a path equal to the base itself, and the ordinal comparison is
    /// case-sensitive.
    /// </summary>
    private bool IsInsideTempPath(string path)
    {
        var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_tempPath)) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal) && fullPath.Length > basePath.Length;
    }

    private async Task OnKeyDeleted(string keyName)
    {
        // Unknown names are ignored.
        if (!_installedLicenseFiles.ContainsKey(keyName)) return;
        
        try
        {
            // An Added entry exists only locally, so it is removed from the dictionary and its
            // temp file is deleted. The entry is gone even if File.Delete then throws and the
            // alert appears.
            if (_installedLicenseFiles[keyName] == State.Added)
            {
                var path = Path.Combine(_tempPath, keyName);
                _installedLicenseFiles.Remove(keyName);
                File.Delete(path);
            }
            else
                _installedLicenseFiles[keyName] = State.Deleted;
        }
        catch
        {
            await PopupService.AlertAsync(new AlertDialogModel(L.Dialog__Alert_UploadFailed, "OK"));
        }
    }

    private async Task OnOk()
    {
        // The dictionary is not modified during this loop; Update rebuilds it afterwards.
        foreach (var (name, state) in _installedLicenseFiles)
        {
            switch (state)
            {
                case State.Added:
                    var path = Path.Combine(_tempPath, name);
                    try
                    {
                        // Only TmNativeException is caught here.
                        await OikConn.CfsApi.PutLicenseKeyFile(path);
                    }
                    catch (TmNativeException e)
                    {
                        // The server refuses the key: its reason is shown and the other changes go on.
                        await PopupService.AlertAsync(new AlertDialogModel(e.Message, "OK"));
                    }
                    // The temp file is removed once PutLicenseKeyFile has returned or been refused.
                    File.Delete(path);
                    break;
                case State.Deleted:
                    // The name is sent as-is, because Deleted entries come from the server's own
                    // list.
                    await OikConn.CfsApi.DeleteLicenseKeyFile(name);
                    break;
                case State.Default:
                default:
                    break;
            }
        }

        // Update resets every entry to the server's current list, so staged states disappear.
        _isDropdownOpen = false;
        await Update();
    }

    private async Task OnCancel()
    {
        // The finally block closes the popup and reloads even if a File.Delete throws; that
        // exception still propagates afterwards.
        try
        {
            foreach (var (name, state) in _installedLicenseFiles)
            {
                if (state == State.Added)
                {
                    // Only Added entries have temp files. Server keys marked Deleted simply revert
                    // when Update reloads.
                    var path = Path.Combine(_tempPath, name);
                    File.Delete(path);
                }
            }
        }
        finally
        {
            _isDropdownOpen = false;
            await Update();
        }
    }

    private async Task OnAddKey()
    {
        // Does nothing when the InputFile has no rendered element yet.
        if (_inputFileRef.Element is not { } element) 
            return;
        
        // The InputFile is hidden, so the picker is opened by clicking its element through JS.
        await JsInterop.ClickElement(element);
    }

    private async Task Update()
    {
        // Cleared first, so a null result from the server leaves the list empty rather than stale.
        _installedLicenseFiles.Clear();

        if (await OikConn.CfsApi.GetInstalledLicenseKeyFiles() is not { } result)
            return;

        foreach (var item in result)
            _installedLicenseFiles.TryAdd(item, State.Default);
    }

    /// <summary>
    /// Default marks keys untouched since the last Update. OnOk's switch acts only on Deleted and
    /// Added.
    /// </summary>
    private enum State
    {
        Default,
        Deleted,
        Added
    }
}
