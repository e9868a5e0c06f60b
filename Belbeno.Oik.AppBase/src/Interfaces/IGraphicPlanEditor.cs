/*
 * A document that edits a GraphicPlan. Its setters return the editor, so setting the input and the
 * owner can be chained.
 */
using AppBaseNs.Ui.SingletonDocuments.ReferenceData.GraphicPlans;

namespace AppBaseNs.Interfaces
{
    public interface IGraphicPlanEditor : IDocument
    {
        GraphicPlan Plan { get; }
        IGraphicPlanEditor SetInput(GraphicPlan plan);
        IGraphicPlanEditor SetOwner(IReferenceDataDocument owner);
    }
}
