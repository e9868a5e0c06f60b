/*
 * View-model for a welcome entry describing one workspace. It holds the workspace only through a
 * weak reference, so the entry does not keep a dropped workspace alive. The name, description and
 * owner properties read through GetWorkspace on every access and throw once the workspace is
 * collected. RefreshData re-reads the canvas document's full name and raises change notifications.
 */
using System;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.ShellServices
{
    public class OverlayWelcomePlace : PropertyChangedBase
    {
        public OverlayWelcomePlace(IWorkspace workspace)
        {
            WorkspaceReference = new WeakReference<IWorkspace>(workspace);
        }

        public WeakReference<IWorkspace> WorkspaceReference { get; }

        /// <summary>
        /// Returns the word for window when the owner is the shell windows, otherwise the word for
        /// tab.
        /// </summary>
        public string OwnerHeader => WorkspaceOwnerType == WorkspaceOwnerType.ShellWindows ? "Окно" : "Вкладка";
        public WorkspaceOwnerType WorkspaceOwnerType => GetWorkspace().OwnerType;
        public string WorkspaceName => GetWorkspace().DisplayName;
        public string WorkspaceDescription => GetWorkspace().Description;
       
        public string DocFullDisplayName { get; set; }

        public IWorkspace GetWorkspace(bool throwIfMissing = true)
        {
            if (!WorkspaceReference.TryGetTarget(out var workspace))
            {
                // With throwIfMissing false, a collected workspace makes this method return null
                // instead of throwing.
                if (throwIfMissing)
                {
                    Throws.InvalidValue(nameof(workspace), null);
                }
            }
            return workspace;
        }

        public void RefreshData(bool initial = false)
        {
            // Passing true means a collected workspace throws here. A workspace that is not a
            // canvas workspace leaves every property untouched.
            if (!(GetWorkspace(true) is ICanvasWorkspace canvasWorkspace))
            {
                return;
            }

            DocFullDisplayName = canvasWorkspace.Bed?.FullDisplayName;
            NotifyOfPropertyChange(()=>DocFullDisplayName);

            // The initial call announces only the document name. Later refreshes also announce the
            // workspace name, description and owner header.
            if (initial)
            {

                return;
            }

            NotifyOfPropertyChange(()=>WorkspaceName);
            NotifyOfPropertyChange(()=>WorkspaceDescription);
            NotifyOfPropertyChange(()=>OwnerHeader);

        }



    }

    
}
