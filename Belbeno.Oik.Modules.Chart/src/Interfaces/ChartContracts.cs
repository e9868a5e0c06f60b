using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Interfaces
{
    // The contracts the chart module's documents and widgets export and the shell opens them by
    // (RegularDocument/Widget DocumentType = typeof(...)).

    public interface ISimpleGraphDocument : IDocument { }

    public interface IGraphX : IDocument { }

    public interface IChartWidget : IWidget { }

    public interface IChart2X2Widget : IWidget { }

    public interface IChart12X8Widget : IWidget { }

    public interface ISparklineWidget : IWidget { }

    public interface IGroupGraphWidget : IWidget { }
}
