/*
 * Turns Telerik filter operators and And/Or composition operators into short display labels.
 * Comparison operators become symbols such as "<=". Text, containment, null and empty tests become
 * Russian phrases.
 */
using Telerik.Windows.Data;


namespace AppBaseNs.UiServices
{
	public static class TelerikFiltersExtensions
	{
		public static string GetLocalizedDescription(this FilterOperator filterOperator)
		{
			switch(filterOperator)
			{
				case FilterOperator.IsLessThan: return "<";
				case FilterOperator.IsLessThanOrEqualTo: return "<=";
				case FilterOperator.IsEqualTo: return "=";
				case FilterOperator.IsNotEqualTo: return "!=";
				case FilterOperator.IsGreaterThanOrEqualTo: return ">=";
				case FilterOperator.IsGreaterThan: return ">";
				case FilterOperator.StartsWith: return "начинается с";
				case FilterOperator.EndsWith: return "заканчивается на";
				case FilterOperator.Contains: return "содержит";
				case FilterOperator.DoesNotContain: return "не содержит";
				case FilterOperator.IsContainedIn: return "содержится в";
				case FilterOperator.IsNotContainedIn: return "не содержится в";
				case FilterOperator.IsNull: return "нулевой";
				case FilterOperator.IsNotNull: return "не нулевой";
				case FilterOperator.IsEmpty: return "пустой";
				case FilterOperator.IsNotEmpty: return "не пустой";
			}

			// An operator without a case here yields an empty string instead of throwing, so
			// callers get a blank label.
			return string.Empty;
		}

		public static string GetLocalizedDescription(this FilterCompositionLogicalOperator logicalOperator)
		{
			switch(logicalOperator)
			{
				case FilterCompositionLogicalOperator.And: return "И";
				case FilterCompositionLogicalOperator.Or: return "ИЛИ";
			}

			// Only And and Or have labels; any other value gives an empty string.
			return string.Empty;
		}
	}
}
