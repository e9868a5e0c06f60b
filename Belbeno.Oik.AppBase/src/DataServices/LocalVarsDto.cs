/*
 * Persists a single sounds timestamp as JSON in its own file, in the same local application data
 * folder as the settings file. Read falls back to an empty instance on a missing file or a caught
 * error. Save writes this instance back.
 */
namespace AppBaseNs.DataServices;

using System;
using System.IO;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Serilog.Events;
using AppBaseNs.Interfaces;

public class LocalVarsDto
{
    /// <summary>
    /// Stays null when never stored, because a missing or unreadable file yields a new instance
    /// without a value.
    /// </summary>
    public DateTime? SoundsTimestamp { get; set; }

    public static string GetDirPath() =>
        Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData),
            "TelleNix",
            "OikClient10");

    private static string GetFilePath() => Path.Combine(GetDirPath(), "localVars.json");

    public static LocalVarsDto Read()
    {
        try
        {
            var filePath = GetFilePath();

            if (!File.Exists(filePath))
            {
                return new LocalVarsDto();
            }

            var fileContent = File.ReadAllText(filePath);

            return JsonConvert.DeserializeObject<LocalVarsDto>(fileContent);
        }
        catch (Exception e)
        {
            JoLog.Write(LogEventLevel.Information, 10, 1, () => e.Message, null, false);

            // Unlike LocalSettingsDto, a failure here returns an empty instance rather than null.
            return new LocalVarsDto();
        }
    }

    public void Save()
    {
        // The folder is created before writing so a first save does not fail.
        GlobalUtil.CreateDirectoryInUserPlaceIfNotExists(GetDirPath());

        var filePath = GetFilePath();

        var fileContent = JsonConvert.SerializeObject(this);

        File.WriteAllText(filePath, fileContent);
    }
}
