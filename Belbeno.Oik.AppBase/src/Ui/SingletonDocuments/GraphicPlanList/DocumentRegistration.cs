/*
 * Registers the graphic plan list as a singleton document, resolving to IGraphicPlanListDocument.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.SingletonDocuments.GraphicPlanList;

[SingletonDocument(FactoryId = "GraphicPlanList", DocumentType = typeof(IGraphicPlanListDocument), FactoryName = "Редактор плановых графиков")]
public sealed class DocumentRegistration : TypeResolverBase
{
}
