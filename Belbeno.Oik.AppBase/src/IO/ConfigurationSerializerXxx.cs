using System.Text;
using System.Xml;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.IO;

/// <summary>
/// Базовый для всех Сериалайзеров потмы по конфигурациям
/// </summary>
public class ConfigurationSerializerXxx : IDisposable
{
    #region Поля, свойства, конструктор

    /// <summary>
    /// The infrastructure is resolved from the container when the object is created, so the
    /// container must be configured by then.
    /// </summary>
    private readonly IInfrastructureInternal Infr;

    /// <summary>
    /// Может задавать автор, из вызывающего метода, или сначала назначать <see cref="Writer" /> (в <see cref="SerializeToString" />,
    /// потом использовать уже его.
    /// </summary>
    protected XmlWriter Writer;

    public ConfigurationSerializerXxx()
    {
        Infr = IoC.Get<IInfrastructureInternal>();
    }

    #endregion

    #region Методы

    /// <summary>
    /// В этом методе вся суть.
    /// </summary>
    /// <param name="sb">Буфер</param>
    /// <param name="rootElementName">Имя корневого элемента, "" для атрибутов</param>
    public void SerializeToString(StringBuilder sb, string rootElementName,
        XmlWriterSettings writerSettings = null)
    {
        // With no settings given, the output is indented with a single space per level.
        if (writerSettings == null) writerSettings = new XmlWriterSettings { Indent = true, IndentChars = " " };
        Writer = XmlWriter.Create(sb, writerSettings);
        try
        {
            SerializeToXmlWriterCore(rootElementName);
        }
        finally
        {
            // Close flushes the output into sb; Writer is then set to null so that it is not
            // reused once closed.
            Writer.Close();
            Writer = null;
        }
    }


    /// <summary>
    /// В этом методе вся суть.
    /// </summary>
    /// <param name="writer">Writer</param>
    public void SerializeToXmlWriter(XmlWriter writer, string rootElementName = null)
    {
        // The caller's writer is not closed here; it is only detached after writing, and the
        // caller keeps ownership of it.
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

    private void SerializeToXmlWriterCore(string rootElementName = null)
    {
        // A null or empty name writes the content without a wrapping root element, so it goes into
        // whatever element is already open on the writer.
        bool hasRoot = !String.IsNullOrEmpty(rootElementName);
        if (hasRoot)
            Writer.WriteStartElement(rootElementName);

        WriteAll();

        if (hasRoot)
            Writer.WriteEndElement();
    }

    /// <summary>
    /// Attributes must come first, because XmlWriter rejects attributes once child elements have
    /// been written.
    /// </summary>
    private void WriteAll()
    {
        WriteRootAttributes();
        WriteTopElements();
        WriteOtherElements();
    }

    /// <summary>
    /// Запись конкретного содержимого.
    /// </summary>
    protected virtual void WriteRootAttributes()
    {
    }

    protected virtual void WriteTopElements()
    {
    }

    protected virtual void WriteOtherElements()
    {
    }

    #endregion

    #region IDisposable support

    public void Dispose()
    {
    }

    #endregion
}
