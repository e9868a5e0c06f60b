/*
 * A resource dictionary that merges in ArInstance.Dictionary when constructed, so its resources
 * come from there.
 */
using System.Windows;

namespace AppBaseNs.Resources;

public sealed class ArDictionary : ResourceDictionary
{
	public ArDictionary()
	{
		MergedDictionaries.Add(ArInstance.Dictionary);
	}
}
