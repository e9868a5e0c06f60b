/*
 * Edits two targets of an open-document button widget: the factory id and the document id. Each
 * property reads from the wired widget and returns empty values when no widget is wired. Every
 * change is written to the widget, and then this screen refreshes. The screen also refreshes
 * whenever the widget raises its design refresh event.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

[ViewType(typeof(OpenDocTargetsView))]
public class OpenDocTargetsScreen : ScreenBase
{
    private IOpenDocumentButton _targetWidget;

    protected override void WireTargetWidget(IWidget widget)
    {
        _targetWidget = widget as IOpenDocumentButton;
        // Only a widget that implements IOpenDocumentButton is kept; with any other widget, every
        // property reads empty and changes are ignored.
        _targetWidget?.DesignRefreshEvent.AddHandler(OnOwnerDesignRefresh);
    }

    protected override void UnWireTargetWidget()
    {
        _targetWidget = null;
    }

    void OnOwnerDesignRefresh()
    {
        Refresh();
    }

    public VarKey CommandFactoryId
    {
        get => _targetWidget?.TargetDocFactoryId ?? VarKey.Empty;
        set => ChangeCommandFactoryId(value);
    }

    public string CommandFactoryIdText
    {
        get
        {
            // Displays the factory's name rather than its id, and empty text when no factory
            // matches.
            var id = _targetWidget?.TargetDocFactoryId;
            var infr = IoC.Get<IInfrastructure>();
            var fact = infr.RegularDocFactoryService.FindFactory(id);
            return fact?.FactoryName ?? "";
        }
        set => ChangeCommandFactoryId(VarKey.Deserialize(value));
    }

    public void ChangeCommandFactoryId(VarKey id)
    {
        if (_targetWidget is null)
            return;

        _targetWidget.TargetDocFactoryId = id;
        Refresh();
    }

    public VarKey CommandDocId
    {
        get => _targetWidget?.TargetDocId ?? VarKey.Empty;
        set => ChangeCommandDocId(value);
    }

    public string CommandDocIdText
    {
        get => _targetWidget?.TargetDocId?.SerializeToString() ?? "";
        set => ChangeCommandDocId(VarKey.Deserialize(value));
    }

    public void ChangeCommandDocId(VarKey id)
    {
        if (_targetWidget is null)
            return;

        _targetWidget.TargetDocId = id;
        Refresh();
    }
}
