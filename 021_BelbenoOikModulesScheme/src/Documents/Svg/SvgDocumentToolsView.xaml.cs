using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.Svg
{
    internal partial class SvgDocumentToolsView
    {
        /// <summary>
        /// Does not call InitializeComponent, so this view builds no XAML content of its own.
        /// </summary>
        public SvgDocumentToolsView()
        {
        }
    }
}
