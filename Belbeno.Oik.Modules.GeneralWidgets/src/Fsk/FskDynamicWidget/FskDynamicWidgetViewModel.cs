/*
 * Two MEF-exported tile widgets, 1x1 and 2x2, show the server's connection state with a blinking
 * icon. While polling is active, each instance listens to two events: the app timers' blink event
 * toggles IsIconActive, and the server service's connection event sets IsServerOnline. Activation
 * also reads the current connection state once. Changing IsServerOnline announces the derived
 * IsIconAlert and rewrites the tooltip. The two classes share the same logic and differ only in
 * size, grid spans and registration data.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.Fsk.FskDynamicWidget
{
    #region 1x1

    /// <summary>
    /// Registration data for the small variant. OrderIx 3 places it after the two static FSK
    /// widgets (1 and 2) in group 16. NonShared gives every import its own instance, so each tile
    /// keeps its own subscriptions.
    /// </summary>
    [Widget(FactoryId = FactoryIds.FskDynamic1X1Widget,
        DocumentType = typeof(IFskDynamic1X1Widget),
        FactoryName = "ФСК аним. 1x1",
        OrderIx = 3,
        GroupId = 16)]
    [Export(typeof(IFskDynamic1X1Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FskDynamic1X1WidgetViewModel : LightDocument, IFskDynamic1X1Widget
    {
        #region Fields and properties

        /// <summary>
        /// Both services are injected once and are used only when polling is activated or
        /// deactivated.
        /// </summary>
        private readonly IAppTimers _appTimers;
        private readonly IServerService _serverService;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnLoginOnly;
        public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Double;

        private bool _isServerOnline;
        public bool IsServerOnline
        {
            get => _isServerOnline;
            set
            {
                // The guard stops repeated connection reports from raising notifications again or
                // rewriting the tooltip.
                if (_isServerOnline == value)
                    return;
                _isServerOnline = value;
                // IsIconAlert is computed from this value and has no setter, so its change must be
                // announced here by hand. The tooltip is refreshed before IsServerOnline itself is
                // announced.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIconAlert)));
                OnIsServerOnlineChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsServerOnline)));
            }
        }
        private bool _isIconActive;
        public bool IsIconActive
        {
            get => _isIconActive;
            set
            {
                if (_isIconActive == value)
                    return;
                _isIconActive = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIconActive)));
            }
        }

        /// <summary>
        /// True whenever the server is not online, including the initial unknown state before any
        /// report arrives.
        /// </summary>
        public bool IsIconAlert => !IsServerOnline;

        #endregion

        #region CTR/DTR

        [ImportingConstructor]
        public FskDynamic1X1WidgetViewModel(
            IAppTimers appTimers,
            IServerService serverService)
        {
            _appTimers = appTimers;
            _serverService = serverService;
            Width = 40;
            Height = 40;
            // The field already defaults to false, so this assignment hits the equality guard and
            // OnIsServerOnlineChanged does not run; the next line sets the unknown-state tooltip.
            // Example: if the first reported state is also false, the guard returns early again,
            // and the tooltip keeps the unknown text until the server has been online once.
            IsServerOnline = false;
            ToolTip = "Состояние сервера неизвестно";
        }


        #endregion

        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            // Subscribing before reading IsConnected means a change that fires after the
            // subscription is still delivered. The direct Update call then brings the widget to
            // the current state without waiting for the next change event.
            _appTimers.BlinkEvent.AddHandler(Blink);
            _serverService.IsConnectedChanged.AddHandler(Update);
            Update(_serverService.IsConnected);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            // Removes the same two handlers added on activation, so the widget stops blinking and
            // stops tracking the server while polling is off.
            _appTimers.BlinkEvent.RemoveHandler(Blink);
            _serverService.IsConnectedChanged.RemoveHandler(Update);
        }

        private void Blink(bool isPhaseOn)
        {
            // IsIconActive follows the blink phase, so the view can alternate the icon on each
            // tick. The setter's guard raises a notification only when the phase actually flips.
            IsIconActive = isPhaseOn;
        }

        private void Update(bool isServerOnline)
        {
            IsServerOnline = isServerOnline;
        }

        /// <summary>
        /// Called from the IsServerOnline setter after a real change and chooses between the online
        /// and offline tooltip. The unknown-state text set in the constructor is never restored
        /// here.
        /// </summary>
        public void OnIsServerOnlineChanged()
        {
            if(IsServerOnline)
                ToolTip = "Сервер онлайн";
            else
                ToolTip = "Сервер оффлайн";
        }
    }
    #endregion

    #region 2x2

    /// <summary>
    /// Same behaviour as the 1x1 variant; only the registration data, the size and the grid spans
    /// differ.
    /// </summary>
    [Widget(FactoryId = FactoryIds.FskDynamic2X2Widget,
        DocumentType = typeof(IFskDynamic2X2Widget),
        FactoryName = "ФСК аним. 2x2",
        OrderIx = 4,
        GroupId = 16)]
    [Export(typeof(IFskDynamic2X2Widget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FskDynamic2X2WidgetViewModel : LightDocument, IFskDynamic2X2Widget
    {
        #region Fields and properties

        private readonly IAppTimers _appTimers;
        private readonly IServerService _serverService;

        public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnLoginOnly;
        public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Double;

        private bool _isServerOnline;
        public bool IsServerOnline
        {
            get => _isServerOnline;
            set
            {
                if (_isServerOnline == value)
                    return;
                _isServerOnline = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIconAlert)));
                OnIsServerOnlineChanged();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsServerOnline)));
            }
        }
        private bool _isIconActive;
        public bool IsIconActive
        {
            get => _isIconActive;
            set
            {
                if (_isIconActive == value)
                    return;
                _isIconActive = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsIconActive)));
            }
        }

        public bool IsIconAlert => !IsServerOnline;

        #endregion

        #region CTR/DTR

        [ImportingConstructor]
        public FskDynamic2X2WidgetViewModel(
            IAppTimers appTimers,
            IServerService serverService)
        {
            _appTimers = appTimers;
            _serverService = serverService;
            // Twice the 1x1 tile in each direction: 80 by 80 pixels, spanning two columns and two
            // rows.
            Width = 80;
            Height = 80;
            ColSpan = 2;
            RowSpan = 2;
            // As in the 1x1 variant, this hits the equality guard, so only the next line sets the
            // tooltip.
            IsServerOnline = false;
            ToolTip = "Состояние сервера неизвестно";
        }


        #endregion

        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
        }

        protected override void OnPollingActivated(bool isFirst)
        {
            // Same subscribe-then-read order as the 1x1 variant, so the tile starts out showing
            // the current connection state.
            _appTimers.BlinkEvent.AddHandler(Blink);
            _serverService.IsConnectedChanged.AddHandler(Update);
            Update(_serverService.IsConnected);
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
            _appTimers.BlinkEvent.RemoveHandler(Blink);
            _serverService.IsConnectedChanged.RemoveHandler(Update);
        }

        private void Blink(bool isPhaseOn)
        {
            IsIconActive = isPhaseOn;
        }

        private void Update(bool isServerOnline)
        {
            IsServerOnline = isServerOnline;
        }

        public void OnIsServerOnlineChanged()
        {
            if (IsServerOnline)
                ToolTip = "Сервер онлайн";
            else
                ToolTip = "Сервер оффлайн";
        }
    }
    #endregion
}
