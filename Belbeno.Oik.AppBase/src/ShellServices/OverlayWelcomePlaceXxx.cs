/*
 * View model for a workspace's welcome overlay, which holds the workspace only through a weak
 * reference so the overlay does not keep it alive. The computed properties read the workspace on
 * every access. RefreshData sends change notifications for them, and it copies the document name
 * into a settable property only for canvas workspaces.
 */
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using System;

using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices;

    public class OverlayWelcomePlaceXxx : PropertyChangedBase
    {
        public OverlayWelcomePlaceXxx(IWorkspace workspace)
        {
            WorkspaceReference = new WeakReference<IWorkspace>(workspace);
        }


        public WeakReference<IWorkspace> WorkspaceReference { get; }


    public string OwnerHeader => WorkspaceOwnerType == WorkspaceOwnerType.ShellWindows ? "Окно" : "Вкладка";
    public WorkspaceOwnerType WorkspaceOwnerType => GetWorkspace().OwnerType;
    public string WorkspaceName => GetWorkspace().DisplayName;
    public string WorkspaceDescription => GetWorkspace().Description;
    public string DocFullDisplayName { get; set; }

        /// <summary>
        /// When the target has been collected and throwIfMissing is false, this returns null; the
        /// computed properties use the default, so they take the Throws.InvalidValue path instead.
        /// </summary>
        public IWorkspace GetWorkspace(bool throwIfMissing = true)
        {
            if (!WorkspaceReference.TryGetTarget(out var workspace))
            {
                if (throwIfMissing)
                {
                    Throws.InvalidValue("workspace", null);
                }
            }

            return workspace;
        }


        public void RefreshData(bool initial = false)
        {
            if (GetWorkspace() is not ICanvasWorkspace canvasWorkspace)
            {
                return;
            }

            DocFullDisplayName = canvasWorkspace.Bed?.FullDisplayName;
            NotifyOfPropertyChange(() => DocFullDisplayName);

            // An initial refresh announces only the document name; later refreshes also
            // re-announce the workspace name, description and owner header.
            if (initial)
            {
                return;
            }

            NotifyOfPropertyChange(() => WorkspaceName);
            NotifyOfPropertyChange(() => WorkspaceDescription);
            NotifyOfPropertyChange(() => OwnerHeader);
        }
    }
