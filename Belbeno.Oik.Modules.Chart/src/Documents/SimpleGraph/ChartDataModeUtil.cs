using AppBaseNs.Interfaces;
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph
{
    /// <summary>
    /// Утилиты для работы с записями в режиме (ChartDataMode)
    /// </summary>
    public static class ChartDataModeUtil
    {
        /// <summary>
        /// Записи для запроса вне режима реального времени 
        /// </summary>
        public static readonly IReadOnlyList<ChartDataMode> Modes = new List<ChartDataMode>
        {
            ChartDataMode.CutData,
            ChartDataMode.AverageValues,
            ChartDataMode.InstantValues,
        };
        
        /// <summary>
        /// Записи, которые нужно использовать при запросе в режиме реального времени 
        /// </summary>
        public static readonly IReadOnlyList<ChartDataMode> ModesLive = new List<ChartDataMode>
        {
            ChartDataMode.CutData,
            ChartDataMode.InstantValues,
        };

        /// <summary>
        /// Получение списка записей для запроса, в зависимости от режима <paramref name="liveMode"/>
        /// </summary>
        public static IReadOnlyList<ChartDataMode> GetModes(bool liveMode)
        {
            // Live requests omit AverageValues; every other call gets all three modes.
            return !liveMode
                ? Modes
                : ModesLive;
        }
        
        /// <summary>
        /// Получить name записи режима <paramref name="mode"/>
        /// </summary>
        public static string Name(this ChartDataMode mode)
        {
            // Prefers the enum field's display name; falls back to the enum identifier when the
            // field or its display name is absent.
            var value = typeof(ChartDataMode)
                .GetField(mode.ToString())?
                .DisplayName();

            return value ?? mode.ToString();
        }

        /// <summary>
        /// Получить name записи режима <paramref name="mode"/> для StatusBar
        /// </summary>
        public static string ShortName(this ChartDataMode mode)
        {
            // Fixed short labels for the status bar; any other value falls back to the full
            // display name.
            return mode switch
            {
                ChartDataMode.CutData => "Срезы",
                ChartDataMode.AverageValues => "Средние",
                ChartDataMode.InstantValues => "Мгновенные",
                _ => mode.Name(),
            };
        }
        
        /// <summary>
        /// Получить enum по имени записи <paramref name="name"/>
        /// </summary>
        public static bool TryParseName(string name, out ChartDataMode mode)
        {
            // On failure mode is left at the enum default, so callers must check the return value.
            mode = default;
            if (string.IsNullOrEmpty(name))
                return false;
            
            // Only the non-live list is searched, so a name maps back only to one of these three
            // modes, matching by exact, case-sensitive display name.
            foreach (var m in Modes)
            {
                if (m.Name() != name)
                    continue;

                mode = m;
                return true;
            }
            
            return false;
        }

        private static string DisplayName(this MemberInfo member) =>
            member.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?.Name;
    }
}
