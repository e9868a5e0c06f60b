using System.ComponentModel;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Категория действия пользователя (столбец category журнала oik_user_actions_log).
    /// Значения 0..7 совпадают с веб-клиентом; имена разных частей - синонимы одного значения:
    /// действия с документами (Change) - это Projects, разрешение ПЗ - Placards.
    /// </summary>
    public enum TmUserActionCategory
    {
        None = 0,
        [Description("Аудит")]
        Audit = 1,
        [Description("Проекты")]
        Projects = 2,
        [Description("Проекты")]
        Documents = Projects,
        [Description("Проекты")]
        Change = Projects,
        [Description("Плакаты")]
        Placards = 3,
        [Description("Плакаты")]
        Placard = Placards,
        [Description("Плакаты")]
        PermitPossession = Placards,
        [Description("Привязки")]
        Binding = 4,
        [Description("Привязки")]
        Bindings = Binding,
        [Description("Настройки")]
        Settings = 5,
        [Description("Сообщения")]
        Messages = 6,
        [Description("Сообщения")]
        Message = Messages,
        [Description("Телеметрия")]
        Tag = 7,
        [Description("Телеметрия")]
        Tm = Tag,
        [Description("Оперативный журнал")]
        OperativeJournal = 8,
        [Description("Заметки к событиям")]
        EventsNotes = 9,
    }
}
