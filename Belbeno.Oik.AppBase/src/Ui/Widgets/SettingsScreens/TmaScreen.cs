/*
 * Edits the target widget's document id as a TmaStruct of the fixed TmaType given at construction.
 * The id can be typed as text, edited in a modal dialog, or pasted from the clipboard. Each path
 * parses into a TmaStruct, wraps it in a VarKey and passes it to TryChangeDocIdAsync. That method
 * updates the widget and then refreshes the owner.
 */
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

[ViewType(typeof(TmaScreenView))]
public class TmaScreen : ScreenBase
{
    private readonly TmaType _tmaType;

    public ICommand EditCommand { get; }

    public ICommand PasteCommand { get; }

    public TmaScreen(TmaType tmaType)
    {
        _tmaType = tmaType;
        OverrideViewType(typeof(TmaScreenView));

        EditCommand = new RelayCommand(
            p =>
            {
                var text = DocIdText;
                // When the current text is empty or does not parse, the dialog starts from a
                // zeroed TmaStruct of this type.
                if (!TmaStruct.TryParse(_tmaType, text, out var tma))
                    tma = new TmaStruct(_tmaType, 0, 0, 0);

                Infr.EditTmaModal(_tmaType, ref tma, null, newTma =>
                {
                    // The callback returns true as soon as the change has started, without waiting
                    // for it to finish.
                    TryChangeDocIdAsync(new VarKey(newTma));
                    return true;
                });
            });

        PasteCommand = new RelayCommand(
            p =>
            {
                var text = Clipboard.GetText();
                if (!TmaStruct.TryParse(_tmaType, text, out var tma))
                    throw new BelbenoException("неподходящий формат");

                TryChangeDocIdAsync(new VarKey(tma));
            },
            p =>
            {
                return Clipboard.ContainsText() && TmaStruct.ValidateText(_tmaType, Clipboard.GetText());
            });
    }

    public VarKey DocId
    {
        get => (TargetWidget as IDocumentBase)?.DocId ?? VarKey.Empty;
        set => TryChangeDocIdAsync(value);
    }

    public string DocIdText
    {
        get
        {
            // Returns empty when there is no id or the id does not convert to a TmaStruct.
            if ((TargetWidget as IDocumentBase)?.DocId is null)
                return "";
            var varKey = (TargetWidget as IDocumentBase)?.DocId;
            if (varKey.TryAsTma(out var tma))
                return tma.ToStringCore();
            return "";
        }
        set
        {
            if (!TmaStruct.TryParse(_tmaType, value, out var tma))
            {
                // Invalid text leaves the id unchanged and refreshes the owner, so the view reads
                // the current id again.
                Owner.RefreshView();
                return;
            }

            TryChangeDocIdAsync(new VarKey(tma));
        }
    }

    public async void TryChangeDocIdAsync(VarKey docId)
    {
        if (TargetWidget is null)
            return;

        await ((IDocumentBase) TargetWidget).TryChangeDocIdAsync(docId);
        Owner.RefreshView();
    }
}
