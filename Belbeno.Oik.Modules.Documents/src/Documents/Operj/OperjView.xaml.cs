/*
 * Code-behind whose constructor only loads the view's XAML through InitializeComponent.
 */
namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    public partial class OperjView
    {
        public OperjView()
        {
            InitializeComponent();
        }
    }
}
