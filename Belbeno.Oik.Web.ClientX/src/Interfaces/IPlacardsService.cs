/*
 * Defines the asynchronous contract for placards on scheme elements. Validation calls report
 * whether a placard type and action are allowed, or whether a ground placard fits an element. The
 * other calls add, update, move or remove placards.
 */
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

public interface IPlacardsService
{
    Task<SchemePlacardValidationResult> ValidatePlacard(int typeId, TmPlacardAction action, int? index, 
        int? existingPlacardIndex = null);

    Task<bool> ValidateGroundPlacardForElement(Element element);

    Task AddPlacard(Element element, TmPlacardType type, int? index, string comment, float scale,
        TmPlacardPosition position);
    Task UpdatePlacard(Element element, TmPlacard placard, int? index, string comment, float scale,
        TmPlacardPosition position);
    Task UpdatePlacardOffset(Element element, TmPlacard placard, int? offsetX, int? offsetY);
    Task RemovePlacard(Element element, TmPlacard placard);
    /// <summary>
    /// This overload removes a placard by its entity alone, with no element argument.
    /// </summary>
    Task RemovePlacard(PlacardEntity placardEntity);
}
