/*
 * A scheme element addressed by scheme, type and object, whose name, topology state and IsInit
 * notify listeners through SetField. UpdateTopologyStatus turns the CIM status bits into a display
 * state and sets IsInit, which stays false until the first call. ToAddrString writes the
 * "scheme:type:object" text that TryParse reads back.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Технологический объект: элемент схемы (схема, тип, объект), привязанный к модели CIM.
    /// Топологическое состояние появляется с первым полученным статусом (IsInit).
    /// </summary>
    public partial class Tob : INotifyPropertyChanged
    {
        private string _name;
        private TmTopologyState _topologyState;
        private bool _isInit;

        public Tob(int scheme, int type, int obj, string name = null)
        {
            Scheme = scheme;
            Type = type;
            Object = obj;
            _name = name;
        }

        public int Scheme { get; }
        public int Type { get; }
        public int Object { get; }

        /// <summary>Идентификатор оборудования CIM; строится из схемы и объекта, без типа.</summary>
        public Guid CimGuid => GuidUtil.EncodeCimEquipment(Scheme, Object);

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        /// <summary>Наименование, а без него - адрес объекта.</summary>
        public string NameOrDefault => string.IsNullOrEmpty(Name) ? ToAddrString() : Name;

        /// <summary>Элемент, который отображает объект.</summary>
        public object Reference { get; set; }

        /// <summary>
        /// Only UpdateTopologyStatus sets IsInit and nothing resets it, so once true it stays true.
        /// </summary>
        public bool IsInit
        {
            get => _isInit;
            private set => SetField(ref _isInit, value);
        }

        public TmTopologyState TopologyState
        {
            get => _topologyState;
            private set => SetField(ref _topologyState, value);
        }

        /// <summary>
        /// Заземление важнее напряжения: элемент под напряжением и заземлённый считается заземлённым.
        /// </summary>
        public void UpdateTopologyStatus(CimTopologyStatus status)
        {
            // A status of 3 (voltage and ground) gives IsGrounded, 1 gives IsVoltaged, and 0 gives
            // IsNotVoltaged. The state is set before IsInit, so a listener to IsInit already sees
            // the new state.
            TopologyState = status.HasFlag(CimTopologyStatus.GroundOn) ? TmTopologyState.IsGrounded
                : status.HasFlag(CimTopologyStatus.VoltageOn) ? TmTopologyState.IsVoltaged
                : TmTopologyState.IsNotVoltaged;
            IsInit = true;
        }

        /// <summary>
        /// Compares the type too, whereas CimGuid ignores it, so two objects differing only in type
        /// share a CimGuid but are not address-equal.
        /// </summary>
        public bool IsAddrEqual(int scheme, int type, int obj) => Scheme == scheme && Type == type && Object == obj;

        /// <summary>Адрес в виде "схема:тип:объект", который читает TryParse.</summary>
        public string ToAddrString() => $"{Scheme}:{Type}:{Object}";

        /// <summary>
        /// int.TryParse accepts surrounding blanks and a sign, so " 1 : -2:3" parses. Null text, a
        /// part count other than three, or a non-number yields false with tob left null. The parsed
        /// Tob has no name.
        /// </summary>
        public static bool TryParse(string text, out Tob tob)
        {
            tob = null;
            var parts = text?.Trim().Split(':');
            if (parts is not { Length: 3 }
                || !int.TryParse(parts[0], out var scheme)
                || !int.TryParse(parts[1], out var type)
                || !int.TryParse(parts[2], out var obj))
            {
                return false;
            }
            tob = new Tob(scheme, type, obj);
            return true;
        }

        public override string ToString() => NameOrDefault;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A value equal to the current one, null over null included, raises no event.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
