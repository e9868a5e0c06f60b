/*
 * One-way WPF value converter that turns an OperjRecordStatus into a single-character string for
 * display. Each listed status gets its own character. Unlisted statuses and non-status values
 * share one fallback character, and ConvertBack throws.
 */
using System.Globalization;
using System.Windows.Data;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj;

public class StatusToGlyphConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is OperjRecordStatus status)
        {
            return status switch
            {
                OperjRecordStatus.Active => "\uE61A",
                OperjRecordStatus.Inactive => "\uE612",
                OperjRecordStatus.Deprecated => "\uE60C",
                _ => "\uE607"
            };
        }

        // Null, or a value of any other type, gets the same fallback as an unlisted status.
        return "\uE607";
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
