/*
 * Adds no members to IDocument; the type itself is the contract.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Dummy.Interfaces;

public interface IBenchmarkDocument : IDocument
{
}
