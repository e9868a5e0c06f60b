namespace Belbeno.Oik.Modules.Scheme.Interfaces {
    /// <summary>
    /// Режим работы данных на мнемосхеме.
    /// </summary>
    public class SchemeObjectBindingsMode {

        /// <summary>
        /// Short operator-facing label shown on the diagram, such as "ИЗМ" for measurements. Each
        /// field passes a different label, but nothing enforces that they stay unique.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Private, so the six static fields below are the only instances; no Equals override
        /// exists, so modes compare by reference and a mode can be checked with == against these
        /// fields.
        /// </summary>
        private SchemeObjectBindingsMode(string name) {
            this.Name = name;
        }

        /// <summary>
        /// Телеизмерения
        /// </summary>
        public static readonly SchemeObjectBindingsMode Measurements = new SchemeObjectBindingsMode("ИЗМ");

        /// <summary>
        /// Определение места повреждения
        /// </summary>
        public static readonly SchemeObjectBindingsMode DamageLocation = new SchemeObjectBindingsMode("ОМП");

        /// <summary>
        /// Технологические параметры
        /// </summary>
        public static readonly SchemeObjectBindingsMode TechParams = new SchemeObjectBindingsMode("ТЕХ");

        /// <summary>
        /// Релейная защита и автоматика
        /// </summary>
        public static readonly SchemeObjectBindingsMode RelayProtection = new SchemeObjectBindingsMode("РЗА");

        /// <summary>
        /// Статус режимов работы устройства РЗиА
        /// </summary>
        public static readonly SchemeObjectBindingsMode Regime = new SchemeObjectBindingsMode("РЕЖ");

        /// <summary>
        /// Статус включенных переносных заземлений
        /// </summary>
        public static readonly SchemeObjectBindingsMode PortableGround = new SchemeObjectBindingsMode("ПЗ");

        /// <summary>
        /// Оперативная блокировка (привязки реализации оператором)
        /// </summary>
        public static readonly SchemeObjectBindingsMode OperLock = new SchemeObjectBindingsMode("ОБ");
    }
}
