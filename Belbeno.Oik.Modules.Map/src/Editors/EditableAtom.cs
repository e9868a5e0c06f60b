/*
 * Holds an editable copy of one map point atom for a dialog and builds a new atom from it.
 * Configure first sets defaults and then, when SourceAtom is given, copies its values in,
 * converting zoom levels through the host and turning scale fractions into percents. Every edited
 * value lives in one EditableData struct, so SaveToBackup and RestoreFromBackup are plain value
 * copies. CreateResult picks the atom subclass from ItemType and writes the shared fields back
 * through WriteGeneralDataToTarget. A widget is kept both as an XML string and as an instance that
 * is built lazily.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Utils;
using Serilog.Events;
using Telerik.Windows.Controls.Map;
using Telerik.Windows.Data;
using MapUtil = Belbeno.Oik.Modules.Map.Misc.MapUtil;

namespace Belbeno.Oik.Modules.Map.Editors
{
	[SuppressMessage("ReSharper", "RedundantCast")]
	internal class EditableAtom : AppBaseNs.DataPresentation.EditableModel, IComparable, IComparable<EditableAtom>, Model.IZScreenData
	{
		#region Types
		public enum InnerType
		{
			[Browsable(false)]
			None = 0,
			[Description("Телепараметр (первый в списке)")]
			[Display(ShortName = "Телепараметр", Order = 1)]
			FirstTag = 1,
			[Description("Значок по умолчанию")]
			[Display(ShortName = "Значок", Order = 2)]
			DefaultGlyph = 2,
			[Description("Значок")]
			[Display(ShortName = "Значок", Order = 3)]
			CustomGlyph = 3,
			[Description("Текст")]
			[Display(ShortName = "Текст", Order = 4)]
			Text = 4,
			[Description("Виджет")]
			[Display(ShortName = "Виджет", Order = 5)]
			Widget = 5,
		}

		public enum InnerHorizontalSpot
		{
			[Description("Середина")]
			[Display(Order = 1)]
			Center = (int)HorizontalAlignment.Center,
			[Description("Левая сторона")]
			[Display(Order = 2)]
			Left = (int)HorizontalAlignment.Left,
			[Description("Правая сторона")]
			[Display(Order = 3)]
			Right = (int)HorizontalAlignment.Right,
		}

		public enum InnerVerticalSpot
		{
			[Description("Середина")]
			[Display(Order = 1)]
			Center = (int)VerticalAlignment.Center,
			[Description("Верхняя сторона")]
			[Display(Order = 2)]
			Left = (int)VerticalAlignment.Top,
			[Description("Нижняя сторона")]
			[Display(Order = 3)]
			Right = (int)VerticalAlignment.Bottom,
		}


		/// <summary>
		/// A struct, so assigning it copies every field at once; reference-typed members such as
		/// FontFamily and Text still point at the same objects after the copy.
		/// </summary>
		private struct EditableData
		{
			internal InnerType ItemType;
			internal int ZoomMin;
			internal int ZoomMax;
			internal int ZIndex;
			internal ScaleMethod ScaleMethod;
			internal int BaseZoomLevel;
			internal int MinScaleInPercent;
			internal char Glyph;
			internal ResourceDescriptor Stroke;
			internal ResourceDescriptor Fill;
			internal double? FontSize;
			internal FontFamily FontFamily;
			internal string Text;
			internal int SpotId;
			internal string WidgetAsXmlString;
		}
		#endregion


		private readonly IMapDesignerInternal _hostServices;

		// Непосредственные данные - для редактирования
		private EditableData _data;

		private EditableData _backupData;

		// Виджет и его Xml-состояние берём из соответствующих полей
		private IWidget _widget;


		public MapPointAtom SourceAtom { get; }


		public ICommand RemoveCommand { get; set; }

		public ICommand EditCommand { get; set; }


		/// <summary>
		/// Calls Refresh instead of one notification because ItemTypes, ItemInfo,
		/// FontSizeEmptyContent, ItemTypeAsInteger and the ItemTypeIs flags are all derived from
		/// this value.
		/// </summary>
		public InnerType ItemType
		{
			get => _data.ItemType;
			set
			{
				if (_data.ItemType == value)
					return;

				_data.ItemType = value;
				Refresh();
			}
		}

		/// <summary>
		/// ZoomInfo is built from ZoomMin and ZoomMax, so it is notified here and in the ZoomMax
		/// setter.
		/// </summary>
		public int ZoomMin
		{
			get => _data.ZoomMin;
			set
			{
				if (_data.ZoomMin == value)
					return;

				_data.ZoomMin = value;
				NotifyOfPropertyChange("ZoomMin");
				NotifyOfPropertyChange(() => ZoomInfo);
			}
		}

		public int ZoomMax
		{
			get => _data.ZoomMax;
			set
			{
				if (_data.ZoomMax == value)
					return;

				_data.ZoomMax = value;
				NotifyOfPropertyChange("ZoomMax");
				NotifyOfPropertyChange(() => ZoomInfo);
			}
		}

		[Display(Name = "Z-координата")]
		public int ZIndex
		{
			get => _data.ZIndex;
			set => SetPropertyValue(ref _data.ZIndex, value);
		}

		public ScaleMethod ScaleMethod
		{
			get => _data.ScaleMethod;
			// IsScaleDataVisible is a plain auto-property that raises no notification of its own,
			// so the setter recalculates it and notifies it explicitly.
			set
			{
				if (value == _data.ScaleMethod)
					return;

				_data.ScaleMethod = value;
				IsScaleDataVisible = CalculateScaleDataVisible();
				NotifyOfPropertyChange("ScaleMethod");
				NotifyOfPropertyChange(() => IsScaleDataVisible);
			}
		}

		public int BaseZoomLevel
		{
			get => _data.BaseZoomLevel;
			set => SetPropertyValue(ref _data.BaseZoomLevel, value);
		}

		public int MinScaleInPercent
		{
			get => _data.MinScaleInPercent;
			set => SetPropertyValue(ref _data.MinScaleInPercent, value);
		}

		public char Glyph
		{
			get => _data.Glyph;
			set => SetPropertyValue(ref _data.Glyph, value);
		}

		public ResourceDescriptor Stroke
		{
			get => _data.Stroke;
			set => SetPropertyValue(ref _data.Stroke, value);
		}

		public ResourceDescriptor Fill
		{
			get => _data.Fill;
			set => SetPropertyValue(ref _data.Fill, value);
		}

		public double? FontSize
		{
			get => _data.FontSize;
			set => SetPropertyValue(ref _data.FontSize, value);
		}

		public FontFamily FontFamily
		{
			get => _data.FontFamily;
			set => SetPropertyValue(ref _data.FontFamily, value);
		}

		public string Text
		{
			get => _data.Text;
			set => SetPropertyValue(ref _data.Text, value);
		}

		public int SpotId
		{
			get => _data.SpotId;
			set => SetPropertyValue(ref _data.SpotId, value);
		}

		public string WidgetAsXmlString
		{
			get => _data.WidgetAsXmlString;
			set => SetPropertyValue(ref _data.WidgetAsXmlString, value);
		}

		public IEnumerable<EnumMemberViewModel> ItemTypes => GetItemTypes();

		/// <summary>
		/// The list depends on the current ItemType and is rebuilt on every read: a widget atom
		/// sees only Widget, and any other atom sees every member except Widget.
		/// </summary>
		private IEnumerable<EnumMemberViewModel> GetItemTypes()
		{
			var members = EnumDataSource.FromType<InnerType>();
			if (ItemType == InnerType.Widget)
			{
				// тип предмета назначается один раз при создании
				return members.Where(enumMember => (InnerType) enumMember.Value == InnerType.Widget);
			}

			// удаляем из списка нестандартные инструменты-специализации
			return members.Where(enumMember => (InnerType)enumMember.Value != InnerType.Widget);
		}

		public IEnumerable<EnumMemberViewModel> ScaleMethods => EnumDataSource.FromType<ScaleMethod>();

		public IEnumerable<BoxSpot> Spots => MapUtil.GetBoxSpots();

		public IEnumerable<char> GlyphCollection => _hostServices.GetGlyphCollection();

		public IEnumerable<ResourceDescriptorEx> StrokeCollection => _hostServices.GetResourceDescriptorCollection(typeof(Brush), Model.MapResourcePurpose.StrokeBrush);

		public IEnumerable<ResourceDescriptorEx> FillCollection => _hostServices.GetResourceDescriptorCollection(typeof(Brush), Model.MapResourcePurpose.FillBrush);

		/// <summary>
		/// Glyph types get 32 and every other type gets 16. The invariant culture gives text such
		/// as "по умолчанию = 32".
		/// </summary>
		public string FontSizeEmptyContent
		{
			get
			{
				var s = "по умолчанию = ";
				switch (ItemType)
				{
					case InnerType.DefaultGlyph:
					case InnerType.CustomGlyph:
						s += 32.0.ToString(CultureInfo.InvariantCulture);
						break;
					default:
						s += 16.0.ToString(CultureInfo.InvariantCulture);
						break;
				}

				return s;
			}
		}

		#region Display props
		[Display(Name = "Тип элемента")]
		public string ItemInfo => ItemType.GetField()?.Description();

		[Display(Name = "Масштаб карты")]
		public string ZoomInfo => $"{ZoomMin} - {ZoomMax}";

		public int HostZoomMin => _hostServices.MinZoomLevel;

		public int HostZoomMax => _hostServices.MaxZoomLevel;

		public int ItemTypeAsInteger => (int)_data.ItemType;

		public bool ItemTypeIsText => _data.ItemType == InnerType.Text;

		public bool ItemTypeIsCustomGlyph => _data.ItemType == InnerType.CustomGlyph;

		public bool ItemTypeIsWidget => _data.ItemType == InnerType.Widget;

		public bool IsScaleDataVisible { get; set; }

		public object StrokeScreen { get; set; }

		public object FillScreen { get; set; }
		#endregion


		public override string EntityName => "Подэлемент";


		protected override Type LocateEditorInterfaceType()
		{
			return typeof(IAtomEditor);
		}

		public EditableAtom(IMapDesignerInternal hostServices, MapPointAtom sourceAtom)
		{
			_hostServices = hostServices;
			SourceAtom = sourceAtom;
		}


		protected override void InitDialogOptions()
		{
			DialogOptions = new DialogOptions(DialogHeaderType.AsEditableEntity)
			{
				CloseWhenEscape = false,
				CloseWhenEnter = false,
			};
		}

		/// <summary>
		/// Notifications are switched off during bulk setup, and the finally block turns them back
		/// on even if copying the source throws. The defaults cover the host's full zoom range with
		/// no scaling and a 50% minimum scale; values from SourceAtom then overwrite them, and with
		/// no source the atom stays a DefaultGlyph.
		/// </summary>
		public void Configure()
		{
			IsNotifying = false;
			try
			{
				_data.ItemType = InnerType.DefaultGlyph;
				_data.ZoomMin = HostZoomMin;
				_data.ZoomMax = HostZoomMax;

				// По умолчанию Z-координата высокая, поверх обычных изображений
				_data.ZIndex = 100;
				_data.ScaleMethod = ScaleMethod.None;
				_data.BaseZoomLevel = HostZoomMax;
				_data.MinScaleInPercent = 50;

				if (SourceAtom != null)
				{
					WriteEditableData(SourceAtom);
				}

				IsScaleDataVisible = CalculateScaleDataVisible();
			}
			finally
			{
				IsNotifying = true;
			}
		}

		/// <summary>
		/// Converts the atom's stored zoom values into the item zoom levels used by the editor, and
		/// MinScale into a percent, so 0.5 gives 50. A NaN font size becomes null, meaning the
		/// default from FontSizeEmptyContent.
		/// </summary>
		private void WriteEditableData(MapPointAtom sample)
		{
			var hostServices = _hostServices;
			var zoomRange = sample.ZoomRange;
			ZoomMin = hostServices.ToItemZoomMin(zoomRange.Min);
			ZoomMax = _hostServices.ToItemZoomMax(sample.ZoomRange.Max);
			ZIndex = sample.ZIndex;
			ScaleMethod = sample.ScaleMethod;
			BaseZoomLevel = _hostServices.ToItemZoomMax(sample.BaseZoomLevel);
			MinScaleInPercent = ConvertUtils.ToInt(sample.MinScale * 100, 100);

			FontSize = double.IsNaN(sample.PersistentFontSize) ? (double?)null : sample.PersistentFontSize;
			Stroke = sample.PersistentStroke;
			Fill = sample.PersistentFill;

			// Packs both alignments into one id; WriteGeneralDataToTarget unpacks it with
			// BoxSpot.ToHorizontalAlignment and ToVerticalAlignment.
			SpotId = BoxSpot.GenerateId(sample.HorizontalAlignment, sample.VerticalAlignment);

			if (sample is MapWidgetAtom widget)
			{
				ItemType = InnerType.Widget;
				WidgetAsXmlString = widget.SerializeWidgetToXmlString();
			}
			else if (sample is MapTagAtom tag)
			{
				ItemType = InnerType.FirstTag;
				FontFamily = tag.FontFamily;
			}
			else if (sample is MapTextAtom text)
			{
				ItemType = InnerType.Text;
				Text = text.Text;
				FontFamily = text.FontFamily;
			}
			else if (sample is MapMarkerAtom glyph)
			{
				Glyph = glyph.Char;
				// A '\0' char marks the default glyph, the same value CreateResult writes for
				// DefaultGlyph.
				ItemType = Glyph == '\0' ? InnerType.DefaultGlyph : InnerType.CustomGlyph;
			}
		}

		private bool CalculateScaleDataVisible()
		{
			return ScaleMethod != ScaleMethod.None;
		}


		#region Реализация EditableModel
		/// <summary>
		/// The snapshot covers only _data; the cached _widget instance is left out.
		/// </summary>
		public override void SaveToBackup()
		{
			_backupData = _data;
		}

		/// <summary>
		/// Writes the field directly, bypassing the setters, so Refresh is what tells bindings that
		/// every value changed.
		/// </summary>
		public override void RestoreFromBackup()
		{
			_data = _backupData;
			Refresh();
		}

		/// <summary>
		/// A missing type is reported by throwing rather than by returning false.
		/// </summary>
		public override bool OnOk(IEditorDocument editor)
		{
			if (ItemType == InnerType.None)
				throw new BelbenoException("не выбран тип");

			return true;
		}
		#endregion


		/// <summary>
		/// Always builds a new atom of the kind chosen by ItemType instead of changing SourceAtom,
		/// and returns null for None.
		/// </summary>
		public MapPointAtom CreateResult(MapPointEntity entity)
		{
			switch (ItemType)
			{
					case InnerType.Text:
						var textResult = new MapTextAtom(entity);
						WriteGeneralDataToTarget(textResult);
						textResult.Text = Text;
						textResult.FontFamily = FontFamily;
						return textResult;

					case InnerType.CustomGlyph:
						var glyphResult = new MapMarkerAtom(entity);
						WriteGeneralDataToTarget(glyphResult);
						glyphResult.Char = Glyph;
						return glyphResult;

					case InnerType.DefaultGlyph:
						var defaultGlyphResult = new MapMarkerAtom(entity);
						WriteGeneralDataToTarget(defaultGlyphResult);
						defaultGlyphResult.Char = '\0';
						return defaultGlyphResult;

					case InnerType.FirstTag:
						var tagResult = new MapTagAtom(entity);
						WriteGeneralDataToTarget(tagResult);
						tagResult.FontFamily = FontFamily;
						return tagResult;

					case InnerType.Widget:
						var widgetResult = new MapWidgetAtom(entity);
						WriteGeneralDataToTarget(widgetResult);
						// A live instance from the editor wins over the stored XML, so it is
						// serialized back first. If neither is present, the widget atom is
						// returned with no widget set.
						if (_widget != null)
						{
							// Редактор выдаёт нам экземпляр виджета, который мы должны хранить как Xml-строку
							WidgetAsXmlString = MapWidgetAtom.SerializeWidgetToXmlString(_widget);
						}

						if (!string.IsNullOrEmpty(WidgetAsXmlString))
						{
							widgetResult.SetWidgetFromXmlString(WidgetAsXmlString);
						}

						return widgetResult;
			}

			return null;
		}

		/// <summary>
		/// Builds the instance only once and caches it; a later change to WidgetAsXmlString does
		/// not rebuild it. Returns null when there is no XML.
		/// </summary>
		public IWidget TryEnsureWidget()
		{
			if (_widget == null && !string.IsNullOrEmpty(_data.WidgetAsXmlString))
			{
				_widget = MapWidgetAtom.BuildWidgetFromXmlString(_data.WidgetAsXmlString, System.Xml.Linq.LoadOptions.None);
			}

			return _widget;
		}

		/// <summary>
		/// Scale fields are first reset to NaN, so an atom with no scaling carries NaN, and
		/// MaxScale is NaN in every case.
		/// </summary>
		private void WriteGeneralDataToTarget(MapPointAtom target)
		{
			target.BaseZoomLevel = double.NaN;
			target.MinScale = double.NaN;
			target.MaxScale = double.NaN;

			target.ZoomRange = _hostServices.ToItemZoomRange(ZoomMin, ZoomMax);
			target.ZIndex = ZIndex;
			target.ScaleMethod = ScaleMethod;

			if (ScaleMethod != ScaleMethod.None)
			{
				target.BaseZoomLevel = _hostServices.CoerceItemZoom(BaseZoomLevel);
				// Turns the percent back into a fraction, so 50 gives 0.5; the base zoom is passed
				// through the host's CoerceItemZoom.
				target.MinScale = MinScaleInPercent * 0.01f;
			}

			// A null font size is stored as NaN, the reverse of what WriteEditableData does.
			target.PersistentFontSize = FontSize ?? double.NaN;

			target.PersistentStroke = Stroke;
			target.PersistentFill = Fill;

			target.HorizontalAlignment = BoxSpot.ToHorizontalAlignment(SpotId);
			target.VerticalAlignment = BoxSpot.ToVerticalAlignment(SpotId);
		}

		#region Реализация интерфейса IComparable
		/// <summary>
		/// An object that is not an EditableAtom compares as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			return obj is EditableAtom other ? CompareTo(other) : 0;
		}

		/// <summary>
		/// Sorts by ZoomMin, then ZoomMax, then ZIndex; for example (5, 10, 100) sorts before (5,
		/// 12, 0).
		/// </summary>
		public int CompareTo(EditableAtom other)
		{
			var result = ZoomMin.CompareTo(other.ZoomMin);

			if (result != 0)
				return result;

			result = ZoomMax.CompareTo(other.ZoomMax);
			if (result != 0)
				return result;

			return ZIndex.CompareTo(other.ZIndex);
		}
		#endregion
	}
}
