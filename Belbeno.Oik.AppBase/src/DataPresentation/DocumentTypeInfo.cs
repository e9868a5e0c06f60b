/*
 * Gives each document type a fixed description: its factory key, storage table name, file
 * extensions, whether it has an editor and the editor path. Instances can be created only inside
 * this class, and every one shown is built in the static All dictionary, which is filled once when
 * the type is first used. TryGetValue and the extension search return false for unknown input. The
 * Get helpers all go through GetDocTypeInfo and throw ArgumentException for an unregistered type.
 * FileFilter and DefaultFileExtension are recomputed from FileExtensions on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;


namespace AppBaseNs.DataPresentation;

/// <summary>
/// Every property is get-only and is assigned once by the private constructor.
/// </summary>
public class DocumentTypeInfo
{
    #region Всевозможные типы документов, известные системе

    /// <summary>
    /// Registry of the known document types; the insertion order decides which type wins a lookup
    /// by file extension when two types share an extension.
    /// </summary>
    public static readonly Dictionary<DocumentType, DocumentTypeInfo> All = new()
    {
        {
            DocumentType.Scheme,
            new DocumentTypeInfo(
                DocumentType.Scheme, 
                VarKeys.Scheme,
                "oik_doc_scheme",
                new []{ ".xsde" },
                true,
                string.Empty)
        },
        {
            DocumentType.CimSchemeDeprecated,
            new DocumentTypeInfo(
                DocumentType.CimSchemeDeprecated, 
                VarKeys.CimScheme,
                "oik_doc_cim_scheme",
                new string[]{},
                false,
                string.Empty)
        },
        {
            DocumentType.CimSchemePreview,
            new DocumentTypeInfo(
                DocumentType.CimSchemePreview, 
                VarKeys.CimScheme,
                "oik_doc_cim_scheme",
                new string[]{},
                false,
                string.Empty)
        },
        {
            DocumentType.Svg,
            new DocumentTypeInfo(
                DocumentType.Svg, 
                VarKeys.Svg,
                "oik_doc_svg",
                new[]{ ".svg" },
                true,
                CoreVars.SvgEditorPath)
        },
        {
            DocumentType.Report,
            new DocumentTypeInfo(
                DocumentType.Report, 
                VarKeys.Report,
                "oik_doc_report",
                new[]{ ".trdx" },
                true,
                CoreVars.ReportEditorPath)
        },
        {
            DocumentType.ExcelDashboard,
            new DocumentTypeInfo(
                DocumentType.ExcelDashboard, 
                VarKeys.ExcelDashboard,
                "oik_doc_excel_dashboard",
                new[]{ ".xlsx" },
                true,
                string.Empty)
        },
        {
            DocumentType.WebDashboard,
            new DocumentTypeInfo(
                DocumentType.WebDashboard, 
                VarKeys.WebDashboard,
                "oik_doc_web_dashboard",
                new[]{ ".html", ".htm" },
                true,
                CoreVars.WebDashboardEditorPath)
        },
        {
            DocumentType.Pdf,
            new DocumentTypeInfo(
                DocumentType.Pdf, 
                VarKeys.PdfViewer,
                "oik_doc_pdf",
                new[]{ ".pdf" },
                false,
                string.Empty)
        },
        {
            DocumentType.WordDashboard,
            new DocumentTypeInfo(
                DocumentType.WordDashboard, 
                VarKeys.WordDashboard,
                "oik_doc_word_dashboard",
                new[]{ ".docx" },
                true,
                string.Empty)
        },
        {
            DocumentType.SwitchForm,
            new DocumentTypeInfo(
                DocumentType.SwitchForm, 
                VarKeys.SwitchForm,
                "oik_doc_switch_form",
                new[]{ ".swtxt" },
                true,
                CoreVars.SwitchFormEditorPath)
        },
    };
    #endregion
    
    public DocumentType DocType { get; }

    /// <summary>
    /// This value is not unique to one type: CimSchemeDeprecated and CimSchemePreview share the
    /// same factory key and the same table name.
    /// </summary>
    public VarKey DocFactoryId { get; }
    
    public string TableName { get; }

    /// <summary>
    /// Extensions are stored with their leading dot. Both CIM types have an empty list, so the
    /// extension search never returns them. For those types DefaultFileExtension is null and
    /// FileFilter is empty.
    /// </summary>
    public string[] FileExtensions { get; }

    public bool HasEditor { get; }

    /// <summary>
    /// HasEditor and EditorPath are independent. Scheme, ExcelDashboard and WordDashboard report
    /// HasEditor true but have an empty path.
    /// </summary>
    public string EditorPath { get; }
    
    /// <summary>
    /// The first listed extension is the default; null when a type has no extensions.
    /// </summary>
    public string? DefaultFileExtension => FileExtensions.ElementAtOrDefault(0);

    /// <summary>
    /// Each extension becomes a display and pattern pair, so ".html" and ".htm" give
    /// ".html|*.html|.htm|*.htm"; no extensions give an empty filter.
    /// </summary>
    public string FileFilter => string.Join("|", FileExtensions.Select(ext => $"{ext}|*{ext}"));

    
    
    #region  ОБЩИЕ СТАТИЧЕСКИЕ методы
    
    /// <summary>
    /// This wrapper does not throw: for an unregistered type it returns false and sets the out
    /// value to null.
    /// </summary>
    public static bool TryGetValue(DocumentType docType, out DocumentTypeInfo? docTypeInfo)
    {
        return All.TryGetValue(docType, out docTypeInfo);
    }

    public static bool TryFindDocTypeInfoByFileExtension(
        string fileExtension,
        out DocumentType docType, 
        out DocumentTypeInfo? docTypeInfo)
    {
        // This is a linear scan over every entry, and it stops at the first entry whose list
        // contains the extension.
        foreach (var pair in All)
        {
            // Matching ignores case, and the extension must include the leading dot as stored
            // here.
            if (pair.Value.FileExtensions.ContainsIgnoreCase(fileExtension))
            {
                docType = pair.Key;
                docTypeInfo = pair.Value;
                return true;
            }
        }

        // Undefined and null are returned together when no type lists the extension.
        docType = DocumentType.Undefined;
        docTypeInfo = null;
        return false;
    }
    
    /// <summary>
    /// Example: GetTableName(DocumentType.Report) returns "oik_doc_report".
    /// </summary>
    public static string GetTableName(DocumentType docType)
    {
        return GetDocTypeInfo(docType).TableName;
    }

    /// <summary>
    /// Example: GetFileFilter(DocumentType.Pdf) returns ".pdf|*.pdf".
    /// </summary>
    public static string GetFileFilter(DocumentType docType)
    {
        return GetDocTypeInfo(docType).FileFilter;
    }

    /// <summary>
    /// This can return null for a registered type. For example, CimSchemePreview has no extensions,
    /// so ElementAtOrDefault(0) yields null.
    /// </summary>
    public static string? GetDefaultFileExtension(DocumentType docType)
    {
        return GetDocTypeInfo(docType).DefaultFileExtension;
    }

    public static string GetEditorPath(DocumentType docType)
    {
        return GetDocTypeInfo(docType).EditorPath;
    }

    public static bool GetHasEditor(DocumentType docType)
    {
        return GetDocTypeInfo(docType).HasEditor;
    }

    /// <summary>
    /// This is the single throwing lookup behind all five Get helpers, so they all fail the same
    /// way for an unknown type.
    /// </summary>
    private static DocumentTypeInfo GetDocTypeInfo(DocumentType docType)
    {
        // The exception message is just the parameter name; every Get method throws for a type
        // missing from the registry.
        if (!All.TryGetValue(docType, out var docTypeInfo))
        {
            throw new ArgumentException(nameof(docType));
        }

        return docTypeInfo;
    }
    
    #endregion


    /// <summary>
    /// Because the constructor is private, new types can be described only by adding entries here
    /// in the class. The editorPath argument is stored as given, with no null fallback.
    /// </summary>
    private DocumentTypeInfo(
        DocumentType docType, 
        VarKey docFactoryId,
        string tableName, 
        string[]? fileExtensions, 
        bool hasEditor,
        string editorPath)
    {
        DocType = docType;
        DocFactoryId = docFactoryId;
        TableName = tableName;
        // A null extension list becomes an empty array, so FileExtensions is never null.
        FileExtensions = fileExtensions ?? [];
        HasEditor = hasEditor;
        EditorPath = editorPath;
    }
}
