using System.Windows;

namespace AppBaseNs.Interfaces
{
    /// <summary>Reads WPF values from the text the documents save.</summary>
    public static class WpfUtils
    {
        /// <summary>A thickness as Thickness.ToString writes it ("1,2,3,4"; one or two values also do).</summary>
        public static Thickness ParseThickness(string value) => (Thickness)new ThicknessConverter().ConvertFromInvariantString(value);
    }
}
