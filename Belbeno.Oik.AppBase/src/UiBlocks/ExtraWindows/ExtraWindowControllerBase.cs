/*
 * Controls one detached window that hosts a workspace holder outside the main shell. It creates
 * the window through a subclass, keeps the title and icon in step with the workspace, shows or
 * restores the window, and coordinates closing in both directions. A close the user starts passes
 * through WindowClosing, which may ask the holder's close guard and close again once the guard
 * agrees. A close the model starts arrives through OwnerDeactivated and closes the window without
 * the guard. The flags _closingFromWindow, _closingFromModel and _actuallyClosing stop each path
 * from setting off the other. CreateWindow must run before any member that touches Window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.UiBlocks.WindowMenuNs;
using AppBaseNs.Windows;
using Caliburn.Micro;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
    //---------------------------------------------------------

    public abstract class ExtraWindowControllerBase
    {
        public IWorkspaceHolder Owner { get; }

        private readonly Infrastructure _infr;
        private readonly IModelTags   _modelTags;
        private readonly IGuardClose  _closeGuard;

        /// <summary>
        /// Read by WindowClosing. Close and CloseAsync overwrite it, and the value stays in force
        /// for later closes; OwnerDeactivated clears it for closes the model starts.
        /// </summary>
        private bool _useCloseGuard = true;

        /// <summary>
        /// Set while WindowClosed deactivates the owner, so OwnerDeactivated, if it is raised
        /// during that call, returns without closing the window again.
        /// </summary>
        private bool _closingFromWindow;
        /// <summary>
        /// Set when the owner closed first, so WindowClosed skips deactivating the owner a second
        /// time.
        /// </summary>
        private bool _closingFromModel;
        /// <summary>
        /// Tells the next WindowClosing to let the close through without asking the guard; that
        /// branch resets the flag as it uses it.
        /// </summary>
        private bool _actuallyClosing;
        /// <summary>
        /// True only while the guard's CanClose call is running; Show and TwoPhaseShow do nothing
        /// during that time.
        /// </summary>
        private bool _inCanClose;

        private ExtraWindowMenuViewModel     _quickMenu;
        private WindowMenuButtonViewModel    _quickMenuButton;

        /// <summary>
        /// Non-null while a CloseAsync call is pending. WindowClosed completes it with true, and
        /// CompleteCloseAsCancelled completes it with false and clears it.
        /// </summary>
        private TaskCompletionSource<bool>   _closeCompletionSource;

        /// <summary>
        /// Captured at the start of WindowClosing and read in WindowClosed to choose whether
        /// deactivating the owner checks that it may close.
        /// </summary>
        private bool _inGentleRemovingFromParent;

        //---------------------------------------------------------------------------

        public LockOverlayViewModel LockOverlay => _infr.LockOverlay;

        //---------------------------------------------------------------------------

        protected ExtraWindowControllerBase(IWorkspaceHolder owner)
        {
            _infr       = Infrastructure.Instance;
            Owner       = owner;
            _modelTags  = owner as IModelTags; // temporal crutch!
            // The owner itself serves as the close guard, so WindowClosing asks it before a user
            // close goes ahead.
            _closeGuard = owner;

            //---

            BackCommand = new RelayCommand(async _ =>
                                           {
                                               // Back and Forward act only on canvas workspaces;
                                               // for any other workspace the CanExecute lambdas
                                               // keep both commands disabled.
                                               if (Owner?.Workspace is not ICanvasWorkspace workspace)
                                                   return;

                                               await workspace.GoBack();
                                               // A navigation step can change both CanGoBack and
                                               // CanGoForward, so WPF is told to query every
                                               // command's CanExecute again instead of waiting for
                                               // the next input event.
                                               CommandManager.InvalidateRequerySuggested();
                                           },
                                           _ => Owner?.Workspace is ICanvasWorkspace workspace && workspace.CanGoBack());

            ForwardCommand = new RelayCommand(async _ =>
                                              {
                                                  if (Owner?.Workspace is not ICanvasWorkspace workspace)
                                                      return;

                                                  await workspace.GoForward();
                                                  CommandManager.InvalidateRequerySuggested();
                                              },
                                              _ => Owner?.Workspace is ICanvasWorkspace workspace && workspace.CanGoForward());

            ToMainWindowCommand = new RelayCommand(async _ => await _infr.Shell.MoveWorkspaceHolder(Owner, WorkspaceOwnerType.ShellTabs));
        }

        //---------------------------------------------------------------------------
        // public

        public event EventHandler WindowActivated
        {
            // Forwards to the window's own event, so subscribing before CreateWindow throws
            // because Window is still null.
            add => Window.Activated += value;
            remove => Window.Activated -= value;
        }

        public IExtraWindow Window { get; private set; }

        public void CreateWindow()
        {
            // The quick menu exists only when the holder already has a workspace; otherwise
            // QuickMenuContent and QuickMenuButton stay null.
            if (Owner.Workspace != null) {
                _quickMenu = new (Owner);
                _quickMenuButton = new (_quickMenu);
            }

            Window = CreateWindowCore();
            Window.SetShowInTaskbar(false);
            // Makes this controller the Caliburn action target for the window, so action messages
            // in its XAML resolve their methods on this controller.
            Window.Control.SetValue(Caliburn.Micro.Action.TargetProperty, this);

            SetWindowTitleAndIcon();

            // Any workspace property change refreshes both the title and the icon; WindowClosed
            // removes this handler only when Patch1 is enabled.
            if (Owner.Workspace != null)
                Owner.Workspace.PropertyChanged += Workspace_PropertyChanged;

            Owner.Activate();
            Owner.Deactivated += OwnerDeactivated;

            // The Closing and Closed handlers are attached last, once Window and its title and
            // icon are set up.
            WireWindow();
        }

        //---

        private void Workspace_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SetWindowTitleAndIcon();
        }

        //---

        public void Show(bool asIs)
        {
            // A show request that arrives during the guard's CanClose is ignored, so the window is
            // not shown again while its close is being decided.
            if (_inCanClose)
                return;

            //---

            if (asIs) {
                // With asIs the current state and z-order are kept; otherwise a minimized window
                // is restored and then raised.
                Window.Show();
            }
            else {
                if (Window.WindowState == WindowState.Minimized)
                    Window.WindowState = WindowState.Normal;

                Window.Show();
                Window.BringToFront();
            }
        }

        public void TwoPhaseShow(WorkspacePreferences settings)
        {
            if (_inCanClose)
                return;

            //---
            var window  = Window;
            // The saved bounds are applied before any state change, so they describe the
            // normal-size rectangle.
            var state   = settings.WindowState;

            //---

            window.Top      = settings.Top;
            window.Left     = settings.Left;
            window.Width    = settings.Width;
            window.Height   = settings.Height;

            //---

            if (state == WindowState.Maximized) {
                // Maximized is applied after Show, with the saved bounds already set, so those
                // bounds become the size the window restores to. Any other state is set before
                // Show, so the window appears in it at once.
                window.Show();
                window.WindowState = WindowState.Maximized;
            }
            else {
                window.WindowState = state;
                window.Show();
            }
        }

        //---

        public void Close(bool useCloseGuard)
        {
            // The flag persists after this call and applies to any later close of the window as
            // well.
            _useCloseGuard = useCloseGuard;
            Window.Close();
        }

        public Task<bool> CloseAsync(bool useCloseGuard)
        {
            _useCloseGuard = useCloseGuard;

            // A second call while a close is pending returns the same task and does not close
            // again. The task resolves to true once the window closes, or to false if the close is
            // cancelled.
            if (_closeCompletionSource == null) {
                _closeCompletionSource = new ();
                Window.Close();
            }

            return _closeCompletionSource.Task;
        }

        //---

        private void SetWindowTitleAndIcon()
        {
            SetWindowTitle();
            SetWindowIcon();
        }

        private void SetWindowIcon()
        {
            var iconUri = Owner.Workspace?.IconUri;
            // A workspace without an icon URI clears the window icon rather than keeping the old
            // one.
            Window.Icon = iconUri != null ? new System.Windows.Media.Imaging.BitmapImage(iconUri) : null;
        }

        private void SetWindowTitle()
        {
            Window.Header = Owner.Workspace?.FullDisplayName;
        }

        //---

        public string GetWindowTitle() => Window?.Header?.ToString();

        /// <summary>
        /// Returns null when there is no window or when its icon is not an ImageSource.
        /// </summary>
        public System.Windows.Media.ImageSource GetWindowIcon() => Window?.Icon as System.Windows.Media.ImageSource;

        //---------------------------------------------------------------------------
        // quick menu: public

        public ICommand BackCommand { get; }

        public ICommand ForwardCommand { get; }

        public ICommand ToMainWindowCommand { get; }

        public object QuickMenuContent => _quickMenu;

        public object QuickMenuButton => _quickMenuButton;        

        //---------------------------------------------------------------------------
        // protected

        protected void WindowClosing(ref bool? cancel)
        {
            // Gentle removal skips every check and leaves cancel unchanged, so the window closes
            // without asking the guard.
            _inGentleRemovingFromParent = InGentleRemovingFromParent();

            if (_inGentleRemovingFromParent) {
                return;
            }

            // Another handler has already cancelled the close, so a pending CloseAsync resolves to
            // false.
            if (cancel == true) {
                CompleteCloseAsCancelled();
                return;
            }

            // This is the second pass after the guard agreed, or a close the model started; the
            // close goes through once and the flag is reset.
            if (_actuallyClosing) {
                _actuallyClosing = false;
                return;
            }

            if (_closeGuard == null)
                return;

            if (_useCloseGuard == false) 
                return;

            // completed tells the callback whether this method has already returned; shouldEnd
            // tells this method whether the callback has already run.
            bool completed = false;
            bool shouldEnd = false;
            var localCancel = cancel;

            _inCanClose = true;
            try {
                // If the callback runs before CanClose returns, its answer applies here: true
                // leaves cancel as it was and the window closes now, false cancels the close. If
                // the callback runs later, this method cancels the current close. The callback,
                // seeing completed, then calls Window.Close again with _actuallyClosing set, so
                // the second WindowClosing passes straight through.
                _closeGuard.CanClose(canClose => {
                    Execute.OnUIThread(() => {
                        if (completed&&canClose) {
                            _actuallyClosing = true;
                            Window.Close();
                        }
                        else if (!canClose) {
                            localCancel = true;
                            CompleteCloseAsCancelled();
                        }

                        shouldEnd = true;
                    });
                });
            }
            catch (BelbenoCancelException) {
                // The guard can refuse by throwing BelbenoCancelException; shouldEnd stays false,
                // so the code below cancels the close.
                localCancel = true;
                CompleteCloseAsCancelled();
            }
            finally {
                _inCanClose = false;
            }

            if (shouldEnd) {
                cancel = localCancel;
                return;
            }
          
            // The guard's answer is still pending, so this close is cancelled for now and the
            // callback closes the window later.
            completed = true;
            cancel    = true;
        }

        //---

        protected void WindowClosed(object sender, EventArgs ea)
        {
            InGentleRemovingFromParent();
            // The window's handlers and the owner subscription are removed before the owner is
            // deactivated below, so that deactivation cannot reach OwnerDeactivated or this
            // window's closing handlers again.
            UnWireWindow();
            Owner.Deactivated -= OwnerDeactivated;

            //---

            if (JoFeature.Patch1.IsEnabled) {
                // detaching from workspace model
                if (Owner.Workspace != null)
                    Owner.Workspace.PropertyChanged -= Workspace_PropertyChanged;

                // disposing top-right menu stuff
                _quickMenu?.FinalDispose();
                _quickMenu = null;
                _quickMenuButton = null;
            }

            //---

            try {
                // The owner closed first and is already deactivated. The return still runs the
                // finally block but skips clearing Window below.
                if (_closingFromModel)
                    return;

                _closingFromWindow = true;

                if (_inGentleRemovingFromParent)
                    // this deativates with NOT-verification of close-possibility
                    Owner.Deactivate(false);
                else
                    // this deativates WITH verification of close-possibility
                    Owner.Deactivate(true);

                _closingFromWindow = false;
            }
            finally {
                // Resolves a pending CloseAsync with true even if deactivation throws.
                _closeCompletionSource?.SetResult(true);
            }

            if (JoFeature.ChopTheDead.IsEnabled)
                Window = null;
        }

        //---------------------------------------------------------------------------
        // private

        protected abstract IExtraWindow CreateWindowCore();
        protected abstract void WireWindow();
        protected abstract void UnWireWindow();

        /// <summary>
        /// True when Window.Close returns before the window has actually closed; OwnerDeactivated
        /// then leaves its flags set for the closing events that follow.
        /// </summary>
        protected abstract bool IsClosedDeferred();

        private Task OwnerDeactivated(object sender, DeactivationEventArgs e)
        {
            // Only a deactivation that closes the owner closes the window, and the subscription is
            // dropped after the first such event.
            if (!e.WasClosed)
                return Task.CompletedTask;

            Owner.Deactivated -= OwnerDeactivated;

            // The window itself started this close in WindowClosed, so there is nothing left to
            // close.
            if (_closingFromWindow)
                return Task.CompletedTask;

            _closingFromModel = true;

            // Skips the close guard, because the owner is already closed.
            _actuallyClosing = true;
            _useCloseGuard = false;
            Window.Close();

            if (IsClosedDeferred())
                return Task.CompletedTask;

            // For windows that close inside Close(), both closing events have already run, so the
            // flags are cleared here for any future close.
            _actuallyClosing = false;
            _closingFromModel = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// When the owner does not implement IModelTags, the model tags are null and count as not
        /// removing.
        /// </summary>
        private bool InGentleRemovingFromParent() => _modelTags?.InGentleRemovingFromParent ?? false;

        private void CompleteCloseAsCancelled()
        {
            // Cleared before SetResult, so a later CloseAsync starts a new close instead of
            // returning the finished task.
            var source = _closeCompletionSource;
            _closeCompletionSource = null;
            source?.SetResult(false);
        }

        //---

        public async Task ToMainWindow()
        {
            await _infr.Shell.MoveWorkspaceHolder(Owner, WorkspaceOwnerType.ShellTabs);
        }

        //---

        public async Task ToMainWindowAsync()
        {
            await _infr.Shell.MoveWorkspaceHolder(Owner, WorkspaceOwnerType.ShellTabs);
        }
    }
}
