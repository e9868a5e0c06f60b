/*
 * Small display models for the monitor documents. IntegerInteger is an editable pair of nullable
 * numbers with change notification, used as a topic row. ValuePresentation is a caption and value
 * row that can be marked red. AspectPresentation holds an id, a caption and a checked flag.
 */
using Tin.Core;
using System.Windows.Media;
using AppBaseNs.Resources;

namespace AppBaseNs.Ui.Documents.AppMonitor
{
	class IntegerInteger : ModelBase
	{
		int? _num1;
		public int? Num1 { get => _num1; set => SetPropertyValue(ref _num1, value); }

		int? _num2;
		public int? Num2 { get => _num2; set => SetPropertyValue(ref _num2, value); }
	}



	class ValuePresentation
	{
		public object? Value { get; set; }

		public string? Caption { get; set; }

		public ResourceDescriptor? Foreground { get; set; }

		public ValuePresentation(string? caption, object? value, bool isAlarm = false)
		{
			Caption = caption;
			Value = value;
			// Only alarm rows get a brush; all other rows keep Foreground null.
			if (isAlarm) Foreground = ResourceDescriptor.CreateFromBrushes(() => Brushes.Red);
		}
	}



	class AspectPresentation
	{
		public int Id { get; set; }
		public string Caption { get; set; }
		public bool IsChecked { get; set; }

		public AspectPresentation(int id, string caption, bool isChecked)
		{
			Id = id;
			Caption = caption;
			IsChecked = isChecked;
		}
	}
}
