/*
 * WPF view for the map document: the constructor loads the control's markup, and DisposeMap, the
 * method the view exposes beyond construction, releases the Map object when the caller is done
 * with the view.
 */
namespace Belbeno.Oik.Modules.GeneralWidgets.Documents.Map
{
    using System.Windows.Controls;

    using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;

    /// <summary>
    ///     Вью документа карты
    /// </summary>
    public partial class MapDocumentView : UserControl, IOldMapDocumentView
    {
        #region Construct and destruct

        /// <summary>
        ///     Инициализирует новый экземпляр класса <see cref="MapDocumentView" />.
        /// </summary>
        public MapDocumentView()
        {
            // Loads the XAML markup that builds this control's visual content.
            this.InitializeComponent();
        }

        #endregion

        #region Public methods and operators

        public void DisposeMap()
        {
            
            // Calling this more than once depends on how Map handles repeated disposal.
            Map.Dispose();
        }

        #endregion
    }
}
