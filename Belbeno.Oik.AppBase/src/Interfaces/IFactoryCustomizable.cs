using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces;

/// <summary>
/// Lets an object be customized by the factory that creates it.
/// </summary>
public interface IFactoryCustomizable
{
    /// <summary>
    /// Под контролем фабрики.
    /// В основном применяется для установки некоторых настроек в режиме Admin
    /// </summary>
    void CustomizeByFactory(IObjFactory factory);
}
