namespace Belbeno.Oik.Web.Shared;

/// <summary>
/// The web parts' feature switches: whether a feature the pages and endpoints guard is on.
/// </summary>
public static class Feature
{
    public static FeatureFlag ExcelDashboard { get; } = new(true);

    public static FeatureFlag Maps { get; } = new(true);
}

public sealed class FeatureFlag(bool isEnabled)
{
    public bool IsEnabled { get; } = isEnabled;

    /// <summary>Reads a disabled branch without negation.</summary>
    public bool IsDisabled => !IsEnabled;
}
