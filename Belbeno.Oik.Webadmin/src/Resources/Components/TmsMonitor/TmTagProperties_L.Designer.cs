namespace Belbeno.Oik.Webadmin.Resources.Components.TmsMonitor {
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
    internal class TmTagProperties_L {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TmTagProperties_L() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belbeno.Oik.Webadmin.Resources.Components.TmsMonitor.TmTagProperties.L", typeof(TmTagProperties_L).Assembly);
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
        ///   Ищет локализованную строку, похожую на Квт.ч..
        /// </summary>
        internal static string Ack {
            get {
                return ResourceManager.GetString("Ack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно выполнить квитирование сигнала..
        /// </summary>
        internal static string AckError {
            get {
                return ResourceManager.GetString("AckError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текст для оператора по сигналу.
        /// </summary>
        internal static string AckMessage {
            get {
                return ResourceManager.GetString("AckMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить в пользовательский список ТС.
        /// </summary>
        internal static string Button_AddToUserList {
            get {
                return ResourceManager.GetString("Button_AddToUserList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить из пользовательского списка ТС.
        /// </summary>
        internal static string Button_RemoveFromUserList {
            get {
                return ResourceManager.GetString("Button_RemoveFromUserList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код.
        /// </summary>
        internal static string Caption_Code {
            get {
                return ResourceManager.GetString("Caption_Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий статус.
        /// </summary>
        internal static string Caption_CurrentState {
            get {
                return ResourceManager.GetString("Caption_CurrentState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущее значение.
        /// </summary>
        internal static string Caption_CurrentValue {
            get {
                return ResourceManager.GetString("Caption_CurrentValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Состояние.
        /// </summary>
        internal static string Caption_Flags {
            get {
                return ResourceManager.GetString("Caption_Flags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нагрузка.
        /// </summary>
        internal static string Caption_Load {
            get {
                return ResourceManager.GetString("Caption_Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нормальный статус не задан.
        /// </summary>
        internal static string Caption_NormalNotSet {
            get {
                return ResourceManager.GetString("Caption_NormalNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нормальный статус.
        /// </summary>
        internal static string Caption_NormalState {
            get {
                return ResourceManager.GetString("Caption_NormalState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите код состояния для ручной корректировки.
        /// </summary>
        internal static string InputCode {
            get {
                return ResourceManager.GetString("InputCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите значение для ручной корректировки.
        /// </summary>
        internal static string InputValue {
            get {
                return ResourceManager.GetString("InputValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Основные данные.
        /// </summary>
        internal static string MainData {
            get {
                return ResourceManager.GetString("MainData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ретроспектива.
        /// </summary>
        internal static string OpenRetrospective {
            get {
                return ResourceManager.GetString("OpenRetrospective", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Адрес объекта.
        /// </summary>
        internal static string PropertyTitle_Address {
            get {
                return ResourceManager.GetString("PropertyTitle_Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сигнализация деактивированна.
        /// </summary>
        internal static string PropertyTitle_AlertDeact {
            get {
                return ResourceManager.GetString("PropertyTitle_AlertDeact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Среднее значение.
        /// </summary>
        internal static string PropertyTitle_Average {
            get {
                return ResourceManager.GetString("PropertyTitle_Average", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время последней смены значения.
        /// </summary>
        internal static string PropertyTitle_ChangeTime {
            get {
                return ResourceManager.GetString("PropertyTitle_ChangeTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Последняя проверка.
        /// </summary>
        internal static string PropertyTitle_Check {
            get {
                return ResourceManager.GetString("PropertyTitle_Check", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Счетчик смен значения.
        /// </summary>
        internal static string PropertyTitle_ChgCnt {
            get {
                return ResourceManager.GetString("PropertyTitle_ChgCnt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория сигналов.
        /// </summary>
        internal static string PropertyTitle_Class {
            get {
                return ResourceManager.GetString("PropertyTitle_Class", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код.
        /// </summary>
        internal static string PropertyTitle_Code {
            get {
                return ResourceManager.GetString("PropertyTitle_Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Формат счетчика ТИИ.
        /// </summary>
        internal static string PropertyTitle_CounterFormat {
            get {
                return ResourceManager.GetString("PropertyTitle_CounterFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Интервал усреднения.
        /// </summary>
        internal static string PropertyTitle_DiffInterval {
            get {
                return ResourceManager.GetString("PropertyTitle_DiffInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Атрибуты.
        /// </summary>
        internal static string PropertyTitle_Flags {
            get {
                return ResourceManager.GetString("PropertyTitle_Flags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Формат.
        /// </summary>
        internal static string PropertyTitle_Format {
            get {
                return ResourceManager.GetString("PropertyTitle_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользовательская группа ТС.
        /// </summary>
        internal static string PropertyTitle_Group {
            get {
                return ResourceManager.GetString("PropertyTitle_Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Важность сигнала.
        /// </summary>
        internal static string PropertyTitle_Importance {
            get {
                return ResourceManager.GetString("PropertyTitle_Importance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Последняя смена значения выполнена.
        /// </summary>
        internal static string PropertyTitle_InutBy {
            get {
                return ResourceManager.GetString("PropertyTitle_InutBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение на прошлом интервале.
        /// </summary>
        internal static string PropertyTitle_LastElix {
            get {
                return ResourceManager.GetString("PropertyTitle_LastElix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация о нагрузке.
        /// </summary>
        internal static string PropertyTitle_Load {
            get {
                return ResourceManager.GetString("PropertyTitle_Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Множитель.
        /// </summary>
        internal static string PropertyTitle_LoadMult {
            get {
                return ResourceManager.GetString("PropertyTitle_LoadMult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Множитель.
        /// </summary>
        internal static string PropertyTitle_Mult {
            get {
                return ResourceManager.GetString("PropertyTitle_Mult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя сигнала.
        /// </summary>
        internal static string PropertyTitle_Name {
            get {
                return ResourceManager.GetString("PropertyTitle_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение или код нормального состояния.
        /// </summary>
        internal static string PropertyTitle_Normal {
            get {
                return ResourceManager.GetString("PropertyTitle_Normal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Источник информации.
        /// </summary>
        internal static string PropertyTitle_Provider {
            get {
                return ResourceManager.GetString("PropertyTitle_Provider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Интервал счетчиков.
        /// </summary>
        internal static string PropertyTitle_S2 {
            get {
                return ResourceManager.GetString("PropertyTitle_S2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на U относительно земли.
        /// </summary>
        internal static string PropertyTitle_Shift {
            get {
                return ResourceManager.GetString("PropertyTitle_Shift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Адрес ТУ.
        /// </summary>
        internal static string PropertyTitle_TeleCtrl {
            get {
                return ResourceManager.GetString("PropertyTitle_TeleCtrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время от источника.
        /// </summary>
        internal static string PropertyTitle_TmTime {
            get {
                return ResourceManager.GetString("PropertyTitle_TmTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип сигнала.
        /// </summary>
        internal static string PropertyTitle_Type {
            get {
                return ResourceManager.GetString("PropertyTitle_Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Единицы измерения.
        /// </summary>
        internal static string PropertyTitle_Units {
            get {
                return ResourceManager.GetString("PropertyTitle_Units", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время обновления.
        /// </summary>
        internal static string PropertyTitle_UpdateTime {
            get {
                return ResourceManager.GetString("PropertyTitle_UpdateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение сигнала.
        /// </summary>
        internal static string PropertyTitle_Value {
            get {
                return ResourceManager.GetString("PropertyTitle_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Служебная информация.
        /// </summary>
        internal static string ServiceData {
            get {
                return ResourceManager.GetString("ServiceData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переключатель.
        /// </summary>
        internal static string Switch {
            get {
                return ResourceManager.GetString("Switch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Класс.
        /// </summary>
        internal static string Tag_Class {
            get {
                return ResourceManager.GetString("Tag_Class", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телеуправление.
        /// </summary>
        internal static string Telecontrol {
            get {
                return ResourceManager.GetString("Telecontrol", resourceCulture);
            }
        }
    }
}
