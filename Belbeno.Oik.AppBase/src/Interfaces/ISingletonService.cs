/*
 * Shows a singleton document or returns it, looked up by a string item id.
 */
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces;

public interface ISingletonService
{
    void Show(string itemId, WorkspacePreferences workspacePreferences = null);

    IDocumentBase GetDocument(string itemId);
}
