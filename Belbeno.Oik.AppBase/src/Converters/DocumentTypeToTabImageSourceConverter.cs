/*
 * Turns a DocumentType bound from XAML into the icon for its document tab, as a one-way WPF value
 * converter. Convert checks the input type, picks a bitmap from BitmapImages through a switch, and
 * returns DependencyProperty.UnsetValue when no icon applies, so the binding falls back to its
 * FallbackValue or the property default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using AppBaseNs.DataServices;
using AppBaseNs.Resources;

namespace AppBaseNs.Converters;

public class DocumentTypeToTabImageSourceConverter : IValueConverter
{
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        CultureInfo culture)
    {
        // Any input that is not a DocumentType, null included, yields UnsetValue instead of
        // throwing.
        if (value is not DocumentType docType)
            return DependencyProperty.UnsetValue;

        var image = GetImageByDocType(docType);
        // Enum values the switch does not list come back as null and are turned into UnsetValue
        // here.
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
                return BitmapImages.TabDocumentCatalog;
            case DocumentType.Scheme:
                return BitmapImages.TabScheme;
            // Both CIM scheme variants share the plain scheme icon.
            case DocumentType.CimSchemeDeprecated:
            case DocumentType.CimSchemePreview:
                return BitmapImages.TabScheme;
            case DocumentType.Svg:
                return BitmapImages.TabSvg;
            case DocumentType.Pdf:
                return BitmapImages.TabPdf;
            case DocumentType.Report:
                return BitmapImages.TabReport;
            case DocumentType.ExcelDashboard:
                return BitmapImages.TabExcelDashboard;
            case DocumentType.WebDashboard:
                return BitmapImages.TabWebDashboard;
            case DocumentType.WordDashboard:
                return BitmapImages.TabWordDashboard;
            // Switch forms have no icon of their own and reuse the report icon.
            case DocumentType.SwitchForm:
                return BitmapImages.TabReport;
            // Any value added to DocumentType later lands here until it gets its own case.
            default:
                return null;
        }
    }
}
