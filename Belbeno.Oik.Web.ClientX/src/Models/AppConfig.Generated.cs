/*
 * Assembly-level attribute that turns a build timestamp string into a DateTime. The text must
 * match "dd.MM.yyyy HH:mm" exactly in the invariant culture, or ParseExact throws FormatException.
 */
using System.Globalization;
using System.Reflection;

namespace Belbeno.Oik.Web.ClientX.Models;

[AttributeUsage(AttributeTargets.Assembly)]
internal class AppBuildDateTimeAttribute : Attribute
{
    public DateTime DateTime { get; }

    public AppBuildDateTimeAttribute(string value)
    {
        DateTime = DateTime.ParseExact(value, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
}
