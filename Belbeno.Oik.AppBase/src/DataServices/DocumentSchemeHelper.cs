/*
 * Manages scheme documents, whose content is stored both as XSDE text and as JSON converted from
 * it. Downloads write the stored XSDE to a file. Uploads copy the file under a generated name,
 * convert it, store both forms, publish a change notice, and then set the CIM substation flag for
 * the scheme id. Editing downloads to a temporary file, runs the Modus editor, and re-uploads only
 * when the file checksum changed. The delete confirmation lists what is attached to the scheme.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.TmServices;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Utils;

namespace AppBaseNs.DataServices
{
    internal class DocumentSchemeHelper : DocumentHelper
    {
        protected override DocumentType DocType => DocumentType.Scheme;
        
        public override async Task<T> GetDto<T>(System.Guid id)
        {
            await ValidateAndThrow(id, DocumentValidationAction.Read);
            var schemeDto = await DbService.GetSchemeDtoWithJsonContent(id);
            if (schemeDto?.JsonContent == null) throw new BelbenoException("Системная ошибка при получении содержимого");
            return schemeDto as T;
        }

        public override async Task DownloadContentToFile(DocumentDto document, string filename, bool validate = true)
        {
            if (validate)
                await ValidateAndThrow(document.Id, DocumentValidationAction.Read);
            // Missing XSDE is treated as a system error rather than producing an empty file.
            var xsde = await DbService.GetSchemeXsde(document.Id);
            if (xsde == null)
                throw new BelbenoException("Системная ошибка при скачивании файла");
            System.IO.File.WriteAllText(filename, xsde, ModusEditor.ModusEncoding);
        }
        
        public override async Task<bool> UploadContentFromFile(DocumentDto document, string filename, string originalFilename = null, bool validate = true)
        {
            if (validate)
                await ValidateAndThrow(document.Id, DocumentValidationAction.Update);

            var randomFilename = GenerateRandomFilenameForDocument(document);
            // The conversion works on a copy under a generated name. The caller's file is left
            // untouched, and a leftover copy with the same name is replaced.
            System.IO.File.Copy(filename, randomFilename, overwrite: true);

            try
            {
                // Conversion, content update and the change notification are grouped so any
                // BelbenoException from them is reported as a conversion error.
                var (xsdeContent, jsonContent) = await ModusEditor.ConvertXsdeToJson(randomFilename);
                await DbService.UpdateSchemeContent(document.Id, xsdeContent, jsonContent, originalFilename ?? System.IO.Path.GetFileName(filename));
                await MqService.PublishDocumentContentUpdated(document);
            }
            catch (BelbenoException e)
            {
                // Only BelbenoException is rewrapped with a conversion prefix; other exception
                // types pass through unchanged.
                throw new BelbenoException("Системная ошибка конвертации схемы: " + e.Message);
            }

            // This step runs after the content is already saved and published. A failure here is
            // reported with its own prefix but does not undo the earlier update.
            try
            {
                var schemeId = await DbService.GetSchemeId(document);
                // A scheme id of zero is treated as missing and raised as an error, which the
                // catch below rewraps.
                if (schemeId == 0)
                    throw new BelbenoException("Идентификатор схемы отсутствует");
                await DbService.UpdateCimSubstationFlag(schemeId);
                return true;
            }
            catch (BelbenoException e)
            {
                throw new BelbenoException("Системная ошибка при записи схемы в сервер модели: " + e.Message);
            }
        }

        protected override async Task<System.Guid> CreateNewWithoutContent(string name, int? userId, int? groupId)
        {
            var lastSchemeId = await DbService.GetLastSchemeId();
            // The new scheme takes the next number after the current maximum, so a last id of 41
            // gives 42.
            return await DbService.CreateSchemeWithoutContent(name, lastSchemeId + 1, userId, groupId);
        }

        protected override async Task UpdateNewContent(DocumentDto document)
        {
            var filename = GenerateRandomFilenameForDocument(document);
            // A new scheme starts from the default content, which the user edits in Modus before
            // it is uploaded.
            await DownloadDefaultContentToFile(filename);
            await ModusEditor.StartModusProcessAsync(filename);
            var originalFilename = document.Name + DocumentTypeInfo.GetDefaultFileExtension(DocType);
            // Validation is skipped here because this runs as part of creating the document
            // itself. The stored filename is the document name plus the default scheme extension.
            await UploadContentFromFile(document, filename, originalFilename, validate: false);
        }

        public override async Task<bool> UpdateContent(DocumentDto document, bool validate = true)
        {
            if (validate)
                await ValidateAndThrow(document.Id, DocumentValidationAction.Update);

            var filename = GenerateRandomFilenameForDocument(document);

            // The current XSDE is downloaded to a temporary file so that the editor works on a
            // local copy.
            await DownloadContentToFile(document, filename, validate: false);
            var originalChecksum = GlobalUtil.GetFileChecksum(filename);
            await ModusEditor.StartModusProcessAsync(filename);
            var newChecksum = GlobalUtil.GetFileChecksum(filename);

            // Identical checksums mean the editor left the file unchanged, so nothing is uploaded
            // and false reports that no update occurred.
            if (originalChecksum.SequenceEqual(newChecksum))
                return false;

            // The previously stored original filename is passed on, so an edit does not rename the
            // file.
            return await UploadContentFromFile(document, filename, originalFilename: await GetOriginalFilename(document), 
                validate: false);
        }

        public override async Task<string> GetDeleteConfirmationMessage(DocumentDto document)
        {
            var baseMessage = await base.GetDeleteConfirmationMessage(document);
            var message = new StringBuilder(baseMessage);
            // The scheme id is looked up from the document and drives all three counts below.
            var schemeId = await DbService.GetSchemeId(document);
            var bindingsCount = await DbService.GetSchemeBindingsCount(schemeId);
            // Each line is added only for a positive count. The result is the base message alone
            // when the scheme has no bindings, placards, widgets or calc script.
            if (bindingsCount > 0)
            {
                message.AppendLine();
                message.Append($"- привязок на схеме: {bindingsCount}");
            }
            var placardsCount = await DbService.GetSchemePlacardsCount(schemeId);
            if (placardsCount > 0)
            {
                message.AppendLine();
                message.Append($"- плакатов на схеме: {placardsCount}");
            }
            // Widgets are counted in the scheme scope for this scheme id, with the scope passed as
            // its integer value.
            var widgetsCount = await DbService.GetWidgetsCount((int)WidgetSchemeScope.Scheme, schemeId);
            if (widgetsCount > 0)
            {
                message.AppendLine();
                message.Append($"- виджетов на схеме: {widgetsCount}");
            }
            // The calc script is looked up by document id rather than scheme id, and it adds a
            // line without a count.
            var calcScriptExists = await DbService.DoesCalcScriptExist(document.Id);
            if (calcScriptExists)
            {
                message.AppendLine();
                message.Append("- скрипт дорасчета");
            }
            return message.ToString();
        }
    }
}
