/*
 * Mutable holder for a variable's Id and three boolean flags; the constructor sets only the Id, so
 * every flag starts false.
 */
using SkiaSharp;
using Svg.DataTypes;
using Svg.Pathing;
using Svg.Transforms;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.PortableExecutable;

namespace Belbeno.Oik.Modules.Scheme.SvgModel 
{
    public class Variable  
    {
        public string Id { get; set; }
        public bool IsOn { get; set; }
        public bool IsUnreliable { get; set; }
        public bool IsManuallySet { get; set; }

        public Variable(string id) 
        {
            Id = id;
        }
    }
}
