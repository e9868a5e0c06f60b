using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Webadmin.Controllers;

/// <summary>
/// Files between the browser and the web admin's temporary folder: a backup is copied there and downloaded,
/// an uploaded file lands there.
/// </summary>
[ApiController]
[Route("api/files")]
public class FilesController : ControllerBase
{
    public static string TempPath => DirectoriesUtil.TempPath;

    [HttpGet("download/{fileName}")]
    public IActionResult Download(string fileName)
    {
        var path = Path.Combine(TempPath, Path.GetFileName(fileName));
        if (!System.IO.File.Exists(path)) return NotFound();
        return PhysicalFile(Path.GetFullPath(path), "application/octet-stream", Path.GetFileName(fileName));
    }

    [HttpPost("upload")]
    [RequestSizeLimit(524_288_000)]
    public async Task<IActionResult> Upload(IFormFile file)
    {
        if (file == null || file.Length == 0) return BadRequest();
        var path = Path.Combine(TempPath, Path.GetFileName(file.FileName));
        await using var stream = System.IO.File.Create(path);
        await file.CopyToAsync(stream);
        return Ok();
    }
}
