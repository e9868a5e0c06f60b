/*
 * Each column becomes one Column element under a Grid root. Loading walks those elements in
 * DisplayIndex order, skips names the grid lacks, and replaces the grid's sort descriptions only
 * when at least one element carries a Sort attribute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Telerik.Windows.Controls;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// Saves a grid's column layout (order, width, visibility and, when asked, sorting) as XML text
    /// and applies such text back to a grid; columns are matched by UniqueName.
    /// </summary>
    public static class GridViewHelper
    {
        /// <summary>
        /// A null UniqueName is written as empty. The width goes through DataGridLengthConverter's
        /// invariant string, so star and auto widths round-trip. Sort is written only when
        /// isSaveSort is set and the column has a direction; XElement ignores the null.
        /// </summary>
        public static string SerializeToXmlString(RadGridView grid, bool isSaveSort)
        {
            var root = new XElement("Grid",
                grid.Columns.Select(c => new XElement("Column",
                    new XAttribute("UniqueName", c.UniqueName ?? string.Empty),
                    new XAttribute("DisplayIndex", c.DisplayIndex),
                    new XAttribute("Width", new DataGridLengthConverter().ConvertToInvariantString(c.Width)),
                    new XAttribute("IsVisible", c.Visibility == Visibility.Visible),
                    isSaveSort && c.SortDirection != null ? new XAttribute("Sort", c.SortDirection.Value) : null)));
            // Produces one line without indentation.
            return root.ToString(SaveOptions.DisableFormatting);
        }

        public static void LoadFromXml(RadGridView grid, string xml, LoadOptions options = LoadOptions.None)
        {
            // Null, empty or blank text leaves the grid unchanged.
            if (string.IsNullOrWhiteSpace(xml)) return;
            var root = XElement.Parse(xml, options);
            var sorted = false;
            // Applying indexes in ascending order lets each one land after the earlier ones have
            // moved. An element without DisplayIndex sorts as 0.
            foreach (var element in root.Elements("Column").OrderBy(e => (int?)e.Attribute("DisplayIndex") ?? 0))
            {
                var column = grid.Columns[(string)element.Attribute("UniqueName")];
                if (column == null) continue;

                var displayIndex = (int?)element.Attribute("DisplayIndex");
                // A missing, negative or out-of-range index leaves the column where it is.
                if (displayIndex is >= 0 && displayIndex < grid.Columns.Count) column.DisplayIndex = displayIndex.Value;
                if (element.Attribute("Width") is { } width && new DataGridLengthConverter().ConvertFromInvariantString(width.Value) is DataGridLength length)
                    column.Width = length;
                // Only an explicit false hides the column; a missing or unreadable attribute shows
                // it.
                column.Visibility = (bool?)element.Attribute("IsVisible") == false ? Visibility.Collapsed : Visibility.Visible;

                if (element.Attribute("Sort") is { } sort && Enum.TryParse<ListSortDirection>(sort.Value, out var direction))
                {
                    // The grid's current sort descriptions are cleared at the first saved sort
                    // only. Text with no Sort attributes keeps the grid's existing sorting.
                    if (!sorted) grid.Items.SortDescriptions.Clear();
                    sorted = true;
                    column.SortDirection = direction;
                    // A column without SortMemberPath gets its direction shown but adds no sort
                    // description.
                    if (!string.IsNullOrEmpty(column.SortMemberPath))
                        grid.Items.SortDescriptions.Add(new SortDescription(column.SortMemberPath, direction));
                }
            }
        }
    }
}
