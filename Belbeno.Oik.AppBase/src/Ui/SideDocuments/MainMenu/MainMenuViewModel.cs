/*
 * Builds the main menu popup's item list and routes every item click through one command. Each
 * item carries either a delegate or a target document factory id that the shell opens. Some
 * entries appear only when app settings, user rights or the debug flag allow them. On each
 * activation the windows entry is enabled only if the shell reports extra windows. Items marked
 * HideSidePanelOnExecute have their execution bracketed by clear-space signal and clear calls on
 * the side panel and popup managers.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using AppBaseNs.ShellServices;
using AppBaseNs.Ui.Dialogs;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Utils;
using Serilog.Events;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SideDocuments.MainMenu
{
    [ViewType(typeof(MainMenuView))]
    [PopupDocument(FactoryId = "MainMenu", FactoryName = "Главное меню", DocumentType = typeof(IMainMenuDocument))]
    [Export(typeof(IMainMenuDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainMenuViewModel : Document, IMainMenuDocument, IMainMenuItemOwner
    {
        /// <summary>
        /// Kept apart from Items so OnActivate can update its IsEnabled. It is null until LoadModel
        /// runs.
        /// </summary>
        private CommandItemEx _windowsItem;

        public ICommand ItemUniversalCommand { get; }

        public BindableCollection<ItemBase> Items { get; } = new BindableCollection<ItemBase>();

        public MainMenuViewModel()
        {
            OverrideViewType(typeof(MainMenuView));

            // A single command serves every item, with the clicked CommandItemEx as its parameter.
            ItemUniversalCommand = RelayCommand.Create<CommandItemEx>(ItemExecute, null);
        }

        protected override void OnInitialize()
        {
            // Caliburn runs OnInitialize once per screen, so the item list is built a single time
            // and not duplicated on later activations.
            LoadModel();

            base.OnInitialize();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Guards against activation before LoadModel has created the item.
            if (_windowsItem == null)
            {
                return;
            }
            // если страниц только одна, то не надо раздувать список Окна
            _windowsItem.IsEnabled = Infrastructure.Shell.ExistsExtraWindows();
        }

        private void LoadModel()
        {
            _windowsItem = MakeItem("Окна", VarKeys.ExtraWindowList);
            Items.Add(_windowsItem);
            Items.Add(MakeItem("Свойства страницы", VarKeys.WorkspaceSettings));
            Items.Add(MakeItem("Диспетчер закладок", VarKeys.BookmarkManager));
            Items.Add(MakeItem("Редактор пользовательских списков", VarKeys.TmTagListsEditor));
            Items.Add(MakeItem("Настройка панелей виджетов", VarKeys.BarsManager));
            Items.Add(MakeItem("Настройка мониторинга событий", VarKeys.EventsConfigurator));
            Items.Add(MakeItem("Настройка профилей интерфейса", VarKeys.UiProfilesManager));
            Items.Add(MakeItem("Редактор плановых графиков", VarKeys.GraphicPlanList));

            // The deprecated map editor appears when app settings enable it or the debug flag is
            // set.
            if (Infrastructure.DataContext.GetAppSettings()
                    .ShowDeprecatedMap || DebugUtils.IsJohnDebug)
            {
                Items.Add(MakeItem("Редактор карты (устаревш.)", VarKeys.MapDesigner));
            }

            if (DebugUtils.IsJohnDebug)
            {
                Items.Add(MakeItem("Map", VarKeys.Map));
            }

            // Each dialog entry creates its dialog through IoC, sizes it from CoreVars, and shows
            // it modally titled with the item's display name.
            Items.Add(MakeItem("Настройки пользователя", it =>
            {
                var dialog = Infrastructure.MakeDocumentByIoC<IUserSettingsDialog>();
                dialog.Width = CoreVars.UserSettingsWindowWidth;
                dialog.Height = CoreVars.UserSettingsWindowHeight;
                Infrastructure.WindowModalService.ShowModal<IUserSettingsDialog>(dialog, it.DisplayName);
            }));

            // The global settings entry is added only for users allowed to edit global client
            // settings, or under the debug flag.
            if (Infrastructure.UserService.CanEditGlobalClientSettings() || DebugUtils.IsJohnDebug)
            {
                Items.Add(MakeItem("Настройки комплекса", it =>
                {
                    var dialog = Infrastructure.MakeDocumentByIoC<IAppSettingsDialog>();
                    dialog.Width = CoreVars.AppSettingsWindowWidth;
                    dialog.Height = CoreVars.AppSettingsWindowHeight;
                    Infrastructure.WindowModalService.ShowModal<IAppSettingsDialog>(dialog, it.DisplayName);
                }));
            }

            Items.Add(new SeparatorItem());

            Items.Add(MakeItem("О программе", VarKeys.About));
            Items.Add(MakeItem("Что нового?", VarKeys.WhatsNew));


            if (DebugUtils.IsJohnDebug)
            {
                Items.Add(new SeparatorItem());
                Items.Add(MakeItem("Экспорт CIM", _ =>
                {
                    CimExportDialog.ShowModal();
                }));

                Items.Add(MakeItem("JoDoc", new VarKey("JoDoc"), ImageUri.Open));

                Items.Add(MakeItem("TrashDoc", new VarKey("TrashDoc"), ImageUri.Open));
            }

            Items.Add(new SeparatorItem());

            // Async lambdas here convert to Action<CommandItemEx>. ItemExecute therefore does not
            // await them and reaches its clear-space step while locking or logout may still be in
            // progress.
            Items.Add(MakeItem("Заблокировать рабочее место", async _ =>
            {
                await Infrastructure.LockUi();
            }));

            Items.Add(MakeItem("Выход из системы", async _ =>
            {
                await Infrastructure.TryLogoutAsync();
            }));
        }

        private int GetCommandIndex()
        {
            // Returns 1 when the shell reports the alternative modifier is on, otherwise 0.
            return Infrastructure.Shell.IsAlternativeModifierOn() ? 1 : 0;
        }

        private ISidePanelManager FindTargetSidePanelManager()
        {
            return CoreUtils.FindSidePanelManager(this);
        }

        private IPopupManager FindTargetPopupManager()
        {
            return Infrastructure.Shell.PopupManager;
        }

        private void ItemExecute(CommandItemEx item)
        {
            // The signal is set before the action and acted on after it, for each manager that is
            // found. A missing manager is skipped.
            if (item.HideSidePanelOnExecute)
            {
                FindTargetSidePanelManager()?.SetSignalOfClearSpace();
                FindTargetPopupManager()?.SetSignalOfClearSpace();
            }

            // A delegate takes precedence over a target factory id. Only items without a delegate
            // open a document.
            if (item.ExecuteDelegate != null)
            {
                item.ExecuteDelegate(item);
            }
            else
            {
                // With the alternative modifier, the document opens in the current tab holder with
                // singleton suppression forced on. Otherwise no holder is passed and suppression
                // follows the shell's setting.
                int commandIndex = GetCommandIndex();
                if (commandIndex == 1)
                {
                    OpenTargetDocument(item, inCurTab: true, isSuppressSingleton: true);
                }
                else
                {
                    OpenTargetDocument(item, inCurTab: false, isSuppressSingleton: Infrastructure.Shell.IsSuppressSingleton());
                }
            }

            if (item.HideSidePanelOnExecute)
            {
                FindTargetSidePanelManager()?.ClearSpaceIfSignaled();
                FindTargetPopupManager()?.ClearSpaceIfSignaled();
            }
        }

        private void OpenTargetDocument(CommandItemEx item, bool inCurTab, bool isSuppressSingleton)
        {
            OpenTargetDocumentCore(item, inCurTab, isSuppressSingleton);
        }

        private void OpenTargetDocumentCore(CommandItemEx item, bool inCurTab, bool isSuppressSingleton)
        {
            // Items whose factory id is a null VarKey do nothing here.
            if (VarKey.IsNull(item.TargetDocFactoryId))
            {
                return;
            }

            // inCurTab selects the current tab holder; false passes null as the holder.
            Infrastructure.Shell.ShowDocument(item.TargetDocFactoryId, inCurTab ? Infrastructure.Shell.CurrentTabWorkspaceHolder : null, null, null, isSuppressSingleton);
        }

        /// <summary>
        /// These factory overloads pair a factory id or a delegate with either an icon URI, a Glyph
        /// or a BelbenoGlyph. The glyph variants pass no icon.
        /// </summary>
        private CommandItemEx MakeItem(string displayName, VarKey targetDocFactoryId, Uri iconUri = null)
        {
            return new CommandItemEx(this, displayName, targetDocFactoryId, iconUri);
        }

        private CommandItemEx MakeItemWithGlyph(string displayName, VarKey targetDocFactoryId, char glyph)
        {
            return new CommandItemEx(this, displayName, targetDocFactoryId, null) { Glyph = glyph};
        }

        private CommandItemEx MakeItemWithBelbenoGlyph(string displayName, VarKey targetDocFactoryId, char glyph)
        {
            return new CommandItemEx(this, displayName, targetDocFactoryId, null) { BelbenoGlyph = glyph};
        }

        private CommandItemEx MakeItem(string displayName, Action<CommandItemEx> execute, Uri iconUri = null)
        {
            return new CommandItemEx(this, displayName, execute, iconUri);
        }

        private CommandItemEx MakeItemWithGlyph(string displayName, Action<CommandItemEx> execute, char glyph)
        {
            return new CommandItemEx(this, displayName, execute, null) { Glyph = glyph };
        }

        private CommandItemEx MakeItemWithBelbenoGlyph(string displayName, Action<CommandItemEx> execute, char glyph)
        {
            return new CommandItemEx(this, displayName, execute, null) { BelbenoGlyph = glyph };
        }
    }
}
