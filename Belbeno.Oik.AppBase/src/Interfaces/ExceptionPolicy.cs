/*
 * How exceptions are handled; Recast = 3 continues the implicit 0 to 2 numbering.
 */
namespace AppBaseNs.Interfaces
{
    public enum ExceptionPolicy
    {
        SuppressExceptions,
        ThrowOriginalException,
        ThrowIgnoreException,
        Recast = 3,
    }
}
