/*
 * Code-behind for the SVG tooltip; it only loads its XAML content.
 */
#region Using Directives

using System.Windows.Controls;

#endregion

namespace Belbeno.Oik.Modules.Scheme.Documents.Svg;

public partial class SvgDocumentViewToolTip
{
    public SvgDocumentViewToolTip()
    {
        InitializeComponent();
    }
}
