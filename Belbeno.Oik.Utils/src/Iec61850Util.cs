/*
 * Cuts a logical-node name down to its first four characters.
 */
namespace Belbeno.Oik.Utils;

public static class Iec61850Util
{
    public static string RemoveLnIndex(string lnName)
    {
        return lnName.Substring(0, 4);
    }
}
