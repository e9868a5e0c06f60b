/*
 * Declares the enumerations shared by the application's data services: classes of nodes drawn on a
 * scheme, operative-journal audit entities, bindings, parameter types and record states, placard
 * actions and label positions, report specialties, and scheme customizations, flags and levels,
 * plus widget scopes. The types hold no behaviour. The integer behind each member is what a stored
 * or compared value means, so a member's number, not its name, must stay stable. Most enums give
 * extra names to existing numbers, so parsing accepts any of those names, while turning a value
 * back into text may return any name that shares it. Many members carry a Description attribute
 * with their Russian display text.
 */
namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Ид классов узлов на схеме
    /// </summary>
    public enum NodeClassId
    {
        /// <summary>
        /// Unknown is 0, the default of any NodeClassId field or array element that was never
        /// assigned, so an unset node class reads as Unknown rather than as a real element.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// CustomElement has no Description attribute, so a display-text lookup through that
        /// attribute finds nothing for value 1.
        /// </summary>
        CustomElement = 1,

        /// <summary>
        /// From here every value is written out explicitly, so adding a member elsewhere does not
        /// shift the numbers below. Changing one would change what every stored or compared integer
        /// of that value denotes.
        /// </summary>
        [System.ComponentModel.Description("Шина")]
        BusBar = 2,

        [System.ComponentModel.Description("Картинка")]
        Picture = 3,

        [System.ComponentModel.Description("Фигура")]
        Figure = 4,

        [System.ComponentModel.Description("Терминал сегмента линии")]
        LineSegmentEnd = 5,

        [System.ComponentModel.Description("Окончание")]
        Ending = 6,

        [System.ComponentModel.Description("Терминал скрытой линии")]
        InvisibleLineTerminal = 7,

        [System.ComponentModel.Description("Свободный конец линии")]
        LooseNode = 8,

        [System.ComponentModel.Description("Коннектор")]
        LineConnector4 = 9,

        [System.ComponentModel.Description("Пересечение линий")]
        OverLink = 10,

        [System.ComponentModel.Description("Электроопора")]
        Bearing = 11,

        [System.ComponentModel.Description("Текстовое поле")]
        Text = 12,

        [System.ComponentModel.Description("Прибор(v1)")]
        DigitalDevice = 13,

        [System.ComponentModel.Description("Прибор(v2)")]
        Meterage = 14,

        [System.ComponentModel.Description("Лампа")]
        Lamp = 15,

        [System.ComponentModel.Description("Табло")]
        Board = 16,

        [System.ComponentModel.Description("Заземление")]
        Ground = 17,

        [System.ComponentModel.Description("Разрядник вентильный")]
        DischargerValve = 18,

        [System.ComponentModel.Description("Разрядник трубчатый")]
        DischargerTube = 19,

        [System.ComponentModel.Description("Искровой промежуток")]
        DischargerSparkGap = 20,

        [System.ComponentModel.Description("Разрядник шаровой")]
        DischargerSphere = 21,

        [System.ComponentModel.Description("Разрядник дуговой")]
        DischargerArc = 22,

        [System.ComponentModel.Description("Разрядник общий")]
        DischargerCommon = 23,

        [System.ComponentModel.Description("Разрядник трубчатый с землей")]
        DischargerTubeWithEarthing = 24,

        [System.ComponentModel.Description("Разрядник вентильный с землей")]
        DischargerValveWithEarthing = 25,

        [System.ComponentModel.Description("Разрядник с землей")]
        DischargerCommonWithEarthing = 26,

        [System.ComponentModel.Description("Разрядник с землей (Arc)")]
        DischargerArcWithEarthing = 27,

        [System.ComponentModel.Description("ОПН с землей (1)")]
        OvervoltageSuppressor1WithEarthing = 28,

        [System.ComponentModel.Description("ОПН с землей (2)")]
        OvervoltageSuppressor2WithEarthing = 29,

        [System.ComponentModel.Description("ОПН")]
        OvervoltageSuppressor = 30,

        [System.ComponentModel.Description("Кабельный ввод")]
        MuftEnd = 31,

        [System.ComponentModel.Description("Муфта")]
        MuftEndDirect = 32,

        [System.ComponentModel.Description("Муфта-3")]
        MuftEndBranch = 33,

        [System.ComponentModel.Description("Муфта-3(SnapXxx)")]
        MuftEndBranchXxx2 = 34,

        [System.ComponentModel.Description("Муфта-3(x-1)")]
        MuftEndBranchXxx1 = 35,

        [System.ComponentModel.Description("Муфта (2 линии)")]
        MuftLineJoint = 36,

        [System.ComponentModel.Description("Муфта (3 линии)")]
        MuftLineBranch = 37,

        [System.ComponentModel.Description("ДГК")]
        DGK = 38,

        /// <summary>
        /// ReactorGround (39) and ReactorGroundTwoPorts (40) carry the same Description text. So do
        /// other pairs below, such as 65 and 66, 78 and 79, and 80 and 81. Mapping a display string
        /// back to a value is therefore not one-to-one.
        /// </summary>
        [System.ComponentModel.Description("Реактор шунтирующий")]
        ReactorGround = 39,

        [System.ComponentModel.Description("Реактор шунтирующий")]
        ReactorGroundTwoPorts = 40,

        [System.ComponentModel.Description("Реактор")]
        Reactor = 41,

        [System.ComponentModel.Description("Сдвоенный реактор")]
        DualReactor = 42,

        [System.ComponentModel.Description("Катушка")]
        Coil = 43,

        [System.ComponentModel.Description("Катушка с сердечником")]
        CoilCore = 44,

        [System.ComponentModel.Description("Заградитель")]
        Trap = 45,

        [System.ComponentModel.Description("Конденсатор")]
        Capaсitor = 46,

        [System.ComponentModel.Description("Батарея конденсаторов")]
        CapacitorBank = 47,

        [System.ComponentModel.Description("Батарея конденсаторов (S)")]
        CapacitorBankSmallCapacitors1 = 48,

        [System.ComponentModel.Description("Батарея конденсаторов (S) v2")]
        CapacitorBankSmallCapacitors3 = 49,

        [System.ComponentModel.Description("Батарея конденсаторов (L)")]
        CapacitorBankBigCapacitors = 50,

        [System.ComponentModel.Description("Источник")]
        EnergySource = 51,

        [System.ComponentModel.Description("Стрелка")]
        Direction = 52,

        [System.ComponentModel.Description("Крест")]
        Cross = 53,

        [System.ComponentModel.Description("Полушасси")]
        SemiCell = 54,

        [System.ComponentModel.Description("Проходная ячейка")]
        LineCell = 55,

        [System.ComponentModel.Description("Ячейка с предохранителем")]
        FuseCell = 56,

        [System.ComponentModel.Description("Предохранитель")]
        Fuse = 57,

        [System.ComponentModel.Description("Выключатель")]
        Breaker = 58,

        [System.ComponentModel.Description("Выключатель нагрузки")]
        LoadSwitch = 59,

        [System.ComponentModel.Description("Выключатель в ячейке")]
        BreakerOnCell = 60,

        [System.ComponentModel.Description("Разъединитель ФСК")]
        DisconnectorFSK = 61,

        [System.ComponentModel.Description("Разъединитель")]
        Disconnector = 62,

        [System.ComponentModel.Description("Разъединитель в ячейке")]
        DisconnectorOnCell = 63,

        [System.ComponentModel.Description("Отделитель")]
        Eliminator = 64,

        [System.ComponentModel.Description("Короткозамыкатель")]
        ShortCircuiter = 65,

        [System.ComponentModel.Description("Короткозамыкатель")]
        ShortCircuitor = 66,

        [System.ComponentModel.Description("Рубильник")]
        DoublePoleSwitch = 67,

        [System.ComponentModel.Description("Автомат")]
        AutoSwitch = 68,

        [System.ComponentModel.Description("Автомат в ячейке")]
        AutoSwitchOnCell = 69,

        [System.ComponentModel.Description("Заземляющий нож")]
        GroundDisconnector = 70,

        [System.ComponentModel.Description("Заземляющий нож (C)")]
        GroundDisconnectorC1 = 71,

        [System.ComponentModel.Description("Генератор")]
        Generator = 72,

        [System.ComponentModel.Description("Двигатель")]
        Motor = 73,

        [System.ComponentModel.Description("Мотор синхронный")]
        SynchronousMotor = 74,

        [System.ComponentModel.Description("Мотор асинхронный")]
        AsynchronousMotor = 75,

        [System.ComponentModel.Description("Двигатель постоянного тока")]
        DirectMotor = 76,

        [System.ComponentModel.Description("Синхронный компенсатор")]
        SynchronousCompensator = 77,

        [System.ComponentModel.Description("Бустер")]
        Booster = 78,

        [System.ComponentModel.Description("Бустер")]
        BoosterC2 = 79,

        /// <summary>
        /// The transformer members are grouped by winding count, with the Т-2 kinds at 80 to 82 and
        /// the Т-3 kinds at 83 and 84. Two or more values often share one Description, so the
        /// member name, not the text, tells them apart.
        /// </summary>
        [System.ComponentModel.Description("Т-2")]
        PowerTransformer2 = 80,

        [System.ComponentModel.Description("Т-2")]
        PowerTransformer2V2 = 81,

        [System.ComponentModel.Description("Т-2(MyGeometry)")]
        PowerTransformer2V2My = 82,

        [System.ComponentModel.Description("Т-3")]
        PowerTransformer3 = 83,

        [System.ComponentModel.Description("Т-3")]
        PowerTransformer3V2 = 84,

        [System.ComponentModel.Description("Т-4 (1 + 2 + 1)")]
        PowerTransformer4 = 85,

        [System.ComponentModel.Description("Т-4 (2 + 2)")]
        PowerTransformer4R2R2 = 86,

        [System.ComponentModel.Description("Т-4 (1 + 3)")]
        PowerTransformer4R1R3 = 87,

        [System.ComponentModel.Description("Т-5")]
        PowerTransformer5 = 88,

        [System.ComponentModel.Description("AТ-2")]
        AutoTransformer2 = 89,

        [System.ComponentModel.Description("AТ-2")]
        AutoTransformer2V2 = 90,

        [System.ComponentModel.Description("AТ-3")]
        AutoTransformer3 = 91,

        [System.ComponentModel.Description("AТ-3")]
        AutoTransformer3V2 = 92,

        [System.ComponentModel.Description("AТ-3")]
        AutoTransformer3Hz = 93,

        [System.ComponentModel.Description("AТ-4")]
        AutoTransformer4V2 = 94,

        [System.ComponentModel.Description("AТ-5")]
        AutoTransformer5 = 95,

        [System.ComponentModel.Description("ТСН-2(Legacy)")]
        AuxiliaryTransformer2 = 96,

        [System.ComponentModel.Description("ТСН-2")]
        TsnTransformer2 = 97,

        [System.ComponentModel.Description("ТСН-3")]
        AuxiliaryTransformer3 = 98,

        [System.ComponentModel.Description("ТСН-3")]
        TsnTransformer3 = 99,

        /// <summary>
        /// Each potential transformer has an x variant at the next number: 100 and 101, 102 and
        /// 103, 104 and 105.
        /// </summary>
        [System.ComponentModel.Description("ТН-2")]
        PotentialTransformer2 = 100,

        [System.ComponentModel.Description("ТН2(x)")]
        PotentialTransformer2X = 101,

        [System.ComponentModel.Description("ТH-3")]
        PotentialTransformer3 = 102,

        [System.ComponentModel.Description("ТН3(x)")]
        PotentialTransformer3X = 103,

        [System.ComponentModel.Description("ТH-4")]
        PotentialTransformer4 = 104,

        [System.ComponentModel.Description("ТН4(x)")]
        PotentialTransformer4X = 105,

        [System.ComponentModel.Description("Трансформатор тока")]
        CurrentTransformer = 106,

        [System.ComponentModel.Description("Рубильник 2-позиц")]
        HandSwitch2P = 107,

        [System.ComponentModel.Description("Рубильник 3-позиц")]
        HandSwitch3P = 108,

        [System.ComponentModel.Description("Пускатель")]
        Actuator = 109,

        [System.ComponentModel.Description("Пускатель реверсивный")]
        ReverseActuator = 110,

        [System.ComponentModel.Description("Заземляющий нож 3-позиц")]
        GroundDisconnector3P = 111,

        [System.ComponentModel.Description("Разъединитель-предохранитель")]
        FuseDisconnector = 112,

        [System.ComponentModel.Description("")]
        MyGround = 113,

        [System.ComponentModel.Description("")]
        MyTest = 114,

        ToDo = 999000,

        [System.ComponentModel.Description("Ошиновка")]
        AlexJunction = 999001,

        // Class names of another generation used by the scheme module (021): aliases where a current class is the same,
        // new numbers after the last where none is
        [System.ComponentModel.Browsable(false)] Image = Picture,
        /// <summary>
        /// Each alias takes the numeric value of the member it names. For example, GeoPoint equals
        /// LineConnector4, which is 9, so a NodeClassId parsed from "GeoPoint" compares equal to
        /// LineConnector4. Enum.ToString or GetName on 9 may return either name. Reflection on the
        /// alias field finds Browsable(false) but no Description.
        /// </summary>
        [System.ComponentModel.Browsable(false)] GeoPoint = LineConnector4,
        [System.ComponentModel.Browsable(false)] NonIntersection = OverLink,
        [System.ComponentModel.Browsable(false)] DischargerEarthing = Ground,
        [System.ComponentModel.Browsable(false)] MuftDirectNeutral = DGK,
        [System.ComponentModel.Browsable(false)] ReactanceShunting = ReactorGround,
        [System.ComponentModel.Browsable(false)] Reactance = Reactor,
        [System.ComponentModel.Browsable(false)] ReactanceDouble = DualReactor,
        [System.ComponentModel.Browsable(false)] Filter = Trap,
        /// <summary>
        /// The alias Capacitor is spelled with a Latin c and maps to 46. The member above it,
        /// Capaсitor, has a Cyrillic letter in the same position. The two identifiers look
        /// identical but are distinct names for one value.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Capacitor = Capaсitor,
        [System.ComponentModel.Browsable(false)] CapacitorBankSmallOld = CapacitorBankSmallCapacitors1,
        [System.ComponentModel.Browsable(false)] CapacitorBankSmall = CapacitorBankSmallCapacitors3,
        [System.ComponentModel.Browsable(false)] CapacitorBankBig = CapacitorBankBigCapacitors,
        [System.ComponentModel.Browsable(false)] LineEnd = EnergySource,
        [System.ComponentModel.Browsable(false)] DrawoutContact = SemiCell,
        [System.ComponentModel.Browsable(false)] DrawoutChassis = LineCell,
        [System.ComponentModel.Browsable(false)] DrawoutFuse = FuseCell,
        [System.ComponentModel.Browsable(false)] LoadBreaker = LoadSwitch,
        [System.ComponentModel.Browsable(false)] DrawoutBreaker = BreakerOnCell,
        [System.ComponentModel.Browsable(false)] WellDisconnector = DisconnectorFSK,
        [System.ComponentModel.Browsable(false)] DrawoutDisconnector = DisconnectorOnCell,
        [System.ComponentModel.Browsable(false)] Separator = AutoSwitch,
        [System.ComponentModel.Browsable(false)] SeparatorWithEarthing = Eliminator,
        /// <summary>
        /// ShortCircuitorWithEarthing maps to ShortCircuiter (65), not to ShortCircuitor (66).
        /// </summary>
        [System.ComponentModel.Browsable(false)] ShortCircuitorWithEarthing = ShortCircuiter,
        [System.ComponentModel.Browsable(false)] DisconnectorWithEarthing = DoublePoleSwitch,
        [System.ComponentModel.Browsable(false)] DrawoutSeparator = AutoSwitchOnCell,
        [System.ComponentModel.Browsable(false)] FuseSeparatorWithEarthing = GroundDisconnectorC1,
        [System.ComponentModel.Browsable(false)] MotorSync = SynchronousMotor,
        [System.ComponentModel.Browsable(false)] MotorAsync = AsynchronousMotor,
        [System.ComponentModel.Browsable(false)] MotorDirect = DirectMotor,
        [System.ComponentModel.Browsable(false)] Compensator = SynchronousCompensator,
        [System.ComponentModel.Browsable(false)] Transformer2 = PowerTransformer2,
        [System.ComponentModel.Browsable(false)] Autotransformer2_Yy = AutoTransformer2,
        [System.ComponentModel.Browsable(false)] Transformer2Aux = AuxiliaryTransformer2,
        [System.ComponentModel.Browsable(false)] TransformerMeasuring2 = PotentialTransformer2,
        [System.ComponentModel.Browsable(false)] TransformerMeasuring2_Old = PotentialTransformer2X,
        [System.ComponentModel.Browsable(false)] TransformerMeasuring3 = PotentialTransformer3,
        [System.ComponentModel.Browsable(false)] TransformerMeasuring3_Old = PotentialTransformer3X,
        [System.ComponentModel.Browsable(false)] TransformerMeasuring4 = PotentialTransformer4,
        [System.ComponentModel.Browsable(false)] TransformerMeasuring4_Old = PotentialTransformer4X,
        [System.ComponentModel.Browsable(false)] TransformerCurrent = CurrentTransformer,
        [System.ComponentModel.Browsable(false)] DisconnectorMeasuring = FuseDisconnector,
        /// <summary>
        /// Junction equals AlexJunction, 999001, which is the only alias pointing into the high
        /// range.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Junction = AlexJunction,
        /// <summary>
        /// From here the names have no current counterpart and get their own numbers: 999002
        /// through 999035 in steps of one, 34 values in all. The next free number after them is
        /// 999036.
        /// </summary>
        [System.ComponentModel.Browsable(false)] PartDisconnector = 999002,
        [System.ComponentModel.Browsable(false)] PartServiceDisconnector = 999003,
        [System.ComponentModel.Browsable(false)] PartLowFuse = 999004,
        [System.ComponentModel.Browsable(false)] PartHighFuse = 999005,
        [System.ComponentModel.Browsable(false)] PartFeederProtectionsAndAutomatics = 999006,
        [System.ComponentModel.Browsable(false)] MuftHorJoint = 999007,
        [System.ComponentModel.Browsable(false)] MuftHorDirect = 999008,
        [System.ComponentModel.Browsable(false)] ReactanceOld = 999009,
        [System.ComponentModel.Browsable(false)] PartControlRSS = 999010,
        [System.ComponentModel.Browsable(false)] PartControlConductor = 999011,
        [System.ComponentModel.Browsable(false)] Transformer2Old = 999012,
        [System.ComponentModel.Browsable(false)] Transformer2_Dy1 = 999013,
        [System.ComponentModel.Browsable(false)] Transformer2_Yd11 = 999014,
        [System.ComponentModel.Browsable(false)] Transformer2_Yy12 = 999015,
        [System.ComponentModel.Browsable(false)] Transformer2Star90 = 999016,
        [System.ComponentModel.Browsable(false)] Transformer2_Yd5 = 999017,
        [System.ComponentModel.Browsable(false)] Transformer2Star40 = 999018,
        [System.ComponentModel.Browsable(false)] Autotransformer2_YyOld = 999019,
        [System.ComponentModel.Browsable(false)] Autotransformer2_Transitive = 999020,
        [System.ComponentModel.Browsable(false)] Autotransformer2_Auxiliary = 999021,
        [System.ComponentModel.Browsable(false)] Autotransformer2_Yd = 999022,
        [System.ComponentModel.Browsable(false)] Autotransformer1 = 999023,
        [System.ComponentModel.Browsable(false)] Autotransformer2_Rotation = 999024,
        [System.ComponentModel.Browsable(false)] Transformer2AuxOld = 999025,
        [System.ComponentModel.Browsable(false)] Transformer2AuxYOld = 999026,
        [System.ComponentModel.Browsable(false)] Transformer1Aux = 999027,
        [System.ComponentModel.Browsable(false)] Disconnector2Old = 999028,
        [System.ComponentModel.Browsable(false)] Disconnector2Phase = 999029,
        [System.ComponentModel.Browsable(false)] Disconnector2Breaker = 999030,
        [System.ComponentModel.Browsable(false)] DisconnectorOld = 999031,
        [System.ComponentModel.Browsable(false)] DisconnectorMeasuring1_Old = 999032,
        [System.ComponentModel.Browsable(false)] DisconnectorMeasuring2_Old = 999033,
        [System.ComponentModel.Browsable(false)] SeparatorOld = 999034,
        [System.ComponentModel.Browsable(false)] DrawoutSeparatorOld = 999035,
    }

    /// <summary>
    /// No values are written, so members number from 0 in declaration order: Record is 0, Comment
    /// 1, Template 2, Parameter 3, Enum 4 and Tag 5. Reordering them would change those numbers.
    /// </summary>
    public enum OperjAuditEntity
    {
        Record, Comment, Template, Parameter, Enum, Tag,
        /// <summary>
        /// Param shares 3 with Parameter, so converting 3 to text may yield either name.
        /// </summary>
        Param = Parameter,
    }

    public enum OperjBindingKind
    {
        /// <summary>
        /// Simple is 0, so an unassigned binding kind reads as having no binding.
        /// </summary>
        [System.ComponentModel.Description("Без привязки")]
        Simple = 0,
        [System.ComponentModel.Description("Оборудование")]
        Equipment = 1,
        [System.ComponentModel.Description("Подстанция")]
        Substation = 2,
        // Template kinds the operative journals' template picker filters by (020)
        [System.ComponentModel.Description("Входящий документ")]
        IncomingDocument = 3,
        [System.ComponentModel.Description("Исходящий документ")]
        OutgoingDocument = 4,
        [System.ComponentModel.Description("Протокол пользователя")]
        UserProtocol = 5,
    }

    public enum OperjParameterDataType
    {
        /// <summary>
        /// Numbering starts at 1, so default(OperjParameterDataType), which is 0, matches no named
        /// member, and Enum.IsDefined returns false for it.
        /// </summary>
        [System.ComponentModel.Description("Логический")]
        Boolean = 1,
        [System.ComponentModel.Description("Текст")]
        Text = 2,
        [System.ComponentModel.Description("Дата и время")]
        DateTime = 3,
        [System.ComponentModel.Description("Число")]
        Number = 4,
        [System.ComponentModel.Description("Выбор")]
        Enum = 5,
        [System.ComponentModel.Description("Оборудование")]
        EquipmentId = 6,
        // Names of another generation (the operative journals, 020)
        String = Text,
        /// <summary>
        /// Each second name shares its first name's number: String with Text at 2, Enumerable with
        /// Enum at 5, Numeric with Number at 4, and Eqipment with EquipmentId at 6. Either spelling
        /// therefore parses to the same value.
        /// </summary>
        Enumerable = Enum,
        Numeric = Number,
        Eqipment = EquipmentId,
    }

    public enum OperjRecordStatus
    {
        /// <summary>
        /// Draft is 0, the default, so a status that was never set counts as a draft.
        /// </summary>
        [System.ComponentModel.Description("Черновик")]
        Draft = 0,
        [System.ComponentModel.Description("Чистовик")]
        Committed = 1,
        /// <summary>
        /// Superseded takes 2, after Committed at 1.
        /// </summary>
        [System.ComponentModel.Description("Заменена")]
        Superseded = 2,
        /// <summary>
        /// Completed is hidden with Browsable(false) and equals Committed, 1. Any test for
        /// Completed is a test for Committed.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Completed = Committed,
    }

    /// <summary>
    /// Предмет экспертизы для плагина печати ярлыков
    /// </summary>
    public enum PlacardAction
    {
        /// <summary>
        /// Numbering is implicit: None is 0, Ground 1, Gap 2 and Generator 3.
        /// </summary>
        [System.ComponentModel.Description("Неизвестно")]
        None,
        [System.ComponentModel.Description("Заземление")]
        Ground,
        [System.ComponentModel.Description("Расшиновка")]
        Gap,
        [System.ComponentModel.Description("Генератор")]
        Generator,
        /// <summary>
        /// GroundPermit equals Ground, 1, so a permit cannot be told apart from a grounding action
        /// by its value.
        /// </summary>
        [System.ComponentModel.Browsable(false)] GroundPermit = Ground,
    }

    /// <summary>
    /// Позиция надписи на ярлыке на плашку
    /// </summary>
    public enum PlacardPosition
    {
        /// <summary>
        /// Center takes 0, and the eight outer positions follow row by row around it, from TopLeft
        /// at 1 to BottomRight at 8. For example, Left is 4 and Bottom is 7.
        /// </summary>
        Center,

        TopLeft,
        Top,
        TopRight,

        Left,
        Right,

        BottomLeft,
        Bottom,
        BottomRight,
        /// <summary>
        /// Aside is pinned to 9, which is the number implicit counting would give after BottomRight
        /// anyway. The explicit value keeps it fixed regardless of the members above.
        /// </summary>
        Aside = 9,
    }

    public enum ReportSpecialty
    {
        /// <summary>
        /// None is 0, the default of an unassigned specialty.
        /// </summary>
        None = 0,
        HasSingleParameter = 1,       // Параметров ровно одно
        HasMultipleParameters = 2,    // Множество параметров
        FromEvents = 3,               // из событий
        FromAlerts = 4,               // из уставок
        FromStatuses = 5,             // из статусов
        FromAnalogs = 6,              // из измерений
        FromPlacards = 7,             // из ярлыков
        FromSwitchForm = 8,           // из бланков переключения
        FromFrequencyContol = 9,      // из АЧР/ЧАПВ
        HasUserActionsCategories = 10, // Есть категории для UserActions
        FromOperJournal = 11,         // Из журнала ведения режима
        // Names of another generation (the reports document, 020)
        Events = FromEvents,
        Alerts = FromAlerts,
        Statuses = FromStatuses,
        Analogs = FromAnalogs,
        Placards = FromPlacards,
        Switch = FromSwitchForm,
        FrequencyControl = FromFrequencyContol,
        /// <summary>
        /// StatusStatistic and AnalogDynamic reuse 1 and 2, the numbers of HasSingleParameter and
        /// HasMultipleParameters. UserActions2 reuses 10.
        /// </summary>
        StatusStatistic = HasSingleParameter,
        AnalogDynamic = HasMultipleParameters,
        UserActions2 = HasUserActionsCategories,
        OperJournal = FromOperJournal,
        /// <summary>
        /// TuStatistic, TuActions and UserActions get new numbers 12 to 14, after FromOperJournal
        /// at 11. UserActions (14) is a different value from UserActions2 (10), despite the similar
        /// names.
        /// </summary>
        TuStatistic = 12,
        TuActions = 13,
        UserActions = 14,
    }

    /// <summary>
    /// Версия схемы
    /// </summary>
    public enum SchemeCustomizationId
    {
        /// <summary>
        /// Only Unknown has a written value. The rest follow implicitly: DispatchLeader is 1,
        /// DispatchArea 2, DispatchController 3 and Any 4.
        /// </summary>
        [System.ComponentModel.Description("Не задано")]
        Unknown = 0,  // Не задано

        [System.ComponentModel.Description("ДС ведение")]
        DispatchLeader, // Диспетчер слежения.

        [System.ComponentModel.Description("ДС территория")]
        DispatchArea,   // Диспетчер сетевого района.

        [System.ComponentModel.Description("ДС управление")]
        DispatchController,

        [System.ComponentModel.Description("Нет (все элементы)")]
        Any,
        /// <summary>
        /// AnyCustomization, Size and VoltageLevel all equal Any, 4. Each parses to the same value,
        /// and the text for 4 may come back as any of the four names.
        /// </summary>
        [System.ComponentModel.Browsable(false)] AnyCustomization = Any,
        // Names of another generation (scheme module 021): the voltage-level rule for all elements
        [System.ComponentModel.Browsable(false)] Size = Any,
        [System.ComponentModel.Browsable(false)] VoltageLevel = Any,
    }

    /// <summary>
    /// Флаги схемы
    /// </summary>
    [System.Flags]
    public enum SchemeFlags
    {
        /// <summary>
        /// None is 0, and HasFlag(None) is true for every value, so test a bit through its own
        /// member.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each Res member holds one bit, and its name is that bit's value in hexadecimal. For
        /// example, Res0001 is 1 &lt;&lt; 0 = 0x1, Res0040 is 1 &lt;&lt; 6 = 0x40, and Res2000 is 1
        /// &lt;&lt; 13 = 0x2000.
        /// </summary>
        Res0001 = (1 << 0),
        Res0002 = (1 << 1),
        Res0004 = (1 << 2),
        Res0008 = (1 << 3),

        /// <summary>Модель</summary>
        Model = (1 << 4),

        /// <summary>Пассивная модель</summary>
        ModelPassive = (1 << 5),

        /// <summary>
        /// Bit 6 sits between ModelPassive (0x20) and IsVisible (0x80), so the named flags
        /// interleave with the reserved ones.
        /// </summary>
        Res0040 = (1 << 6),

        /// <summary>Схема видимая</summary>
        IsVisible = (1 << 7),

        Res0100 = (1 << 8),
        Res0200 = (1 << 9),
        Res0400 = (1 << 10),
        Res0800 = (1 << 11),
        Res1000 = (1 << 12),
        Res2000 = (1 << 13),
        /// <summary>
        /// IsModel shares bit 0x10 with Model, so masking with either tests the same bit. A
        /// combined value such as Model | IsVisible = 0x10 + 0x80 = 0x90 (144) prints as a
        /// comma-separated list of names, and which of the two names appears for 0x10 is not fixed.
        /// </summary>
        IsModel = Model,
        /// <summary>
        /// The bits after the reserved block start at 1 &lt;&lt; 14 = 0x4000. Parsed is 0x10000 and
        /// IsNewStyleSchemeMdi is 0x20000, so bit 17 is the highest defined bit.
        /// </summary>
        ParentLinksConvert = (1 << 14),
        UseParentBindings = (1 << 15),
        Parsed = (1 << 16),
        IsNewStyleSchemeMdi = (1 << 17),
    }

    /// <summary>
    /// Уровень схемы
    /// </summary>
    public enum SchemeLevel
    {
        /// <summary>
        /// None is 0, the default level. DSP, below, is a second name for Substation, 1.
        /// </summary>
        None = 0,
        Substation = 1, // Параметры соответствуют принадлежности схемы СТАНЦИИ
        PowerGrid = 2, // Параметры соответствуют принадлежности схемы ЭНЕРГОСИСТЕМЕ
        // Name of another generation (the scheme document, 021)
        DSP = Substation,
    }

    // TmTopologyState and TobBindingType: Belbeno.Oik.Tm.Interfaces holds them (the same numbers, more names).

    /// <summary>
    /// Ограничения на применение виджета
    /// </summary>
    public enum WidgetSchemeScope
    {
        /// <summary>
        /// Values are single bits, 0x1, 0x2 and 0x8, with 0x4 unused, so scopes can be OR-ed:
        /// Scheme | CimScheme = 0x9. The enum lacks [Flags], so such a combination prints as its
        /// number, 9. Zero, the default, matches no member.
        /// </summary>
        Scheme = 0x1,    // Виден на графическом редакторе
        Svg    = 0x2,    // Виден на динамической схеме (схема и графическая)
        CimScheme = 0x8, // Виден на топологической схеме (ТОБ)
    }
} // namespace
