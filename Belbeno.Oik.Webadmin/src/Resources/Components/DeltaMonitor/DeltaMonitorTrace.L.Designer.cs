namespace Belbeno.Oik.Webadmin.Resources.Components.DeltaMonitor {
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
    internal class DeltaMonitorTrace_L {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DeltaMonitorTrace_L() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belbeno.Oik.Webadmin.Resources.Components.DeltaMonitor.DeltaMonitorTrace.L" +
                            "", typeof(DeltaMonitorTrace_L).Assembly);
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
        ///   Ищет локализованную строку, похожую на Очистить.
        /// </summary>
        internal static string Button_Clear {
            get {
                return ResourceManager.GetString("Button_Clear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Декодировать.
        /// </summary>
        internal static string Button_Decode {
            get {
                return ResourceManager.GetString("Button_Decode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий.
        /// </summary>
        internal static string Selector_TraceLevel_Current {
            get {
                return ResourceManager.GetString("Selector_TraceLevel_Current", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прикладной уровень.
        /// </summary>
        internal static string Selector_TraceLevel_Logical {
            get {
                return ResourceManager.GetString("Selector_TraceLevel_Logical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Физический уровень.
        /// </summary>
        internal static string Selector_TraceLevel_Physical {
            get {
                return ResourceManager.GetString("Selector_TraceLevel_Physical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уровень протокола.
        /// </summary>
        internal static string Selector_TraceLevel_Protocol {
            get {
                return ResourceManager.GetString("Selector_TraceLevel_Protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мониторинг ТМ-канала.
        /// </summary>
        internal static string Title_Headline {
            get {
                return ResourceManager.GetString("Title_Headline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отладка.
        /// </summary>
        internal static string TraceMsg_Debug {
            get {
                return ResourceManager.GetString("TraceMsg_Debug", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        internal static string TraceMsg_Error {
            get {
                return ResourceManager.GetString("TraceMsg_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщение.
        /// </summary>
        internal static string TraceMsg_Message {
            get {
                return ResourceManager.GetString("TraceMsg_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ТМ.
        /// </summary>
        internal static string TraceMsg_TMS {
            get {
                return ResourceManager.GetString("TraceMsg_TMS", resourceCulture);
            }
        }
    }
}
