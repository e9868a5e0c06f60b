/*
 * Shows an object's simple-typed public properties as editable rows in a Telerik grid and writes
 * edits back to the object by reflection. When no row list is given, OnParametersSetAsync builds
 * one from the model's bool, int, short, string and DateTime values, disabling read-only
 * properties and marking XmlArray ones multiline. Each edit passes through OnValueChanged into a
 * typed EditableProperty setter that sets IsDirty, and SaveProperties later copies dirty rows to
 * the model. With WriteThrough every edit saves at once; otherwise switching model or list while
 * edits are pending asks whether to save them to the previous model.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;
using BlazorPro.BlazorSize;
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components;

public partial class PropertyGrid : ComponentBase
{
	private TelerikGrid<EditableProperty> GridRef = default!;
	/// <summary>
	/// References from the previous parameter set, compared by reference to detect a switch and
	/// used as the target for pending edits.
	/// </summary>
	private object? lastPropsList;
	private object? lastModel;
	[Inject] public IJsInterop JsInterop { get; set; } = default!;
	[Inject] private IStringLocalizer<PropertyGrid> i_L10n { get; set; } = default!;
	[Parameter]
	public List<EditableProperty>? PropsList { get; set; } = null;
	[Parameter]
	public object? Model { get; set; }
	[Parameter]
	public EventCallback OnModelChanged { get; set; }
	[Parameter]
	public bool WriteThrough { get; set; } = false;
	[Parameter]
	public string Size { get; set; } = "sm";
	/// <summary>
	/// True while an edit is pending and not yet saved.
	/// </summary>
	private bool SubmitEnabled = false;
	public IEnumerable<EditableProperty> SelectedProperties { get; set; } = Enumerable.Empty<EditableProperty>();
	[CascadingParameter]
	public DialogFactory Dialogs { get; set; } = default!;
	/// <summary>
	/// The branch is chosen by the runtime type of the row's current Value, not of new_value, so
	/// the cast expects new_value to box that same type.
	/// </summary>
	private void OnValueChanged(object? new_value, EditableProperty prop)
	{
		switch (prop.Value)
		{
			case bool:
				prop.BoolValue = (bool?)new_value;
				break;
			case string:
				prop.StringValue = (string?)new_value;
				break;
			case int:
				prop.IntValue = (int?)new_value;
				break;
			case short:
				prop.ShortValue = (short?)new_value;
				break;
			case DateTime:
				// A cleared date is stored as null, and later edits fall to the default branch,
				// which stores the value as given. DateTimeValue turns MinValue back into
				// null for the picker.
				if (new_value is null)
					prop.DateTimeValue = null;
				else
					prop.DateTimeValue = (DateTime?)new_value;
				break;
			// Types without a typed setter, and rows whose Value is already null, store new_value
			// as given.
			default:
				prop.Value = new_value;
				prop.IsDirty = true;
				break;
		}
		if (WriteThrough)
			OnSubmit();
		else
			SubmitEnabled = true;
	}
	private void RowContextMenuHandler(GridRowClickEventArgs args)
	{
		if (args.Item is EditableProperty prop)
		{
			// The right-clicked row replaces any earlier selection.
			SelectedProperties = new List<EditableProperty> { prop };
		}
	}

	/// <summary>
	/// Rows are matched to public properties by exact, case-sensitive name; unmatched rows are
	/// skipped, and IsDirty is not reset, so a row is written again on every later save.
	/// </summary>
	private void SaveProperties(object? _Model, List<EditableProperty>? _PropsList)
	{
		if (_Model != null && _PropsList != null)
		{
			foreach (var src_prop in _PropsList)
			{
				if (src_prop.IsDirty)
				{
					PropertyInfo? p = null;
					if ((p = _Model.GetType().GetProperties().ToList().Find(p => p.Name.Equals(src_prop.Name))) != null)
						p.SetValue(_Model, src_prop.Value);
				}
			}
		}
	}

	private async void OnSubmit()
	{
		// Saving happens before the parent is notified, so the callback sees the updated model.
		SaveProperties(Model, PropsList);
		SubmitEnabled = false;
		await OnModelChanged.InvokeAsync().ConfigureAwait(false);
	}

	protected override async Task OnParametersSetAsync()
	{
		// A new list with identical content still counts as a change.
		if (PropsList != lastPropsList || Model != lastModel)
		{
			if (SubmitEnabled)
			{
				var confirmed = await Dialogs.ConfirmAsync(i_L10n["confirm_question"], i_L10n["confirm_title"]).ConfigureAwait(false);
				if (confirmed)
				{
					// Pending edits go to lastModel, the object they were made against, not the
					// incoming Model.
					SaveProperties(lastModel, lastPropsList as List<EditableProperty>);
					SubmitEnabled = false;
					await InvokeAsync(OnModelChanged.InvokeAsync).ConfigureAwait(false);
				}
			}
			// Also cleared when the save is declined, so those edits are dropped.
			SubmitEnabled = false;
			if (PropsList == null && Model != null)
			{
				PropsList = new List<EditableProperty>();
				var props = Model.GetType().GetProperties();
				foreach (var p in props)
				{
					object? val = p.GetValue(Model);
					// The test uses the runtime value, so a property holding null is included only
					// when declared as DateTime?; a null string property gets no row.
					if (val is bool or int or short or string or DateTime)
						PropsList.Add(new EditableProperty
						{
							Name = p.Name,
							DisplayName = i_L10n[p.Name],
							Value = p.GetValue(Model)
						});
					else if (p.PropertyType == typeof(Nullable<DateTime>))
					{
						PropsList.Add(new EditableProperty
						{
							Name = p.Name,
							DisplayName = i_L10n[p.Name],
							Value = p.GetValue(Model)
						});
					}
					// Attributes act only if the last added row is this property's, so they have
					// no effect on skipped properties.
					foreach (var a in p.CustomAttributes)
					{
						if (a.AttributeType == typeof(System.ComponentModel.ReadOnlyAttribute))
						{
							var argval = (bool?)a.ConstructorArguments[0].Value;
							if (argval == true && PropsList.LastOrDefault()?.Name == p.Name)
								PropsList.Last().Enabled = false;
						}
						if (a.AttributeType == typeof(XmlArrayAttribute) && PropsList.LastOrDefault()?.Name == p.Name)
						{
							PropsList.Last().MultilineString = true;
						}
					}
				}
			}
			if (PropsList is not null)
				foreach (var p in PropsList)
				{
					// Holds the short runtime type name, e.g. "Int32"; rows with a null Value get
					// none.
					if (p.ValueType == null && p.Value is not null)
						p.ValueType = p.Value.GetType().Name;
				}
			lastPropsList = PropsList;
			lastModel = Model;
		}
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// Runs after every render, not only the first.
		await JsInterop.SpellcheckOff();
	}
}

/// <summary>
/// One grid row; the typed properties read Value as one type, returning null when it holds another,
/// and each setter marks the row dirty.
/// </summary>
public class EditableProperty
{
	public string Name { get; set; } = string.Empty;
	public string DisplayName { get; set; } = default!;
	public bool Enabled { get; set; } = true;
	public bool Visible { get; set; } = true;
	public bool IsDirty { get; set; } = false;
	public bool MultilineString { get; set; }

	public string? ValueType { get; set; }
	public object? Value { get; set; }
	public bool? BoolValue
	{
		get => Value as bool?;
		set
		{
			Value = value;
			IsDirty = true;
		}
	}
	public short? ShortValue
	{
		get => Value as short?;
		set
		{
			Value = value;
			IsDirty = true;
		}
	}
	public int? IntValue
	{
		get => Value as int?;
		set
		{
			Value = value;
			IsDirty = true;
		}
	}
	public float? FloatValue
	{
		get => Value as float?;
		set
		{
			Value = value;
			IsDirty = true;
		}
	}
	public string? StringValue
	{
		get => Value as string;
		set
		{
			// A cleared string is stored as an empty string, not null.
			Value = value ?? string.Empty;
			IsDirty = true;
		}
	}
	public DateTime? DateTimeValue
	{
		get => Value as DateTime? == DateTime.MinValue ? null : Value as DateTime?;
		set
		{
			Value = value;
			IsDirty = true;
		}
	}
	/// <summary>
	/// Defaults span the whole int range.
	/// </summary>
	public int MinValue { get; set; } = int.MinValue;
	public int MaxValue { get; set; } = int.MaxValue;
	public bool ComboAllowCustom { get; set; } = false;
	public IEnumerable<EditablePropertyComboItem>? ComboData { get; set; }
}

public class EditablePropertyComboItem
{
	public object? Value { get; set; }
	public string? Text { get; set; }
}
