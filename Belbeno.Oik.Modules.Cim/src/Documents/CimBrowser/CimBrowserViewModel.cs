/*
 * Backs the CIM browser document: it creates three linked tree models and drives them, and runs a
 * link mode that follows the clipboard's TM status. Customization loads CIM classes and equipment
 * containers, initializes the three tree models and then loads only the first tree. Navigation
 * goes through the Show, Tree2_Show and Tree3_Show overloads. Each is guarded by TryBeginTask, so
 * a newer request cancels an unfinished one, and trees scroll the view by backslash-joined node
 * paths. In link mode, a change to the mode, the clipboard status or the chosen role recomputes
 * EffectiveLinkRole and passes it to the second tree.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Cim.Data;
using Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree1;
using Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2;
using Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3;
using Belbeno.Oik.Modules.Cim.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Data;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
	/// <summary>
	/// A new instance is created for every import, so each opened browser has its own trees, task
	/// context and link state.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(ICimBrowser))]
	internal sealed class CimBrowserViewModel : Document, ICimBrowser, ICimBrowserInternal
	{
		private readonly IAppClipboard _appClipboard;
		private readonly IOikDataApi _api;

		[ImportingConstructor]
		public CimBrowserViewModel(
			IInfrastructure infr,
			IAppClipboard appClipboard,
			IOikDataApi api
		)
		{
			_appClipboard = appClipboard;
			_api = api;

			DisplayName = "CIM Модель";

			// The data context is created before the tree models, which reach it later through
			// this owner during customization and navigation.
			CimDataContext = new DataContext(infr);
			T1Model = new T1Model(this, infr);
			T2Model = new T2Model(this, infr, api);
			T3Model = new T3Model(this, infr);

			CloseLinkModeScreenCommand = new Tin.Core.Commands.RelayCommand(
				it =>
				{
					LinkModeScreen?.Close();
				}
			);

			ShowTmBrowserCommand = new Tin.Core.Commands.RelayCommand(
				it =>
				{
				}
			);
		}

		protected override void OnBaseCreated()
		{
			base.OnBaseCreated();
			OverrideViewType(typeof(CimBrowserView));
		}

		private ICimBrowserView _view;

		/// <summary>
		/// Only one view is accepted for the model's lifetime: a second, different view throws, and
		/// a view that is not an ICimBrowserView fails the null check.
		/// </summary>
		protected override void OnViewAttached(object view, object context)
		{
			if (_view != null && view != _view)
			{
				throw new SystemException("ERROR");
			}

			_view = view as ICimBrowserView;
			ArgumentNullException.ThrowIfNull(_view, "View");
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			_view.OnModelLoaded(this);
		}

		public override object GetView(object context = null)
		{
			// Returns the attached view once there is one, so callers get the instance this model
			// is bound to.
			return _view ?? base.GetView(context);
		}

		public override bool UseCustomization => true;

		public override bool CustomizationImplementationIsSync => false;

		/// <summary>
		/// Data comes before trees: CIM classes and equipment containers are loaded first, the
		/// three trees are initialized one after another, and only the first tree is filled here;
		/// the second and third are filled later through the Show methods.
		/// </summary>
		protected override async Task CustomizeImplAsync(
			bool isInitial,
			DocumentCustomizationPoint point,
			VarKey docId,
			object documentContext
		)
		{
			await CimDataContext.EnsureCimClassesLoaded();
			await CimDataContext.LoadEquipmentContainers();

			await T1Model.Initialize();
			await T2Model.Initialize();
			await T3Model.Initialize();

			await T1Model.Load();
		}

		public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnActivation;

		/// <summary>
		/// On activation, clipboard tracking resumes only while link mode is on; deactivation
		/// unwires it whatever the mode.
		/// </summary>
		protected override void OnPollingActivated(bool isFirst)
		{
			LinkModeScreen?.Activate();

			if (IsLinkMode)
			{
				WireClipboard();
			}
		}

		protected override void OnPollingDeactivated(bool isLast)
		{
			UnWireClipboard();

			LinkModeScreen?.Deactivate(isLast);
		}

		public override bool IsSerializable => false;

		internal DataContext CimDataContext { get; }

		DataContext ICimBrowserInternal.CimDataContext => CimDataContext;

		#region Trees

		public T1Model T1Model { get; }
		public T2Model T2Model { get; }
		public T3Model T3Model { get; }

		#endregion Trees

		#region LinkMode

		private bool _isLinkMode;

		/// <summary>
		/// Order matters here. Notifications go out first. Then the clipboard is wired or unwired,
		/// and wiring at once copies the current status into CurrentTmStatus. Then the second tree
		/// is updated. Last, the floating panel is shown in the bottom-right corner or closed.
		/// </summary>
		public bool IsLinkMode
		{
			get => _isLinkMode;
			set
			{
				if (value == _isLinkMode)
				{
					return;
				}

				_isLinkMode = value;
				OnPropertyChanged(nameof(EffectiveLinkRole));
				NotifyOfPropertyChange(nameof(IsLinkMode));

				if (value)
				{
					WireClipboard();
				}
				else
				{
					UnWireClipboard();
				}

				ProceedLinkMode();

				if (value)
				{
					EnsureLinkModeScreen().Show(
						GetLinkModeViewModel(),
						Corner.BottomRight,
						0,
						0,
						false
					);
				}
				else
				{
					LinkModeScreen?.Close();
				}
			}
		}

		#region LinkModeScreen

		private FloatScreen _linkModeScreen;

		public FloatScreen LinkModeScreen
		{
			get => _linkModeScreen;
			private set
			{
				if (Equals(_linkModeScreen, value))
				{
					return;
				}

				_linkModeScreen = value;
				OnPropertyChanged(nameof(LinkModeScreen));
			}
		}

		/// <summary>
		/// The floating panel is created lazily. Its visibility handler turns link mode off when
		/// the panel is hidden, for example by its close button. When link mode itself closes the
		/// panel, _isLinkMode is already false, so that assignment does nothing.
		/// </summary>
		private FloatScreen EnsureLinkModeScreen()
		{
			if (LinkModeScreen == null)
			{
				LinkModeScreen =
					new FloatScreen
					{
						UsesCloseButton = true,
						AllowDragOutOfView = true
					};

				LinkModeScreen.VisibleChangedEvent.AddHandler(
					(bool visible) =>
					{
						if (!visible)
						{
							IsLinkMode = false;
						}
					}
				);

				NotifyOfPropertyChange(() => LinkModeScreen);

				LinkModeScreen.Activate();
			}

			return LinkModeScreen;
		}

		#endregion LinkModeScreen

		private LinkModeViewModel _linkModeViewModel;

		private LinkModeViewModel GetLinkModeViewModel()
		{
			// One LinkModeViewModel is kept and reused each time the panel is shown.
			return _linkModeViewModel ??= new LinkModeViewModel(this);
		}

		#region Link mode

		/// <summary>
		/// Lists the ConductingEquipmentTmStatusRole members as an enum data source for binding.
		/// </summary>
		public System.Collections.Generic.IEnumerable<EnumMemberViewModel> LinkRoles
			=> EnumDataSource.FromType<ConductingEquipmentTmStatusRole>();

		#region CurrentTmStatus

		private TmStatus _currentTmStatus;

		/// <summary>
		/// Set only from the clipboard handler; each change re-evaluates the effective role and
		/// forwards it.
		/// </summary>
		public TmStatus CurrentTmStatus
		{
			get => _currentTmStatus;
			private set
			{
				if (value == _currentTmStatus)
				{
					return;
				}

				_currentTmStatus = value;
				OnPropertyChanged(nameof(EffectiveLinkRole));
				NotifyOfPropertyChange(nameof(CurrentTmStatus));

				ProceedLinkMode();
			}
		}

		#endregion CurrentTmStatus

		#region CurrentLinkRole

		private ConductingEquipmentTmStatusRole _currentLinkRole = ConductingEquipmentTmStatusRole.SwitchState;

		public ConductingEquipmentTmStatusRole CurrentLinkRole
		{
			get => _currentLinkRole;
			set
			{
				if (value == _currentLinkRole)
				{
					return;
				}

				_currentLinkRole = value;
				OnPropertyChanged(nameof(EffectiveLinkRole));
				NotifyOfPropertyChange(nameof(CurrentLinkRole));

				ProceedLinkMode();
			}
		}

		#endregion CurrentLinkRole

		/// <summary>
		/// The result is Unknown unless link mode is on and the clipboard holds a status. For
		/// example, link mode on with no status gives Unknown even when CurrentLinkRole is
		/// SwitchState.
		/// </summary>
		public ConductingEquipmentTmStatusRole EffectiveLinkRole =>
			IsLinkMode && CurrentTmStatus != null
				? CurrentLinkRole
				: ConductingEquipmentTmStatusRole.Unknown;

		/// <summary>
		/// Holds the last role passed to the second tree, so repeated updates with the same role
		/// can be skipped.
		/// </summary>
		private ConductingEquipmentTmStatusRole _proceededLinkRole;

		/// <summary>
		/// Forwards the effective role to the second tree only when it differs from the last one
		/// forwarded, unless forceUpdate is set. The role is recorded in finally, so an update that
		/// throws still counts as done and is not retried without forcing.
		/// </summary>
		internal void ProceedLinkMode(bool forceUpdate = false)
		{
			var effectiveLinkRole = EffectiveLinkRole;

			if (!forceUpdate && effectiveLinkRole == _proceededLinkRole)
			{
				return;
			}

			try
			{
				T2Model.ProceedLinkMode(effectiveLinkRole);
			}
			finally
			{
				_proceededLinkRole = effectiveLinkRole;
			}
		}

		/// <summary>
		/// Subscribes and then reads the clipboard at once, so a status that is already present is
		/// picked up without waiting for a change.
		/// </summary>
		private void WireClipboard()
		{
			_appClipboard.TmStatusChangedEvent.AddHandler(OnClipboardTmStatusChanged);
			OnClipboardTmStatusChanged();
		}

		private void UnWireClipboard()
		{
			_appClipboard.TmStatusChangedEvent.RemoveHandler(OnClipboardTmStatusChanged);
		}

		private void OnClipboardTmStatusChanged()
		{
			CurrentTmStatus = _appClipboard.TmStatus;
		}

		#endregion Link mode

		public ICommand CloseLinkModeScreenCommand { get; }

		public ICommand ShowTmBrowserCommand { get; }

		#endregion LinkMode

		#region Task context

		/// <summary>
		/// The most recently started navigation task; TryBeginTask decides whether a new request
		/// cancels it or is refused.
		/// </summary>
		private TaskContext _lastTaskContext;

		/// <summary>
		/// Must run on the UI thread, or it throws. If the previous task is unfinished and smart
		/// while the new one is not, the new one is refused and false is returned. In every other
		/// unfinished case the previous task is cancelled. On success, _lastTaskContext holds the
		/// new context, which callers capture before awaiting.
		/// </summary>
		private bool TryBeginTask(bool isSmart)
		{
			if (!Oik.Utils.UiUtil.UiDispatcher.CheckAccess())
			{
				throw new Oik.Utils.BelbenoException("not UI-thread");
			}

			if (_lastTaskContext != null && !_lastTaskContext.IsFinished)
			{
				if (_lastTaskContext.IsSmart && !isSmart)
				{
					return false;
				}

				_lastTaskContext.Cancel();
			}

			_lastTaskContext = new TaskContext(isSmart);

			return true;
		}

		#endregion Task context

		#region Commands

		/// <summary>
		/// Maps an equipment onto the Guid overload. With asTopologyRoot, the third tree is rebuilt
		/// around the equipment with nothing selected. Otherwise the equipment is the node to
		/// select, and the tree is rebuilt around it only if it is not already there. A missing
		/// container gives Guid.Empty, which skips the first and second trees.
		/// </summary>
		internal async Task Show(
			ConductingEquipment conductingEquipment,
			bool asTopologyRoot
		)
		{
			var conductingEquipmentId = conductingEquipment.Resource.Id;
			var containerId = conductingEquipment.EquipmentContainer?.Resource.Id ?? Guid.Empty;
			var tree3SelectNodeId = asTopologyRoot ? Guid.Empty : conductingEquipmentId;
			var tree3RootId = conductingEquipmentId;

			await Show(
				containerId,
				conductingEquipmentId,
				tree3SelectNodeId,
				tree3RootId
			);
		}

		public async Task Show(
				Guid containerId,
				Guid equipmentId,
				Guid tree3SelectNodeId,
				Guid tree3RootId
		)
		{
			// Starts a smart task, which a later non-smart request cannot interrupt; only another
			// smart request cancels it.
			if (!TryBeginTask(true))
			{
				return;
			}

			// Captured locally because _lastTaskContext may be replaced by a newer request while
			// this one awaits.
			var taskContext = _lastTaskContext;

			try
			{
				await Show(
					taskContext,
					containerId,
					equipmentId,
					tree3SelectNodeId,
					tree3RootId
				);
			}
			finally
			{
				// The task is finished even on failure, so TryBeginTask no longer treats it as
				// running.
				taskContext.Finish();
			}
		}

		/// <summary>
		/// Steps follow tree order: select the container in the first tree and load its equipment
		/// into the second, then select the equipment there, then update the third tree. A
		/// Guid.Empty id skips its step.
		/// </summary>
		private async Task Show(
			TaskContext taskContext,
			Guid containerId,
			Guid equipmentId,
			Guid tree3SelectNodeId,
			Guid tree3RootId
		)
		{
			if (containerId != Guid.Empty)
			{
				T1Model.TrySelectNode(containerId);
				await Tree2_Show(taskContext, containerId);
			}

			if (equipmentId != Guid.Empty)
			{
				T2Model.TrySelectNode(equipmentId);
			}

			await Tree3_Show(taskContext, tree3SelectNodeId, tree3RootId);
		}

		internal async Task Tree2_Show(EquipmentContainerBase container)
		{
			if (!TryBeginTask(isSmart: false))
			{
				return;
			}

			var taskContext = _lastTaskContext;

			try
			{
				await Tree2_Show(taskContext, container);
			}
			finally
			{
				taskContext.Finish();
			}
		}

		private async Task Tree2_Show(
			TaskContext taskContext,
			EquipmentContainerBase container
		)
		{
			await T2Model.LoadDirectEquipments(taskContext, container);
		}

		/// <summary>
		/// Returns quietly when the id does not resolve to an EquipmentContainerBase, null
		/// included.
		/// </summary>
		private async Task Tree2_Show(
			TaskContext taskContext,
			Guid equipmentContainerId
		)
		{
			if (await CimDataContext.GetCimObjectInfo(equipmentContainerId) is not EquipmentContainerBase equipmentContainer)
			{
				return;
			}

			await Tree2_Show(taskContext, equipmentContainer);
		}

		/// <summary>
		/// Rebuilds the third tree rooted at the equipment without selecting any node.
		/// </summary>
		internal async Task Tree3_ShowAsRoot(Guid conductingEquipmentId)
		{
			await Tree3_Show(
				Guid.Empty,
				conductingEquipmentId
			);
		}

		internal async Task Tree3_Show(Guid selectNodeId, Guid rootId)
		{
			if (!TryBeginTask(false))
			{
				return;
			}

			var taskContext = _lastTaskContext;

			try
			{
				await Tree3_Show(taskContext, selectNodeId, rootId);
			}
			finally
			{
				taskContext.Finish();
			}
		}

		/// <summary>
		/// A node to select that is already in the tree is just selected, and the tree is kept.
		/// Otherwise a non-empty root rebuilds the tree; after a cancel nothing more happens, and
		/// selection is retried only when it differs from the root. With both ids empty, or an
		/// unknown selection and no root, the tree is cleared.
		/// </summary>
		private async Task Tree3_Show(TaskContext taskContext, Guid selectNodeId, Guid rootId)
		{
			if (selectNodeId != Guid.Empty && T3Model.TrySelectNode(selectNodeId))
			{
				return;
			}

			if (rootId != Guid.Empty)
			{
				await T3Model.SetRootNode(taskContext, rootId);

				if (taskContext.IsCanceled)
				{
					return;
				}

				if (selectNodeId != rootId)
				{
					T3Model.TrySelectNode(selectNodeId);
				}

				return;
			}

			T3Model.Clear();
		}

		#endregion Commands

		/// <summary>
		/// Paths come from NodeBase.GetNodePath and are handed to the attached view.
		/// </summary>
		public void Tree1_BringPathIntoView(string nodePath) => _view.Tree1_BringPathIntoView(nodePath);

		public void Tree2_BringPathIntoView(string nodePath) => _view.Tree2_BringPathIntoView(nodePath);

		public void Tree3_BringPathIntoView(string nodePath) => _view.Tree3_BringPathIntoView(nodePath);

		#region ICimBrowserInternal.

		/// <summary>
		/// Selection and load-on-demand callbacks from the view are passed straight to the matching
		/// tree model.
		/// </summary>
		async Task ICimBrowserInternal.Tree1_OnSelectionChanged()
		{
			await T1Model.OnSelectionChanged();
		}

		async Task ICimBrowserInternal.Tree2_OnSelectionChanged()
		{
			await T2Model.OnSelectionChanged();
		}

		async Task ICimBrowserInternal.Tree3_OnSelectionChanged()
		{
			await T3Model.OnSelectionChanged();
		}

		async Task ICimBrowserInternal.Tree3_OnLoadOnDemand(Tree3.Node node)
		{
			await T3Model.LoadOnDemand(node);
		}

		#endregion ICimBrowserInternal.
	}
}
