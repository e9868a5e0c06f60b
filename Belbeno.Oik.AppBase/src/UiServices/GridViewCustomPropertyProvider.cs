/*
 * Saves and restores the column layout of a Telerik RadGridView through Telerik's persistence
 * framework. GetCustomProperties declares one custom property, "Columns". ProvideValue captures
 * each column's unique name, display index, visibility and width as a list of ColumnProxy records.
 * RestoreValue writes those values back onto the grid's columns, matching them by unique name.
 * Calls with a context that is not a RadGridView are ignored.
 */
using System.Collections.Generic;

using Telerik.Windows.Controls;
using Telerik.Windows.Persistence.Services;


namespace AppBaseNs.UiServices
{
	public class GridViewCustomPropertyProvider : ICustomPropertyProvider
	{
		#region ICustomPropertyProvider Members

		public CustomPropertyInfo[] GetCustomProperties()
		{
			// "Columns" is the name that ProvideValue and RestoreValue both check, and
			// List<ColumnProxy> is the value type they exchange.
			return new[] { new CustomPropertyInfo("Columns", typeof(List<ColumnProxy>)) };
		}

		public void InitializeObject(object context)
		{
		}

		public object InitializeValue(CustomPropertyInfo customPropertyInfo, object context)
		{
			return null;
		}

		public object ProvideValue(CustomPropertyInfo customPropertyInfo, object context)
		{
			var grid = context as RadGridView;

			if(grid == null)
			{ return null; }

			if(customPropertyInfo.Name == "Columns")
			{
				var columns = new List<ColumnProxy>();

				foreach(var column in grid.Columns)
				{
					// One proxy is made per column, in collection order, and DisplayOrder takes
					// the column's DisplayIndex.
					columns.Add(new ColumnProxy
					{
						UniqueName = column.UniqueName,
						DisplayOrder = column.DisplayIndex,
						IsVisible = column.IsVisible,
						Width = column.Width
					});
				}

				return columns;
			}

			return null;
		}

		public void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value)
		{
			var grid = context as RadGridView;
			if(grid == null)
			{ return; }

			if(customPropertyInfo.Name == "Columns")
			{
				var columns = value as List<ColumnProxy>;
				// If the stored value is not a List<ColumnProxy>, the grid is left unchanged.
				if(columns == null)
				{ return; }

				foreach(var column in columns)
				{
					// The column is looked up by unique name. An entry with no matching column is
					// skipped, so saved layouts that name removed columns still restore the rest.
					var gridViewColumn = grid.Columns[column.UniqueName];
					if(gridViewColumn == null)
					{ continue; }

					gridViewColumn.DisplayIndex	= column.DisplayOrder;
					gridViewColumn.Width		= column.Width;
					gridViewColumn.IsVisible	= column.IsVisible;
				}
			}
		}

		#endregion
	}


	public class ColumnProxy
	{
		public string				UniqueName	{ get; set; }
		public int					DisplayOrder{ get; set; }
		public GridViewLength		Width		{ get; set; }
		public bool					IsVisible	{ get; set; }
	}
}
