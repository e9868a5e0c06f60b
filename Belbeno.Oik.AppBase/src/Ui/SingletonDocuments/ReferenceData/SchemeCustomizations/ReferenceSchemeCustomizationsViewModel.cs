/*
 * Lists the scheme color customizations and runs add, edit and delete for them through a modal
 * editor. Activation and every successful change reload the whole list from DbService, sorted by
 * kind, then voltage level, then value. Each change is written to the database first, and only
 * after that is a message published through MqService with a readable name from
 * GetCustomizationName. SetOwner must be called before activation, because the owner supplies the
 * error toasts and the modal service. Failures become error toasts and are not rethrown.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

/// <summary>
/// NonShared means each import gets its own instance.
/// </summary>
[Export(typeof(IReferenceSchemeCustomizations))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ReferenceSchemeCustomizationsViewModel : Document, IReferenceSchemeCustomizations
{
    private readonly IInfrastructure _infr;

    /// <summary>
    /// Set by SetOwner. The null! only silences nullable warnings, so any use before SetOwner
    /// throws a NullReferenceException.
    /// </summary>
    private IReferenceDataDocument _owner = null!;

    public string Title => "Цвета на схеме";

    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        private set => this.SetPropertyValue(ref _isBusy, value);
    }

    /// <summary>
    /// Bound list. LoadCustomizations clears and refills it.
    /// </summary>
    public BindableCollection<SchemeCustomization> Customizations { get; } = [];

    [ImportingConstructor]
    public ReferenceSchemeCustomizationsViewModel(IInfrastructure infr) : base()
    {
        _infr = infr;
        DisplayName = Title;
    }


    public IReferenceSection SetOwner(IReferenceDataDocument owner)
    {
        _owner = owner;
        return this;
    }





    protected override void OnActivate()
    {
        base.OnActivate();
        LoadCustomizations();
    }

    /// <summary>
    /// The new id is fetched from the database before the editor opens. If that call fails, the
    /// editor never opens. The new entry starts with kind Any and red.
    /// </summary>
    public async void AddCustomization()
    {
        int id;
        try
        {
            id = await _infr.DbService.GetNextSchemeCustomizationId();
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
            return;
        }

        var editor = _infr.MakeDocumentByIoC<ISchemeCustomizationEditor>().SetInput(new SchemeCustomization
        {
            Id = id,
            Kind = SchemeCustomizationId.Any,
            Color = System.Windows.Media.Colors.Red,
        }, isNew: true).SetOwner(_owner);

        // Nothing is saved unless the dialog reports success.
        var ok = await _owner.GetRelevantModalService().ShowAsync(editor, "Новая настройка цвета");
        if (!ok)
            return;

        try
        {
            await _infr.DbService.CreateSchemeCustomization(editor.Customization.MapToDto());
            // This runs only after the insert has succeeded.
            await _infr.MqService.PublishSchemeCustomizationAdded(editor.Customization.Id, GetCustomizationName(editor.Customization));

            LoadCustomizations();
            _owner.ShowToast("Настройка цвета добавлена, изменения вступят в силу при следующем открытии схемы");
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    public async void EditCustomization(SchemeCustomization? customization)
    {
        if (customization == null)
            return;

        // The editor gets a copy. Changes made in a cancelled dialog never touch the listed item,
        // and the original stays intact for the comparison and for the old name in the message.
        var editor = _infr.MakeDocumentByIoC<ISchemeCustomizationEditor>().SetInput(new SchemeCustomization
        {
            Id = customization.Id,
            Kind = customization.Kind,
            Value = customization.Value,
            VoltageLevel = customization.VoltageLevel,
            Color = customization.Color,
        }, isNew: false).SetOwner(_owner);

        var ok = await _owner.GetRelevantModalService().ShowAsync(editor, $"Настройка цвета №{customization.Id}");
        if (!ok)
            return;

        // An unchanged result skips the database write, the message and the reload.
        if (IsSameCustomization(editor.Customization, customization))
            return;

        try
        {
            await _infr.DbService.UpdateSchemeCustomization(editor.Customization.MapToDto());
            // The new name is passed before the old one.
            await _infr.MqService.PublishSchemeCustomizationEdited(
                editor.Customization.Id,
                GetCustomizationName(editor.Customization),
                GetCustomizationName(customization));

            LoadCustomizations();
            _owner.ShowToast("Настройка цвета изменена, изменения вступят в силу при следующем открытии схемы");
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    public async void DeleteCustomization(SchemeCustomization? customization)
    {
        if (customization == null)
            return;

        // Deletion goes ahead only after the user confirms.
        var confirm = await _owner.GetRelevantModalService().ConfirmAsync(
            $"Подтвердите удаление настройки цвета №{customization.Id}", "Удалить настройку");
        if (!confirm)
            return;

        try
        {
            await _infr.DbService.DeleteSchemeCustomization(customization.Id);
            await _infr.MqService.PublishSchemeCustomizationRemoved(customization.Id, GetCustomizationName(customization));

            LoadCustomizations();
            _owner.ShowToast("Настройка цвета удалена, изменения вступят в силу при следующем открытии схемы");
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
    }

    /// <summary>
    /// Compares field by field. Colors are compared by their hex text from Format, so two colors
    /// with the same text count as equal.
    /// </summary>
    private static bool IsSameCustomization(SchemeCustomization left, SchemeCustomization right)
    {
        return left.Id == right.Id
            && left.Kind == right.Kind
            && left.Value == right.Value
            && left.VoltageLevel == right.VoltageLevel
            && SchemeCustomizationColorUtil.Format(left.Color) == SchemeCustomizationColorUtil.Format(right.Color);
    }

    /// <summary>
    /// Builds a name from the kind description and skips blank parts. For value "A" and voltage
    /// level "10", the result is the description followed by « A» and then 10, for example:
    /// description «A» 10.
    /// </summary>
    private static string GetCustomizationName(SchemeCustomization customization)
    {
        var kind = customization.Kind.GetDescription();
        if (!string.IsNullOrWhiteSpace(customization.Value))
            kind += " «" + customization.Value + "»";
        if (!string.IsNullOrWhiteSpace(customization.VoltageLevel))
            kind += " " + customization.VoltageLevel;
        return kind;
    }

    /// <summary>
    /// The list is cleared before the fetch, so it stays empty while IsBusy is true. If the fetch
    /// fails, it remains empty.
    /// </summary>
    private async void LoadCustomizations()
    {
        IsBusy = true;
        Customizations.Clear();

        try
        {
            var fromServer = await _infr.DbService.GetSchemeCustomizations();
            // Sorts by kind, then voltage level, then value.
            Customizations.AddRange(fromServer.Select(dto => dto.MapToEntity()).OrderBy(it => it.Kind).ThenBy(it => it.VoltageLevel).ThenBy(it => it.Value));
        }
        catch (Exception ex)
        {
            _owner.ShowToastError(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
