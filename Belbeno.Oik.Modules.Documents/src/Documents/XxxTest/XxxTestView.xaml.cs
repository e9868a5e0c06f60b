/*
 * A view that loads its XAML in the constructor and writes a fixed value to a private field when
 * it is finalized.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.XxxTest
{

    internal partial class XxxTestView : UserControl
    {

        #region Конструктор.

        public XxxTestView() =>  
            InitializeComponent();

        int x1;

        #endregion


        #region Destructor.

        ~XxxTestView() => x1 = 100;

        #endregion
    }
}
