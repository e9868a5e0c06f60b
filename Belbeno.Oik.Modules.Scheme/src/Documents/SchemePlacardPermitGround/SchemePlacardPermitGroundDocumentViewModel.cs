/*
 * Backs a dialog that collects a placard scale, a placard position and an optional TM status
 * address, then closes with a true or false result. Both option lists are built once in the
 * constructor, which preselects the entry whose scale equals 1 and the Left position. Each input
 * setter raises change notification for CanPermitPlacard as well as for itself, so a bound permit
 * action re-evaluates whenever any input changes. PermitPlacard and Cancel end the dialog through
 * TryClose with true or false respectively.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardPermitGround;

[Export(typeof(ISchemePlacardPermitGroundDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemePlacardPermitGroundDocumentViewModel : Document, ISchemePlacardPermitGroundDocument
{
    private SchemePlacardScale? _placardScaleSelected;
    private SchemePlacardPosition? _placardPositionSelected;
    private string? _tmAddrString;
    
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.PlacardControl;
    
    public IObservableCollection<SchemePlacardScale> PlacardScales { get; }
    public SchemePlacardScale? PlacardScaleSelected
    {
        get => _placardScaleSelected;
        set
        {
            if (Equals(_placardScaleSelected, value))
                return;

            _placardScaleSelected = value;
            OnPropertyChanged(nameof(CanPermitPlacard));
            OnPropertyChanged();
        }
    }
    
    public IObservableCollection<SchemePlacardPosition> PlacardPositions { get; }
    public SchemePlacardPosition? PlacardPositionSelected
    {
        get => _placardPositionSelected;
        set
        {
            if (Equals(_placardPositionSelected, value))
                return;

            _placardPositionSelected = value;
            OnPropertyChanged(nameof(CanPermitPlacard));
            OnPropertyChanged();
        }
    }
    
    public string? TmAddrString
    {
        get => _tmAddrString;
        set
        {
            if (string.Equals(_tmAddrString, value, StringComparison.Ordinal))
                return;

            _tmAddrString = value;
            OnPropertyChanged(nameof(CanPermitPlacard));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// An address passes when it is null, empty or whitespace, or when TmAddr.TryParse accepts it
    /// as a Status address; text that fails that parse disables the permit even if both selections
    /// are set.
    /// </summary>
    public bool CanPermitPlacard => PlacardScaleSelected is not null && PlacardPositionSelected is not null && (TmAddr.TryParse(TmAddrString, out _, TmType.Status) || string.IsNullOrWhiteSpace(TmAddrString));
    
    [ImportingConstructor]
    public SchemePlacardPermitGroundDocumentViewModel()
    {
        PlacardScales = new BindableCollection<SchemePlacardScale>(SchemePlacardScale.CreateCollection());
        // SingleOrDefault yields null if no scale equals 1, which leaves CanPermitPlacard false
        // until the user picks one, and throws if more than one does.
        PlacardScaleSelected = PlacardScales.SingleOrDefault(s => s.Scale.Equals(1));

        PlacardPositions = new BindableCollection<SchemePlacardPosition>(SchemePlacardPosition.CreateCollection());
        PlacardPositionSelected = PlacardPositions.SingleOrDefault(s => s.Position == TmPlacardPosition.Left);
    }

    /// <summary>
    /// Replaces whatever address was typed with the clipboard text, so the same setter
    /// notifications and validation apply to pasted input.
    /// </summary>
    public void PasteTmAddrStringFromClipboard() => TmAddrString = Clipboard.GetText();

    public void PermitPlacard()
    {
        // Does nothing while either selection is missing; the address is not checked again here.
        if (PlacardScaleSelected is null || PlacardPositionSelected is null)
            return;
            
        TryClose(true);
    }

    public void Cancel() => TryClose(false);
}
