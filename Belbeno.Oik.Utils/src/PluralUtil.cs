namespace Belbeno.Oik.Utils
{
    public static class PluralUtil
    {
        /// <summary>
        /// Russian plural form of a count: 1 and 21 give str1; 3 and 104 give str24; 11, 112 and 25
        /// give str5. (The logger 011 carries the same rule in its own namespace.)
        /// </summary>
        public static string GetDeclension(int number, string str1, string str24, string str5)
        {
            number %= 100;
            if (number is >= 11 and <= 19)
                return str5;

            return (number % 10) switch
            {
                1 => str1,
                >= 2 and <= 4 => str24,
                _ => str5
            };
        }
    }
}
