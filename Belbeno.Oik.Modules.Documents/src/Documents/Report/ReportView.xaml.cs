/*
 * Defines flat report row types for status signals, analog values and placards, an AutoMapper
 * profile that fills them from the matching source objects, and a WPF report control. The profile
 * turns each source's display flags into one comma-joined string so a report field can show them
 * as text. When released, the control drops its report source and then clears the viewer history.
 * Its export-begin handler cancels the viewer's own export, renders the report itself, asks for a
 * file name, writes the bytes and reports the outcome in a toast.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using AppBaseNs.DataPresentation;
using AppBaseNs.InfrastructureNs;
using AutoMapper;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Reporting.Processing;
using Telerik.ReportViewer.Common;

namespace Belbeno.Oik.Modules.Documents.Documents.Report;

class ReportTmStatusDto
{
    public string TmAddr { get; set; }
    public int TmAddrCh { get; set; }
    public int TmAddrRtu { get; set; }
    public int TmAddrPoint { get; set; }
    public string Name { get; set; }
    public int Importance { get; set; }
    public int Status { get; set; }
    public TmFlags Flags { get; set; }
    public TmS2Flags S2Flags { get; set; }
    public DateTime? ChangeTime { get; set; }
    public string ValueToDisplay { get; set; }
    public string FlagsToDisplay { get; set; }
}

class ReportTmAnalogDto
{
    public string TmAddr { get; set; }
    public int TmAddrCh { get; set; }
    public int TmAddrRtu { get; set; }
    public int TmAddrPoint { get; set; }
    public string Name { get; set; }
    public string Unit { get; set; }
    public float Value { get; set; }
    public TmFlags Flags { get; set; }
    public DateTime? ChangeTime { get; set; }
    public string ValueToDisplay { get; set; }
    public string FlagsToDisplay { get; set; }
}

class ReportPlacardDto
{
    public Guid Id { get; set; }
    public DateTime CreatedTime { get; set; }
    public string Operator { get; set; }
    public int? Index { get; set; }
    public string Comment { get; set; }
    public string TypeName { get; set; }
    public string LocationScheme { get; set; }
    public string LocationObject { get; set; }
}

class DocumentItemMapProfile: Profile
{
    public DocumentItemMapProfile()
    {
        CreateMap<TmStatus, ReportTmStatusDto>()
            .ForMember(dest => dest.FlagsToDisplay, opt => opt.MapFrom(src => string.Join(",", src.FlagsToDisplay)));
        CreateMap<TmAnalog, ReportTmAnalogDto>()
            .ForMember(dest => dest.FlagsToDisplay, opt => opt.MapFrom(src => string.Join(",", src.FlagsToDisplay)));
        // Every member is mapped by matching name, with no custom rules.
        CreateMap<PlacardItem, ReportPlacardDto>();
    }
}

/// <summary>
/// Interaction logic for ReportView.xaml
/// </summary>
public partial class ReportView : UserControl, IReportView
{
    /// <inheritdoc />
    public ReportView()
    {
        InitializeComponent();
    }

    /// <inheritdoc />
    public void ReleaseManagedResources()
    {
        ReportViewer.ReportSource = null;
        ReportViewer.ClearHistory();
    }

    private async void ReportViewer_OnExportBegin(object sender, ExportBeginEventArgs e)
    {
        // Cancelling stops the viewer's own export, so only the rendering and saving below take
        // place.
        e.Cancel = true;
        // The handler returns to the viewer at this await, with Cancel already set, before the
        // rendering starts.
        await Task.Delay(100);

        var infrastructure = Infrastructure.Instance;

        try
        {
            // Rendering runs on the calling thread, using the format and device settings the user
            // chose.
            var result = new ReportProcessor().RenderReport(e.Format, ReportViewer.ReportSource, e.DeviceInfo);
            if (result.HasErrors)
            {
                // Only the first error is shown, and nothing is saved.
                infrastructure.ToastService.ShowError(sender, "Ошибка экспорта: " +  result.Errors[0].Message, true);
                return;
            }

            // If the user dismisses the dialog, nothing is written and no toast appears.
            if (infrastructure.TryGetSaveFileName(result.Extension, string.Empty, result.DocumentName, out var fileName, "Экспорт отчёта"))
            {
                File.WriteAllBytes(fileName, result.DocumentBytes);
                infrastructure.ToastService.Show(sender, "Экспорт отчёта выполнен", false);
            }
        }
        catch (Exception ex)
        {
            infrastructure.ToastService.ShowError(sender, $"Системная ошибка экспорта: {ex.Message}", true);
        }
    }
}
