/*
 * Context handed to a map item reader: the map id, flags for shared items and edit data, the
 * infrastructure and the entity customization, with SetEntities taking the read entities.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.Documents.Common;

namespace Belbeno.Oik.Modules.Map.Interfaces;

internal interface IMapItemsReaderContext
{
    int MapId { get; }
    bool IsIncludeSharedItems { get; }
    bool IsDataForEdit { get; }
    IInfrastructure Infrastructure { get; }
    void SetEntities(List<MapEntity> entities);
    MapEntity.ICustomization EntityCustomization { get; }
}
