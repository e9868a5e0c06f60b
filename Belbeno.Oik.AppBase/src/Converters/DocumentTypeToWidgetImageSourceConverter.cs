/*
 * Maps a DocumentType to the bitmap shown on its widget, as a one-way WPF value converter. Convert
 * works the same way as the tab-icon converter: it checks the input type, picks a widget bitmap
 * from BitmapImages through a switch, and returns DependencyProperty.UnsetValue when nothing
 * matches.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using AppBaseNs.DataServices;
using AppBaseNs.Resources;

namespace AppBaseNs.Converters;

public class DocumentTypeToWidgetImageSourceConverter : IValueConverter
{
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        // Non-DocumentType input, null included, gives UnsetValue, so the binding uses its
        // fallback.
        if (value is not DocumentType docType)
            return DependencyProperty.UnsetValue;

        var image = GetImageByDocType(docType);
        return image ?? DependencyProperty.UnsetValue;
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static System.Windows.Media.Imaging.BitmapImage GetImageByDocType(DocumentType docType)
    {
        switch (docType)
        {
            case DocumentType.Undefined:
                return BitmapImages.WidgetDocumentCatalog;
            case DocumentType.Scheme:
                return BitmapImages.WidgetScheme;
            // The deprecated and preview CIM schemes both use the ordinary scheme widget image.
            case DocumentType.CimSchemeDeprecated:
            case DocumentType.CimSchemePreview:
                return BitmapImages.WidgetScheme;
            case DocumentType.Svg:
                return BitmapImages.WidgetSvg;
            case DocumentType.Pdf:
                return BitmapImages.WidgetPdf;
            case DocumentType.Report:
                return BitmapImages.WidgetReport;
            case DocumentType.ExcelDashboard:
                return BitmapImages.WidgetExcelDashboard;
            case DocumentType.WebDashboard:
                return BitmapImages.WidgetWebDashboard;
            // Switch forms borrow the report widget image.
            case DocumentType.SwitchForm:
                return BitmapImages.WidgetReport;
            // WordDashboard has no case in this switch, so it ends up here and shows no widget
            // image.
            default:
                return null;
        }
    }
}
