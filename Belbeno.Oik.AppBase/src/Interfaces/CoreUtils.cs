/*
 * WPF helpers: short text for connection states and visual elements, and lookup of the workspace,
 * side panel manager or dialog service for a starting object. The lookups walk ancestors with
 * ModelUtility.FindAncestor and fall back to the shell from IoC. Further helpers check whether an
 * element shows in a container and sleep in steps that a callback can stop. The lookups need an
 * IInfrastructure registered in IoC.
 */
using AppBaseNs.Windows;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Tin.Core;
using Belbeno.Oik.Utils;
using AppBaseNs.TmServices;

namespace AppBaseNs.Interfaces
{
    public static class CoreUtils
	{
        public static string ToText(this SqlConnectionState value)
        {
            // Normal gives an empty string; a value outside the three listed gives "?".
            switch (value)
            {
                case SqlConnectionState.Normal: return string.Empty;
                case SqlConnectionState.ReadOnly: return "Активен резервный сервер - запись в базу данных запрещена";
                case SqlConnectionState.NoConnection: return "Нет связи с базой данных";
                default: return "?";
            }
        }
        public static string GetRootInfo(DependencyObject value)
        {
            if (value == null)
                return null;
            FrameworkElement element;
            // Result is "[root]#[element]" built with ToString below, or null when no root is
            // found.
            DependencyObject root = VisualTreeUtility.GetRoot(value, out element);
            if (root != null)
                return $"[{ToString(root)}]#[{ToString(element)}]";
            return null;
            
        }

        public static string ToString(object value)
        {
            if (value == null)
                return null;
            if (value is FrameworkElement element)
            {
                if (!String.IsNullOrEmpty(element.Name))
                    return "n:" + element.Name;
            }
            // Named FrameworkElements give "n:" plus the name; other text is kept up to 20
            // characters, beyond that only "t:" plus the type name, e.g. an unnamed Grid printing
            // "System.Windows.Controls.Grid" (28 characters) gives "t:Grid".
            string result = value.ToString();
            if (result.Length <= 20)
                return result;

            return "t:" + value.GetType().Name;
        }

        public static string ToStringEx(object value)
        {
            if (value == null)
                return null;

            string result = null;
            object dataContext = null;
            if (value is FrameworkElement element)
            {
                dataContext = element.DataContext;
                if (!String.IsNullOrEmpty(element.Name))
                    result = "n:" + element.Name;
            }
            if (result == null)
            {
                result = value.ToString();
                if (result.Length > 20)
                    result = "t:" + value.GetType().Name;
            }
            // Appended even to a named element, so the label shows both the name and the data
            // context type.
            if (dataContext != null)
                result += " DataContext=" + dataContext.GetType().Name;

            return result;
        }

        public static IWorkspaceHolder FindWorkspaceHolder(object start)
		{
            if (start != null)
            {
                // The nearest ancestor wins; the shell's current tab holder is used only for a
                // null start or when none is found.
                var workspaceHolder = ModelUtility.FindAncestor<IWorkspaceHolder>(start);
                if (workspaceHolder != null)
                    return workspaceHolder;
            }

            return IoC.Get<IInfrastructure>().Shell.CurrentTabWorkspaceHolder;
		}
		public static IWorkspace FindWorkspace(object start)
		{
            var workspaceHolder = FindWorkspaceHolder(start);
            return workspaceHolder?.Workspace;
        }

		public static ISidePanelManager FindSidePanelManager(object start)
		{
            if (start != null)
            {
                // An owner of a manager is checked before a manager itself; once an owner is found
                // its SidePanelManager is returned, even if null, without the shell fallback.
                var home = ModelUtility.FindAncestor<IHaveSidePanelManager>(start);
                if (home != null)
                    return home.SidePanelManager;
                var manager = ModelUtility.FindAncestor<ISidePanelManager>(start);
                if (manager != null)
                    return manager;
            }
            return IoC.Get<IInfrastructure>().Shell.SidePanelManager;
        }

        /// <summary>
        /// Every place but WindowModal becomes WorkspaceModal, so the LocalUnmodal branch of
        /// GetRelevantDialogService is never reached from here.
        /// </summary>
        public static IModalService GetModalService(object start, DialogPlace preferredPlace)
        {
            // явно изменяем возможность Unmodal
            if (preferredPlace != DialogPlace.WindowModal)
                preferredPlace = DialogPlace.WorkspaceModal; 
            return  (IModalService)GetRelevantDialogService(start, preferredPlace);
        }
        public static IDialogService GetRelevantDialogService(object start, DialogPlace preferredPlace)
        {
            // Order: modal mode, a WindowModal request or a null start pick the window service;
            // then a visible modal screen of the nearest workspace; then a local unmodal service
            // if asked for and not full; else the workspace's service, or the window service.
            var infra = IoC.Get<IInfrastructure>();
            // если модальный режим, то только Window
            if (infra.IsModalMode || preferredPlace == DialogPlace.WindowModal || start == null)
                return infra.WindowModalService;
            // предпочтительное место - unmodal - только: LocalUnmodal/WindowUnmodal/WorkspaceModal
            IWorkspaceModalService workspaceModalService = null;
            var workspace = ModelUtility.FindAncestor<IWorkspace>(start);
            if (workspace != null)
            {
                workspaceModalService = workspace.ModalScreen as IWorkspaceModalService;
                // если есть модальный экран в воркспейсе, он доминирует
                if (workspace.ModalScreen?.Visible == true)
                    return workspaceModalService;
            }
            // если LocalUnmodal, то ищем ближайший LocalUnmodal 
            if (preferredPlace == DialogPlace.LocalUnmodal && ModelUtility.TryFindService<ILocalUnmodalService>(start, out ILocalUnmodalService localUnmodalService))
            {
                // A limit of 0 or less disables local dialogs; e.g. with limit 2, a service
                // holding 1 dialog is used and one holding 2 falls through.
                int dialogCountMax = 1; // по умолчанию
                if (JoFeature.CustomDialogCountMax.IsEnabled)
                    dialogCountMax = infra.DataContext.GetUserSettings().DialogCountMax;
                if (dialogCountMax > 0 && localUnmodalService.DialogCount < dialogCountMax)
                    return localUnmodalService;
            }
            // в настоящее время только "LocalUnmodal" (при заданном параметре) - изменяем поведение
            return workspaceModalService as IDialogService ?? infra.WindowModalService;
        }
        public static bool InFullView(FrameworkElement element, FrameworkElement container)
        {
            if (element.IsVisible == false)
                return false;
            // element
            var lefttop = element.TransformToAncestor(container).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            var rect = new Rect(0, 0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(lefttop.TopLeft) || rect.Contains(lefttop.BottomRight);
        }

        public static Task SplittedSleepAsync(int stepInMilliseconds, int stepCount, Func<bool> breakFunc)
        {
            // Blocks a thread pool thread for the whole wait.
            return Task.Run(() => SplittedSleep(stepInMilliseconds, stepCount, breakFunc));
        }
        public static void SplittedSleep(int stepInMilliseconds, int stepCount, Func<bool> breakFunc)
        {
            int memStep = stepInMilliseconds;
            int memStepCount = stepCount;
            // breakFunc runs after every step but the last: stepCount 3 sleeps, checks, sleeps,
            // checks, sleeps; zero or less returns at once; a null breakFunc waits the full time.
            while (stepCount-- > 0)
            {
                Thread.Sleep(stepInMilliseconds);
                if (stepCount == 0)
                    break;
                if (breakFunc != null && breakFunc())
                {
                    JoLog.Write(Serilog.Events.LogEventLevel.Information, JoEventIdRichType.APP_INFO, 100, () => $"SplittedSleep Break {memStep}ms {memStepCount}, remain:{stepCount}");
                    break;
                }
            }
        }

        /// <summary>Adds the items in their order (a grid's column collection).</summary>
        public static void AddRange<T>(this System.Collections.ObjectModel.Collection<T> collection, System.Collections.Generic.IEnumerable<T> items)
        {
            // Each item goes through Add, so a derived collection sees one insertion per item.
            foreach (var item in items)
                collection.Add(item);
        }
    }

}
