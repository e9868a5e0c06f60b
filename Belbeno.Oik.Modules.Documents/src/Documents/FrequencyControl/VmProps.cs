/*
 * Holds one PropertyChangedEventArgs per name for the frequency control document. Because these
 * args cannot be changed once built, every raise can pass the same instance and no handler can
 * alter what others receive. Each field is named as its string, so the right instance is found by
 * the property it stands for.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    /// <summary>
    /// Cached property changed event args of the frequency control document (as the chart module's
    /// VmProps), one per property it notifies.
    /// </summary>
    internal static class VmProps
    {
        /// <summary>
        /// The string must match the notified property's name exactly, case included: a bound view
        /// looks the property up by this name, so a mismatch leaves that binding showing an old
        /// value.
        /// </summary>
        internal static readonly PropertyChangedEventArgs ActualDateEnd = new PropertyChangedEventArgs("ActualDateEnd");
        internal static readonly PropertyChangedEventArgs ActualDateStart = new PropertyChangedEventArgs("ActualDateStart");
        internal static readonly PropertyChangedEventArgs CalcExist = new PropertyChangedEventArgs("CalcExist");
        internal static readonly PropertyChangedEventArgs ControlResult = new PropertyChangedEventArgs("ControlResult");
        internal static readonly PropertyChangedEventArgs EnableChangeChart = new PropertyChangedEventArgs("EnableChangeChart");
        internal static readonly PropertyChangedEventArgs IsBusy = new PropertyChangedEventArgs("IsBusy");
        internal static readonly PropertyChangedEventArgs IsButtonStopVisible = new PropertyChangedEventArgs("IsButtonStopVisible");
        internal static readonly PropertyChangedEventArgs IsSingleSeries = new PropertyChangedEventArgs("IsSingleSeries");
        internal static readonly PropertyChangedEventArgs MultiChartVisible = new PropertyChangedEventArgs("MultiChartVisible");
        internal static readonly PropertyChangedEventArgs Params = new PropertyChangedEventArgs("Params");
        internal static readonly PropertyChangedEventArgs Progress = new PropertyChangedEventArgs("Progress");
        internal static readonly PropertyChangedEventArgs SelectedSeries = new PropertyChangedEventArgs("SelectedSeries");
        internal static readonly PropertyChangedEventArgs SeriesList = new PropertyChangedEventArgs("SeriesList");
        internal static readonly PropertyChangedEventArgs SingleChartVisible = new PropertyChangedEventArgs("SingleChartVisible");
        /// <summary>
        /// This name begins lower-case, so it matches only a member spelled the same way.
        /// </summary>
        internal static readonly PropertyChangedEventArgs resultAnalysis = new PropertyChangedEventArgs("resultAnalysis");
    }
}
