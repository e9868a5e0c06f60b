/*
 * Names the functions a scheme script can call: scene and element access, TM reads, commands that
 * change TM tags, user dialogs and logging, file access, and interval overrides, in blank-line
 * groups.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
	/// <summary>
	/// Members have no explicit values, so each one's number is its position from zero; inserting
	/// one renumbers every member after it.
	/// </summary>
	public enum SchemeScriptFn
	{
		AllowTelecontrol, 
		InvokeUpdateOnScaleChanged, 
		GetCurrentScale, 
		SetElementProperty, 
		GetElementProperty, 
		GetCurrentPageId, 
		DoesElementExist, 
		
		InitTmStatus, 
		InitTmAnalog, 
		GetTmStatus, 
		IsTmStatusOn, 
		IsTmStatusFlagRaised,
		GetTmAnalog, 
		GetTmAnalogValueString, 
		IsTmAnalogFlagRaised,
		
		Telecontrol, 
		TelecontrolByAddr,
		SwitchTmStatus, 
		SetTmStatus, 
		SetTmStatusByAddr, 
		RaiseTmStatusFlag, 
		RaiseTmStatusFlagByAddr, 
		ClearTmStatusFlag, 
		ClearTmStatusFlagByAddr,
		TeleregulateByStepUp, 
		TeleregulateByStepUpByAddr,
		TeleregulateByStepDown, 
		TeleregulateByStepDownByAddr,
		TeleregulateByCode, 
		TeleregulateByCodeByAddr,
		TeleregulateByValue, 
		TeleregulateByValueByAddr,
		SetTmAnalog, 
		SetTmAnalogByAddr, 
		RaiseTmAnalogFlag, 
		RaiseTmAnalogFlagByAddr, 
		ClearTmAnalogFlag, 
		ClearTmAnalogFlagByAddr, 
		
		ShowToast, 
		ShowToastError, 
		Alert, 
		Confirm, 
		Prompt, 
		LogDebug, 
		
		WriteToFile, 
		ReadFromFile, 
		DeleteFile, 
		
		OverrideUpdateInterval, 
		OverrideTickInterval
	}
}
