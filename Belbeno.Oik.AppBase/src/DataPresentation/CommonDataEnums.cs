/*
 * Declares the option lists behind user settings and widget properties, such as document opening,
 * scheme drawing styles, telemetry refresh, themes and widget click actions. Each visible member
 * carries a Russian caption in a Display attribute, which a settings picker reads to build its
 * list. Extra members that equal an existing value are aliases, so parsing any of a value's names
 * gives the same number. Most aliases are marked Browsable(false) to keep them out of such lists.
 * Because several names share one number, ToString on a value may return any of its names, so the
 * number, not the name, identifies a choice.
 */
using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Option list for where an opened document is shown. Each option carries its on-screen caption
    /// in a Display attribute, which is what a settings picker shows to the user.
    /// </summary>
    public enum DocumentOpenLocation
    {
        /// <summary>
        /// Value 0 is also what default(DocumentOpenLocation) gives, so an unset field means a new
        /// tab. GlobalDocId, NewFarTab, TradeWorkspace, InNewTab and NewLinkedTab all equal 0 as
        /// well.
        /// </summary>
        [Display(Name = "В новой вкладке")]
        NewTab = 0,
        [Display(Name = "В текущей вкладке")]
        ThisTab = 1,
        [Display(Name = "В уникальной вкладке")]
        UniqueTab = 2,
        /// <summary>
        /// Overview, 3, is the popup choice. ModalDialog, InOverview and ModalWindow resolve to 3
        /// too.
        /// </summary>
        [Display(Name = "Во всплывающем окне")]
        Overview = 3,
        /// <summary>
        /// Browsable(false) hides an alias from a property grid or picker that honors that
        /// attribute. Enum.Parse still accepts the name and returns the aliased number, here 1.
        /// </summary>
        [System.ComponentModel.Browsable(false)] ActiveTab = ThisTab,
        /// <summary>
        /// GlobalDocId equals NewTab, 0, not UniqueTab.
        /// OpenDocumentWidgetCommand.OpenWithGlobalDocId is 2 and captioned as a unique tab, so
        /// mapping that command by name gives 0 while casting it by number gives UniqueTab.
        /// </summary>
        [System.ComponentModel.Browsable(false)] GlobalDocId = NewTab,
        [System.ComponentModel.Browsable(false)] ModalDialog = Overview,
        [System.ComponentModel.Browsable(false)] NewFarTab = NewTab,
        [System.ComponentModel.Browsable(false)] TradeWorkspace = NewTab,
        [System.ComponentModel.Browsable(false)] InNewTab = NewTab,
        [System.ComponentModel.Browsable(false)] InCurrentTab = ThisTab,
        [System.ComponentModel.Browsable(false)] InUniqueTab = UniqueTab,
        [System.ComponentModel.Browsable(false)] InOverview = Overview,
        /// <summary>
        /// An alias may point at another alias: ModalWindow = ModalDialog = Overview, so its value
        /// is 3.
        /// </summary>
        [System.ComponentModel.Browsable(false)] ModalWindow = ModalDialog,
        [System.ComponentModel.Browsable(false)] NewLinkedTab = NewTab,
    }

    /// <summary>
    /// Ownership of a document. Numbering starts at 1, so a default (zero) value matches none of
    /// the named members. Captions here use the Description attribute, not Display, so any code
    /// reading captions must look for that attribute.
    /// </summary>
    public enum DocumentOwnership
    {
        /// <summary>
        /// Casting 0 to DocumentOwnership gives a value that Enum.IsDefined rejects and whose
        /// ToString is "0".
        /// </summary>
        [System.ComponentModel.Description("Общедоступный")]
        Collective = 1,
        [System.ComponentModel.Description("Групповой")]
        Group = 2,
        [System.ComponentModel.Description("Личный")]
        Personal = 3,
        // Names of another generation (020's scratch document items)
        User = Personal,
        /// <summary>
        /// User and Server carry no attributes, so neither has a caption of its own. Server is 1
        /// and User is 3.
        /// </summary>
        Server = Collective,
    }

    /// <summary>
    /// The numbering 0 none, 1 name, 2 custom is shared with OpenDocumentWidgetCaptionMode,
    /// StartProcessWidgetCaptionMode and TmTagWidgetCaptionMode, so these four enums agree value by
    /// value.
    /// </summary>
    public enum OpenDocumentByTagCaptionMode
    {
        [Display(Name = "Отсутствует")]
        None = 0,
        [Display(Name = "Наименование тега")]
        Name = 1,
        [Display(Name = "Произвольная подпись")]
        Custom = 2
    }

    /// <summary>
    /// This is a two-member list whose 0 and 1 match the first two values of
    /// OpenDocumentWidgetCommand and DocumentOpenLocation.
    /// </summary>
    public enum OpenDocumentCatalogWidgetCommand
    {
        [Display(Name = "Открыть в новой вкладке")]
        OpenInNewTab = 0,
        [Display(Name = "Открыть в этой вкладке")]
        OpenInThisTab = 1
    }

    public enum OpenDocumentWidgetCaptionMode
    {
        [Display(Name = "Отсутствует")]
        None = 0,
        [Display(Name = "Наименование документа")]
        Name = 1,
        [Display(Name = "Произвольная подпись")]
        Custom = 2
    }

    /// <summary>
    /// Values 0 to 3 follow the same order as DocumentOpenLocation (new tab, this tab, unique tab,
    /// popup). Any code that casts one enum to the other by number depends on that order staying
    /// the same.
    /// </summary>
    public enum OpenDocumentWidgetCommand
    {
        [Display(Name = "Открыть в новой вкладке")]
        OpenInNewTab = 0,
        [Display(Name = "Открыть в этой вкладке")]
        OpenInThisTab = 1,
        [Display(Name = "Открыть в уникальной вкладке")]
        OpenWithGlobalDocId = 2,
        [Display(Name = "Открыть во всплывающем окне")]
        OpenOverview = 3
    }

    /// <summary>
    /// Numbering starts at 1, so zero is not a valid corner.
    /// </summary>
    public enum SettingsCornerLocation
    {
        [Display(Name = "Верхний левый угол")]
        TopLeft = 1,
        [Display(Name = "Верхний правый угол")]
        TopRight = 2,
        [Display(Name = "Нижний левый угол")]
        BottomLeft = 3,
        [Display(Name = "Нижний правый угол")]
        BottomRight = 4,
        /// <summary>
        /// Each of these hidden aliases swaps the words of its partner and equals it. For example,
        /// LeftBottom is BottomLeft, 3.
        /// </summary>
        [System.ComponentModel.Browsable(false)] LeftTop = TopLeft,
        [System.ComponentModel.Browsable(false)] RightTop = TopRight,
        [System.ComponentModel.Browsable(false)] LeftBottom = BottomLeft,
        [System.ComponentModel.Browsable(false)] RightBottom = BottomRight
    }

    public enum SettingsDocumentsTagsOrder
    {
        [Display(Name = "По алфавиту")]
        Alphabet = 0,

        [Display(Name = "По популярности")]
        Popularity = 1,
        /// <summary>
        /// Popular equals Popularity, 1, and has neither Display nor Browsable(false), so it has no
        /// caption of its own.
        /// </summary>
        Popular = Popularity,
    }

    public enum SettingsEventsArchiveDefaultStartTime
    {
        /// <summary>
        /// CurrentMonth is 0, so default(SettingsEventsArchiveDefaultStartTime) starts the archive
        /// at the beginning of the month.
        /// </summary>
        [Display(Name = "Начало месяца")]
        CurrentMonth = 0,

        [Display(Name = "Вчера (00:00)")]
        Yesterday = 1,

        [Display(Name = "Сегодня (00:00)")]
        Today = 2,

        [Display(Name = "Прошлый час (:00)")]
        PreviousHour = 3,

        [Display(Name = "Текущий час (:00)")]
        CurrentHour = 4
    }

    public enum SettingsExcelColorHighlightType
    {
        [Display(Name = "Не выделять")]
        None = 0,

        /// <summary>
        /// Stroke, 1, colors the text and Fill, 2, colors the background. The aliases Foreground
        /// and Background below map onto them without being hidden.
        /// </summary>
        [Display(Name = "Цвет текста")]
        Stroke = 1,

        [Display(Name = "Цвет заливки")]
        Fill = 2,
        // Names of another generation (the Excel dashboard, 020)
        Foreground = Stroke,
        Background = Fill,
    }

    public enum SettingsGridFontFamily
    {
        [Display(Name = "Roboto (обычный шрифт)")]
        Roboto = 0,

        [Display(Name = "Roboto Mono (моноширинный)")]
        RobotoMono = 1,

        [Display(Name = "Consolas (моноширинный)")]
        Consolas = 2,

        [Display(Name = "Courier New (моноширинный)")]
        CourierNew = 3
    }

    public enum SettingsMapCopyright
    {
        [Display(Name = "Не показывать")]
        None = 0,

        [Display(Name = "OpenStreetMap")]
        OpenStreetMap = 1
    }

    public enum SettingsMapLayersOrder
    {
        /// <summary>
        /// Value 0, the default, sorts by layer order first and then by name. Name below is an
        /// unhidden alias of Alphabet, 1, with no caption.
        /// </summary>
        [Display(Name = "По порядку слоёв + по алфавиту")]
        OrderIxAndAlphabet = 0,

        [Display(Name = "По алфавиту")]
        Alphabet = 1,

        [Display(Name = "По количеству меток")]
        PlacemarksCount = 2,

        Name = Alphabet

    }

    /// <summary>
    /// The numeric value is the cap itself, for example V1000 = 1000. Zero stands for no cap rather
    /// than a cap of zero events.
    /// </summary>
    public enum SettingsMonitorEventCountMax
    {
        [Display(Name = "Без ограничений")]
        NoRestrictions = 0,

        [Display(Name = "1000")]
        V1000 = 1000,

        [Display(Name = "5000")]
        V5000 = 5000
    }

    /// <summary>
    /// The numeric value is the greatest number of recent events to preload, for example Load100 =
    /// 100. Zero turns preloading off.
    /// </summary>
    public enum SettingsMonitorEventPreloadRecent
    {
        [Display(Name = "Не загружать")]
        None = 0,

        [Display(Name = "Не более 100 за последние сутки")]
        Load100 = 100,

        [Display(Name = "Не более 1000 за последние сутки")]
        Load1000 = 1000
    }

    /// <summary>
    /// The member names are shifted by one from their values. Imp0 is 1 and Imp3 is 4, so a
    /// member's value is its importance level plus one, and 0 is kept for "never". Keep this list
    /// in step with SettingsTableAnalogColorImportance, which uses the same numbering.
    /// </summary>
    public enum SettingsSchemeAnalogColorImportance
    {
        [Display(Name = "Никогда")]
        None = 0,

        [Display(Name = "Оперативного состояния")]
        Imp0 = 1,

        [Display(Name = "Предупредительная 2")]
        Imp1 = 2,

        [Display(Name = "Предупредительная 1")]
        Imp2 = 3,

        [Display(Name = "Аварийная")]
        Imp3 = 4
    }

    public enum SettingsSchemeBreakerStyle
    {
        [Display(Name = "Квадрат (ФСК)")]
        DefaultSquare = 0,

        [Display(Name = "Ромб")]
        Diamond = 1,

        [Display(Name = "Квадрат (красный - зеленый)")]
        SquareRedGreen = 2,

        [Display(Name = "Квадрат (зеленый - красный)")]
        SquareGreenRed = 3,

        [Display(Name = "Круг")]
        Circle = 4,

        [Display(Name = "Квадрат (прозрачный - красный)")]
        SquareTransparentRed = 5,

        [Display(Name = "Круг (прозрачный - красный)")]
        CircleTransparentRed = 6,

        [Display(Name = "Ромб (прозрачный - красный)")]
        DiamondTransparentRed = 7,

        [Display(Name = "Перпендикулярный нож")]
        Knife = 8,

        [Display(Name = "СТО Газпром")]
        Gazprom = 9,
        /// <summary>
        /// Raldeza is a distinct value, 10, not an alias. Unlike members 0 to 9 it has no Display
        /// caption, and it is not hidden.
        /// </summary>
        Raldeza = 10,
        /// <summary>
        /// The hidden aliases below map onto styles 2, 3, 5, 6 and 7.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Square = SquareRedGreen,
        [System.ComponentModel.Browsable(false)] Rus = SquareGreenRed,
        [System.ComponentModel.Browsable(false)] Oil = SquareTransparentRed,
        [System.ComponentModel.Browsable(false)] Vacuum = CircleTransparentRed,
        [System.ComponentModel.Browsable(false)] Gas = DiamondTransparentRed,
    }

    public enum SettingsSchemeDisconnectorStyle
    {
        [Display(Name = "Перпендикулярный нож (ФСК)")]
        Knife = 0,

        [Display(Name = "Поворотный нож и кружок")]
        KnifeCircle = 1,

        [Display(Name = "Цилиндр (зеленый - красный)")]
        CylinderGreenRed = 2,

        [Display(Name = "Поворотный нож и два кружка")]
        KnifeTwoCircles = 3,

        [Display(Name = "Цилиндр (прозрачный - красный)")]
        CylinderTransparentRed = 4,

        [Display(Name = "СТО Газпром")]
        Gazprom = 5,

        [Display(Name = "Большой нож (красный - зеленый)")]
        KnifeRedGreen = 6,
        /// <summary>
        /// Single is Knife, 0, so default(SettingsSchemeDisconnectorStyle) is Knife and not the
        /// member named Default.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Single = Knife,
        /// <summary>
        /// Default is a distinct value, 8, declared before Raldeza, 7. Source order does not set
        /// the numbers, so these are simply the two uncaptioned values above the captioned 0 to 6.
        /// </summary>
        Default = 8,
        [System.ComponentModel.Browsable(false)] Double = KnifeTwoCircles,
        Raldeza = 7,
        /// <summary>
        /// Each Disconnector-prefixed alias equals the member named by the rest of its name. For
        /// example, DisconnectorRaldeza is 7.
        /// </summary>
        [System.ComponentModel.Browsable(false)] DisconnectorKnifeCircle = KnifeCircle,
        [System.ComponentModel.Browsable(false)] DisconnectorCylinder = CylinderGreenRed,
        [System.ComponentModel.Browsable(false)] DisconnectorKnifeTwoCircles = KnifeTwoCircles,
        [System.ComponentModel.Browsable(false)] DisconnectorCylinderOnlyRed = CylinderTransparentRed,
        [System.ComponentModel.Browsable(false)] DisconnectorRaldeza = Raldeza,
        [System.ComponentModel.Browsable(false)] DisconnectorKnifeRedGreen = KnifeRedGreen,
    }

    public enum SettingsSchemeDrawoutStyle
    {
        [Display(Name = "По умолчанию (ФСК)")]
        Default = 0,

        [Display(Name = "Альтернативный")]
        Special = 1,

        [Display(Name = "Тележка в ремонте сбоку (Модус)")]
        ModusLike = 2,

        [Display(Name = "СТО Газпром")]
        Gazprom = 3,
        /// <summary>
        /// Members 4 to 12, apart from the Alternative alias, have no captions and are not hidden.
        /// </summary>
        FirstHalf = 4,
        LastHalf = 5,
        ReversedLastHalf = 6,
        [System.ComponentModel.Browsable(false)] Alternative = Special,
        AlternativeExtended = 7,
        RaldezaElrelio = 8,
        SubstationsQuaridor = 9,
        SubstationsRza = 10,
        /// <summary>
        /// Classic is 12 and Filled is 11, listed out of numeric order. Only the explicit numbers
        /// count.
        /// </summary>
        Classic = 12,
        Filled = 11,
    }

    public enum SettingsSchemeFont
    {
        [Display(Name = "Шрифты Модус по умолчанию")]
        ModusDefault = 0,

        [Display(Name = "Arial")]
        Arial = 1,

        [Display(Name = "Roboto")]
        Roboto = 2,

        [Display(Name = "Arial Narrow")]
        ArialNarrow = 3
    }

    public enum SettingsSchemeFuseDisconnectorStyle
    {
        [Display(Name = "По умолчанию (ФСК)")]
        Default = 0,

        [Display(Name = "СТО Газпром")]
        Gazprom = 1,
        /// <summary>
        /// Value 2 has no caption, as in SettingsSchemeGroundDisconnectorStyle below, where Raldeza
        /// is also 2.
        /// </summary>
        Raldeza = 2,
    }

    public enum SettingsSchemeGroundDisconnectorStyle
    {
        [Display(Name = "Перпендикулярный нож (ФСК)")]
        Knife = 0,


        [Display(Name = "СТО Газпром")]
        Gazprom = 1,
        Raldeza = 2,
    }

    public enum SettingsSchemeLineStyle
    {
        [Display(Name = "Сплошная линия")]
        SolidLine = 0,

        [Display(Name = "Штриховая линия")]
        DashLine = 1,

        [Display(Name = "Пунктирная линия")]
        DotLine = 2,

        [Display(Name = "Штрихпунктирная линия")]
        DashDotLine = 3,
        /// <summary>
        /// The short names Dash, Dot and DashDot are hidden aliases of values 1, 2 and 3.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Dash = DashLine,
        [System.ComponentModel.Browsable(false)] Dot = DotLine,
        [System.ComponentModel.Browsable(false)] DashDot = DashDotLine
    }
    public enum SettingsSchemeMarkOperLockStatus
    {
        /// <summary>
        /// The captions are the digits themselves, matching the values 0 and 1. WhenOn and
        /// AlwaysVisible both equal On, and NormalOff equals Off.
        /// </summary>
        [Display(Name = "0")]
        Off = 0,

        [Display(Name = "1")]
        On = 1,
        [System.ComponentModel.Browsable(false)] WhenOn = On,
        [System.ComponentModel.Browsable(false)] NormalOff = Off,
        [System.ComponentModel.Browsable(false)] AlwaysVisible = On,
    }

    /// <summary>
    /// The numeric value is the scale in percent, for example Scale140 = 140 means 1.4 times the
    /// normal size.
    /// </summary>
    public enum SettingsSchemeMarksScale
    {
        /// <summary>
        /// No member is 0, so default(SettingsSchemeMarksScale) is not a listed scale. Scale100 is
        /// the normal size.
        /// </summary>
        [Display(Name = "60%")]
        Scale60 = 60,

        [Display(Name = "100%")]
        Scale100 = 100,

        [Display(Name = "140%")]
        Scale140 = 140,
    }

    public enum SettingsSchemePointBusBarStyle
    {
        [Display(Name = "По умолчанию (ФСК)")]
        Default = 0,

        [Display(Name = "С контуром цвета шины")]
        WithBorder = 1,
        /// <summary>
        /// False is a hidden alias of Default, 0. WithBorder is the only other value.
        /// </summary>
        [System.ComponentModel.Browsable(false)] False = Default
    }

    /// <summary>
    /// The member named TopLeft is shown to the user as the default placement.
    /// </summary>
    public enum SettingsSchemeStartupLocation
    {
        [Display(Name = "По умолчанию")]
        TopLeft = 0,

        [Display(Name = "По центру (если меньше окна)")]
        Center = 1,

        [Display(Name = "По центру (+масштаб по окну)")]
        CenterFitToWindow = 2,
        /// <summary>
        /// ActualSize is a distinct value, 3, with no caption and no Browsable(false). FitToWindow
        /// is a hidden alias of CenterFitToWindow, 2.
        /// </summary>
        ActualSize = 3,
        [System.ComponentModel.Browsable(false)] FitToWindow = CenterFitToWindow,
    }

    public enum SettingsSchemeUnackedStyle
    {
        [Display(Name = "Не выделять")]
        None = 0,

        [Display(Name = "Мерцающая красная подложка")]
        BlinkingRedBackground = 1,

        [Display(Name = "Мерцающая красная граница")]
        BlinkingRedBorder = 2,

        [Display(Name = "Красная граница")]
        ConstantRedBorder = 3,
        [System.ComponentModel.Browsable(false)] Blinking = BlinkingRedBackground,
        [System.ComponentModel.Browsable(false)] BlinkingWithFrame = BlinkingRedBorder,
        [System.ComponentModel.Browsable(false)] Disabled = None,
        /// <summary>
        /// Fill is a distinct value, 4, with no caption and not hidden. Among the hidden aliases,
        /// BlinkingWithFrame and FrameAnimation both equal BlinkingRedBorder, 2, while Frame is the
        /// steady red border, 3.
        /// </summary>
        Fill = 4,
        [System.ComponentModel.Browsable(false)] Frame = ConstantRedBorder,
        [System.ComponentModel.Browsable(false)] FrameAnimation = BlinkingRedBorder,
    }

    public enum SettingsSchemeValveStyle
    {
        [Display(Name = "Вентиль (ФСК)")]
        Default = 0,

        [Display(Name = "Вентиль (черный - зеленый)")]
        BlackGreen = 1,

        [Display(Name = "Вентиль (красный - зеленый)")]
        RedGreen = 2,

        [Display(Name = "Вентиль (зеленый - красный)")]
        GreenRed = 3,
        /// <summary>
        /// The digit in each SchemeValveStyle alias is its value plus one: SchemeValveStyle2 is
        /// BlackGreen, 1, and SchemeValveStyle4 is GreenRed, 3.
        /// </summary>
        [System.ComponentModel.Browsable(false)] SchemeValveStyle2 = BlackGreen,
        [System.ComponentModel.Browsable(false)] SchemeValveStyle3 = RedGreen,
        [System.ComponentModel.Browsable(false)] SchemeValveStyle4 = GreenRed
    }

    /// <summary>
    /// Same numbering as SettingsSchemeAnalogColorImportance, with the value equal to the
    /// importance level plus one.
    /// </summary>
    public enum SettingsTableAnalogColorImportance
    {
        [Display(Name = "Никогда")]
        None = 0,

        [Display(Name = "Оперативного состояния")]
        Imp0 = 1,

        [Display(Name = "Предупредительная 2")]
        Imp1 = 2,

        [Display(Name = "Предупредительная 1")]
        Imp2 = 3,

        [Display(Name = "Аварийная")]
        Imp3 = 4
    }

    /// <summary>
    /// The values are positions in the list, not minutes. Once10Minutes is 2, not 10.
    /// </summary>
    public enum SettingsTelemetryInfoUpdateFrequency
    {
        /// <summary>
        /// Never is 0, so here the default value turns updates off.
        /// </summary>
        [Display(Name = "Не обновлять")]
        Never = 0,

        [Display(Name = "Раз в минуту")]
        Once1Minute = 1,

        [Display(Name = "Раз в 10 минут")]
        Once10Minutes = 2
    }

    /// <summary>
    /// The values are positions in the list, not seconds. Once5Seconds is 2, not 5.
    /// </summary>
    public enum SettingsTelemetryUpdateFrequency
    {
        /// <summary>
        /// By contrast, value 0 here is once a second, so default(SettingsTelemetryUpdateFrequency)
        /// is the fastest rate rather than off.
        /// </summary>
        [Display(Name = "Раз в секунду")]
        Once1Second = 0,

        [Display(Name = "Раз в 2 секунды")]
        Once2Seconds = 1,

        [Display(Name = "Раз в 5 секунд")]
        Once5Seconds = 2,

        [Display(Name = "Раз в 10 секунд")]
        Once10Seconds = 3
    }

    public enum SettingsTheme
    {
        /// <summary>
        /// Light is 0 and so is the default theme.
        /// </summary>
        [Display(Name = "Светлая")]
        Light = 0,

        [Display(Name = "Тёмная")]
        Dark = 1,

        [Display(Name = "Светлая - Серая")]
        LightGrayHighContrast = 2
    }

    public enum SettingsToastType
    {
        /// <summary>
        /// None, 0, shows no toasts and is the default value. System is the only other choice.
        /// </summary>
        [Display(Name = "Не отображать")]
        None = 0,

        [Display(Name = "Системные уведомления")]
        System = 1
    }

    public enum StartProcessWidgetCaptionMode
    {
        [Display(Name = "Отсутствует")]
        None = 0,
        [Display(Name = "Имя программы/документа")]
        Name = 1,
        [Display(Name = "Произвольная подпись")]
        Custom = 2
    }

    /// <summary>
    /// OpenChart is 1 here but 2 in TmStatusWidgetClickCommand, so the two click enums do not
    /// convert into each other by number.
    /// </summary>
    public enum TmAnalogWidgetClickCommand
    {
        [Display(Name = "Отсутствует")]
        None = 0,
        [Display(Name = "Открыть график")]
        OpenChart = 1,
        /// <summary>
        /// SimpleGraphReport is a hidden alias of OpenChart, 1.
        /// </summary>
        [System.ComponentModel.Browsable(false)] SimpleGraphReport = OpenChart,
    }

    public enum TmStatusWidgetClickCommand
    {
        [Display(Name = "Отсутствует")]
        None = 0,
        [Display(Name = "Открыть архив событий")]
        OpenEventsArchive = 1,
        [Display(Name = "Открыть график")]
        OpenChart = 2,
        [Display(Name = "Подать команду ТУ")]
        Telecontrol = 3,
        [System.ComponentModel.Browsable(false)] EventsArchive = OpenEventsArchive,
        /// <summary>
        /// SimpleGraph equals OpenChart, which is 2 here, and EventsArchive equals
        /// OpenEventsArchive, 1.
        /// </summary>
        [System.ComponentModel.Browsable(false)] SimpleGraph = OpenChart,
    }

    public enum TmTagWidgetCaptionMode
    {
        [Display(Name = "Отсутствует")]
        None = 0,
        [Display(Name = "Наименование параметра")]
        Name = 1,
        [Display(Name = "Произвольная подпись")]
        Custom = 2
    }

    public enum TmTagWidgetFontSize
    {
        [Display(Name = "Обычный")]
        Regular = 0,
        [Display(Name = "Меньше")]
        Smaller = 1,
        [Display(Name = "Больше")]
        Larger = 2,
        [Display(Name = "Ещё больше")]
        EvenLarger = 3,
        /// <summary>
        /// Auto is a distinct value, 4, with no caption and not hidden. The hidden aliases put
        /// three names on 0 (M, Medium, Normal), two on 1 (S, Small) and one on 2 (Large).
        /// EvenLarger has no alias.
        /// </summary>
        Auto = 4,
        [System.ComponentModel.Browsable(false)] M = Regular,
        [System.ComponentModel.Browsable(false)] S = Smaller,
        [System.ComponentModel.Browsable(false)] Large = Larger,
        [System.ComponentModel.Browsable(false)] Medium = Regular,
        [System.ComponentModel.Browsable(false)] Small = Smaller,
        [System.ComponentModel.Browsable(false)] Normal = Regular,
    }

    public enum TmTelecontrolWidgetCommand
    {
        [Display(Name = "Переключить")]
        Switch = 0,
        [Display(Name = "Включить")]
        SwitchOn = 1,
        [Display(Name = "Отключить")]
        SwitchOff = 2,
        /// <summary>
        /// Auto is an alias of Switch, 0, the toggle command, so it is also the default value. On
        /// and Off alias 1 and 2.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Auto = Switch,
        [System.ComponentModel.Browsable(false)] On = SwitchOn,
        [System.ComponentModel.Browsable(false)] Off = SwitchOff,
    }
}
