/*
 * Special search by Id (1) or Type (2), with 0 left unnamed.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public enum SearchSpecialQueryType
	{
		Id = 1, Type
	}
}
