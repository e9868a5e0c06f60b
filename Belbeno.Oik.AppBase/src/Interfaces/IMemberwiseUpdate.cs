/*
 * Contract for updating an object from a sample passed as plain object.
 */
namespace AppBaseNs.Interfaces;

public interface IMemberwiseUpdate
{
    void Update (object sample);
}
