/*
 * Time step choices whose values equal their length in seconds, e.g. Hours8 = 8 × 3600 = 28800;
 * each Description holds its readable label.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Scheme.Model
{
	public enum SchemeRetroTimeStep
	{
		[Description("1 секунда")]
		Seconds1 = 1,
		[Description("10 секунд")]
		Seconds10 = 10,
		[Description("1 минута")]
		Minutes1 = 60,
		[Description("10 минут")]
		Minutes10 = 600,
		[Description("1 час")]
		Hours1 = 3600,
		[Description("8 часов")]
		Hours8 = 28800,
		[Description("1 день")]
		Days1 = 86400,
	}

}
