/*
 * Dialog view model for adding or editing a process entry on a placemark. It holds a display name,
 * an executable file name and arguments. OK is enabled only when the name and file name are both
 * non-empty. DoOk copies nothing and only closes the dialog with a true result, so the entered
 * data lives in the properties. Mode selects the OK button caption, and clicking outside does not
 * close the dialog.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    [Export(typeof(IMapV2PlacemarkEditorProcess))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapV2PlacemarkEditorProcessViewModel : Document, IMapV2PlacemarkEditorProcess
    {
        private string _Name;
        private string _ProcessFilename;
        private string _ProcessArguments;
        private MapBindingEditorMode _Mode;

        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.Infrastructural)
            {
                CloseWhenClickOutside = false
            };
        }

        public string Name
        {
            get => _Name;
            set
            {
                if (string.Equals(_Name, value))
                {
                    return;
                }

                _Name = value;
                NotifyOfPropertyChange(() => CanDoOk);
                NotifyOfPropertyChange(() => Name);
            }
        }

        public string ProcessFilename
        {
            get => _ProcessFilename;
            set
            {
                if (string.Equals(_ProcessFilename, value))
                {
                    return;
                }

                _ProcessFilename = value;
                NotifyOfPropertyChange(() => CanDoOk);
                NotifyOfPropertyChange(() => ProcessFilename);
            }
        }

        
        public string ProcessArguments
        {
            get => _ProcessArguments;
            set
            {
                if (string.Equals(_ProcessArguments, value))
                {
                    return;
                }

                // Arguments are optional. Unlike the other two text setters, this one does not
                // refresh CanDoOk.
                _ProcessArguments = value;
                NotifyOfPropertyChange(() => ProcessArguments);
            }
        }

        public MapBindingEditorMode Mode
        {
            get => _Mode;
            set
            {
                if (_Mode == value)
                {
                    return;
                }

                _Mode = value;
                // OkButtonContent is derived from Mode, so a mode change must also raise it for
                // the button caption to update.
                NotifyOfPropertyChange(() => OkButtonContent);
                NotifyOfPropertyChange(() => Mode);
            }
        }

        public string OkButtonContent
        {
            get
            {
                // Any Mode other than the enum's default value yields the first caption. The
                // default value yields the second.
                if (Mode != default(MapBindingEditorMode))
                {
                    return "Изменить данные";
                }
                return "Добавить к метке";
            }
        }

        /// <summary>
        /// Only null and empty strings are rejected, so a whitespace-only name or file name still
        /// enables OK.
        /// </summary>
        public bool CanDoOk => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(ProcessFilename);
        
        public void DoOk()
        {
            TryClose(true);
        }

        public void DoCancel()
        {
            TryClose(false);
        }
    }
}
