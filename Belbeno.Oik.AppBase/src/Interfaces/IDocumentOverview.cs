/*
 * Defines an overview document whose option setters return the overview itself, so the calls chain
 * before Complete.
 */
using System;

namespace AppBaseNs.Interfaces
{
    public interface IDocumentOverview : IDocument
    {
        IDocumentOverview SetDialogOptions(Nullable<DialogOptions> dialogOptions);
        IDocumentOverview SetOptions(DocumentOverviewOptions options);
        void Complete();
    }
}
