/*
 * Code-behind for the bookmark manager view. It keeps the view model passed to OnModelLoaded and
 * lets that model move keyboard focus to the new-name text box.
 */
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocumentsSo.BookmarkManager
{
    /// <summary>
    /// Interaction logic for BookmarkManagerView.xaml
    /// </summary>
    public partial class BookmarkManagerView : UserControl, IBookmarkManagerView
    {
        private readonly IInfrastructure _infr;
        private IBookmarkManagerDocument _viewModel;

        public BookmarkManagerView() 
        {
            InitializeComponent();
            _infr = IoC.Get<IInfrastructure>();
        }

        public void OnModelLoaded(IBookmarkManagerDocument viewModel)
        {
            _viewModel = viewModel;
        }



        public void SetFocusToNewNameTextBox()
        {
            // Selecting the text before focusing means the user's typing replaces any leftover
            // name.
            NewNameTextBox.SelectAll();
            NewNameTextBox.Focus();
        }
    }
}
