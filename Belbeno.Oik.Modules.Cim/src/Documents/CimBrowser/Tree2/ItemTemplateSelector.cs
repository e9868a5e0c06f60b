/*
 * Chooses the WPF data template for an item of the second tree by its runtime node class,
 * returning the matching template property, or null for any item that is not one of the three node
 * classes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2
{
    public class ItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ConductingEquipmentTemplate { get; set; }
        public DataTemplate AuxiliaryEquipmentTemplate { get; set; }
        public DataTemplate TmStatusTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case ConductingEquipmentNode _:
                    return this.ConductingEquipmentTemplate;
                case TmStatusNode _:
                    return this.TmStatusTemplate;
                case AuxiliaryEquipmentNode _:
                    return this.AuxiliaryEquipmentTemplate;
                default:
                    return null;
            }
        }
    }
}
