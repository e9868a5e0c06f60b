/*
 * Holds the colours and highlight modes for status and analog cells, copied from the application
 * settings DTO by an extension method. Properties are init-only, so a mapped instance stays fixed;
 * a new setting has to be added to both the class and the mapper.
 */
using System.Windows.Media;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.Documents.Models;

public class ExcelSettings
{
    // Статусы
    public SettingsExcelColorHighlightType UseExcelStatusColors { get; init; }
    public Color ColorExcelStatusOn { get; init; }
    public Color ColorExcelStatusOff { get; init; }
    public Color ColorExcelStatusUnreliable { get; init; }

    // Измерения
    public SettingsExcelColorHighlightType UseExcelAnalogColors { get; init; }
    public Color ColorExcelAnalogUnreliable { get; init; }
    public Color ColorExcelAnalogAlarmAlert { get; init; }
    public Color ColorExcelAnalogAlarmWarning { get; init; }
}

static class ExcelSettingMapperExtensions
{
    /// <summary>
    /// Copies each field one by one; any field left out here keeps its default value.
    /// </summary>
    public static ExcelSettings MapToExcelSettings(this AppBaseNs.DataServices.AppSettingsDto appSettings)
    {
        return new ExcelSettings
        {
            UseExcelStatusColors = appSettings.UseExcelStatusColors,
            ColorExcelStatusOn = appSettings.ColorExcelStatusOn,
            ColorExcelStatusOff = appSettings.ColorExcelStatusOff,
            ColorExcelStatusUnreliable = appSettings.ColorExcelStatusUnreliable,

            UseExcelAnalogColors = appSettings.UseExcelAnalogColors,
            ColorExcelAnalogUnreliable = appSettings.ColorExcelAnalogUnreliable,
            ColorExcelAnalogAlarmAlert = appSettings.ColorExcelAnalogAlarmAlert,
            ColorExcelAnalogAlarmWarning = appSettings.ColorExcelAnalogAlarmWarning
        };
    }
}
