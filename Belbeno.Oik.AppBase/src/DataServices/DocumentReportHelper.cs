/*
 * Handles report documents on top of the shared document helper. An upload first checks whether
 * the report has a nonzero report id. If it does, the user must confirm turning it into a user
 * report, and the id is then cleared. Next, a specialty detected from the uploaded file is stored,
 * and the base helper uploads the content. Reading a report checks read access and fails when the
 * stored content is missing.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.DataServices
{
    internal class DocumentReportHelper : DocumentHelper
    {
        protected override DocumentType DocType => DocumentType.Report;

        public override async Task<bool> UploadContentFromFile(DocumentDto document, string filename, string originalFilename = null, bool validate = true)
        {
            // A nonzero id marks the report as one the dialog below calls a system report; zero
            // skips the confirmation entirely.
            var reportId = await DbService.GetReportId(document);
            if (reportId != 0)
            {
                const string agreed = "Вы собираетесь внести изменения в системный отчет, в таком случае отчет станет пользовательским (все последующие обновления отчета со стороны системы не будут применяться)";
                const string okContent = "Внести изменения и сделать пользовательским";
                const string cancelContent = "Отменить изменения и оставить служебным";
                if (Infr.WindowModalService.Confirm(new ConfirmDialogOptions
                {
                    Content = agreed,
                    OkButtonContent = okContent,
                    CancelButtonContent = cancelContent
                }) == false)
                {
                    // Declining the dialog stops the upload before anything is written, and the
                    // caller receives false.
                    return false;
                }
                // The id is cleared only after confirmation, so later uploads of the same document
                // no longer prompt.
                await DbService.ClearReportId(document);
            }
            // The specialty is written before the content upload, and it is recomputed from the
            // new file each time.
            await DbService.SetReportSpecialty(document, GetReportSpecialty(filename));
            return await base.UploadContentFromFile(document, filename, originalFilename, validate);
        }

        public override async Task<T> GetDto<T>(System.Guid id)
        {
            await ValidateAndThrow(id, DocumentValidationAction.Read);
            var reportDto = await DbService.GetReportDto(id);
            if (reportDto?.Content == null) throw new BelbenoException("Системная ошибка при получении содержимого");
            // The `as` cast yields null when T is not compatible with the report DTO type.
            return reportDto as T;
        }

        private static ReportSpecialty GetReportSpecialty(string reportPath)
        {
            var extension = System.IO.Path.GetExtension(reportPath);
            // The comparison is case-sensitive, so a file ending in ".TRDX" is not parsed and gets
            // None.
            if (extension != ".trdx")
                return ReportSpecialty.None;

            var xmlDocument = new XmlDocument();
            xmlDocument.Load(reportPath);

            // Checks run in a fixed order and the first match wins. For example, a report
            // referencing both tmpEvents.json and tmpAlerts.json is classed FromEvents.
            if (ExistsInXmlDocument(xmlDocument, "Uri", "Path", "tmpEvents.json"))
                return ReportSpecialty.FromEvents;
            if (ExistsInXmlDocument(xmlDocument, "Uri", "Path", "tmpAlerts.json"))
                return ReportSpecialty.FromAlerts;
            if (ExistsInXmlDocument(xmlDocument, "Uri", "Path", "tmpStatuses.json"))
                return ReportSpecialty.FromStatuses;
            if (ExistsInXmlDocument(xmlDocument, "Uri", "Path", "tmpAnalogs.json"))
                return ReportSpecialty.FromAnalogs;
            if (ExistsInXmlDocument(xmlDocument, "Uri", "Path", "tmpPlacards.json"))
                return ReportSpecialty.FromPlacards;
            if (ExistsInXmlDocument(xmlDocument, "Uri", "Path", "tmpOperJournalRecords.json"))
                return ReportSpecialty.FromOperJournal;
            if (ExistsInXmlDocument(xmlDocument, "Uri", "Path", "tmpFrequencyControl.json"))
                return ReportSpecialty.FromFrequencyContol;
            // Addr1 must be tested before Addr. Matching uses Contains, so a parameter named
            // "Addr1" would also satisfy the "Addr" test and be misclassed as a single parameter.
            if (ExistsInXmlDocument(xmlDocument, "ReportParameter", "Name", "Addr1"))
                return ReportSpecialty.HasMultipleParameters;
            if (ExistsInXmlDocument(xmlDocument, "ReportParameter", "Name", "Addr"))
                return ReportSpecialty.HasSingleParameter;
            if (ExistsInXmlDocument(xmlDocument, "ReportParameter", "Name", "User_action_categories"))
                return ReportSpecialty.HasUserActionsCategories;
            if (ExistsInXmlDocument(xmlDocument, "ReportParameter", "Name", "switch_id"))
                return ReportSpecialty.FromSwitchForm;

            return ReportSpecialty.None;
        }
        private static bool ExistsInXmlDocument(XmlDocument xmlDocument, string element, string name, string value)
        {
            // True when any element with this tag has the named attribute's text containing the
            // value as a substring, not as an exact match.
            return xmlDocument.GetElementsByTagName(element).Cast<XmlNode>().Any(xmlNode => xmlNode.Attributes[name].InnerText.Contains(value));
        }
    }
}
