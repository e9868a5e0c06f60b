using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Opc.Ua;

namespace Belbeno.Oik.OpcUaCli.Config
{
    /// <summary>
    /// The task's configuration file (XML). The first child of the root holds the settings as attributes
    /// (opcIsDebug, opcAddr, opcUser, opcPwd, opcPollPeriod, opcReportedPeriod) and one element per node:
    /// &lt;polled&gt; nodes are read every OpcPollPeriod ms, &lt;reported&gt; nodes are subscribed to and read every
    /// OpcReportedPeriod ms. A node element has name (browse path), optionally nodeId, and optionally tma
    /// ("#TC1:1:1" status, "#TT1:1:2" analog; integer="+" for an integer analog).
    /// </summary>
    public class OpcUaCliConfig
    {
        public const ushort TmTypeDigital = 0x8000;
        public const ushort TmTypeAnalogFloat = 0x8001;
        public const ushort TmTypeAnalogInteger = 0x8002;

        /// <summary>Values are traced only, not written into the TM points.</summary>
        public bool IsDebug;
        public int OpcPollPeriod = 1000;
        public int OpcReportedPeriod = 60000;
        /// <summary>Server URLs, ';'-separated (tried in turn); user names and passwords likewise, by position.</summary>
        public string OpcAddr = "";
        public string OpcUser = "";
        public string OpcPwd = "";
        public List<OpcUaCfgItem> Polled = new List<OpcUaCfgItem>();
        public List<OpcUaCfgItem> Reported = new List<OpcUaCfgItem>();
        public List<OpcUaCfgIndexEl> PolledIdIndex = new List<OpcUaCfgIndexEl>();
        public List<OpcUaCfgIndexEl> ReportedIdIndex = new List<OpcUaCfgIndexEl>();

        /// <summary>
        /// Reads the file; null when it cannot be read or has no settings element. A wrong setting keeps its
        /// default, a wrong node element is left out; each is reported through Tms.PrintError.
        /// </summary>
        public static OpcUaCliConfig ParseConfig(string path)
        {
            XElement settings;
            try
            {
                settings = XDocument.Load(path, LoadOptions.SetLineInfo).Root?.Elements().FirstOrDefault();
            }
            catch (Exception e) when (e is IOException or XmlException or UnauthorizedAccessException or ArgumentException)
            {
                Tms.PrintError($"Ошибка загрузки файла конфигурации задачи {path}: {e.Message}");
                return null;
            }
            if (settings == null)
            {
                Tms.PrintError($"Ошибочный файл конфигурации {path}: нет элемента настроек");
                return null;
            }

            var cfg = new OpcUaCliConfig
            {
                IsDebug = settings.Attribute("opcIsDebug")?.Value.StartsWith('+') ?? false,
                OpcAddr = settings.Attribute("opcAddr")?.Value ?? "",
                OpcUser = settings.Attribute("opcUser")?.Value ?? "",
                OpcPwd = settings.Attribute("opcPwd")?.Value ?? "",
            };
            cfg.OpcPollPeriod = ParsePeriod(settings, "opcPollPeriod", cfg.OpcPollPeriod);
            cfg.OpcReportedPeriod = ParsePeriod(settings, "opcReportedPeriod", cfg.OpcReportedPeriod);

            foreach (var element in settings.Elements())
            {
                var list = element.Name.LocalName switch
                {
                    "polled" => cfg.Polled,
                    "reported" => cfg.Reported,
                    _ => null,
                };
                try
                {
                    if (list == null)
                        throw new FormatException($"неизвестный элемент <{element.Name.LocalName}>");
                    list.Add(ParseItem(element));
                }
                catch (FormatException e)
                {
                    Tms.PrintError($"{path}, строка {((IXmlLineInfo)element).LineNumber}: {e.Message}; узел пропущен");
                }
            }
            return cfg;
        }

        /// <summary>Milliseconds, 0 or more; 0 for reported nodes: no periodic reading.</summary>
        private static int ParsePeriod(XElement settings, string attribute, int defaultValue)
        {
            var text = settings.Attribute(attribute)?.Value;
            if (text == null)
                return defaultValue;
            if (int.TryParse(text, out var value) && value >= 0)
                return value;
            Tms.PrintError($"Неверное значение {attribute}=\"{text}\", принято {defaultValue}");
            return defaultValue;
        }

        private static OpcUaCfgItem ParseItem(XElement element)
        {
            var item = new OpcUaCfgItem { name = element.Attribute("name")?.Value };
            if (string.IsNullOrWhiteSpace(item.name))
                throw new FormatException("нет пути узла (name)");

            var nodeIdText = element.Attribute("nodeId")?.Value;
            if (nodeIdText != null)
            {
                try
                {
                    item.nodeIdFixed = NodeId.Parse(nodeIdText);
                }
                catch (ServiceResultException)
                {
                    throw new FormatException($"неверный nodeId \"{nodeIdText}\"");
                }
            }

            var tmaText = element.Attribute("tma")?.Value;
            var isInteger = element.Attribute("integer")?.Value.StartsWith('+') ?? false;
            if (tmaText == null)
            {
                if (isInteger)
                    throw new FormatException("integer без tma");
                return item;
            }
            if (!TmAddr.TryParse(tmaText, out var addr) || addr.Type is not (TmType.Status or TmType.Analog))
                throw new FormatException($"неверный ТМ-адрес tma=\"{tmaText}\" (#TCк:п:о или #TTк:п:о)");
            if (addr.Type == TmType.Status && isInteger)
                throw new FormatException("integer допустим только для измерения (#TT)");
            item.tma = (uint)TmAddr.EncodeTma(addr.Ch, addr.Rtu, addr.Point);
            item.tm_type = addr.Type == TmType.Status ? TmTypeDigital
                : isInteger ? TmTypeAnalogInteger
                : TmTypeAnalogFloat;
            return item;
        }

        /// <summary>
        /// Builds the node id indexes of the polled and reported items (after their node ids are known), sorted by
        /// node id.
        /// </summary>
        public static void SortConfig(OpcUaCliConfig cfg)
        {
            cfg.PolledIdIndex = BuildIndex(cfg.Polled);
            cfg.ReportedIdIndex = BuildIndex(cfg.Reported);
        }

        private static List<OpcUaCfgIndexEl> BuildIndex(List<OpcUaCfgItem> items)
        {
            var index = new List<OpcUaCfgIndexEl>();
            for (var i = 0; i < items.Count; i++)
                if (items[i].nodeId != null)
                    index.Add(new OpcUaCfgIndexEl { Index = (uint)i, Str = items[i].nodeId.ToString() });
            index.Sort();
            return index;
        }
    }
}
