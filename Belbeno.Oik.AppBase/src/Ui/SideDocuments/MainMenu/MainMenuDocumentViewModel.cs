/*
 * Builds and runs the popup main menu. On first initialization LoadModel fills Items with
 * CommandItemEx entries and separators, showing some entries only when the user may edit global
 * client settings, an app setting is on, or the DebugUtils debug check passes. Every entry shares
 * ItemUniversalCommand and passes itself as its parameter, so each click lands in ItemExecute.
 * ItemExecute either calls the item's delegate or opens its target document by factory id,
 * choosing the tab and singleton handling from the shell's modifier state. It also wraps the
 * action in side-panel and popup clear-space calls. The TopologyDesignerPlugin classes start
 * external editor programs with the current login.
 */
using System;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.Ui.Dialogs;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SideDocuments.MainMenu
{
    /// <summary>
    /// NonShared creation gives every import a fresh instance, so each menu builds its own Items
    /// and its own windows entry.
    /// </summary>
    [PopupDocument(FactoryId = "MainMenu", DocumentType = typeof(IMainMenuDocument), FactoryName = "Главное меню")]
    [System.ComponentModel.Composition.Export(typeof(IMainMenuDocument))]
    [System.ComponentModel.Composition.PartCreationPolicy(
        System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class MainMenuDocumentViewModel : Document, IMainMenuDocument, IOrderParentContextResources, IMainMenuItemOwner
    {
        /// <summary>
        /// Kept so that OnActivate can refresh its IsEnabled state; it stays null until LoadModel
        /// runs.
        /// </summary>
        private CommandItemEx _windowsItem;

        public System.Windows.Input.ICommand ItemUniversalCommand { get; }

        public BindableCollection<ItemBase> Items { get; } = new();

        public MainMenuDocumentViewModel()
        {
            // This must be assigned before LoadModel runs, because every CommandItemEx copies
            // owner.ItemUniversalCommand in its constructor. Items built earlier would hold a null
            // command.
            ItemUniversalCommand = RelayCommand.Create<CommandItemEx>(ItemExecute);
        }

        protected override void OnInitialize()
        {
            LoadModel();
            base.OnInitialize();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // This guards an activation that happens before LoadModel has created the entry.
            if (_windowsItem == null)
            {
                return;
            }

            // The state is recomputed on each activation, so the entry follows windows opened or
            // closed since the menu was last shown.
            _windowsItem.IsEnabled = Infrastructure.Shell.ExistsExtraWindows();
        }

        private void LoadModel()
        {
            // The edit right is read once and gates the whole editor group, the topology entry and
            // the app settings entry.
            var canEdit = Infrastructure.UserService.CanEditGlobalClientSettings();

            _windowsItem = MakeItem("Окна", VarKeys.ExtraWindowList);
            Items.Add(_windowsItem);
            Items.Add(MakeItem("Свойства страницы", VarKeys.WorkspaceSettings));
            Items.Add(new SeparatorItem());
            Items.Add(MakeItem("Управление закладками", VarKeys.BookmarkManager));
            Items.Add(MakeItem("Настройка панелей виджетов", VarKeys.BarsManager));
            Items.Add(MakeItem("Настройка профилей интерфейса", VarKeys.UiProfilesManager));

            if (canEdit)
            {
                Items.Add(new SeparatorItem());
                Items.Add(MakeItem("Редактор справочников", VarKeys.ReferenceData));
                Items.Add(MakeItem("Редактор оперативных журналов", VarKeys.OperjEditor));

                // TryCreatePlugin always succeeds with the V3 plugin, so this entry appears
                // whenever canEdit is true.
                if (TopologyDesignerPlugin.TryCreatePlugin(out var plugin))
                {
                    Items.Add(MakeItem("Редактор топологической модели", _ => plugin.RunEditor()));
                }
            }

            if (Infrastructure.DataContext.GetAppSettings().ShowDeprecatedMap || DebugUtils.IsJohnDebug)
            {
                Items.Add(MakeItem("Редактор карты (устаревш.)", VarKeys.MapDesigner));
            }

            Items.Add(new SeparatorItem());
            Items.Add(MakeItem("Настройка мониторинга событий", VarKeys.EventsConfigurator));
            // The delegate receives the item itself, so its DisplayName becomes the modal window's
            // title.
            Items.Add(MakeItem("Настройки пользователя", it =>
            {
                var document = Infrastructure.MakeDocumentByIoC<IUserSettingsDialog>();
                document.Width = CoreVars.UserSettingsWindowWidth;
                document.Height = CoreVars.UserSettingsWindowHeight;
                Infrastructure.WindowModalService.ShowModal(document, it.DisplayName);
            }));

            // The debug check alone is also enough to show the app settings entry, even without
            // the edit right.
            if (canEdit || DebugUtils.IsJohnDebug)
            {
                Items.Add(MakeItem("Настройки комплекса", it =>
                {
                    var document = Infrastructure.MakeDocumentByIoC<IAppSettingsDialog>();
                    document.Width = CoreVars.AppSettingsWindowWidth;
                    document.Height = CoreVars.AppSettingsWindowHeight;
                    Infrastructure.WindowModalService.ShowModal(document, it.DisplayName);
                }));
            }

            Items.Add(new SeparatorItem());
            Items.Add(MakeItem("О программе", VarKeys.About));
            Items.Add(MakeItem("Что нового?", VarKeys.WhatsNew));

            if (DebugUtils.IsJohnDebug)
            {
                Items.Add(new SeparatorItem());
                Items.Add(MakeItem("Экспорт CIM", _ => CimExportDialog.ShowModal()));
                Items.Add(MakeItem("JoDoc", new VarKey("JoDoc"),
                    AppBaseNs.Resources.ImageUri.Open));
                Items.Add(MakeItem("TrashDoc", new VarKey("TrashDoc"),
                    AppBaseNs.Resources.ImageUri.Open));
                Items.Add(MakeItem("Map", VarKeys.Map));
            }

            Items.Add(new SeparatorItem());
            // These async lambdas become async void Actions. ItemExecute therefore returns at the
            // first await, and its closing clear-space calls can run before locking or logout has
            // finished.
            Items.Add(MakeItem("Заблокировать рабочее место", async _ => await Infrastructure.LockUi()));
            Items.Add(MakeItem("Выход из системы", async _ => await Infrastructure.TryLogoutAsync()));
        }

        /// <summary>
        /// Maps the shell's alternative modifier to 1 and everything else to 0; ItemExecute treats
        /// only 1 as special.
        /// </summary>
        private int GetCommandIndex()
        {
            if (Infrastructure.Shell.IsAlternativeModifierOn())
            {
                return 1;
            }

            return 0;
        }

        private ISidePanelManager FindTargetSidePanelManager()
        {
            return CoreUtils.FindSidePanelManager(this);
        }

        private IPopupManager FindTargetPopupManager()
        {
            return Infrastructure.Shell.PopupManager;
        }

        /// <summary>
        /// The clear-space signal is set on both managers before the action and acted on after it.
        /// Either manager may be null and is then skipped. A delegate, when present, takes
        /// precedence over TargetDocFactoryId.
        /// </summary>
        private void ItemExecute(CommandItemEx item)
        {
            if (item.HideSidePanelOnExecute)
            {
                FindTargetSidePanelManager()?.SetSignalOfClearSpace();
                FindTargetPopupManager()?.SetSignalOfClearSpace();
            }

            if (item.ExecuteDelegate != null)
            {
                item.ExecuteDelegate(item);

            }
            else
            {
                // With the modifier held, the index is 1 and the document opens in the current tab
                // with singleton suppressed. Otherwise it opens with no tab holder and uses the
                // shell's own suppress setting.
                var commandIndex = GetCommandIndex();

                if (commandIndex == 1)
                {
                    OpenTargetDocument(item, true, true);
                }
                else
                {
                    OpenTargetDocument(item, false, Infrastructure.Shell.IsSuppressSingleton());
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
            // An item without a factory id has nothing to open, so it does nothing here.
            if (VarKey.IsNull(item.TargetDocFactoryId))
            {
                return;
            }

            // When inCurTab is true the current tab's workspace holder is passed; otherwise null
            // is passed and placement is left to ShowDocument.
            Infrastructure.Shell.ShowDocument(item.TargetDocFactoryId, inCurTab? Infrastructure.Shell.CurrentTabWorkspaceHolder : null, isSuppressSingleton: isSuppressSingleton);
        }

        private CommandItemEx MakeItem(string displayName, VarKey targetDocFactoryId, Uri iconUri = null)
        {
            return new CommandItemEx(this, displayName, targetDocFactoryId, iconUri);
        }

        /// <summary>
        /// The glyph variants set Glyph or BelbenoGlyph on the item instead of IconUri.
        /// </summary>
        private CommandItemEx MakeItemWithGlyph(string displayName, VarKey targetDocFactoryId, char glyph)
        {
            return new CommandItemEx(this, displayName, targetDocFactoryId)
            {
                Glyph = glyph,
            };
        }

        private CommandItemEx MakeItemWithBelbenoGlyph(string displayName, VarKey targetDocFactoryId, char glyph)
        {
            return new CommandItemEx(this, displayName, targetDocFactoryId)
            {
                BelbenoGlyph = glyph,
            };
        }

        private CommandItemEx MakeItem(string displayName, Action<CommandItemEx> execute, Uri iconUri = null)
        {
            return new CommandItemEx(this, displayName, execute, iconUri);
        }

        private CommandItemEx MakeItemWithGlyph(string displayName, Action<CommandItemEx> execute, char glyph)
        {
            return new CommandItemEx(this, displayName, execute)
            {
                Glyph = glyph,
            };
        }

        private CommandItemEx MakeItemWithBelbenoGlyph(string displayName, Action<CommandItemEx> execute, char glyph)
        {
            return new CommandItemEx(this, displayName, execute)
            {
                BelbenoGlyph = glyph,
            };
        }
    }

    /// <summary>The menu an item takes its command from (either generation of the main menu).</summary>
    public interface IMainMenuItemOwner
    {
        System.Windows.Input.ICommand ItemUniversalCommand { get; }
    }

    /// <summary>
    /// An item either opens a document by TargetDocFactoryId or runs ExecuteDelegate; each
    /// constructor fills only one of the two.
    /// </summary>
    public class CommandItemEx : CommandItem
    {
        public VarKey TargetDocFactoryId { get; set; }

        public Action<CommandItemEx> ExecuteDelegate { get; set; }

        /// <summary>
        /// Defaults to true, so every item goes through the clear-space calls in ItemExecute unless
        /// this is changed.
        /// </summary>
        public bool HideSidePanelOnExecute { get; set; } = true;

        public CommandItemEx(IMainMenuItemOwner owner, string displayName, VarKey targetDocFactoryId, Uri iconUri = null)
        {
            DisplayName = displayName;
            TargetDocFactoryId = targetDocFactoryId;
            Command = owner.ItemUniversalCommand;
            // Passing the item as CommandParameter is how the one shared command knows which entry
            // was clicked.
            CommandParameter = this;
            IconUri = iconUri;
        }

        public CommandItemEx(IMainMenuItemOwner owner, string displayName, Action<CommandItemEx> execute, Uri iconUri = null)
        {
            DisplayName = displayName;
            ExecuteDelegate = execute;
            Command = owner.ItemUniversalCommand;
            CommandParameter = this;
            IconUri = iconUri;
        }
    }

    /// <summary>Универсальный интерфейс плагинов-редакторов.</summary>
    abstract class TopologyDesignerPlugin
    {
        public abstract string EditorFullPath { get; }

        protected readonly IInfrastructure Infr;

        /// <summary>
        /// This always creates a TopologyDesignerPluginV3 and always returns true.
        /// </summary>
        public static bool TryCreatePlugin(out TopologyDesignerPlugin plugin)
        {
            plugin = new TopologyDesignerPluginV3();
            return true;
        }

        protected TopologyDesignerPlugin()
        {
            // The infrastructure instance is captured once, when the plugin is constructed.
            Infr = Infrastructure.Instance;
        }

        /// <summary>Starts the editor program with the TM server connection and the user's name.</summary>
        public void RunEditor()
        {
            var loginInfo = Infr.LoginInfo;
            // The editor receives the connection string and the user name joined by a single space
            // as its argument string.
            ProcessUtil.Start(EditorFullPath, loginInfo.TmsConnectionString + " " + loginInfo.User);
        }

        protected string GetPass()
        {
            // Returns null when Infrastructure.XzBytes is not set; otherwise the decoded bytes are
            // read as UTF-8 text.
            if (Infrastructure.XzBytes == null)
            {
                return null;
            }

            var arr = Infrastructure.XzBytes.Clone().Decode(Infrastructure.XzKey).GetData();
            return System.Text.Encoding.UTF8.GetString(arr);
        }
    }

    class TopologyDesignerPluginV1 : TopologyDesignerPlugin
    {
        /// <summary>
        /// Relative path handed to ProcessUtil.Start by RunEditor.
        /// </summary>
        public override string EditorFullPath => "Tools/Topology/TopologyDesigner/TopologyDesigner.exe";

        private void RunEditorOld()
        {
            var loginInfo = Infr.LoginInfo;
            // The asynchronous token call is waited on synchronously, blocking the calling thread
            // until it completes.
            var (userGroup, assignedName) = Infr.OikDataApi.GenerateTokenForExternalApp()
                .GetAwaiter()
                .GetResult();
            // If either part is empty the plain login user is used. For example, a group "G" with
            // name "N" gives the login "G N".
            var userLogin = string.IsNullOrEmpty(userGroup) || string.IsNullOrEmpty(assignedName) ?
                loginInfo.User :
                userGroup + " " + assignedName;

            ProcessUtil.Start(EditorFullPath,
            loginInfo.TmsConnectionString + " " + userLogin);
        }
    }

    /// <summary>Реализует Designer на основе ОИК и SQLTOB.</summary>
    class TopologyDesignerPluginV2 : TopologyDesignerPlugin
    {
        /// <summary>
        /// Relative path handed to ProcessUtil.Start by RunEditor.
        /// </summary>
        public override string EditorFullPath => "Tools/Topology/TopologyDesignerSqlTob/TopologyDesigner.exe";
    }

    // AKA CIM maker
    /// <summary>Последний вариант, исполмьзующий PG TmsOikApi, но обновленный для CIM.</summary>
    class TopologyDesignerPluginV3 : TopologyDesignerPlugin
    {
        /// <summary>
        /// This is the plugin that TryCreatePlugin returns.
        /// </summary>
        public override string EditorFullPath => "Tools/Cim/CimGenerator/OikCimGenerator.exe";
    }
}
