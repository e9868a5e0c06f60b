/*
 * Builds an SVG icon from an embedded resource of the executing assembly, found by a name ending
 * in Resources.Icons.<iconName>.svg. The constructor parses the resource as XML and takes the root
 * svg element's viewBox and inner markup. It stores them in the properties that icon consumers
 * read. A missing resource, a root that is not svg, or a parse error leaves the defaults in place,
 * so the icon falls back to the built-in markup on a 512 by 512 view box.
 */
using System.Reflection;
using System.Xml;
using Belbeno.Oik.Webadmin.Interfaces;
using Telerik.SvgIcons;

namespace Belbeno.Oik.Webadmin.Models
{
    public class BelbenoSvgIcon : IBelbenoSvgIcon, ISvgIcon
    {
        private const string IconsResourcePath = @"Resources.Icons";

        public BelbenoSvgIcon()
        {
        }

        public BelbenoSvgIcon(string iconName)
        {
            Name = iconName;
            var assembly = Assembly.GetExecutingAssembly();
            // EndsWith matches the resource suffix whatever namespace prefix the assembly adds;
            // two matching names make SingleOrDefault throw, and this runs outside the try block.
            var resourceStreamName = assembly.GetManifestResourceNames()
                .SingleOrDefault(x => x.EndsWith($"{IconsResourcePath}.{iconName}.svg"));
            if (resourceStreamName == null) return;
            using var stream = assembly.GetManifestResourceStream(resourceStreamName);
            if (stream == null) return;
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(stream);
                // The root element is taken as the document's last child, since an XML declaration
                // or comment can come before it.
                var svgNode = xmlDocument.LastChild;
                if (svgNode == null || svgNode.Name != "svg") return;
                if (svgNode.Attributes?.GetNamedItem("viewBox") is XmlAttribute viewBoxAttribute)
                {
                    ViewBox = viewBoxAttribute.Value;
                    // For viewBox "0 0 24 24" the split gives four entries, so Width and Height
                    // become "24"; fewer than four entries throw into the catch after ViewBox was
                    // already set, leaving Width, Height and Content at their defaults.
                    var pointsValues = ViewBox.Split(" ", StringSplitOptions.RemoveEmptyEntries);
                    Width = pointsValues[2];
                    Height = pointsValues[3];
                }

                // Content is assigned last, so it changes only when parsing got this far.
                Content = svgNode.InnerXml;
            }
            catch
            {
                // ignored
            }
        }

        public string Name { get; set; } = "unknown";

        public string Content { get; set; } = DefaultPath;

        public string ViewBox { get; set; } = "0 0 512 512";
        public string Width { get; } = "512";
        public string Height { get; } = "512";

        private static string DefaultPath
        {
            get
            {
                return @"
    <g>
	    <path class=""st0"" d=""M396.138,85.295c-13.172-25.037-33.795-45.898-59.342-61.03C311.26,9.2,280.435,0.001,246.98,0.001
            c-41.238-0.102-75.5,10.642-101.359,25.521c-25.962,14.826-37.156,32.088-37.156,32.088c-4.363,3.786-6.824,9.294-6.721,15.056
            c0.118,5.77,2.775,11.186,7.273,14.784l35.933,28.78c7.324,5.864,17.806,5.644,24.875-0.518c0,0,4.414-7.978,18.247-15.88
            c13.91-7.85,31.945-14.173,58.908-14.258c23.517-0.051,44.022,8.725,58.016,20.717c6.952,5.941,12.145,12.594,15.328,18.68
            c3.208,6.136,4.379,11.5,4.363,15.574c-0.068,13.766-2.742,22.77-6.603,30.442c-2.945,5.729-6.789,10.813-11.738,15.744
            c-7.384,7.384-17.398,14.207-28.634,20.479c-11.245,6.348-23.365,11.932-35.612,18.68c-13.978,7.74-28.77,18.858-39.701,35.544
            c-5.449,8.249-9.71,17.686-12.416,27.641c-2.742,9.964-3.98,20.412-3.98,31.071c0,11.372,0,20.708,0,20.708
            c0,10.719,8.69,19.41,19.41,19.41h46.762c10.719,0,19.41-8.691,19.41-19.41c0,0,0-9.336,0-20.708c0-4.107,0.467-6.755,0.917-8.436
            c0.773-2.512,1.206-3.14,2.47-4.668c1.29-1.452,3.895-3.674,8.698-6.331c7.019-3.946,18.298-9.276,31.07-16.176
            c19.121-10.456,42.367-24.646,61.972-48.062c9.752-11.686,18.374-25.758,24.323-41.968c6.001-16.21,9.242-34.431,9.226-53.96
            C410.243,120.761,404.879,101.971,396.138,85.295z""/>
        <path class=""st0"" d=""M228.809,406.44c-29.152,0-52.788,23.644-52.788,52.788c0,29.136,23.637,52.772,52.788,52.772
            c29.136,0,52.763-23.636,52.763-52.772C281.572,430.084,257.945,406.44,228.809,406.44z""/>
    </g>";
            }
        }

    }
}
