using System;
using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.GraphicPlans;

/// <summary>
/// Класс информации о плановом графике.
/// </summary>
public sealed class GraphicPlan
{
    /// <summary>
    /// Идентификатор.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Название графика.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Аналоговый сигнал с ТМ, в котором хранятся расчётные задания.
    /// </summary>
    public TmAnalog PlanTmAnalog { get; set; }

    /// <summary>
    /// Аналоговый сигнал с ТМ, в котором хранятся фактические значения.
    /// </summary>
    public TmAnalog FactTmAnalog { get; set; }

    /// <summary>
    /// Строковое значение аналога с ТМ, в котором хранятся расчётные задания.
    /// </summary>
    public string PlanTmAnalogString => PlanTmAnalog?.TmAddr.ToString();

    /// <summary>
    /// Строковое значение аналога с ТМ, в котором хранятся фактические значения.
    /// </summary>
    public string FactTmAnalogString => FactTmAnalog?.TmAddr.ToString();

    /// <summary>
    /// Номинал графика (используется для расчета допуска).
    /// </summary>
    public float Nominal { get; set; }

    /// <summary>
    /// Допуск графика в процентах.
    /// </summary>
    public int FaultMarginUpperInPercent { get; set; }

    /// <summary>
    /// Допуск графика в процентах.
    /// </summary>
    public int FaultMarginLowerInPercent { get; set; }

    /// <summary>
    /// Шаг графика.
    /// </summary>
    public int PlanStepInMinutes { get; set; }
}

/// <summary>
/// Mapper-методы для преобразования между DTO и <see cref="GraphicPlan" />.
/// </summary>
public static class GraphicPlanMapperExtensions
{
    /// <summary>
    /// Конвертирует <see cref="GraphicPlanDto" /> в сущность.
    /// </summary>
    /// <param name="dto">DTO графика.</param>
    /// <returns>Сущность графика.</returns>
    public static GraphicPlan MapToEntity(this GraphicPlanDto dto)
    {
        // A TMA of zero or less means no address is set and maps to null; MapToDto writes 0 for
        // null back.
        var result = new GraphicPlan
        {
            Id = dto.Id,
            Name = dto.ObjectName,
            PlanTmAnalog = dto.PlanTma > 0
                ? new TmAnalog(TmAddr.CreateFromTma(TmType.Analog, dto.PlanTma))
                : null,
            FactTmAnalog = dto.FactTma > 0
                ? new TmAnalog(TmAddr.CreateFromTma(TmType.Analog, dto.FactTma))
                : null,
            Nominal = dto.Nominal,
            FaultMarginUpperInPercent = ConvertUtils.ToInt(dto.FaultMarginUpper * 100f, 5),
            FaultMarginLowerInPercent = ConvertUtils.ToInt(dto.FaultMarginLower * 100f, 5),
            PlanStepInMinutes = dto.PlanStep / 60,
        };

        return result;
    }

    /// <summary>
    /// Конвертирует сущность в <see cref="GraphicPlanDto" />.
    /// </summary>
    /// <param name="plan">Сущность графика.</param>
    /// <returns>DTO графика.</returns>
    public static GraphicPlanDto MapToDto(this GraphicPlan plan)
    {
        var result = new GraphicPlanDto
        {
            Id = plan.Id,
            ObjectName = plan.Name,
            PlanTma = plan.PlanTmAnalog?.TmAddr.ToTma() ?? 0,
            FactTma = plan.FactTmAnalog?.TmAddr.ToTma() ?? 0,
            PlanStep = plan.PlanStepInMinutes * 60,
            FaultMarginUpper = plan.FaultMarginUpperInPercent / 100f,
            FaultMarginLower = plan.FaultMarginLowerInPercent / 100f,
            Nominal = plan.Nominal
        };

        return result;
    }
}
