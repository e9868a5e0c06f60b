/*
 * Implemented by objects that can supply a MapContext on request.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.Interfaces;

public interface IMapSettingsAware
{
    MapContext GetMapSettings ();
}
