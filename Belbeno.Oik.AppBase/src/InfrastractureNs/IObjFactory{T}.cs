/*
 * Typed object factory. It is covariant in T and hides the untyped MakeObject with a typed one.
 */
namespace AppBaseNs.InfrastractureNs
{
    public interface IObjFactory<out T> : IObjFactory where T : class
    {
        new T MakeObject();
    }
}
