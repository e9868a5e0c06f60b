/*
 * Code-behind for the CIM browser view. It forwards selection changes from three tree controls,
 * and load-on-demand requests from Tree3, to the view model handed over in OnModelLoaded. It
 * scrolls each tree to a node path on request and puts a clicked Tree3 node's data on the
 * application clipboard. The view model field is null until OnModelLoaded runs, so the trees must
 * not raise events before that call. DocumentRegistration registers the browser as a singleton
 * document.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3;
using Belbeno.Oik.Modules.Cim.Interfaces;
using Telerik.Windows;
using Telerik.Windows.Controls;
using IoC = Caliburn.Micro.IoC;
using Node = Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3.Node;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
    /// <summary>
    /// Interaction logic for CimBrowserView.xaml
    /// </summary>
    public partial class CimBrowserView : ICimBrowserView
    {
        private readonly IAppClipboard _appClipboard;
        private ICimBrowserInternal _viewModel;
        
        public CimBrowserView()
        {
            InitializeComponent();

            // The clipboard service comes from the Caliburn IoC container, so the container must
            // be configured before this view is constructed.
            _appClipboard = IoC.Get<IAppClipboard>();
        }

        void ICimBrowserView.OnModelLoaded(ICimBrowserInternal viewModel)
        {
            _viewModel = viewModel;
        }

        void ICimBrowserView.Tree1_BringPathIntoView(string nodePath)
        {
            // Tree1 and Tree3 pass a (0, 100) point offset along with the path; Tree2 uses the
            // overload without one.
            Tree1.BringPathIntoView(nodePath, new Point(0, 100));
        }
        
        void ICimBrowserView.Tree2_BringPathIntoView(string nodePath)
        {
            Tree2.BringPathIntoView(nodePath);
        }
        
        void ICimBrowserView.Tree3_BringPathIntoView(string nodePath)
        {
            Tree3.BringPathIntoView(nodePath, new Point(0, 100));
        }

        /// <summary>
        /// Event handlers must return void, so the tree cannot observe the awaited task; exceptions
        /// from the view model are rethrown on the UI synchronization context.
        /// </summary>
        private async void Tree1_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await _viewModel.Tree1_OnSelectionChanged();
        }

        private async void Tree2_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await _viewModel.Tree2_OnSelectionChanged();
        }

        private async void Tree3_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await _viewModel.Tree3_OnSelectionChanged();
        }

        private async void Tree3_OnLoadOnDemand(object sender, RadRoutedEventArgs e)
        {
            // Only items whose DataContext is a Tree3 Node are handled; a null or non-item source,
            // or another data type, is ignored.
            if ((e.OriginalSource as RadTreeViewItem)?.DataContext is not Node args)
                return;

            await _viewModel.Tree3_OnLoadOnDemand(args);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The cast assumes OnModelLoaded received the concrete CimBrowserViewModel; any other
            // ICimBrowserInternal implementation throws InvalidCastException here.
            var vm = (CimBrowserViewModel)_viewModel;
            vm.IsLinkMode = !vm.IsLinkMode;
        }

        private void ButtonBase_OnClick2(object sender, RoutedEventArgs e)
        {
            var vm = (CimBrowserViewModel)_viewModel;
        }

        private void Tree3_OnItemClick(object sender, RadRoutedEventArgs e)
        {
            if ((e.OriginalSource as RadTreeViewItem)?.DataContext is not Node node)
                return;
                
            // Each click replaces the clipboard's CIM resource with the info object built from the
            // clicked node's data.
            _appClipboard.CimResource = node.Data.ToInfoObject();
        }
    }
    
    [SingletonDocument(
        FactoryIds.CimBrowser,
        typeof(ICimBrowser),
        FactoryName = "CIM Browser",
        IconKey = "|TabTmTree")]
    public sealed class DocumentRegistration : TypeResolverBase
    {
    }
}
