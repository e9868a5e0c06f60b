/*
 * Code-behind for the bookmark manager panel. The view model hands itself in through OnModelLoaded
 * once the view loads, and calls SetFocusToNewNameTextBox when its add dialog opens.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Serilog.Events;
using Telerik.Windows.Controls;

namespace AppBaseNs.Ui.SideDocumentsSo.BookmarkManager
{
    public partial class BookmarkManagerDocumentView : UserControl, IBookmarkManagerDocumentView
    {
        private readonly IInfrastructure _infr;
        /// <summary>
        /// Stays null until OnModelLoaded runs from the view model's OnViewLoaded.
        /// </summary>
        private IBookmarkManagerDocument _viewModel;
        
        #region IBookmarkManagerDocumentView Members

        public BookmarkManagerDocumentView()
        {
            InitializeComponent();
            _infr = IoC.Get<IInfrastructure>();
        }

        public void OnModelLoaded(IBookmarkManagerDocument viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>Устанавливает фокус ввода на textbox ввода нового имени закладки </summary> 
        public void SetFocusToNewNameTextBox()
        {
            // Selecting first makes typing replace the suggested name rather than append to it.
            NewNameTextBox.SelectAll();
            NewNameTextBox.Focus();
        }

        #endregion
    }

}
