/*
 * Immutable name/value pair, built either from two strings or by copying Name and Value from a
 * TobBinding.
 */
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core;

namespace AppBaseNs.DataPresentation
{
	public class BindingNameValue
	{
		public string Name { get; }
		
		public string Value { get; }

		public BindingNameValue(string name, string value)
        {
            Name = name;
			Value = value;
        }
		
		public BindingNameValue(TobBinding binding)
        {
            Name = binding.Name;
			Value = binding.Value;
        }
	}
}
