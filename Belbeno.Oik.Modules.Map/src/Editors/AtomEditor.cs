/*
 * Edits an EditableAtom in a dialog. When child screens are registered, it builds a ZScreen and
 * two brush screens for stroke and fill from the atom. For widget-type atoms it also builds a
 * widget editor document taken from the IoC container. The brush screens are attached to the atom
 * while the dialog is open, and the widget editor follows the editor's own activation and
 * deactivation. On close the atom is detached from the screens, and only an accepted dialog copies
 * the chosen stroke and fill back.
 */
using System.ComponentModel.Composition;

using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Editors;
using AppBaseNs.UiServices;

using Caliburn.Micro;

using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Map.Editors {
    /// <summary>
    /// Non-shared creation gives every import a new editor, so its screens and widget editor belong
    /// to one dialog only.
    /// </summary>
    [Export(typeof(IAtomEditor))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class AtomEditor
        : EditorBase<EditableAtom>, IAtomEditor {
        /// <summary>
        /// Stays null unless the atom is a widget and TryEnsureWidget returned one, which is why
        /// activation uses null-conditional calls.
        /// </summary>
        private IWidgetEditorDocument _widgetEditor;

        public ZScreen ZScreen { get; private set; }

        public ResourceDescriptorScreen StrokeScreen { get; private set; }

        public ResourceDescriptorScreen FillScreen { get; private set; }

        public IWidgetEditorDocument WidgetEditor {
            get => _widgetEditor;
        }

        public AtomEditor() {
        }

        protected override void OnBaseCreated() {
            base.OnBaseCreated();

            OverrideViewType(typeof(AtomEditorView));
        }

        protected override void RegisterChildScreens() {
            var atom = TypedData;

            ZScreen = new ZScreen {
                Data = atom
            };
            StrokeScreen = new ResourceDescriptorScreen {
                IsCompact = false
            };
            // Each brush screen starts from the atom's brush collection and current brush;
            // OnShowAfter later reads its GetResult.
            StrokeScreen.ConfigureForBrush(atom.StrokeCollection, true, atom.Stroke);
            FillScreen = new ResourceDescriptorScreen {
                IsCompact = false
            };
            FillScreen.ConfigureForBrush(atom.FillCollection, true, atom.Fill);

            if (atom.ItemTypeIsWidget) {
                var widget = atom.TryEnsureWidget();
                if (widget != null) {
                    // A fresh document is resolved per widget and targeted in the Edit role.
                    _widgetEditor
                        = IoC.Get<IWidgetEditorDocument>();
                    _widgetEditor
                        .SetTarget(widget, DocumentRole.Edit);
                }
            }

            // The atom keeps these references only until OnShowAfter clears them.
            atom.StrokeScreen = StrokeScreen;
            atom.FillScreen = FillScreen;
        }

        protected override void OnActivate() {
            base.OnActivate();

            _widgetEditor?.Activate();
        }

        protected override void OnDeactivate(bool close) {
            // The widget editor is deactivated before the base, mirroring OnActivate, where it is
            // activated after the base.
            _widgetEditor?.Deactivate(close);

            base.OnDeactivate(close);
        }

        protected override void OnShowAfter(bool dialogResult) {
            base.OnShowAfter(dialogResult);

            var atom = TypedData;

            atom.StrokeScreen = null;
            atom.FillScreen = null;

            // A cancelled dialog leaves Stroke and Fill unchanged, but the screen references are
            // cleared either way.
            if (!dialogResult) {
                return;
            }

            atom.Stroke = StrokeScreen.GetResult();
            atom.Fill = FillScreen.GetResult();
        }
    }
}
