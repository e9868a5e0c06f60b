using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>Политика паролей.</summary>
    public class PasswordPolicy
    {
        public bool AdminPasswordChange { get; set; }
        public int PasswordTtlDays { get; set; }
        public bool EnforcePasswordCheck { get; set; }
        public int MinPasswordLength { get; set; }
        public bool PasswordCharsUpper { get; set; }
        public bool PasswordCharsDigits { get; set; }
        public bool PasswordCharsSpecial { get; set; }
        public bool PasswordCharsNoRepeat { get; set; }
        public bool PasswordCharsNoSequential { get; set; }
        public bool PasswordCharsCheckDictionary { get; set; }
        public bool CheckOldPasswords { get; set; }
    }

    /// <summary>Контроль сеансов: для кого один пользователь - один сеанс.</summary>
    public enum StrictSessionControlStates
    {
        None = 0,
        All = 1,
        NonAdmin = 2,
    }

    /// <summary>Политика учётной записи пользователя.</summary>
    public class UserPolicy
    {
        public bool Predefined { get; set; }
        public bool PasswordSet { get; set; }
        public int BadLogonCount { get; set; }
        public string UserTemplate { get; set; }
        public bool IsBlocked { get; set; }
        public bool MustChangePassword { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public int BadLogonLimit { get; set; }
        public string EnabledMacs { get; set; }
        public string UserCategory { get; set; }
    }

    /// <summary>Расширенные данные пользователя сервера ТМ.</summary>
    public class ExtendedUserData
    {
        public int UserId { get; set; }
        public int GroupId { get; set; }
        public string UserNickname { get; set; }
        public string UserPassword { get; set; }
        public string KeyId { get; set; }
        /// <summary>Расширенные права: байт на право, 0 - нет права.</summary>
        public byte[] Rights { get; set; } = new byte[250];
    }

    /// <summary>Одно право доступа: маска и описание на разных языках.</summary>
    public class AccessMaskDescription
    {
        public uint Mask { get; set; }
        public Dictionary<string, string> Description { get; set; } = new();
    }

    /// <summary>Права доступа программы (маски).</summary>
    public class AccessMasksDescriptor
    {
        /// <summary>Приставка имени объекта безопасности программы (к ней добавляется имя канала).</summary>
        public string NamePrefix { get; set; } = string.Empty;
        public List<AccessMaskDescription> AccessMasks { get; set; } = new();
    }

    /// <summary>Расширенное право: заголовок группы или право с номером байта.</summary>
    public class ExtendedRight
    {
        public bool IsHeader { get; set; }
        public int ByteIndex { get; set; }
        public Dictionary<string, string> Description { get; set; } = new();
    }

    /// <summary>
    /// Описание расширенных прав сервера ТМ. Do* = 1 - поле расширенных данных показывается.
    /// </summary>
    public class ExtendedRightsDescriptor
    {
        public int DoUserId { get; set; }
        public int DoGroup { get; set; }
        public int DoUserNick { get; set; }
        public int DoUserPwd { get; set; }
        public int DoKeyId { get; set; }
        public List<ExtendedRight> Rights { get; set; } = new();
    }
}
