/*
 * Hosts the tile list of a tiles workspace and forwards its context-menu commands to the workspace
 * view model. The model arrives through OnModelLoaded and must be set before any menu handler
 * runs. ReplaceContextResources lets outside code swap the resources the control uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Telerik.Windows.Controls;

namespace AppBaseNs.ShellServices
{
    /// <summary>
    /// Interaction logic for TilesWsView.xaml
    /// </summary>
    public partial class TilesWsView : UserControl, ITilesWorkspaceView
    {
        /// <summary>
        /// Resolved from the IoC container at construction; only the workspace toggle handler uses
        /// it, through Shell.
        /// </summary>
        private IInfrastructure       _infr;
        private ITilesWorkspace        _viewModel;
        private ResourceDictionary    _contextDictionaryParent;

        public TilesWsView()
        {
            InitializeComponent();
            _infr = IoC.Get<IInfrastructureInternal>();
        }

        public void ReplaceContextResources(ResourceDictionary dict)
        {
            // A holder dictionary is created once, on the first non-null call, and merged into
            // Resources. Later calls swap only its contents, so other merged dictionaries stay in
            // place. A null argument before any holder exists does nothing.
            if (_contextDictionaryParent == null)
            {
                if (dict == null) return;

                _contextDictionaryParent = new ResourceDictionary {};
                Resources.MergedDictionaries.Add(_contextDictionaryParent);
            }
            // BeginInit and EndInit group the clear and the add into one change, so resource
            // lookups refresh once.
            Resources.BeginInit();
            _contextDictionaryParent.MergedDictionaries.Clear();
            if (dict != null)
            {
                _contextDictionaryParent.MergedDictionaries.Add(dict);
            }
            Resources.EndInit();
        }

        void ITilesWorkspaceView.OnModelLoaded(ITilesWorkspace viewModel)
        {
            _viewModel = viewModel;
            // Throws ArgumentNullException for a null model.
            ArgumentNullException.ThrowIfNull(_viewModel, @"ITilesWorkspace");
        }


        #region ContextMenu Event Handlers

        private void MenuItemToggleWorkspace_OnClick(object sender, RoutedEventArgs e)
        {
            _infr.Shell.ToggleWorkspaceHolder(_viewModel.TryGetWorkspaceHolder());
        }

        /// <summary>
        /// The model must also implement IHaveContextResources, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private void MenuItemNextResources_OnClick(object sender, RoutedEventArgs e)
        {
            ((IHaveContextResources)_viewModel).ShiftContextResources(true);
        }

        private void MenuItemRemoveResources_OnClick(object sender, RoutedEventArgs e)
        {
            ((IHaveContextResources)_viewModel).RemoveContextResources();
        }

        private void MenuItemScaleInc_OnClick(object sender, RoutedEventArgs e)
        {
            // BeginInit and EndInit hold back list updates until the view model has changed the
            // tile scale.
            TileList.BeginInit();
            _viewModel.TileScaleInc();
            TileList.EndInit();
        }

        private void MenuItemScaleDec_OnClick(object sender, RoutedEventArgs e)
        {
            TileList.BeginInit();
            _viewModel.TileScaleDec();
            TileList.EndInit();
        }

        private void MenuItemXxx_OnClick(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        private void TileList_OnAutoGeneratingTile(object sender, AutoGeneratingTileEventArgs e)
        {
            _ = e.Tile.Style;
            _ = e.Tile.TileType;
            _ = e.Tile.Content;
            _ = e.Tile.DisplayIndex;
        }
    }
}
