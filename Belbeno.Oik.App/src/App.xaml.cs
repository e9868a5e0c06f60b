/*
 * WPF application whose constructor loads its XAML-defined content through InitializeComponent,
 * with missing-documentation warnings suppressed.
 */
#pragma warning disable CS1591

namespace AppNs {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        /// <summary>
        /// App
        /// </summary>
        public App() {
            this.InitializeComponent();
        }
    }
}

#pragma warning restore CS1591
