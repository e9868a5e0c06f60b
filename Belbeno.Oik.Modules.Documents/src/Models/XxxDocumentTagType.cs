/*
 * Distinguishes custom document tags from automatic ones, with fixed numeric values.
 */
namespace Belbeno.Oik.Modules.Documents.Models
{
    public enum XxxDocumentTagType
    {
        Custom = 0,
        Auto = 1
    }
}
