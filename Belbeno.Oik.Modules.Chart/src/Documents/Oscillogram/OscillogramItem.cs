using System.Globalization;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram
{
    /// <summary>
    /// One recording of the oscillogram catalog, taken from its file name. The name follows the
    /// COMTRADE file naming (IEEE C37.232): it starts with the start date and time of the recording,
    /// "yyMMdd,HHmmssfff,...". A name that does not start so throws a FormatException.
    /// </summary>
    public class OscillogramItem
    {
        public string FullName { get; }

        public string FullNameWithoutExtension { get; }

        public DateTime Time { get; }

        public OscillogramItem(string fileName)
        {
            FullName = fileName;
            FullNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var parts = FullNameWithoutExtension.Split(',');
            if (parts.Length < 2)
                throw new FormatException(fileName);
            Time = DateTime.ParseExact(parts[0] + parts[1], "yyMMddHHmmssfff", CultureInfo.InvariantCulture);
        }
    }
}
