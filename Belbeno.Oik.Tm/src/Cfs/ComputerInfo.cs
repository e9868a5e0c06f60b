using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Права на главную службу (маска доступа пользователя). Имя каждого права - роль пользователя
    /// веб-администратора.
    /// </summary>
    [Flags]
    public enum MS_AccessRights : uint
    {
        ReadConfig = 0x0001,
        WriteConfig = 0x0002,
        ServersAccess = 0x0004,
        Trace = 0x0008,
        DirectoryAccess = 0x0010,
        EditSecurity = 0x0020,
        ReadSecurityLog = 0x0040,
        ReadAdminLog = 0x0080,
    }

    /// <summary>Сведения о компьютере сервера.</summary>
    public class ComputerInfo
    {
        public string ComputerName { get; set; }
        public string CfsVersion { get; set; }
        /// <summary>Идентификатор программного ключа установки (имя её каталога архивов).</summary>
        public string SoftwareKeyID { get; set; } = string.Empty;
        public string UserName { get; set; }
        public string UserAddr { get; set; }
        /// <summary>Маска доступа пользователя (MS_AccessRights).</summary>
        public uint AccessMask { get; set; }
        /// <summary>Время работы, с.</summary>
        public ulong Uptime { get; set; }
        public DateTime LocalTime { get; set; }
        public DateTime ServerTimeGMT { get; set; }
        public DateTime InternalTime { get; set; }
    }
}
