/*
 * Contract requiring one parameterless void method, InvalidateGridViewColumnsWidth, from each
 * implementer.
 */
namespace Belbeno.Oik.Modules.TmBrowser.Interfaces;

public interface ITmAnalogLookupDocumentView
{
	void InvalidateGridViewColumnsWidth();
}
