/*
 * Holds a one-line text prompt made of a caption, a label and the edited value, with a new
 * instance for each import.
 */
using System.ComponentModel.Composition;
using Tin.Core;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs.InputString
{
    [Export(typeof(IInputStringDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainViewModel : DialogBase, IInputStringDocument
    {
        #region Конструктор

        public MainViewModel()
        {

        }

        #endregion

        #region Вспомогательные

        /// <summary>
        /// Falls back to a fixed title when no Caption is set.
        /// </summary>
        protected override string GetShortDisplayName() => this.Caption ?? "Ввод строки";

        #endregion

        /// <summary>
        /// Caption and ValueLabel raise no change notification, so values set after binding do not
        /// show.
        /// </summary>
        public string Caption { get; set; }

        public string ValueLabel { get; set; }

        private string _value;
        public string Value
        {
            get => _value;
            set
            {
                // Assigning an equal value returns early without a notification.
                if (_value == value) return;
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
            }
        }
    }
}
