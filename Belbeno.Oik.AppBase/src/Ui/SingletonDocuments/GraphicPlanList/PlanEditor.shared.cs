/*
 * Editor document for EditablePlan, exported through MEF as IPlanEditorDocument with a new
 * instance per import. After base creation it uses PlanEditorView. RegisterChildScreens wraps the
 * plan's two TMA inputs in TmaScreen children and hides their choose command.
 */
using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using AppBaseNs.Ui.Editors;
using AppBaseNs.UiServices;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

[Export(typeof(IPlanEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal class PlanEditor : EditorBase<EditablePlan>, IPlanEditorDocument
{
    public TmaScreen PlanTmaScreen { get; private set; }
    public TmaScreen FactTmaScreen { get; private set; }

    public PlanEditor()
    {
    }

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();

        OverrideViewType(typeof(PlanEditorView));
    }

    protected override void RegisterChildScreens()
    {
        var data = TypedData;
        PlanTmaScreen = new TmaScreen(data.PlanTma);
        FactTmaScreen = new TmaScreen(data.FactTma);
        PlanTmaScreen.ChooseCommandVisible = false;
        FactTmaScreen.ChooseCommandVisible = false;
    }
}
