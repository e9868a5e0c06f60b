/*
 * Stores the owning module and the infrastructure read from it once at construction; it has no
 * other members.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Tob.Xsde;
using NpgsqlTypes;

namespace Belbeno.Oik.Modules.Tob.Data;

internal class DbService
{
    private readonly InitialModule _module;

    private readonly IInfrastructure _infr;

    public DbService(InitialModule module)
    {
        _module = module;
        _infr = _module.Infr;
    }
}
