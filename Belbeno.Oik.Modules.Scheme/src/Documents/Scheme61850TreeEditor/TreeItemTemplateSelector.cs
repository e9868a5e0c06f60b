/*
 * Chooses the template for a tree item by its runtime type. Items of any other type get null,
 * which leaves WPF to present them in its default way.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme61850TreeEditor;

public class TreeItemTemplateSelector : DataTemplateSelector
{
    public HierarchicalDataTemplate SubstationTemplate { get; set; }
    public HierarchicalDataTemplate VoltageTemplate { get; set; }
    public HierarchicalDataTemplate BayTemplate { get; set; }
    /// <summary>
    /// A plain DataTemplate rather than a hierarchical one, since logical nodes are the leaves of
    /// the tree.
    /// </summary>
    public DataTemplate LnTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        return item switch
        {
            Iec61850Substation => SubstationTemplate,
            Iec61850Voltage => VoltageTemplate,
            Iec61850Bay => BayTemplate,
            Iec61850Ln => LnTemplate,
            _ => null
        };
    }
}
