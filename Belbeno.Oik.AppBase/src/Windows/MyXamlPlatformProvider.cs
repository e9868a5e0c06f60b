//http://caliburnmicro.com/forum/topic/2571-caliburnmicrorelaunched-release-candidate-2-is-available/?page=2#entry20637
//http://caliburnmicro.com/forum/topic/3117-close-a-window/page-3#entry14555

using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AppBaseNs.Windows
{
    /// <summary>
    /// Decides what TryClose does for a view model: closing through a parent conductor, calling a
    /// view's Close method, or clearing its IsOpen flag.
    /// </summary>
    public class MyXamlPlatformProvider : XamlPlatformProvider
    {
        public override Action GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            // A parent IConductor takes precedence; it closes the item, and the dialog result is
            // ignored.
            var activatable = viewModel as IChild;
            if (activatable != null)
            {
                var parent = activatable.Parent;
                if (parent is IConductor conductor)
                {
                    return () => conductor.CloseItem(viewModel);
                }
            }

            // Otherwise the first view with a public Close method or an IsOpen property decides
            // how it is closed.
            foreach (var contextualView in views)
            {
                var viewType = contextualView.GetType();
                var closeMethod = viewType.GetMethod("Close");
                if (closeMethod != null)
                {
                    return () =>
                    {
                        bool dialogResultCloseDone = false;
                        if (dialogResult.HasValue)
                        {
                            var dialogResultProperty = contextualView.GetType().GetProperty("DialogResult");
                            if (dialogResultProperty != null)
                            {
                                dialogResultProperty.SetValue(contextualView, dialogResult, null);
                                // Setting DialogResult counts as the close, except when the view's
                                // type is RadWindow or one of its base types; Close is then still
                                // invoked.
                                if (!viewType.IsAssignableFrom(typeof(Telerik.Windows.Controls.RadWindow)))
                                {
                                    dialogResultCloseDone = true;
                                }
                            }
                        }

                        if (!dialogResultCloseDone)
                        {
                            closeMethod.Invoke(contextualView, null);
                        }
                    };
                }

                var isOpenProperty = viewType.GetProperty("IsOpen");
                if (isOpenProperty != null)
                {
                    return () =>
                    {
                        isOpenProperty.SetValue(contextualView, false, null);
                    };
                }
            }

            // With no conductor and no suitable view, the returned action only logs and closes
            // nothing.
            return () => LogManager.GetLog(typeof(Screen)).Info("TryClose requires a parent IConductor or a view with a Close method or IsOpen property.");
        }
    }
}
