/*
 * Property grid entry for a System.Drawing.Color that a color editor reads and writes as a hex
 * string. Reading formats the stored color as #RRGGBBAA. Writing parses the string back into the
 * stored color and then notifies ColorStringValueChanged with the raw string.
 */
using System;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Models
{
    public class PropertyGridPropertyColor : PropertyGridProperty<System.Drawing.Color>
    {
        public PropertyGridPropertyColor(System.Drawing.Color value, string name, string modelName, string groupName, int order)
        {
            Initialize(value, name, modelName, groupName, order);
        }

        public Microsoft.AspNetCore.Components.EventCallback<string> ColorStringValueChanged { get; set; }

        public string ColorStringValue
        {
            get
            {
                // Alpha comes last, so opaque red reads as #FF0000FF.
                return $"#{InnerValue.R:X2}{InnerValue.G:X2}{InnerValue.B:X2}{InnerValue.A:X2}";
            }
            set
            {
                int a, r, g, b;
                r = Convert.ToInt32(value.Substring(1, 2), 16);
                g = Convert.ToInt32(value.Substring(3, 2), 16);
                b = Convert.ToInt32(value.Substring(5, 2), 16);
                // A length of 9 means '#' plus eight hex digits: "#FF000080" gives alpha 128,
                // while "#FF0000" falls back to 255.
                a = value.Length == 9 ? Convert.ToInt32(value[7..], 16) : 255;
                InnerValue = System.Drawing.Color.FromArgb(a, r, g, b);
                ColorStringValueChanged.InvokeAsync(value);
            }
        }
    }
}
