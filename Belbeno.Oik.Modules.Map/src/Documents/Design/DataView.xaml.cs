/*
 * Hosts a grid whose rows can be limited to those whose IsVisibleOnMap member equals the string
 * form of true. ApplyFilter and RefreshList both go through ApplyFilterCore, which clears every
 * column filter and every descriptor and then adds back the one descriptor built in the
 * constructor when filtering is on. Selecting a row scrolls it into view.
 */
namespace Belbeno.Oik.Modules.Map.Documents.Design
{
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Data;

    internal partial class DataView : UserControl
    {
        /// <summary>
        /// Built once and reused, so each time filtering is switched on the same instance is added
        /// back after Clear.
        /// </summary>
        private readonly FilterDescriptor _filterDescriptor;

        public DataView()
        {
            InitializeComponent();

            // Value holds the string "True" produced by true.ToString(), not a boolean.
            _filterDescriptor = new FilterDescriptor
                                    {
                                               Member = "IsVisibleOnMap",
                                               Operator = FilterOperator.IsEqualTo,
                                               Value = true.ToString()
                                    };
        }

        public void ApplyFilter(bool useFilter)
        {
            ApplyFilterCore(useFilter, false);
        }

        private void ApplyFilterCore(bool useFilter, bool iHaveProblem)
        {
            // Suspending notifications batches the clear and the re-add into one change on resume;
            // when iHaveProblem is true each change is announced as it happens.
            if (!iHaveProblem)
            {
                this.GridViewElement.FilterDescriptors.SuspendNotifications();
            }

            // Reset filters
            foreach (Telerik.Windows.Controls.GridViewColumn col in this.GridViewElement.Columns)
            {
                col.ClearFilters();
            }

            // Reset filter description
            this.GridViewElement.FilterDescriptors.Clear();

            if (useFilter)
            {
                this.GridViewElement.FilterDescriptors.Add(_filterDescriptor);
            }

            if (!iHaveProblem)
            {
                this.GridViewElement.FilterDescriptors.ResumeNotifications();
            }
        }

        public void RefreshList()
        {
            // A non-empty descriptor list means the filter is on, so clearing and re-adding it
            // makes the grid evaluate its rows again; iHaveProblem is true here, so notifications
            // stay live.
            ApplyFilterCore(this.GridViewElement.FilterDescriptors.Count > 0, true);
        }

        private void GridViewElement_OnSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // A cleared selection has nothing to scroll to.
            if (this.GridViewElement.SelectedItem == null)
            {
                return;
            }

            this.GridViewElement.ScrollIntoViewAsync(this.GridViewElement.SelectedItem, null);
        }
    }
}
