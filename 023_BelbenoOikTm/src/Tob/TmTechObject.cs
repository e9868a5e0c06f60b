using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Технологический объект пассивной модели: адрес "схема:тип:объект" и наименование, которое
    /// сообщает сервер.
    /// </summary>
    public class TmTechObject : INotifyPropertyChanged
    {
        private string _name;

        public TmTechObject(long scheme, long type, long obj)
        {
            Scheme = (uint)scheme;
            Type = (int)type;
            Object = (uint)obj;
        }

        public uint Scheme { get; }
        public int Type { get; }
        public uint Object { get; }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged();
            }
        }

        public bool IsAddrEqual(long scheme, long type, long obj) => Scheme == scheme && Type == type && Object == obj;

        /// <summary>Адрес в виде "схема:тип:объект", как у Tob.</summary>
        public static bool TryParse(string text, out TmTechObject techObject)
        {
            techObject = null;
            var parts = text?.Trim().Split(':');
            if (parts is not { Length: 3 }
                || !uint.TryParse(parts[0], out var scheme)
                || !int.TryParse(parts[1], out var type)
                || !uint.TryParse(parts[2], out var obj))
            {
                return false;
            }
            techObject = new TmTechObject(scheme, type, obj);
            return true;
        }

        public override string ToString() => string.IsNullOrEmpty(Name) ? $"{Scheme}:{Type}:{Object}" : Name;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Назначение привязки телепараметра к технологическому объекту.</summary>
    public enum TmTechObjectBindingMode
    {
        OperatorRealization = 1,
        RelayProtectionRealization = 2,
        Damage = 3,
        TechnicalParam = 4,
        Regime = 5,
    }

    /// <summary>Привязка телепараметра к технологическому объекту.</summary>
    public class TmTechObjectBinding
    {
        public TmTechObject TmTechObject { get; set; }
        public TmTag TmTag { get; set; }
        public TmTechObjectBindingMode Mode { get; set; }
    }
}
