/*
 * Runs each placard action of a scheme document as one chain: an owner dialog or confirmation,
 * then a write through DbService, then a notice through IMqService, and for some actions a success
 * toast. Cancelling a dialog or confirmation returns before anything is written. In the writing
 * methods, an exception from either the write or the notice is caught and shown as an error toast,
 * so it never reaches the caller. The owner supplies the modal service and the toasts, so SetOwner
 * must come before any of these methods.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Services;

/// <summary>
/// Placards of the scheme's elements: the add, edit and permit-ground dialogs, the placards'
/// records in the database and the notices to the other clients. Like SchemeBindingsService it is
/// taken per document and shows its dialogs and toasts through its owner.
/// </summary>
[Export(typeof(SchemePlacardsService))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class SchemePlacardsService
{
    /// <summary>
    /// Filled by the importing constructor. _infr supplies the dialog documents through
    /// MakeDocumentByIoC, and the app settings and placard types through DataContext.
    /// </summary>
    private readonly IInfrastructure _infr;
    private readonly DbService _dbService;
    private readonly IMqService _mqService;
    /// <summary>
    /// Null until SetOwner is called. Every method that shows a dialog, asks or toasts dereferences
    /// it with !, so a call made before SetOwner throws instead of showing anything.
    /// </summary>
    private ISchemeDocument? _owner;

    [ImportingConstructor]
    public SchemePlacardsService(IInfrastructure infr, DbService dbService, IMqService mqService)
    {
        _infr = infr;
        _dbService = dbService;
        _mqService = mqService;
    }

    /// <summary>
    /// Returns this, so the service can be obtained and given its owner in one expression.
    /// </summary>
    public SchemePlacardsService SetOwner(ISchemeDocument? owner)
    {
        _owner = owner;
        return this;
    }

    /// <summary>
    /// A ground needs an index; an index another placard of the type already has is refused when
    /// the settings make it unique, else only warned about (the dialog asks). An unchanged index is
    /// not checked again.
    /// </summary>
    public async Task<SchemePlacardValidationResult> ValidatePlacard(int typeId, PlacardAction action, int? index, int? existingPlacardIndex = null)
    {
        // A ground without an index is refused before the database is asked. For example, action
        // Ground with index null gives GroundWithNoIndex, even for an edit.
        if (action == PlacardAction.Ground && !index.HasValue)
            return SchemePlacardValidationResult.GroundWithNoIndex;

        // The nullable comparison skips the database when an edit keeps its index: existing 4, new
        // 4 gives Ok at once. A new placard has existing null, so index 5 is checked. A null index
        // is never checked.
        if (index.HasValue && existingPlacardIndex != index && await _dbService.IsPlacardIndexAlreadyTaken(typeId, index))
            return _infr.DataContext.GetAppSettings().IsSchemeGroundIndexObligatoryUnique
                ? SchemePlacardValidationResult.NonUniqueIndexObligatory
                : SchemePlacardValidationResult.NonUniqueIndexWarning;

        // Reached for a free index, an unchanged index, or no index on a non-ground action.
        return SchemePlacardValidationResult.Ok;
    }

    /// <summary>
    /// A portable ground on an element whose lock forbids it is set only after the user confirms.
    /// </summary>
    public async Task<bool> ValidateGroundPlacardForElement(Element element)
    {
        // An element that allows a portable ground passes without a question.
        if (element.CanPortableGroundBeAdded())
            return true;

        // The user's answer becomes the result, so false leaves the ground unset.
        return await _owner!.PrepareModalService().ConfirmAsync("Установка переносного заземления заблокирована. Всё равно установить?", "Установить");
    }

    /// <summary>
    /// The identity function keeps the dialog as made. Because the element is passed, ShowAddDialog
    /// narrows the offered types.
    /// </summary>
    public Task AddPlacard(Tob tob, Element element) => ShowAddDialog(tob, element, dialog => dialog);

    /// <summary>
    /// No element is passed, so the types are not narrowed. The dialog starts on the ground type
    /// that FindType picks.
    /// </summary>
    public Task AddGround(Tob tob) => ShowAddDialog(tob, null, dialog => dialog.SetDefaultPlacardType(FindType(PlacardAction.Ground)));

    public Task AddGap(Tob tob) => ShowAddDialog(tob, null, dialog => dialog.SetDefaultPlacardType(FindType(PlacardAction.Gap)));

    /// <summary>
    /// A ground where one is permitted takes the permitted place and size; only its index and comment are asked.
    /// </summary>
    public Task AddPermittedGround(Tob tob, PlacardPosition position, float scale) =>
        ShowAddDialog(tob, null, dialog => dialog.SetIsPermittedGround(FindType(PlacardAction.Ground), position, scale));

    public async Task UpdatePlacard(Placard placard, Tob tob)
    {
        // SetInput fills the edit dialog from the placard being changed.
        var dialog = _infr.MakeDocumentByIoC<ISchemePlacardEdit>()!.SetInput(placard);
        // A cancelled dialog returns with nothing written or published.
        if (!await _owner!.PrepareModalService().ShowAsync(dialog))
            return;

        try
        {
            // The new values come from the dialog; the placard itself only identifies the record.
            await _dbService.UpdatePlacard(placard, dialog.PlacardIndex, dialog.PlacardComment,
                dialog.PlacardScaleSelected.Scale, dialog.PlacardPositionSelected.Position);
            // Published only after the database update succeeded. If publishing throws, the record
            // stays changed and the error toast still shows.
            await _mqService.PublishPlacardEdited(placard, tob.GetDisplayName(), dialog.PlacardIndex, dialog.PlacardComment);
            _owner.ShowToast($"Плакат «{placard.TypeName}» изменён");
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    /// <summary>
    /// A drag result: there is no dialog and no success toast, only an error toast on failure.
    /// </summary>
    public async Task UpdatePlacardOffset(Placard placard, int offsetX, int offsetY)
    {
        try
        {
            await _dbService.UpdatePlacardOffset(placard, offsetX, offsetY);
            await _mqService.PublishPlacardMoved(placard, placard.LocationObject);
        }
        catch (Exception ex)
        {
            _owner!.ShowToastError(ex.Message);
        }
    }

    /// <summary>
    /// Removed only after the user confirms.
    /// </summary>
    public async Task DeletePlacard(Placard placard, Tob tob)
    {
        // Taken before the question, so the question and the notice use the same name.
        var equipmentName = tob.GetDisplayName();
        if (!await _owner!.PrepareModalService().ConfirmAsync($"Снять плакат «{placard.TypeName}» с «{equipmentName}»?", "Снять"))
            return;

        try
        {
            // The removal is written first; the notice below is sent only if it succeeded.
            await _dbService.DeletePlacard(placard);
            await _mqService.PublishPlacardRemoved(placard, equipmentName);
            _owner.ShowToast($"Плакат «{placard.TypeName}» снят");
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    /// <summary>
    /// The permit dialog gives the ground's place and size and the signal that tells it is set.
    /// </summary>
    public async Task PermitPortableGround(Tob tob)
    {
        // The dialog supplies the position, scale and signal text that are read after it closes.
        var dialog = _infr.MakeDocumentByIoC<ISchemePlacardPermitGround>()!;
        if (!await _owner!.PrepareModalService().ShowAsync(dialog))
            return;

        TmAddr.TryParse(dialog.TmAddrString, out var tmAddr, TmType.Status);
        try
        {
            // The ground's position, scale and signal address are stored with the equipment.
            await _dbService.PermitPortableGround(tob, dialog.PlacardPositionSelected.Position, dialog.PlacardScaleSelected.Scale, tmAddr);
            await _mqService.PublishPortableGroundPermitted(tob.CimGuid, tob.GetDisplayName());
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    /// <summary>
    /// Unlike PermitPortableGround, no dialog or confirmation precedes the write.
    /// </summary>
    public async Task ForbidPortableGround(Tob tob)
    {
        try
        {
            await _dbService.ForbidPortableGround(tob);
            await _mqService.PublishPortableGroundForbidden(tob.CimGuid, tob.GetDisplayName());
        }
        catch (Exception ex)
        {
            _owner!.ShowToastError(ex.Message);
        }
    }

    public async Task OpenPlacardsHistory(Tob tob)
    {
        var historyDocument = _infr.MakeDocumentByIoC<ISchemePlacardsHistory>();
        historyDocument!.SetInput(tob);

        // ShowAsync's result is ignored, because nothing follows the history window.
        await _owner!.PrepareModalService().ShowAsync(historyDocument);
    }

    private async Task ShowAddDialog(Tob tob, Element? element, Func<ISchemePlacardAdd, ISchemePlacardAdd> prepare)
    {
        // prepare receives the fresh dialog and returns the one to show. This lets a variant
        // preset a type or the permitted ground before the types are narrowed and the dialog
        // opens.
        var dialog = prepare(_infr.MakeDocumentByIoC<ISchemePlacardAdd>()!);
        if (element != null)
            dialog.UpdateTypesVisibility(_infr.DataContext.GetAppSettings().MapToSchemeSettings(), element is IDeviceElement, element.CanPortableGroundBeAdded());

        if (!await _owner!.PrepareModalService().ShowAsync(dialog))
            return;

        // Computed once and used by both the write and the notice.
        var equipmentName = tob.GetDisplayName();
        try
        {
            // The type the user ended with, which can differ from the one prepare preset.
            var type = dialog.PlacardTypeSelected.Type;
            var id = await _dbService.AddPlacard(tob, type.Id, dialog.PlacardIndex, dialog.PlacardComment,
                dialog.PlacardScaleSelected.Scale, dialog.PlacardPositionSelected.Position, equipmentName);
            // Built in memory from the dialog values and the id the insert returned, only to
            // describe the new placard in the notice. It is not read back from the database.
            var placard = new Placard(id)
            {
                TypeId = type.Id,
                Type = type,
                Index = dialog.PlacardIndex,
                Comment = dialog.PlacardComment,
                Tob = tob,
                Position = dialog.PlacardPositionSelected.Position,
                Scale = dialog.PlacardScaleSelected.Scale
            };
            await _mqService.PublishPlacardAdded(placard, equipmentName);
            _owner.ShowToast($"Плакат «{type.Name}» установлен");
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    /// <summary>
    /// Among the types with that action, it picks the one with the highest Priority.
    /// OrderByDescending is stable, so ties keep the order of DataContext.PlacardTypes.Values. With
    /// no match, FirstOrDefault yields the default value.
    /// </summary>
    private PlacardType FindType(PlacardAction action) =>
        _infr.DataContext.PlacardTypes.Values.Where(t => t.Action == action).OrderByDescending(t => t.Priority).FirstOrDefault();
}
