/*
 * Code-behind for the light side screen view: the constructor loads the XAML layout, OnModelLoaded
 * keeps the view model it is handed, and the interface reads the dialog element through an
 * explicit member.
 */
using Belbeno.Oik.Utils;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

using AppBaseNs.Interfaces;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// Логика взаимодействия для LightSideScreenView.xaml
    /// </summary>
    internal partial class LightSideScreenView : UserControl, ILightSideScreenView
    {
        private LightSideScreen _viewModel;

        /// <summary>
        /// Explicit implementation, so this is reachable only through an ILightSideScreenView
        /// reference, not through the concrete view.
        /// </summary>
        FrameworkElement ILightSideScreenView.DialogElement => DialogElement;

        public LightSideScreenView()
        {
            InitializeComponent();
        }

        public void OnModelLoaded(LightSideScreen viewModel)
        {
            _viewModel = viewModel;
        }
    }
}
