/*
 * Binds the shared document helper to Word dashboards and overrides how a new document receives
 * content.
 */
namespace AppBaseNs.DataServices;

using System.Threading.Tasks;
using AppBaseNs.DataPresentation;

class DocumentWordDashboardHelper : DocumentHelper
{
    protected override DocumentType DocType => DocumentType.WordDashboard;

    protected override async Task UpdateNewContent(DocumentDto document)
    {
        var filename = GenerateRandomFilenameForDocument(document);

        // The default content goes to a randomly named local file first. That file is then
        // uploaded under the document name plus the type's default extension.
        await DownloadDefaultContentToFile(filename);

        var documentFileName = document.Name + DocumentTypeInfo.GetDefaultFileExtension(DocType);

        await UploadContentFromFile(document, filename, documentFileName, false);
    }
}
