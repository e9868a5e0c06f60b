using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Belbeno.Oik.Modules.Map.DataServices;

namespace Belbeno.Oik.Modules.Map.Documents.Common {
	/// <summary>
	/// values[0] is the zoom level as int and values[1] the MapPointAtom. Any other count or atom
	/// type returns UnsetValue.
	/// </summary>
	public class ZoomLevelToFontSizeConverter : IMultiValueConverter {
		#region IValueConverter members

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			if (values.Length != 2) {
				return DependencyProperty.UnsetValue;
			}
			var atom = values[1] as MapPointAtom;
			if (atom == null) {
				return DependencyProperty.UnsetValue;
			}
			// A direct cast, so a non-int zoom value throws here.
			int zoomLevel = (int) values[0];
			// Текстовые метки всегда с базовым размером шрифта. Если шрифт не задан (NaN) устанавливаем 12,
			// как по умолчанию. Если задано значение атома, считаем что там сформированы абсолютные значения с
			// учетом всех возможных коэффициентов.
			var baseFontSize = atom.FontSize;
			if (double.IsNaN(baseFontSize)) {
				baseFontSize = 12;
			}
			// Расчет фактического значения будет происходить только в случае, если выбран метод скалирования
			// шрифтов и задан базовый зум. Базовый зум NaN означает, что метод пропорции не отсчитываемый,
			// поэтому будет использован базовый размер шрифта, то есть как есть.
			// Также метод пропорции корректируется коэффициентом, задающем максимальное и минимальное скалирование.
			// Диапазон допустимых значений коэффициентов масштабирования не ограничен по значениям, которые может задать пользователь, но основному
			// мы ожидаем, что это будут числа из диапазона (0, 5]
			if (atom.ScaleMethod == ScaleMethod.FontSize && !double.IsNaN(atom.BaseZoomLevel)) {
				// For example, zoom 14 with base 10 gives 1.4. With MaxScale 1.2 it becomes 1.2,
				// and a base font of 12 then gives 14.4.
				var scale = ((double) zoomLevel)/atom.BaseZoomLevel;
				if (scale > atom.MaxScale && !double.IsNaN(atom.MaxScale)) {
					scale = atom.MaxScale;
				}
				// The min clamp is applied after the max clamp, so when MinScale is above
				// MaxScale, MinScale wins.
				if (scale < atom.MinScale && !double.IsNaN(atom.MinScale)) {
					scale = atom.MinScale;
				}
				baseFontSize *= scale;
			}
			return baseFontSize;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}

		#endregion
	}
}
