/*
 * Dialog view model for adding or editing a technical parameter on a placemark as a name and value
 * pair. On construction it builds the name suggestions, all bound to one shared command that
 * copies an item's text into Name. The names are read from a JSON array file in the user
 * directory. If that file is absent or fails to load, three built-in names are used instead. OK
 * requires both fields to be non-empty and only closes the dialog with a true result. Mode chooses
 * the OK caption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.V2Model;
using Newtonsoft.Json;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    [Export(typeof(IMapV2PlacemarkEditorTechParam))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapV2PlacemarkEditorTechParamViewModel : Document, IMapV2PlacemarkEditorTechParam
    {
        private string _Name;
        private string _Value;
        private MapBindingEditorMode _Mode;

        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.Infrastructural)
            {
                CloseWhenClickOutside = false
            };
        }

        /// <summary>
        /// Fallback suggestion names, used when the user file is missing or fails to load.
        /// </summary>
        private readonly string[] _defaultSuggestions = {
            "Код ОП",
            "Балансовая принадлежность",
            "Подразделение",
        };

        /// <summary>
        /// Pairs a suggestion's display text with the command that applies it, so a menu item can
        /// bind to both. The command expects the item itself as its parameter.
        /// </summary>
        public class NameSuggestionsCommandItem
        {
            public string Text { get; }
            public ICommand Command { get; }
            
            public NameSuggestionsCommandItem(string text, ICommand command)
            {
                Text = text;
                Command = command;
            }
        }

        public List<NameSuggestionsCommandItem> NameSuggestions { get; } = new List<NameSuggestionsCommandItem>();

        private ICommand NameSuggestionCommand { get; }

        /// <summary>
        /// MEF supplies the infrastructure service, whose UserDirPath locates the suggestions file.
        /// </summary>
        [ImportingConstructor]
        public MapV2PlacemarkEditorTechParamViewModel(IInfrastructure infr)
        {
            // The command must exist before SetNamesSuggestions runs, because every suggestion
            // item captures this reference.
            NameSuggestionCommand = RelayCommand.Create<NameSuggestionsCommandItem>(item =>
            {
                Name = item.Text;
            });

            var suggestionsFilePath = Path.Combine(infr.UserDirPath, "mapTechParamsNames.json");
            if (!File.Exists(suggestionsFilePath))
            {
                SetNamesSuggestions(_defaultSuggestions);
                return;
            }

            try
            {
                // Expects a JSON array of strings. A read error, a parse error, or a file
                // containing just null ends up in the catch block. In the null case Select throws
                // on the null sequence. Each of these cases falls back to the defaults.
                SetNamesSuggestions(JsonConvert.DeserializeObject<IEnumerable<string>>(File.ReadAllText(suggestionsFilePath)));
            }
            catch (Exception)
            {
                SetNamesSuggestions(_defaultSuggestions);
            }
        }

        /// <summary>
        /// Appends rather than replaces, keeping the source order and any duplicates. The
        /// constructor calls it exactly once on each path.
        /// </summary>
        private void SetNamesSuggestions(IEnumerable<string> suggestions)
        {
            NameSuggestions.AddRange(suggestions.Select(
                n => new NameSuggestionsCommandItem(n, NameSuggestionCommand)));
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

        public string Value
        {
            get => _Value;
            set
            {
                if (string.Equals(_Value, value))
                {
                    return;
                }

                _Value = value;
                NotifyOfPropertyChange(() => CanDoOk);
                NotifyOfPropertyChange(() => Value);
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
        /// Both fields must be non-empty. For example, a set Name with an empty Value keeps OK
        /// disabled.
        /// </summary>
        public bool CanDoOk => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Value);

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
