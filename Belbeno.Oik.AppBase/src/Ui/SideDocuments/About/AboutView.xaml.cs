/*
 * Declares the code-behind class for the About view, with an empty public constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.About
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
        }
    }
}
