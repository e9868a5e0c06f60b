namespace Belbeno.Oik.Webadmin.Resources.Components {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TmEventLog_L {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TmEventLog_L() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belbeno.Oik.Webadmin.Resources.Components.TmEventLog.L", typeof(TmEventLog_L).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Только не подтвержденные.
        /// </summary>
        internal static string BoolFilter_Acked_FalseText {
            get {
                return ResourceManager.GetString("BoolFilter_Acked_FalseText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Только подтвержденные.
        /// </summary>
        internal static string BoolFilter_Acked_TrueText {
            get {
                return ResourceManager.GetString("BoolFilter_Acked_TrueText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фиксации.
        /// </summary>
        internal static string ColumnTitle_FixTime {
            get {
                return ResourceManager.GetString("ColumnTitle_FixTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Важность.
        /// </summary>
        internal static string ColumnTitle_Importance {
            get {
                return ResourceManager.GetString("ColumnTitle_Importance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Квитированно.
        /// </summary>
        internal static string ColumnTitle_IsAcked {
            get {
                return ResourceManager.GetString("ColumnTitle_IsAcked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ссылка.
        /// </summary>
        internal static string ColumnTitle_Reference {
            get {
                return ResourceManager.GetString("ColumnTitle_Reference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статус.
        /// </summary>
        internal static string ColumnTitle_State {
            get {
                return ResourceManager.GetString("ColumnTitle_State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текст.
        /// </summary>
        internal static string ColumnTitle_Text {
            get {
                return ResourceManager.GetString("ColumnTitle_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время.
        /// </summary>
        internal static string ColumnTitle_Time {
            get {
                return ResourceManager.GetString("ColumnTitle_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Адрес ТМ.
        /// </summary>
        internal static string ColumnTitle_TmAddress {
            get {
                return ResourceManager.GetString("ColumnTitle_TmAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип.
        /// </summary>
        internal static string ColumnTitle_Type {
            get {
                return ResourceManager.GetString("ColumnTitle_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Кем.
        /// </summary>
        internal static string ColumnTitle_Username {
            get {
                return ResourceManager.GetString("ColumnTitle_Username", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось загрузить журнал событий.
        /// </summary>
        internal static string Error_FailedToLoad {
            get {
                return ResourceManager.GetString("Error_FailedToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Типы сообщений.
        /// </summary>
        internal static string Filter_Title_Type {
            get {
                return ResourceManager.GetString("Filter_Title_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Квитирование.
        /// </summary>
        internal static string TmEventType_Ack {
            get {
                return ResourceManager.GetString("TmEventType_Ack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Аварийные сообщения.
        /// </summary>
        internal static string TmEventType_Alarms {
            get {
                return ResourceManager.GetString("TmEventType_Alarms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фиксация значений.
        /// </summary>
        internal static string TmEventType_Any {
            get {
                return ResourceManager.GetString("TmEventType_Any", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Команды ТУ.
        /// </summary>
        internal static string TmEventType_Control {
            get {
                return ResourceManager.GetString("TmEventType_Control", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расширенные события.
        /// </summary>
        internal static string TmEventType_Extended {
            get {
                return ResourceManager.GetString("TmEventType_Extended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменение атрибутов сигналов и ТИ.
        /// </summary>
        internal static string TmEventType_FlagsChange {
            get {
                return ResourceManager.GetString("TmEventType_FlagsChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ручные корректировки ТИТС.
        /// </summary>
        internal static string TmEventType_ManualAnalogSet {
            get {
                return ResourceManager.GetString("TmEventType_ManualAnalogSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ручные корректировки ТС.
        /// </summary>
        internal static string TmEventType_ManualStatusSet {
            get {
                return ResourceManager.GetString("TmEventType_ManualStatusSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменение статуса сигнала.
        /// </summary>
        internal static string TmEventType_StatusChange {
            get {
                return ResourceManager.GetString("TmEventType_StatusChange", resourceCulture);
            }
        }
    }
}
