/*
 * Lets the user drill down from a channel to a device (RTU) and then to the list of one point
 * kind: statuses, analogs or accums. Each level is fetched from IOikDataApi into bindable
 * collections, and each load clears its list before awaiting the reply. The selection setters and
 * the three mutually exclusive kind flags each recompute the integer State, which tells which
 * level is current. Changing the channel or device does not load anything by itself, so LoadRtus
 * or LoadTags must be called after the selection changes. Per-tag actions open a scheme, copy the
 * tag, or run a custom command that a caller defines.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core.Commands;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;


// ReSharper disable once CheckNamespace
namespace AppBaseNs.UiServices;

// экран работы с ТИТегами
public class TmTagsScreen : InnerScreen
{
    /// <summary>
    /// Taken once in the constructor from Infr.Shell and the IoC container, and never replaced.
    /// </summary>
    private readonly IShell _shell;
    private readonly IOikDataApi _api;
    private readonly IAppClipboard _appClipboard;


    /// <summary>
    /// These two selections are the drill-down position; a null channel means the channel list is
    /// current.
    /// </summary>
    private TmChannel _selectedChannel;
    private TmRtu _selectedRtu;

    /// <summary>
    /// The setters keep at most one of these flags true. All three can be false if the checked one
    /// is unchecked directly.
    /// </summary>
    private bool _isStatusesChecked;
    private bool _isAnalogsChecked;
    private bool _isAccumsChecked;

    private int _state;


    public bool IsTmAddrVisible { get; }
    public bool IsTagValueVisible { get; }


    public TmaType RestrictToTmaType { get; private set; }


    public IObservableCollection<TmChannel> Channels { get; } = new BindableCollection<TmChannel>();

    public TmChannel SelectedChannel
    {
        get => _selectedChannel;
        set
        {
            // Assigning the same value returns early, so State is not recalculated and no change
            // is raised.
            if (value == _selectedChannel)
            {
                return;
            }
            _selectedChannel = value;

            CalculateState();
            // Ordering matters: state is recalculated before the property change is raised.
            NotifyOfPropertyChange("SelectedChannel");
        }
    }

    public IObservableCollection<TmRtu> Rtus { get; } = new BindableCollection<TmRtu>();

    public TmRtu SelectedRtu
    {
        get => _selectedRtu;
        set
        {
            if (value == _selectedRtu)
            {
                return;
            }
            _selectedRtu = value;

            CalculateState();
            NotifyOfPropertyChange("SelectedRtu");
        }
    }

    public bool IsStatusesChecked
    {
        get => _isStatusesChecked;
        set
        {
            if (value == _isStatusesChecked)
            {
                return;
            }
            _isStatusesChecked = value;

            // The three point kinds are exclusive; checking one unchecks the others and reloads
            // the list, while unchecking only updates state.
            if (value)
            {
                // The new flag is stored before the others are cleared. Their nested setters
                // therefore already see it and compute the final State. Example: checking analogs
                // while statuses is checked sets statuses false inside this call, and that nested
                // call computes State 3.
                IsAnalogsChecked = false;
                IsAccumsChecked  = false;

                // LoadTags is async void, so it returns at its first await and CalculateState runs
                // before the data arrives.
                LoadTags();
            }

            CalculateState();
            NotifyOfPropertyChange("IsStatusesChecked");
        }
    }

    public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();

    public bool IsAnalogsChecked
    {
        get => _isAnalogsChecked;
        set
        {
            if (value == _isAnalogsChecked)
            {
                return;
            }
            _isAnalogsChecked = value;

            if (value)
            {
                IsStatusesChecked = false;
                IsAccumsChecked   = false;

                LoadTags();
            }

            CalculateState();
            NotifyOfPropertyChange("IsAnalogsChecked");
        }
    }

    public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();

    public bool IsAccumsChecked
    {
        get => _isAccumsChecked;
        set
        {
            if (value == _isAccumsChecked)
            {
                return;
            }
            _isAccumsChecked = value;

            if (value)
            {
                IsStatusesChecked = false;
                IsAnalogsChecked  = false;

                LoadTags();
            }

            CalculateState();
            NotifyOfPropertyChange("IsAccumsChecked");
        }
    }

    public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

    public int State
    {
        get => _state;
        // Only CalculateState assigns this, through SetPropertyValue.
        private set => SetPropertyValue(ref _state, value);
    }

    /// <summary>
    /// 0 no channel, 1 no device, 2 statuses, 3 measurements, 4 counters, 10 device chosen with no
    /// kind checked.
    /// </summary>
    private void CalculateState()
    {
        // The order of the checks sets precedence. A channel with no device gives 1 even when
        // statuses is checked, and a missing channel gives 0 whatever else is set.
        if (_selectedChannel == null)
        {
            State = 0;
            return;
        }

        if (_selectedRtu == null)
        {
            State = 1;
            return;
        }

        if (_isStatusesChecked)
        {
            State = 2;
            return;
        }

        if (_isAnalogsChecked)
        {
            State = 3;
            return;
        }

        if (_isAccumsChecked)
        {
            State = 4;
            return;
        }

        // 10 is reached only when a device is chosen and all three kind flags are false.
        State = 10;
    }

    public void GoToChannelList()
    {
        // The device selection is kept, but State still becomes 0 because the channel is checked
        // first.
        SelectedChannel = null;
    }

    public void GoToRtuList()
    {
        // The tag collections are not cleared here; only State drops back to 1, or to 0 if no
        // channel is set.
        SelectedRtu = null;
    }

    public ICommand UpdateCommand { get; }

    public ICommand CustomCommand { get; private set; }

    public string CustomCommandTooltip { get; private set; }

    /// <summary>
    /// This is computed from CustomCommand on each read, so it stays Collapsed until
    /// DefineCustomCommand is called.
    /// </summary>
    public Visibility CustomCommandVisibility => CustomCommand == null ? Visibility.Collapsed : Visibility.Visible;


    protected TmTagsScreenView View => base.View as TmTagsScreenView;


    /// <summary>
    /// By default the address type is TmaType.Unknown and the tag value is hidden.
    /// </summary>
    public TmTagsScreen(TmaType restrictToTmaType = TmaType.Unknown, bool isTagValueVisible = false)
    {
        _shell        = Infr.Shell;
        _api          = IoC.Get<IOikDataApi>();
        _appClipboard = IoC.Get<IAppClipboard>();

        OverrideViewType(typeof(TmTagsScreenView));

        // Set in the constructor so statuses are the default kind; no device is selected yet, so
        // LoadTags only clears the lists.
        IsStatusesChecked = true;

        // The address column setting is read from the user settings only once, at construction.
        IsTmAddrVisible    = Infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;
        IsTagValueVisible  = isTagValueVisible;
        RestrictToTmaType  = restrictToTmaType;

        // The command parameter is ignored, and the update runs without being awaited.
        UpdateCommand = new RelayCommand(_ => UpdateTagsValues());
    }


    public void DefineCustomCommand(string tooltip, Action<TmTag> execute, Predicate<TmTag> canExecute = null)
    {
        // This is the untyped form; it forwards to the generic overload with T fixed to TmTag.
        DefineCustomCommand<TmTag>(tooltip, execute, canExecute);
    }

    public void DefineCustomCommand<T>(string tooltip, Action<T> execute, Predicate<T> canExecute = null) where T : TmTag
    {
        // Each call replaces the command and tooltip set by any earlier call.
        CustomCommand = this.CreateCommand(execute, canExecute);
        CustomCommandTooltip = tooltip;
    }


    protected override void OnViewLoaded(object view)
    {
        // When the view is not a TmTagsScreenView, the cast yields null and nothing is passed on.
        View?.OnModelLoaded(this);
    }


    public async Task Initialize()
    {
        try
        {
            // Only the channel level is loaded here; devices and tags wait for their own load
            // calls.
            await LoadChannels();
        }
        catch (Exception ex)
        {
            // The error is shown to the user and still thrown to the caller.
            Infr.ToastService.Show(View, ex.Message, false);
            throw;
        }
    }

    private ICommand CreateCommand<T>(Action<T> execute, Predicate<T> canExecute) where T : TmTag
    {
        return RelayCommand.Create(execute, canExecute);
    }

    public async Task LoadChannels()
    {
        // The list stays empty while the request runs, and a null reply leaves it empty.
        Channels.Clear();

        var channels = await _api.GetTmTreeChannels(PreferApi.Auto);

        Channels.AddRange(channels ?? Array.Empty<TmChannel>());
    }

    /// <summary>
    /// Async void: errors are not seen by callers, and a slow reply can land after the selection
    /// changed.
    /// </summary>
    public async void LoadRtus()
    {
        // The list is cleared before the null check, so a missing channel still leaves an empty
        // device list.
        Rtus.Clear();

        if (SelectedChannel == null)
        {
            return;
        }

        var rtus = await _api.GetTmTreeRtus(SelectedChannel.ChannelId, PreferApi.Auto);

        Rtus.AddRange(rtus ?? Array.Empty<TmRtu>());
    }

    public async void LoadTags()
    {
        // All three lists are cleared so only the checked kind shows data.
        Statuses.Clear();
        Analogs.Clear();
        Accums.Clear();

        // With no device selected, the call only clears the lists.
        if (SelectedRtu == null)
        {
            return;
        }

        try
        {
            // Only the checked kind is fetched; if no kind is checked, all three lists stay empty.
            if (IsStatusesChecked)
            {
                var statuses = await _api.GetTmTreeStatuses(SelectedRtu.ChannelId, SelectedRtu.RtuId, PreferApi.Auto);
                Statuses.AddRange(statuses ?? Array.Empty<TmStatus>());
            }
            else if (IsAnalogsChecked)
            {
                var analogs = await _api.GetTmTreeAnalogs(SelectedRtu.ChannelId, SelectedRtu.RtuId, PreferApi.Auto);
                Analogs.AddRange(analogs ?? Array.Empty<TmAnalog>());
            }
            else if (IsAccumsChecked)
            {
                var accums = await _api.GetTmTreeAccums(SelectedRtu.ChannelId, SelectedRtu.RtuId, PreferApi.Auto);
                Accums.AddRange(accums ?? Array.Empty<TmAccum>());
            }
        }
        catch (Exception ex)
        {
            // Here the error is shown and swallowed, whereas Initialize shows it and rethrows.
            Infr.ToastService.Show(View, ex.Message, false);
        }
    }

    /// <summary>
    /// Values of the points already loaded are refreshed in place; nothing is reloaded.
    /// </summary>
    public async void UpdateTagsValues()
    {
        // When no kind is checked, nothing is updated. ToList passes the current items as a new
        // list.
        if (IsStatusesChecked)
        {
            await _api.UpdateStatuses(Statuses.ToList(), PreferApi.Auto);
        }
        else if (IsAnalogsChecked)
        {
            await _api.UpdateAnalogs(Analogs.ToList(),   PreferApi.Auto);
        }
        else if (IsAccumsChecked)
        {
            await _api.UpdateAccums(Accums.ToList(),     PreferApi.Auto);
        }
    }


    public async void OpenScheme(TmTag tmTag)
    {
        // The scheme opens in a new tab, located by the tag's address.
        await _shell.OpenScheme(DocumentOpenOptions.NewTab(), tmTag.TmAddr);
    }

    public void CopyToClipboard(TmTag tmTag)
    {
        // The address goes to the system clipboard and the tag to the app clipboard, which feeds
        // the editor's history menu.
        Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
        _appClipboard.TmTag = tmTag;
    }
}
