/*
 * Code-behind whose constructor only loads the view's XAML layout through InitializeComponent.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2Tm
{
    public partial class MapV2TmDocumentView
    {
        public MapV2TmDocumentView()
        {
            InitializeComponent();
        }
    }
}
