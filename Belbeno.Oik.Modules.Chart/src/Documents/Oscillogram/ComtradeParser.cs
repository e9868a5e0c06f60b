/*
 * Reads COMTRADE oscillogram recordings into per-channel lists of timed values for plotting. For a
 * .cfg path, the configuration text is parsed by hand into Schema, StartTime, TriggerTime and
 * DataFormat. The .dat file beside it is then read as text or binary into DataRecords, and each
 * raw analog value is scaled by its channel's multiplier and adder. For a .cff path, its CFG
 * section is parsed the same way, and that schema is handed to the Gemstone COMTRADE Parser, whose
 * secondary values are used as given. These stages share the instance's properties, so the
 * configuration must be parsed before the data file, and each .cfg parse replaces Schema and
 * DataRecords.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Gemstone.COMTRADE;
using Parser = Gemstone.COMTRADE.Parser;

namespace Belbeno.Oik.Modules.Chart.Documents.Oscillogram
{
    public class ComtradeParser
    {
        /// <summary>
        /// Selects how ParseDataFile reads the .dat file; a fresh instance holds ASCII until a CFG
        /// format line is parsed.
        /// </summary>
        public enum DataFileFormat { ASCII, Binary }


        /// <summary>
        /// Set from the first timestamp line of the CFG, and both parse paths time every sample
        /// from it; it keeps its earlier value when that line is absent and becomes
        /// DateTime.MinValue when no format matches.
        /// </summary>
        public DateTime StartTime { get; private set; }
        public DateTime TriggerTime { get; private set; }
        public Schema Schema { get; private set; }
        public List<DataRecord> DataRecords { get; private set; } = [];
        public DataFileFormat DataFormat { get; private set; }

        /// <summary>
        /// One sample row of the .dat file with unscaled values: AnalogValues are raw integers and
        /// DigitalValues are packed 16-bit words, one word per 16 status channels.
        /// </summary>
        public class DataRecord
        {
            public int SampleNumber { get; set; }
            public int Timestamp { get; set; }
            public int[] AnalogValues { get; set; }
            public ushort[] DigitalValues { get; set; }
        }

        public class ParseResult
        {
            public Schema Schema { get; set; }
            public DateTime StartTime { get; set; }
            public double SampleRate { get; set; }
            public List<ChannelData> Channels { get; set; } = [];
        }

        public class ChannelData
        {
            public string Name { get; set; }
            public bool IsDigital { get; set; }
            public List<PlotInfo> DataPoints { get; set; } = [];
        }

        public class PlotInfo
        {
            public DateTime TimePoint { get; set; }
            public double Value { get; set; }
        }

        /// <summary>
        /// Dispatches on the lower-cased extension, so .CFG and .cfg both work; any other extension
        /// throws NotSupportedException.
        /// </summary>
        public ParseResult Parse(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLower();

            return extension switch
            {
                ".cff" => ParseCffFile(filePath),
                ".cfg" => ParseCfgFile(filePath),
                _ => throw new NotSupportedException($"Формат файла {Path.GetExtension(filePath)} не поддерживается")
            };
        }

        /// <summary>
        /// The CFG section of the .cff is parsed first, which also sets StartTime; the Gemstone
        /// parser then reads the samples with that schema.
        /// </summary>
        private ParseResult ParseCffFile(string filePath)
        {
            var schema = CreateSchemaFromCff(filePath);
            using var parser = new Parser { FileName = filePath, Schema = schema };
            parser.OpenFiles();

            var primarySchema = parser.Schema ??
                                throw new InvalidOperationException("Схема не загружена в парсер");

            // The sample rate falls back to 1000 Hz when the schema lists no rates, and only the
            // first listed rate is used to time every sample.
            var result = new ParseResult
            {
                Schema = primarySchema,
                StartTime = StartTime,
                SampleRate = primarySchema.SampleRates.Length > 0
                    ? primarySchema.SampleRates[0].Rate
                    : 1000.0
            };

            // Channels are created in AnalogChannels order so that index i in the read loop
            // addresses the same channel; digital channels get no entry.
            result.Channels.AddRange(primarySchema.AnalogChannels.Select((channel, i) => new ChannelData
            {
                Name = channel.Name + ", " + channel.Units, IsDigital = false
            }));

            int sampleIndex = 0;

            while (parser.ReadNext())
            {
                // Расчет времени для текущего сэмпла
                double timeInSeconds = sampleIndex / result.SampleRate;
                // Time counts from read index 0: at 1000 Hz the read with index 250 lands 0.25 s
                // after StartTime.
                DateTime sampleTime = result.StartTime.AddSeconds(timeInSeconds);

                // Чтение данных
                for (int i = 0; i < primarySchema.AnalogChannels.Length; i++)
                {
                    // When secondary values are missing or shorter than the channel list, that
                    // channel gets no point for this sample, so channel lists can end up with
                    // different lengths.
                    if (parser.SecondaryValues != null && i < parser.SecondaryValues.Length)
                    {
                        result.Channels[i].DataPoints.Add(new PlotInfo
                        {
                            TimePoint = sampleTime, Value = parser.SecondaryValues[i]
                        });
                    }
                }

                sampleIndex++;
            }

            return result;
        }


        /// <summary>
        /// Reads CFG and DAT into the instance state, then turns each stored record into scaled,
        /// timed points per analog channel.
        /// </summary>
        private ParseResult ParseCfgFile(string cfgFilePath)
        {
            ParseCfgAndData(cfgFilePath);

            var result = new ParseResult
            {
                Schema = Schema,
                StartTime = StartTime,
                SampleRate = Schema.SampleRates.Length > 0 ? Schema.SampleRates[0].Rate : 1000.0
            };

            result.Channels.AddRange(Schema.AnalogChannels.Select(channel => new ChannelData
            {
                Name = channel.Name + ", " + channel.Units, IsDigital = false
            }));

            foreach (var record in DataRecords)
            {
                try
                {
                    // Sample numbers in the data file start at 1, hence the minus one: sample 501
                    // at 1000 Hz lies 0.5 s after StartTime.
                    double timeInSeconds = (record.SampleNumber - 1) / result.SampleRate;
                    DateTime sampleTime = result.StartTime.AddSeconds(timeInSeconds);

                    // Stops at the shorter of channel list and record, so a short record fills
                    // only the leading channels.
                    for (int i = 0; i < Schema.AnalogChannels.Length && i < record.AnalogValues.Length; i++)
                    {
                        var channel = Schema.AnalogChannels[i];
                        // Raw-to-value scaling: raw 100 with multiplier 0.01 and adder -0.5 gives
                        // 0.5.
                        double value = record.AnalogValues[i] * channel.Multiplier + channel.Adder;

                        result.Channels[i].DataPoints.Add(new PlotInfo
                        {
                            TimePoint = sampleTime, Value = value
                        });
                    }
                }
                catch
                {
                    // Игнорируем ошибки в записях
                }
            }

            return result;
        }


        /// <summary>
        /// The DAT path is the CFG path with its extension swapped, so both files must share a base
        /// name and folder; a missing DAT throws FileNotFoundException after the CFG is already
        /// parsed.
        /// </summary>
        private void ParseCfgAndData(string cfgFilePath)
        {
            // Сначала пробуем автоматическое определение кодировки
            var lines = DetectAndReadFile(cfgFilePath);

            // Используем существующую логику парсинга
            ParseCfgSection(lines, 0, lines.Length);

            // Парсим DAT файл
            string datFilePath = Path.ChangeExtension(cfgFilePath, ".dat");
            if (!File.Exists(datFilePath))
            {
                throw new FileNotFoundException($"DAT файл не найден: {datFilePath}");
            }

            ParseDataFile(datFilePath);
        }

        /// <summary>
        /// Keeps the code page 866 reading unless ContainsBoxDrawingSymbols flags it, then tries
        /// code page 1251, and falls back to UTF-8; a failure with either code page just moves on
        /// to the next.
        /// </summary>
        private string[] DetectAndReadFile(string filePath)
        {
            // Пробуем разные кодировки
            try
            {
                var lines = File.ReadAllLines(filePath, Encoding.GetEncoding(866)); // DOS

                // Проверяем наличие типичных символов из этой кодировки
                if (!ContainsBoxDrawingSymbols(lines))
                    return lines;
            }
            catch
            {
                // ignored
            }

            try
            {
                return File.ReadAllLines(filePath, Encoding.GetEncoding(1251)); // ANSI
            }
            catch
            {
                // ignored
            }

            return File.ReadAllLines(filePath, Encoding.UTF8);
        }

        /// <summary>
        /// Returns true as soon as any checked line holds one of the listed characters; a file with
        /// fewer than three lines never matches.
        /// </summary>
        private bool ContainsBoxDrawingSymbols(string[] lines)
        {
            char[] boxSymbols = { '└', '┬', '├', '╩', '═', '╦', '─', '¤', 'Є', 'Ё' };

            // Проверяем строки с третьей по десятую

            for (int i = 2; i < Math.Min(10, lines.Length); i++)
            {
                if (boxSymbols.Any(symbol => lines[i].Contains(symbol)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only the lines between the CFG marker and the next '--- file type:' line, or the end of
        /// the file, are parsed; the whole file is read in code page 1251.
        /// </summary>
        private Schema CreateSchemaFromCff(string cffFilePath)
        {
            // Читаем весь файл как текст
            var lines = File.ReadAllLines(cffFilePath, Encoding.GetEncoding("Windows-1251"));

            // Находим секцию CFG
            int cfgStart = Array.FindIndex(lines, l => l.Contains("--- file type: CFG ---")) + 1;
            // FindIndex gives -1 when the marker is absent, which the +1 turns into 0.
            if (cfgStart == 0) throw new InvalidOperationException("Секция CFG не найдена в CFF файле");

            // Находим следующую секцию
            int nextSectionStart = Array.FindIndex(lines, cfgStart, l => l.StartsWith("--- file type:"));
            if (nextSectionStart == -1) nextSectionStart = lines.Length;

            return ParseCfgSection(lines, cfgStart, nextSectionStart);
        }


        /// <summary>
        /// Replaces Schema with a new instance and walks the lines in fixed CFG order, passing
        /// currentIndex by reference so each helper starts where the previous one stopped. Blocks
        /// are skipped once endIndex is reached, while a malformed station or count line throws.
        /// </summary>
        private Schema ParseCfgSection(string[] lines, int startIndex, int endIndex)
        {
            Schema = new Schema();
            int currentIndex = startIndex;

            // Строка 1: station_name,rec_dev_id,rev_year
            if (currentIndex < endIndex)
            {
                var stationLine = lines[currentIndex++].Split(',');
                Schema.StationName = stationLine[0].Trim();
                Schema.DeviceID = stationLine[1].Trim();
                // Without a third field the revision defaults to 1997.
                Schema.Version = stationLine.Length >= 3 ? int.Parse(stationLine[2].Trim()) : 1997;
            }

            // Строка 2: TT,##A,##D
            if (currentIndex < endIndex)
            {
                var channelsLine = lines[currentIndex++].Split(',');
                // Counts come from fields such as '8A' and '4D': splitting '8A' on 'A' leaves '8';
                // the total in field 0 is not read.
                int analogCount = int.Parse(channelsLine[1].Trim().Split('A')[0]);
                int digitalCount = int.Parse(channelsLine[2].Trim().Split('D')[0]);

                ParseAnalogChannels(lines, ref currentIndex, endIndex, analogCount);
                ParseDigitalChannels(lines, ref currentIndex, endIndex, digitalCount);
            }

            // Частота
            if (currentIndex < endIndex)
            {
                // An unparseable frequency becomes 0.0 through ParseDoubleSafe.
                Schema.NominalFrequency = ParseDoubleSafe(lines[currentIndex++].Trim());
            }

            ParseSampleRates(lines, ref currentIndex, endIndex);
            ParseTimestamps(lines, ref currentIndex, endIndex);
            ParseRemainingFields(lines, ref currentIndex, endIndex);

            return Schema;
        }

        private void ParseAnalogChannels(string[] lines, ref int currentIndex, int endIndex, int totalChannels)
        {
            var analogChannels = new List<AnalogChannel>();
            // Stops early at endIndex, which can leave fewer channels than declared.
            for (int i = 0; i < totalChannels && currentIndex < endIndex; i++)
            {
                try
                {
                    var parts = lines[currentIndex].Split(',');
                    // Fields follow the CFG analog line order; the ratios are read only when at
                    // least 12 fields exist, and the scaling identifier is the first character of
                    // field 13, otherwise 'S'.
                    var channel = new AnalogChannel(1999, false)
                    {
                        Index = int.Parse(parts[0].Trim()),
                        Name = parts[1].Trim(),
                        PhaseID = parts[2].Trim(),
                        CircuitComponent = parts[3].Trim(),
                        Units = parts[4].Trim(),
                        Multiplier = ParseDoubleSafe(parts[5].Trim()),
                        Adder = ParseDoubleSafe(parts[6].Trim()),
                        Skew = ParseDoubleSafe(parts[7].Trim()),
                        MinValue = int.Parse(parts[8].Trim()),
                        MaxValue = int.Parse(parts[9].Trim()),
                        PrimaryRatio = parts.Length >= 12 ? ParseDoubleSafe(parts[10].Trim()) : 1.0,
                        SecondaryRatio = parts.Length >= 12 ? ParseDoubleSafe(parts[11].Trim()) : 1.0,
                        ScalingIdentifier = parts.Length >= 13 ? parts[12].Trim()[0] : 'S'
                    };
                    analogChannels.Add(channel);
                }
                catch
                {
                    // A malformed line still yields a channel, named Channel_n with multiplier 1
                    // and adder 0, so the channel count and the data column positions stay
                    // aligned.
                    analogChannels.Add(new AnalogChannel(1999, false)
                    {
                        Index = i + 1,
                        Name = $"Channel_{i + 1}",
                        Units = "V",
                        Multiplier = 1.0,
                        Adder = 0.0,
                        PrimaryRatio = 1.0,
                        SecondaryRatio = 1.0,
                        ScalingIdentifier = 'S'
                    });
                }

                // Advances even after a failure so one bad line does not shift the rest of the
                // CFG.
                currentIndex++;
            }

            Schema.AnalogChannels = analogChannels.ToArray();
        }

        private void ParseDigitalChannels(string[] lines, ref int currentIndex, int endIndex, int totalChannels)
        {
            var digitalChannels = new List<DigitalChannel>();
            for (int i = 0; i < totalChannels && currentIndex < endIndex; i++)
            {
                try
                {
                    var parts = lines[currentIndex].Split(',');
                    // NormalState is true only when a fifth field equals '1' or 'true' in any
                    // letter case.
                    var channel = new DigitalChannel(1999)
                    {
                        Index = int.Parse(parts[0].Trim()),
                        Name = parts[1].Trim(),
                        PhaseID = parts[2].Trim(),
                        CircuitComponent = parts[3].Trim(),
                        NormalState = parts.Length >= 5 && (parts[4].Trim() == "1" ||
                                                            parts[4].Trim().Equals("true",
                                                                StringComparison.OrdinalIgnoreCase))
                    };
                    digitalChannels.Add(channel);
                }
                catch
                {
                    // As with analog lines, a malformed digital line still produces a numbered
                    // channel to keep the count intact.
                    digitalChannels.Add(new DigitalChannel(1999)
                    {
                        Index = i + 1, Name = $"Digital_{i + 1}", NormalState = false
                    });
                }

                currentIndex++;
            }

            Schema.DigitalChannels = digitalChannels.ToArray();
        }


        private void ParseSampleRates(string[] lines, ref int currentIndex, int endIndex)
        {
            // A zero count, or no line left, gives one default 1000 Hz rate whose EndSample covers
            // every sample; a non-numeric count line throws.
            int numberOfSampleRates = currentIndex < endIndex ? int.Parse(lines[currentIndex++].Trim()) : 0;
            var sampleRates = numberOfSampleRates != 0
                ? lines.Skip(currentIndex).Take(numberOfSampleRates).Select(line => line.Split(','))
                    .Select(parts => new SampleRate
                    {
                        Rate = ParseDoubleSafe(parts[0].Trim()), EndSample = long.Parse(parts[1].Trim())
                    })
                    .ToList()
                : [new SampleRate { Rate = 1000, EndSample = long.MaxValue }];

            // Advances by the declared count (one line for a zero count) even if fewer lines were
            // actually read.
            currentIndex += numberOfSampleRates != 0 ? numberOfSampleRates : 1;
            Schema.SampleRates = sampleRates.ToArray();
        }

        private void ParseTimestamps(string[] lines, ref int currentIndex, int endIndex)
        {
            // Commas become spaces so a date,time line matches the space-separated formats in
            // ParseDateTimeSafe.
            if (currentIndex < endIndex)
                StartTime = ParseDateTimeSafe(lines[currentIndex++].Replace(',', ' ').Trim());
            if (currentIndex < endIndex)
                TriggerTime = ParseDateTimeSafe(lines[currentIndex++].Replace(',', ' ').Trim());

            // The schema's own timestamps always receive this constant; the parsed times are kept
            // only in StartTime and TriggerTime.
            Schema.StartTime = new Timestamp("01/01/0001 00:00:00.000000");
            Schema.TriggerTime = new Timestamp("01/01/0001 00:00:00.000000");
        }

        private void ParseRemainingFields(string[] lines, ref int currentIndex, int endIndex)
        {
            if (currentIndex < endIndex)
            {
                // Any text other than ASCII, an empty line included, selects Binary.
                DataFormat = lines[currentIndex].Trim().ToUpper() switch
                {
                    "ASCII" => DataFileFormat.ASCII, "BINARY" => DataFileFormat.Binary, _ => DataFileFormat.Binary
                };
                currentIndex++;
            }

            // The time factor is read only when its line exists and is non-empty.
            if (currentIndex < endIndex && !string.IsNullOrEmpty(lines[currentIndex]))
                Schema.TimeFactor = ParseDoubleSafe(lines[currentIndex].Trim());
        }


        private void ParseDataFile(string datFilePath)
        {
            // Relies on DataFormat having been set by the CFG parse that runs just before.
            if (DataFormat == DataFileFormat.Binary) ParseBinaryDataFile(datFilePath);
            else ParseTextDataFile(datFilePath);
        }

        private void ParseTextDataFile(string datFilePath)
        {
            var dataLines = File.ReadAllLines(datFilePath, Encoding.GetEncoding("Windows-1251"));
            DataRecords.Clear();
            // This total of analog plus digital channels is the minimum field count
            // ParseDataRecord checks, beyond the two leading fields.
            int totalChannels = Schema.AnalogChannels.Length + Schema.DigitalChannels.Length;

            // Blank lines are skipped and lines that ParseDataRecord rejects as null are dropped
            // without error.
            DataRecords.AddRange(dataLines.Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => ParseDataRecord(line, totalChannels)).Where(record => record != null));
        }

        private void ParseBinaryDataFile(string datFilePath)
        {
            DataRecords.Clear();
            int analogChannelCount = Schema.AnalogChannels.Length;
            // Digital statuses are packed 16 to a word, rounded up: 20 channels need (20 + 15) /
            // 16 = 2 words.
            int digitalWords = (Schema.DigitalChannels.Length + 15) / 16;

            // Per record: 4-byte sample number, 4-byte timestamp, 2 bytes per analog value and 2
            // per digital word, so 3 analog and 20 digital channels give 8 + 6 + 4 = 18 bytes.
            int recordSize = 8 + (2 * analogChannelCount) + (2 * digitalWords); // sample + timestamp + analog + digital

            try
            {
                using var fileStream = File.OpenRead(datFilePath);
                using var reader = new BinaryReader(fileStream);

                // Reads whole records only; trailing bytes shorter than one record are left
                // unread.
                while (fileStream.Position + recordSize <= fileStream.Length)
                {
                    var dataRecord = new DataRecord
                    {
                        SampleNumber = reader.ReadInt32(),
                        Timestamp = reader.ReadInt32(),
                        // Чтение аналоговых значений
                        AnalogValues = Enumerable.Range(0, analogChannelCount).Select(_ => (int)reader.ReadInt16())
                            .ToArray(),
                        // Чтение дискретных значений
                        DigitalValues = Enumerable.Range(0, digitalWords).Select(_ => reader.ReadUInt16()).ToArray()
                    };

                    DataRecords.Add(dataRecord);
                }
            }
            catch (Exception ex)
            {
                // Any read failure is rethrown as InvalidDataException with the original kept as
                // inner exception.
                throw new InvalidDataException($"Ошибка чтения бинарного файла: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Returns null when the line has too few fields or any field fails to parse, so the caller
        /// can drop it.
        /// </summary>
        private DataRecord ParseDataRecord(string line, int totalChannels)
        {
            var parts = line.Split(',');
            // With 3 analog and 20 digital channels a line needs at least 2 + 23 = 25 fields.
            if (parts.Length < 2 + totalChannels) return null;

            try
            {
                // Digital values are taken from the (digital + 15) / 16 fields right after the
                // analog ones, each parsed as an unsigned 16-bit number.
                return new DataRecord
                {
                    SampleNumber = int.Parse(parts[0].Trim()),
                    Timestamp = int.Parse(parts[1].Trim()),
                    AnalogValues = Schema.AnalogChannels.Select((_, i) => int.Parse(parts[2 + i].Trim()))
                        .ToArray(),
                    DigitalValues = Enumerable.Range(0, (Schema.DigitalChannels.Length + 15) / 16)
                        .Select(i => ushort.Parse(parts[2 + Schema.AnalogChannels.Length + i].Trim()))
                        .ToArray()
                };
            }
            catch
            {
                return null;
            }
        }

        // Вспомогательные методы
        private DateTime ParseDateTimeSafe(string timestampLine)
        {
            // Formats are tried in this order, day before month and six-digit fraction first, and
            // the first exact match wins; if none matches the result is DateTime.MinValue.
            string[] formats =
            {
                "dd/MM/yyyy HH:mm:ss.ffffff",
                "dd/MM/yyyy HH:mm:ss.fff",
                "dd/MM/yyyy HH:mm:ss",
                "dd/MM/yy HH:mm:ss.ffffff",
                "dd/MM/yy HH:mm:ss.fff",
                "dd/MM/yy HH:mm:ss"
            };

            return formats.Select(format => !DateTime.TryParseExact(timestampLine.Trim(), format,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var result)
                    ? (DateTime?)null
                    : result)
                .FirstOrDefault(result => result.HasValue) ?? DateTime.MinValue;
        }

        /// <summary>
        /// Tries the cultures in order with NumberStyles.Any and returns the first successful
        /// parse; blank or unparseable text gives 0.0, so bad numbers never throw here.
        /// </summary>
        private double ParseDoubleSafe(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return 0.0;

            CultureInfo[] cultures = { CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("ru-RU"), CultureInfo.GetCultureInfo("en-US") };

            return cultures.Select(culture => !double.TryParse(value, NumberStyles.Any, culture, out var result)
                    ? (double?)null
                    : result)
                .FirstOrDefault(result => result.HasValue) ?? 0.0;
        }
    }
}
