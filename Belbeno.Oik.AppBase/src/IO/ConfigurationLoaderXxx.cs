/*
 * Takes an XML configuration root, directly or parsed from text, and stores it in RootElement. It
 * throws BelbenoException when the root is null. Nothing further is read from the root here.
 */
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.IO;

public sealed class ConfigurationLoaderXxx : IDisposable
{
    internal IInfrastructureInternal Infr { get; }

    /// <summary>
    ///  Корневой элемент, проинициализированный при вызове LoadFromXElementAsync() или LoadFromXmlStringAsync()
    /// </summary>
    public XElement RootElement { get; private set; }


    #region Конструктор

    public ConfigurationLoaderXxx()
    {
        // The infrastructure is resolved from the IoC container at construction, so the container
        // must already be configured.
        Infr = IoC.Get<IInfrastructureInternal>();
    }

    #endregion


    public Task LoadFromXmlStringAsync(string text, LoadOptions options = LoadOptions.None)
    {
        var doc = XDocument.Parse(text, options);
        return LoadFromXElementAsync(doc.Root);
    }

    public async Task LoadFromXElementAsync(XElement rootElement)
    {
        // RootElement is assigned before the null check, so a call that throws leaves it null.
        RootElement = rootElement;
        if (RootElement == null)
            throw new BelbenoException("ERROR");
    }

    #region IDisposable support

    public void Dispose()
    {
    }

    #endregion
}
