/*
 * Picks a style for a catalog tree item by its runtime type: folder items get FolderStyle and file
 * items get FileStyle. Both styles are assigned from outside.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeCatalog
{
    public class SchemeCatalogItemStyleSelector : StyleSelector
    {
        public Style FolderStyle { get; set; }
        public Style FileStyle { get; set; }
        
        public override Style SelectStyle(object item, DependencyObject container)
        {
            switch (item)
            {
                case SchemeFolderDto _:
                    return FolderStyle;
                case SchemeFileDto _:
                    return FileStyle;
            }
            // Items of any other type get null, so this selector applies no style to them.
            return null;
        }
    }
}
