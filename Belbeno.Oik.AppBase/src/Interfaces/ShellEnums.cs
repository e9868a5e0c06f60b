namespace AppBaseNs.Interfaces
{
    /// <summary>The side of the main window a side panel or a widget bar stands on.</summary>
    public enum Sides { None = 0, Left, Top, Right, Bottom }

    /// <summary>How a side or popup item behaves when shown and hidden.</summary>
    [Flags]
    public enum SideItemFlags
    {
        None = 0,
        UsesHeader = 1,
        UsesCloseButton = 2,
        UsesMaximizeButton = 4,
        MaximizedOnShow = 8,
        StaysOpen = 16,
        IsDisposeDocumentOnHide = 32,
    }

    public enum SideItemMarginType { Zero, Top1, Top2 }

    /// <summary>Where a workspace holder lives: a tab of the shell, an extra window or the split panel.</summary>
    public enum WorkspaceOwnerType { None, ShellTabs, ShellWindows, ShellSplit }

    /// <summary>What of a holder's content the user may not change.</summary>
    public enum WorkspaceHolderLockSeverity { None, Overlays, HideCaption, BedInstance, Report }

    public enum WorkspaceType { None, Canvas, Tiles }

    /// <summary>How a widget follows a link to a point.</summary>
    public enum WidgetLinkType { Undefined, ToDocumentPoint, ToScreenPointTemporary, ToScreenPointForAllDocuments }

    /// <summary>How a widget's settings take the key of their target.</summary>
    public enum KeyInputMethod
    {
        None,
        Default,
        DefaultWithChoicesComboBox,
        DefaultWithChoicesDialog,
        TmaStatus,
        TmaAnalog,
        TmaAccum,
        TmAddrList,
        DocumentDocId,
        DocumentTagDocId,
        BookmarkDocId,
        TmTagListDocId,
        TmEventMonitorDocId,
        UiProfileDocId,
        KeyInput = TmaStatus,
        Compact = TmaAnalog,
        Method2 = TmaStatus,
        AnDOrCRTMA = TmaAnalog,
        SingleAnalog = TmaAnalog,
        KeyWithQuickEdit = TmaAnalog,
        TmPoint = TmaAnalog,
        LiveEventMonitorChoice = TmEventMonitorDocId,
        ComboBox = DefaultWithChoicesComboBox,
        SelectComboItem = DefaultWithChoicesComboBox,
        ComboBoxOfTag = DocumentTagDocId,
        DocumentPinning = DocumentDocId,
        ShelfTile = BookmarkDocId,
    }

    public enum RunnerStatus { None, NotStarted, Starting, Started }

    public enum ProcessResult { Undefined, Success, Error, Canceled }

    public enum PollingStartApproach { None, Simple, Smart,
        OnSubsequentActivations = 3,
        DelayInForeground = 4,
        OnActivate = 5,
        WhenDocumentIsActive = 6,
        DataSource = 7,
        ConnectionChanged = 8,
        Immediate = 9,
        FirstActivation = 10,
        Deferred = 11,
        WhenDocumentBeingActivated = 12,
        Activated = 13,
        ActivationOnly = 14,
        FromVisible = 15,
        AfterTransitionToSteadyView = 16,
        ManuallyByParent = 17,
        OnActivation = OnActivate,
        OnFirstActivating = FirstActivation,
        CurrentContextOnly = 18,
        RefreshAfterStart = 19,
        WhileWidgetIsVisible = 20,
        Strategy = 21,
        StartWhileAtLeastOneViewIsVisible = 22,
        Deep = 23,
        ChildIterations = 24,
        NextTimeOnlyNow = 25,
        AfterInit = 26,
        ImmediatlyFromOwnerActivation = 27,
        AfterActivation = 28,
        NotBeginDetermined = 29,
        WhenFirstTime = FirstActivation,
        OnViewAttaching = 30,
        Always = 31,
        Manual = 32,
        WhenWidgetVisible = WhileWidgetIsVisible,
        OnLoginOnly = 33,
        Immediately = Immediate,
        ByNeed = 34,
        Any = 35,
        Regular = 36,
        FromDegreeOrder = 37,
        AfterContentLoaded = 38,
        ByTicks = 39,
        AfterFirstOpen = 40,
        ManualOnly = Manual,
        Activate = OnActivate,
        OnDocumentActivation = 41,
        View = 42,
        WhenActive = WhenDocumentIsActive,
        RestartAfterDocumentActivation = 43,
        BeforePrologue = 44,
        MultipleCalls = 45,
        DeferredUntilForeground = DelayInForeground,
        BeforeViewLoaded = 46,
        StartAfterDrawing = 47,
        InstantStart = Immediate,
    }

    public enum PollingState { None, Started, Suspended, Resumed, Stopped }

    public enum ShellPlusButtonState { Plus, Close, Disabled }

    public enum TextBoxState { Undefined1, Undefined2, SelectAll, CaretToBegin, CaretToEnd }

    public enum ToastLevel { Info, Error }
}

namespace AppBaseNs.Interfaces
{
    /// <summary>Where a loop runner stands: in its job, asleep between jobs, or neither.</summary>
    public enum LoopPoint { Undefined, InJob, InSleep }

    /// <summary>The stage of a process dialog's work.</summary>
    public enum ProcessStage { Undefined, Started, Done }

    /// <summary>Which settings a settings dialog shows: none, the last saved, or new ones.</summary>
    public enum SettingsType { None, LastSettings, NewSettings }

    /// <summary>A workspace that hands out its services (the modal screen) to the documents in it.</summary>
    public interface IServiceCollection
    {
        System.Collections.IEnumerable GetServices();
    }

    /// <summary>How a scheme document opens: the page, edit mode and what to highlight (Shell.OpenScheme).</summary>
    public class SchemeContext
    {
        public int? PageId { get; set; }
        public bool IsEditMode { get; set; }
        public int? ElementToHighlight { get; set; }
        public string ElementNameToHighlight { get; set; }
        public Belbeno.Oik.Tm.Interfaces.TmAddr TmAddrToHighlight { get; set; }
    }
}
