/*
 * Saves a document to XML and restores it. Serialize makes a Serializer through CreateSerializer,
 * which writes root attributes, then top elements, then calls back into the document's
 * SerializeOtherElements to add an optional JSON context element. The Serializer's Writer field
 * holds the target writer only for the length of one call. Loading goes the other way:
 * CreateLoaderAdapter wraps a DocumentLoader, and the adapter's Do calls FillDataByLoader. That
 * method reads the same root attributes and the Descr element, then rebuilds the context from the
 * stored JSON using SerializableContextType.
 */
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using AppBaseNs.DataServices;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Type = System.Type;

namespace AppBaseNs.ShellServices
{
    public abstract partial class Document
    {
         #region Serialize
       
        public virtual bool IsSerializable => true;

        /// <summary>
        /// A null type turns off the context element both when saving (SerializeOtherElements) and
        /// when loading (TryCreateDocumentContext).
        /// </summary>
        public virtual Type SerializableContextType => null;

        /// <summary>
        /// The serializer is disposed right after the write. A non-empty addElementWithName wraps
        /// the output in an element of that name.
        /// </summary>
        public virtual void Serialize(XmlWriter writer, DocumentRole role, string addElementWithName = null)
        {
            using(var serializer = CreateSerializer(role))
                serializer.SerializeToXmlWriter(writer, addElementWithName);
        }

        /// <summary>
        /// Override this to return a derived Serializer whose WriteRootAttributes, WriteTopElements
        /// or WriteOtherElements add output of their own.
        /// </summary>
        protected virtual Serializer CreateSerializer(DocumentRole role)
        {
            return new Serializer(this, role);
        }

        /// <summary>
        /// Writer is shared instance state, so one Serializer must not run two writes at the same
        /// time.
        /// </summary>
        public class Serializer : IDisposable
        {
            #region Properties

            protected readonly IInfrastructure Infr;
            protected readonly Document Doc;
            protected readonly DocumentRole Role;
            /// <summary>
            /// Set at the start of each serialize call and cleared in its finally block, so it is
            /// null between calls.
            /// </summary>
            protected XmlWriter Writer;

            #endregion Properties

            public Serializer(Document doc, DocumentRole role)
            {
                Infr = IoC.Get<IInfrastructure>();

                Doc = doc;
                Role = role;
            }

            /// <summary>
            /// Writes to a .tmp sibling first, then replaces or moves it over the target, so a
            /// failed write leaves the existing file intact.
            /// </summary>
            public void SerializeToXmlFile(string filePath)
            {
                // For example, "doc.xml" is first written as "doc.xml.tmp".
                var fileTemp = filePath + ".tmp";

                if (SerializeToXmlFileCore(fileTemp))
                {
                    // File.Replace needs an existing destination, so a first save moves the temp
                    // file into place instead.
                    if (File.Exists(filePath))
                        File.Replace(fileTemp, filePath, null);
                    else
                        File.Move(fileTemp, filePath);
                }
            }

            /// <summary>
            /// The writer is closed in finally so the temp file is released even when serialization
            /// throws; the exception then skips the replace step.
            /// </summary>
            private bool SerializeToXmlFileCore(string filePath)
            {
                var writerSetting = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = " "
                };

                // XmlWriter.Create with a path overwrites any .tmp file left behind by an earlier
                // failed save.
                Writer = XmlWriter.Create(filePath, writerSetting);

                try
                {
                    // File output is always wrapped in a "root" element, so the document's
                    // attributes land on that element.
                    SerializeToXmlWriterCore("root");
                }
                finally
                {
                    Writer.Close();
                    Writer = null;
                }

                // Reached only when writing completed; a failure leaves as an exception, not as
                // false.
                return true;
            }

            public void SerializeToXmlWriter(XmlWriter writer, string addElementWithName = null)
            {
                // The caller owns this writer. It is never closed here; only the reference is
                // dropped in finally.
                Writer = writer;

                try
                {
                    SerializeToXmlWriterCore(addElementWithName);
                }
                finally
                {
                    Writer = null;
                }
            }

            /// <summary>
            /// An empty or null name writes the content directly into the caller's current element,
            /// without a wrapper.
            /// </summary>
            private void SerializeToXmlWriterCore(string addElementWithName = null)
            {
                // For example, "doc" gives <doc ...>…</doc>. Without a wrapper, the attributes are
                // written onto whatever element the caller has open.
                var needWrapper = !string.IsNullOrEmpty(addElementWithName);

                if (needWrapper)
                    Writer.WriteStartElement(addElementWithName);

                WriteAll();

                if (needWrapper)
                    Writer.WriteEndElement();
            }

            /// <summary>
            /// XmlWriter needs attributes before any child element, so WriteRootAttributes must run
            /// first; overrides must keep this order.
            /// </summary>
            protected virtual void WriteAll()
            {
                WriteRootAttributes();
                WriteTopElements();
                WriteOtherElements();
            }

            /// <summary>
            /// FactoryId identifies the document type when present; ContractType is written only as
            /// a fallback. Sizes use invariant culture so files read back the same across locales.
            /// </summary>
            protected virtual void WriteRootAttributes()
            {
                if (!VarKey.IsNull(Doc.FactoryId))
                {
                    Writer.WriteAttributeStringIf("FactoryId", Doc.FactoryId.SerializeToString());
                }
                else
                {
                    Writer.WriteAttributeStringIf("ContractType",
                        Doc.GetType().TryGetContractType()?.AssemblyQualifiedName);
                }

                Writer.WriteAttributeStringIf("DocId", Doc.DocId?.SerializeToString());
                Writer.WriteAttributeStringIf("DisplayBaseName", Doc.DisplayBaseName);

                Writer.WriteAttributeStringIf("Width",
                    Doc.Width.ToString(CultureInfo.InvariantCulture));
                Writer.WriteAttributeStringIf("Height",
                    Doc.Height.ToString(CultureInfo.InvariantCulture));
                // Alignments are stored as enum names and parsed back under the same "VA" and "HA"
                // keys by FillDataByLoader.
                Writer.WriteAttributeStringIf("VA", Doc.VerticalAlignment.ToString());
                Writer.WriteAttributeStringIf("HA", Doc.HorizontalAlignment.ToString());
            }

            protected virtual void WriteTopElements()
            {
                Writer.WriteElementStringIf("Descr", Doc.Description);
            }

            protected virtual void WriteOtherElements()
            {
                // This calls back into the document, so a subclass can add elements without
                // supplying its own Serializer.
                Doc.SerializeOtherElements(this, Writer);
            }

            #region IDisposable

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~Serializer()
            {
                Dispose(false);
            }

            /// <summary>
            /// Nothing is released here; the Writer is not closed by Dispose.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                ReleaseUnmanagedResources();
            }

            private void ReleaseUnmanagedResources()
            {
            }

            #endregion IDisposable
        }

        /// <summary>
        /// The context is written only when its runtime type exactly matches
        /// SerializableContextType, so a subclass instance is skipped. Default values are omitted
        /// from the JSON.
        /// </summary>
        protected virtual void SerializeOtherElements(Serializer serializer, XmlWriter writer)
        {
            if (SerializableContextType == null)
                return;

            // The base returns null, so no context element is written unless a subclass overrides
            // CreateSerializationDocumentContext.
            var context = CreateSerializationDocumentContext();

            if (context?.GetType() != SerializableContextType)
                return;

            // With DefaultValueHandling.Ignore, an object whose members all hold default values
            // serializes to {}; the check below decides whether such output is skipped.
            var json = JsonConvert.SerializeObject(context,
                new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore });

            if (StringUtil.IsProbablyEmptyJson(json))
                return;

            writer.WriteStartElement("context");
            // The JSON is stored as an attribute, so XmlWriter escapes its quotes.
            // TryCreateDocumentContext reads it back from the same place.
            writer.WriteAttributeString("json", json);
            writer.WriteEndElement();
        }

        protected virtual object CreateSerializationDocumentContext()
        {
            return null;
        }

        #endregion Serialize
        #region Deserialize

        public virtual DocumentLoader.AdapterBase CreateLoaderAdapter(DocumentLoader loader)
        {
            return new LoaderAdapter(loader);
        }

        protected class LoaderAdapter : DocumentLoader.AdapterBase
        {
            protected readonly Document Doc;

            public LoaderAdapter(DocumentLoader loader) : base(loader)
            {
                // The cast throws if loader.Document is not a Document.
                Doc = (Document) loader.Document;
            }

            public override void Do(out object documentContext)
            {
                // Routes to the virtual FillDataByLoader, so subclasses customise loading there
                // rather than in the adapter.
                Doc.FillDataByLoader(Loader, this, out documentContext);
            }
        }

        /// <summary>
        /// Unknown root attributes go to FillDataByLoaderOnRootAttribute; VA and HA fall back to
        /// Center when unparsable.
        /// </summary>
        protected virtual void FillDataByLoader(DocumentLoader loader, LoaderAdapter adapter, out object documentContext)
        {
            // FactoryId, ContractType and DocId, which the serializer writes, are not handled in
            // this switch and reach the default branch.
            foreach (var attribute in loader.DocRoot.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case nameof(DisplayBaseName):
                        DisplayBaseName = attribute.Value;
                        break;
                    case nameof(Width):
                        Width = attribute.Value.ParseDoubleEx();
                        break;
                    case nameof(Height):
                        Height = attribute.Value.ParseDoubleEx();
                        break;
                    case "VA":
                        VerticalAlignment = attribute.Value.Parse(VerticalAlignment.Center);
                        break;
                    case "HA":
                        HorizontalAlignment = attribute.Value.Parse(HorizontalAlignment.Center);
                        break;
                    default:
                        FillDataByLoaderOnRootAttribute(attribute);
                        break;
                }
            }

            // A missing Descr element clears Description to null.
            Description = loader.DocRoot.Element("Descr")?.Value;

            // The context goes out through the adapter's Do; when there is no usable context it is
            // null.
            documentContext = TryCreateDocumentContext(loader, adapter);
        }

        protected virtual object TryCreateDocumentContext(DocumentLoader loader, LoaderAdapter adapter)
        {
            if (SerializableContextType == null)
                return null;

            // Expects the <context json="..."/> element written by SerializeOtherElements.
            var json = loader.DocRoot.Element("context")
                ?.Attribute("json")?.Value;
            if (json == null)
                return null;

            // Malformed JSON yields no context instead of failing the load.
            try
            {
                return JsonConvert.DeserializeObject(json, SerializableContextType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected virtual void FillDataByLoaderOnRootAttribute(XAttribute attribute)
        {
        }

        #endregion Deserialize
    }
}
