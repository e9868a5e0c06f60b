using Belbeno.Oik.Webadmin.Utils;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// A backup file in the local backup folder; its kind follows from its name: "*.cfim" a machine configuration
/// ("auto*" an automatic one), "msec.*.pkf" a user base, "<server>_*.pkf" a TM or archive server backup
/// ("*_retro*" with retro), "dev*.pkf" a developer configuration.
/// </summary>
public class BackupFilePresentation
{
    public BackupFilePresentation(string fileName)
    {
        FileName = fileName;
        Type = GetType(fileName);
    }

    public string FileName { get; }
    public string Path { get; set; } = string.Empty;
    public long Size { get; set; }
    public BackupFileType Type { get; }

    public DateTime CreationTime => File.GetCreationTime(System.IO.Path.Combine(Path, FileName));

    public string TypeString => LocalizationUtil.GetLocalizedName($"BackupFileType__{Type}");

    public string HumanReadableSize => Size switch
    {
        < 1024 => $"{Size} B",
        < 1024 * 1024 => $"{Size / 1024.0:0.#} KB",
        _ => $"{Size / (1024.0 * 1024):0.#} MB",
    };

    private static BackupFileType GetType(string fileName)
    {
        var name = fileName.ToLowerInvariant();
        if (name.EndsWith(".cfim"))
            return name.StartsWith("auto") ? BackupFileType.AutoBackup : BackupFileType.UndefinedCfim;
        if (!name.EndsWith(".pkf"))
            return BackupFileType.Undefined;
        if (name.StartsWith("msec.")) return BackupFileType.UserBase;
        if (name.StartsWith("dev")) return BackupFileType.DevConfig;
        if (name.StartsWith("tms")) return BackupFileType.TmBackup;
        if (name.StartsWith("rbs")) return BackupFileType.RbBackup;
        if (name.Contains("_retro")) return BackupFileType.ConfigurationWithRetro;
        if (name.StartsWith("cfg")) return BackupFileType.Configuration;
        return BackupFileType.UndefinedPkf;
    }
}
