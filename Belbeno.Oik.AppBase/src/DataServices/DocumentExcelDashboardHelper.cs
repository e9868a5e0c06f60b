/*
 * Specializes the shared document helper for Excel dashboards. A new document gets its content by
 * downloading the default content into a temporary file and uploading it under the document name.
 * The delete confirmation also warns when a calc script exists.
 */
namespace AppBaseNs.DataServices;

using System.Text;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;

class DocumentExcelDashboardHelper : DocumentHelper
{
    protected override DocumentType DocType => DocumentType.ExcelDashboard;

    protected override async Task UpdateNewContent(DocumentDto document)
    {
        var filename = GenerateRandomFilenameForDocument(document);

        await DownloadDefaultContentToFile(filename);

        var documentFileName = document.Name + DocumentTypeInfo.GetDefaultFileExtension(DocType);

        await UploadContentFromFile(document, filename, documentFileName, false);
    }

    public override async Task<string> GetDeleteConfirmationMessage(DocumentDto document)
    {
        var message = new StringBuilder(await base.GetDeleteConfirmationMessage(document));

        // The base message is kept as is. One extra line is appended only when the database
        // reports a calc script for this document's id, so the user sees it before confirming.
        var isScriptExists = await DbService.DoesCalcScriptExist(document.Id);

        if (isScriptExists)
        {
            message.AppendLine();
            message.Append("- скрипт дорасчета");
        }

        return message.ToString();
    }
}
