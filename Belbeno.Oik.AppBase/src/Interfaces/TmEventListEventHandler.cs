/*
 * Handler whose event arguments carry a list of TmEventProxy items.
 */
using System.Collections.Generic;

namespace AppBaseNs.Interfaces
{
    public delegate void TmEventTailListEventHandler(object sender, Belbeno.Oik.Utils.EventArgs<IList<AppBaseNs.TmServices.TmEventProxy>> e);
}
