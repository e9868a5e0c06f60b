namespace AppBaseNs.Interfaces
{
    /// <summary>The infrastructure members the chart module calls (written in Infrastructure.Chart.cs).</summary>
    public partial interface IInfrastructure
    {
        string EnsureOscillogramsPath();

        /// <summary>Asks the user for a folder; false when the choice is cancelled.</summary>
        bool TryGetFolderPath(out string folderPath);
    }
}
