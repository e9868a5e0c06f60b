/*
 * Picks a WPF hierarchical template for a tree item by its CIM node type, drawing on the four
 * templates set as properties.
 */
using System.Windows;
using System.Windows.Controls;


namespace AppBaseNs.DataPresentation;

public class CimTreeItemTemplateSelector : DataTemplateSelector
{
    public HierarchicalDataTemplate SubstationTemplate { get; set; }
    public HierarchicalDataTemplate VoltageLevelTemplate { get; set; }
    public HierarchicalDataTemplate BayTemplate { get; set; }
    public HierarchicalDataTemplate EquipmentTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // Any other type, including a null item, falls to the discard arm and gets no template.
        return item switch
        {
            CimSubstationNode =>   SubstationTemplate,
            CimVoltageLevelNode => VoltageLevelTemplate,
            CimBayNode =>          BayTemplate,
            CimEquipmentNode =>    EquipmentTemplate,
            _ => null
        };
    }
}
