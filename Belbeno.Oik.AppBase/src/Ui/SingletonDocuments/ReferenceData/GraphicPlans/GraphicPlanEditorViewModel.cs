using System;
using System.ComponentModel.Composition;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.GraphicPlans;

/// <summary>
/// Редактор графиков уставок.
/// </summary>
[Export(typeof(IGraphicPlanEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class GraphicPlanEditorViewModel
    : Document, IGraphicPlanEditor
{
    /// <summary>
    /// Владелец редактора графиков.
    /// </summary>
    private IReferenceDataDocument _owner;

    /// <summary>
    /// График уставки.
    /// </summary>
    public GraphicPlan Plan { get; private set; }

    /// <summary>
    /// Строковое представление ТМ-адреса планового графика.
    /// </summary>
    public string PlanTmAnalogString { get; set; }

    /// <summary>
    /// Строковое представление ТМ-адреса фактического графика.
    /// </summary>
    public string FactTmAnalogString { get; set; }

    /// <summary>
    /// Текст кнопки ОК.
    /// </summary>
    public string OkButtonContent =>
        Plan.Id == Guid.Empty ? "Добавить график" : "Сохранить изменения";

    /// <summary>
    /// Устанавливает входные данные.
    /// </summary>
    /// <param name="plan">График уставки.</param>
    /// <returns>Редактор со входными данными.</returns>
    public IGraphicPlanEditor SetInput(GraphicPlan plan)
    {
        Plan = plan;
        // Addresses are edited as text and parsed only on OK, so invalid input never reaches Plan.
        PlanTmAnalogString = plan.PlanTmAnalog?.TmAddr.ToString();
        FactTmAnalogString = plan.FactTmAnalog?.TmAddr.ToString();

        return this;
    }

    /// <summary>
    /// Устанавливает владельца модального редактора графика.
    /// </summary>
    /// <param name="owner">Владелец редактора графиков.</param>
    /// <returns>Редактор со владельцем графика.</returns>
    public IGraphicPlanEditor SetOwner(IReferenceDataDocument owner)
    {
        _owner = owner;

        return this;
    }

    /// <summary>
    /// Сохраняет график уставки.
    /// </summary>
    public void DoOk()
    {
        if (string.IsNullOrWhiteSpace(Plan.Name))
        {
            _owner.ShowToastError("Укажите наименование планового графика");

            return;
        }

        // Both addresses are required here, although the entity allows them to be null.
        if (string.IsNullOrWhiteSpace(PlanTmAnalogString) ||
            !TmAddr.TryParse(PlanTmAnalogString, out var plannedTmAnalog, TmType.Analog))
        {
            _owner.ShowToastError("Укажите корректный ТМ-адрес планового измерения");

            return;
        }

        if (string.IsNullOrWhiteSpace(FactTmAnalogString) ||
            !TmAddr.TryParse(FactTmAnalogString, out var factTmAnalog, TmType.Analog))
        {
            _owner.ShowToastError("Укажите корректный ТМ-адрес фактического измерения");

            return;
        }

        // Valid range is 1 to 120 minutes inclusive.
        if (Plan.PlanStepInMinutes <= 0 || Plan.PlanStepInMinutes > 120)
        {
            _owner.ShowToastError("Шаг графика должен быть от 1 до 120 минут");

            return;
        }

        // Plan is changed only after every check passes, so a rejected OK leaves it as it was.
        Plan.PlanTmAnalog = new TmAnalog(plannedTmAnalog);
        Plan.FactTmAnalog = new TmAnalog(factTmAnalog);
        TryClose(true);
    }

    /// <summary>
    /// Закрывает редактор без сохранения.
    /// </summary>
    public void DoCancel()
    {
        TryClose(false);
    }

    /// <summary>
    /// Возвращает параметры модального окна редактора графика.
    /// </summary>
    /// <returns>Параметры модального окна.</returns>
    public override DialogOptions GetDialogOptions()
    {
        // Clicking outside does not close the dialog, so edits are not lost by accident.
        return new DialogOptions(DialogHeaderType.NormalHeader, false)
        {
            CloseWhenClickOutside = false
        };
    }
}
