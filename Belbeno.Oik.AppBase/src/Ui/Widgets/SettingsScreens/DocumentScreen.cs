/*
 * Provides a settings screen that edits the document id of the target widget and is shown through
 * DocIdWithLookupView. When a widget is wired, the screen loads that widget's list of id choices
 * asynchronously. It then refreshes the owner and asks WPF to requery commands, so ChooseCommand
 * becomes enabled. Every way of changing the id goes through TryChangeDocIdAsync: text entry,
 * direct assignment, the selection dialog and the clipboard. That method asks the widget to change
 * its id and then refreshes the owner.
 */
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

public class DocumentScreen : ScreenBase
{
    private IList<VarKeyPresentation> _choices;
    private string _caption;

    public IList<VarKeyPresentation> Choices => _choices;

    public string Caption
    {
        get => _caption;
        set => SetPropertyValue(ref _caption, value);
    }

    public string DocIdText
    {
        // Returns an empty string when there is no target widget or it has no id.
        get => (TargetWidget as IDocumentBase)?.DocId?.SerializeToString() ?? "";
        set => TryChangeDocIdAsync(VarKey.Deserialize(value));
    }

    public string DocIdPresentation
    {
        get
        {
            var documentId = (TargetWidget as IDocumentBase)?.DocId;
            var choices = Choices;
            // Falls back to the serialized id text when there is no id or the choices have not
            // loaded yet. Otherwise it shows the name of the matching choice, or the text again
            // when no choice matches.
            if (VarKey.IsNull(documentId) || choices is null)
                return DocIdText;

            var doc = choices.FirstOrDefault(it => VarKey.Equals(it.Key, documentId));
            return doc?.Name ?? DocIdText;
        }
    }

    public VarKey DocId
    {
        get => (TargetWidget as IDocumentBase)?.DocId;
        set => TryChangeDocIdAsync(value);
    }

    public ICommand ChooseCommand { get; }

    public ICommand PasteCommand { get; }

    public DocumentScreen(string title = null, string caption = null, string okButtonContent = null)
    {
        title ??= "Выбор документа";
        _caption = caption ?? "";
        OverrideViewType(typeof(DocIdWithLookupView));

        ChooseCommand = new RelayCommand(_ =>
        {
            var docChoices = new List<DocumentDto>();
            foreach (var choice in Choices)
            {
                // The dialog is offered only choices that have a non-empty Guid and whose Hint
                // parses as a DocumentType.
                if (choice.Key.GuidValue == Guid.Empty)
                    continue;

                if (!Enum.TryParse(choice.Hint, out DocumentType docType))
                    continue;

                docChoices.Add(new DocumentDto { Id = choice.Key.GuidValue, Name = choice.Name, DocType = docType });
            }

            // If the dialog returns false, the id is left unchanged.
            if (!Infr.WindowModalService.TrySelectDocument(out var doc, out var bindingType,
                new SelectDocumentOptions
                {
                    Title = title,
                    OkButtonContent = okButtonContent,
                    Documents = docChoices,
                    DefaultValueId = DocId?.GuidValue ?? Guid.Empty,
                }))
            {
                return;
            }

            TryChangeDocIdAsync(new VarKey(doc));
        }, _ => _choices is not null);

        PasteCommand = new RelayCommand(_ =>
        {
            var text = Clipboard.GetText();
            // Clipboard text that parses as a Guid becomes a Guid key, and any other text becomes
            // a string key.
            TryChangeDocIdAsync(Guid.TryParse(text, out var guid) ? new VarKey(guid) : new VarKey(text));
        }, _ => Clipboard.ContainsText());
    }

#pragma warning disable CS1998
    protected override async void WireTargetWidget(IWidget widget)
    {
        // Choices stay null until this await completes, which keeps ChooseCommand disabled and
        // keeps DocIdPresentation on the raw text.
        _choices = await widget.GetDocIdChoicesAsync();
        (Owner as IDocumentBase)?.RefreshView();
        // Makes WPF re-evaluate CanExecute, because the choice list arrives without any user input
        // that would trigger a requery.
        CommandManager.InvalidateRequerySuggested();
    }
#pragma warning restore CS1998

    private async void TryChangeDocIdAsync(VarKey docId)
    {
        // With no target widget, the request is dropped without any message.
        if (TargetWidget is null)
            return;

        // The cast requires the target widget to implement IDocumentBase.
        await ((IDocumentBase)TargetWidget).TryChangeDocIdAsync(docId);
        // Runs after the await, so the view shows whatever id the widget holds once the attempt is
        // finished.
        Owner.RefreshView();
    }
}
