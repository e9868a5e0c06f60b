namespace Belbeno.Oik.Utils
{
    public static class BindingUtil
    {
        /// <summary>
        /// Splits a document binding's name (or a Modus active zone) "document|page|element": the document
        /// name (or value), the page counted from 1, and the element to highlight. A plain name gives no
        /// page and no element; a page that is not a number gives none.
        /// </summary>
        public static (string valueOrDocName, int? pageId, string elementName) ParseDocumentBinding(string binding)
        {
            var parts = (binding ?? string.Empty).Split('|');
            int? pageId = parts.Length > 1 && int.TryParse(parts[1].Trim(), out var page) ? page : null;
            var elementName = parts.Length > 2 ? parts[2].Trim() : null;
            return (parts[0].Trim(), pageId, string.IsNullOrEmpty(elementName) ? null : elementName);
        }
    }
}
