/*
 * Picks the Russian plural form of a word for a count.
 */
namespace Belbeno.Oik.Logger.Util
{
    public static class PluralUtil
    {
        public static string GetDeclension(int number, string str1, string str24, string str5)
        {
            // Only the last two digits matter, and 11 to 19 always take the third form. For
            // example, 21 gives str1, 23 gives str24, 112 gives str5 and 5 gives str5. Negative
            // numbers keep their sign under %, so they fall to str5.
            number %= 100;
            if (number is >= 11 and <= 19)
            {
                return str5;
            }
            
            var j = number % 10;
            return j switch
            {
                1 => str1,
                >= 2 and <= 4 => str24,
                _ => str5
            };
        }
    }
}
