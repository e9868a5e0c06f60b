namespace Belbeno.Oik.Web
{
    public static class StringExtensions
    {
        /// <summary>The handlers' form of string.IsNullOrEmpty on an address list or id list.</summary>
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
