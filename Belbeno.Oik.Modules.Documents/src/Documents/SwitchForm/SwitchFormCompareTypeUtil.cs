namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm
{
    /// <summary>
    /// Тип сравнения
    /// </summary>
    public static class SwitchFormCompareTypeUtil
    {
        /// <summary>
        /// Разбор типа сравнения из строки
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static SwitchFormCompareType GetTypeFromChar(char src)
        {
            // Only these three characters map to a comparison; any other character, including
            // whitespace or a two-character operator's first char, yields None rather than an
            // error.
            switch (src)
            {
                case '=': return SwitchFormCompareType.Equal;
                case '>': return SwitchFormCompareType.GreaterThan;
                case '<': return SwitchFormCompareType.LessThan;
                // None marks that no comparison was given.
                default: return SwitchFormCompareType.None;
            }
        }
    }
}
