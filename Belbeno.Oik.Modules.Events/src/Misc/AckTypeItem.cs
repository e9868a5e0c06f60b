/*
 * Represents one event type as a checkable row whose IsNeedAckChecked flag raises PropertyChanged
 * only when its value really changes. CreateCollection builds the fixed set of seven rows, each
 * labelled with its enum value's description.
 */
using System.ComponentModel;

using Caliburn.Micro;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Misc
{
    public class AckTypeItem : PropertyChangedBase
    {
        private bool _isNeedAckChecked;

        public string Name { get; }
        public TmEventTypes Type { get; }

        public bool IsNeedAckChecked
        {
            get => _isNeedAckChecked;
            set
            {
                // The early return on an equal value stops a repeated assignment from firing a
                // needless change notification to bindings.
                if (_isNeedAckChecked == value)
                    return;

                _isNeedAckChecked = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNeedAckChecked)));
            }
        }

        public AckTypeItem(string name, TmEventTypes type)
        {
            Name = name;
            Type = type;
        }

        public static BindableCollection<AckTypeItem> CreateCollection()
        {
            // The last row carries both the TmEvents and UserActions bits under the TmEvents
            // label, so its Type is a combined value and one flag covers both kinds.
            var result = new BindableCollection<AckTypeItem>
            {
                new(TmEventTypes.Information.GetDescription(), TmEventTypes.Information),
                new(TmEventTypes.Deviation.GetDescription(), TmEventTypes.Deviation),
                new(TmEventTypes.Warning.GetDescription(), TmEventTypes.Warning),
                new(TmEventTypes.Alarm.GetDescription(), TmEventTypes.Alarm),
                new(TmEventTypes.Emergency.GetDescription(), TmEventTypes.Emergency),
                new(TmEventTypes.Fault.GetDescription(), TmEventTypes.Fault),
                new(TmEventTypes.TmEvents.GetDescription(), TmEventTypes.TmEvents | TmEventTypes.UserActions),
            };
            return result;
        }
    }
}
