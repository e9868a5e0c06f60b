/*
 * Declares enumerations for dialog headers, where dialogs come from and where they are placed,
 * display naming, appearance, chart data source, chart time span and chart data mode. Many members
 * are aliases that share the value of another member. Which name `Enum.ToString` returns for such
 * a value is not defined. Display attributes give user-facing Russian labels. `Browsable(false)`
 * hides aliases from UI that honours that attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Backed by short. Undefined is 0 and is the default.
    /// </summary>
    public enum DialogHeaderType : short
    {
        /// <summary>
        /// Implicit numbering gives `NoHeader` 1, `NoHeaderAndOverlay` 2, `NormalHeader` 3,
        /// `ThinHeader` 4 and `ThinHeaderAndOverlay` 5.
        /// </summary>
        Undefined,
        NoHeader,
        NoHeaderAndOverlay,
        NormalHeader,
        ThinHeader,
        ThinHeaderAndOverlay,
        /// <summary>
        /// Every member from here on is an alias of 1, 3, 4 or 5, so the enum holds only six
        /// distinct values. A switch with case labels for both `Title` and `NormalHeader` does not
        /// compile, because the two are equal.
        /// </summary>
        Title = NormalHeader,
        Infrastructural = NormalHeader,
        Modern = ThinHeader,
        Overlay = ThinHeaderAndOverlay,
        AsEditableEntity = NormalHeader,
        CloseHeader = NormalHeader,
        Normal = NormalHeader,
        Window = NormalHeader,
        WithoutButtons = NoHeader,
        New = NormalHeader,
        OkClose = NormalHeader,
        Bar = ThinHeader,
        CloseOnly = ThinHeader,
        DocumentUpdate = NormalHeader,
    }

    /// <summary>
    /// Unknown is 0, so an unset genesis reads as Unknown.
    /// </summary>
    public enum DialogGenesis
    {
        Unknown = 0,
        /// <summary>
        /// Implicit numbering gives `GlobalModal` 1, `LocalModal` 2 and `LocalUnmodal` 3.
        /// </summary>
        GlobalModal,
        LocalModal,
        LocalUnmodal,
    }

    /// <summary>
    /// GlobalModal is 0 here, unlike DialogGenesis, so never cast between the two.
    /// </summary>
    public enum DialogPlace
    {
        /// <summary>
        /// `WorkspaceModal` is 1 and `LocalUnmodal` is 2. As an example,
        /// `DialogGenesis.LocalUnmodal` (3) cast to this type becomes `WindowModal`.
        /// </summary>
        GlobalModal,
        WorkspaceModal,
        LocalUnmodal,
        WindowModal = 3,
        /// <summary>
        /// These aliases map `Inner`, `Bed` and `PopupMouseAbsolute` to 2, `MainWindow` to 3 and
        /// `BlockOverlay` to 1, leaving four distinct values.
        /// </summary>
        Inner = LocalUnmodal,
        Bed = LocalUnmodal,
        MainWindow = WindowModal,
        PopupMouseAbsolute = LocalUnmodal,
        BlockOverlay = WorkspaceModal,
    }

    public enum DisplayNameType
    {
        /// <summary>
        /// `Identity` is 0 and is the default.
        /// </summary>
        Identity,
        IdentityAndContent,
        Content,
    }

    /// <summary>
    /// Unknown is first and is the default.
    /// </summary>
    public enum AppearanceType
    {
        Unknown,
        Widget,
        DataGrid
    }

    /// <summary>Тип данных в DbConnector.TmArchiveViews, который используется для источника графика</summary>
    public enum ChartSourceType
    {
        /// <summary>Быстрый архив</summary>
        ImpulseArchive = 1,
        /// <summary>Ретроспектива</summary>
        Retro = 2,
        /// <summary>Быстрый архив, агрегированный интервалами времени</summary>
        ImpulseArchiveSlices = 3,
        /// <summary>
        /// `DbCrews` and `FrequencyControl` have no alias. The three `Db`/`Retrospective` names
        /// below reuse 3, 1 and 2, so valid values run 1 to 5 and 0 matches no member.
        /// </summary>
        DbCrews = 4,
        DbAverage = ImpulseArchiveSlices,
        DbImpulse = ImpulseArchive,
        Retrospective = Retro,
        FrequencyControl = 5,
    }
    /// <summary>
    /// Values start at 1, so default(ChartTimeSpan), which is 0, matches no member. From
    /// CurrentHour on, the names denote calendar periods rather than fixed lengths. Display names
    /// are shown to users.
    /// </summary>
    public enum ChartTimeSpan
    {
        [Display(Name = "30 секунд")]
        ThirtySeconds = 1,
        [Display(Name = "1 минута")]
        OneMinute = 2,
        [Display(Name = "5 минут")]
        FiveMinutes = 3,
        [Display(Name = "15 минут")]
        FifteenMinutes = 4,
        [Display(Name = "30 минут")]
        ThirtyMinutes = 5,
        [Display(Name = "1 час")]
        OneHour = 6,
        [Display(Name = "6 часов")]
        SixHours = 7,
        [Display(Name = "Сутки")]
        OneDay = 8,
        [Display(Name = "3 дня")]
        ThreeDays = 9,
        [Display(Name = "7 дней")]
        SevenDays = 10,
        [Display(Name = "Месяц")]
        OneMonth = 11,
        [Display(Name = "Текущий час")]
        CurrentHour = 12,
        [Display(Name = "Предыдущий час")]
        PreviousHour = 13,
        [Display(Name = "Сегодня")]
        Today = 14,
        [Display(Name = "Вчера")]
        Yesterday = 15,
        [Display(Name = "Текущий месяц")]
        CurrentMonth = 16,
        [Display(Name = "Предыдущий месяц")]
        PreviousMonth = 17,
        /// <summary>
        /// These hidden names carry no Display attribute and reuse the value of a listed member.
        /// For example, `LastDay` and `Day` both equal `OneDay`, which is 8.
        /// </summary>
        [System.ComponentModel.Browsable(false)] Last5Minutes = FiveMinutes,
        [System.ComponentModel.Browsable(false)] Last6Hours = SixHours,
        [System.ComponentModel.Browsable(false)] Last3Days = ThreeDays,
        [System.ComponentModel.Browsable(false)] LastDay = OneDay,
        [System.ComponentModel.Browsable(false)] Last30Seconds = ThirtySeconds,
        [System.ComponentModel.Browsable(false)] LastMinute = OneMinute,
        [System.ComponentModel.Browsable(false)] Last15Minutes = FifteenMinutes,
        [System.ComponentModel.Browsable(false)] Last30Minutes = ThirtyMinutes,
        [System.ComponentModel.Browsable(false)] LastHour = OneHour,
        [System.ComponentModel.Browsable(false)] LastWeek = SevenDays,
        [System.ComponentModel.Browsable(false)] LastMonth = OneMonth,
        [System.ComponentModel.Browsable(false)] Day = OneDay,
        /// <summary>
        /// `TwoMinute`, `TenMinute`, `Hour` and `Month` take the new values 18 to 21 rather than
        /// aliasing. A switch over the displayed members does not cover them. `Hour` (20) is not
        /// `OneHour` (6), and `Month` (21) is not `OneMonth` (11).
        /// </summary>
        [System.ComponentModel.Browsable(false)] TwoMinute = 18,
        [System.ComponentModel.Browsable(false)] TenMinute = 19,
        [System.ComponentModel.Browsable(false)] HalfHour = ThirtyMinutes,
        [System.ComponentModel.Browsable(false)] Hour = 20,
        [System.ComponentModel.Browsable(false)] Week = SevenDays,
        [System.ComponentModel.Browsable(false)] Month = 21,
    }

    /// <summary>
    /// Slices is 0 and is the default mode.
    /// </summary>
    public enum ChartDataMode
    {
        /// <summary>
        /// Implicit numbering gives `Averages` 1 and `Instant` 2.
        /// </summary>
        [Display(Name = "Срезы")]
        Slices,
        [Display(Name = "Средние + макс/мин")]
        Averages,
        [Display(Name = "Мгновенные")]
        Instant,
        /// <summary>
        /// All five hidden names alias the three values above, so the mode still has only 0, 1 and
        /// 2.
        /// </summary>
        [System.ComponentModel.Browsable(false)] CutData = Slices,
        [System.ComponentModel.Browsable(false)] InstantValues = Instant,
        [System.ComponentModel.Browsable(false)] AverageValues = Averages,
        [System.ComponentModel.Browsable(false)] Slice = Slices,
        [System.ComponentModel.Browsable(false)] Average = Averages,
    }

}
