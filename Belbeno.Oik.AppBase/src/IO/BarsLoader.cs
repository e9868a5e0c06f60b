/*
 * Loads bars from an XML tree and hands each one to the shell. Every entry point ends in
 * LoadFromXElementAsync. That method stores the root and rejects a null root. Then, for each child
 * element in document order, it builds a bar with its own GridBarLoader and passes it to
 * Infr.Shell.UpdateBar.
 */
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.GridBarNs;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.IO;

public sealed class BarsLoader : IDisposable
{
    internal IInfrastructureInternal Infr { get; }

    /// <summary>
    ///  Корневой элемент, проинициализированный при вызове LoadFromXElementAsync() или LoadFromXmlStringAsync()
    /// </summary>
    public XElement RootElement { get; private set; }

    #region Конструктор

    public BarsLoader()
    {
        // The infrastructure comes from the IoC container, so the container must be configured
        // before any loader is constructed.
        Infr = IoC.Get<IInfrastructureInternal>();
    }

    #endregion


    public Task LoadFromXmlStringAsync(string text, LoadOptions options = LoadOptions.None)
    {
        var doc = XDocument.Parse(text, options);
        return LoadFromXElementAsync(doc.Root);
    }

    public async Task LoadFromXDocumentAsync(XDocument doc)
    {
        await LoadFromXElementAsync(doc.Root);
    }

    public async Task LoadFromXElementAsync(XElement rootElement)
    {
        // The root is stored before the null check, so a failed call leaves RootElement null.
        RootElement = rootElement;
        if (RootElement == null)
            throw new BelbenoException("ERROR");
        // Bars are awaited one at a time; if one throws, the bars before it have already reached
        // the shell.
        foreach (var barElement in RootElement.Elements())
        {
            using var barLoader = new GridBarLoader();
            var bar = await barLoader.BuildObjectFromXDocumentAsync(barElement);
            Infr.Shell.UpdateBar(bar);
        }
    }

    #region IDisposable support

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~BarsLoader()
    {
        Dispose(false);
    }

    private void Dispose(bool disposing)
    {
        ReleaseUnmanagedResources();
    }

    private void ReleaseUnmanagedResources()
    {
    }

    #endregion
}
