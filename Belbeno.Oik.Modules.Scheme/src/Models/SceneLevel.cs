/*
 * Scene level enumeration; None is 0, so default(SceneLevel) is None.
 */
namespace Belbeno.Oik.Modules.Scheme.Models
{
    public enum SceneLevel
    {
        None = 0,
        Substation = 1,
        PowerGrid = 2
    }
}
