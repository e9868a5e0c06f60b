/*
 * Element that accepts a list of Xy values, which can only be set, not read.
 */
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using System.Collections.Generic;
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public interface IXyComplexElement
	{
		List<Xy> Xy { set; }
	}
}
