/*
 * Side document listing statuses, analogs and accumulators under one name, tied to its scheme by
 * SetOwner.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces;

public interface ISchemeTmDocument : IDocument
{
    void SetOwner(ISchemeSvgCimDocument owner);
    void SetInput(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums, string name);
}
