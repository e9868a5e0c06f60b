/*
 * Code-behind for the lookup document's tool panel. Its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Modules.TmBrowser.Model;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmAnalogLookup
{
    internal partial class TmAnalogLookupToolsView : UserControl
    {
        public TmAnalogLookupToolsView()
        {
            InitializeComponent();
        }
    }
}
