/*
 * Holds per-user client settings and persists them as JSON in a file under the local application
 * data folder. ReadOrDefault is the entry point. A missing file yields explicit defaults. A read
 * or parse failure is logged and replaced by a fresh instance. Save creates the folder before
 * overwriting the whole file.
 */
namespace AppBaseNs.DataServices;

using System;
using System.Collections.Specialized;
using System.IO;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Serilog.Events;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;

public class LocalSettingsDto
{
    public string LanguageCode { get; set; }
    public bool ConfirmExit { get; set; } = true;
    public SettingsTheme ThemeId { get; set; }
    public bool IsSmartCardMode { get; set; }
    public string SqlUser { get; set; } = "postgres";
    public string SqlDbname { get; set; } = "oikdb";
    public int SqlConnectTimeoutInSec { get; set; } = 5;
    public StringCollection MainServerList { get; set; }
    public StringCollection BackupServerList { get; set; }
    public string MainServerInput { get; set; }
    public string BackupServerInput { get; set; }
    public string User { get; set; }

    public static string GetDirPath() =>
        Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData),
            "TelleNix",
            "OikClient10");

    private static string GetFilePath() => Path.Combine(GetDirPath(), "localSettings.json");

    /// <summary>
    /// Read gives null from its catch branch, or when the file deserializes to null (for example a
    /// file holding a JSON null). Both cases fall back to the property initializer defaults.
    /// </summary>
    public static LocalSettingsDto ReadOrDefault() => Read() ?? new LocalSettingsDto();

    private static LocalSettingsDto Read()
    {
        try
        {
            var filePath = GetFilePath();

            // When there is no file yet, LanguageCode and User become empty strings instead of
            // null. Both server lists stay null.
            if (!File.Exists(filePath))
            {
                return new LocalSettingsDto
                {
                    LanguageCode = string.Empty,
                    ConfirmExit = true,
                    User = string.Empty,
                    SqlUser = "postgres",
                    SqlDbname = "oikdb",
                    SqlConnectTimeoutInSec = 5,
                };
            }

            var fileContent = File.ReadAllText(filePath);

            return JsonConvert.DeserializeObject<LocalSettingsDto>(fileContent);
        }
        catch (Exception e)
        {
            // Errors are only logged at Information level and passed up as null.
            JoLog.Write(LogEventLevel.Information, 10, 1, () => e.Message, null, false);

            return null;
        }
    }

    /// <summary>
    /// The directory is created first so the write does not fail on a first run. The file is
    /// replaced with every property of dto.
    /// </summary>
    public static void Save(LocalSettingsDto dto)
    {
        GlobalUtil.CreateDirectoryInUserPlaceIfNotExists(GetDirPath());

        var filePath = GetFilePath();

        var fileContent = JsonConvert.SerializeObject(dto);

        File.WriteAllText(filePath, fileContent);
    }
}
