// Stand-in for Telerik ReportViewer for WPF (Telerik.ReportViewer.Wpf, Telerik.ReportViewer.Common): shows the
// rows of ReportSource's report in a grid under a toolbar (refresh, export); Export raises ExportBegin and,
// unless a handler cancels it, renders the report with ReportProcessor and saves it where the user chooses.
using System.Collections;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Telerik.Reporting;
using Telerik.Reporting.Processing;
using Telerik.ReportViewer.Common;

namespace Telerik.ReportViewer.Common
{
    public class ExportBeginEventArgs : System.ComponentModel.CancelEventArgs
    {
        public ExportBeginEventArgs(string format, Hashtable deviceInfo)
        {
            Format = format;
            DeviceInfo = deviceInfo;
        }

        public string Format { get; }
        public Hashtable DeviceInfo { get; }
    }

    public delegate void ExportBeginEventHandler(object sender, ExportBeginEventArgs args);
}

namespace Telerik.ReportViewer.Wpf
{
    /// <summary>
    /// The Telerik viewer lays out and pages the rendered report under a full toolbar with
    /// navigation, print, zoom and parameters. This stub instead shows only the report's data rows
    /// in a DataGrid, under a bar with refresh and export.
    /// </summary>
    public class ReportViewer : Control
    {
        public static readonly DependencyProperty ReportSourceProperty =
            DependencyProperty.Register(nameof(ReportSource), typeof(ReportSource), typeof(ReportViewer), new PropertyMetadata(null, (d, _) => ((ReportViewer)d).RefreshReport()));

        readonly DataGrid _grid = new() { IsReadOnly = true, AutoGenerateColumns = true };
        readonly TextBlock _status = new() { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// Only PDF, CSV and HTML are offered for export, a shorter list than the Telerik viewer's
        /// export formats.
        /// </summary>
        readonly ComboBox _format = new() { ItemsSource = new[] { "PDF", "CSV", "HTML" }, SelectedIndex = 0, Width = 70 };
        /// <summary>
        /// Nothing ever pushes onto this stack, so ClearHistory empties a stack that is always
        /// empty; the Telerik viewer keeps a drill-through history for its back and forward
        /// navigation.
        /// </summary>
        readonly Stack<ReportSource> _history = new();

        public ReportViewer()
        {
            var refresh = new Button { Padding = new Thickness(6, 2, 6, 2) };
            var export = new Button { Padding = new Thickness(6, 2, 6, 2), Margin = new Thickness(4, 0, 0, 0) };
            refresh.Click += (_, _) => RefreshReport();
            export.Click += (_, _) => Export((string)_format.SelectedItem);
            var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            bar.Children.Add(refresh);
            bar.Children.Add(_format);
            bar.Children.Add(export);
            bar.Children.Add(_status);
            var panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(_grid);
            Template = new ControlTemplate(typeof(ReportViewer)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            Loaded += (_, _) =>
            {
                refresh.Content = TextResources?.RefreshToolTip ?? "Refresh";
                export.Content = TextResources?.ExportToolTip ?? "Export";
            };
            AddLogicalChild(panel);
            _content = panel;
        }

        readonly FrameworkElement _content;

        protected override int VisualChildrenCount => 1;
        protected override System.Windows.Media.Visual GetVisualChild(int index) => _content;

        protected override Size MeasureOverride(Size constraint)
        {
            _content.Measure(constraint);
            return _content.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _content.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public ReportSource ReportSource
        {
            get => (ReportSource)GetValue(ReportSourceProperty);
            set => SetValue(ReportSourceProperty, value);
        }

        public ITextResources TextResources { get; set; }

        public event ExportBeginEventHandler ExportBegin;

        /// <summary>Forgets the reports visited before (drill-through history).</summary>
        public void ClearHistory() => _history.Clear();

        /// <summary>Runs the report again and shows its rows.</summary>
        public void RefreshReport()
        {
            _grid.ItemsSource = null;
            _status.Text = "";
            if (ReportSource == null)
            {
                _status.Text = TextResources?.NoReportError ?? "";
                return;
            }
            try
            {
                _status.Text = TextResources?.ProcessingReportMessage ?? "";
                var report = ReportProcessor.Resolve(ReportSource);
                _grid.ItemsSource = ReportProcessor.GetData(report, ReportSource).DefaultView;
                _status.Text = report.Title ?? report.Name;
            }
            catch (Exception ex)
            {
                _status.Text = ex.Message;
            }
        }

        void Export(string format)
        {
            var args = new ExportBeginEventArgs(format, new Hashtable());
            ExportBegin?.Invoke(this, args);
            if (args.Cancel || ReportSource == null) return;
            var result = new ReportProcessor().RenderReport(format, ReportSource, args.DeviceInfo);
            if (result.HasErrors)
            {
                _status.Text = (TextResources?.ExportError ?? "") + " " + result.Errors[0].Message;
                return;
            }
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = result.DocumentName + "." + result.Extension, Filter = $"{result.Extension}|*.{result.Extension}" };
            if (dialog.ShowDialog() == true) File.WriteAllBytes(dialog.FileName, result.DocumentBytes);
        }
    }
}
