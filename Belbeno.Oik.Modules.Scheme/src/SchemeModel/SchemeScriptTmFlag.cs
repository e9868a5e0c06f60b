/*
 * Tm flag identifiers for scripts, implicitly numbered 0 to 9 in declaration order.
 */
namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public enum SchemeScriptTmFlag
	{
		TmFlagUnreliable, 
		TmFlagInvalid, 
		TmFlagAbnormal, 
		TmFlagManuallyBlocked, 
		TmFlagManuallySet, 
		TmFlagLevel1, 
		TmFlagLevel2, 
		TmFlagLevel3, 
		TmFlagLevel4, 
		TmFlagUnacked
	}
}
