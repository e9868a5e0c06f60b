namespace AppBaseNs.Interfaces
{
    public partial struct TmaStruct
    {
        /// <summary>A text address of any kind ("#TT:0:1:1"); a text that is no address throws.</summary>
        public static TmaStruct Parse(string text) =>
            TryParse(text, out var result) ? result : throw new FormatException($"Не адрес ТМ: {text}");
    }
}
