/*
 * Empty subclass of OikComponent that adds no members of its own.
 */
namespace Belbeno.Oik.Web.ClientX.Shared;

public abstract class OikPage : OikComponent;
