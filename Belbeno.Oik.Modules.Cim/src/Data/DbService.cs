/*
 * Holds the module and the platform infrastructure taken from its Infr property at construction,
 * and has no other members.
 */
using AppBaseNs.Interfaces;
using Serilog;
using System.Reflection.Metadata;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Belbeno.Oik.Modules.Cim.Data;

internal class DbService
{
    private readonly InitialModule _module;
    // Доступ к сервисам платформы.
    private readonly IInfrastructure _infr;

    public DbService (InitialModule module)
    {
        _module = module;
        _infr = _module.Infr;
    }
}
