/*
 * View code-behind for the point editor that implements IDialogSupport without checks: OnOkBegin
 * does nothing, HasErrors and ShowException both return false, and IsNoExitByOk is false.
 */
using System;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors
{
    internal partial class EntityEditor4PointView : UserControl, IDialogSupport
    {
        public EntityEditor4PointView()
        {
            InitializeComponent();
        }

        public bool IsNoExitByOk => false;

        public void OnOkBegin()
        {
        }

        public bool HasErrors()
        {
            return false;
        }

        public bool ShowException(Exception exception)
        {
            return false;
        }
    }
}
