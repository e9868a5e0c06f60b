/*
 * A document subtype whose content is held as a raw byte array.
 */
namespace AppBaseNs.DataServices
{
    public class DocumentExcelDashboardDto : DocumentSpecificDto
    {
        public byte[] Content { get; set; }
    }
}
