using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.DataPresentation;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.IO
{
    /// <summary>
    /// Конкретный класс помощник, реализует сохранение/загрузку в формате XML объекта <see cref="TmEventFilter"/>.
    /// См. описание в <see cref="WorkspaceLoader"/>.
    /// </summary>
    public static class TmEventFilterHelper
    {
        /// <summary>
        /// Default start of the event-archive window, chosen by the user's
        /// EventsArchiveDefaultStartTime setting. The result is always a value, never null, even
        /// though the return type allows null.
        /// </summary>
        public static DateTime? GetDefaultStartTime()
        {
            // Local time is read once, so every branch works from the same instant. For example,
            // at 14:37 on the 3rd, PreviousHour gives 13:00 and Today gives 00:00 on the 3rd.
            var now = DateTime.Now;
            // Any setting value not listed here falls back to the start of yesterday, the same
            // result as the Yesterday case.
            var result = Infrastructure.Instance.DataContext.GetUserSettings().EventsArchiveDefaultStartTime switch
            {
                SettingsEventsArchiveDefaultStartTime.CurrentMonth => new DateTime(now.Year, now.Month, 1),
                SettingsEventsArchiveDefaultStartTime.Yesterday => now.AddDays(-1).StartOfDay(),
                SettingsEventsArchiveDefaultStartTime.Today => now.StartOfDay(),
                SettingsEventsArchiveDefaultStartTime.PreviousHour => now.AddHours(-1).StartOfHour(),
                SettingsEventsArchiveDefaultStartTime.CurrentHour => now.StartOfHour(),
                _ => now.AddDays(-1).StartOfDay()
            };
            return result;
        }

        /// <summary>
        /// An end time of null leaves the filter open-ended, so the archive runs up to the current
        /// moment.
        /// </summary>
        public static DateTime? GetDefaultEndTime()
        {
            // Пока все есть конкретное, текущее время
            return null;
        }


        /// <summary>
        /// Параметры фильтра по умолчанию, с учетом пользовательских настроек.
        /// </summary>
        public static TmEventFilter CreateDefaultFilter()
        {
            // The filter starts with all event types and all importances selected, so only the
            // time window narrows it by default.
            return  new TmEventFilter(GetDefaultStartTime(), GetDefaultEndTime())
            {
                Types = TmEventTypes.All,
                Importances = TmEventImportances.All
            };
        }

        /// <summary>
        /// Фильтр по умолчанию, в котором добавлен только один TmAddr
        /// </summary>
        public static TmEventFilter CreateDefaultFilterWithTmAddr(TmAddr tmAddr)
        {
            // The address is added on top of the default filter, so the time window and the "all
            // types, all importances" selection still apply.
            var result = CreateDefaultFilter();
            result.AddTmAddr(tmAddr);
            return result;
        }

        /// <summary>
        /// Both lists may hold comma-separated address strings. They are joined and then split
        /// again, so every item, including items with inner commas, becomes one address candidate.
        /// </summary>
        public static TmEventFilter CreateDefaultFilterWithTmAddrStringList(IEnumerable<string> ts,
            IEnumerable<string> tit)
        {
            var filter = CreateDefaultFilter();

            // With two empty lists the joined string is empty and Split returns a single empty
            // entry. That entry fails TryParse, so the filter stays unaddressed rather than
            // throwing.
            string.Join(",", ts.Concat(tit))
                .Split(',')
                .ForEach(tmAddrString =>
            {
                // Strings that do not parse are dropped without any error. Duplicates are passed
                // to AddTmAddr as many times as they occur.
                if (TmAddr.TryParse(tmAddrString, out var tmAddr))
                {
                    filter.AddTmAddr(tmAddr);
                }
            });

            return filter;
        }


        /// <summary>
        /// Собрать фильтр из строки в формате XML.
        /// </summary>
        /// <param name="text">Строка в формате XML</param>
        /// <param name="options">Опции загрузки, см. свойство <see cref="XDocument.LoadOptions"/></param>
        public static TmEventFilter BuildFromXmlString(string text, LoadOptions options = LoadOptions.None)
        {
            // A new Loader is made for each call because it keeps per-build state in its fields.
            // Sharing one instance across threads would mix those fields.
            using (var loader = new Loader())
            {
                return loader.BuildObjectFromXmlString(text, options);
            }
        }


        /// <summary>
        /// Создать фильтр из корневого XML-элемента XElement. Асинхронный метод.
        /// </summary>
        /// <param name="element">Корневой XML-элемент XElement.</param>
        public static Task<TmEventFilter> BuildFromXElementAsync(XElement element)
        {
            // Dispose does nothing, so ending the using block before the task finishes is
            // harmless. The task still runs on its own Loader instance.
            using (var loader = new Loader())
            {
                return loader.BuildObjectFromXElementAsync(element);
            }
        }


        /// <summary>
        /// Создать фильтр из корневого XML-элемента XElement.
        /// </summary>
        /// <param name="element">Корневой XML-элемент XElement.</param>
        public static TmEventFilter BuildFromXElement(XElement element)
        {
            using (var loader = new Loader())
            {
                return loader.BuildObjectFromXElement(element);
            }
        }


        /// <summary>
        /// Сериализовать фильтр в указанный поток в формате XML.
        /// </summary>
        /// <param name="filter">Фильтр событий.</param>
        /// <param name="writer">Конечный поток сериализации.</param>
        /// <param name="rootElementName">Имя корневого элемента сериализации. Если задано значение null, используется eventsFilter.</param>
        public static void SerializeToXmlWriter(TmEventFilter filter, XmlWriter writer, string rootElementName)
        {
            // A null filter writes nothing to the writer, not even an empty root element.
            if (filter == null)
            {
                return;
            }

            using (var serializer = new Serializer(filter))
            {
                serializer.SerializeToXmlWriter(writer, rootElementName);
            }
        }


        /// <summary>
        /// Сериализовать фильтр в строку в формате XML.
        /// </summary>
        /// <param name="filter">Фильтр событий.</param>
        /// <param name="rootElementName">Имя корневого элемента сериализации. Если задано значение null, используется eventsFilter.</param>
        /// <param name="writerSettings">Параметры настроки процесса сериализации, см. класс <see cref="XmlWriterSettings"/>.</param>
        public static string SerializeToXmlString(TmEventFilter filter, string rootElementName, XmlWriterSettings writerSettings = null)
        {
            // A null filter gives null, not an empty string. Callers have to tell "no filter"
            // apart from "empty XML".
            if (filter == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            // The serializer's writer is closed inside SerializeToString, which flushes everything
            // into sb before ToString reads it.
            using (var serializer = new Serializer(filter))
            {
                serializer.SerializeToString(sb, rootElementName, writerSettings);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Помощник загрузки.
        /// </summary>
        private sealed class Loader : IDisposable
        {
            private TmEventFilter _filter;
            private XElement _rootElement;

            /// <summary>
            /// Конструктор.
            /// </summary>
            public Loader()
            {
            }


            /// <summary>
            /// Собрать объект из строки в формате XML. Асинхронный метод.
            /// </summary>
            /// <param name="text">Строка в формате XML</param>
            /// <param name="options">Опции загрузки, см. свойство <see cref="XDocument.LoadOptions"/></param>
            public Task<TmEventFilter> BuildObjectFromXmlStringAsync(string text,
                LoadOptions options = LoadOptions.None)
            {
                return Task.Run(() => BuildObjectFromXmlString(text, options));
            }


            /// <summary>
            /// Собрать объект из строки в формате XML.
            /// </summary>
            /// <param name="text">Строка в формате XML</param>
            /// <param name="options">Опции загрузки, см. свойство <see cref="XDocument.LoadOptions"/></param>
            public TmEventFilter BuildObjectFromXmlString(string text, LoadOptions options = LoadOptions.None)
            {
                // Parse throws on malformed text. A document with no root element is not possible,
                // because Parse rejects it before BuildObjectFromXElement runs.
                var doc = XDocument.Parse(text, options);
                return BuildObjectFromXElement(doc.Root);
            }


            /// <summary>
            /// Создать объект из корневого XML-элемента XElement. Асинхронный метод.
            /// </summary>
            /// <param name="rootElement">Корневой XML-элемент XElement. Как правило docRoot.</param>
            public Task<TmEventFilter> BuildObjectFromXElementAsync(XElement rootElement)
            {
                return Task.Run(() => BuildObjectFromXElement(rootElement));
            }


            /// <summary>
            /// Создать объект из корневого XML-элемента XElement.
            /// </summary>
            /// <param name="rootElement">Корневой XML-элемент XElement. Как правило docRoot.</param>
            public TmEventFilter BuildObjectFromXElement(XElement rootElement)
            {
                // The root is stored in a field first so that LoadObject can reach it; the null
                // check comes after.
                _rootElement = rootElement;

                if (_rootElement == null)
                {
                    throw new ArgumentException();
                }

                // The filter is built with the parameterless constructor, not from the defaults. A
                // time attribute missing from the XML is therefore left unset, not filled in from
                // the user's settings.
                _filter = new TmEventFilter();

                LoadObject();

                return _filter;
            }


            /// <summary>
            /// Загрузить фильтр событий из корневого элемента.
            /// </summary>
            private void LoadObject()
            {
                // Attributes are matched only by local name, and unknown ones are skipped, so
                // extra attributes or namespace prefixes do not break loading.
                foreach (var attribute in _rootElement.Attributes())
                {
                    switch (attribute.Name.LocalName)
                    {
                        case "Types":
                            // If a Types value cannot be parsed, the fallback is All. A damaged
                            // attribute therefore widens the filter instead of emptying it.
                            _filter.Types = ConvertUtils.Parse(attribute.Value, TmEventTypes.All);
                            break;
                        case "Importances":
                            _filter.Importances = ConvertUtils.Parse(attribute.Value, TmEventImportances.All);
                            break;
                        case "StartTime":
                            // The time is read back from the text that the Serializer wrote with
                            // the invariant culture.
                            _filter.StartTime = ConvertUtils.ParseDateTime(attribute.Value);
                            break;
                        case "EndTime":
                            _filter.EndTime = ConvertUtils.ParseDateTime(attribute.Value);
                            break;

                    }
                }

                // The items element is optional. Without it, the filter carries only the
                // attributes read above.
                var itemsElement = _rootElement.Element("items");
                if (itemsElement == null)
                {
                    return;
                }
                // Each item is passed to LoadItem, which ignores it, so addresses are not restored
                // from the XML.
                itemsElement.Elements("item").ForEach(LoadItem);
            }


            /// <summary>
            /// Загрузить объект <see cref="TmAddr"/> из корневого элемента.
            /// </summary>
            private void LoadItem(XElement itemElement)
            {
                // Игнорируем
            }



            /// <summary>
            /// Освободить объект.
            /// </summary>
            public void Dispose()
            {
            }
        }


        /// <summary>
        /// Помощник сериализации фильтра в формат XML.
        /// </summary>
        private sealed class Serializer : IDisposable
        {
            /// <summary>
            /// Фильтр событий.
            /// </summary>
            private readonly TmEventFilter _filter;

            /// <summary>
            /// Писатель в XML-формат.
            /// </summary>
            private XmlWriter _writer;


            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="filter">Фильтр событий для сериализации.</param>
            public Serializer(TmEventFilter filter)
            {
                _filter = filter;
            }


            /// <summary>
            /// Сериализовать объект в строку в формате XML.
            /// </summary>
            /// <param name="sb">Конечная строка сериализации.</param>
            /// <param name="rootElementName">Имя корневого элемента сериализации. Если задано значение null, используется eventsFilter.</param>
            /// <param name="writerSettings">
            /// Параметры настроки процесса сериализации, см. класс <see cref="XmlWriterSettings"/>.
            /// Если задано null (by default), то задается {Indent = true, IndentChars = " "}.
            /// </param>
            public void SerializeToString(StringBuilder sb, string rootElementName, XmlWriterSettings writerSettings = null)
            {
                // With no settings supplied, the output is indented by one space per level.
                if (writerSettings == null)
                {
                    writerSettings = new XmlWriterSettings
                    {
                        Indent = true,
                        IndentChars       = " "
                    };
                }

                _writer = XmlWriter.Create(sb, writerSettings);

                try
                {
                    SerializeToXmlWriterCore(rootElementName);
                }
                finally
                {
                    // Close runs even if writing fails, so the StringBuilder never keeps a writer
                    // still open after an exception.
                    _writer.Close();
                    _writer = null;
                }
            }


            /// <summary>
            /// Сериализовать объект в указанный поток в формате XML.
            /// </summary>
            /// <param name="writer">Конечный поток сериализации.</param>
            /// <param name="rootElementName">Имя корневого элемента сериализации. Если задано значение null, используется eventsFilter.</param>
            public void SerializeToXmlWriter(XmlWriter writer, string rootElementName)
            {
                // This writer belongs to the caller. It is only borrowed here and is not closed,
                // so the caller can keep writing after the filter element.
                _writer = writer;

                try
                {
                    SerializeToXmlWriterCore(rootElementName);
                }
                finally
                {
                    _writer = null;
                }
            }


            /// <summary>
            /// Сериализовать объект в текущего писателя формате XML.
            /// </summary>
            /// <param name="rootElementName">Имя корневого элемента сериализации. Если задано значение null, используется eventsFilter.</param>
            private void SerializeToXmlWriterCore(string rootElementName)
            {
                // The root name falls back to "eventsFilter" only for null. An empty string is
                // passed through as it is.
                _writer.WriteStartElement(rootElementName ?? "eventsFilter");

                WriteAll();

                _writer.WriteEndElement();
            }


            /// <summary>
            /// Записать все параметры в текущий корневой элемент.
            /// </summary>
            private void WriteAll()
            {
                // Types and Importances are always written. This matches the loader, where a
                // missing or bad value becomes All.
                _writer.WriteAttributeString("Types", _filter.Types.ToString());
                _writer.WriteAttributeString("Importances", _filter.Importances.ToString());
                if (_filter.StartTime.HasValue)
                {
                    // The invariant culture keeps the saved time readable no matter what the
                    // user's regional settings are.
                    _writer.WriteAttributeString("StartTime", _filter.StartTime.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                if (_filter.EndTime.HasValue)
                {
                    _writer.WriteAttributeString("EndTime", _filter.EndTime.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }


            /// <summary>
            /// Освободить объект.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
