/*
 * Code-behind for the bars manager view. It resolves the infrastructure from IoC when it is
 * constructed, and it keeps the document view model that is passed to OnModelLoaded.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager
{
    public partial class BarsManagerDocumentView : UserControl, IBarsManagerDocumentView
    {
        private readonly IInfrastructure _infr;
        private IBarsManagerDocument _viewModel;

        /// <summary>
        /// Конструктор окна
        /// </summary>
        public BarsManagerDocumentView()
        {
            InitializeComponent();
            _infr = IoC.Get<IInfrastructure>();
        }

        #region IBarsManagerDocumentView

        /// <summary>
        /// Добавление необходимых данных для модели
        /// </summary>
        public void OnModelLoaded(IBarsManagerDocument viewModel)
        {
            _viewModel = viewModel;
        }

        #endregion
    }
}
