/*
 * Picks the data template for a catalog tree item by its runtime type. Folders get a hierarchical
 * template so they can show child items, and files get a plain one.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeCatalog
{
    public class SchemeCatalogItemTemplateSelector : DataTemplateSelector
    {
        public HierarchicalDataTemplate FolderTemplate { get; set; }
        public DataTemplate FileTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case SchemeFolderDto _:
                    return FolderTemplate;
                case SchemeFileDto _:
                    return FileTemplate;
            }
            // Items of any other type get no template from this selector.
            return null;
        }
    }
}
