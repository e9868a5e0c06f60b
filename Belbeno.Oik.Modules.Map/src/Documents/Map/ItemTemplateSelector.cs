/*
 * Picks the data template for each map item from its runtime type. Marker, widget, tag and text
 * atoms each map to one of the five template properties, and anything else falls back to the base
 * selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Выбиратор шаблонов.
    /// </summary>
    public class ItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Шаблон Символ.
        /// </summary>
        public DataTemplate PointCharTemplate { get; set; }

        /// <summary>
        /// Шаблон Маркер.
        /// </summary>
        public DataTemplate PointMarkerTemplate { get; set; }

        /// <summary>
        /// Шаблон Виджет.
        /// </summary>
        public DataTemplate PointWidgetTemplate { get; set; }

        /// <summary>
        /// Шаблон Текст.
        /// </summary>
        public DataTemplate PointTextTemplate { get; set; }

        /// <summary>
        /// Шаблон Тег.
        /// </summary>
        public DataTemplate PointTagTemplate { get; set; }

        /// <summary>
        /// Выбор шаблона.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                // A marker whose Char is anything but (char)0 uses the character template; a Char
                // of (char)0 selects the plain marker template.
                case MapMarkerAtom marker:
                    return marker.Char != (char)0 ? PointCharTemplate : PointMarkerTemplate;

                case MapWidgetAtom _:
                    return PointWidgetTemplate;

                case MapTagAtom _:
                    return PointTagTemplate;

                case MapTextAtom _:
                    return PointTextTemplate;

                // Other items, including null, go to the base DataTemplateSelector, which returns
                // null.
                default:
                    return base.SelectTemplate(item, container);
            }
        }
    }
}
