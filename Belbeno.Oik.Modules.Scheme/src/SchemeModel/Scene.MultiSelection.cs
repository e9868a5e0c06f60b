using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
    /// <summary>
    /// The elements selected together (the IEC 61850 tree editor binds them to a substation or bay, and
    /// shows those it holds); each is painted as selected.
    /// </summary>
    public partial class Scene
    {
        private readonly List<Element> _multiSelectedElements = new List<Element>();

        public List<Element> MultiSelectedElements => _multiSelectedElements;

        public void ToggleMultiSelectedElement(Element element)
        {
            if (!_multiSelectedElements.Remove(element))
                _multiSelectedElements.Add(element);
        }

        public void MultiSelectElementsById(List<int> ids)
        {
            _multiSelectedElements.Clear();
            _multiSelectedElements.AddRange(SortedElements.Where(element => ids.Contains(element.Id)));
        }
    }
}
