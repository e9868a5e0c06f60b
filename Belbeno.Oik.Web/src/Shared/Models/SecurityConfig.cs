namespace Belbeno.Oik.Web.Shared.Models
{
    /// <summary>
    /// All settings are init-only, so a SecurityConfig cannot change once constructed.
    /// </summary>
    public class SecurityConfig
    {
        /// <summary>
        /// Анонимный вход в систему разрешён
        /// </summary>
        public bool AllowAnonymous { get; init; }

        /// <summary>
        /// Разрешено отправлять команды телеуправления и телерегулирования, конфигурировать блокировки
        /// </summary>
        public bool AllowCommands { get; init; }

        /// <summary>
        /// Разрешено отправлять команды телеуправления и телерегулирования. это ограничение можно переопределить
        /// на уровне пользователя, используя поле Users.NameUserControl в БД
        /// </summary>
        public bool AllowTelecontrol { get; init; }

        /// <summary>
        /// Запрашивать данные о пользователе из БД подсистемы X-Oik по текущему логину
        /// </summary>
        public bool IsClientX { get; init; }
    }
}
