/*
 * Base class for widget settings screens. It tracks an owner editor document and a target widget,
 * and it runs the wire and unwire hooks whenever the target changes.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

public abstract class ScreenBase : InnerScreen, IWidgetTool
{
    private IWidget _targetWidget;

    public IWidgetEditorDocument Owner { get; private set; }

    public void SetOwner(IWidgetEditorDocument owner)
    {
        Owner = owner;
        OnSetOwner();
    }

    protected virtual void OnSetOwner()
    {
    }

    public IWidget TargetWidget
    {
        get => _targetWidget;
        set
        {
            // Setting the same widget again does nothing. Otherwise the old widget is unwired
            // before the new one is stored and wired, and the screen refreshes, even when the new
            // value is null.
            if (ReferenceEquals(_targetWidget, value))
                return;

            if (_targetWidget is not null)
            {
                UnWireTargetWidget();
                _targetWidget = null;
            }

            if (value is not null)
            {
                _targetWidget = value;
                WireTargetWidget(value);
            }

            Refresh();
        }
    }

    protected virtual void WireTargetWidget(IWidget widget)
    {
    }

    protected virtual void UnWireTargetWidget()
    {
    }
}
