/*
 * Base class for a widget screen. It keeps layout state (size, spans, margin, alignment and canvas
 * offsets) and raises change notifications for it, and it sets IsModified when canvas offsets,
 * DocId, the context-resources index or a configuration change. Saving goes through the nested
 * Serializer, which writes root attributes chosen by DocumentRole and then a configs element.
 * Loading comes back through LoaderAdapter into FillDataByLoader, which reads the same attribute
 * names and resets configuration providers by key. Activation and view loading ask the polling
 * state machine to start, deactivation suspends or stops it, and closing ends in FinalDispose. The
 * widget is also its own ICommand, and every execution passes through ExecuteImpl's
 * once-per-mouse-press guard.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Tin.Core;
using Tin.Core.Commands;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppBaseNs.Ui.Widgets.SettingsScreens;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.IO;
using AppBaseNs.InfrastructureNs;
using System.Linq;
using AppBaseNs.Resources;
using System.Xml;
using System.Globalization;
using System.Xml.Linq;
using Serilog.Events;

namespace AppBaseNs.ShellServices
{
	/// <summary>
	/// Subclasses are meant to override the virtual hooks (ExecuteCoreMain, OnPollingActivated,
	/// FillDataByLoaderOnRootAttribute, CreateSerializer and the others) and leave the public entry
	/// points alone. Those entry points hold the guards and the call order that the rest of the
	/// class relies on.
	/// </summary>
	public abstract class LightDocument : SyncScreen, ILightDocument, IWidget, IDocumentBase, IHaveStates, IAutoDiscover, ICommand, ICellDocument, IOverlayDocument, IHaveContextResources, ITileDocument, ILightDocumentInternal, IDocumentBaseInternal, IViewLocatorAssistant, IInnerScreen, INotifyPropertyChanged
	{
		#region Ctor

		/// <summary>
		/// The infrastructure is resolved from the IoC container, so an IInfrastructureInternal
		/// must be registered before any widget is built. The extension gets this instance, and
		/// OnBaseCreated is a virtual call made from the base constructor. An override therefore
		/// runs before the derived constructor body has run.
		/// </summary>
		protected LightDocument()
		{
			_infr = IoC.Get<IInfrastructureInternal>();
			Extension = _infr.CreateWidgetExtension(this);
			PotentialDocumentRoles = DocumentRoles.Widgets;
			OnBaseCreated();
		}

		/// <summary>
		/// The default resets Width and Height to NaN without notifications, because nothing is
		/// bound to the widget yet while the constructor runs.
		/// </summary>
		protected virtual void OnBaseCreated()
		{
			SetDefaultSize(false);
		}

		#endregion

		#region infr

		/// <summary>
		/// Kept as the internal interface for CreateWidgetExtension, WorkspaceSingletonManager and
		/// Shell, but exposed publicly only as IInfrastructure.
		/// </summary>
		private readonly IInfrastructureInternal _infr;
		public IInfrastructure Infrastructure { get { return _infr; } }
		protected IWorkspaceSingletonManager WorkspaceSingletonManager => _infr.WorkspaceSingletonManager;

		#endregion

		#region Extension

		/// <summary>
		/// Created once in the constructor for this widget and never replaced.
		/// </summary>
		protected AppBaseNs.Ui.Widgets.WidgetExtensionBase Extension { get; }

		#endregion

		#region PotentialDocumentRoles

		/// <summary>
		/// The constructor sets this to DocumentRoles.Widgets, and callers may change it
		/// afterwards.
		/// </summary>
		public DocumentRoles PotentialDocumentRoles { get; set; }

		#endregion

		#region InDisposing

		/// <summary>
		/// Set to true in OnDeactivate when closing, before base deactivation runs, and again in
		/// FinalDispose.
		/// </summary>
		public bool InDisposing { get; protected set; }

		#endregion

		#region IsDesignMode

		public bool IsDesignMode { get; set; }

		#endregion

		#region IsModified

		/// <summary>
		/// Set to true by the canvas-offset setters, the DocId setter, changes to the
		/// context-resources index and configuration edits. No member shown here sets it back to
		/// false.
		/// </summary>
		public bool IsModified { get; set; }

		#endregion

		#region IsExists

		public bool IsExists { get; set; }

		#endregion

		#region LinkType

		private WidgetLinkType _linkType;
		public WidgetLinkType LinkType
		{
			get { return _linkType; }
			set { this.SetPropertyValue(ref _linkType, value); }
		}

		#endregion

		#region SavedLinkType

		/// <summary>
		/// A snapshot of LinkType taken by MarkAsExists. It does not follow later LinkType changes.
		/// </summary>
		public WidgetLinkType SavedLinkType { get; set; }

		#endregion

		#region MarkAsExists()

		/// <summary>
		/// Marks the widget as existing and copies the current LinkType into SavedLinkType, so the
		/// two can be compared later to see whether the link type changed since this call.
		/// </summary>
		public void MarkAsExists()
		{
			IsExists = true;
			SavedLinkType = LinkType;
		}

		#endregion

		#region PropertyNames

		#region Visible

		private bool _visible = true;
		public bool Visible
		{
			get { return _visible; }
			set
			{
				// The equality check skips the notification when the value does not change, so
				// bindings do not react to repeated assignments.
				if (_visible.Equals(value))
					return;

				_visible = value;
				NotifyOfPropertyChange();
			}
		}

		#endregion

		#region IsSelected

		private bool _isSelected;
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected.Equals(value))
					return;

				_isSelected = value;
				NotifyOfPropertyChange();
			}
		}

		#endregion

		#region TileType

		/// <summary>
		/// The default is the enum's zero value. Tile widgets override this to choose their tile
		/// size.
		/// </summary>
		public virtual Telerik.Windows.Controls.TileType TileType { get { return default(Telerik.Windows.Controls.TileType); } }

		#endregion

		#region RowSpan

		private int _rowSpan = 1;
		public int RowSpan
		{
			get { return _rowSpan; }
			set
			{
				// Values below 1 are clamped. Setting 0 or -3 stores 1, and if the span is already
				// 1 no notification is raised.
				if (value < 1)
					value = 1;

				if (_rowSpan.Equals(value))
					return;

				_rowSpan = value;
				NotifyOfPropertyChange();
			}
		}

		#endregion

		#region ColSpan

		private int _colSpan = 1;
		public int ColSpan
		{
			get { return _colSpan; }
			set
			{
				// Clamped the same way as RowSpan, so a saved "ColSpan" of 0 loads back as 1.
				if (value < 1)
					value = 1;

				if (_colSpan.Equals(value))
					return;

				_colSpan = value;
				NotifyOfPropertyChange();
			}
		}

		#endregion

		#region Margin

		private Thickness _margin = new Thickness(0, 0, 0, 0);
		public Thickness Margin
		{
			get { return _margin; }
			set
			{
				if (_margin.Equals(value))
					return;

				_margin = value;
				NotifyOfPropertyChange();
			}
		}

		#endregion

		#region BorderThickness

		private double _borderThickness = 1;
		public double BorderThickness
		{
			get { return _borderThickness; }
			set
			{
				if (_borderThickness.Equals(value))
					return;

				_borderThickness = value;
				NotifyOfPropertyChange();
			}
		}

		#endregion

		#region ToolTip

		private string _toolTip;
		public string ToolTip
		{
			get { return _toolTip; }
			set { this.SetPropertyValue(ref _toolTip, value); }
		}

		#endregion

		#region Cursor

		/// <summary>
		/// Null means no widget-specific cursor. Subclasses override it to supply one.
		/// </summary>
		public virtual Cursor Cursor { get { return null; } }

		#endregion

		#region Size

		/// <summary>
		/// The getter builds a new Size from the two backing fields. The setter compares each
		/// dimension separately, raises Width and/or Height for the ones that changed, and raises
		/// Size once only if at least one changed. double.Equals treats NaN as equal to NaN, so
		/// assigning (NaN, NaN) over the default size raises nothing.
		/// </summary>
		public Size Size
		{
			get { return new Size(_width, _height); }
			set
			{
				bool isChanged = false;

				if (!_width.Equals(value.Width))
				{
					isChanged = true;
					_width = value.Width;
					NotifyOfPropertyChange(() => Width);
				}

				if (!_height.Equals(value.Height))
				{
					isChanged = true;
					_height = value.Height;
					NotifyOfPropertyChange(() => Height);
				}

				if (isChanged)
				{
					NotifyOfPropertyChange(() => Size);
				}
			}
		}

		#endregion

		#region Width

		/// <summary>
		/// NaN is the default. The canvas helpers below treat a NaN width as 0 when they do
		/// arithmetic with it.
		/// </summary>
		private double _width = Double.NaN;
		public double Width
		{
			get { return _width; }
			set
			{
				if (_width.Equals(value))
					return;

				_width = value;
				// Size is derived from the width and height fields, so a change to Width must also
				// announce Size.
				NotifyOfPropertyChange(() => Width);
				NotifyOfPropertyChange(() => Size);
			}
		}

		#endregion

		#region Height

		private double _height = Double.NaN;
		public double Height
		{
			get { return _height; }
			set
			{
				if (_height.Equals(value))
					return;

				_height = value;
				NotifyOfPropertyChange(() => Height);
				NotifyOfPropertyChange(() => Size);
			}
		}

		#endregion

		#region CanvasLeft

		/// <summary>
		/// NaN means "not anchored on this side". GetCanvasOffset decides from which pair members
		/// are NaN which corner the widget is anchored to. Unlike the layout properties above, each
		/// canvas offset is persisted, so a real change sets IsModified.
		/// </summary>
		private double _canvasLeft = Double.NaN;
		public double CanvasLeft
		{
			get { return _canvasLeft; }
			set
			{
				if (_canvasLeft.Equals(value))
					return;

				_canvasLeft = value;
				NotifyOfPropertyChange(() => CanvasLeft);
				// IsModified is set only after a real change, because an equal value returns early
				// above.
				IsModified = true;
			}
		}

		#endregion

		#region CanvasRight

		private double _canvasRight = Double.NaN;
		public double CanvasRight
		{
			get { return _canvasRight; }
			set
			{
				if (_canvasRight.Equals(value))
					return;

				_canvasRight = value;
				NotifyOfPropertyChange(() => CanvasRight);
				IsModified = true;
			}
		}

		#endregion

		#region CanvasTop

		private double _canvasTop = Double.NaN;
		public double CanvasTop
		{
			get { return _canvasTop; }
			set
			{
				if (_canvasTop.Equals(value))
					return;

				_canvasTop = value;
				NotifyOfPropertyChange(() => CanvasTop);
				IsModified = true;
			}
		}

		#endregion

		#region CanvasBottom

		private double _canvasBottom = Double.NaN;
		public double CanvasBottom
		{
			get { return _canvasBottom; }
			set
			{
				if (_canvasBottom.Equals(value))
					return;

				_canvasBottom = value;
				NotifyOfPropertyChange(() => CanvasBottom);
				IsModified = true;
			}
		}

		#endregion

		#region HorizontalAlignment

		private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
		public HorizontalAlignment HorizontalAlignment
		{
			get { return _horizontalAlignment; }
			set
			{
				if (_horizontalAlignment.Equals(value))
					return;

				_horizontalAlignment = value;
				NotifyOfPropertyChange(() => HorizontalAlignment);
			}
		}

		#endregion

		#region VerticalAlignment

		private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;
		public VerticalAlignment VerticalAlignment
		{
			get { return _verticalAlignment; }
			set
			{
				if (_verticalAlignment.Equals(value))
					return;

				_verticalAlignment = value;
				NotifyOfPropertyChange(() => VerticalAlignment);
			}
		}

		#endregion

		#region RuntimeId

		/// <summary>
		/// Assigned once per instance when it is constructed. It identifies the widget in the
		/// polling and view-load log lines.
		/// </summary>
		public int RuntimeId { get; } = GlobalUtil.NextRuntimeId();

		#endregion

		#endregion

		#region Events

		/// <summary>
		/// An event collection that exists from construction. Nothing in this class raises it, so
		/// it depends on external code.
		/// </summary>
		public EventHandlerCollection DesignRefreshEvent { get; } = new EventHandlerCollection();

		#endregion

		#region SetDefaultSize()

		/// <summary>
		/// Writes the fields directly, so nothing is raised unless notify is true. The constructor
		/// reaches this through OnBaseCreated with notify set to false.
		/// </summary>
		public virtual void SetDefaultSize(bool notify)
		{
			_width = Double.NaN;
			_height = Double.NaN;

			if (!notify)
				return;

			NotifyOfPropertyChange(() => Width);
			NotifyOfPropertyChange(() => Height);
			NotifyOfPropertyChange(() => Size);
		}

		#endregion

		#region SetAutoSize()

		/// <summary>
		/// Does the same NaN reset as SetDefaultSize but is not virtual, so overrides of
		/// SetDefaultSize do not change what this method does.
		/// </summary>
		public void SetAutoSize(bool notify)
		{
			_width = Double.NaN;
			_height = Double.NaN;

			if (!notify)
				return;

			NotifyOfPropertyChange(() => Width);
			NotifyOfPropertyChange(() => Height);
			NotifyOfPropertyChange(() => Size);
		}

		#endregion

		#region OnActivate / OnDeactivate

		/// <summary>
		/// Runs after base activation and queues a Started request asynchronously. The request
		/// takes effect only if the widget is still active and its view is loaded when the queued
		/// call runs on the UI thread.
		/// </summary>
		protected override void OnActivate()
		{
			base.OnActivate();
			TryChangePollingState(PollingState.Started, false);
		}

		/// <summary>
		/// InDisposing is set before base.OnDeactivate, so code reached from base deactivation can
		/// already see that the widget is closing. The polling change is synchronous here, so the
		/// stop or suspend hooks finish before FinalDispose releases resources.
		/// </summary>
		protected override void OnDeactivate(bool close)
		{
			if (close)
				InDisposing = true;

			base.OnDeactivate(close);
			TryChangePollingState(close ? PollingState.Stopped : PollingState.Suspended, true);

			if (close)
				FinalDispose();
		}

		#endregion

		#region View

		/// <summary>
		/// The single view of this widget. It is set once in OnViewAttached, and GetView returns it
		/// whatever context is passed.
		/// </summary>
		private FrameworkElement _view;

		/// <summary>
		/// Returns null until a view has been attached.
		/// </summary>
		public override object GetView(object context = null)
		{
			return _view;
		}

		protected FrameworkElement View => _view;

		/// <summary>
		/// Attaching the same instance again is accepted, but a different view after the first one
		/// throws. A view that is not a FrameworkElement leaves _view null, and ThrowIfNull then
		/// throws ArgumentNullException.
		/// </summary>
		protected override void OnViewAttached(object view, object context)
		{
			if (_view != null && !ReferenceEquals(view, _view))
				throw new SystemException("ERROR");

			_view = view as FrameworkElement;
			ArgumentNullException.ThrowIfNull(_view, "view as FrameworkElement");

			// Each left-button press inside the view clears _isCommandFired, which re-arms
			// ExecuteImpl for the next command.
			_view.PreviewMouseLeftButtonDown += (s, ea) =>
			{
				_isCommandFired = false;
			};
		}

		/// <summary>
		/// A second load throws. The order matters. The flag is set first because
		/// EnsureContextResources does nothing until IsViewLoaded is true. Waiters are released
		/// next. The Started request is issued only after the ViewLoadedHook task has completed.
		/// </summary>
		protected override async void OnViewLoaded(object view)
		{
			JoLog.Write(LogEventLevel.Information, 11, 10, () => $"Widget[{RuntimeId}].OnViewLoaded() beg ***** PollingStartApproach={PollingStartApproach}", null, false);
			if (_isViewLoaded)
				throw new SystemException("ERROR");

			_isViewLoaded = true;
			EnsureContextResources();
			ViewLoaded?.Invoke(this, EventArgs.Empty);

			await ViewLoadedHook();
			TryChangePollingState(PollingState.Started, false);
		}

		/// <summary>
		/// Subclasses can do asynchronous work here. Polling is not asked to start until the
		/// returned task completes.
		/// </summary>
		protected virtual Task ViewLoadedHook()
		{
			return Task.CompletedTask;
		}

		#endregion

		#region CopySettingsFromInstance() / CopySettingsFrom<TDocument>()

		/// <summary>
		/// Null is ignored, and so is any sample that is not an instance of this widget's runtime
		/// type. A sample of a base type copied into a derived widget is therefore skipped, while a
		/// sample of a more derived type is accepted.
		/// </summary>
		public void CopySettingsFromInstance(object sample)
		{
			if (sample == null)
				return;

			if (!GetType().IsInstanceOfType(sample))
				return;

			CopySettingsFrom((LightDocument)sample);
		}

		/// <summary>
		/// The base copies only the context-resources index, and it goes through the setter. The
		/// index is therefore normalized and marked as a modification, but the resources are not
		/// loaded into the view by this call.
		/// </summary>
		protected virtual void CopySettingsFrom(LightDocument sample)
		{
			this.ContextResourcesIndex = sample.ContextResourcesIndex;
		}

		#endregion

		#region GetDocIdChoices



		/// <summary>
		/// Null means the widget offers no list of choices. The async version just wraps this
		/// result, so overriding the synchronous method is enough for both.
		/// </summary>
		public virtual IList<VarKeyPresentation> GetDocIdChoices()
		{
			return null;
		}

		public virtual Task<IList<VarKeyPresentation>> GetDocIdChoicesAsync()
		{
			return Task.FromResult(GetDocIdChoices());
		}

		#endregion

		#region ConfigurationProviders

		protected ConfigurationProvider<T> AddConfigurationProvider<T>(DataObjectEditMethod editMethod = DataObjectEditMethod.PropertyGrid) where T : class, new()
		{
			// Uses the type name as the key and gives the provider a fixed display name for the
			// editor.
			return AddConfigurationProvider<T>(null, editMethod).SetDisplayName("Настройки виджета");
		}

		/// <summary>
		/// The key defaults to typeof(T).Name. Dictionary.Add throws ArgumentException on a
		/// duplicate key, so two providers of the same type need different explicit keys. The
		/// dictionary is created on the first registration.
		/// </summary>
		protected ConfigurationProvider<T> AddConfigurationProvider<T>(string key, DataObjectEditMethod editMethod = DataObjectEditMethod.PropertyGrid) where T : class, new()
		{
			Type type = typeof(T);
			if (key == null)
				key = type.Name;

			ConfigurationProvider<T> provider = new ConfigurationProvider<T>(key, type, editMethod);

			if (_configurationProviders == null)
				_configurationProviders = new Dictionary<string, IConfigurationProvider>();

			_configurationProviders.Add(key, provider);

			return provider;
		}

		/// <summary>
		/// True once any provider has been registered, because the dictionary is only created then.
		/// </summary>
		private bool HasConfigurations()
		{
			return _configurationProviders != null;
		}

		/// <summary>
		/// Returns null when no provider has this key. If the key belongs to a provider of another
		/// T, the cast in TryGetConfigurationProviderInternal throws InvalidCastException.
		/// </summary>
		public T TryGetConfiguration<T>(string key = null) where T : class, new()
		{
			ConfigurationProvider<T> provider = TryGetConfigurationProviderInternal<T>(key);
			if (provider == null)
				return default(T);

			return provider.DataObject;
		}

		/// <summary>
		/// Looks up by type name only, so a provider registered under a custom key is not found
		/// here.
		/// </summary>
		protected IConfigurationProvider TryGetConfigurationProvider<T>()
		{
			string key = typeof(T).Name;
			return TryGetConfigurationProviderCore(key);
		}

		private Dictionary<string, IConfigurationProvider> _configurationProviders;

		private ConfigurationProvider<T> TryGetConfigurationProviderInternal<T>(string key = null) where T : class, new()
		{
			key = key ?? typeof(T).Name;

			return (ConfigurationProvider<T>)TryGetConfigurationProviderCore(key);
		}

		/// <summary>
		/// The shared lookup. It returns null both when no provider was ever registered and when
		/// the key is unknown.
		/// </summary>
		private IConfigurationProvider TryGetConfigurationProviderCore(string key)
		{
			if (_configurationProviders == null)
				return null;

			if (_configurationProviders.TryGetValue(key, out var provider))
				return provider;

			return null;
		}

		/// <summary>
		/// The subclass hook runs first, and the widget is then marked modified so the new
		/// configuration is saved.
		/// </summary>
		private void OnConfigurationChangedPrivate(IConfigurationProvider provider, bool isNewDataObject)
		{
			OnConfigurationChanged(provider, isNewDataObject);
			IsModified = true;
		}

		protected virtual void OnConfigurationChanged(IConfigurationProvider provider, bool isNewDataObject)
		{
		}

		#endregion

		#region ViewLoaded

		/// <summary>
		/// Set once in OnViewLoaded and never cleared.
		/// </summary>
		private bool _isViewLoaded;
		public bool IsViewLoaded { get { return _isViewLoaded; } }

		/// <summary>
		/// Private one-shot channel. The waiters below subscribe wrappers that remove themselves
		/// when they run.
		/// </summary>
		private event EventHandler ViewLoaded;

		/// <summary>Возвращает false, если переход сразу в состояние после view loaded. Иначе true.</summary>
		public bool ExecuteAfterViewLoad(EventHandler handler)
		{
			// A null handler returns false and nothing is queued. If the view is already loaded,
			// the handler runs synchronously and true is returned. Otherwise the handler is queued
			// until the ViewLoaded event and false is returned.
			if (handler == null)
				return false;

			if (_isViewLoaded)
			{
				handler.Invoke(this, EventArgs.Empty);
				return true;
			}

			ViewLoaded += handlerWrapper;
			return false;

			// The wrapper unsubscribes before it calls the handler, so each handler runs at most
			// once.
			void handlerWrapper(object s, EventArgs e)
			{
				ViewLoaded -= handlerWrapper;
				handler.Invoke(s, e);
			}
		}

		/// <summary>
		/// Completes at once when the view is already loaded. Otherwise it completes when
		/// OnViewLoaded raises ViewLoaded, which happens before ViewLoadedHook runs.
		/// </summary>
		public Task WaitViewLoadedAsync()
		{
			var source = new TaskCompletionSource<object>();
			if (_isViewLoaded)
				source.SetResult(null);
			else
				ViewLoaded += handlerWrapper;

			return source.Task;

			void handlerWrapper(object s, EventArgs e)
			{
				ViewLoaded -= handlerWrapper;
				source.SetResult(null);
			}
		}

		#endregion

		#region WaitIsActiveAsync

		/// <summary>
		/// Same pattern as WaitViewLoadedAsync but tied to the Activated event. That event's
		/// handlers return a Task, so the wrapper returns an already completed one.
		/// </summary>
		public Task WaitIsActiveAsync()
		{
			var source = new TaskCompletionSource<object>();
			if (IsActive)
				source.SetResult(null);
			else
				Activated += handlerWrapper;

			return source.Task;

			Task handlerWrapper(object s, ActivationEventArgs e)
			{
				Activated -= handlerWrapper;
				source.SetResult(null);
				return Task.CompletedTask;
			}
		}

		#endregion

		#region TryClose

		/// <summary>
		/// If the parent is a dialog proxy that takes over closing and returns true, the base close
		/// is skipped. A null dialogResult reaches the proxy as false through GetValueOrDefault.
		/// </summary>
		public override void TryClose(bool? dialogResult = null)
		{
			if (Parent is IDialogProxyInternal dialog && dialog.OverrideDocumentTryClose(dialogResult.GetValueOrDefault()))
				return;

			base.TryClose(dialogResult);
		}

		#endregion

		#region DocId

		private VarKey _docId;

		/// <summary>
		/// When set, the serializer writes it as FactoryId instead of the ContractType attribute.
		/// </summary>
		public VarKey FactoryId { get; set; }

		public Uri IconUri { get; set; }

		#region DocIdUsageFlags

		/// <summary>
		/// None of the flags are set by default. The Use flag turns on DocId input in EnsureCooked,
		/// in InputDocIdCommand and in the editor's DocId group. ReadOnly makes that editor part
		/// read-only.
		/// </summary>
		public virtual DocIdUsageFlags DocIdUsageFlags { get { return default(DocIdUsageFlags); } }

		#endregion

		#region DocIdInputMethod

		/// <summary>
		/// None turns off every DocId input path, both the command's CanExecute and the editor
		/// part.
		/// </summary>
		public virtual KeyInputMethod DocIdInputMethod { get { return KeyInputMethod.None; } }

		#endregion

		#region DocId

		/// <summary>
		/// Equal keys, compared with the static VarKey.Equals, change nothing. On a real change the
		/// field is updated before OnDocIdChanged runs, so the hook already sees the new value in
		/// DocId. The property notification and IsModified follow.
		/// </summary>
		public VarKey DocId
		{
			get { return _docId; }
			set
			{
				if (VarKey.Equals(value, _docId))
					return;

				var oldId = _docId;
				_docId = value;
				OnDocIdChanged(oldId, _docId);

				NotifyOfPropertyChange();
				IsModified = true;
			}
		}

		#endregion

		#region OnDocIdChanged()

		protected virtual void OnDocIdChanged(VarKey oldId, VarKey newId)
		{
		}

		#endregion

		public string DocGroup { get; set; }

		/// <summary>
		/// False both for null and for an empty VarKey.
		/// </summary>
		public bool HasDocId()
		{
			return DocId != null && !DocId.IsEmpty;
		}

		#endregion

		#region ViewType

		/// <summary>Задает контекст для отображения при использовании внешнего контейнера.</summary>
		public string ViewContext { get; set; }

		/// <summary>Задает тип для отображения при использовании внешнего контейнера.</summary>
		public Type ViewType { get; set; }

		/// <summary>
		/// The explicit IViewLocatorAssistant members below only mirror these three properties for
		/// the view locator.
		/// </summary>
		public bool UseViewLocatorAssistant { get; set; }

		bool IViewLocatorAssistant.Enabled => UseViewLocatorAssistant;
		Type IViewLocatorAssistant.ViewType => ViewType;	
		object IViewLocatorAssistant.ViewContext => ViewContext;

		/// <summary>
		/// Sets the type and enables the assistant together, so the override is actually used.
		/// </summary>
		protected void OverrideViewType(Type viewType)
		{
			ViewType = viewType;
			UseViewLocatorAssistant = true;
		}

		#endregion

		#region Owner

		public object Owner { get; set; }
		public DocumentOwnerType OwnerType { get; set; }

		#endregion

		#region HasParent / TryGetParent* / GetRelevant* / HideMeInSidePanel()

		/// <summary>
		/// True when the widget has no parent screen.
		/// </summary>
		public bool IsLoose()
		{
			return Parent == null;
		}

		/// <summary>
		/// Searches upward starting from Parent, not from the widget itself.
		/// </summary>
		public IWorkspaceHolder TryGetWorkspaceHolder()
		{
			return Parent.FindAncestor<IWorkspaceHolder>();
		}

		public IWorkspace TryGetWorkspace()
		{
			return Parent.FindAncestor<IWorkspace>();
		}

		public T TryGetWorkspace<T>() where T: class, IWorkspace
		{
			return TryGetWorkspace() as T;
		}

		/// <summary>
		/// Returns null when the nearest workspace is not a canvas workspace.
		/// </summary>
		public ICanvasWorkspace TryGetCanvasWorkspace()
		{
			return TryGetWorkspace() as ICanvasWorkspace;
		}

		public IDialogService GetRelevantDialogService(DialogPlace preferredPlace)
		{
			return CoreUtils.GetRelevantDialogService(this, preferredPlace);
		}

		public IModalService GetModalService(DialogPlace preferredPlace)
		{
			return CoreUtils.GetModalService(this, preferredPlace);
		}

		public IGlobalModalService GetGlobalModalService()
		{
			return Infrastructure.WindowModalService;
		}

		/// <summary>
		/// A direct parent that is itself a side-panel manager wins. Otherwise the nearest ancestor
		/// that holds a manager is used, and null is returned if there is none.
		/// </summary>
		public ISidePanelManager GetNearestSidePanelManager()
		{
			if (Parent is ISidePanelManager innerManager)
				return innerManager;

			IHaveSidePanelManager outerHavingHolder = Parent.FindAncestor<IHaveSidePanelManager>();
			return outerHavingHolder?.SidePanelManager;
		}

		/// <summary>
		/// Only the direct parent is checked. If the parent is neither a side-panel manager nor a
		/// popup host, the call does nothing.
		/// </summary>
		public void HideMeInSidePanel()
		{
			switch (Parent)
			{
				case ISidePanelManager manager:
					manager.HidePanel();
					break;

				case IPopupManager popupHost:
					popupHost.HidePanel();
					break;

				default:
					break;
			}
		}

		#endregion

		#region ContextResources

		/// <summary>
		/// -1 means no context resources. _contextResourcesIndex is the requested index, and
		/// _loadedContextResourcesIndex is the one currently merged into the view.
		/// EnsureContextResources brings the second up to the first.
		/// </summary>
		private readonly IContextResourceManager _contextResourceManager = ContextResourceManager.Instance;
		private int _contextResourcesIndex = -1;
		private int _loadedContextResourcesIndex = -1;

		/// <summary>
		/// The setter never loads resources. The view catches up at the next
		/// EnsureContextResources, for example in OnViewLoaded.
		/// </summary>
		public int ContextResourcesIndex
		{
			get { return _contextResourcesIndex; }
			set { SetContextResources(value, false); }
		}

		/// <summary>
		/// <paramref name="index"/>: -1 - контекст отсутствует, не подключинные ресурсы не загружать; >= 0 - загружать ресурсы по готовности виджета.
		/// </summary>
		public void SetContextResources(int index, bool toLoadResources)
		{
			// Negative indexes collapse to -1, and others go through the manager's GetValidIndex.
			// For example, -5 becomes -1, and if the index is already -1 nothing happens.
			index = index >= 0 ? _contextResourceManager.GetValidIndex(index) : -1;
			if (index == _contextResourcesIndex)
				return;

			WriteContextResourcesIndex(index);

			if (!toLoadResources)
				return;

			EnsureContextResources();
		}

		/// <summary>
		/// Marks the widget modified only when the stored index actually changes.
		/// </summary>
		private void WriteContextResourcesIndex(int index)
		{
			if (index == _contextResourcesIndex)
				return;

			_contextResourcesIndex = index;
			IsModified = true;
		}

		/// <summary>
		/// Cycles through the manager's dictionaries. -1 becomes 0, and the last index wraps to 0:
		/// with Count 3, index 2 gives 3, which is out of range and becomes 0. The result still
		/// goes through GetValidIndex.
		/// </summary>
		public void ShiftContextResources(bool toLoadResources = true)
		{
			int newIndex = _contextResourcesIndex + 1;
			if (newIndex < 0 || newIndex >= _contextResourceManager.Count)
				newIndex = 0;
			newIndex = _contextResourceManager.GetValidIndex(newIndex);

			WriteContextResourcesIndex(newIndex);

			if (!toLoadResources)
				return;

			EnsureContextResources();
		}

		/// <summary>
		/// Stores -1 and then synchronizes the view. If the view is loaded, this clears the merged
		/// context dictionary.
		/// </summary>
		public void RemoveContextResources()
		{
			WriteContextResourcesIndex(-1);

			EnsureContextResources();
		}

		/// <summary>
		/// Does nothing before the view is loaded, or when the requested index is already the one
		/// loaded, so repeated calls do not rebuild the resources. Index -1 passes null, which
		/// clears the dictionary.
		/// </summary>
		public void EnsureContextResources()
		{
			if (!IsViewLoaded)
				return;

			int newIndex = _contextResourcesIndex;
			if (newIndex == _loadedContextResourcesIndex)
				return;

			ReplaceViewContextResources(newIndex >= 0 ? _contextResourceManager.TryGetDictionary(newIndex) : null);

			_loadedContextResourcesIndex = newIndex;
		}

		/// <summary>
		/// An intermediate dictionary merged into the view's resources only once. Changing themes
		/// touches only its children and leaves the view's other merged dictionaries as they are.
		/// </summary>
		private ResourceDictionary _contextDictionaryParent;

		private void ReplaceViewContextResources(ResourceDictionary resourceDictionary)
		{
			// The container is created only when there is something to add. Clearing when no
			// container exists does nothing.
			if (_contextDictionaryParent == null)
			{
				if (resourceDictionary == null)
					return;

				_contextDictionaryParent = new ResourceDictionary();
				_view.Resources.MergedDictionaries.Add(_contextDictionaryParent);
			}

			// The old dictionary is cleared before the new one is added, so at most one context
			// dictionary is merged at a time.
			_view.Resources.BeginInit();
			_contextDictionaryParent.MergedDictionaries.Clear();

			if (resourceDictionary != null)
				_contextDictionaryParent.MergedDictionaries.Add(resourceDictionary);

			_view.Resources.EndInit();
		}

		#endregion

		#region Tag

		public object Tag { get; set; }

		#endregion

		#region [ ILightDocument ] Members

		/// <summary>
		/// Takes the same path as ICommand.Execute with a null parameter, including the
		/// once-per-press guard.
		/// </summary>
		public void Execute2()
		{
			JoLog.Write(LogEventLevel.Information, 12, 30, () => @"Widget Execute2()", null, false);
			ExecuteImpl(null);
		}

		[DebuggerStepThrough]
		public bool CanExecute2()
		{
			return CanExecuteImpl(null);
		}

		#endregion

		#region Serialize()

		/// <summary>
		/// The three explicit Serialize members map each container interface to a role: overlay to
		/// Overlay, tile to Tile, and cell to BarItem. The role decides which attributes are
		/// written.
		/// </summary>
		void IOverlayDocument.Serialize(XmlWriter writer)
		{
			Serialize(writer, DocumentRole.Overlay);
		}

		void ITileDocument.Serialize(XmlWriter writer)
		{
			Serialize(writer, DocumentRole.Tile);
		}

		void ICellDocument.Serialize(XmlWriter writer)
		{
			Serialize(writer, DocumentRole.BarItem);
		}

		/// <summary>
		/// The serializer is chosen through the virtual CreateSerializer, so subclasses can add
		/// their own attributes or elements. A non-empty addElementWithName wraps the output in an
		/// element with that name.
		/// </summary>
		public void Serialize(XmlWriter writer, DocumentRole role, string addElementWithName = null)
		{
			using (var serializer = CreateSerializer(role))
			{
				serializer.SerializeToXmlWriter(writer, addElementWithName);
			}
		}

		protected virtual Serializer CreateSerializer(DocumentRole role)
		{
			return new Serializer(this, role);
		}

		#endregion

		#region CreateLoaderAdapter()

		/// <summary>
		/// The adapter's Do calls FillDataByLoader on this widget.
		/// </summary>
		public virtual DocumentLoader.AdapterBase CreateLoaderAdapter(DocumentLoader loader)
		{
			return new LoaderAdapter(loader);
		}

		/// <summary>
		/// Root attributes are applied first, in document order and through the property setters,
		/// so the canvas offsets and DocId mark the widget modified. Configurations come next, so
		/// TryCreateDocumentContext sees a fully loaded widget.
		/// </summary>
		protected virtual void FillDataByLoader(DocumentLoader loader, LoaderAdapter adapter, out Object documentContext)
		{
			foreach (XAttribute attribute in loader.DocRoot.Attributes())
			{
				FillDataByLoaderOnRootAttribute(attribute);
			}

			XElement configsRoot = loader.DocRoot.Element("configs");
			if (configsRoot != null)
				configsRoot.Elements("config").ForEach(LoadConfig);

			documentContext = TryCreateDocumentContext(loader, adapter);
		}

		/// <summary>
		/// Entries with a missing or empty key or value are skipped. Keys with no registered
		/// provider are ignored, so providers must be registered before loading runs, or their
		/// saved settings are dropped.
		/// </summary>
		private void LoadConfig(XElement configElement)
		{
			string key = configElement.Attribute("key")?.Value;
			string str = configElement.Attribute("value")?.Value;
			if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(key))
				return;

			var provider = TryGetConfigurationProviderCore(key);
			provider?.Reset(str);
		}

		protected virtual object TryCreateDocumentContext(DocumentLoader loader, LoaderAdapter adapter)
		{
			return null;
		}

		/// <summary>
		/// Names not listed here fall through without effect. This includes FactoryId, ContractType
		/// and DocId, which Serializer writes but this method does not read.
		/// </summary>
		protected virtual void FillDataByLoaderOnRootAttribute(XAttribute attribute)
		{
			switch (attribute.Name.LocalName)
			{
				case "ViewContext":
					ViewContext = attribute.Value;
					break;

				case "Width":
					Width = ConvertUtils.ParseDoubleEx(attribute.Value);
					break;
				case "Height":
					Height = ConvertUtils.ParseDoubleEx(attribute.Value);
					break;
				case "VA":
					// Center is the fallback passed to the parser, not the Stretch default of
					// these properties.
					VerticalAlignment = ConvertUtils.Parse(attribute.Value, VerticalAlignment.Center);
					break;
				case "HA":
					HorizontalAlignment = ConvertUtils.Parse(attribute.Value, HorizontalAlignment.Center);
					break;

				case "CanvasLeft":
					CanvasLeft = ConvertUtils.ParseDoubleEx(attribute.Value);
					break;
				case "CanvasRight":
					CanvasRight = ConvertUtils.ParseDoubleEx(attribute.Value);
					break;
				case "CanvasTop":
					CanvasTop = ConvertUtils.ParseDoubleEx(attribute.Value);
					break;
				case "CanvasBottom":
					CanvasBottom = ConvertUtils.ParseDoubleEx(attribute.Value);
					break;

				case "Margin":
					Margin = WpfUtils.ParseThickness(attribute.Value);
					break;

				case "ContextResourcesIndex":
					// Goes through the validating setter, and -1 is the fallback. The resources
					// themselves are loaded when the view loads.
					ContextResourcesIndex = ConvertUtils.Parse(attribute.Value, -1);
					break;

				// test; a bar item's spans are saved as ColSpan and RowSpan
				case "ColSpan":
				case "TestColSpan":
					// Assigned through the clamping setter, so a stored 0 becomes 1.
					ColSpan = ConvertUtils.Parse(attribute.Value, 1);
					break;

				case "RowSpan":
				case "TestRowSpan":
					RowSpan = ConvertUtils.Parse(attribute.Value, 1);
					break;
			}
		}

		#endregion

		#region Serializer class

		/// <summary>
		/// Writer is set only while a serialize call is running and is null between calls.
		/// Subclasses extend WriteRootAttributes or WriteOtherElements and can use Infr, Doc and
		/// Role.
		/// </summary>
		public class Serializer : IDisposable
		{
			public Serializer(LightDocument doc, DocumentRole role)
			{
				Infr = IoC.Get<IInfrastructure>();
				Doc = doc;
				Role = role;
			}

			#region XmlFile

			/// <summary>
			/// Writes to a sibling file with ".tmp" added, so "layout.xml" becomes
			/// "layout.xml.tmp". The target is then replaced (with no backup) or moved into place,
			/// so it changes only after the whole document has been written. If writing throws, the
			/// exception propagates and the existing target is left as it was.
			/// </summary>
			public void SerializeToXmlFile(string filePath)
			{
				string tmpFilePath = filePath + ".tmp";

				bool isMade = SerializeToXmlFileCore(tmpFilePath);
				if (!isMade)
					return;

				if (File.Exists(filePath))
				{
					File.Replace(tmpFilePath, filePath, null);
				}
				else
				{
					File.Move(tmpFilePath, filePath);
				}
			}

			/// <summary>
			/// Indents with one space and wraps the output in a "root" element. The writer is
			/// closed in finally so the temporary file is released before the replace or move.
			/// </summary>
			private bool SerializeToXmlFileCore(string filePath)
			{
				XmlWriterSettings settings = new XmlWriterSettings()
				{
					Indent = true,
					IndentChars = " ",
				};

				Writer = XmlWriter.Create(filePath, settings);
				try
				{
					SerializeToXmlWriterCore("root");
				}
				finally
				{
					Writer.Close();
					Writer = null;
				}

				return true;
			}

			#endregion

			#region XmlWriter

			/// <summary>
			/// The caller owns the writer. It is only detached here, never closed.
			/// </summary>
			public void SerializeToXmlWriter(XmlWriter writer, string addElementWithName = null)
			{
				Writer = writer;

				try
				{
					SerializeToXmlWriterCore(addElementWithName);
				}
				finally
				{
					Writer = null;
				}
			}

			/// <summary>
			/// Without a wrapper name, the attributes go onto whatever element the caller currently
			/// has open. The caller must therefore have started an element first.
			/// </summary>
			private void SerializeToXmlWriterCore(string addElementWithName = null)
			{
				bool hasRootElement = !String.IsNullOrEmpty(addElementWithName);
				if (hasRootElement)
					Writer.WriteStartElement(addElementWithName);

				WriteAll();

				if (hasRootElement)
					Writer.WriteEndElement();
			}

			#endregion

			#region Other

			/// <summary>
			/// Attributes must come before child elements, because an XmlWriter cannot add
			/// attributes to an element once its content has started.
			/// </summary>
			protected virtual void WriteAll()
			{
				WriteRootAttributes();
				WriteOtherElements();
			}

			protected virtual void WriteRootAttributes()
			{
				// FactoryId takes precedence. The contract type is written only when FactoryId is
				// null.
				if (!VarKey.IsNull(Doc.FactoryId))
					Writer.WriteAttributeStringIf("FactoryId", Doc.FactoryId.SerializeToString());
				else
					Writer.WriteAttributeStringIf("ContractType", Doc.GetType().TryGetContractType()?.AssemblyQualifiedName);

				Writer.WriteAttributeStringIf("DocId", Doc.DocId?.SerializeToString());
				// The default -1 is not written. When the attribute is missing, the loaded widget
				// keeps its -1 field default.
				if (Doc.ContextResourcesIndex >= 0)
					Writer.WriteAttributeString("ContextResourcesIndex", $"{Doc.ContextResourcesIndex}");

				// Width and Height are written for Overlay and Regular roles and skipped for
				// BarItem and Tile. Invariant culture keeps "." as the decimal separator whatever
				// the UI culture, so 12.5 is written as "12.5", not "12,5".
				if (Role != DocumentRole.BarItem && Role != DocumentRole.Tile)
				{
					Writer.WriteAttributeStringIf("Width", Doc.Width.ToString(CultureInfo.InvariantCulture));
					Writer.WriteAttributeStringIf("Height", Doc.Height.ToString(CultureInfo.InvariantCulture));
				}
				// Alignment is written for every role except Regular.
				if (Role != DocumentRole.Regular)
				{
					Writer.WriteAttributeStringIf("VA", Doc.VerticalAlignment.ToString());
					Writer.WriteAttributeStringIf("HA", $"{Doc.HorizontalAlignment}");
				}
				// Overlay
				if (Role == DocumentRole.Overlay)
				{
					// Canvas offsets matter only to overlays. The unused pair keeps its NaN value,
					// which is written as well.
					Writer.WriteAttributeStringIf("CanvasLeft", Doc.CanvasLeft.ToString(CultureInfo.InvariantCulture));
					Writer.WriteAttributeStringIf("CanvasRight", Doc.CanvasRight.ToString(CultureInfo.InvariantCulture));
					Writer.WriteAttributeStringIf("CanvasTop", Doc.CanvasTop.ToString(CultureInfo.InvariantCulture));
					Writer.WriteAttributeStringIf("CanvasBottom", Doc.CanvasBottom.ToString(CultureInfo.InvariantCulture));
				}
				// BarItem
				if (Role == DocumentRole.BarItem)
				{
					// Spans are saved as ColSpan/RowSpan, which the loader reads back.
					Writer.WriteAttributeStringIf("Margin", $"{Doc.Margin}");
					Writer.WriteAttributeStringIf("ColSpan", $"{Doc.ColSpan}");
					Writer.WriteAttributeStringIf("RowSpan", $"{Doc.RowSpan}");
				}
			}

			/// <summary>
			/// Only providers with a non-empty PersistentString are saved. When there are none, no
			/// configs element is written at all. Each entry stores the provider key that
			/// LoadConfig looks up.
			/// </summary>
			protected virtual void WriteOtherElements()
			{
				var configProviders = Doc._configurationProviders?.Values.Where(p => !String.IsNullOrEmpty(p.PersistentString)).ToArray();
				if (configProviders == null || configProviders.Length == 0)
					return;

				Writer.WriteStartElement("configs");
				foreach (var provider in configProviders)
				{
					// Runs once for each persisted provider, just before its config element is
					// written.
					Doc.SerializeTestHook(provider);

					Writer.WriteStartElement("config");
					Writer.WriteAttributeString("key", provider.Key);
					Writer.WriteAttributeString("value", provider.PersistentString);
					Writer.WriteEndElement();
				}
				Writer.WriteEndElement();
			}

			#endregion

			#region Implement IDisposable

			/// <summary>
			/// The base serializer has nothing to release. Subclasses override Dispose(bool) to
			/// free their own resources.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			~Serializer()
			{
				Dispose(false);
			}

			protected virtual void Dispose(bool disposing)
			{
				ReleaseUnmanagedResources();
			}

			private void ReleaseUnmanagedResources()
			{
			}

			#endregion

			#region Fields

			protected readonly IInfrastructure Infr;
			protected readonly LightDocument Doc;
			protected readonly DocumentRole Role;

			/// <summary>
			/// Non-null only during SerializeToXmlWriter or SerializeToXmlFile.
			/// </summary>
			protected XmlWriter Writer;

			#endregion
		}

		#endregion

		#region LoaderAdapter class

		/// <summary>
		/// The cast throws InvalidCastException if the loader's document is not a LightDocument.
		/// </summary>
		protected class LoaderAdapter : DocumentLoader.AdapterBase
		{
			public LoaderAdapter(DocumentLoader loader)
				: base(loader)
			{
				Doc = (LightDocument)loader.Document;
			}

			public override void Do(out Object documentContext)
			{
				// Passes itself along so that overrides of FillDataByLoader or
				// TryCreateDocumentContext can use the adapter.
				Doc.FillDataByLoader(Loader, this, out documentContext);
			}

			protected readonly LightDocument Doc;
		}

		#endregion

		#region Commands

		/// <summary>
		/// Tied to CommandManager.RequerySuggested, so WPF queries CanExecute again on its own
		/// triggers. InvalidateCanExecute forces a new query.
		/// </summary>
		event EventHandler ICommand.CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		// ICommand, container grids
		void ICommand.Execute(object parameter)
		{
			JoLog.Write(LogEventLevel.Information, 12, 30, () => $"Widget Execute({parameter})", null, false);
			ExecuteImpl(parameter);
		}

		[DebuggerStepThrough]
		bool ICommand.CanExecute(object parameter)
		{
			return CanExecuteImpl(parameter);
		}

		public void InvalidateCanExecute()
		{
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// When this is true, ContainerCommand returns null, so a host grid has no command to bind
		/// to.
		/// </summary>
		public virtual bool IsContainerCommandDisabled { get { return false; } }

		public ICommand ContainerCommand
		{
			get { return GetContainerCommand(); }
		}

		protected virtual ICommand GetContainerCommand()
		{
			if (IsContainerCommandDisabled)
				return null;

			return this;
		}

		/// <summary>
		/// Both ICommand.CanExecute and CanExecute2 end up here, so one override covers both paths.
		/// </summary>
		protected virtual bool CanExecuteImpl(object parameter)
		{
			return true;
		}

		/// <summary>
		/// After one execution, any further Execute or Execute2 call is dropped until the next
		/// left-button press inside the view clears _isCommandFired. For example, two executions
		/// caused by one press run the body once. Design mode skips the before, core and after
		/// steps but still sets the flag.
		/// </summary>
		protected virtual void ExecuteImpl(object parameter)
		{
			JoLog.Write(LogEventLevel.Information, 12, 30, () => $"Widget ExecuteImpl({parameter})", null, false);
			if (_isCommandFired)
			{
				JoLog.Write(LogEventLevel.Information, 12, 30, () => $"Widget ExecuteImpl CANCEL (повтор)", null, false);
				return;
			}
			_isCommandFired = true;

			if (IsDesignMode)
			{
				ExecuteForDesighMode(parameter);
				return;
			}

			// The index is read once and passed to all three steps, so they agree even if the
			// modifier key changes during execution.
			int commandIndex = GetCommandIndex();
			ExecuteBefore(commandIndex, parameter);
			ExecuteCore(commandIndex, parameter);
			ExecuteAfter(commandIndex, parameter);
		}

		protected virtual int GetCommandIndex()
		{
			// 1 when the shell's alternative modifier is active, otherwise 0. The base never
			// returns 2, so ExecuteCoreAlt2 is reached only through an override of this method.
			return _infr.Shell.IsAlternativeModifierOn() ? 1 : 0;
		}

		protected virtual void ExecuteForDesighMode(object parameter)
		{
		}

		protected virtual void ExecuteBefore(int commandIndex, object parameter)
		{
		}

		/// <summary>
		/// Any index other than 1 or 2, including 0, runs ExecuteCoreMain.
		/// </summary>
		protected virtual void ExecuteCore(int commandIndex, object parameter)
		{
			switch (commandIndex)
			{
				case 1:
					ExecuteCoreAlt1(parameter);
					break;

				case 2:
					ExecuteCoreAlt2(parameter);
					break;

				default:
					ExecuteCoreMain(parameter);
					break;
			}
		}

		protected virtual void ExecuteCoreMain(object parameter)
		{
		}

		/// <summary>
		/// Both alternative handlers fall back to the main action, so subclasses that ignore
		/// modifiers behave the same in every case.
		/// </summary>
		protected virtual void ExecuteCoreAlt1(object parameter)
		{
			ExecuteCoreMain(parameter);
		}

		protected virtual void ExecuteCoreAlt2(object parameter)
		{
			ExecuteCoreMain(parameter);
		}

		protected virtual void ExecuteAfter(int commandIndex, object parameter)
		{
		}

		#region Other

		public ICommand UiCloseCommand
		{
			// Created on first access through the virtual factory and cached afterwards. The other
			// commands below follow the same pattern.
			get { return _uiCloseCommand ?? (_uiCloseCommand = CreateUiCloseCommand()); }
		}

		protected virtual ICommand CreateUiCloseCommand()
		{
			var command = new RelayCommand(
				p => TryClose(),
				p => true);

			return command;
		}

		public ICommand ShiftContextResourcesCommand
		{
			get { return _shiftContextResourcesCommand ?? (_shiftContextResourcesCommand = CreateShiftContextResourcesCommand()); }
		}

		protected virtual ICommand CreateShiftContextResourcesCommand()
		{
			var command = new RelayCommand(
				p => ShiftContextResources(),
				p => true);

			return command;
		}

		public ICommand RemoveContextResourcesCommand
		{
			get { return _removeContextResourcesCommand ?? (_removeContextResourcesCommand = CreateRemoveContextResourcesCommand()); }
		}

		protected virtual ICommand CreateRemoveContextResourcesCommand()
		{
			var command = new RelayCommand(
				p => RemoveContextResources(),
				p => true);

			return command;
		}

		public ICommand InputDocIdCommand
		{
			get { return _inputDocIdCommand ?? (_inputDocIdCommand = CreateInputDocIdCommand()); }
		}

		protected virtual ICommand CreateInputDocIdCommand()
		{
			// Can execute only when an input method is set and DocIdUsageFlags includes Use. It
			// runs the same input-and-accept path that EnsureCooked uses.
			var command = new RelayCommand(
				async p => await InputAndAcceptDocIdAsync(),
				p => DocIdInputMethod != KeyInputMethod.None && (DocIdUsageFlags & DocIdUsageFlags.Use) != 0);

			return command;
		}

		public ICommand ShowWidgetSettingsCommand
		{
			get { return _showWidgetSettingsCommand ?? (_showWidgetSettingsCommand = CreateShowWidgetSettingsCommand()); }
		}

		protected virtual ICommand CreateShowWidgetSettingsCommand()
		{
			// Always opens the settings with the Overlay role, whatever role the widget is
			// actually in.
			var command = new RelayCommand(
				p => Infrastructure.ShowWidgetSettings(this, DocumentRole.Overlay),
				p => true);

			return command;
		}

		private ICommand _uiCloseCommand;
		private ICommand _shiftContextResourcesCommand;
		private ICommand _removeContextResourcesCommand;
		private ICommand _inputDocIdCommand;
		private ICommand _showWidgetSettingsCommand;

		/// <summary>
		/// Set by ExecuteImpl and cleared by the view's PreviewMouseLeftButtonDown handler.
		/// </summary>
		private bool _isCommandFired;

		#endregion

		#endregion

		#region Customization

		/// <summary>
		/// When false, both CustomizeAsync and Customize return without doing anything.
		/// </summary>
		public virtual bool UseCustomization { get { return false; } }

		public virtual bool CustomizeAsyncIsSync { get { return false; } }

		public virtual void OnLoadHook1()
		{
		}

		public Task CustomizeAsync(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
		{
			// Three paths. Customization disabled returns a completed task. CustomizeAsyncIsSync
			// runs Customize inline. Otherwise Customize runs on the thread pool, so CustomizeImpl
			// must dispatch itself before it touches UI objects.
			if (!UseCustomization)
				return TaskUtility.Completed;

			if (CustomizeAsyncIsSync)
			{
				Customize(inLoading, point, docId, documentContext);
				return TaskUtility.Completed;
			}

			return Task.Run(() => Customize(inLoading, point, docId, documentContext));
		}

		public void Customize(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
		{
			if (!UseCustomization)
				return;

			// During loading, customization runs only if the point includes the Loader flag.
			// Outside loading, any point is accepted.
			if (inLoading && (point & DocumentCustomizationPoint.Loader) == 0)
				return;

			CustomizeImpl(inLoading, point, docId, documentContext);
		}

		protected virtual void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
		{
		}

		public virtual void ApplyCustomSettings(object settings)
		{
		}

		#endregion

		#region DocId

		/// <summary>
		/// Polling is suspended synchronously first. If CanChangeDocIdAsync refuses, false is
		/// returned and polling stays Suspended. Otherwise content is loaded, then DocId is set,
		/// which runs OnDocIdChanged and sets IsModified. The queued Started request then turns
		/// Suspended into Resumed.
		/// </summary>
		public async Task<bool> TryChangeDocIdAsync(VarKey newId, object documentContext = null)
		{
			TryChangePollingState(PollingState.Suspended, true);

			if (!await CanChangeDocIdAsync(newId, documentContext))
				return false;

			await LoadContentAsync(newId, documentContext);
			DocId = newId;
			TryChangePollingState(PollingState.Started, false);
			return true;
		}

		/// <remarks>Здесь можем говорить, что это УЖЕ новый ID, например, спрашивать подтверждения. Или старый</remarks>
		protected virtual Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
		{
			return Task.FromResult(true);
		}

		/// <summary>Подготовить загрузку содержимого (запустить) и вернуть управление. Содержимое будет загружено позже</summary>
		protected virtual Task LoadContentAsync(VarKey newId, object documentContext)
		{
			return Task.CompletedTask;
		}

		#endregion

		#region Polling

		/// <summary>
		/// None turns off the whole polling machine. Smart additionally refuses to start or resume
		/// while DocId is null.
		/// </summary>
		public virtual PollingStartApproach PollingStartApproach => PollingStartApproach.None;

		/// <summary>
		/// Starts at the enum's default, which the transition switch handles as None.
		/// </summary>
		public PollingState PollingState { get; private set; }

		/// <summary>
		/// How the transition is dispatched depends on isSync. A synchronous request runs inline on
		/// the UI thread, or is marshalled and awaited from other threads. An asynchronous request
		/// is always queued with BeginOnUIThread, even when it is made on the UI thread.
		/// </summary>
		private void TryChangePollingState(PollingState newState, bool isSync)
		{
			if (PollingStartApproach == PollingStartApproach.None)
				return;

			Action<Action> run = (action) => action();
			if (isSync)
			{
				if (!UiUtil.UiDispatcher.CheckAccess())
					run = (action) => Execute.OnUIThread(action);
			}
			else
			{
				run = (action) => Execute.BeginOnUIThread(action);
			}
			run(() => TryChangePollingStateImpl(newState));
		}

		/// <summary>Установить состояние механизма Polling. Нормально работает только в UI-потоке</summary>
		/// <param name="newState">Новое состояние механизма polling</param>
		private void TryChangePollingStateImpl(PollingState newState)
		{
			var oldState = PollingState;
			JoLog.Write(LogEventLevel.Information, 11, 10, () => $"Widget[{RuntimeId}].TryChangePollingState(newState={newState}) oldState={oldState}", null, false);
			// Transition table. None can only start. Started or Resumed can only go to Suspended
			// or Stopped. Suspended can resume or stop. Stopped is final. A start request from
			// None is stored as Started and one from Suspended as Resumed, so the hooks can tell
			// the first start from later ones.
			if (newState == oldState)
				return;

			switch (oldState)
			{
				case PollingState.None:
					if (newState == PollingState.Started || newState == PollingState.Resumed)
						newState = PollingState.Started;
					else
						return;
					break;

				case PollingState.Started:
				case PollingState.Resumed:
					if (newState != PollingState.Suspended && newState != PollingState.Stopped)
						return;
					break;

				case PollingState.Suspended:
					switch (newState)
					{
						case PollingState.Started:
						case PollingState.Resumed:
							newState = PollingState.Resumed;
							break;

						case PollingState.Stopped:
							break;

						default:
							return;
					}
					break;

				case PollingState.Stopped:
				default:
					return;
			}

			// A start or resume is refused unless the widget is active and its view is loaded, and
			// under Smart it also needs a DocId. A refused request leaves the state unchanged, so
			// a later request can retry. If the view loads before activation, the request from
			// OnViewLoaded is refused and the one from OnActivate succeeds.
			if (newState == PollingState.Started || newState == PollingState.Resumed)
			{
				if (!IsActive)
					return;

				if (!IsViewLoaded)
					return;

				if (PollingStartApproach == PollingStartApproach.Smart && VarKey.IsNull(DocId))
					return;
			}

			// The state is stored before the hooks run, so hooks and ContinuePoll see the new
			// value.
			PollingState = newState;
			OnPollingStateChanged(oldState, newState);
			JoLog.Write(LogEventLevel.Information, 11, 10, () => $"Widget[{RuntimeId}]: PollingState = {PollingState}", null, false);
		}

		/// <summary>
		/// The action runs on the UI thread only if polling is still Started or Resumed when it
		/// gets there, so a poll callback that arrives after a suspend or stop is dropped.
		/// </summary>
		protected void ContinuePoll(Action action)
		{
			if (action == null)
				return;

			Execute.OnUIThread(() =>
			{
				if (PollingState == PollingState.Started || PollingState == PollingState.Resumed)
					action();
			});
		}

		/// <summary>
		/// Each state runs its specific hook and then the combined one. Started calls
		/// OnPollingActivated(true), Resumed calls OnPollingActivated(false), Suspended calls
		/// OnPollingDeactivated(false), and Stopped calls OnPollingDeactivated(true).
		/// </summary>
		protected virtual void OnPollingStateChanged(PollingState oldState, PollingState newState)
		{
			switch (newState)
			{
				case PollingState.Started:
					OnPollingStarted();
					OnPollingActivated(true);
					break;

				case PollingState.Resumed:
					OnPollingResumed();
					OnPollingActivated(false);
					break;

				case PollingState.Suspended:
					OnPollingSuspended();
					OnPollingDeactivated(false);
					break;

				case PollingState.Stopped:
					OnPollingStopped();
					OnPollingDeactivated(true);
					break;

				default:
					break;
			}
		}

		// вызывается поле состояния PollingState == Started
		protected virtual void OnPollingActivated(bool isFirst)
		{
		}

		// вызывается только полле состояния PollingState == Stopped
		protected virtual void OnPollingDeactivated(bool isLast)
		{
		}

		protected virtual void OnPollingStarted()
		{
		}

		protected virtual void OnPollingSuspended()
		{
		}

		protected virtual void OnPollingResumed()
		{
		}

		protected virtual void OnPollingStopped()
		{
		}

		#endregion

		#region Document methods

		public virtual void RefreshView()
		{
			// Raises a change notification for all properties, so every binding to this widget
			// re-reads its value.
			this.Refresh();
		}

		/// <summary>
		/// Если DocId == null, запросить его и, если его нельзя получить, вернуть false. Иначе true
		/// </summary>
		public virtual bool EnsureCooked(IGlobalModalService modalService = null)
		{
			// A dialog is shown only when DocIdUsageFlags includes Use, an input method is set and
			// no DocId exists yet. The UI is kept alive while the caller waits for the result. In
			// every other case the method returns true.
			if ((DocIdUsageFlags & DocIdUsageFlags.Use) != 0)
			{
				if (DocIdInputMethod != KeyInputMethod.None && !HasDocId())
				{
					var inputDocIdTask = InputAndAcceptDocIdAsync(modalService);
					UiUtil.WaitKeepingUiAlive(inputDocIdTask);
					if (!inputDocIdTask.Result)
						return false;
				}
			}

			return true;
		}

		public async Task<bool> InputAndAcceptDocIdAsync(IGlobalModalService modalService = null)
		{
			// A null key from the input dialog means the user cancelled, and false is returned.
			// ConfigureAwait(false) lets the rest continue off the UI thread, and
			// TryChangePollingState marshals its own work back to the UI thread.
			VarKey newDocId = await InputDocIdAsync(modalService).ConfigureAwait(false);
			if (VarKey.IsNull(newDocId))
				return false;

			await TryChangeDocIdAsync(newDocId).ConfigureAwait(false);

			return true;
		}

		protected async Task<VarKey> InputDocIdAsync(IGlobalModalService modalService = null)
		{
			// With no input method, VarKey.Empty is returned without showing a dialog.
			// InputAndAcceptDocIdAsync then treats that key as a cancel only if VarKey.IsNull
			// accepts it.
			var inputMethod = DocIdInputMethod;
			if (inputMethod == KeyInputMethod.None)
				return VarKey.Empty;

			return await InputDocIdAsync(inputMethod, modalService);
		}

		protected virtual async Task<VarKey> InputDocIdAsync(KeyInputMethod inputMethod, IGlobalModalService modalService = null)
		{
			// Falls back to the global window modal service when the caller passes none. The
			// current DocId is handed to the dialog.
			modalService = modalService ?? GetGlobalModalService();

			return await Infrastructure.InputDocIdAsync(modalService, inputMethod, DocId);
		}

		#endregion

		#region Editor methods

		public WidgetEditorModel TryGenerateEditorModel(DocumentRole role)
		{
			// Commands are collected before the groups are built, because the design-commands
			// group is built from the commands already in the model. Commands added after
			// PrepareGroups would not appear in it.
			var model = new WidgetEditorModel(role);

			var context = new WidgetEditorModelBuildingContext() { Model = model };
			PrepareCommands(context);
			OnPrepareCommands(context);
			PrepareGroups(context);

			return context.Model;
		}

		#region Commands

		protected void PrepareCommands(WidgetEditorModelBuildingContext context)
		{
			if (_configurationProviders == null)
				return;

			// One command instance is shared by all PropertyGrid providers and one by all DataForm
			// providers. Each provider still gets its own item, with itself as the command
			// parameter. Two PropertyGrid providers give two items that share one command and
			// differ only by parameter. Custom providers each get a new command.
			ICommand cmdGrid = null, cmdDataForm = null;
			foreach (IConfigurationProvider provider in _configurationProviders.Values)
			{
				ICommand editCmd = null;
				switch (provider.EditMethod)
				{
					case DataObjectEditMethod.PropertyGrid:
						if (cmdGrid == null)
							cmdGrid = CreateCommandForEditConfiguration(provider);
						editCmd = cmdGrid;
						break;

					case DataObjectEditMethod.DataForm:
						if (cmdDataForm == null)
							cmdDataForm = CreateCommandForEditConfiguration(provider);
						editCmd = cmdDataForm;
						break;

					case DataObjectEditMethod.Custom:
						editCmd = CreateCommandForEditConfiguration(provider);
						break;
				}

				if (editCmd != null)
				{
					var item = new CommandItem() { DisplayName = provider.DisplayName, Command = editCmd, CommandParameter = provider };
					context.Model.AddCommand(item);
				}
			}
		}

		protected virtual void OnPrepareCommands(WidgetEditorModelBuildingContext context)
		{
		}

		#endregion

		#region Groups

		protected void PrepareGroups(WidgetEditorModelBuildingContext context)
		{
			// Groups are added in this order: theme, document selection, design commands, click
			// action.
			PrepareGroupsStepOfTheme(context);
			PrepareGroupsStepOfDocId(context);
			PrepareGroupsStepOfDesignCommands(context);
			PrepareGroupsStepOfClickAction(context);
		}

		protected virtual void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
		{
			// The theme group is added for every widget, whether or not it has configurations.
			var group = new WidgetEditorModel.Group();

			var screen = new CrScreen() { TargetWidget = this };
			var part = new WidgetEditorModel.Part() { Screen = screen };
			group.Parts.Add(part);

			context.Model.Groups.Add(group);
		}

		#region Групп: выбор документа
		protected virtual void PrepareGroupsStepOfDocId(WidgetEditorModelBuildingContext context)
		{
			// Added only when DocId is used and can be entered, and when CreatePartForDocId
			// returns a part.
			if ((DocIdUsageFlags & DocIdUsageFlags.Use) == 0)
				return;

			if (DocIdInputMethod == KeyInputMethod.None)
				return;

			var part = CreatePartForDocId(context);
			if (part != null)
			{
				var group = new WidgetEditorModel.Group();
				group.Parts.Add(part);
				context.Model.Groups.Add(group);
			}
		}
		#endregion

		protected virtual void PrepareGroupsStepOfClickAction(WidgetEditorModelBuildingContext context)
		{
		}

		protected virtual void PrepareGroupsStepOfDesignCommands(WidgetEditorModelBuildingContext context)
		{
			var model = context.Model;
			// Skipped when no commands were collected, for example when there are no providers and
			// OnPrepareCommands adds nothing.
			if (model.Commands == null || model.Commands.Count == 0)
				return;

			WidgetEditorModel.Group group = new WidgetEditorModel.Group();

			var screen = new CommandsScreen(model.Commands) { TargetWidget = this };
			WidgetEditorModel.Part part = new WidgetEditorModel.Part() { Screen = screen };
			group.Parts.Add(part);

			model.Groups.Add(group);
		}

		protected virtual WidgetEditorModel.Part CreatePartForDocId(WidgetEditorModelBuildingContext context)
		{
			// An input method not listed here, including None, leaves the screen null, so no part
			// and no group are created. The part is read-only when DocIdUsageFlags includes
			// ReadOnly.
			ScreenBase screen = null;
			switch (DocIdInputMethod)
			{
				case KeyInputMethod.Default:
					screen = new DocIdScreen(null, null) { TargetWidget = this };
					break;

				case KeyInputMethod.TmaStatus:
					screen = new TmaScreen(TmaType.Status) { TargetWidget = this };
					break;

				case KeyInputMethod.TmaAnalog:
					screen = new TmaScreen(TmaType.Analog) { TargetWidget = this };
					break;

				case KeyInputMethod.TmaAccum:
					screen = new TmaScreen(TmaType.Accum) { TargetWidget = this };
					break;

				case KeyInputMethod.DocumentDocId:
					screen = new DocumentScreen("Выбор документа", "Документ", "Выбрать документ") { TargetWidget = this };
					break;

				case KeyInputMethod.DocumentTagDocId:
					screen = new DocIdWithLookupScreen("Выбор тега", "Тег", "Выбрать тег", true) { TargetWidget = this };
					break;

				case KeyInputMethod.BookmarkDocId:
					screen = new DocIdWithLookupScreen("Выбор закладки", "Закладка", "Выбрать закладку", true) { TargetWidget = this };
					break;

				case KeyInputMethod.UiProfileDocId:
					screen = new DocIdWithLookupScreen("Выбор профиля", "Профиль", "Выбрать профиль", true) { TargetWidget = this };
					break;

				case KeyInputMethod.TmTagListDocId:
					screen = new DocIdWithLookupScreen("Выбор пользовательского списка", "Польз.", "Выбрать список", true) { TargetWidget = this };
					break;

				case KeyInputMethod.TmEventMonitorDocId:
					screen = new DocIdWithLookupScreen("Выбор источника событий", "Источник событий", "Выбрать источник событий", true) { TargetWidget = this };
					break;

				case KeyInputMethod.DefaultWithChoicesDialog:
					screen = new DocIdWithLookupScreen(null, null, null, false) { TargetWidget = this };
					break;

				case KeyInputMethod.DefaultWithChoicesComboBox:
					screen = new DocIdWithLookupScreen(null, null, null, true) { TargetWidget = this };
					break;

				case KeyInputMethod.TmAddrList:
					screen = new DocIdScreen("Ввод ТМ-адресов через запятую", "ТМ-адреса") { TargetWidget = this };
					break;
			}

			if (screen == null)
				return null;

			return new WidgetEditorModel.Part() { Screen = screen, ReadOnly = (DocIdUsageFlags & DocIdUsageFlags.ReadOnly) != 0 };
		}

		#endregion

		#region Commands

		private ICommand CreateCommandForEditConfiguration(IConfigurationProvider configurationProvider)
		{
			// PropertyGrid and DataForm share the standard editor. The provider to edit arrives as
			// the command parameter, which is why one command instance can serve several
			// providers.
			switch (configurationProvider.EditMethod)
			{
				case DataObjectEditMethod.PropertyGrid:
				case DataObjectEditMethod.DataForm:
					return RelayCommand.Create<IConfigurationProvider>(EditProviderConfigurationStd);

				case DataObjectEditMethod.Custom:
					return CreateCommandForEditConfigurationCustom(configurationProvider);
			}

			return null;

			void EditProviderConfigurationStd(IConfigurationProvider provider)
			{
				// Edits a new data object taken from the provider, not the live one, so cancelling
				// the modal leaves the provider unchanged. IMemberwiseUpdate objects are merged
				// into the existing instance (isNewDataObject false). Other objects replace it
				// (true). Both paths set IsModified.
				object newDataObject = provider.GetNewDataObjectForEdit();

				EditableObject editObject = new EditableObject(newDataObject, provider.EditMethod);
				editObject.DialogHeight = provider.Height;
				editObject.DialogWidth = provider.Width;
				editObject.LabelColumnWidth = provider.LabelColumnWidth;
				if (!editObject.EditModal(false, provider.DisplayName))
					return;

				if (newDataObject is IMemberwiseUpdate)
				{
					provider.UpdateInstanceAfterEdit(newDataObject);
					OnConfigurationChangedPrivate(provider, false);
				}
				else
				{
					provider.ReplaceInstanceAfterEdit(newDataObject);
					OnConfigurationChangedPrivate(provider, true);
				}
			}
		}

		protected virtual ICommand CreateCommandForEditConfigurationCustom(IConfigurationProvider configurationProvider)
		{
			return RelayCommand.Create<IConfigurationProvider>(EditProviderConfigurationCustom);

			void EditProviderConfigurationCustom(IConfigurationProvider provider)
			{
				// Nothing changes if the provider has no object to edit, the edit is not
				// confirmed, or no result object is returned. The captured provider goes to
				// EditConfigurationDataObject and the parameter provider receives the result. Each
				// Custom provider gets its own command, so both refer to the same provider when
				// the command is run from its item.
				object inDataObject = provider.GetNewDataObjectForEdit();
				if (inDataObject == null)
					return;

				object outDataObject;
				bool isEdited = EditConfigurationDataObject(configurationProvider, inDataObject, out outDataObject);
				if (!isEdited)
					return;

				if (outDataObject == null)
					return;

				provider.ReplaceInstanceAfterEdit(outDataObject);
				OnConfigurationChangedPrivate(provider, true);
			}
		}

		protected virtual bool EditConfigurationDataObject(IConfigurationProvider configurationProvider, object inDataObject, out object outDataObject)
		{
			// By default nothing is edited, so custom editing does nothing until a subclass
			// overrides this method.
			outDataObject = null;
			return false;
		}

		#endregion

		#endregion

		#region CollectContextMenu() / SetCanvasOffset()

		public virtual void CollectContextMenu(CollectorContext context)
		{
		}

		#region GetCanvasOffset()

		public void GetCanvasOffset(out Corner canvasCorner, out double offsetX, out double offsetY)
		{
			// Left is used unless left is NaN and right is set, and top is used unless top is NaN
			// and bottom is set. So left wins when both are set, and both NaN gives TopLeft with
			// NaN offsets. Left NaN with right 20 gives a right-side anchor at offset 20.
			bool isL = (!Double.IsNaN(_canvasLeft) || Double.IsNaN(_canvasRight));
			bool isT = (!Double.IsNaN(_canvasTop) || Double.IsNaN(_canvasBottom));

			if (isL)
			{
				if (isT)
				{
					// LT
					canvasCorner = Corner.TopLeft;
					offsetX = _canvasLeft;
					offsetY = _canvasTop;
					return;
				}
				else
				{
					// LB
					canvasCorner = Corner.BottomLeft;
					offsetX = _canvasLeft;
					offsetY = _canvasBottom;
					return;
				}
			}
			else
			{
				if (isT)
				{
					// RT
					canvasCorner = Corner.TopRight;
					offsetX = _canvasRight;
					offsetY = _canvasTop;
					return;
				}
				else
				{
					// RB
					canvasCorner = Corner.BottomRight;
					offsetX = _canvasRight;
					offsetY = _canvasBottom;
					return;
				}
			}
		}

		#endregion

		#region SetCanvasOffset()

		public void SetCanvasOffset(Corner canvasCorner, double offsetX, double offsetY)
		{
			// Sets the chosen pair and sets the opposite pair to NaN, so at most one side per axis
			// is anchored. Each setter that actually changes a value sets IsModified. Unknown
			// corners change nothing.
			switch (canvasCorner)
			{
				case Corner.TopLeft:
					{
						CanvasLeft = offsetX;
						CanvasTop = offsetY;
						CanvasRight = Double.NaN;
						CanvasBottom = Double.NaN;
						return;
					}

				case Corner.TopRight:
					{
						CanvasLeft = Double.NaN;
						CanvasTop = offsetY;
						CanvasRight = offsetX;
						CanvasBottom = Double.NaN;
						return;
					}

				case Corner.BottomLeft:
					{
						CanvasLeft = offsetX;
						CanvasTop = Double.NaN;
						CanvasRight = Double.NaN;
						CanvasBottom = offsetY;
						return;
					}

				case Corner.BottomRight:
					{
						CanvasLeft = Double.NaN;
						CanvasTop = Double.NaN;
						CanvasRight = offsetX;
						CanvasBottom = offsetY;
						return;
					}

				default:
					return;
			}
		}

		public void SetCanvasOffsetAsTopLeftByCenter(double centerX, double centerY)
		{
			// A NaN size counts as 0. A center of (100, 50) with size 40×20 gives left 80 and top
			// 40.
			double width = !double.IsNaN(_width) ? _width : 0;
			double height = !double.IsNaN(_height) ? _height : 0;

			CanvasLeft = centerX - width / 2;
			CanvasTop = centerY - height / 2;
			CanvasRight = Double.NaN;
			CanvasBottom = Double.NaN;
		}

		/// <summary>
		/// Turns right or bottom anchoring into left or top anchoring, using the canvas size. A
		/// canvas 800 wide with right offset 20 and width 100 gives left 680. Only the axes that
		/// are not already left or top are converted, so TopRight keeps its top value.
		/// </summary>
		public void CoerceCanvasOffsetAsTopLeft(double canvasWidth, double canvasHeight)
		{
			Corner corner;
			double offsetX, offsetY;
			GetCanvasOffset(out corner, out offsetX, out offsetY);
			if (corner == Corner.TopLeft)
				return;

			double width = !double.IsNaN(_width) ? _width : 0;
			double height = !double.IsNaN(_height) ? _height : 0;

			switch (corner)
			{
				case Corner.TopRight:
					{
						CanvasLeft = canvasWidth - offsetX - width;
						CanvasRight = Double.NaN;
						break;
					}

				case Corner.BottomLeft:
					{
						CanvasTop = canvasHeight - offsetY - height;
						CanvasBottom = Double.NaN;
						break;
					}

				case Corner.BottomRight:
					{
						CanvasLeft = canvasWidth - offsetX - width;
						CanvasRight = Double.NaN;
						CanvasTop = canvasHeight - offsetY - height;
						CanvasBottom = Double.NaN;
						break;
					}
			}
		}

		/// <summary>Pixel-координаты центра body Widget-а</summary>
		public Point GetCanvasPointOfWidgetCenter(double canvasWidth, double canvasHeight)
		{
			Corner corner;
			double offsetX, offsetY;
			GetCanvasOffset(out corner, out offsetX, out offsetY);

			double widthW = !double.IsNaN(_width) ? _width : 0;
			double heightW = !double.IsNaN(_height) ? _height : 0;

			switch (corner)
			{
				case Corner.TopLeft: return new Point(offsetX + widthW / 2, offsetY + heightW / 2);

				case Corner.TopRight: return new Point(canvasWidth - offsetX - widthW / 2, offsetY + heightW / 2);

				case Corner.BottomLeft: return new Point(offsetX + widthW / 2, canvasHeight - offsetY - heightW / 2);

				case Corner.BottomRight: return new Point(canvasWidth - offsetX - widthW / 2, canvasHeight - offsetY - heightW / 2);

				default: return default(Point);
			}
		}

		#endregion

		#endregion

		#region ShowToast()

		public void ShowToast(string content)
		{
			// Passes no title, so the message content is the only text shown. Errors go through
			// the service's separate ShowError call.
			Infrastructure.ToastService.Show(null, content, false);
		}

		public void ShowToastError(string content)
		{
			Infrastructure.ToastService.ShowError(null, content, true);
		}

		#endregion

		#region IDisposable, FinalDispose

		public void FinalDispose()
		{
			// Reached from OnDeactivate when closing. Dispose(true) releases managed resources as
			// well as unmanaged ones, and the finalizer is then suppressed.
			InDisposing = true;
			Dispose(true);
			GC.SuppressFinalize(this);
        }

        ~LightDocument()
        {
            // The finalizer passes false, so only ReleaseUnmanagedResources runs on this path.
            // Managed objects may already have been finalized by then.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
	        // Unmanaged resources are released first, then managed ones, and the managed step runs
	        // only for an explicit dispose.
	        ReleaseUnmanagedResources();
	        if (disposing)
            {
                ReleaseManagedResources();
            }
        }

		protected virtual void ReleaseManagedResources()
		{
		}

		protected virtual void ReleaseUnmanagedResources()
		{
		}

		#endregion

		#region Test

		/// <summary>
		/// Called by Serializer.WriteOtherElements for each provider it saves, before that
		/// provider's element is written.
		/// </summary>
		protected virtual void SerializeTestHook(IConfigurationProvider provider)
		{
		}

		#endregion
	}
}
