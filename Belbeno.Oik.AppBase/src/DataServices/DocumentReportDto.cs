/*
 * A document subtype with byte content plus a ReportSpecialty value.
 */
namespace AppBaseNs.DataServices
{
    public class DocumentReportDto : DocumentSpecificDto
    {
        public byte[] Content { get; set; }

        public ReportSpecialty Specialty { get; set; }
    }
}
