/*
 * Named group of telemetry tags, with status, analog and accumulator lists created empty and never
 * replaced.
 */
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Model;

public class SchemeTmTagList
{
    public Guid Id { get; set; }
    
    public string Name { get; set; } = string.Empty;
        
    public List<TmStatus> TmStatuses { get; } = new();

    public List<TmAnalog> TmAnalogs { get; } = new();
        
    public List<TmAccum> TmAccums { get; } = new();
}
