/*
 * Declares codes for database access requests and results, document kinds with display labels, and
 * document access actions and results. DbValidationAction is a bit set whose composite members are
 * unions of its four single bits, while the document action codes are plain ordinals. Several
 * names in both document enums are aliases of another member's value.
 */
using System;
using Dapper;
using Npgsql;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// With Insert | Delete (2 | 8 = 10), HasFlag(Write) is false because 10 &amp; 14 is 10, not
    /// 14, while (value &amp; Write) != 0 is true.
    /// </summary>
    [Flags]
    public enum DbValidationAction
    {
        Select   = 0b00000001,
        Insert   = 0b00000010,
        Update   = 0b00000100,
        Delete   = 0b00001000,

        InsertOrUpdate = Insert | Update,
        
        Read = Select,
        Write = Insert | Update | Delete,
        /// <summary>
        /// ConnectToOik is the same 14 as Write, so the two cannot be told apart at run time.
        /// </summary>
        ConnectToOik = Write
    }

    public enum DbValidationResult
    {
        Ok = 0,
        ReadOnly = 1,
        NoConnection = 2
    }

    /// <summary>
    /// Browsable(false) marks each alias (CimScheme, DocReport, Unknown, None, SchemeCim), which
    /// leaves one visible name for each of the values 0, 3 and 88; members from WebPage on carry no
    /// Description.
    /// </summary>
    public enum DocumentType
    {
        [System.ComponentModel.Description("-")]                Undefined           = 0,
        [System.ComponentModel.Description("Оперативная схема")] Scheme              = 1,
        [System.ComponentModel.Description("SVG")]               Svg                 = 2,
        [System.ComponentModel.Description("Отчет")]             Report              = 3,
        [System.ComponentModel.Description("Сводная панель Excel")] ExcelDashboard   = 4,
        [System.ComponentModel.Description("Сводная панель Web")]   WebDashboard     = 5,
        [System.ComponentModel.Description("PDF")]               Pdf                 = 6,
        [System.ComponentModel.Description("Документ Word")]     WordDashboard      = 7,
        [System.ComponentModel.Description("CIM-схема-V1")]      CimSchemeDeprecated = 8,
        [System.ComponentModel.Description("CIM-схема-V2")]      CimSchemePreview    = 88,
        [System.ComponentModel.Description("Бланк переключений")]SwitchForm         = 9,
        [System.ComponentModel.Browsable(false)] CimScheme = CimSchemePreview,
        WebPage = 89,
        EmailMessage = 90,
        ModusScheme = 91,
        [System.ComponentModel.Browsable(false)] DocReport = Report,
        AccountInvoice = 92,
        AccountInvoiceFNS = 93,
        IncomingPaymentOrder = 94,
        OutgoingPaymentOrder = 95,
        PriceList = 96,
        InventoryReport = 97,
        RejectionCertificate = 98,
        ActReconciliation = 99,
        KF7 = 100,
        Dashboard = 101,
        Table = 102,
        Note = 103,
        Text = 104,
        Spreadsheet = 105,
        [System.ComponentModel.Browsable(false)] Unknown = Undefined,
        [System.ComponentModel.Browsable(false)] None = Undefined,
        [System.ComponentModel.Browsable(false)] SchemeCim = CimSchemePreview,
        SchemeDrawingCim = 106,
        RegularDocument = 107,
    }
    
    /// <summary>
    /// Values are ordinals, not bits: Read | Update gives 3, which is Delete, so do not combine
    /// them; 0 has no name.
    /// </summary>
    public enum DocumentValidationAction
    {
        Read   = 1,
        Update = 2,
        Delete = 3,
        // Names of another generation (the Excel and Word dashboards, 020)
        Edit = Update,
        /// <summary>
        /// Edit, WordInspector and EditDeleteScheme below all equal Update (2), so a check against
        /// Delete (3) never matches them.
        /// </summary>
        WordInspector = Update,
        // Name of another generation (the scheme document, 021): editing and deleting a scheme
        EditDeleteScheme = Update,
    }

    public enum DocumentValidationResult
    {
        Ok = 0,
        NotFound = 1,
        Forbidden = 2,
        HasOwnUniqueEditor = 3,
        Valid = Ok,
    }
}
