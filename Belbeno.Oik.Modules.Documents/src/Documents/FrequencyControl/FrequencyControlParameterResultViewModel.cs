/*
 * MEF-exported dialog document that shows a frequency-response calculation result as text, and
 * lets the user save it to a .txt file or copy it to the clipboard. SetOwner and SetContent return
 * the same instance so they can be chained after import. SetOwner must come before SaveToFile or
 * CopyToClipboard, because both report success through the owner's toast. The Content setter is
 * private and raises a change only when the new text differs ordinally.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;

using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    /// <summary>
    /// NonShared gives each import its own instance, so owner and content belong to one dialog.
    /// </summary>
    [Export(typeof(IFrequencyControlParameterResult))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class FrequencyControlParameterResultViewModel
        : Document,
            IFrequencyControlParameterResult
    {
        private readonly IInfrastructure _infr;
        private IFrequencyControlDocument _owner;
        private string _content;

        public override DialogOptions GetDialogOptions()
        {
            // The dialog has a close header and also closes when the user clicks outside it.
            return new DialogOptions(DialogHeaderType.CloseHeader, false)
            {
                CloseWhenClickOutside = true,
            };
        }

        public string Content
        {
            get { return _content; }
            private set
            {
                if (string.Equals(_content, value, StringComparison.Ordinal))
                    return;

                _content = value;
                OnPropertyChanged();
            }
        }

        [ImportingConstructor]
        public FrequencyControlParameterResultViewModel(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = "Результат расчета ОПРЧ";
        }

        public IFrequencyControlParameterResult SetOwner(IFrequencyControlDocument owner)
        {
            _owner = owner;
            return this;
        }

        public IFrequencyControlParameterResult SetContent(string content)
        {
            Content = content;
            return this;
        }

        public void SaveToFile()
        {
            // If the save dialog is cancelled, nothing is written and no toast is shown.
            if (!_infr.TryGetSaveFileName("txt", "Текстовый документ|*.txt", null, out string filename))
                return;

            // File.WriteAllText replaces any existing file with the same name.
            File.WriteAllText(filename, Content);
            _owner.ShowToast("Результат расчета сохранён в файл");
        }

        public void CopyToClipboard()
        {
            Clipboard.SetText(Content);
            _owner.ShowToast("Результат расчета скопирован в буфер обмена");
        }
    }
}
