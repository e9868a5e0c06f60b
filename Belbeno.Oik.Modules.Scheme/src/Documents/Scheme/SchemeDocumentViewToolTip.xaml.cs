/*
 * Code-behind for the scheme document's tooltip control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

public partial class SchemeDocumentViewToolTip : UserControl
{
    #region constructors

    public SchemeDocumentViewToolTip()
    {
        InitializeComponent();
    }

    #endregion
}
