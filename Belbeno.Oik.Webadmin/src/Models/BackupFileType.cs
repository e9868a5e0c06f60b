namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Тип файла, с которым работает процедура.
    /// </summary>
    public enum BackupFileType
    {
        /// <summary>
        /// Тип не задан.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// *.cfim — резервная копия структуры баз данных.
        /// </summary>
        UndefinedCfim = 1,

        /// <summary>
        /// *.pkf — резервная копия базы пользователей системы.
        /// </summary>
        UndefinedPkf = 2,

        /// <summary>
        /// Конфигурационная резервная копия (*.cfim / *.pkf)
        /// </summary>
        Configuration = 3,

        /// <summary>
        /// Конфигурационная резервная копия — с архивом (*.cfim / *.pkf)
        /// </summary>
        ConfigurationWithRetro = 4,

        /// <summary>
        /// Резервная копия БД пользователей (*.tfib)
        /// </summary>
        UserBase = 5,

        /// <summary>
        /// Резервная копия базы ТМ-параметров (*.tbk)
        /// </summary>
        TmBackup = 6,
        
        /// <summary>
        /// Резервная копия БДРБ (*.rbk)
        /// </summary>
        RbBackup = 7,

        /// <summary>
        /// Автоматическое резервирование БДРБ – проекта:
        /// 1. Серверов, запущенных на выполнение в шагах того же проекта
        /// 2. Резервного комплекса
        /// 3. Всех комплексов вместе с резервными
        /// (*.tabk)
        /// </summary>
        AutoBackup = 8,

        /// <summary>
        /// Выгрузка конфигурации (*.aconfig)
        /// </summary>
        DevConfig = 9
    }
}
