/*
 * Lists the shell's extra windows in a popup side document and lets the user bring one forward,
 * close one, or close them all. Each activation rebuilds the list from the shell, wrapping each
 * window controller in an Item whose title is read from the controller on demand. Closing a single
 * window waits for the shell and drops the item only when the shell reports success. The
 * infrastructure is resolved when MEF imports are satisfied, and every command relies on that
 * having happened first.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SideDocuments.WindowList
{
    [PopupDocument(FactoryId = "ExtraWindowList", DocumentType = typeof(IExtraWindowListDocument), FactoryName = "Окна")]
    [ViewType(typeof(WindowListView))]
    [Export(typeof(IExtraWindowListDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WindowListViewModel : Document, IPartImportsSatisfiedNotification, IExtraWindowListDocument
    {
        private IInfrastructure _infr;

        public ICommand CloseAllCommand { get; }

        public ICommand ItemCloseCommand { get; }

        public BindableCollection<Item> Items { get; } = new BindableCollection<Item>();

        public WindowListViewModel()
        {

            CloseAllCommand = new RelayCommand(p =>
            {
                // Closing all does not wait for the shell or re-read its windows: the list is
                // emptied and this document is hidden from the side panel right away.
                _infr.Shell.CloseExtraWindows();
                Items.Clear();
                HideMeInSidePanel();
            });

            ItemCloseCommand = new RelayCommand(p =>
            {
                // The parameter is cast directly, so a parameter that is not an Item throws here;
                // a null parameter reaches CloseWindow, which ignores it.
                var window = (Item)p;
                CloseWindow(window);
            });
        }

        private async void CloseWindow(Item window)
        {
            var w = window?.GetWindowController();
            if (w == null) return;

            var ok = await _infr.Shell.CloseExtraWindowAsync(w);
            // When the shell reports that the close did not happen, the item stays in the list.
            if (!ok) return;

            Items.Remove(window);
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(WindowListView));
            DisplayName = "Список окон";
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            _infr = IoC.Get<IInfrastructure>();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // The list is rebuilt on every activation, so windows opened or closed while this
            // document was hidden appear correctly.
            PopulateWindows();
        }

        public void ShowWindow(Item window)
        {
            if (window == null) return;

            // The item goes to the base document's MainExecute; the MainExecuteCore override below
            // handles an Item parameter.
            MainExecute(window);
        }

        protected override void MainExecuteCore(int commandIndex, object parameter)
        {
            var window = parameter as Item;
            // Parameters that are not Items, and items without a controller, are ignored.
            if (window == null) return;

            window.GetWindowController()?.Show();
        }

        private void PopulateWindows()
        {
            Items.Clear();
            Items.AddRange(_infr.Shell.GetExtraWindows().Select(w => new Item(this, w)));
        }

        /// <summary>One extra window of the shell, as the list shows it.</summary>
        public class Item : ModelBase
        {
            private readonly IExtraWindowController _controller;

            public Item(WindowListViewModel owner, IExtraWindowController controller)
            {
                Owner = owner;
                _controller = controller;
            }

            public WindowListViewModel Owner { get; }

            /// <summary>
            /// GetWindowTitle is called on every read, so the title is not cached.
            /// </summary>
            public string Title => _controller.GetWindowTitle();

            public IExtraWindowController GetWindowController() => _controller;

            public override string ToString() => Title;
        }
    }
}
