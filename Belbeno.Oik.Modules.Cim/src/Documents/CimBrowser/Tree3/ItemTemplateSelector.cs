/*
 * Chooses the WPF data template for an item of the third tree by its runtime node class: root,
 * terminal, conducting equipment, duplicate reference or auxiliary equipment, each mapped to its
 * own template property. Any other item gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3
{
    public class ItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RootTemplate { get; set; }
        public DataTemplate TerminalTemplate { get; set; }
        public DataTemplate ConductingEquipmentTemplate { get; set; }
        public DataTemplate AuxiliaryEquipmentTemplate { get; set; }
        public DataTemplate DublicateTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                // Root and ordinary conducting-equipment nodes share a base class but neither
                // derives from the other, so each case matches only its own class.
                case RootNode _:
                    return this.RootTemplate;
                case TerminalNode _:
                    return this.TerminalTemplate;
                case ConductingEquipmentNode _:
                    return this.ConductingEquipmentTemplate;
                case ConductingEquipmentDublicateNode _:
                    return this.DublicateTemplate;
                case AuxiliaryEquipmentNode _:
                    return this.AuxiliaryEquipmentTemplate;
                default:
                    return null;
            }
        }
    }
}
