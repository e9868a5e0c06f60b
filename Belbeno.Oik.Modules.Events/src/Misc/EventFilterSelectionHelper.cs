/*
 * Shared helpers for multi-select filters over id-to-name dictionaries. The value builders supply
 * placard types and status classes, SelectIdsAsync runs a multi-select dialog and returns the
 * chosen ids, and GetText and GetTooltip turn stored ids back into labels. An empty id list stands
 * for an unset filter, and selecting every value is returned as an empty list to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AppBaseNs.Interfaces;

using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Events.Misc
{
    internal static class EventFilterSelectionHelper
    {
        public const string PlacardTypePrefix = "Типы плакатов";
        public const string TmStatusClassPrefix = "Классы ТС событий";

        private const int CountToDisplay = 3;
        /// <summary>
        /// Key for the placeholder entry in GetTmStatusClassValues. A status class whose id is also
        /// -1 would overwrite the placeholder, because entries are assigned by indexer.
        /// </summary>
        private const int NoTmStatusClassId = -1;

        /// <summary>
        /// Orders by priority descending and breaks ties by id. ToDictionary throws if two types
        /// share an id.
        /// </summary>
        public static Dictionary<int, string> GetPlacardTypeValues(IInfrastructure infr)
            => infr.DataContext.PlacardTypes.Values
                .OrderByDescending(type => type.Priority)
                .ThenBy(type => type.Id)
                .ToDictionary(type => type.Id, type => type.Name);

        public static Dictionary<int, string> GetTmStatusClassValues(IInfrastructure infr)
        {
            var result = new Dictionary<int, string> { [NoTmStatusClassId] = "<не указан>" };
            foreach (var cl in infr.DataContext.TmStatusesClasses.Values.OrderBy(cl => cl.Id))
                result[cl.Id] = cl.Name;
            return result;
        }

        public static async Task<List<int>?> SelectIdsAsync(
            IDocument owner,
            Dictionary<int, string> values,
            ICollection<int> currentIds,
            string title,
            string content,
            string? emptyValuesToast = null)
        {
            if (values.Count == 0)
            {
                if (emptyValuesToast is not null)
                    owner.ShowToastError(emptyValuesToast);
                return null;
            }

            var dialogService = owner.GetRelevantModalService();
            var options = new MultiSelectDialogOptions
            {
                Title = title,
                Content = content,
                OkButtonContent = "Сохранить в фильтр",
                Values = values,
                DefaultValues = currentIds.Count > 0 ? currentIds : values.Keys.ToList(),
                IsFilterVisible = false,
            };
            var result = await dialogService.MultiSelectAsync(options);
            // Null means the dialog was cancelled, which is distinct from an empty list.
            if (result is null)
                return null;

            // Picking every value counts as no restriction. With 5 values and all 5 picked, the
            // result is an empty list; with 3 picked, it is those 3 ids.
            return result.Count == values.Count ? [] : result.ToList();
        }

        public static string NotSetText(string prefix) => prefix + ": не заданы";

        public static string GetText(IReadOnlyDictionary<int, string> values, IReadOnlyCollection<int> ids, string prefix)
        {
            if (ids.IsNullOrEmpty())
                return NotSetText(prefix);

            // Only the first three names are shown, so five ids give three names followed by a
            // suffix carrying the remaining count of 2.
            var names = ids.Select(id => GetName(values, id)).ToList();
            var text = string.Join(", ", names.Take(CountToDisplay));
            if (names.Count > CountToDisplay)
                text += $" и ещё {names.Count - CountToDisplay}";
            return prefix + ": " + text;
        }

        public static string GetTooltip(IReadOnlyDictionary<int, string> values, IReadOnlyCollection<int> ids, string prefix)
        {
            if (ids.IsNullOrEmpty())
                return NotSetText(prefix);
            return prefix + ": " + string.Join(", ", ids.Select(id => GetName(values, id)));
        }

        /// <summary>
        /// An id missing from values is shown as № followed by the number, so unknown ids still
        /// render.
        /// </summary>
        private static string GetName(IReadOnlyDictionary<int, string> values, int id)
            => values.TryGetValue(id, out var name) ? name : $"№{id}";
    }
}
