/*
 * Partial WPF view whose constructor only loads the layout its XAML markup defines.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.Svg
{
    internal partial class SvgDocumentToolsView
    {
        public SvgDocumentToolsView()
        {
            InitializeComponent();
        }
    }
}
