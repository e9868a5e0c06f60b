/*
 * Modal editor for one color customization. It closes with true only when the input is complete
 * and does not duplicate an existing customization. SetInput supplies the object, which the editor
 * changes in place, and SetOwner supplies the toast target; both must be called before the dialog
 * is shown. Color and its hex text ColorText are kept in step: text that parses updates the color,
 * and a color set directly rewrites the text. DoOk trims and checks the fields, makes the color
 * opaque, then asks DbService whether the same customization already exists.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Media;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

[Export(typeof(ISchemeCustomizationEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeCustomizationEditorViewModel : Document, ISchemeCustomizationEditor
{
    private readonly IInfrastructure _infr;

    private IReferenceDataDocument _owner = null!;
    /// <summary>
    /// Text shown in the color field. It can hold text that does not parse, and Color then keeps
    /// its last valid value.
    /// </summary>
    private string _colorText = string.Empty;

    public override DialogOptions GetDialogOptions() => new DialogOptions(DialogHeaderType.NormalHeader, false)
    {
        CloseWhenClickOutside = false,
    };

    public SchemeCustomization Customization { get; private set; } = null!;

    /// <summary>
    /// Built once per editor. It leaves out the default kind.
    /// </summary>
    public IReadOnlyCollection<SchemeCustomizationKindOption> Kinds { get; }

    public bool IsNew { get; private set; }

    public string OkButtonContent => IsNew ? "Добавить настройку" : "Сохранить изменения";

    public string ColorText
    {
        get => _colorText;
        set
        {
            if (_colorText == value)
                return;

            _colorText = value;
            NotifyOfPropertyChange(nameof(ColorText));

            // Only text that parses changes the color. Text that does not parse leaves the color
            // as it was.
            if (SchemeCustomizationColorUtil.TryParse(value, out var color))
                SetColor(color);
        }
    }

    public System.Windows.Media.Color Color
    {
        get => Customization.Color;
        set
        {
            if (Customization.Color == value)
                return;

            SetColor(value);
            // Writes the field directly instead of going through ColorText, so the text is not
            // parsed back. Setting Colors.Red, for example, shows "#FF0000".
            _colorText = SchemeCustomizationColorUtil.Format(value);
            NotifyOfPropertyChange(() => ColorText);
        }
    }

    public string VoltageLevel
    {
        get => Customization.VoltageLevel;
        set
        {
            if (Customization.VoltageLevel == value)
                return;

            Customization.VoltageLevel = value;
            NotifyOfPropertyChange(nameof(VoltageLevel));
        }
    }

    [ImportingConstructor]
    public SchemeCustomizationEditorViewModel(IInfrastructure infr) : base()
    {
        _infr = infr;
        Kinds = SchemeCustomizationKindOption.CreateCollection();
        DisplayName = "Настройка цвета";
    }


    public ISchemeCustomizationEditor SetInput(SchemeCustomization customization, bool isNew)
    {
        Customization = customization;
        IsNew = isNew;
        // A fully transparent color, such as the Transparent default, starts with an empty field
        // instead of its hex form.
        _colorText = customization.Color.A == 0 ? string.Empty : SchemeCustomizationColorUtil.Format(customization.Color);
        return this;
    }

    public ISchemeCustomizationEditor SetOwner(IReferenceDataDocument owner)
    {
        _owner = owner;
        return this;
    }

    public void SetSpecialVoltageLevel(string voltageLevel)
    {
        // Goes through the property so the change notification fires.
        VoltageLevel = voltageLevel;
    }

    public async void DoOk()
    {
        if (Customization == null)
            return;

        // The default kind means none was chosen; Kinds never offers it.
        if (Customization.Kind == default)
        {
            _owner.ShowToastError("Выберите тип принадлежности");
            return;
        }

        var value = (Customization.Value ?? string.Empty).Trim();
        var voltageLevel = VoltageLevel.Trim();

        // Kind Any requires an empty value and a voltage level. Every other kind requires a value,
        // and its voltage level is optional.
        if (Customization.Kind != SchemeCustomizationId.Any && value.Length == 0)
        {
            _owner.ShowToastError("Укажите значение принадлежности при выбранном типе");
            return;
        }

        if (Customization.Kind == SchemeCustomizationId.Any && value.Length > 0)
        {
            _owner.ShowToastError("Удалите значение принадлежности");
            return;
        }

        if (Customization.Kind == SchemeCustomizationId.Any && voltageLevel.Length == 0)
        {
            _owner.ShowToastError("Укажите уровень напряжения");
            return;
        }

        // Validates the text rather than Color, because the text can differ from the last valid
        // color. Fully transparent colors are rejected.
        if (!SchemeCustomizationColorUtil.TryParse(ColorText, out var parsedColor) || parsedColor.A == 0)
        {
            _owner.ShowToastError("Укажите корректный цвет, например: #FF0000");
            return;
        }

        // The trimmed values and the opaque color are written back before the query, because
        // MapToDto reads from Customization. "#80FF0000", for example, is stored as #FF0000.
        Customization.Value = value;
        Customization.VoltageLevel = voltageLevel;
        Customization.Color = Color.FromArgb(255, parsedColor.R, parsedColor.G, parsedColor.B);

        try
        {
            // On a duplicate or a query error the dialog stays open, and the error is shown as a
            // toast.
            if (await _infr.DbService.IsSchemeCustomizationTaken(Customization.MapToDto()))
            {
                _owner.ShowToastError("Такая настройка уже есть");
                return;
            }
        }
        catch (System.Exception ex)
        {
            _owner.ShowToastError(ex.Message);
            return;
        }

        TryClose(true);
    }

    public void DoCancel() => TryClose(false);

    /// <summary>
    /// Notifies only when the value actually changes.
    /// </summary>
    private void SetColor(System.Windows.Media.Color color)
    {
        if (Customization.Color == color)
            return;

        Customization.Color = color;
        NotifyOfPropertyChange(nameof(Color));
    }
}
