using Telerik.Windows.Controls;

namespace AppBaseNs.InfrastructureNs
{
    public abstract partial class Infrastructure
    {
        /// <summary>
        /// Makes the grid measure its columns again for the rows it now holds: each column's width
        /// is dropped and set back, so auto-sized columns fit the new content.
        /// </summary>
        public static void InvalidateGridViewColumnsWidth(RadGridView gridView)
        {
            foreach (var column in gridView.Columns)
            {
                var width = column.Width;
                column.Width = 0;
                column.Width = width;
            }
        }
    }
}
