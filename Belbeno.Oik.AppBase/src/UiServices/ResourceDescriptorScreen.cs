using AppBaseNs.Resources;
using Caliburn.Micro;

namespace AppBaseNs.UiServices
{
	/// <summary>
	/// Picks one resource (a brush, a shape fill) among the offered descriptors. With allowDefault an
	/// empty choice is allowed and gives null, which stands for the owner's default resource.
	/// </summary>
	public class ResourceDescriptorScreen : InnerScreen
	{
		private ResourceDescriptorEx _selectedItem;

		public bool IsCompact { get; set; }

		public bool IsDefaultAllowed { get; private set; }

		public BindableCollection<ResourceDescriptorEx> Items { get; } = new();

		public ResourceDescriptorEx SelectedItem
		{
			get => _selectedItem;
			set => SetPropertyValue(ref _selectedItem, value);
		}

		public void Configure(IEnumerable<ResourceDescriptorEx> items, bool allowDefault, ResourceDescriptor current)
		{
			IsDefaultAllowed = allowDefault;
			Items.Clear();
			Items.AddRange(items ?? []);
			// A current value outside the offered list is kept as an item of its own.
			var selected = current == null ? null : Items.FirstOrDefault(item => item.Equals(current));
			if (current != null && selected == null)
			{
				selected = new ResourceDescriptorEx(current);
				Items.Insert(0, selected);
			}
			SelectedItem = selected;
		}

		/// <summary>As Configure, with each brush resolved so the view can show it.</summary>
		public void ConfigureForBrush(IEnumerable<ResourceDescriptorEx> items, bool allowDefault, ResourceDescriptor current)
		{
			Configure(items, allowDefault, current);
			foreach (var item in Items) Infr.TryResolveResource(item, true);
		}

		/// <summary>The chosen descriptor; null (the default) only when allowed.</summary>
		public ResourceDescriptor GetResult() => SelectedItem ?? (IsDefaultAllowed ? null : Items.FirstOrDefault());
	}
}
