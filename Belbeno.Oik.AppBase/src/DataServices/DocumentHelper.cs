/*
 * Runs document operations for one document type against the database. Subclasses chosen by Create
 * fix the type and override the create, content and delete-message steps. Public operations pass
 * through Validate, which loads the document and checks that it exists, the user's access and, for
 * non-read actions, whether the type has its own editor; ValidateAndThrow turns a failed check
 * into an exception. Content moves through temporary files: it is downloaded to a random file,
 * edited or replaced, then uploaded, and a queue notice is published after each stored update.
 * Calls made with validate: false skip the rights check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Document operations of one document type over the database: rights check, create, content
    /// download/upload/edit, rename, ownership, delete. Create picks the type's helper.
    /// </summary>
    public abstract class DocumentHelper
    {
        /// <summary>
        /// The type this helper serves. It picks the default content, the editor path and the
        /// HasOwnUniqueEditor answer.
        /// </summary>
        protected abstract DocumentType DocType { get; }

        /// <summary>
        /// Read from the shared Infrastructure instance on each access rather than captured at
        /// construction.
        /// </summary>
        protected Infrastructure Infr => Infrastructure.Instance;
        protected DbService DbService => Infr.DbService;
        protected IMqService MqService => Infr.MqService;

        /// <summary>CIM schemes are changed only in their own editor.</summary>
        public bool HasOwnUniqueEditor => DocType is DocumentType.CimSchemeDeprecated or DocumentType.CimSchemePreview;

        public static DocumentHelper Create(DocumentType docType)
        {
            // Types without a dedicated helper fall to PlainDocumentHelper, which takes the type
            // as given and keeps the base behaviour.
            return docType switch
            {
                DocumentType.Scheme => new DocumentSchemeHelper(),
                DocumentType.Report => new DocumentReportHelper(),
                DocumentType.ExcelDashboard => new DocumentExcelDashboardHelper(),
                DocumentType.WordDashboard => new DocumentWordDashboardHelper(),
                DocumentType.WebDashboard => new DocumentWebDashboardHelper(),
                DocumentType.Pdf => new DocumentPdfHelper(),
                DocumentType.Svg => new DocumentSvgHelper(),
                DocumentType.SwitchForm => new DocumentSwitchFormHelper(),
                _ => new PlainDocumentHelper(docType),
            };
        }

        public static string GenerateRandomFilenameForType(DocumentType docType)
        {
            // All generated files share one subfolder of the system temp path. CreateDirectory
            // does nothing when the folder already exists.
            var dir = Path.Combine(Path.GetTempPath(), "Belbeno.Oik.Documents");
            Directory.CreateDirectory(dir);
            // A type missing from DocumentTypeInfo, or one with no default extension, gets a name
            // with no added extension.
            var extension = DocumentTypeInfo.TryGetValue(docType, out var info) ? info?.DefaultFileExtension : null;
            return Path.Combine(dir, Path.GetRandomFileName() + (extension ?? string.Empty));
        }

        protected string GenerateRandomFilenameForDocument(DocumentDto document) => GenerateRandomFilenameForType(document.DocType);

        #region Rights

        /// <summary>
        /// The checks run in this order. A missing document is reported as NotFound before any
        /// rights check, and the own-editor refusal of non-read actions comes only after access has
        /// passed.
        /// </summary>
        public async Task<DocumentValidationResult> Validate(Guid id, DocumentValidationAction action)
        {
            var document = await DbService.GetDocument(id);
            if (document == null) return DocumentValidationResult.NotFound;
            if (!Infr.UserService.CanAccessDocument(action, document.UserId, document.GroupId)) return DocumentValidationResult.Forbidden;
            if (action != DocumentValidationAction.Read && HasOwnUniqueEditor) return DocumentValidationResult.HasOwnUniqueEditor;
            return DocumentValidationResult.Ok;
        }

        /// <summary>
        /// Ok matches no case, so the method returns normally.
        /// </summary>
        public async Task ValidateAndThrow(Guid id, DocumentValidationAction action)
        {
            switch (await Validate(id, action))
            {
                case DocumentValidationResult.NotFound: throw DocumentValidationException.CreateNotFound(action);
                case DocumentValidationResult.Forbidden: throw DocumentValidationException.CreateForbidden(action);
                case DocumentValidationResult.HasOwnUniqueEditor: throw DocumentValidationException.CreateHasOwnUniqueEditor(action);
            }
        }

        #endregion

        #region Create

        /// <summary>
        /// The row is created first and then reloaded by id, so the returned DTO holds what the
        /// database assigned. Only then is it given the type's initial content; the base
        /// UpdateNewContent does nothing.
        /// </summary>
        public async Task<DocumentDto> CreateNew(string name, DocumentOwnership ownership)
        {
            var (userId, groupId) = GetUserGroupId(ownership);
            var id = await CreateNewWithoutContent(name, userId, groupId);
            var document = await DbService.GetDocument(id);
            await UpdateNewContent(document);
            return document;
        }

        public async Task<DocumentDto> CreateNewFromFile(DocumentOwnership ownership, string name, string filename)
        {
            var (userId, groupId) = GetUserGroupId(ownership);
            var id = await CreateNewWithoutContent(name, userId, groupId);
            var document = await DbService.GetDocument(id);
            // The upload skips the rights check on the just-created document. The stored original
            // filename is the source file's name without its folder.
            await UploadContentFromFile(document, filename, Path.GetFileName(filename), validate: false);
            return document;
        }

        protected virtual Task<Guid> CreateNewWithoutContent(string name, int? userId, int? groupId)
        {
            return DbService.CreateDocumentWithoutContent(DocType, name, userId, groupId);
        }

        /// <summary>A new document of a plain type stays without content until a file is uploaded.</summary>
        protected virtual Task UpdateNewContent(DocumentDto document) => Task.CompletedTask;

        #endregion

        #region Content

        public virtual async Task<T> GetDto<T>(Guid id) where T : DocumentSpecificDto
        {
            // Rights are checked first, so a missing or forbidden document throws a
            // DocumentValidationException before the null check below is reached.
            await ValidateAndThrow(id, DocumentValidationAction.Read);
            var dto = await DbService.GetDocumentSpecificDto<T>(DocType, id);
            if (dto == null) throw new BelbenoException("Системная ошибка при получении содержимого");
            return dto;
        }

        public Task<string> GetOriginalFilename(DocumentDto document) => DbService.GetDocumentOriginalFilename(document);

        public virtual async Task DownloadContentToFile(DocumentDto document, string filename, bool validate = true)
        {
            if (validate)
                await ValidateAndThrow(document.Id, DocumentValidationAction.Read);
            var content = await DbService.DownloadDocumentContent(document);
            // Null content throws, whereas an empty array would be written as an empty file.
            if (content == null)
                throw new BelbenoException("Системная ошибка при скачивании файла");
            await File.WriteAllBytesAsync(filename, content);
        }

        protected async Task DownloadDefaultContentToFile(string filename)
        {
            var content = await DbService.DownloadDefaultDocumentTypeContent(DocType);
            if (content == null)
                throw new BelbenoException("Системная ошибка при скачивании шаблона документа");
            await File.WriteAllBytesAsync(filename, content);
        }

        public virtual async Task<bool> UploadContentFromFile(DocumentDto document, string filename, string originalFilename = null, bool validate = true)
        {
            if (validate)
                await ValidateAndThrow(document.Id, DocumentValidationAction.Update);
            var content = await File.ReadAllBytesAsync(filename);
            // When no original filename is given, the uploaded file's own name is stored.
            var updated = await DbService.UpdateDocumentContent(document, content, originalFilename ?? Path.GetFileName(filename));
            // Subscribers hear of the change only when the database reports the row updated.
            if (updated)
                await MqService.PublishDocumentContentUpdated(document);
            return updated;
        }

        /// <summary>
        /// Downloads the content, opens it in the type's editor (or the program the system assigns to
        /// the extension) and waits; uploads only when the file changed.
        /// </summary>
        public virtual async Task<bool> UpdateContent(DocumentDto document, bool validate = true)
        {
            if (validate)
                await ValidateAndThrow(document.Id, DocumentValidationAction.Update);

            // The content goes to a random temp file and its checksum is taken. If the editor
            // closes without saving, the checksums match and the method returns false without
            // uploading.
            var filename = GenerateRandomFilenameForDocument(document);
            await DownloadContentToFile(document, filename, validate: false);
            var originalChecksum = GlobalUtil.GetFileChecksum(filename);

            var editorPath = DocumentTypeInfo.GetEditorPath(DocType);
            await Task.Run(() =>
            {
                // Without a configured editor, the shell opens the file with the program
                // registered for its extension. With one, the path is quoted so a name with spaces
                // reaches the editor as one argument.
                var info = string.IsNullOrEmpty(editorPath)
                    ? new ProcessStartInfo(filename) { UseShellExecute = true }
                    : new ProcessStartInfo(editorPath, "\"" + filename + "\"") { UseShellExecute = false };
                using var process = Process.Start(info);
                // WaitForExit blocks, hence Task.Run. Process.Start gives null when no new process
                // starts, for example when the shell hands the file to a program already running.
                // Then nothing is awaited and the checksum is compared at once.
                process?.WaitForExit();
            });

            if (originalChecksum.SequenceEqual(GlobalUtil.GetFileChecksum(filename)))
                return false;

            // The upload keeps the stored original filename rather than the random temp name.
            return await UploadContentFromFile(document, filename, await GetOriginalFilename(document), validate: false);
        }

        #endregion

        #region Name, ownership, delete

        public async Task Rename(DocumentDto document, string name)
        {
            await ValidateAndThrow(document.Id, DocumentValidationAction.Update);
            await DbService.RenameDocument(document, name);
        }

        public async Task UpdateOwnership(DocumentDto document, DocumentOwnership ownership)
        {
            await ValidateAndThrow(document.Id, DocumentValidationAction.Update);
            var (userId, groupId) = GetUserGroupId(ownership);
            await DbService.SetDocumentUserGroupId(document, userId, groupId);
        }

        public async Task Delete(DocumentDto document, bool validate = true)
        {
            if (validate)
                await ValidateAndThrow(document.Id, DocumentValidationAction.Delete);
            await DbService.DeleteDocument(document);
        }

        public virtual Task<string> GetDeleteConfirmationMessage(DocumentDto document)
        {
            return Task.FromResult($"Удалить документ «{document.Name}»?");
        }

        #endregion

        /// <summary>Personal documents carry the user id, group documents the group id, collective ones neither.</summary>
        private (int? userId, int? groupId) GetUserGroupId(DocumentOwnership ownership)
        {
            // Any ownership other than Personal or Group is stored with both ids null.
            return ownership switch
            {
                DocumentOwnership.Personal => (Infr.UserService.GetUserId(), null),
                DocumentOwnership.Group => (null, Infr.UserService.GetGroupId()),
                _ => (null, null),
            };
        }

        private sealed class PlainDocumentHelper : DocumentHelper
        {
            public PlainDocumentHelper(DocumentType docType) => DocType = docType;

            /// <summary>
            /// Set once, in the constructor, from the type that Create was given.
            /// </summary>
            protected override DocumentType DocType { get; }
        }
    }
}
