using System.ComponentModel;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// Типы объектов СТМ (CimElementType - ELBODY_TO_CLASS)
/// </summary>
public enum NodeClassId : int
{
	/// <summary>
	/// Не определен
	/// </summary>
	Unknown = 0,
	/// <summary>
	/// Шина
	/// </summary>
	[Description("Шина")]
	BusBar,
	/// <summary>
	/// Картинка
	/// </summary>
	[Description("Картинка")]
	Picture,
	/// <summary>
	/// Фигура
	/// </summary>
	[Description("Фигура")]
	Figure,
	/// <summary>
	/// Терминал скрытой линии
	/// </summary>
	[Description("Терминал скрытой линии")]
	InvisibleLineTerminal,
	/// <summary>
	/// Свободный конец линии
	/// </summary>
	[Description("Свободный конец линии")]
	LooseNode,
	/// <summary>
	/// Отпайка
	/// </summary>
	[Description("Отпайка")]
	LineConnector4,
	/// <summary>
	/// Электроопора
	/// </summary>
	[Description("Электроопора")]
	Bearing,
	/// <summary>
	/// Текстовое поле
	/// </summary>
	[Description("Текстовое поле")]
	Text,
	/// <summary>
	/// Прибор(v1)
	/// </summary>
	[Description("Прибор(v1)")]
	DigitalDevice,
	/// <summary>
	/// Прибор(v2)
	/// </summary>
	[Description("Прибор(v2)")]
	Meterage,
	/// <summary>
	/// Лампа
	/// </summary>
	[Description("Лампа")]
	Lamp,
	/// <summary>
	/// Табло
	/// </summary>
	[Description("Табло")]
	Board,
	/// <summary>
	/// Заземление
	/// </summary>
	[Description("Заземление")]
	Ground,
	/// <summary>
	/// Разрядник вентильный
	/// </summary>
	[Description("Разрядник вентильный")]
	DischargerValve,
	/// <summary>
	/// Разрядник трубчатый
	/// </summary>
	[Description("Разрядник трубчатый")]
	DischargerTube,
	/// <summary>
	/// Искровой промежуток
	/// </summary>
	[Description("Искровой промежуток")]
	DischargerSparkGap,
	/// <summary>
	/// Разрядник шаровой
	/// </summary>
	[Description("Разрядник шаровой")]
	DischargerSphere,
	/// <summary>
	/// Разрядник дуговой
	/// </summary>
	[Description("Разрядник дуговой")]
	DischargerArc,
	/// <summary>
	/// Разрядник общий
	/// </summary>
	[Description("Разрядник общий")]
	DischargerCommon,
	/// <summary>
	/// Разрядник трубчатый с землей
	/// </summary>
	[Description("Разрядник трубчатый с землей")]
	DischargerTubeWithEarthing,
	/// <summary>
	/// Разрядник вентильный с землей
	/// </summary>
	[Description("Разрядник вентильный с землей")]
	DischargerValveWithEarthing,
	/// <summary>
	/// Разрядник с землей
	/// </summary>
	[Description("Разрядник с землей")]
	DischargerCommonWithEarthing,
	/// <summary>
	/// Разрядник с землей (Arc)
	/// </summary>
	[Description("Разрядник с землей (Arc)")]
	DischargerArcWithEarthing,
	/// <summary>
	/// ОПН с землей (1)
	/// </summary>
	[Description("ОПН с землей (1)")]
	OvervoltageSuppressor1WithEarthing,
	/// <summary>
	/// ОПН с землей (2)
	/// </summary>
	[Description("ОПН с землей (2)")]
	OvervoltageSuppressor2WithEarthing,
	/// <summary>
	/// ОПН
	/// </summary>
	[Description("ОПН")]
	OvervoltageSuppressor,
	/// <summary>
	/// Кабельный ввод
	/// </summary>
	[Description("Кабельный ввод")]
	MuftEnd,
	/// <summary>
	/// Муфта
	/// </summary>
	[Description("Муфта")]
	MuftEndDirect,
	/// <summary>
	/// Муфта (2 линии)
	/// </summary>
	[Description("Муфта (2 линии)")]
	MuftLineJoint,
	/// <summary>
	/// Муфта (3 линии)
	/// </summary>
	[Description("Муфта (3 линии)")]
	MuftLineBranch,
	/// <summary>
	/// Муфта-3
	/// </summary>
	[Description("Муфта-3")]
	MuftEndBranch,
	/// <summary>
	/// ДГК
	/// </summary>
	[Description("ДГК")]
	DGK,
	/// <summary>
	/// Реактор шунтирующий
	/// </summary>
	[Description("Реактор шунтирующий")]
	ReactorGround,
	/// <summary>
	/// ТН2
	/// </summary>
	[Description("ТН2")]
	PotentialTransformer2X,
	/// <summary>
	/// ТН3
	/// </summary>
	[Description("ТН3")]
	PotentialTransformer3X,
	/// <summary>
	/// Батарея конденсаторов
	/// </summary>
	[Description("Батарея конденсаторов")]
	CapacitorBank,
	/// <summary>
	/// Батарея конденсаторов (S)
	/// </summary>
	[Description("Батарея конденсаторов (S)")]
	CapacitorBankSmallCapacitors1,
	/// <summary>
	/// Батарея конденсаторов (S) v2
	/// </summary>
	[Description("Батарея конденсаторов (S) v2")]
	CapacitorBankSmallCapacitors3,
	/// <summary>
	/// Батарея конденсаторов (L)
	/// </summary>
	[Description("Батарея конденсаторов (L)")]
	CapacitorBankBigCapacitors,
	/// <summary>
	/// Пересечение линий
	/// </summary>
	[Description("Пересечение линий")]
	OverLink,

	/// <summary>
	/// Источник
	/// </summary>
	[Description("Источник")]
	EnergySource,
	/// <summary>
	/// Стрелка
	/// </summary>
	[Description("Стрелка")]
	Direction,
	/// <summary>
	/// Крест
	/// </summary>
	[Description("Крест")]
	Cross,
	/// <summary>
	/// Полушасси
	/// </summary>
	[Description("Полушасси")]
	SemiCell,
	/// <summary>
	/// Проходная ячейка
	/// </summary>
	[Description("Проходная ячейка")]
	LineCell,
	/// <summary>
	/// Ячейка с предохранителем
	/// </summary>
	[Description("Ячейка с предохранителем")]
	FuseCell,
	/// <summary>
	/// Предохранитель
	/// </summary>
	[Description("Предохранитель")]
	Fuse,
	/// <summary>
	/// Реактор
	/// </summary>
	[Description("Реактор")]
	Reactor,
	/// <summary>
	/// Конденсатор
	/// </summary>
	[Description("Конденсатор")]
	Capaсitor,
	/// <summary>
	/// Заградитель
	/// </summary>
	[Description("Заградитель")]
	Trap,
	/// <summary>
	/// Катушка
	/// </summary>
	[Description("Катушка")]
	Coil,
	/// <summary>
	/// Катушка с сердечником
	/// </summary>
	[Description("Катушка с сердечником")]
	CoilCore,
	/// <summary>
	/// Сдвоенный реактор
	/// </summary>
	[Description("Сдвоенный реактор")]
	DualReactor,
	/// <summary>
	/// Генератор
	/// </summary>
	[Description("Генератор")]
	Generator,
	/// <summary>
	/// Мотор синхронный
	/// </summary>
	[Description("Мотор синхронный")]
	SynchronousMotor,
	/// <summary>
	/// Мотор асинхронный
	/// </summary>
	[Description("Мотор асинхронный")]
	AsynchronousMotor,
	/// <summary>
	/// Двигатель
	/// </summary>
	[Description("Двигатель")]
	Motor,
	/// <summary>
	/// Двигатель постоянного тока
	/// </summary>
	[Description("Двигатель постоянного тока")]
	DirectMotor,
	/// <summary>
	/// Синхронный компенсатор
	/// </summary>
	[Description("Синхронный компенсатор")]
	SynchronousCompensator,
	/// <summary>
	/// Выключатель
	/// </summary>
	[Description("Выключатель")]
	Breaker,
	/// <summary>
	/// Выключатель в ячейке
	/// </summary>
	[Description("Выключатель в ячейке")]
	BreakerOnCell,
	/// <summary>
	/// Выключатель нагрузки
	/// </summary>
	[Description("Выключатель нагрузки")]
	LoadSwitch,
	/// <summary>
	/// Разъединитель ФСК
	/// </summary>
	[Description("Разъединитель ФСК")]
	DisconnectorFSK,
	/// <summary>
	/// Разъединитель
	/// </summary>
	[Description("Разъединитель")]
	Disconnector,
	/// <summary>
	/// Разъединитель в ячейке
	/// </summary>
	[Description("Разъединитель в ячейке")]
	DisconnectorOnCell,
	/// <summary>
	/// Автомат
	/// </summary>
	[Description("Автомат")]
	AutoSwitch,
	/// <summary>
	/// Автомат в ячейке
	/// </summary>
	[Description("Автомат в ячейке")]
	AutoSwitchOnCell,
	/// <summary>
	/// Отделитель
	/// </summary>
	[Description("Отделитель")]
	Eliminator,
	/// <summary>
	/// Короткозамыкатель
	/// </summary>
	[Description("Короткозамыкатель")]
	ShortCircuiter,
	/// <summary>
	/// Заземляющий нож
	/// </summary>
	[Description("Заземляющий нож")]
	GroundDisconnector,
	/// <summary>
	/// Короткозамыкатель
	/// </summary>
	[Description("Короткозамыкатель")]
	ShortCircuitor,
	/// <summary>
	/// Рубильник
	/// </summary>
	[Description("Рубильник")]
	DoublePoleSwitch,
	/// <summary>
	/// Т-1
	/// </summary>
	[Description("Т-1")]
	PowerTransformer1,
	/// <summary>
	/// Т-2
	/// </summary>
	[Description("Т-2")]
	PowerTransformer2,
	/// <summary>
	/// Т-3
	/// </summary>
	[Description("Т-3")]
	PowerTransformer3,
	/// <summary>
	/// Т-4
	/// </summary>
	[Description("Т-4")]
	PowerTransformer4,
	/// <summary>
	/// AТ-2
	/// </summary>
	[Description("AТ-2")]
	AutoTransformer2,
	/// <summary>
	/// AТ-3
	/// </summary>
	[Description("AТ-3")]
	AutoTransformer3,
	/// <summary>
	/// AТ-4
	/// </summary>
	[Description("AТ-4")]
	AutoTransformer4,
	/// <summary>
	/// ТСН-2
	/// </summary>
	[Description("ТСН-2")]
	AuxiliaryTransformer2,
	/// <summary>
	/// ТСН-3
	/// </summary>
	[Description("ТСН-3")]
	AuxiliaryTransformer3,
	/// <summary>
	/// ТН-2
	/// </summary>
	[Description("ТН-2")]
	PotentialTransformer2,
	/// <summary>
	/// ТH-3
	/// </summary>
	[Description("ТH-3")]
	PotentialTransformer3,
	/// <summary>
	/// ТH-4
	/// </summary>
	[Description("ТH-4")]
	PotentialTransformer4,
	/// <summary>
	/// Трансформатор тока
	/// </summary>
	[Description("Трансформатор тока")]
	CurrentTransformer,
	/// <summary>
	/// Заземление
	/// </summary>
	[Description("")]
	MyGround = 999999,
	/// <summary>
	/// Тест
	/// </summary>
	[Description("")]
	MyTest = 1_000_000,
	/// <summary>
	/// Ошиновка
	/// </summary>
	[Description("Ошиновка")]
	AlexJunction
}

/// <summary>
/// A separate type from SchemeBindingsMode in Models.Scheme, with the same members in the same
/// order. A numeric cast between the two maps each member to its namesake only while both orders
/// stay identical.
/// </summary>
public enum SchemeBindingsMode
{
	/// <summary>
	/// None is 0, so an unset binding mode reads as None.
	/// </summary>
	None,
	Measurement,
	DamageLocation,
	TechParam,
	RelayProtection,
	Regime,
	PortableGround
}

/// <summary>
/// Values are implicit and count from 0 in declaration order. Adding a member anywhere but the end
/// renumbers every member after it.
/// </summary>
public enum SchemeScriptFn
{
	/// <summary>
	/// AllowTelecontrol is 0, so default(SchemeScriptFn) is this member and not a neutral value.
	/// </summary>
	AllowTelecontrol,
	InvokeUpdateOnScaleChanged,
	GetCurrentScale,

	SetProperty,
	GetProperty,

	InitTmStatus,
	InitTmStatusMain,
	InitTmAnalog,
	InitTmAnalogMain,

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

	/// <summary>
	/// With implicit numbering LogDebug is 43, and a function appended after it gets 44.
	/// </summary>
	LogDebug
}

/// <summary>
/// Value 10 is Scale here but ScalePower in the Models.Scheme type. This type has no member 15,
/// where the other has ArePointerEventsDisabled.
/// </summary>
public enum SchemeScriptProp
{
	/// <summary>
	/// Z is 0, so an unset property reads as Z.
	/// </summary>
	Z,
	X,
	Y,
	X1,
	X2,
	Y1,
	Y2,
	IsMirrored,
	RotateAngle,
	Scale,
	Color,
	BgColor,
	BorderColor,
	Text,
	IsHidden
}

/// <summary>
/// Not a [Flags] enum: members run 0 to 9 in sequence, so OR-ing them does not build a set. For
/// example, TmFlagInvalid (1) | TmFlagAbnormal (2) = 3, which is TmFlagManuallyBlocked.
/// </summary>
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

/// <summary>
/// Starts at 1, so the default 0 matches no member and Enum.IsDefined is false for an unset value.
/// </summary>
public enum SearchSpecialQueryType
{
	Id = 1,
	Type = 2,
}
