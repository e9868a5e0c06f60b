/*
 * CIM scheme document that adds element search, returning a result list, and a focus attempt
 * reporting success as a bool.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces;

public interface ICimSchemeDocument : IDocument, ISchemeSvgCimDocument
{
    List<SearchResult> FindElementsBySearch(string searchText, bool isSearchCaseSensitive, bool isSearchWholeWord);
    bool TryFocusOnElement(Element element);
}
