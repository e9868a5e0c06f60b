// Stand-in for Gemstone.COMTRADE: the schema classes the oscillogram parser fills, and a Parser that
// reads the samples of a combined (.cff) file's DAT section (ASCII or 16-bit BINARY) against a schema.
using System.Globalization;
using System.Text;

namespace Gemstone.COMTRADE
{
    public class Timestamp
    {
        /// <summary>Parses "dd/MM/yyyy,HH:mm:ss.ffffff" (the comma may also be a space).</summary>
        public Timestamp(string value)
        {
            var text = value.Replace(',', ' ').Trim();
            string[] formats = { "dd/MM/yyyy HH:mm:ss.ffffff", "dd/MM/yyyy HH:mm:ss.fff", "dd/MM/yyyy HH:mm:ss", "dd/MM/yy HH:mm:ss.ffffff" };
            if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var v))
                Value = v.Ticks;
        }

        public long Value { get; set; }
    }

    public class SampleRate
    {
        public double Rate { get; set; }
        public long EndSample { get; set; }
    }

    public class ChannelBase
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string PhaseID { get; set; }
        public string CircuitComponent { get; set; }
    }

    public class AnalogChannel : ChannelBase
    {
        /// <summary>
        /// Both arguments are ignored in this stub, while the library's channel keeps them.
        /// </summary>
        public AnalogChannel(int version = 1999, bool targetFloatingPoint = false)
        {
        }

        public string Units { get; set; }
        public double Multiplier { get; set; } = 1.0;
        public double Adder { get; set; }
        public double Skew { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public double PrimaryRatio { get; set; } = 1.0;
        public double SecondaryRatio { get; set; } = 1.0;
        /// <summary>'P' when raw*Multiplier+Adder gives primary values, 'S' for secondary.</summary>
        public char ScalingIdentifier { get; set; } = 'P';
    }

    public class DigitalChannel : ChannelBase
    {
        public DigitalChannel(int version = 1999)
        {
        }

        public bool NormalState { get; set; }
    }

    public class Schema
    {
        public string StationName { get; set; }
        public string DeviceID { get; set; }
        public int Version { get; set; } = 1999;
        public AnalogChannel[] AnalogChannels { get; set; } = Array.Empty<AnalogChannel>();
        public DigitalChannel[] DigitalChannels { get; set; } = Array.Empty<DigitalChannel>();
        public double NominalFrequency { get; set; } = 50.0;
        public SampleRate[] SampleRates { get; set; } = Array.Empty<SampleRate>();
        public Timestamp StartTime { get; set; }
        public Timestamp TriggerTime { get; set; }
        public double TimeFactor { get; set; } = 1.0;
        public int DigitalWords => (DigitalChannels.Length + 15) / 16;
    }

    /// <summary>Reads the records of a combined COMTRADE (.cff) file one by one.</summary>
    public class Parser : IDisposable
    {
        List<(long sample, long timestamp, double[] raw, ushort[] digitals)> _records;
        int _position = -1;

        public string FileName { get; set; }
        public Schema Schema { get; set; }

        /// <summary>Analog values scaled with each channel's multiplier and adder.</summary>
        public double[] Values { get; private set; }
        public double[] SecondaryValues { get; private set; }

        /// <summary>
        /// Reads the whole file into memory at once, and only as a combined .cff file named by
        /// FileName. The library streams its records and also reads separate .cfg and .dat files.
        /// </summary>
        public void OpenFiles()
        {
            if (Schema is null) throw new InvalidOperationException("No COMTRADE schema was given to the parser.");
            if (string.IsNullOrEmpty(FileName)) throw new InvalidOperationException("No COMTRADE file name was given to the parser.");
            var bytes = File.ReadAllBytes(FileName);
            var latin = Encoding.Latin1.GetString(bytes);
            var header = latin.IndexOf("--- file type: DAT", StringComparison.OrdinalIgnoreCase);
            if (header < 0) throw new InvalidDataException("The file has no DAT section.");
            var lineEnd = latin.IndexOf('\n', header);
            var headerLine = latin.Substring(header, (lineEnd < 0 ? latin.Length : lineEnd) - header).Trim();
            var dataStart = lineEnd < 0 ? latin.Length : lineEnd + 1;
            _records = new();
            _position = -1;
            var analogs = Schema.AnalogChannels.Length;
            var words = Schema.DigitalWords;
            if (headerLine.Contains("ASCII", StringComparison.OrdinalIgnoreCase))
            {
                var next = latin.IndexOf("--- file type:", dataStart, StringComparison.OrdinalIgnoreCase);
                var text = latin.Substring(dataStart, (next < 0 ? latin.Length : next) - dataStart);
                foreach (var line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var p = line.Split(',');
                    if (p.Length < 2 + analogs) continue;
                    var raw = new double[analogs];
                    for (var i = 0; i < analogs; i++)
                        raw[i] = double.TryParse(p[2 + i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN;
                    var digitals = new ushort[Schema.DigitalChannels.Length];
                    for (var i = 0; i < digitals.Length && 2 + analogs + i < p.Length; i++)
                        digitals[i] = ushort.TryParse(p[2 + analogs + i], out var d) ? d : (ushort)0;
                    _records.Add((long.Parse(p[0], CultureInfo.InvariantCulture), long.TryParse(p[1], out var ts) ? ts : 0, raw, digitals));
                }
            }
            else
            {
                // "--- file type: DAT BINARY: <byte count> ---": sample and timestamp as 32-bit ints,
                // one 16-bit value per analog channel and per digital word.
                var length = bytes.Length - dataStart;
                var colon = headerLine.LastIndexOf(':');
                if (colon > 0 && int.TryParse(headerLine[(colon + 1)..].Replace("-", "").Trim(), out var declared))
                    length = Math.Min(length, declared);
                var recordSize = 8 + 2 * analogs + 2 * words;
                using var reader = new BinaryReader(new MemoryStream(bytes, dataStart, length));
                while (reader.BaseStream.Position + recordSize <= length)
                {
                    long sample = reader.ReadUInt32();
                    long timestamp = reader.ReadUInt32();
                    var raw = new double[analogs];
                    for (var i = 0; i < analogs; i++) raw[i] = reader.ReadInt16();
                    var packed = new ushort[words];
                    for (var i = 0; i < words; i++) packed[i] = reader.ReadUInt16();
                    var digitals = new ushort[Schema.DigitalChannels.Length];
                    for (var i = 0; i < digitals.Length; i++) digitals[i] = (ushort)((packed[i / 16] >> (i % 16)) & 1);
                    _records.Add((sample, timestamp, raw, digitals));
                }
            }
        }

        public bool ReadNext()
        {
            if (_records is null) throw new InvalidOperationException("OpenFiles was not called.");
            if (++_position >= _records.Count) return false;
            var rec = _records[_position];
            var channels = Schema.AnalogChannels;
            Values = new double[channels.Length];
            SecondaryValues = new double[channels.Length];
            for (var i = 0; i < channels.Length; i++)
            {
                var c = channels[i];
                var value = rec.raw[i] * c.Multiplier + c.Adder;
                Values[i] = value;
                var primaryPerSecondary = c.SecondaryRatio == 0 ? 1.0 : c.PrimaryRatio / c.SecondaryRatio;
                var isPrimary = char.ToUpperInvariant(c.ScalingIdentifier) == 'P';
                SecondaryValues[i] = isPrimary ? value / primaryPerSecondary : value;
            }
            return true;
        }

        public void Dispose() => _records = null;
    }
}
