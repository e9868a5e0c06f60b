/*
 * Holds clipboard text in an instance field; each read returns the last written text, initially
 * empty.
 */
namespace Belbeno.Oik.Webadmin.Services;

public sealed class ClipboardService
{
	private string clipboardContent = string.Empty;

	public ValueTask WriteTextAsync(string text)
	{
		clipboardContent = text;
		return ValueTask.CompletedTask;
	}

	public ValueTask<string> ReadTextAsync() => new(clipboardContent);
}
