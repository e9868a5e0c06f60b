/*
 * Picks a WPF data template for each result-list entry from the type of the tag it wraps: status
 * tags get StatusTemplate and analog tags get AnalogTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor
{
    public class ResultItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? AnalogTemplate { get; set; }
        public DataTemplate? StatusTemplate { get; set; }

        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is Item i)
            {
                TmType type = i.TmTag.Type;
                // Any other tag type, or an item that is not an Item, falls through to the base
                // selector, which returns null.
                switch (type)
                {
                    case TmType.Status:
                        return StatusTemplate;

                    case TmType.Analog:
                        return AnalogTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
