using AppBaseNs.DataPresentation;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.Model;

/// <summary>
/// Интервал для списка интервалов, который присутствует в настройках.
/// </summary>
public class SchemeRetroTimeStepOption : PropertyChangedBase
{
    private bool _isChecked;
    
    /// <summary>
    /// Интервал.
    /// </summary>
    public SchemeRetroTimeStep Step { get; }

    /// <summary>
    /// Выбрана ли опция.
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            // The event is raised only on a real change, so bound views are not refreshed without
            // need.
            if (_isChecked == value)
            {
                return;
            }

            _isChecked = value;
            NotifyOfPropertyChange(nameof(IsChecked));
        }
    }

    /// <summary>
    /// Тааймстамп.
    /// </summary>
    public int StepInSeconds { get; }

    /// <summary>
    /// Выводимое на UI имя.
    /// </summary>
    public string Name { get; }

    public SchemeRetroTimeStepOption(SchemeRetroTimeStep step)
    {
        Step = step;
        // The enum's numeric value is taken as the step length in seconds.
        StepInSeconds = (int) step;
        Name = step.GetDescription();
    }

    /// <summary>
    /// Создает коллекцию с возможными вариантами значения тааймстампа.
    /// </summary>
    /// <returns>Коллекция вариантов.</returns>
    public static IEnumerable<SchemeRetroTimeStepOption> CreateCollection() => Enum
        .GetValues(typeof(SchemeRetroTimeStep))
        .Cast<SchemeRetroTimeStep>()
        .Select(x => new SchemeRetroTimeStepOption(x));
}
