/*
 * Contract with the same single parameterless void method as the analog lookup view.
 */
namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

public interface ITmStatusLookupDocumentView
{
	void InvalidateGridViewColumnsWidth();
}
