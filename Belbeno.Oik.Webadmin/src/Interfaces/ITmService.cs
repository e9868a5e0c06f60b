/*
 * Declares writes sent over a named pipe: telecontrol with an optional command, analog values set
 * directly or by code, and accumulator values.
 */
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Interfaces.CfsDefs;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Interfaces
{
    public interface ITmService
    {
        Task Telecontrol(TmStatus tmStatus, string pipeName, int? command = null);
        Task SetAnalog(TmAnalog tmAnalog, string pipeName);
        Task SetAnalogByCode(TmAnalog tmAnalog, string pipeName);
        Task SetAccum(TmAccum tmAccum, string pipeName);
    }
}
