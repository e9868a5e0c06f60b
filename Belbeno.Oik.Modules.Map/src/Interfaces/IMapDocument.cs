/*
 * Public map document contract that takes interaction callbacks from its view: a click candidate
 * entity, a map click location and an entity double-click.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Editors;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Interfaces;

public interface IMapDocument: IDocument
{
    void SetClickCandidate(MapEntity entity);
    void OnMapClick(Location location);
    void OnEntityDoubleClick(MapEntity entity);
}
