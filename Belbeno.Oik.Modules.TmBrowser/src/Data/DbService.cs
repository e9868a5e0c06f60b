/*
 * Keeps the given module and its infrastructure object, read once at construction; nothing else is
 * defined here.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Data
{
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
}
