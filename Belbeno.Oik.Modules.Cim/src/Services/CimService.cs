/*
 * Fetches the voltage and ground topology sources through the message queue service, one request
 * after the other. It then passes the equipment of both lists together to the database service to
 * update the equipment info, and only after that returns the two lists as a tuple. Each importer
 * gets its own instance.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Cim.Services
{
    [Export(typeof(CimService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CimService
    {
        private readonly IMqService _mqService;
        private readonly IInfrastructure _infr;

        [ImportingConstructor]
        public CimService(IMqService mqService, IInfrastructure infr)
        {
            _mqService = mqService;
            _infr = infr;
        }

        public async Task<(List<CimTopologySource> VoltageSources, List<CimTopologySource> GroundSources)> GetTopologySources()
        {
            List<CimTopologySource> voltageSources = await _mqService.RequestTopologyVoltageSources();
            List<CimTopologySource> groundSources = await _mqService.RequestTopologyGroundSources();
            // If any of the three awaited calls throws, no lists are returned, and the caller
            // handles the exception.
            await _infr.DbService.UpdateCimEquipmentInfo(voltageSources.Select(s => s.Equipment).Concat(groundSources.Select(s => s.Equipment)).ToList());
            return (voltageSources, groundSources);
        }
    }
}
