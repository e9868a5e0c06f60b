namespace Belbeno.Oik.Web.ClientX.Models.Tm;

[Flags]
public enum CimTopologyStatus : byte
{
	None = 0,
	/// <summary>
	/// Independent bits: 0b11 (3) means voltaged and grounded at once.
	/// </summary>
	IsVoltaged = 0b01,
	IsGrounded = 0b10
}

/// <summary>
/// Область действия GUID-а СК-11. В таблице GUIDS(Guids.cs)
/// значения отсортированы по порядку
/// </summary>
public enum CimGuidScope : byte
{
	Unknown = 0,
	GlobalCounter = 1,
	BaseVoltage = 2,
	Substation = 3,
	VoltageLevel = 5,
	Bay = 6,
	Equipment = 7,
	Terminal = 8,
	TransformerEnd = 9,
	ConnectivityNode = 10
}

/// <summary>
/// Типы события для текстовых сообщений (см. ?? взаимодействие КСТМ<->КИ.pdf):
/// 	0,		1,		2,		3,		4,		5,		6,		7,		8,		9, 		10,		11,	12,	13,	14,	15 - TM_EVENT_TYPE
/// -------------------------------------------------------------------------------------------------------
/// 0,		1,		2,		3,		4,		5,		6,		7,		8,		9,		10,		A(11),	12,	13,	14,	15 - семантика в КСТМ
/// 0,		1,					4,		5,		6,		7,		8,		9,		10,								14,	15 - семантика в КИ
/// -------------------------------------------------------------------------------------------------------
/// Unk,	StatusChng,	Alarm,	Control,Ack,	ManSet,	ManAnSt,FlagsChg,		ExtLink	ExtLinkFile		Ext		Error
///         Текст																			ссылка
///	</summary>
[Flags]
public enum TmEventTypes : ushort
{
	None					= 0,
	StatusChange			= 1,
	Alarm					= 2,
	Control					= 4,
	Acknowledge				= 8,
	ManualStatusSet			= 16,
	ManualAnalogSet			= 32,
	FlagsChange				= 64,
	Res2					= 128,
	ExtLink					= 8192,
	ExtFileLink				= 16384,
	Extended				= 32768,
	/// <summary>
	/// Any sets all 16 bits, including the unnamed ones between 128 and 8192.
	/// </summary>
	Any						= 65535,
	/// <summary>
	/// ExtLink | Extended = 8192 + 32768 = 40960; ExtFileLink is not included.
	/// </summary>
	TextMessages			= (ExtLink | Extended)
}

[Flags]
public enum TmEventImportances
{
	None			= 0x0,
	Importance0		= 0x1,
	Importance1		= 0x2,
	Importance2		= 0x4,
	Importance3		= 0x8,
	/// <summary>
	/// Any (0xFF) also sets unnamed bits above Importance3. All (0xF = 15) covers only the four
	/// named importances.
	/// </summary>
	Any				= 0xFF,
	All				= 0xF
}

public enum TmEventSource
{
	Union			= 0,
	TmEvents		= 1,
	UserActions		= 2,
	All				= Union,
	EventsArchive	= TmEvents
}

public enum TmAlarmType
{
	Analog			= (byte)'T',
	Value			= (byte)'V',
	Expression		= (byte)'X',
	Zonal			= (byte)'Z',
}
