/*
 * Code-behind for the tag list that fills each row's context menu with entries from the
 * clipboard's tag history; choosing one writes that tag's address into the row's editable tag.
 * CommandPresenter pairs the row's tag with one history tag and the shared apply command, so each
 * menu item binds to a single object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tin.Core.Commands;


namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal partial class TagsView : UserControl
    {
        private TagsScreen _viewModel;
        private ICommand _applyTmTagCommand;


        public TagsView()
        {
            this.InitializeComponent();
        }

        internal void OnModelLoaded(TagsScreen viewModel)
        {
            this._viewModel = viewModel;
        }

        private void ChoicesMenu_OnOpening(object sender, RadRoutedEventArgs e)
        {
            // The event starts handled so any early return suppresses the menu; only a built item
            // list clears it.
            e.Handled = true;
            if (sender is not RadContextMenu menu)
                return;
            var row = menu.GetClickedElement<GridViewRow>();
            if (row == null)
                return;
            if (row.DataContext is not EditableTag editableTag)
                return;

           // The apply command is created once and shared by every presenter; it converts the
           // history tag's TmAddr into a TmaStruct and assigns it.
           _applyTmTagCommand ??= RelayCommand.Create<CommandPresenter>(item =>
            {
                TmaStruct tmaStruct = TmaStruct.FromTmAddr(item.TmTag.TmAddr);
                item.EditableTag.TmAddr = tmaStruct; // Применим Tm-Tag к EditableTag
            }, null);

            IReadOnlyCollection<TmTag> historyColl = IoC.Get<IAppClipboard>().GetTagHistory();
            // A null or empty history leaves the menu suppressed.
            if (historyColl == null || historyColl.Count == 0)
                return; // Не найдено в истории
            CommandPresenter[] options = historyColl.Select(tag => new CommandPresenter(editableTag, tag) { Command = _applyTmTagCommand }).ToArray();
            menu.ItemsSource = options;

            e.Handled = false;
        }
    }


    internal class CommandPresenter
    {
        public EditableTag EditableTag { get; }
        public TmTag TmTag { get; }
        public ICommand Command { get; set; }

        internal CommandPresenter(EditableTag editableTag, TmTag tmTag)
        {
            this.EditableTag = editableTag;
            this.TmTag = tmTag;
        }
    }
}
