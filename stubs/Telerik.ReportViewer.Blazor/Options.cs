// Stand-in for Telerik.ReportViewer.Blazor: the option types the web client passes to ReportViewer.
namespace Telerik.ReportViewer.Blazor;

/// <summary>
/// Only Ready is carried here, while the library's ClientEventsOptions also names handlers for
/// other viewer events.
/// </summary>
public enum ScaleMode { FitPageWidth, FitPage, Specific }
public enum ViewMode { Interactive, PrintPreview }
public enum PageMode { SinglePage, ContinuousScroll }
public enum EditorType { ListView, ComboBox }

public class ReportSourceOptions
{
    public string Report { get; set; }
    public IDictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();
}

public class EditorsOptions
{
    public EditorType SingleSelect { get; set; }
    public EditorType MultiSelect { get; set; }
}

public class ParametersOptions
{
    public EditorsOptions Editors { get; set; }
}

public class ClientEventsOptions
{
    public string Ready { get; set; }
}
