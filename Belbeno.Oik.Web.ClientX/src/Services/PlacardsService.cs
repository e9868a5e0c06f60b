/*
 * Validates and performs placard changes on scheme elements. Each IOikHttpApi call is wrapped in
 * confirmation dialogs, alerts and toasts. The validation methods return a result for the caller
 * to act on. The add, update, move and remove methods catch every exception and show it as an
 * error toast, so the returned task completes normally even when the server call fails. Both
 * public removal overloads funnel into one private method that asks for confirmation first.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Services;

public class PlacardsService : IPlacardsService
{
    private readonly IInfrastructure _infr;
    private readonly IOikHttpApi _api;

    public PlacardsService(IInfrastructure infr, IOikHttpApi api)
    {
        _infr = infr;
        _api = api;
    }

    /// <summary>
    /// The checks run in order, and a later one overwrites an earlier one. For example, with action
    /// Ground, index null and existingPlacardIndex 5, the indices differ. If the API reports null
    /// as taken, GroundWithNoIndex is replaced by a non-unique result.
    /// </summary>
    public async Task<SchemePlacardValidationResult> ValidatePlacard(int typeId, TmPlacardAction action, int? index, int? existingPlacardIndex)
    {
        SchemePlacardValidationResult result = SchemePlacardValidationResult.Ok;

        if (action == TmPlacardAction.Ground && !index.HasValue)
        {
            result = SchemePlacardValidationResult.GroundWithNoIndex;
        }
        // Skipped when the index is unchanged, including when both are null. This keeps a placard
        // being edited from clashing with its own index.
        if (existingPlacardIndex != index )
        {
            if (await _api.GetIsPlacardIndexTaken(typeId, index))
            {
                // The global setting decides whether a duplicate index blocks the action or only
                // warns.
                result = _infr.GlobalSettings.IsSchemeGroundIndexObligatoryUnique
                    ? SchemePlacardValidationResult.NonUniqueIndexObligatory
                    : SchemePlacardValidationResult.NonUniqueIndexWarning;
            }
        }

        // A warning turns into Ok if the user confirms and stays a warning if they decline. Any
        // other non-Ok result only triggers an alert and is returned unchanged.
        if (result == SchemePlacardValidationResult.NonUniqueIndexWarning)
        {
            if (await _infr.ConfirmAsync(new ConfirmDialogModel(result.ToDisplayName(),  L.PlacardsService_PortableGroundIssueInstallWhenNonUniqueIndex)))
            {
                result = SchemePlacardValidationResult.Ok;
            }
        }
        else if (result != SchemePlacardValidationResult.Ok)
        {
            await _infr.AlertAsync(new AlertDialogModel(result.ToDisplayName(), "OK"));
        }
                
        return result;
    }

    public async Task<bool> ValidateGroundPlacardForElement(Element element)
    {
        // If the element allows a portable ground, no dialog is shown. Otherwise the outcome
        // depends on the PlacardForeverBlue permission.
        if (element.CanPortableGroundBeAdded()) return true;
        
        if (!_infr.CanUser(UserPermissions.PlacardForeverBlue))
        {
            await _infr.AlertAsync(new AlertDialogModel(L.PlacardsService_PortableGroundIsLocked, L.Button_Close));
            return false;
        }

        // Users with that permission may override the lock. The extra content line is shown in the
        // dialog, and the return value is the user's choice.
        var dialog = new ConfirmDialogModel(L.PlacardsService_PortableGroundIsLocked,
            L.PlacardsService_PortableGroundIssueInstallWhenLocked);
        
        dialog.ExtraContent.Add(L.PlacardsService_PortableGroundIgnoreLock);

        return await _infr.ConfirmAsync(dialog);
    }

    public async Task AddPlacard(Element element, TmPlacardType type, int? index, string comment,float scale, TmPlacardPosition position)
    {
        // TobOrPseudo supplies both the target passed to the API and the display name sent with
        // it.
        var tob = element.TobOrPseudo;

        try
        {
            await _api.AddPlacard(tob, type.Id, index, comment, scale, position, tob.GetDisplayName());
            _infr.ShowToast(string.Format(L.PlacardsService_Installed, type.Name));
        }
        catch (Exception ex)
        {
            _infr.ShowToastError(string.Format(L.Command_Error, ex.Message));
        }
    }
    
    public async Task UpdatePlacard(Element element, TmPlacard placard, int? index, string comment, float scale,TmPlacardPosition position)
    {
        try
        {
            await _api.UpdatePlacard(placard.Id, index, comment, scale, position, element.TobOrPseudo.GetDisplayName());
            // If placard.Type is null, the placard name is formatted as empty text.
            _infr.ShowToast(string.Format(L.PlacardsService_Updated , placard.Type?.Name));
        }
        catch (Exception ex)
        {
            _infr.ShowToastError(string.Format(L.Command_Error, ex.Message));
        }
    }
    
    public async Task UpdatePlacardOffset(Element element, TmPlacard placard, int? offsetX, int? offsetY)
    {
        try
        {
            await _api.MovePlacard(placard.Id, offsetX, offsetY, element.TobOrPseudo.GetDisplayName());
            _infr.ShowToast(string.Format(L.PlacardsService_Moved, placard.Type?.Name ?? ""));
        }
        catch (Exception ex)
        {
            _infr.ShowToastError(string.Format(L.Command_Error, ex.Message));
        }
    }
    
    public async Task RemovePlacard(Element element, TmPlacard placard)
    {
        // This overload and the next map their own shapes onto the id, type name and equipment
        // name used by the shared removal path.
        await RemovePlacard(placard.Id, placard.Type?.Name ?? "", element.TobOrPseudo.GetDisplayName());
    }

    public async Task RemovePlacard(PlacardEntity placardEntity)
    {
        await RemovePlacard(placardEntity.Id, placardEntity.TypeName, placardEntity.Tob.NameOrDefault);
    }

    private async Task RemovePlacard(Guid placardId, string typeName, string equipmentName)
    {
        bool doAction = await _infr.ConfirmAsync(new ConfirmDialogModel(
            string.Format(L.PlacardsService_RemoveMessage, typeName, equipmentName),
            L.PlacardsService_RemoveIssueCommand));
        // On cancel, the method returns before any API call, and no toast is shown.
        if (!doAction) return;

        try
        {
            await _api.RemovePlacard(placardId, equipmentName);
            _infr.ShowToast(string.Format(L.PlacardsService_Removed, typeName));
        }
        catch (Exception ex)
        {
            _infr.ShowToastError(string.Format(L.Command_Error, ex.Message));
        }
    }
}
