/*
 * Right-side document that edits the properties of one IWidget. SetTarget asks the widget for a
 * WidgetEditorModel for the given role, makes this document the owner of each part's screen, and
 * exposes the model and its groups for binding. RefreshView passes a refresh on to every part's
 * inner screen. Infr is resolved through IoC once MEF has satisfied the imports.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;

namespace AppBaseNs.Ui.SideDocuments.WidgetEditor;

[SideDocument(
    FactoryId = "WidgetEditor",
    DocumentType = typeof(IWidgetEditor),
    FactoryName = "Свойства виджета",
    Sides = Sides.Right,
    DisposeOnHide = true)]
[ViewType(typeof(WidgetEditorView))]
[Export(typeof(IWidgetEditor)), Export(typeof(IWidgetEditorDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public class WidgetEditorVm : Document, IPartImportsSatisfiedNotification, IWidgetEditor
{
    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();

        OverrideViewType(typeof(WidgetEditorView));
    }

    protected IInfrastructure Infr = null!;
    private IWidget? _targetWidget;
    // ReSharper disable once NotAccessedField.Local
    private DocumentRole _targetRole;
    private WidgetEditorModel? _dataModel;
    private List<WidgetEditorModel.Group>? _groups;

    /// <summary>
    /// Infr is null until MEF calls this method, so it must not be used before imports are
    /// satisfied.
    /// </summary>
    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
        Infr = IoC.Get<IInfrastructure>();
    }

    public void SetTarget(IWidget? widget, DocumentRole role)
    {
        // Passing the widget that is already the target does nothing and does not refresh.
        if (ReferenceEquals(_targetWidget, widget))
        {
            return;
        }

        // Clears the old model and groups before any new ones are built, so a null widget leaves
        // DataModel and Groups null.
        if (_targetWidget != null)
        {
            _dataModel = null;
            _groups = null;
            _targetWidget = null;
        }

        if (widget != null)
        {
            // The widget may return no model for this role, and then DataModel and Groups both
            // stay null.
            _dataModel = widget.TryGenerateEditorModel(role);
            _dataModel?.GetAllParts()?.ForEach(part =>
            {
                part.Screen?.SetOwner(this);
            });
            _groups = _dataModel?.Groups;
        }
        _targetWidget = widget;
        _targetRole = role;
        // Notifies bindings so that DataModel, Groups and TargetWidget are read again for the new
        // target.
        Refresh();
    }

    public IWidget? TargetWidget => _targetWidget;

    public WidgetEditorModel? DataModel => _dataModel;
    public List<WidgetEditorModel.Group>? Groups => _groups;

    public override void RefreshView()
    {
        base.RefreshView();
        // Each part's Screen must implement IInnerScreen, or the explicit cast throws. Parts with
        // a null Screen are skipped.
        _dataModel?.GetAllParts()?.ForEach(part =>
        {
            ((IInnerScreen?)part.Screen)?.RefreshView();
        });
    }
}
