using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Upload;

/// <summary>
/// Keeps files the client hands over for a later request (the data a report is made from), in the
/// host's temporary folder under the name the client gave: a fresh guid.
/// </summary>
[ApiController]
[Route("api/upload")]
[Authorize]
public class UploadController : ControllerBase
{
    public static string TempPath { get; } = Path.Combine(Path.GetTempPath(), "belbeno-oik-web");

    [HttpPost("temp")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> UploadTemp(IFormCollection form)
    {
        if (form.Files.Count == 0 || form.Files.Any(f => !Guid.TryParse(f.FileName, out _)))
            return BadRequest();
        Directory.CreateDirectory(TempPath);
        foreach (var file in form.Files)
        {
            await using var stream = System.IO.File.Create(Path.Combine(TempPath, Guid.Parse(file.FileName).ToString()));
            await file.CopyToAsync(stream);
        }
        return Ok();
    }
}
