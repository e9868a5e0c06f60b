/*
 * View code-behind shared by the shape editors; none of its IDialogSupport members checks
 * anything, and HasErrors and ShowException both return false.
 */
using System;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors;

internal partial class EntityEditor4ShapeView : UserControl, IDialogSupport
{
    public EntityEditor4ShapeView()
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
