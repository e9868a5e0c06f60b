using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

/// <summary>
/// Выбирает шаблон данных для предоставления.
/// </summary>
public class ItemTemplateSelector : DataTemplateSelector
{
	/// <summary>
	/// Шаблон маркера-символа.
	/// </summary>
	public DataTemplate? PointCharTemplate { get; set; }

	/// <summary>
	/// Шаблон маркера-иконки.
	/// </summary>
	public DataTemplate? PointMarkerTemplate { get; set; }

	/// <summary>
	/// Шаблон виджета (режим свойств).
	/// </summary>
	public DataTemplate? PointWidgetTemplate { get; set; }

	/// <summary>
	/// Шаблон виджета (режим плагина).
	/// </summary>
	public DataTemplate? PointWidgetTemplate2 { get; set; }

	/// <summary>
	/// Шаблон текста.
	/// </summary>
	public DataTemplate? PointTextTemplate { get; set; }

	/// <summary>
	/// Шаблон атома-метки.
	/// </summary>
	public DataTemplate? PointTagTemplate { get; set; }

	/// <summary>
	/// Шаблон прямоугольника.
	/// </summary>
	public DataTemplate? RectangleTemplate { get; set; }

	/// <summary>
	/// Шаблон служебной точки на линии.
	/// </summary>
	public DataTemplate? ServicePointTemplate { get; set; }

	/// <summary>
	/// Шаблон точки привязки.
	/// </summary>
	public DataTemplate? AnchorPointTemplate { get; set; }

	/// <inheritdoc/>
	public override DataTemplate? SelectTemplate(object? item, DependencyObject? container)
	{
		switch (item)
		{
			case MapMarkerAtom marker:
				// A zero character means no glyph, so an icon marker is shown; any other value is
				// drawn as a character.
				return marker.Char == 0
					? PointMarkerTemplate
					: PointCharTemplate;
			case MapWidgetAtom widget:
				// Design mode shows the properties-mode widget template; otherwise the plugin-mode
				// template.
				return widget.Owner.Customization.IsDesignMode
					? PointWidgetTemplate
					: PointWidgetTemplate2;
			case MapTagAtom: // метка
				return PointTagTemplate;
			case MapTextAtom: // текст
				return PointTextTemplate;
			case MapTemplatedRectangleEntity: // прямоугольник (шаблонная сущность)
				return RectangleTemplate;
			case ServicePoint: // служебная точка на линии
				return ServicePointTemplate;
			case AnchorPoint: // точка привязки
				return AnchorPointTemplate;
			// Items of other types get no template from this selector.
			default:
				return null;
		}
	}
}
