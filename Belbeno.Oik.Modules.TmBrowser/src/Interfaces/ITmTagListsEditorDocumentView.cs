/*
 * Contract with one method that returns TmTag items as a read-only collection.
 */
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

public interface ITmTagListsEditorDocumentView
{
	IReadOnlyCollection<TmTag> GetSelectedTmTags();
}
