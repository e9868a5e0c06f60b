using System.ComponentModel;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public enum MouseButtonType
{
	Left,
	Middle,
	Right
}

/// <summary>
/// Each Res name gives the bit's hex value: Res0040 = 0x40 = 64, Res0400 = 0x400 = 1024.
/// </summary>
[Flags]
public enum SchemeFlags : int
{
	/// <summary>
	/// Нет
	/// </summary>
	None = 0,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res0001 = 1,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res0002 = 2,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res0004 = 4,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res0008 = 8,
	/// <summary>
	/// Элемент учтен в модели
	/// </summary>
	Model = 16,
	/// <summary>
	/// Устройство работает только для пассивного отображения
	/// (без телЕректрочего управления)
	/// </summary>
	ModelPassive = 32,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// (на протяжении жизни элемента не должен меняться)
	/// </summary>
	Res0040 = 64,
	/// <summary>
	/// (Внутренний) Видимость элемента (для элементов с логикой на SvgImage),
	/// управляется из анимации
	/// </summary>
	IsVisible = 128,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// (на протяжении жизни элемента не должен меняться)
	/// </summary>
	Res0100 = 256,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res0200 = 512,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// (на протяжении жизни элемента не должен меняться)
	/// </summary>
	Res0400 = 1024,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res0800 = 2048,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res1000 = 4096,
	/// <summary>
	/// Внутренний флаг элемента схемы
	/// </summary>
	Res2000 = 8192
}

public enum FitToDimension
{
	/// <summary>
	/// Width is 1, so the default 0 matches no member.
	/// </summary>
	Width = 1,
	Height,
	Window
}

public enum SchemeBindingsMode
{
	None,
	Measurement,
	DamageLocation,
	TechParam,
	RelayProtection,
	Regime,
	PortableGround
}

/// <summary>
/// Each value is the step length in seconds: Hours8 = 3600 * 8 = 28800, Days1 = 86400. No member is
/// 0.
/// </summary>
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
	Hours8 = 3600 * 8,
	[Description("1 день")]
	Days1 = 3600 * 24
}

/// <summary>
/// Value 10 is ScalePower here and Scale in the CimScheme namespace. Only this type defines
/// ArePointerEventsDisabled, as value 15.
/// </summary>
public enum SchemeScriptProp
{
	Z,
	X,
	Y,
	X1,
	X2,
	Y1,
	Y2,
	IsMirrored,
	RotateAngle,
	ScalePower,
	Color,
	BgColor,
	BorderColor,
	Text,
	IsHidden,
	ArePointerEventsDisabled
}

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

public enum SchemeLevel
{
	None,
	Substation,
	PowerGrid
}

public enum SearchSpecialQueryType
{
	Id = 1,
	/// <summary>
	/// Implicit, so Type is 2, the same number as in the CimScheme type.
	/// </summary>
	Type,
}
