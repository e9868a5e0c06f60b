/*
 * Opens the side-panel editors for IEC 61850 links from the element context menu, and keeps the
 * scene's multi-selection that those editors work with. Both editors share a pattern: the
 * side-panel item is created on first use and kept in a field for later calls. Each editor is
 * handed this document as its owner before the panel is shown. A Ctrl+click toggles an element in
 * the multi-selection, and a list of element ids can also replace the selection. Both of these
 * repaint the canvas afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    /// <summary>
    /// The IEC 61850 editors in the side panel (edit mode's element menu opens them): the scheme's
    /// substation tree (113) and the element's logical node (114). Ctrl+click in edit mode adds an
    /// element to, or removes it from, the elements the tree editor binds.
    /// </summary>
    public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument
    {
        /// <summary>
        /// The side-panel items are created on first use and then reused. A null field means the
        /// editor has not been opened yet, or its creation gave no item.
        /// </summary>
        private SideScreenItem _iec61850TreeEditorScreen;
        private SideScreenItem _iec61850LnEditorScreen;

        public List<Element> GetMultiSelectedElements() => _scene.MultiSelectedElements.ToList();

        /// <summary>
        /// The selection is replaced by the elements with these ids and the canvas is repainted, so
        /// the marks show at once.
        /// </summary>
        public void MultiSelectElementsById(List<int> ids)
        {
            _scene.MultiSelectElementsById(ids);
            InvalidateCanvas();
        }

        /// <summary>
        /// The result says whether the click was taken as a toggle. Without Ctrl it returns false
        /// and changes nothing, so the usual click handling can go on.
        /// </summary>
        private bool TryToggleMultiSelectedElement(Element element)
        {
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return false;
            _scene.ToggleMultiSelectedElement(element);
            InvalidateCanvas();
            return true;
        }

        private void AddIec61850ContextMenuItems()
        {
            AddContextMenuItem("Привязка МЭК-61850 к данным ОИК", new RelayCommand(ShowIec61850LnEditor));
            AddContextMenuItem("Редактор привязок МЭК-61850 схемы", new RelayCommand(ShowIec61850TreeEditor));
        }

        private void ShowIec61850TreeEditor(object a)
        {
            // If the factory gives no item, the field stays null and the next call tries again. If
            // the item holds a document of another type, the field keeps the item and the call
            // quietly shows nothing.
            _iec61850TreeEditorScreen ??= SideScreen.AddItem(new VarKey(FactoryIds.Scheme61850TreeEditor));
            if (_iec61850TreeEditorScreen?.GetDocument() is not IScheme61850TreeEditorDocument document)
                return;
            document.SetOwner(this);
            // The tree is rebuilt on every show, so it reflects the current multi-selection and
            // bindings rather than those of the first opening.
            document.UpdateTree();
            SideScreen.ShowPanel(_iec61850TreeEditorScreen);
        }

        private void ShowIec61850LnEditor(object a)
        {
            // The logical-node editor works on one element, the last one selected, and without a
            // selection nothing opens.
            var element = LastSelectedElement;
            if (element == null)
                return;
            _iec61850LnEditorScreen ??= SideScreen.AddItem(new VarKey(FactoryIds.Scheme61850LnEditor));
            if (_iec61850LnEditorScreen?.GetDocument() is not IScheme61850LnEditorDocument document)
                return;
            document.SetOwner(this);
            document.SetElement(element);
            SideScreen.ShowPanel(_iec61850LnEditorScreen);
        }
    }
}
