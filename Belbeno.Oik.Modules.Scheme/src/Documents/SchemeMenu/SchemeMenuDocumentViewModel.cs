/*
 * Supplies the scheme side-panel menu, a list of named actions that each forward to the scheme
 * document given through SetSchemeDocument. PopulateForEditOrNormalMode rebuilds the list for the
 * current mode. The view reports a click through SelectMenuItem, which hides the side screen and
 * runs the item's action. SetSchemeDocument has to be called before any item is selected, because
 * every action goes through that document.
 */
using System;
using Action = System.Action;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeMenu
{
    [Export(typeof(ISchemeMenuDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeMenuDocumentViewModel : Document, ISchemeMenuDocument
    {
        private readonly IShell _shell;
        private ISchemeDocument _schemeDocument;

        /// <summary>
        /// Bound by the view, and its contents are replaced as a whole on each mode switch.
        /// </summary>
        public IObservableCollection<SchemeMenuItem> SchemeMenuItems { get; }

        [ImportingConstructor]
        public SchemeMenuDocumentViewModel(IShell shell)
        {
            _shell = shell;
            DisplayName = "Список схем";

            SchemeMenuItems = new BindableCollection<SchemeMenuItem>();
        }

        public void SetSchemeDocument(ISchemeDocument document)
        {
            _schemeDocument = document;
        }

        /// <summary>
        /// The list is cleared first, so repeated calls never stack entries. Edit mode offers only
        /// the exit item, and normal mode offers the five scheme commands in display order.
        /// </summary>
        public void PopulateForEditOrNormalMode(bool isEditMode)
        {
            SchemeMenuItems.Clear();
            if (isEditMode)
            {
                SchemeMenuItems.AddRange(new[]
                {
                    new SchemeMenuItem("Выйти из редактирования привязок", ExitEditMode)
                });
            }
            else
            {
                SchemeMenuItems.AddRange(new[]
                {
                    new SchemeMenuItem("Обновить номенклатуру ТС и ТИ", UpdateSchemeTelemetryInfo),
                    new SchemeMenuItem("Таблица телеметрии", ToggleSchemeTm),
                    new SchemeMenuItem("Редактировать привязки", EnterEditMode),
                    new SchemeMenuItem("Сохранить всю схему в файл", SaveSchemeToFile),
                    new SchemeMenuItem("Сохранить фрагмент схемы в файл", SaveSchemeVisibleFragmentToFile),
                });
            }
        }

        public void SelectMenuItem(SchemeMenuItem item)
        {
            // The side screen is hidden before the action runs, so the menu closes whichever entry
            // is chosen.
            _schemeDocument.HideSideScreen();
            item?.Action.Invoke();
        }

        private void UpdateSchemeTelemetryInfo()
        {
            _schemeDocument.UpdateTelemetryInfo();
        }

        public void ToggleSchemeTm()
        {
            _schemeDocument.ToggleTm();
        }

        public void EnterEditMode()
        {
            _schemeDocument.EnterEditMode();
        }

        public void ExitEditMode()
        {
            _schemeDocument.ExitEditMode();
        }

        public void SaveSchemeToFile()
        {
            _schemeDocument.SaveSchemeToFile();
        }

        public void SaveSchemeVisibleFragmentToFile()
        {
            _schemeDocument.SaveSchemeVisibleFragmentToFile();
        }
    }

    /// <summary>
    /// Pairs a menu label with the delegate invoked when the entry is picked. Both are fixed at
    /// construction.
    /// </summary>
    public class SchemeMenuItem
    {
        public string Name { get; }
        public Action Action { get; }

        public SchemeMenuItem(string name, Action action)
        {
            Name = name;
            Action = action;
        }
    }
}
