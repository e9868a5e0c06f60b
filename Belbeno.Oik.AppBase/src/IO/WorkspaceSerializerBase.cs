using System;
using System.Text;
using System.Xml;
using Caliburn.Micro;
using AppBaseNs.Interfaces;

namespace AppBaseNs.IO
{
    /// <summary>
    /// Базовый класс для сериализации рабочих пространств в формат XML.
    /// Формат верхнего уровня для обоих типов рабочих пространств одинаковый, поэтому код не дублируется.
    /// </summary>
    internal abstract class WorkspaceSerializerBase : IDisposable
    {
        /// <summary>
        /// Контейнер.
        /// </summary>
        protected readonly IInfrastructureInternal Infr;

        /// <summary>
        /// Сериализуемый объект.
        /// </summary>
        protected readonly IWorkspace Workspace;

        /// <summary>
        /// Писатель в XML-формат.
        /// </summary>
        protected XmlWriter Writer;


        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="workspace">Сериализуемый объект.</param>
        protected WorkspaceSerializerBase(IWorkspace workspace)
        {
            Infr = IoC.Get<IInfrastructureInternal>();

            Workspace = workspace;
        }


        /// <summary>
        /// Сериализовать объект в файл в формате XML.
        /// </summary>
        /// <param name="filePath">Полное имя конечного файла сериализации.</param>
        public void SerializeToXmlFile(string filePath)
        {
            // The data is written to a side file first. A failed write then leaves the existing
            // file untouched.
            var tempFile = filePath + ".tmp";
            if (SerializeToXmlFileCore(tempFile))
            {
                if (System.IO.File.Exists(filePath))
                {
                    // File.Replace swaps in the new content in place of the existing file. Move is
                    // used only when there is no target yet, because Replace requires the target
                    // to exist.
                    System.IO.File.Replace(tempFile, filePath, null);
                }
                else
                {
                    System.IO.File.Move(tempFile, filePath);
                }
            }
        }


        /// <summary>
        /// Сериализовать объект в файл в формате XML.
        /// </summary>
        /// <param name="filePath">Полное имя конечного файла сериализации.</param>
        private bool SerializeToXmlFileCore(string filePath)
        {
            var settings = new XmlWriterSettings
            {
                Indent      = true,
                IndentChars = " "
            };

            // This creates the temp file, overwriting any leftover from an earlier attempt.
            Writer = XmlWriter.Create(filePath, settings);

            try
            {
                SerializeToXmlWriterCore("workspace");
            }
            finally
            {
                // The writer is closed in finally so the temp file's handle is released before
                // Replace or Move touches the file.
                Writer.Close();
                Writer = null;
            }

            // Exceptions propagate out of here, so a failed write never reaches the replace step
            // and the temp file stays behind.
            return true;
        }


        /// <summary>
        /// Сериализовать объект в строку в формате XML.
        /// </summary>
        /// <param name="sb">Конечная строка сериализации.</param>
        /// <param name="rootElementName">Имя корневого элемента сериализации. Если задано значение null, корневой элемент не формируется.</param>
        /// <param name="writerSettings">
        /// Параметры настроки процесса сериализации, см. класс <see cref="XmlWriterSettings"/>.
        /// Если задано null (by default), то задается {Indent = true, IndentChars = " "}.
        /// </param>
        public void SerializeToString(StringBuilder sb, string rootElementName, XmlWriterSettings writerSettings = null)
        {
            if (writerSettings == null)
            {
                writerSettings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = " "
                };
            }

            if (string.IsNullOrEmpty(rootElementName))
            {
                writerSettings = writerSettings.Clone();
                writerSettings.ConformanceLevel = ConformanceLevel.Fragment;
            }

            Writer = XmlWriter.Create(sb, writerSettings);

            try
            {
                SerializeToXmlWriterCore(rootElementName);
            }
            finally
            {
                Writer.Close();
                Writer = null;
            }
        }


        /// <summary>
        /// Сериализовать объект в указанный поток в формате XML.
        /// </summary>
        public void SerializeToXmlWriter(XmlWriter writer, string rootElementName = null)
        {
            // The caller's writer is borrowed and not closed, just as in the event filter
            // serializer.
            Writer = writer;

            try
            {
                SerializeToXmlWriterCore(rootElementName);
            }
            finally
            {
                Writer = null;
            }
        }


        /// <summary>
        /// Сериализовать объект в текущую строку в формате XML.
        /// </summary>
        /// <param name="rootElementName">Имя корневого элемента сериализации. Если задано значение null, корневой элемент не формируется.</param>
        private void SerializeToXmlWriterCore(string rootElementName = null)
        {
            // A workspace that is not serializable produces no output at all, not even the root
            // element. A file saved from it would be empty.
            if (!IsSerializable())
            {
                return;
            }

            // If there is no root name, the attributes below go onto whatever element the caller's
            // writer has open.
            var hasRoot = !string.IsNullOrEmpty(rootElementName);

            if (hasRoot)
            {
                Writer.WriteStartElement(rootElementName);
            }

            WriteAll();

            if (hasRoot)
            {
                Writer.WriteEndElement();
            }
        }


        /// <summary>
        /// Возвращает связанное с сериализацией свойство.
        /// </summary>
        protected virtual bool IsSerializable()
        {
            return true;
        }


        /// <summary>
        /// Записать все элементы
        /// </summary>
        private void WriteAll()
        {
            // Attributes have to be written before any child element. XmlWriter cannot add an
            // attribute once content has started.
            if (Writer.WriteState != WriteState.Start)
            {
                WriteRootAttributes();
            }

            WriteTopElements();

            WriteOtherElements();
        }


        /// <summary>
        /// Записать в текущий корневой элемент параметры объекта.
        /// </summary>
        protected virtual void WriteRootAttributes()
        {
            Writer.WriteAttributeString("WorkspaceType", $"{Workspace.WorkspaceType}");
            // WorkspaceId is written with Guid.ToString, and the loader reads it back with
            // Guid.Parse.
            Writer.WriteAttributeString("WorkspaceId", Workspace.WorkspaceId.ToString());
        }


        /// <summary>
        /// Верхние элементы рабочего пространства.
        /// </summary>
        protected virtual void WriteTopElements()
        {
            Writer.WriteElementStringIf("WorkspaceName", Workspace.WorkspaceName);
            Writer.WriteElementStringIf("Description", Workspace.Description);
            // The DisplayNameType is written by name, which the loader's Parse reads back.
            Writer.WriteElementStringIf("DisplayNameType", $"{Workspace.ShortDisplayNameType}");
        }


        /// <summary>
        /// Записать прочие элементы.
        /// </summary>
        protected virtual void WriteOtherElements()
        {
        }

        #region IDisposable Члены

        /// <summary>
        /// Освободить объект.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Освободить объект.
        /// </summary>
        ~WorkspaceSerializerBase()
        {
            Dispose(false);
        }


        /// <summary>
        /// Освободить объект.
        /// </summary>
        /// <param name="disposing">Признак того что необходимо освобождать больше чем неуправляемые ресурсы.</param>
        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
        }


        /// <summary>
        /// Освободить неуправляемые ресурсы.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
        }

        #endregion
    }
}
