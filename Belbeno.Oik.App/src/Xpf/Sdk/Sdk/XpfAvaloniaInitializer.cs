/*
 * Declares an empty public initializer class with no members or behavior.
 */
using Microsoft.Win32;

namespace Xpf.Sdk.Sdk
{
    public class XpfAvaloniaInitializer
    {
    }
}
