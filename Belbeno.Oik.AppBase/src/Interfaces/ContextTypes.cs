using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>Which events around a point the events archive opens with (Shell.OpenEventsArchiveInNewTab).</summary>
    public enum NearestEventsContext { SameAddr, SameChannel, SameChannelAndRtu, SameStatusClass }

    /// <summary>Where a map document opens: its centre and zoom (IMapSettingsAware).</summary>
    public class MapContext
    {
        public double CenterLatitude { get; set; }
        public double CenterLongitude { get; set; }
        public int Zoom { get; set; }
    }

    /// <summary>The result of a frequency-control check that the report tab shows (Shell.OpenReportInNewTab).</summary>
    public class FrequencyControlResult
    {
        public string DisplayName { get; set; }
        public string Interval { get; set; }
        public string MeasurementAnalysis { get; set; }
        public string ParamList { get; set; }
    }

    /// <summary>Times the steps of a long operation for the log (ITechModelApi).</summary>
    public partial class WatchContext
    {
        private readonly System.Diagnostics.Stopwatch _stopwatch = System.Diagnostics.Stopwatch.StartNew();

        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;
    }

    /// <summary>The error kinds an OikException carries.</summary>
    public enum OikErrorCode { Unknown, SqlError }

    /// <summary>A modal service that belongs to one workspace (its modal screen).</summary>
    public interface IWorkspaceModalService : IModalService
    {
        void CloseDialogs();
    }

    /// <summary>A document or a widget settings screen handed a type by a resolver (document registration).</summary>
    public interface ITypeResolver
    {
    }

    /// <summary>
    /// A holder class that carries document registration attributes ([SingletonDocument],
    /// [RegularDocument]...) for a document declared elsewhere; the registration scan of the
    /// infrastructure reads them from these classes as from the documents' own.
    /// </summary>
    public abstract class TypeResolverBase : ITypeResolver
    {
    }

    /// <summary>A document registration that also resolves the id of the document it opens (null: the id asked for).</summary>
    public abstract class DocParamsResolverBase : TypeResolverBase, IDocParamsResolver
    {
        public virtual VarKey ResolveDocId() => null;
    }

    /// <summary>A widget settings screen shown in the widget editor.</summary>
    public interface IWidgetTool
    {
    }

    /// <summary>A widget whose click opens targets of every kind (buttons).</summary>
    public interface IAllTargetsWidget : IWidget
    {
    }

    /// <summary>How a yes/no value reads in a property grid.</summary>
    public class BoolPresentation
    {
        public static BoolPresentation Default { get; } = new BoolPresentation("Да", "Нет", "");

        public BoolPresentation(string text) : this(text, "", "") { }

        public BoolPresentation(string trueText, string falseText, string nullText)
        {
            TrueText = trueText;
            FalseText = falseText;
            NullText = nullText;
        }

        public string TrueText { get; }
        public string FalseText { get; }
        public string NullText { get; }
    }
}

namespace AppBaseNs.Interfaces
{
    /// <summary>How a document is called: its factory, its id and extra attributes (copied through the clipboard).</summary>
    public class DocCallDescriptor
    {
        public VarKey FactoryId { get; set; }
        public VarKey DocId { get; set; }
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A settings model built of categories, groups and parts, each part a tool of type T (the
    /// widget settings: WidgetSettingsModel).
    /// </summary>
    public class SettingsInputModel<T>
    {
        public SettingsInputModel(DocumentRole documentRole)
        {
            DocumentRole = documentRole;
        }

        public DocumentRole DocumentRole { get; }

        public List<Category> Categories { get; } = new List<Category>();

        public class Category
        {
            public string DisplayName { get; set; }
            public List<Group> Groups { get; } = new List<Group>();
        }

        public class Group
        {
            public string DisplayName { get; set; }
            public List<Part> Parts { get; } = new List<Part>();
        }

        public class Part
        {
            public T Tool { get; set; }
            public bool ReadOnly { get; set; }
        }
    }
}

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// What the frequency-control (ОПРЧ) chart is opened with and saves: its name, interval (null:
    /// the chart's default), series addresses and names, and the check parameters.
    /// </summary>
    public class FrequencyControlContext
    {
        public string DisplayName { get; set; }
        public ChartTimeSpan? ChartTimeSpan { get; set; }
        public List<TmAddr> TmAddrList { get; set; }
        public List<string> SpecialNames { get; set; }
        public List<KeyValueParameter> ParamList { get; set; }
    }
}
