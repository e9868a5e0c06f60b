/*
 * Read-only record of one sound slot. FileSizeText turns the byte length into a readable size, or
 * a "not set" label when the length is zero.
 */
namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.Sounds;

public sealed class SoundFile
{
    public int Id { get; init; }
    public string Name { get; init; }
    public string Description { get; init; }
    public long FileLength { get; init; }

    public string FileSizeText
    {
        get
        {
            if (FileLength == 0)
                return "не задан";

            // 2097152 bytes gives "2.00 МБ".
            if (FileLength >= 1024 * 1024)
                return $"{FileLength / 1024.0 / 1024.0:F2} МБ";

            // 1536 bytes gives 1.5, shown as "1.5 КБ" with the current culture's decimal
            // separator.
            return $"{FileLength / 1024.0:F1} КБ";
        }
    }
}
