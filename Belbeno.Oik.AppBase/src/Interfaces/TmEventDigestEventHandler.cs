/*
 * Handler whose event arguments carry a TmEventImportances value.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Interfaces
{
    public delegate void TmEventDigestEventHandler(object sender, EventArgs<TmEventImportances> e);
}
