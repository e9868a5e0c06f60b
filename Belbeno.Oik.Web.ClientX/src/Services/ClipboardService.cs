using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Services;

/// <summary>Copies a text (a tag's address) to the browser's clipboard and says so in a toast.</summary>
public class ClipboardService(IJsInterop js, IEventBus eventBus) : IClipboardService
{
    public async Task Copy(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            eventBus.Publish(new Models.ToastEvent(L.Clipboard_CopyErrorIsEmpty, true));
            return;
        }
        await js.CopyToClipboard(text);
        eventBus.Publish(new Models.ToastEvent(L.Clipboard_CopySuccess));
    }

    public Task Copy(TmAddr tmAddr) => Copy(tmAddr.ToString());
}
