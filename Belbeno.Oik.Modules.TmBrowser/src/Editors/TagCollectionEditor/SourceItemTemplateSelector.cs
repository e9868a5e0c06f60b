/*
 * Picks a WPF data template for each source-list entry by whether that Item is already in the
 * result collection.
 */
using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor
{
    public class SourceItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? InResultTemplate { get; set; }
        public DataTemplate? NotInResultTemplate { get; set; }
    
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is Item i)
            {
                // Any value other than false selects InResultTemplate; objects that are not Item
                // go to the base selector.
                if (i.InResultCollection == false)
                    return NotInResultTemplate;
                else
                    return InResultTemplate;
            }
    
            return base.SelectTemplate(item, container);
        }
    }
}
