/*
 * Each read builds new document-update dialog options that ignore clicks outside the dialog.
 */
namespace Belbeno.Oik.Modules.Documents.Models;

public static class DocumentDialogOptions
{
    public static AppBaseNs.Interfaces.DialogOptions DocumentUpdate => 
        new(AppBaseNs.Interfaces.DialogHeaderType.DocumentUpdate, false) { CloseWhenClickOutside = false };
}
