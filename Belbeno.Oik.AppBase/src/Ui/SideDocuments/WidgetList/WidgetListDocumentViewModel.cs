using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;

namespace AppBaseNs.Ui.SideDocuments.WidgetList
{
    /// <summary>
    /// The widgets a bar or a canvas can take: the listed widget factories of that role, each
    /// dragged from the list onto its target.
    /// </summary>
    public abstract class WidgetListDocumentBase : Document
    {
        protected abstract DocumentRoles Role { get; }

        public BindableCollection<IDocFactory> Items { get; } = new BindableCollection<IDocFactory>();

        protected override void OnInitialize()
        {
            base.OnInitialize();
            Items.AddRange(InfrastructureNs.Infrastructure.Instance.WidgetFactoryService.GetFactories()
                                         .Where(factory => factory.IsShowInLists && (factory.DocumentRoles & Role) != 0));
        }

        /// <summary>What a drag of the item carries to its target.</summary>
        public abstract DataObject CreateDragData(IDocFactory factory);
    }

    /// <summary>The widget list of the bars manager: a bar makes the widget from the dropped factory.</summary>
    [Export(typeof(IWidgetList4BarDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewType(typeof(WidgetListView))]
    public class WidgetList4BarDocumentViewModel : WidgetListDocumentBase, IWidgetList4BarDocument
    {
        protected override DocumentRoles Role => DocumentRoles.BarItem;

        public override DataObject CreateDragData(IDocFactory factory) =>
            AppDataFormats.CreateDataObject4WidgetFactory(factory.FactoryId, null, Role);
    }

    /// <summary>The widget list of a canvas page: a new widget, placed on the canvas where it is dropped.</summary>
    [SideDocument(FactoryId = FactoryIds.WidgetList4Canvas, DocumentType = typeof(IWidgetList4CanvasDocument), FactoryName = "Виджеты", Sides = Sides.Right)]
    [Export(typeof(IWidgetList4CanvasDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewType(typeof(WidgetListView))]
    public class WidgetList4CanvasDocumentViewModel : WidgetListDocumentBase, IWidgetList4CanvasDocument
    {
        protected override DocumentRoles Role => DocumentRoles.Overlay;

        public override DataObject CreateDragData(IDocFactory factory) =>
            AppDataFormats.CreateDataObject4Widget(InfrastructureNs.Infrastructure.Instance.MakeWidget(factory.FactoryId), true);
    }
}
