/*
 * Backs a dialog that edits a name and a value, plus a Mode that picks the OK caption, and offers
 * three fixed name suggestions; DoOk closes with true and DoCancel with false. Each suggestion
 * item holds its text and one shared command that assigns that text to Name. Picking a suggestion
 * therefore goes through the Name setter and raises the CanDoOk notification just as typing does.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using Model;
using AppBaseNs.ShellServices;

using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Interfaces;
using SchemeModel;
using Tin.Core.Commands;

[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(ISchemeTechBindingEditor))]
public sealed class SchemeTechBindingEditorViewModel : Document, ISchemeTechBindingEditor
{
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.PlacardControl;

    /// <summary>
    /// The array is static, so every instance builds its suggestion list from the same three names.
    /// </summary>
    private static readonly string[] SuggestedNames = ["Тип", "Марка", "Iо ном, кА"];
    private ICommand NameSuggestionCommand { get; }

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value))
                return;
            _name = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(Name));
        }
    }

    private string _value;

    public string Value
    {
        get => _value;
        set
        {
            if (string.Equals(_value, value))
                return;
            _value = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    private SchemeSpecialBindingEditorMode _mode;

    public SchemeSpecialBindingEditorMode Mode
    {
        get => _mode;
        set
        {
            if (_mode == value)
                return;
            _mode = value;
            NotifyOfPropertyChange(nameof(OkButtonContent));
            NotifyOfPropertyChange(nameof(Mode));
        }
    }

    public string OkButtonContent => Mode == SchemeSpecialBindingEditorMode.New ? "Добавить привязку" : "Изменить данные привязки";

    /// <summary>
    /// A Name set from a suggestion with an empty Value still gives false.
    /// </summary>
    public bool CanDoOk => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Value);

    public List<NameSuggestionsCommandItem> NameSuggestions { get; } = [];

    public class NameSuggestionsCommandItem(string text, ICommand command)
    {
        public string Text { get; } = text;
        public ICommand Command { get; } = command;
    }

    public SchemeTechBindingEditorViewModel()
    {
        // The command must exist before the list is filled, since each item stores the command
        // reference when it is constructed; built later, the items would hold null.
        NameSuggestionCommand = RelayCommand.Create<NameSuggestionsCommandItem>(item => Name = item.Text, null);
        // One item is created per entry in SuggestedNames, in array order.
        NameSuggestions.AddRange(from n in SuggestedNames
            select new NameSuggestionsCommandItem(n, NameSuggestionCommand));
    }

    public void DoOk()
    {
        // Пользователь нажал OK, закрываем с положительным результатом.
        TryClose(true);
    }

    public void DoCancel()
    {
        // Пользователь нажал отмену, закрываем с отрицательным результатом.
        TryClose(false);
    }
}
