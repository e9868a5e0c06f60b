/*
 * Backs a scheme dialog that shows one integral (accumulated) telemetry value together with the
 * names of its channel and RTU. SetOwner stores the owning scheme document and copies three
 * display toggles from the user settings. SetInput stores the value, and Prepare then resolves the
 * names through the data API. SetInput must run before Prepare, because Prepare dereferences
 * TmAccum without a null check. Both setters return this, so calls can be chained.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmAccum;

using System.ComponentModel.Composition;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;

using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;


[RegularDocumentAttribute(
    FactoryId = 107,
    DocumentType = typeof(ISchemeTmAccumDocument),
    FactoryName = "Интегральное измерение на схеме")]
[Export(typeof(ISchemeTmAccumDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeTmAccumDocumentViewModel : Document, ISchemeTmAccumDocument
{
    private readonly IInfrastructure _infr;
    private readonly IOikDataApi _api;
    private ISchemeSvgDocument? _owner;
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;

    public TmAccum? TmAccum
    {
        get;
        private set
        {
            // Each setter raises a change notification only when the stored value actually
            // changes, which keeps the bound view from refreshing when nothing changed.
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public string? TmChannelName
    {
        get;
        private set
        {
            // string.Equals with two arguments treats two nulls as equal, so clearing an already
            // null name does not notify.
            if (string.Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public string? TmRtuName
    {
        get;
        private set
        {
            if (string.Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool IsTmAddrVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool IsTmChangeTimeVisible
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    public bool IsTmValueFlagsCompactForm
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// This value is read once from the application settings in the constructor and stays fixed for
    /// the document's lifetime.
    /// </summary>
    public bool UseSchemeBoldValues { get; }

    [ImportingConstructor]
    public SchemeTmAccumDocumentViewModel(IInfrastructure infr, IOikDataApi api)
    {
        _infr = infr;
        _api = api;
        UseSchemeBoldValues = _infr.DataContext.GetAppSettings().UseSchemeBoldValues;
    }

    public ISchemeTmAccumDocument SetOwner(ISchemeSvgDocument owner)
    {
        _owner = owner;
        // The display toggles are copied when SetOwner runs, so later changes to the user settings
        // do not reach an open document.
        var userSettings = _infr.DataContext.GetUserSettings();
        IsTmAddrVisible = userSettings.IsSchemeTmAddrVisible;
        IsTmChangeTimeVisible = userSettings.IsSchemeTmChangeTimeVisible;
        IsTmValueFlagsCompactForm = userSettings.IsSchemeTmValueFlagsCompactForm;

        return this;
    }

    public ISchemeTmAccumDocument SetInput(TmAccum accum)
    {
        TmAccum = accum;
        return this;
    }

    public async Task Prepare()
    {
        // Only the channel and RTU parts of the address tuple are used, and the third part is
        // discarded.
        var (ch, rtu, _) = TmAccum!.TmAddr.GetTuple();
        // The two lookups run one after the other, so TmChannelName is already set while the RTU
        // name is still pending.
        TmChannelName = await _api.GetChannelName(ch);
        TmRtuName = await _api.GetRtuName(ch, rtu);
    }
}
