/*
 * Settings screen for entering a widget's document id as text. The id can be typed, edited in a
 * modal dialog, or pasted from the clipboard. Each path ends in TryChangeDocIdAsync, which awaits
 * the widget's own change and then refreshes the owner's view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using AppBaseNs.Interfaces;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

/// <summary>
/// Экран ввода идентификатора модуля.
/// </summary>
[ViewType(typeof(DocIdView))]
public class DocIdScreen : ScreenBase
{
    string _caption;

    public string Caption { get => _caption; set => SetPropertyValue(ref _caption, value); }
    public string DocIdText
    {
        // Shows an empty string when no widget is wired or it has no id.
        get => TargetWidget?.DocId?.SerializeToString() ?? "";
        set => TryChangeDocIdAsync(VarKey.Deserialize(value));
    }
    public ICommand EditCommand { get; }
    public ICommand PasteCommand { get; }

    public DocIdScreen(string title = null, string caption = null)
    {
        Caption = caption ?? "Идентификатор";
        title ??= "Ввод идентификатора";
        EditCommand = new RelayCommand(_ =>
        {
            var docIdText = DocIdText;
            Infr.EditDocIdModal(ref docIdText, title, newDocId =>
            {
                // Blank or whitespace input becomes VarKey.Empty rather than a key made from the
                // text; the callback always returns true.
                if (string.IsNullOrWhiteSpace(newDocId))
                    TryChangeDocIdAsync(VarKey.Empty);
                else
                    TryChangeDocIdAsync(new VarKey(newDocId));
                return true;
            });
        });
        PasteCommand = new RelayCommand(_ =>
        {
            var text = Clipboard.GetText();
            // Text that parses as a Guid becomes a Guid key, and anything else becomes a text key;
            // for example, "abc" gives a text key. Paste is enabled only while the clipboard holds
            // text.
            TryChangeDocIdAsync(Guid.TryParse(text, out var guid) ? new VarKey(guid) : new VarKey(text));
        }, _ => Clipboard.ContainsText());
    }

    async void TryChangeDocIdAsync(VarKey docId)
    {
        // With no widget wired, nothing changes and the view is not refreshed.
        if (TargetWidget == null)
            return;

        await TargetWidget.TryChangeDocIdAsync(docId);
        Owner.RefreshView();
    }
}
