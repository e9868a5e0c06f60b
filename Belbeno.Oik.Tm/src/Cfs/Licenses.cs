using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>Тип ключа лицензии.</summary>
    public enum LicenseKeyType
    {
        None = 0,
        Narrow = 1,
        Wide = 2,
        AccessLimitedWide = 3,
        Soft = 4,
    }

    [Flags]
    public enum LicensePlatforms
    {
        None = 0,
        Windows = 1,
        Linux = 2,
    }

    public enum LicenseSecurityLevel
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    /// <summary>
    /// Настройка ключа лицензии: тип ключа и порт, упакованные в одно число (тип - младший байт,
    /// порт - старшие 16 бит).
    /// </summary>
    public class TmLicenseKey
    {
        public TmLicenseKey(int value)
        {
            Type = (LicenseKeyType)(value & 0xFF);
            Port = (value >> 16) & 0xFFFF;
        }

        public TmLicenseKey(LicenseKeyType type, int port)
        {
            Type = type;
            Port = port;
        }

        public LicenseKeyType Type { get; }
        public int Port { get; }

        public int ToInteger() => ((Port & 0xFFFF) << 16) | ((int)Type & 0xFF);
    }

    /// <summary>Один параметр лицензии.</summary>
    public abstract class LicenseDataItem
    {
        public string Code { get; set; }
        public string ServerName { get; set; }
        public bool Deprecated { get; set; }
    }

    public class LicenseDataItem<T> : LicenseDataItem
    {
        public T Value { get; set; }
    }

    /// <summary>Наибольшая разрешённая версия.</summary>
    public class LicenseDataMaxVersionItem : LicenseDataItem
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public string ShortString => $"{Major}.{Minor}";
    }

    /// <summary>Сведения об установленной лицензии.</summary>
    public class TmLicenseInfo
    {
        public List<LicenseDataItem> LicenseDataItems { get; set; } = new();
        /// <summary>Ошибка, если сведения о лицензии не получены.</summary>
        public LicenseInfoError Error { get; set; } = new();
    }

    /// <summary>Текст ошибки получения сведений о лицензии; пустой, если её нет.</summary>
    public class LicenseInfoError
    {
        public string Value { get; set; } = string.Empty;
        public bool IsEmpty => string.IsNullOrEmpty(Value);
    }
}
