/*
 * Editor document holding a video binding's name and URI. Its mode selects Add or Update.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
	public interface ISchemeVideoBindingEditor : IDocument
	{
		string Name { get; set; }
		string Uri { get; set; }
		SchemeSpecialBindingEditorMode Mode { get; set; }
	}
}
