/*
 * Settings screen for a document id that is normally picked from a list the widget supplies. The
 * list is fetched asynchronously when the widget is wired, and is used both to show the id's name
 * and to fill the selection dialog. Typing, choosing and pasting all go through
 * TryChangeDocIdAsync, which awaits the widget's change and then refreshes the owner's view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tin.Core.Commands;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Tin.Core;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

/// <summary>
/// Экран ввода идентификатора модуля. Предназначен для тех случаев, когда доступный идентификатор
/// выбирается из списка, полученного от виджета.<br/>
/// Поддерживает 2 варианта представлений, входящих в данный экран: обычный и в виде ComboBox.
/// </summary>
public class DocIdWithLookupScreen : ScreenBase
{
    IList<VarKeyPresentation> _choices;
    string _caption;

    public IList<VarKeyPresentation> Choices => _choices;
    public string Caption { get => _caption; set => SetPropertyValue(ref _caption, value); }
    public string DocIdText
    {
        get => TargetWidget?.DocId?.SerializeToString() ?? "";
        set => TryChangeDocIdAsync(VarKey.Deserialize(value));
    }

    public string DocIdPresentation
    {
        get
        {
            var docId = TargetWidget?.DocId;
            var choices = Choices;
            // Falls back to the raw id text when there is no id or the choices have not arrived
            // yet.
            if (VarKey.IsNull(docId) || choices == null)
                return DocIdText;

            // Shows the name of the first choice whose key equals the current id; if no choice
            // matches, it shows the raw text.
            var presentation = choices.FirstOrDefault(it => VarKey.Equals(it.Key, docId));
            return presentation?.Name ?? DocIdText;
        }
    }

    public VarKey DocId
    {
        get => TargetWidget?.DocId;
        set => TryChangeDocIdAsync(value);
    }

    public ICommand ChooseCommand { get; }
    public ICommand PasteCommand { get; }

    public DocIdWithLookupScreen(string title = null, string caption = null, string okButtonContent = null, bool isComboBox = false)
    {
        title ??= "Выбор идентификатора";
        _caption = caption ?? "Идентификатор";

        // The same screen serves two views, picked once here by isComboBox.
        OverrideViewType(isComboBox ? typeof(DocIdWithLookupComboBoxView) : typeof(DocIdWithLookupView));
        ChooseCommand = new RelayCommand(_ =>
        {
            // The dialog gets the current choices and the current id as its initial key; on
            // confirm, the selected key is applied, or null if nothing was selected. Choose stays
            // disabled until the choices are loaded.
            if (Infr.WindowModalService.TrySelectVarKey(out var presentation, new SelectVarKeyOptions
            {
                Title = title, Content = Caption, OkButtonContent = okButtonContent, Choices = Choices,
                InitialKey = DocId
            }))
                TryChangeDocIdAsync(presentation?.Key);
        }, _ => _choices != null);
        PasteCommand = new RelayCommand(_ =>
        {
            var text = Clipboard.GetText();
            TryChangeDocIdAsync(Guid.TryParse(text, out var guid) ? new VarKey(guid) : new VarKey(text));
        }, _ => Clipboard.ContainsText());
    }

    protected override async void WireTargetWidget(IWidget widget)
    {
        // When the choices arrive, the view is refreshed so DocIdPresentation can show names, and
        // WPF is asked to query ChooseCommand's availability again.
        _choices = await widget.GetDocIdChoicesAsync();
        Owner?.RefreshView();
        CommandManager.InvalidateRequerySuggested();
    }

    async void TryChangeDocIdAsync(VarKey docId)
    {
        if (TargetWidget == null)
            return;

        await TargetWidget.TryChangeDocIdAsync(docId);
        Owner.RefreshView();
    }
}
