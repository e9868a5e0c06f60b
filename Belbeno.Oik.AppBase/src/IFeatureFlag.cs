/*
 * Exposes a feature switch's state through two read-only boolean properties.
 */
namespace AppBaseNs;

public interface IFeatureFlag
{
    bool IsEnabled { get; }
    bool IsDisabled { get; }
}
