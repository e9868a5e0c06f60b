/*
 * XmlWriter extensions that keep serialized XML compact and culture-neutral. Most write an
 * attribute or element only when the value is not null, empty or equal to a given default, so an
 * absent attribute means the default. Numbers are formatted with the invariant culture and
 * booleans are written as 1 or 0. One further helper reads a type's MEF export contract.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Xml;
using AppBaseNs.Interfaces;

namespace AppBaseNs.IO
{
	public static class Extensions
	{
		//==============
		public static void WriteAttributeStringIf(this XmlWriter writer, string name, string? value)
		{
			// Null and empty strings are both skipped, so this method cannot write an empty value.
			if(string.IsNullOrEmpty(value)) return;
			writer.WriteAttributeString(name, value);
		}
		//==============
		public static void WriteAttributeIfNotNaN(this XmlWriter writer, string name, double value)
		{
			// NaN is treated as unset and omitted; any other value, infinities included, is
			// written in invariant form.
			if(double.IsNaN(value)) return;
			writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
		//==============
		public static void WriteAttributeCharEntity(this XmlWriter writer, string name, char value)
		{
			// Writes the character as a hexadecimal character reference, for example a tab as
			// &#x9;, so it survives XML attribute-value normalization. XmlWriter rejects surrogate
			// characters here.
			writer.WriteStartAttribute(null, name, null);
			writer.WriteCharEntity(value);
			writer.WriteEndAttribute();
		}
		//==============
		public static void WriteElementStringIf(this XmlWriter writer, string name, string? value)
		{
			if(string.IsNullOrEmpty(value)) return;
			writer.WriteElementString(name, value);
		}
		//==============
		public static Type? TryGetContractType(this Type type)
		{
			// Returns null when the type has no ExportAttribute; an export without an explicit
			// contract type yields the type itself. Only the first attribute found is used.
			var attr = type.GetAttributes<ExportAttribute>(true).FirstOrDefault();
			if(attr == null) return null;
			return attr.ContractType ?? type;
		}
		//==============
		public static void WriteAttribute(this XmlWriter writer, string name, bool value)
		{
			// Booleans are written as 1 and 0, not True and False.
			writer.WriteAttributeString(name, value ? @"1" : @"0");
		}
		//----
		public static void WriteAttribute(this XmlWriter writer, string name, int value)
		{
			writer.WriteAttributeString(name, value.ToString());
		}
		//----
		public static void WriteAttribute<T>(this XmlWriter writer, string name, T value)
		{
			// A null value writes nothing; otherwise the value's ToString output is written
			// unchanged.
			if(ReferenceEquals(value, null)) return;
			writer.WriteAttributeString(name, value.ToString()!);
		}
		//==============
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, int value, int defaultValue = 0)
		{
			if(value == defaultValue) return;
			writer.WriteAttributeString(name, value.ToString());
		}
		//----
		public static void WriteAttributeIfNotEmpty(this XmlWriter writer, string name, string? value)
		{
			if(string.IsNullOrEmpty(value)) return;
			writer.WriteAttributeString(name, value);
		}
		//----
		public static void WriteAttributeIfNotDefault<T>(this XmlWriter writer, string name, T? value, Func<T, string>? toString = null)
		{
			if(ReferenceEquals(value, null)) return;
			// For a value type T this skips its default value, for example 0 for int.
			if(value!.Equals(default(T))) return;
			//-
			var underlyingType = Nullable.GetUnderlyingType(typeof(T));
			if(underlyingType != null)
			{
				var defaultValue = Activator.CreateInstance(underlyingType);
				if(value.Equals(defaultValue)) return;
			}
			writer.WriteAttributeString(name, toString == null ? value.ToString()! : toString(value));
		}
		//----
		public static void WriteAttributeIfNotDefault<T>(this XmlWriter writer, string name, T value, T defaultValue, Func<T, string>? toString = null)
		{
			// Matching uses the value's own Equals, so a reference-type default is matched by
			// value where Equals is overridden.
			if(ReferenceEquals(value, null) || value.Equals(defaultValue)) return;
			writer.WriteAttributeString(name, toString == null ? value.ToString()! : toString(value));
		}
		//----
		public static void WriteAttributeIfNotDefault<T>(this XmlWriter writer, string name, T value, T defaultValue1, T defaultValue2)
		{
			if(ReferenceEquals(value, null) || value.Equals(defaultValue1) || value.Equals(defaultValue2)) return;
			writer.WriteAttributeString(name, value.ToString()!);
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, string? value)
		{
			if(string.IsNullOrEmpty(value)) return;
			writer.WriteAttributeString(name, value);
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, string? value, string defaultValue)
		{
			// Unlike the one-argument overload, this writes an empty string unless it equals
			// defaultValue; the comparison is ordinal and case-sensitive.
			if(value == null || value.Equals(defaultValue)) return;
			writer.WriteAttributeString(name, value);
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, double value)
		{
			// double.Equals counts -0.0 as equal to 0.0, so negative zero is omitted too.
			if(value.Equals(0.0)) return;
			writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, double value, double defaultValue)
		{
			// double.Equals treats NaN as equal to NaN, so passing NaN as the default omits NaN
			// values, which an == test would not.
			if(value.Equals(defaultValue)) return;
			writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, double value, double defaultValue1, double defaultValue2)
		{
			if(value.Equals(defaultValue1) || value.Equals(defaultValue2)) return;
			writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, float value)
		{
			// The float overloads follow the same Equals rules as the double ones, including NaN
			// and negative zero.
			if(value.Equals(0f)) return;
			writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, float value, float defaultValue)
		{
			if(value.Equals(defaultValue)) return;
			writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, float value, float defaultValue1, float defaultValue2)
		{
			if(value.Equals(defaultValue1) || value.Equals(defaultValue2)) return;
			writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, bool value)
		{
			// The default is false, so only true is written, as 1.
			writer.WriteAttributeIfNotDefault(name, value, false);
		}
		//----
		public static void WriteAttributeIfNotDefault(this XmlWriter writer, string name, bool value, bool defaultValue)
		{
			if(value.Equals(defaultValue)) return;
			// With defaultValue true, only false is written, as 0.
			writer.WriteAttributeString(name, value ? @"1" : @"0");
		}
		//==============
	}
}
