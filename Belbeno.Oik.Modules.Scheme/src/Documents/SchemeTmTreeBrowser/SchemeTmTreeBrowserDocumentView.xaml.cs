/*
 * Defines a user control whose constructor only builds its layout from the paired XAML markup,
 * adding no logic of its own.
 */
#nullable enable

using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmTreeBrowser
{
    public partial class SchemeTmTreeBrowserDocumentView : UserControl
    {
        public SchemeTmTreeBrowserDocumentView()
        {
            InitializeComponent();
        }
    }
}
