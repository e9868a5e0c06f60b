// Stand-in for Telerik UI for Blazor: TelerikUpload picks files (Accept, AllowedExtensions, MaxFileSize,
// Multiple), posts each to SaveUrl as multipart field "files", and fires OnSuccess with the server's answer.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components;

public class UploadFileInfo
{
    public string Name { get; set; }
    public long Size { get; set; }
    public string Extension { get; set; }
}

public class UploadHttpRequest
{
    public int Status { get; set; }
    public string StatusText { get; set; }
    public string ResponseText { get; set; }
}

public class UploadSuccessEventArgs : EventArgs
{
    public List<UploadFileInfo> Files { get; set; } = new();
    public UploadOperationType Operation { get; set; }
    public UploadHttpRequest Request { get; set; }
}

public class TelerikUpload : TelerikComponentBase
{
    private readonly List<UploadFileInfo> _files = new();
    private string _error;

    [Inject] private NavigationManager Navigation { get; set; }
    [Parameter] public string SaveUrl { get; set; }

    private const string SaveField = "files";
    [Parameter] public string Accept { get; set; }
    [Parameter] public List<string> AllowedExtensions { get; set; }
    [Parameter] public long? MaxFileSize { get; set; }
    [Parameter] public bool Multiple { get; set; } = true;
    [Parameter] public EventCallback<UploadSuccessEventArgs> OnSuccess { get; set; }

    public void ClearFiles()
    {
        _files.Clear();
        _error = null;
        StateHasChanged();
    }

    private async Task Picked(InputFileChangeEventArgs e)
    {
        _error = null;
        var files = Multiple ? e.GetMultipleFiles(100).ToList() : new List<IBrowserFile> { e.File };
        using var http = new HttpClient { BaseAddress = new Uri(Navigation.BaseUri) };
        foreach (var file in files)
        {
            var ext = Path.GetExtension(file.Name);
            if (AllowedExtensions is { Count: > 0 } && !AllowedExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase)
                || MaxFileSize.HasValue && file.Size > MaxFileSize.Value)
            {
                _error = file.Name;
                continue;
            }
            var info = new UploadFileInfo { Name = file.Name, Size = file.Size, Extension = ext };
            _files.Add(info);
            using var content = new MultipartFormDataContent();
            content.Add(new StreamContent(file.OpenReadStream(MaxFileSize ?? 512000)), SaveField, file.Name);
            using var response = await http.PostAsync(SaveUrl, content);
            var args = new UploadSuccessEventArgs
            {
                Files = new List<UploadFileInfo> { info },
                Operation = UploadOperationType.Upload,
                Request = new UploadHttpRequest
                {
                    Status = (int)response.StatusCode,
                    StatusText = response.ReasonPhrase,
                    ResponseText = await response.Content.ReadAsStringAsync()
                }
            };
            if (response.IsSuccessStatusCode) await OnSuccess.InvokeAsync(args);
            else _error = file.Name;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Css("k-upload"));
        b.OpenComponent<InputFile>(2);
        b.AddComponentParameter(3, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Picked));
        b.AddComponentParameter(4, "accept", Accept);
        if (Multiple) b.AddComponentParameter(5, "multiple", true);
        b.CloseComponent();
        b.OpenElement(6, "ul");
        b.AddAttribute(7, "class", "k-upload-files");
        foreach (var f in _files)
        {
            b.OpenElement(8, "li");
            b.AddContent(9, f.Name);
            b.CloseElement();
        }
        b.CloseElement();
        if (_error != null)
        {
            b.OpenElement(10, "div");
            b.AddAttribute(11, "class", "k-upload-status k-text-error");
            b.AddContent(12, Msg("Upload_UploadFailed", "Upload failed") + ": " + _error);
            b.CloseElement();
        }
        b.CloseElement();
    }
}
