using System;

namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>
    /// Блокировка (или снятие блокировки) тревог и событий телепараметра. TagFullTma - полный адрес
    /// (TmAddr.ToFullTma).
    /// </summary>
    public class MqttTmTagBlockEvents
    {
        public long TagFullTma { get; set; }
        public string TagName { get; set; }
        public DateTime EndBlockTime { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>Ручная установка значения телепараметра задним числом.</summary>
    public class MqttTmTagSetBackdate
    {
        public long TagFullTma { get; set; }
        public string TagName { get; set; }
        public string ValueToDisplay { get; set; }
        public DateTime Time { get; set; }
    }
}
