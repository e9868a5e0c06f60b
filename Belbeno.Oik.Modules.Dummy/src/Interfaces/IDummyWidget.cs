/*
 * Adds no members to IWidget; the type itself is the contract.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Dummy.Interfaces;

public interface IDummyWidget : IWidget
{
}
