using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    /// <summary>
    /// Placards, permitted grounds and the model topology of the open scheme: read at load, and
    /// again when the message service tells of a change.
    /// </summary>
    public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument, ISchemeSvgCimDocument
    {
        private void HandlePlacardsChanged()
        {
            _ = UpdatePlacardsAndPermittedGrounds();
        }

        private async Task UpdatePlacardsAndPermittedGrounds()
        {
            await UpdatePlacards(_scene);
            await UpdatePermittedGrounds(_scene);
            InvalidateCanvas();
        }

        /// <summary>
        /// With parent bindings the placards of the parent schemes show too.
        /// </summary>
        private async Task UpdatePlacards(Scene scene)
        {
            var dtos = scene.UsesParentBindings
                ? await _infr.DbService.GetSchemePlacardsIncludingParents(SchemeId)
                : await _infr.DbService.GetSchemePlacards(SchemeId);
            scene.SetPlacards(ToPlacards(dtos));
        }

        private async Task UpdatePermittedGrounds()
        {
            await UpdatePermittedGrounds(_scene);
            InvalidateCanvas();
        }

        /// <summary>
        /// Permitted grounds are drawn with the ground placard type of the reference data.
        /// </summary>
        private async Task UpdatePermittedGrounds(Scene scene)
        {
            var groundType = _infr.DataContext.PlacardTypes.Values.FirstOrDefault(t => t.IsGround);
            var dtos = scene.UsesParentBindings
                ? await _infr.DbService.GetSchemePermittedGroundsIncludingParents(SchemeId)
                : await _infr.DbService.GetSchemePermittedGrounds(SchemeId);
            scene.SetPermittedGrounds(ToPlacards(dtos), groundType);
        }

        private List<Placard> ToPlacards(IEnumerable<PlacardDto> dtos)
        {
            var placards = dtos.Select(dto => dto.MapToEntity()).ToList();
            placards.ForEach(placard => placard.TryAttachType(_infr.DataContext.PlacardTypes));
            return placards;
        }

        /// <summary>
        /// The topology service answers through the topology-change handlers.
        /// </summary>
        private async Task UpdateModelTopology(Scene scene)
        {
            await _mqService.RequestUpdateEquipmentTopologyStatus(scene.Tobs);
        }

        private void HandleAllTopologyChanged()
        {
            _ = UpdateModelTopology(_scene);
        }

        private void HandleSomeTopologyChanged(Dictionary<Guid, CimTopologyStatus> changedElements)
        {
            _scene.UpdateChangedElementsTopology(changedElements);
            _scene.UpdateElementsWithTobs();
            InvalidateCanvas();
        }
    }
}
