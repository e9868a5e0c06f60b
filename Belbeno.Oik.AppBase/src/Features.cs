/*
 * Supplies feature flags whose state comes from the application stage. StageFlag builds four
 * shared flag objects. Each one compares against an AppStage value that StageFlag reads from
 * AppStageInfo.Current during its static initialization. Feature and JoFeature properties hand out
 * one of those shared instances, so callers branch on IsEnabled or IsDisabled without checking the
 * stage themselves. JoFeature.MyDevOnly adds a further DebugUtils check on top of the Dev stage
 * and caches the flag it picks. Feature also carries plain integer verbosity levels for loop
 * logging.
 */
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs {
    /// <summary>
    ///     Тестирование, используя AppStage и IioServices
    /// </summary>
    public static class Feature {
        /// <summary>
        /// All four properties return the same StageFlag.Dev instance, so they are on or off
        /// together.
        /// </summary>
        public static FeatureFlag Search => StageFlag.Dev;
        public static FeatureFlag EmptyPageTest => StageFlag.Dev;
        public static FeatureFlag SplitLayout => StageFlag.Dev;
        public static FeatureFlag DevOnly => StageFlag.Dev;

        // Verbosities of the loops' messages in their JoLogCategory topic (as the TM services' loops:
        // failures 5, lifecycle 20).
        public const int AsyncPoll = 5;
        /// <summary>
        /// Helper messages sit between failures and lifecycle, and corner-case messages sit above
        /// lifecycle.
        /// </summary>
        public const int AsyncPollHelper = 10;
        public const int LoopLifecycleLog = 20;
        public const int AsyncPollCorner = 30;
    }

    /// <summary>
    /// Instances are created once and shared, so every property that returns the same flag gives
    /// the identical object.
    /// </summary>
    internal static class StageFlag {
        public static readonly FeatureFlag Dev = new DevFlag();
        public static readonly FeatureFlag DevOrAlpha = new DevOrAlphaFlag();
        public static readonly FeatureFlag Always = new AlwaysFlag();
        public static readonly FeatureFlag Never = new NeverFlag();
        /// <summary>
        /// This is read once, so each IsEnabled below compares against the stored value.
        /// </summary>
        private static readonly AppStage Stage = AppStageInfo.Current;

        private class DevFlag : FeatureFlag {
            public override bool IsEnabled => Stage == AppStage.Dev;
        }

        private class DevOrAlphaFlag : FeatureFlag {
            /// <summary>
            /// Any stage other than Dev or Alpha gives false.
            /// </summary>
            public override bool IsEnabled => Stage is AppStage.Dev or AppStage.Alpha;
        }

        private class AlwaysFlag : FeatureFlag {
            public override bool IsEnabled => true;
        }

        private class NeverFlag : FeatureFlag {
            public override bool IsEnabled => false;
        }
    }

    /// <summary>
    /// Subclasses supply only IsEnabled, and IsDisabled is always its negation.
    /// </summary>
    public abstract class FeatureFlag {
        /// <summary>
        ///     Удобнее использовать на случай, если ветка флага была реализована через IF конструкцию.
        /// </summary>
        public abstract bool IsEnabled { get; }

        public bool IsDisabled => !IsEnabled;
    }

    public static class JoFeature {
        private static FeatureFlag? _myDevOnly;

        /// <summary>
        /// The first read decides and caches the choice. When the DebugUtils check is false the
        /// result is Never, so flags built on MyDevOnly stay off even in the Dev stage. Later reads
        /// return the cached instance.
        /// </summary>
        public static FeatureFlag MyDevOnly => _myDevOnly ??= DebugUtils.IsJohnDebug ? StageFlag.Dev : StageFlag.Never;

        public static bool IsMyDevOnly => MyDevOnly.IsEnabled;

        /// <summary>
        ///     Кнопка "Начать"
        /// </summary>
        public static FeatureFlag ShowStartTiming => MyDevOnly;

        /// <summary>
        ///     Показ кнопок и фильтров в ИО и ПБ
        /// </summary>
        public static FeatureFlag ShowMenuTiming => StageFlag.Never;

        /// <summary>
        ///     Использовать фильтр в AddressKRsUpdater, разрешающий только 603 пикет и 4103-6101 участки
        /// </summary>
        public static FeatureFlag AddrFilter => StageFlag.Never;

        public static FeatureFlag KickConnectionKeeper => StageFlag.Dev;
        public static FeatureFlag ChopTheDead => MyDevOnly;
        /// <summary>
        /// Never flags keep their branch off on every stage.
        /// </summary>
        public static FeatureFlag StartPageToHistory => StageFlag.Never;

        /// <see cref="AppBaseNs.InfrastructureNs.MemoryLeakPatch"/>
        public static FeatureFlag MemoryLeakPatch => StageFlag.Always;

        /// <see cref="AppBaseNs.Ui.UiLibBehaviors.DragMoveBehavior"/>
        public static FeatureFlag DragMovePatch => StageFlag.Always;

        /// <summary>
        /// This is a FeatureFlag, unlike the integer Feature.LoopLifecycleLog constant of the same
        /// name. The flag decides whether logging happens, and the constant gives its verbosity.
        /// </summary>
        public static FeatureFlag LoopLifecycleLog => StageFlag.DevOrAlpha;
        public static FeatureFlag SqlDebug => StageFlag.DevOrAlpha;
        public static FeatureFlag UnhandledExceptionDialog => StageFlag.DevOrAlpha;
        public static FeatureFlag EmptyAlertsWarning => StageFlag.DevOrAlpha;
        public static FeatureFlag DevOnlySettings => StageFlag.Dev;
        public static FeatureFlag CustomDialogCountMax => StageFlag.Dev;
        public static FeatureFlag LiveEventsOptimization => StageFlag.Dev;

        public static FeatureFlag Patch1 => StageFlag.Always;

        public static FeatureFlag ReloginDynamicResources => StageFlag.Dev;
        public static FeatureFlag SupportSqlMode => StageFlag.Always;
        public static FeatureFlag CustomizedCallCimGenerator => StageFlag.Never;
    }
}
