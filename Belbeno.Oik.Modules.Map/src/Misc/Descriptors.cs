/*
 * Groups map resource descriptors into stroke, fill and shape-fill sets, each built by
 * ResourceDescriptor.Create from a lambda that names an ArKeys entry. Every property creates its
 * descriptor on first read, stores it in the matching nullable field and returns that stored
 * instance on later reads.
 */
using System.Linq.Expressions;

using AppBaseNs.Resources;

namespace Belbeno.Oik.Modules.Map.Misc
{
	internal static class StrokeDescriptors
	{
		private static ResourceDescriptor? _dark1;
		/// <summary>
		/// Reading Dark1 twice gives the same instance, because the second read finds _dark1
		/// already set and skips Create.
		/// </summary>
		public static ResourceDescriptor Dark1 => _dark1 ?? (_dark1 = ResourceDescriptor.Create(() => ArKeys.MapStrokeBrushDark1));

		private static ResourceDescriptor? _light1;
		public static ResourceDescriptor Light1 => _light1 ?? (_light1 = ResourceDescriptor.Create(() => ArKeys.MapStrokeBrushLight1));
	}

	internal static class FillDescriptors
	{
		private static ResourceDescriptor? _tmAnalog;
		/// <summary>
		/// TmAnalog and TmStatus point at different fill brush keys, so each keeps its own cached
		/// descriptor.
		/// </summary>
		public static ResourceDescriptor TmAnalog => _tmAnalog ?? (_tmAnalog = ResourceDescriptor.Create(() => ArKeys.MapFillBrush2));

		private static ResourceDescriptor? _tmStatus;
		public static ResourceDescriptor TmStatus => _tmStatus ?? (_tmStatus = ResourceDescriptor.Create(() => ArKeys.MapFillBrush4));
	}

	internal static class ShapeFillDescriptors
	{
		private static ResourceDescriptor? _regular;
		public static ResourceDescriptor Regular => _regular ?? (_regular = ResourceDescriptor.Create(() => ArKeys.MapShapeFill1));

		private static ResourceDescriptor? _highlight;
		public static ResourceDescriptor Highlight => _highlight ?? (_highlight = ResourceDescriptor.Create(() => ArKeys.MapHighlightShapeFill));
	}
}
