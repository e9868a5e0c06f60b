namespace Belbeno.Oik.Topology.Models;

public enum PlacardAction
{
    /// <summary>
    /// None is zero, so default(PlacardAction) is None.
    /// </summary>
    None = 0,
    Ground = 1,
    Gap = 2,
    Generator = 3,
    // Names DbService reads placard actions by.
    GroundAvailable = Gap,
    GroundGenerator = Generator
}
