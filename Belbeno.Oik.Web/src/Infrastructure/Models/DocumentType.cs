namespace Belbeno.Oik.Web.Infrastructure.Models
{
    /// <summary>
    /// The kind of a document (oik_doc.doc_type), by the numbers the database stores.
    /// </summary>
    public enum DocumentType
    {
        Undefined = 0,
        Scheme = 1,
        Svg = 2,
        Report = 3,
        ExcelDashboard = 4,
        WebDashboard = 5,
        Pdf = 6,
        WordDashboard = 7,
        CimScheme = 8,
        SwitchForm = 9,
    }
}
