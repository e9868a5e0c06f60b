/*
 * TM document set up by chained calls that give it an owner map document and three lists:
 * TmStatus, TmAnalog and TmAccum items.
 */
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapV2TmDocument : AppBaseNs.Interfaces.IDocument
{
    IMapV2TmDocument SetOwner(IMapV2Document document);
    
    IMapV2TmDocument SetInput(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums);
}
