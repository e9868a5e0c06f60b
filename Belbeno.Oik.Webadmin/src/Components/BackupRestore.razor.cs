/*
 * Runs the backup and restore page. It builds the node tree and each node's file list from folders
 * under staticfiles, starts backups and restores through OikConn and its CfsApi, and handles
 * uploads, downloads, deletions and archive listings. Tree selection sets _selectedNodes, and
 * ReloadFiles turns the first selected node into a folder and fills _selectedNodeFiles. Long jobs
 * go into OikConn.BackupRestoreJobs; Refresh mirrors their log into _executionLog and reloads tree
 * and files once any job completes. Most operations report progress by appending to _executionLog
 * and setting _logVisible to open the log dialog.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components;
public partial class BackupRestore : OikPage
{
    #region Props

    [Inject]
    public IJsInterop JsInterop { get; set; } = null!;

    [Inject]
    public IUserContext UserContext { get; set; } = null!;

    [Inject]
    public ILogger<BackupRestore> Logger { get; set; } = null!;

    [Inject]
    public NavigationManager Navigation { get; set; } = null!;

    #endregion

    #region ContextMenu

    /// <summary>
    /// The menu reference is filled by the reference capture in the render code. Both menu-click
    /// handlers dereference it with ! and rely on the page having rendered first.
    /// </summary>
    private TelerikContextMenu<ContextMenuItem>? _menuRef;
    /// <summary>
    /// Both OnNodeMenuClick and OnBackupMenuClick replace this list just before showing the menu,
    /// so the same menu lists node actions or file actions, whichever was opened last.
    /// </summary>
    private IEnumerable<ContextMenuItem> _menuItems = [];

    /// <summary>
    /// Holds the accept list of the hidden file input. It is set from the upload node's type just
    /// before the input is clicked.
    /// </summary>
    private string _uploadAcceptedFiles = "";

    /// <summary>
    /// Builds the node menu from the node type. MasterService gets four backup entries plus upload,
    /// 5 in all; Rb gets one full backup plus upload, 2 in all; Tm gets full and partial backups
    /// plus upload, 3 in all. Every other type gets an empty list.
    /// </summary>
    private static IEnumerable<NodeContextMenuItem> GetNodeMenuItems(MsTreeNodePresentation node)
    {
        var items = new List<NodeContextMenuItem>();
        switch (node.Type)
        {
            case MsNodeType.MasterService:
                items.Add(new NodeContextMenuItemBackup
                {
                    Text = L.BackupRestore__ContextMenu_DevConfig,
                    Type = BackupType.Dev,
                    AssociatedNode = node
                });
                items.Add(new NodeContextMenuItemBackup
                {
                    Text = L.BackupRestore__ContextMenu_FullBackup,
                    Type = BackupType.Full,
                    AssociatedNode = node
                });
                items.Add(new NodeContextMenuItemBackup
                {
                    Text = L.BackupRestore__ContextMenu_BackupNoRetro,
                    Type = BackupType.Partial,
                    AssociatedNode = node
                });
                items.Add(new NodeContextMenuItemBackupUsers
                {
                    Text = L.BackupRestore__ContextMenu_UserDbBackup,
                    AssociatedNode = node
                });
                break;
            case MsNodeType.Rb:
                items.Add(new NodeContextMenuItemBackup
                {
                    Text = L.BackupRestore__ContextMenu_Backup,
                    Type = BackupType.Full,
                    AssociatedNode = node
                });
                break;
            case MsNodeType.Tm:
                items.Add(new NodeContextMenuItemBackup
                {
                    Text = L.BackupRestore__ContextMenu_FullBackup,
                    Type = BackupType.Full,
                    AssociatedNode = node
                });
                items.Add(new NodeContextMenuItemBackup
                {
                    Text = L.BackupRestore__ContextMenu_BackupNoRetro,
                    Type = BackupType.Partial,
                    AssociatedNode = node
                });
                break;
        }

        // Upload is offered for the same three types that get backup entries, and it always comes
        // last.
        if (node.Type is MsNodeType.MasterService or MsNodeType.Rb or MsNodeType.Tm)
        {
            items.Add(new NodeContextMenuItemUpload
            {
                Text = L.BackupRestore__ContextMenu_UploadBackup,
                AssociatedNode = node
            });
        }
        return items;
    }

    /// <summary>
    /// Node menus and file menus share _menuRef, so the items are swapped first and the menu is
    /// then shown at the clicked button's coordinates.
    /// </summary>
    public async Task OnNodeMenuClick(MsTreeNodePresentation node, ButtonFlatMenuClickedArgs args)
    {
        _menuItems = GetNodeMenuItems(node);

        await _menuRef!.ShowAsync(args.PositionX, args.PositionY);
    }

    /// <summary>
    /// Dispatches on the runtime type of the clicked item. The four item classes do not inherit
    /// from one another, so at most one case can match.
    /// </summary>
    private async Task OnMenuItemClickHandler(ContextMenuItem item)
    {
        switch (item)
        {
            case NodeContextMenuItemBackup backup:
                // A node whose Properties are ReservedNodePropertyPresentation has a pipe name and
                // is backed up as a program through that pipe. Any other node gets a machine
                // configuration save with the chosen BackupType.
                if (backup.AssociatedNode.Properties is ReservedNodePropertyPresentation nodeProps)
                {
                    CreateBackup(backup.AssociatedNode.Name, nodeProps.PipeName, backup.Type);
                }
                else
                {
                    CreateConfigFile(backup.Type);
                }
                break;

            case NodeContextMenuItemBackupUsers:
                await BackupSecurity();
                break;

            case NodeContextMenuItemUpload upload:
                // Only MasterService accepts .cfim and .sbk files; Tm and Rb accept .pkf alone.
                // Any other type maps to an empty list, and the upload is then abandoned.
                var acceptedExt = upload.AssociatedNode.Type switch
                {
                    MsNodeType.MasterService => ".cfim,.sbk,.pkf",
                    MsNodeType.Tm => ".pkf",
                    MsNodeType.Rb => ".pkf",
                    _ => "",
                };

                // If the input has no element yet, or no extensions apply, neither
                // _uploadAcceptedFiles nor _uploadNode changes.
                if (_inputFileRef?.Element is not { } elementReference) break;
                if (string.IsNullOrEmpty(acceptedExt)) break;

                // The accept list and the target node are stored, and a render is requested,
                // before the scripted click opens the picker. OnUpload later reads _uploadNode to
                // decide which folder receives the file.
                _uploadAcceptedFiles = acceptedExt;
                _uploadNode = upload.AssociatedNode;
                StateHasChanged();
                await JsInterop.ClickElement(elementReference);
                break;

            case BackupContextMenuItem backupContextMenuItem:
                await HandleBackupAction(backupContextMenuItem);
                break;
        }
    }

    #endregion

    #region Backup data

    /// <summary>
    /// Returns without setting up anything when the root node or computer information is missing.
    /// In that case _basePath stays unset, the tree stays empty and refreshes stay off.
    /// </summary>
    protected override void OnInitialized()
    {
        if (OikConn.MS_Root == null || OikConn.ComputerInfo == null)
            return;

        _context = UserContext.BackupRestoreContext;

        // Files live under a relative staticfiles folder named after the software key ID. Because
        // the path is relative, it resolves against the process working directory.
        _basePath = Path.Combine(_staticPath, OikConn.ComputerInfo.SoftwareKeyID);

        if (!Directory.Exists(_basePath))
            Directory.CreateDirectory(_basePath);

        // The tree must load before the files, because ReloadFiles reads the node that ReloadTree
        // selects.
        ReloadTree();
        ReloadFiles();

        // Refreshes are turned on only after the base path, tree and file list are in place.
        EnableRefreshes = true;
    }

    #endregion

    #region Backup task

    private bool _logVisible = false;

    /// <summary>
    /// This list is the content of the log dialog. It is either replaced by a copy of
    /// OikConn.ExecutionLog or appended to directly by the page's own operations.
    /// </summary>
    private List<string> _executionLog = [];

    /// <summary>
    /// While jobs exist, shows the last 500 lines of the shared execution log; once none remain,
    /// clears that log and resets progress to 0. Finished tasks are removed from the job list. If
    /// any finished, the tree and files are reloaded and a render is dispatched through
    /// InvokeAsync.
    /// </summary>
    protected override async Task Refresh()
    {
        if (OikConn.BackupRestoreJobs.Any())
            _executionLog = OikConn.ExecutionLog.TakeLast(500).ToList();
        else
        {
            OikConn.ExecutionLog.Clear();
            OikConn.BackupRestoreProgress = 0;
        }

        // Completion is read from each task's awaiter without awaiting it, so running jobs never
        // block a refresh.
        var finishedTasks = OikConn.BackupRestoreJobs.FindAll(t => t.GetAwaiter().IsCompleted);
        if (finishedTasks.Any())
        {
            foreach (var task in finishedTasks)
                OikConn.BackupRestoreJobs.Remove(task);

            ReloadTree();
            ReloadFiles();
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// The BackupType value goes to SaveMachineConfigEx as a uint, so Full is sent as 2 and Dev as
    /// 0. The returned task joins BackupRestoreJobs so that Refresh can detect its completion.
    /// </summary>
    private void CreateConfigFile(BackupType backupType)
    {
        _logVisible = true;
        var res = OikConn.CfsApi.SaveMachineConfigEx(_basePath, (uint)backupType,
            OikConn.OnBackupRestoreCallback, 0);

        OikConn.BackupRestoreJobs.Add(res);
    }

    /// <summary>
    /// Only BackupType.Full passes true as the last argument; Dev and Partial both pass false. A
    /// failure to start is logged and shown as a toast, and the log dialog remains open.
    /// </summary>
    private void CreateBackup(string progName, string pipeName, BackupType backupType)
    {
        try
        {
            _logVisible = true;

            OikConn.InitiateBackup(progName, pipeName, backupType == BackupType.Full);
        }
        catch (Exception e)
        {
            Logger.LogError("Backup initialization error:\n{message}", e.Message);
            PopupService.ShowToastError("Ошибка создания резевной копии");
        }
    }

    /// <summary>
    /// Asks for a password and stops if the dialog is cancelled. The security backup is awaited
    /// here and never added to BackupRestoreJobs, so its result line is written directly and
    /// ReloadFiles runs at the end to list the new file.
    /// </summary>
    private async Task BackupSecurity()
    {
        var dialogModel =
            new SetPasswordDialogModel(L.Dialog__SetBackupPassword, "", "OK");
        var (success, password) = await PopupService.SetPasswordAsync(dialogModel);
        if (!success)
            return;

        // If the dialog is already open, new lines are appended to the current log; otherwise the
        // log starts empty. The same pattern is used by the other operations that write to the log
        // directly.
        if (!_logVisible)
        {
            _executionLog = [];
            _logVisible = true;
        }

        _executionLog.Add(L.BackupRestore__Log_UserDbSave);

        var operationSuccess = await OikConn.BackupSecurity(password);

        _executionLog.Add(operationSuccess ? L.BackupRestore__Log_Success : L.Message__SecurityBackupFailed);

        ReloadFiles();
    }

    #endregion

    #region Restore

    /// <summary>
    /// When jobs are still running, the user must confirm before a restore starts. The file is
    /// routed by its type together with the selected node's type.
    /// </summary>
    private async Task RestoreClick(BackupFilePresentation file)
    {
        if (OikConn.BackupRestoreJobs.Any())
        {
            var dialogModel =
                new ConfirmDialogModel(L.BackupRestore__Dialog_BackupInProgress, L.Button__Confirm, "");
            var confirm = await PopupService.ConfirmAsync(dialogModel);
            if (!confirm)
                return;
        }

        _executionLog = [];

        // Uses the first selected node, which is the node whose folder supplied the file list
        // being shown.
        var node = _selectedNodes.First();
        switch (file.Type)
        {
            // Configuration-style archives always go through RestoreConfigFile, whatever node is
            // selected.
            case BackupFileType.UndefinedCfim or BackupFileType.Configuration
                or BackupFileType.ConfigurationWithRetro or BackupFileType.AutoBackup:
                RestoreConfigFile(file);
                break;

            // rb or tm backup
            case BackupFileType.RbBackup when node.Type == MsNodeType.Rb:
            // Program backups are restored only onto a node of the matching type, and an undefined
            // .pkf is accepted for either Rb or Tm. A TmBackup with an Rb node selected, or any
            // .pkf with MasterService selected, therefore falls through to the format error.
            case BackupFileType.TmBackup when node.Type == MsNodeType.Tm:
            // try parse pkf
            case BackupFileType.UndefinedPkf
                when node.Type is MsNodeType.Rb or MsNodeType.Tm:
            {
                if (node.Properties is not ReservedNodePropertyPresentation nodeProps)
                    return;

                RestoreBackup(file, node.Name, nodeProps.PipeName);
                break;
            }

            // default
            case BackupFileType.Undefined:
            default:
                PopupService.ShowToastError(L.BackupRestore__Error_WrongBackupFormat);
                break;
        }
    }

    /// <summary>
    /// Returns void, so RestoreClick continues without waiting. Every exception is caught here and
    /// written to the log.
    /// </summary>
    private async void RestoreConfigFile(BackupFilePresentation file)
    {
        if (!_logVisible)
        {
            _executionLog = [];
            _logVisible = true;
        }

        try
        {
            // The archive is first unpacked into a fresh random folder under the temp path. The
            // unpack's error string decides whether the restore goes ahead.
            var tempPath = Path.Combine(DirectoriesUtil.TempPath, Path.GetRandomFileName());
            Directory.CreateDirectory(tempPath);

            IReadOnlyCollection<string>? collection;
            (collection, var errStr) = await OikConn.CfsApi.UnPack(Path.Combine(file.Path, file.FileName), tempPath);
            if (!string.IsNullOrEmpty(errStr))
            {
                _executionLog.Add(L.BackupRestore__Error_BackupRestoreFailed);
                _executionLog.Add(errStr);
                return;
            }

            _executionLog.Add(L.BackupRestore__Log_BackupDeploymentStarted);

            // The actual restore runs only when unpacking returned a list and the CFS version
            // starts with "3.". For example, "3.1" restores, while "2.9" logs only that deployment
            // started. The original archive is sent, not the unpacked copy.
            if (collection != null && OikConn.ComputerInfo is { CfsVersion: var version } && version.StartsWith("3."))
            {
                var (success, result) = await OikConn.CfsApi.RestoreMachineConfig(Path.Combine(file.Path, file.FileName));

                _executionLog.Add(!success ? result : L.BackupRestore__Log_ConfigSentToServer);
            }

            Directory.Delete(tempPath, true);
        }
        catch (Exception e)
        {
            _executionLog.Add(e.Message);
        }
    }

    /// <summary>
    /// Starts the restore through the node's pipe with the absolute archive path. Progress then
    /// arrives through OikConn's log, which Refresh mirrors.
    /// </summary>
    private void RestoreBackup(BackupFilePresentation file, string progName, string pipeName)
    {
        _logVisible = true;
        OikConn.InitiateBackupRestoration(progName, pipeName, Path.Combine(file.Path, file.FileName));
    }

    /// <summary>
    /// Returns void, so HandleBackupAction continues without waiting. A UserBase file is restored
    /// directly; an UndefinedCfim or AutoBackup file is first checked for a user database.
    /// </summary>
    private async void RestoreSecurity(BackupFilePresentation file)
    {
        try
        {
            switch (file.Type)
            {
                case BackupFileType.UserBase:
                    await RestoreSecurityBackup(file);
                    break;
                case BackupFileType.UndefinedCfim or BackupFileType.AutoBackup:
                    await RestoreSecurityAutobackup(file);
                    break;
                default: PopupService.ShowToastError(L.BackupRestore__Error_WrongBackupFormat); break;
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to restore backup:\n{message}", e.Message);
            _executionLog.Add(e.Message);
        }
    }

    /// <summary>
    /// Prompts for the backup password; cancelling leaves the log untouched. A TmNativeException is
    /// logged with its code and stops before the success line. Other exceptions rise to the catch
    /// in RestoreSecurity.
    /// </summary>
    private async Task RestoreSecurityBackup(BackupFilePresentation file)
    {
        var dialogModel = new PromptDialogModel(
            L.BackupRestore__Dialog_EnterBackupPassword, L.Button__Ok, string.Empty, PromptDialogModel.PromptType.Password);
        var (confirm, description) = await PopupService.PromptAsync(dialogModel);
        if (!confirm)
            return;

        if (!_logVisible)
        {
            _executionLog = [];
            _logVisible = true;
        }

        _executionLog.Add(L.BackupRestore__Log_BackupDeploymentStarted);

        try
        {
            await OikConn.CfsApi.RestoreSecurity(Path.Combine(file.Path, file.FileName), description);
        }
        catch (TmNativeException e)
        {
            Logger.LogError("Failed to restore backup: {code} - {message}", e.Code, e.Message);

            _executionLog.Add(e.Message);

            return;
        }

        _executionLog.Add(L.BackupRestore__Log_Success);
    }

    /// <summary>
    /// BackupHasUserDb returns false for every type except AutoBackup, so an UndefinedCfim file
    /// always ends here with the no-user-base toast.
    /// </summary>
    private async Task RestoreSecurityAutobackup(BackupFilePresentation file)
    {
        var hasUserDb = await BackupHasUserDb(file);
        if (!hasUserDb)
        {
            PopupService.ShowToastError(L.BackupRestore__Error_BackupHasNoUserBase);
            return;
        }

        await RestoreSecurityBackup(file);
    }

    private async Task<bool> BackupHasUserDb(BackupFilePresentation file)
    {
        if (file.Type != BackupFileType.AutoBackup)
            return false;

        // Lists the packed entry names without unpacking. A null list counts as no user database.
        var (names, _) = await OikConn.CfsApi.EnumPackedFiles(Path.Combine(file.Path, file.FileName));

        return names is not null && names.Any(x => _msecRegex.IsMatch(x));
    }

    #endregion

    #region Files


    /// <summary>
    /// An entry such as "msec.users.pkf" matches. The match is unanchored, so the pattern may
    /// appear anywhere inside an entry name.
    /// </summary>
    private readonly Regex _msecRegex = new(@"msec\..*.pkf", RegexOptions.Compiled);


    /// <summary>
    /// Deletes only after confirmation, then reloads the list. A failure is logged and shown as a
    /// toast, and the list keeps its previous contents.
    /// </summary>
    private async Task DeleteFile(BackupFilePresentation file)
    {
        var dialogModel =
            new ConfirmDialogModel(L.Dialog__ConfirmDeleteFile, L.Button__Delete, file.FileName);
        var confirm = await PopupService.ConfirmAsync(dialogModel);
        if (!confirm)
            return;

        try
        {
            File.Delete(Path.Combine(file.Path, file.FileName));
            ReloadFiles();
        }
        catch (Exception e)
        {
            Logger.LogError("Backup file deletion failed. Error:\n{message}", e.Message);
            PopupService.ShowToastError(string.Format(L.BackupRestore__Error_FailedToDelete));
        }
    }

    /// <summary>
    /// Writes the packed entry names into the log dialog, or the returned error text when no names
    /// come back.
    /// </summary>
    private async Task ViewFileContent(BackupFilePresentation file)
    {
        var (names, errStr) = await OikConn.CfsApi.EnumPackedFiles(Path.Combine(file.Path, file.FileName));

        if (!_logVisible)
        {
            _executionLog = [];
            _logVisible = true;
        }

        if (names != null)
            _executionLog.AddRange(names);
        else
            _executionLog.Add(errStr!);
    }

    /// <summary>
    /// Copies the file into the temp path under the same name, overwriting any earlier copy. It
    /// then asks the browser to download from the app base URI plus api/files/download/ and the
    /// file name.
    /// </summary>
    private async Task DownloadFile(BackupFilePresentation file)
    {
        try
        {
            File.Copy(Path.Combine(file.Path, file.FileName), Path.Combine(DirectoriesUtil.TempPath, file.FileName), true);
            await JsInterop.TriggerFileDownload(file.FileName, Navigation.BaseUri + "api/files/download/" + file.FileName);
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to download file {fileName}. Error:\n{message}", file.FileName, e.Message);
            PopupService.ShowToastError(string.Format(L.BackupRestore__Error_FailedToDownload, file.FileName));
        }
    }

    #endregion

    #region Upload

    /// <summary>
    /// Does nothing unless a node was stored by the upload menu action. Tm and Rb nodes receive the
    /// file in their pipe-name subfolder, the same folder ReloadFiles lists for them.
    /// </summary>
    private async Task OnUpload(InputFileChangeEventArgs args)
    {
        if (_uploadNode == null)
            return;

        var path = _basePath;
        if (_uploadNode.Properties is ReservedNodePropertyPresentation nodeProps)
        {
            path = Path.Combine(path, nodeProps.PipeName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        if (!_logVisible)
        {
            _executionLog = [];
            _logVisible = true;
        }

        try
        {
            // Keeps only the final name segment, so "dir/a.pkf" becomes "a.pkf". It then rejects
            // an empty name, ".", "..", or any name whose resolved directory differs from the
            // target folder, using an ordinal comparison of the trimmed full paths.
            var fileName = Path.GetFileName(args.File.Name);
            var filePath = Path.GetFullPath(Path.Combine(path, fileName));
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." ||
                !string.Equals(Path.TrimEndingDirectorySeparator(Path.GetDirectoryName(filePath) ?? string.Empty),
                    Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)), StringComparison.Ordinal))
                throw new IOException($"Invalid file name: {args.File.Name}");

            // FileMode.Create replaces an existing file of the same name in the node's folder.
            await using var fs = new FileStream(
                filePath, FileMode.Create);
            // OpenReadStream throws once the browser file exceeds _maxFileSize. The exception is
            // caught below and reported as a failed upload.
            await args.File.OpenReadStream(_maxFileSize).CopyToAsync(fs);

            _executionLog.Add(string.Format(L.BackupRestore__Log_UploadedTo, _uploadNode.FullName));
        }
        catch (Exception e)
        {
            Logger.LogError("Failed to upload file {fileName}. Error:\n{message}", args.File.Name, e.Message);
            PopupService.ShowToastError(string.Format(L.BackupRestore__Error_FailedToUpload, args.File.Name));
        }

        // Runs after success and after failure alike. It lists the currently selected node's
        // folder, which may differ from the node that received the upload.
        ReloadFiles();
    }

    #endregion

    #region Selected node X files

    /// <summary>
    /// Copies the selection into a list so that later reads do not re-enumerate the tree's
    /// sequence, then shows that node's files.
    /// </summary>
    private void SelectNode(IEnumerable<MsTreeNodePresentation> nodes)
    {
        var selectedNodes = nodes.ToList();
        _selectedNodes = selectedNodes;
        ReloadFiles();
    }

    #endregion

    #region Node tree

    private List<MsTreeNodePresentation> _nodes = [];
    private IEnumerable<MsTreeNodePresentation> _selectedNodes = [];

    /// <summary>
    /// Remembers the selected node's FullName before rebuilding, so the selection survives a
    /// reload.
    /// </summary>
    private void ReloadTree()
    {
        if (OikConn.MS_Root == null || OikConn.ComputerInfo == null)
            return;

        var lastSelected = string.Empty;
        if (_selectedNodes.Any())
            lastSelected = _selectedNodes.First().FullName;

        var nodeTree = OikConn.MS_Root!.ToPresentation();
        // The root and its direct children form the top level, and the root is dropped when its
        // type is Unknown. With no children, the root is kept on its own whatever its type.
        _nodes = (nodeTree.Children != null
                ? new[] { nodeTree }.Where(x => x.Type != MsNodeType.Unknown).Concat(nodeTree.Children!)
                : new[] { nodeTree })
            .ToList();

        // Reselects the node with the remembered name and otherwise falls back to the first node.
        // The selection always ends up holding exactly one element.
        _selectedNodes = new[] { _nodes.FirstOrDefault(x => x.FullName == lastSelected) ?? _nodes.First() };
    }

    #endregion

    #region FilesOfSelectedNote
        /// <summary>
        /// Set in OnInitialized to staticfiles combined with the software key ID. MasterService
        /// files sit directly here, and Tm or Rb files sit in pipe-name subfolders.
        /// </summary>
        private string _basePath = "";
        private readonly string _staticPath = "staticfiles";

    private IEnumerable<BackupFilePresentation> _selectedNodeFiles = [];
    /// <summary>
    /// 1024 × 512000 = 524,288,000 bytes, which is 500 × 1024 × 1024.
    /// </summary>
    private readonly long _maxFileSize = 1024L * 512000; // 500 mb

    /// <summary>
    /// Leaves the previous list in place when nothing is selected. Node types other than
    /// MasterService, Tm and Rb get an empty list.
    /// </summary>
    private void ReloadFiles()
    {
        if (_selectedNodes.FirstOrDefault() is not { } node)
            return;

        _selectedNodeFiles = node.Type switch
        {
            MsNodeType.MasterService => GetBackupFiles(_basePath),
            MsNodeType.Tm or MsNodeType.Rb =>
                GetBackupFiles(Path.Combine(_basePath, ((node.Properties as ReservedNodePropertyPresentation)!).PipeName)),
            _ => []
        };
    }

    /// <summary>
    /// A missing folder yields an empty list rather than an error. Files are listed newest first by
    /// CreationTime, each with the absolute folder path and its byte size.
    /// </summary>
    private static IEnumerable<BackupFilePresentation> GetBackupFiles(string folderPath)
    {
        var files = new List<BackupFilePresentation>();

        var dirInfo = new DirectoryInfo(folderPath);
        if (!dirInfo.Exists)
            return files;

        var dirFilesInfo = dirInfo.GetFiles().OrderByDescending(p => p.CreationTime).ToArray();
        files.AddRange(dirFilesInfo.Select(file => new BackupFilePresentation(file.Name)
        {
            Path = dirInfo.FullName,
            Size = file.Length
        }));

        return files;
    }

    #endregion

    #region Node context menu

    /// <summary>
    /// Rows without children are ignored. For other rows, the tree's state is read, the row is
    /// added to or removed from a set of expanded items, and the state is written back, so a
    /// double-click toggles expansion.
    /// </summary>
    private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
    {
        if (_treeRef == null)
            return;

        if (args.Item is not MsTreeNodePresentation { Children: not null })
            return;

        var state = _treeRef.GetState();
        var expandedItems = new HashSet<MsTreeNodePresentation>(state.ExpandedItems);
        // Membership uses the node type's equality through the HashSet, so the item found may be a
        // different instance equal to the clicked row.
        if (expandedItems.TryGetValue((MsTreeNodePresentation)args.Item, out var item))
            expandedItems.Remove(item);
        else
            expandedItems.Add((MsTreeNodePresentation)args.Item);
        state.ExpandedItems = expandedItems;

        await _treeRef.SetStateAsync(state);
        args.ShouldRender = true;
    }

    #endregion

    #region Files context menu

    /// <summary>
    /// AutoBackup files show only day.month.year; every other file also shows 24-hour time with
    /// seconds.
    /// </summary>
    private string GetTimestampString(BackupFilePresentation file)
    {
        return file switch
        {
            { Type: BackupFileType.AutoBackup } => $"{file.CreationTime:dd.MM.yyyy}",
            _ => $"{file.CreationTime:dd.MM.yyyy HH:mm:ss}"
        };
    }

    private async Task OnBackupMenuClick(BackupFilePresentation file, ButtonFlatMenuClickedArgs args)
    {
        _menuItems = GetBackupMenuItems(file);

        await _menuRef!.ShowAsync(args.PositionX, args.PositionY);
    }

    /// <summary>
    /// RestoreSecurity returns void and is not awaited. The other actions are awaited before the
    /// menu handler finishes.
    /// </summary>
    private async Task HandleBackupAction(BackupContextMenuItem item)
    {
        switch (item.Action)
        {
            case BackupContextMenuItem.ItemAction.RestoreSecurity:
                RestoreSecurity(item.File);
                break;

            case BackupContextMenuItem.ItemAction.Restore:
                await RestoreClick(item.File);
                break;

            case BackupContextMenuItem.ItemAction.Download:
                await DownloadFile(item.File);
                break;

            case BackupContextMenuItem.ItemAction.View:
                await ViewFileContent(item.File);
                break;

            case BackupContextMenuItem.ItemAction.Delete:
                await DeleteFile(item.File);
                break;
        }
    }

    /// <summary>
    /// Restore entries depend on the file type. Download, View and Delete are always appended last,
    /// so a UserBase file gets 4 entries and an Undefined file gets only those 3.
    /// </summary>
    private static IEnumerable<BackupContextMenuItem> GetBackupMenuItems(BackupFilePresentation file)
    {
        var items = new List<BackupContextMenuItem>();
        switch (file.Type)
        {
            case BackupFileType.UndefinedCfim:
            case BackupFileType.AutoBackup:
                items.Add(new BackupContextMenuItem
                {
                    Text = L.Button__RestoreBackup, File = file, Action = BackupContextMenuItem.ItemAction.Restore
                });

                items.Add(new BackupContextMenuItem
                {
                    Text = L.Button__RestoreSecurityBackup, File = file,
                    Action = BackupContextMenuItem.ItemAction.RestoreSecurity
                });
                break;
            case BackupFileType.UserBase:
                items.Add(new BackupContextMenuItem
                {
                    Text = L.Button__RestoreSecurityBackup, File = file,
                    Action = BackupContextMenuItem.ItemAction.RestoreSecurity
                });
                break;
            case BackupFileType.UndefinedPkf:
            case BackupFileType.Configuration:
            case BackupFileType.ConfigurationWithRetro:
            case BackupFileType.TmBackup:
            case BackupFileType.RbBackup:
                items.Add(new BackupContextMenuItem
                {
                    Text = L.Button__RestoreBackup, File = file, Action = BackupContextMenuItem.ItemAction.Restore
                });
                break;
        }

        items.Add(new BackupContextMenuItem
            { Text = L.Button__Download, File = file, Action = BackupContextMenuItem.ItemAction.Download });
        items.Add(new BackupContextMenuItem
            { Text = L.Button__ViewFileContent, File = file, Action = BackupContextMenuItem.ItemAction.View });
        items.Add(new BackupContextMenuItem
            { Text = L.Button__Delete, File = file, Action = BackupContextMenuItem.ItemAction.Delete });

        return items;
    }

    #endregion

    #region Context menu item classes

    /// <summary>
    /// Text and Children are the field names given to the context menu as its TextField and
    /// ChildrenField.
    /// </summary>
    public class ContextMenuItem
    {
        public string Text { get; init; } = string.Empty;
        public IEnumerable<ContextMenuItem>? Children { get; set; }
    }

    /// <summary>
    /// Carries the file and the action for a file-row menu entry; HandleBackupAction switches on
    /// Action.
    /// </summary>
    private class BackupContextMenuItem : ContextMenuItem
    {
        public enum ItemAction
        {
            Restore,
            RestoreSecurity,
            Download,
            View,
            Delete
        }
        public BackupFilePresentation File { get; init; } = null!;
        public ItemAction Action { get; set; }
    }

    /// <summary>
    /// Base of all node menu entries. AssociatedNode is the tree row whose button opened the menu.
    /// </summary>
    private class NodeContextMenuItem : ContextMenuItem
    {
        public MsTreeNodePresentation AssociatedNode { get; init; } = null!;
    }

    /// <summary>
    /// The Type chosen here becomes the backup kind sent to CreateBackup or CreateConfigFile.
    /// </summary>
    private class NodeContextMenuItemBackup : NodeContextMenuItem
    {
        public BackupType Type { get; init; }
    }

    private class NodeContextMenuItemBackupUsers : NodeContextMenuItem;

    private class NodeContextMenuItemUpload : NodeContextMenuItem;

    #endregion
    #region InputFile

    private InputFile? _inputFileRef;
    private MsTreeNodePresentation? _uploadNode;

    #endregion
    #region Splitter UI save

    /// <summary>
    /// The context comes from UserContext in OnInitialized and holds the splitter state saved
    /// across visits.
    /// </summary>
    private BackupRestoreContext? _context;
    private TelerikSplitter? _splitterRef;
    private TelerikTreeList<MsTreeNodePresentation>? _treeRef;

    /// <summary>
    /// Stores the current splitter state in the user context and persists it. It does this on every
    /// resize.
    /// </summary>
    private async Task OnSplitterResize()
    {
        if (_splitterRef == null)
            return;

        _context!.SplitterState = _splitterRef.GetState();
        await UserContext.SaveContext();
    }

    /// <summary>
    /// Restores the saved splitter layout once, after the first render, when the splitter reference
    /// has been captured.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender && _context?.SplitterState != null)
        {
            _splitterRef?.SetState(_context.SplitterState);
        }
    }

    #endregion
    /// <summary>
    /// The underlying values matter: CreateConfigFile casts them to uint for SaveMachineConfigEx,
    /// and CreateBackup checks only whether a value equals Full.
    /// </summary>
    private enum BackupType : uint
    {
        Dev = 0,
        Partial = 1,
        Full = 2,
    }
}
