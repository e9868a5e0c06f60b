using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    /// <summary>
    /// Selecting several elements for the IEC 61850 tree editor: Ctrl+click in edit mode adds or removes an element.
    /// </summary>
    public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument
    {
        public List<Element> GetMultiSelectedElements() => _scene.MultiSelectedElements.ToList();

        public void MultiSelectElementsById(List<int> ids)
        {
            _scene.MultiSelectElementsById(ids);
            InvalidateCanvas();
        }

        private bool TryToggleMultiSelectedElement(Element element)
        {
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return false;
            _scene.ToggleMultiSelectedElement(element);
            InvalidateCanvas();
            return true;
        }
    }
}
