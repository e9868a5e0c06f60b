namespace Belbeno.Oik.Topology.Services;

public enum TraceType
{
    None = 0,
    /// <summary>
    /// Simple and ToClosestSource take implicit values 1 and 2. Reordering them changes those
    /// values.
    /// </summary>
    Simple,
    ToClosestSource,
    // Names the calculator uses: All marks without recording sources ("tracing to sources off"),
    // ToFirstSource records sources along the first path found (the simple mode).
    All = None,
    ToFirstSource = Simple
}
