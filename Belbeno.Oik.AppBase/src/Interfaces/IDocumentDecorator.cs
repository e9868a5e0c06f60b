namespace AppBaseNs.Interfaces
{
    //    Представляет документа как объект -обертку
    public interface IDocumentDecorator : IDocument
    {
        /// <summary>
        /// The wrapped document; the decorator itself is also an IDocument.
        /// </summary>
        IDocument Document
        {
            get;
        }
    }
}
