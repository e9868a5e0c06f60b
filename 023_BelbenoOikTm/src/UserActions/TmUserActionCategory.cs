using System.ComponentModel;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Категория действия пользователя (столбец category журнала oik_user_actions_log).
    /// Значения 0..7 совпадают с веб-клиентом; имена разных частей - синонимы одного значения.
    /// </summary>
    public enum TmUserActionCategory
    {
        None = 0,
        [Description("Аудит")]
        Audit = 1,
        [Description("Документы")]
        Projects = 2,
        [Description("Документы")]
        Documents = Projects,
        [Description("Плакаты")]
        Placards = 3,
        [Description("Плакаты")]
        Placard = Placards,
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
        [Description("Телепараметры")]
        Tag = 7,
        [Description("Телепараметры")]
        Tm = Tag,
        [Description("Заметки")]
        EventsNotes = 8,
        [Description("Оперативный журнал")]
        OperativeJournal = 9,
        [Description("Разрешения")]
        PermitPossession = 10,
        [Description("Изменения")]
        Change = 11,
    }
}
