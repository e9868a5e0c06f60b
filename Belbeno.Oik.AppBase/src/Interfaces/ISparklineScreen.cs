/*
 * View model of the sparkline screen, exposing only its appearance type.
 */
using System.Windows;

using SDT = AppBaseNs.DataServices;


namespace AppBaseNs.Interfaces
{
    public interface ISparklineScreen
    {
        AppearanceType AppearanceType { get; }
    }
}
