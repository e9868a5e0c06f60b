/*
 * Declares indexed access to WPF resource dictionaries and integer constants for two kinds of
 * resource descriptor.
 */
using System.Collections.Generic;
using System.Windows;

namespace AppBaseNs.Resources
{
	public interface IContextResourceManager
	{
		int Count { get; }

		int GetValidIndex(int index);

		ResourceDictionary TryGetDictionary(int index);

		IEnumerable<KeyValuePair<int, string>> GetNames(bool withNull);
	}

	/// <summary>
	/// The kinds are plain int constants rather than an enum, so they compare directly with integer
	/// values.
	/// </summary>
	public static class ResourceDescriptorTypes
	{
		public const int AppResource = 1;
		public const int KnownColorBrush = 2;
	}
}
