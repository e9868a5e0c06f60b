/*
 * Drop-down filtering control for the address column, hosted by the grid through
 * IFilteringControl. Its Apply and Disable buttons forward to the model given by SetModel, and
 * Close hides whichever popup holds it. IsActive is set by the model to show whether its filter is
 * applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.Events.Misc
{
	public partial class TmAddrFilterView : UserControl, IFilteringControl
	{
		public static readonly DependencyProperty IsActiveProperty =
			DependencyProperty.Register(
				"IsActive",
				typeof(bool),
				typeof(TmAddrFilterView),
				new PropertyMetadata(Utils.BooleanBoxes.FalseBox));

		private TmAddrFilterViewModel _model;

		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		void IFilteringControl.Prepare(Telerik.Windows.Controls.GridViewColumn column)
		{
			// Each model call uses ?., so before SetModel the buttons and Prepare do nothing.
			_model?.OnFilteringControlPrepare(column);
		}

		public TmAddrFilterView()
		{
			InitializeComponent();
			// The control itself takes no keyboard focus; Tab moves straight to its inner fields.
			IsTabStop = false;
		}

		public void SetModel(TmAddrFilterViewModel model)
		{
			_model = model;
			DataContext = model;
		}

		private void OnApply(object sender, RoutedEventArgs e)
		{
			_model?.OnApply();
		}

		private void OnDisable(object sender, RoutedEventArgs e)
		{
			_model?.OnDisable();
		}

		private void OnClose(object sender, RoutedEventArgs e)
		{
			HidePopup();
		}

		internal void HidePopup()
		{
			// Looks first for an enclosing Popup and only falls back to the grid's
			// FilteringDropDown when there is none.
			var popup = this.ParentOfType<Popup>();
			if (popup != null)
			{
				popup.IsOpen = false;
			}
			else
			{
				var filteringDropDown = this.ParentOfType<FilteringDropDown>();
				if (filteringDropDown != null) filteringDropDown.IsDropDownOpen = false;
			}
		}
	}
}
