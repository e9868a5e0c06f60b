/*
 * Wraps the configuration-service operations of one TM connection as named JSON calls sent through
 * the native layer. Each call runs on a pool thread through CallAsync and fails with
 * TmNativeException; most methods turn that into a status tuple, a null or a false, while the rest
 * let it reach the caller. Configuration trees are parsed into node lists and kept in a
 * process-wide table under integer handles, so a handle from OpenConfigurationTree or
 * CreateConfigurationTree is what GetCfTree, SaveConfigurationTree and FreeConfigurationTreeHandle
 * expect. Backups and log tracing keep short-lived state: the backup reports through a
 * native-style callback, and the tracer keeps a log position between calls.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// The configuration service (CFS) calls of the master service over one connection: configuration
/// trees and files, process control, servers, threads and logs, security, licences, the master
/// service tree, backup and restore.
/// </summary>
public class CfsApi
{
    /// <summary>
    /// Handle counter shared by all instances; only Register changes it, and only while holding the
    /// Trees lock.
    /// </summary>
    private static int _lastHandle;
    /// <summary>
    /// Static, so a handle from one instance (one connection) is valid in any other; every access
    /// locks this dictionary.
    /// </summary>
    private static readonly Dictionary<IntPtr, List<CfTreeNode>> Trees = new();
    private readonly int _cid;
    /// <summary>
    /// The process or thread whose log RegisterTmServerTracer chose to follow; null means nothing
    /// is followed.
    /// </summary>
    private ITmServerTraceable _traced;
    /// <summary>
    /// Server log position after the last read; each trace call sends it as "after" and stores the
    /// new one from the reply.
    /// </summary>
    private long _tracePosition;

    public CfsApi(int cid)
    {
        _cid = cid;
    }

    /// <summary>
    /// The configuration service handle; zero without a link.
    /// </summary>
    public IntPtr CfId => Tms.Native.TmcGetCfsHandle(_cid);

    /// <summary>
    /// Blocking request with a default timeout of ten seconds; the catch blocks in this class treat
    /// a server refusal or a lost link as TmNativeException.
    /// </summary>
    private JsonObject Call(string op, JsonObject args = null, int timeoutMs = 10000) =>
        Tms.Native.Call(_cid, op, args, timeoutMs);

    /// <summary>
    /// Moves the blocking native call onto a pool thread, so the async methods do not hold up the
    /// caller's thread while they wait.
    /// </summary>
    private Task<JsonObject> CallAsync(string op, JsonObject args = null, int timeoutMs = 10000) =>
        Task.Run(() => Call(op, args, timeoutMs));

    // ---- configuration trees ----

    /// <summary>
    /// Reads a configuration file of the server into a tree; its handle (zero when the file cannot be read)
    /// and the error text.
    /// </summary>
    public async Task<(IntPtr, string)> OpenConfigurationTree(string remotePath)
    {
        // Uses the same "cfs.getfile" operation as GetFile, but parses the text in memory instead
        // of writing it to disk.
        try
        {
            var result = await CallAsync("cfs.getfile", new JsonObject { ["path"] = remotePath });
            var text = Encoding.UTF8.GetString(Convert.FromBase64String((string)result["content"]!));
            return (Register(CfTreeSerializer.Parse(text)), string.Empty);
        }
        catch (Exception e) when (e is TmNativeException or FormatException)
        {
            // FormatException comes from bad base64 content; both cases give a zero handle, which
            // Register never issues.
            return (IntPtr.Zero, e.Message);
        }
    }

    /// <summary>
    /// The nodes of an open tree, hung under the given parent.
    /// </summary>
    public Task<List<CfTreeNode>> GetCfTree(IntPtr treeHandle, CfTreeNode parent)
    {
        // Returns the stored list itself, not a copy, so edits to these nodes are what
        // SaveConfigurationTree later writes.
        List<CfTreeNode> nodes;
        lock (Trees)
        {
            if (!Trees.TryGetValue(treeHandle, out nodes)) return Task.FromResult(new List<CfTreeNode>());
        }
        // Only the top-level nodes are re-pointed; a second call with another parent moves them to
        // that parent.
        foreach (var node in nodes) node.Parent = parent;
        return Task.FromResult(nodes);
    }

    /// <summary>
    /// ToList copies the sequence into a new list, but the nodes themselves are shared with the
    /// caller.
    /// </summary>
    public IntPtr CreateConfigurationTree(IEnumerable<CfTreeNode> nodes) => Register(nodes.ToList());

    /// <summary>
    /// Writes an open tree into a configuration file of the server.
    /// </summary>
    public async Task<(bool, string)> SaveConfigurationTree(IntPtr treeHandle, string remotePath)
    {
        List<CfTreeNode> nodes;
        lock (Trees)
        {
            // An unknown or freed handle fails here without any server call.
            if (!Trees.TryGetValue(treeHandle, out nodes)) return (false, "Нет дерева конфигурации");
        }
        return await PutContent(remotePath, Encoding.UTF8.GetBytes(CfTreeSerializer.Print(nodes)));
    }

    public void FreeConfigurationTreeHandle(IntPtr treeHandle)
    {
        // Removing a handle that is not present does nothing; freed handles are never issued again
        // because the counter only grows.
        lock (Trees) Trees.Remove(treeHandle);
    }

    /// <summary>
    /// Reads a local configuration file into a tree.
    /// </summary>
    public Task<List<CfTreeNode>> ParseCfTree(string localPath) =>
        Task.FromResult(CfTreeSerializer.Parse(File.ReadAllText(localPath)));

    /// <summary>
    /// Pre-increment makes the first handle 1, so IntPtr.Zero always stays free to mark failure.
    /// </summary>
    private static IntPtr Register(List<CfTreeNode> nodes)
    {
        lock (Trees)
        {
            var handle = new IntPtr(++_lastHandle);
            Trees[handle] = nodes;
            return handle;
        }
    }

    // ---- files ----

    /// <summary>
    /// Downloads a file of the server into a local file; success, error text and error code.
    /// </summary>
    public async Task<(bool, string, uint)> GetFile(string localPath, string remotePath, int timeoutMs = 10000)
    {
        // Only TmNativeException is caught; local file errors from the directory or write steps
        // reach the caller.
        try
        {
            var result = await CallAsync("cfs.getfile", new JsonObject { ["path"] = remotePath }, timeoutMs);
            // GetDirectoryName is empty for a bare file name, which is then written into the
            // current directory.
            var dir = Path.GetDirectoryName(localPath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            await File.WriteAllBytesAsync(localPath, Convert.FromBase64String((string)result["content"]!));
            return (true, string.Empty, 0);
        }
        catch (TmNativeException e)
        {
            // Error code 2 is the only failure code this method returns; success always returns 0.
            return (false, e.Message, 2);
        }
    }

    /// <summary>
    /// Uploads a local file to the server.
    /// </summary>
    public async Task<(bool, string)> PutFile(string localPath, string remotePath, int timeoutMs = 10000)
    {
        // A missing local file is reported without contacting the server.
        if (!File.Exists(localPath)) return (false, $"Нет файла {localPath}");
        return await PutContent(remotePath, await File.ReadAllBytesAsync(localPath), timeoutMs);
    }

    private async Task<(bool, string)> PutContent(string remotePath, byte[] content, int timeoutMs = 10000)
    {
        try
        {
            // The bytes travel as base64 inside the JSON request, so every 3 bytes become 4
            // characters, e.g. a 300-byte file sends 400 characters.
            await CallAsync("cfs.putfile",
                new JsonObject { ["path"] = remotePath, ["content"] = Convert.ToBase64String(content) }, timeoutMs);
            return (true, string.Empty);
        }
        catch (TmNativeException e)
        {
            return (false, e.Message);
        }
    }

    public async Task<bool> DeleteFile(string remotePath)
    {
        try
        {
            await CallAsync("cfs.deletefile", new JsonObject { ["path"] = remotePath });
            return true;
        }
        catch (TmNativeException)
        {
            // A refused delete, a missing file and a lost link all give the same false.
            return false;
        }
    }

    /// <summary>
    /// Names of the files in a directory of the server.
    /// </summary>
    public async Task<IReadOnlyCollection<string>> GetFilesInDirectory(string remotePath)
    {
        // No catch here: a failure is thrown to the caller rather than returned as an empty list.
        var result = await CallAsync("cfs.listfiles", new JsonObject { ["path"] = remotePath });
        return result["files"]!.AsArray().Select(f => (string)f).ToList();
    }

    /// <summary>
    /// The server's base directory (where its program and help files lie).
    /// </summary>
    public async Task<string> GetBasePath() => (string)(await CallAsync("cfs.basepath"))["path"];

    public async Task<IReadOnlyCollection<string>> GetTimezones() =>
        (await CallAsync("cfs.timezones"))["zones"]!.AsArray().Select(z => (string)z).ToList();

    // ---- processes ----

    /// <summary>
    /// Whether a process of the master service runs; its full name when it does.
    /// </summary>
    public async Task<(bool, string)> PmonCheckProcess(string processNameArgs)
    {
        // A missing "name" in the reply becomes an empty string, so the second item is never null.
        var result = await CallAsync("cfs.pmon", new JsonObject { ["action"] = "check", ["process"] = processNameArgs });
        return ((bool)result["running"]!, (string)result["name"] ?? string.Empty);
    }

    public Task PmonStopProcess(string processNameArgs) =>
        CallAsync("cfs.pmon", new JsonObject { ["action"] = "stop", ["process"] = processNameArgs });

    public Task PmonRestartProcess(string processNameArgs) =>
        CallAsync("cfs.pmon", new JsonObject { ["action"] = "restart", ["process"] = processNameArgs });

    /// <summary>
    /// Starts a test run of a calc script; status (0 - started), error text, handle and process id.
    /// </summary>
    public async Task<(uint, string, ulong, uint)> StartTestTmcalc(string pipeName, string fileName,
        uint debugType = 0, uint timeout = 0)
    {
        // Status 1 with zero handle and process id means the start failed; the error text comes
        // from the exception.
        try
        {
            var result = await CallAsync("cfs.testtmcalc",
                new JsonObject { ["pipe"] = pipeName, ["file"] = fileName, ["debug"] = debugType });
            return (0, string.Empty, (ulong)result["handle"]!, (uint)result["pid"]!);
        }
        catch (TmNativeException e)
        {
            return (1, e.Message, 0, 0);
        }
    }

    public Task StopTestTmcalc(ulong handle, uint processId) =>
        CallAsync("cfs.stoptesttmcalc", new JsonObject { ["handle"] = handle, ["pid"] = processId });

    // ---- servers, threads, logs ----

    public async Task<IReadOnlyCollection<TmServer>> GetTmServers()
    {
        try
        {
            // Each server's children are converted by the same method, so the whole nesting is
            // read recursively.
            return (await CallAsync("cfs.servers"))["servers"]!.AsArray().Select(s => ToServer(s!.AsObject())).ToList();
        }
        catch (TmNativeException)
        {
            // Failure gives null rather than an empty collection, so callers must test for null.
            return null;
        }
    }

    /// <summary>
    /// Optional fields fall back to defaults: signature, unique and reserve state to 0, comment to
    /// empty text, and children and users to empty lists.
    /// </summary>
    private static TmServer ToServer(JsonObject s) => new()
    {
        Name = (string)s["name"], Comment = (string)s["comment"] ?? string.Empty, ProcessId = (uint)s["pid"]!,
        ThreadId = (uint)s["tid"]!, Signature = (uint?)s["signature"] ?? 0, Unique = (uint?)s["unique"] ?? 0,
        CreationTime = FromMs(s["created"]), ResState = (ReserveState)((int?)s["reserve"] ?? 0),
        Children = s["children"]?.AsArray().Select(c => ToServer(c!.AsObject())).ToList() ?? new(),
        Users = s["users"]?.AsArray().Select(u => new TmUser
        {
            Name = (string)u!["name"], Comment = (string)u["comment"] ?? string.Empty, ProcessId = (uint)u["pid"]!,
            ThreadId = (uint)u["tid"]!, CreationTime = FromMs(u["created"]),
        }).ToList() ?? new(),
    };

    public async Task<IReadOnlyCollection<TmServerThread>> GetTmServersThreads() =>
        (await CallAsync("cfs.threads"))["threads"]!.AsArray().Select(t => new TmServerThread
        {
            Id = (uint)t!["id"]!, Name = (string)t["name"], UpTime = (uint)t["uptime"]!, WorkTime = (float)t["worktime"]!,
        }).ToList();

    public async Task<IReadOnlyCollection<TmServerLogRecord>> GetTmServersLog(int maxRecords, DateTime? startTime,
        DateTime? endTime)
    {
        // Null start or end times are sent as JSON null through ToMs.
        var result = await CallAsync("cfs.serverlog", new JsonObject
        {
            ["max"] = maxRecords, ["start"] = ToMs(startTime), ["end"] = ToMs(endTime),
        });
        return result["records"]!.AsArray().Select(r => ToServerLogRecord(r!.AsObject())).ToList();
    }

    /// <summary>
    /// These record times are turned into local time, unlike SLogRecord times, which stay in UTC.
    /// </summary>
    private static TmServerLogRecord ToServerLogRecord(JsonObject r) => new()
    {
        DateTime = FromMs(r["time"])?.ToLocalTime(), RecordTypeString = (string)r["type"],
        SourceServer = (string)r["source"], ThreadId = (uint)r["tid"]!, Message = (string)r["message"],
    };

    /// <summary>
    /// Follows the log records of a process (or thread) of the server; TraceTmServerLogRecords reads them.
    /// </summary>
    public async Task RegisterTmServerTracer(ITmServerTraceable item, bool debug = false, int pause = 0)
    {
        // Asking for zero records only fetches the current end position, so the first trace
        // returns only records written after registration.
        var result = await CallAsync("cfs.serverlog", new JsonObject { ["max"] = 0 });
        _tracePosition = (long)result["position"]!;
        // One followed item per instance; registering again replaces the previous item and
        // position.
        _traced = item;
    }

    /// <summary>
    /// The log records of the followed process since the last call; null when nothing is followed.
    /// </summary>
    public async Task<IReadOnlyCollection<TmServerLogRecord>> TraceTmServerLogRecords()
    {
        if (_traced == null) return null;
        // The followed process and thread ids narrow the records to that item, and "after" makes
        // each call return only new ones.
        var result = await CallAsync("cfs.serverlog", new JsonObject
        {
            ["after"] = _tracePosition, ["pid"] = _traced.ProcessId, ["tid"] = _traced.ThreadId,
        });
        // Storing the returned position before building the list means the next call starts after
        // these records.
        _tracePosition = (long)result["position"]!;
        return result["records"]!.AsArray().Select(r => ToServerLogRecord(r!.AsObject())).ToList();
    }

    public Task StopTmServerTrace()
    {
        // Clears only local state; no request tells the server to stop.
        _traced = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The two log readers differ only in the log name passed to GetSLog.
    /// </summary>
    public Task<IReadOnlyCollection<SLogRecord>> GetAdministratorLog(int maxRecords, SLogReadDirection direction,
        int startIndex, DateTime? startTime, DateTime? endTime) =>
        GetSLog("admin", maxRecords, direction, startTime, endTime);

    public Task<IReadOnlyCollection<SLogRecord>> GetSecurityLog(int maxRecords, SLogReadDirection direction,
        int startIndex, DateTime? startTime, DateTime? endTime) =>
        GetSLog("security", maxRecords, direction, startTime, endTime);

    private async Task<IReadOnlyCollection<SLogRecord>> GetSLog(string log, int maxRecords, SLogReadDirection direction,
        DateTime? startTime, DateTime? endTime)
    {
        // The read direction is sent as a boolean, true only for Backward.
        var result = await CallAsync("cfs.slog", new JsonObject
        {
            ["log"] = log, ["max"] = maxRecords, ["backward"] = direction == SLogReadDirection.Backward,
            ["start"] = ToMs(startTime), ["end"] = ToMs(endTime),
        });
        return result["records"]!.AsArray().Select(r => new SLogRecord
        {
            DateTime = FromMs(r!["time"]), InformationType = (string)r["type"], Source = (string)r["source"],
            User = (string)r["user"], Body = (string)r["body"],
        }).ToList();
    }

    /// <summary>
    /// All three time fields come from the single "utc" value: ServerTimeGMT stays UTC while
    /// LocalTime and InternalTime are turned into local time.
    /// </summary>
    public async Task<ComputerInfo> GetComputerInfo()
    {
        var r = await CallAsync("cfs.computerinfo");
        return new ComputerInfo
        {
            ComputerName = (string)r["name"], CfsVersion = (string)r["version"], UserName = (string)r["user"],
            UserAddr = (string)r["addr"], AccessMask = (uint)r["accessMask"]!, Uptime = (ulong)r["uptime"]!,
            LocalTime = FromMs(r["utc"])!.Value.ToLocalTime(), ServerTimeGMT = FromMs(r["utc"])!.Value,
            InternalTime = FromMs(r["utc"])!.Value.ToLocalTime(),
        };
    }

    // ---- security ----

    public async Task<IReadOnlyCollection<string>> GetOikUsersStrings() =>
        (await CallAsync("cfs.users"))["users"]!.AsArray().Select(u => (string)u).ToList();

    /// <summary>
    /// The setters share SecCall and report (0, empty) or (1, error text); the getters below have
    /// no catch and throw instead.
    /// </summary>
    public Task<(uint, string)> SecDeleteUser(string userName) =>
        SecCall(new JsonObject { ["action"] = "delete", ["user"] = userName });

    public Task<(uint, string)> SecChangeUserPassword(string userName, string password) =>
        SecCall(new JsonObject { ["action"] = "password", ["user"] = userName, ["password"] = password });

    public async Task<UserPolicy> SecGetUserPolicy(string userName)
    {
        // The "policy" node is turned into UserPolicy by System.Text.Json with its default
        // options.
        var r = await CallAsync("cfs.sec", new JsonObject { ["action"] = "getpolicy", ["user"] = userName });
        return r["policy"].Deserialize<UserPolicy>();
    }

    public Task<(uint, string)> SecSetUserPolicy(string userName, UserPolicy policy) =>
        SecCall(new JsonObject { ["action"] = "setpolicy", ["user"] = userName, ["policy"] = JsonSerializer.SerializeToNode(policy) });

    public async Task<uint> SecGetAccessMask(string userName, string objectName) =>
        (uint)(await CallAsync("cfs.sec", new JsonObject { ["action"] = "getmask", ["user"] = userName, ["object"] = objectName }))["mask"]!;

    public Task<(uint, string)> SecSetAccessMask(string userName, string objectName, uint mask) =>
        SecCall(new JsonObject { ["action"] = "setmask", ["user"] = userName, ["object"] = objectName, ["mask"] = mask });

    public async Task<ExtendedUserData> SecGetExtendedUserData(string namePrefix, string pipeName, string userName)
    {
        // The security object name is the prefix joined directly to the pipe name, e.g. "A" and
        // "B" give "AB", with no separator.
        var r = await CallAsync("cfs.sec", new JsonObject
        {
            ["action"] = "getextended", ["object"] = namePrefix + pipeName, ["user"] = userName,
        });
        return r["data"].Deserialize<ExtendedUserData>();
    }

    public Task<(uint, string)> SecSetExtendedUserData(string namePrefix, string pipeName, string userName,
        ExtendedUserData data) =>
        SecCall(new JsonObject
        {
            ["action"] = "setextended", ["object"] = namePrefix + pipeName, ["user"] = userName,
            ["data"] = JsonSerializer.SerializeToNode(data),
        });

    /// <summary>
    /// Any TmNativeException becomes status 1, so callers cannot tell one refusal reason from
    /// another except by the text.
    /// </summary>
    private async Task<(uint, string)> SecCall(JsonObject args)
    {
        try
        {
            await CallAsync("cfs.sec", args);
            return (0, string.Empty);
        }
        catch (TmNativeException e)
        {
            return (1, e.Message);
        }
    }

    /// <summary>
    /// The access masks a program's security objects take, and the prefix of their names.
    /// </summary>
    public AccessMasksDescriptor GetAccessMasksDescriptor(string progName)
    {
        // Uses the synchronous Call, so the caller's thread waits until the reply or the timeout.
        var r = Call("cfs.secdescriptors", new JsonObject { ["prog"] = progName });
        return new AccessMasksDescriptor
        {
            NamePrefix = (string)r["prefix"],
            AccessMasks = r["masks"]!.AsArray().Select(m => new AccessMaskDescription
            {
                Mask = (uint)m!["mask"]!,
                Description = m["description"]!.AsObject().ToDictionary(d => d.Key, d => (string)d.Value),
            }).ToList(),
        };
    }

    /// <summary>
    /// The extended user data the TM servers keep (which fields, and the rights by byte).
    /// </summary>
    public ExtendedRightsDescriptor GetExtendedRightsDescriptor() => Call("cfs.extendedrights").Deserialize<ExtendedRightsDescriptor>();

    /// <summary>
    /// The user names of the server's operating system.
    /// </summary>
    public async Task<IReadOnlyCollection<string>> GetOsUsernames() =>
        (await CallAsync("cfs.osusers"))["users"]!.AsArray().Select(u => (string)u).ToList();

    /// <summary>
    /// Marks the TM server's configuration as edited by this user; the other users editing it.
    /// </summary>
    public async Task<List<string>> GrabTmsConfig(string pipeName) =>
        (await CallAsync("cfs.grab", new JsonObject { ["pipe"] = pipeName, ["grab"] = true }))["users"]!.AsArray()
        .Select(u => (string)u).ToList();

    /// <summary>
    /// Releases what GrabTmsConfig marked for the same pipe name.
    /// </summary>
    public Task UnGrabTmsConfig(string pipeName) =>
        CallAsync("cfs.grab", new JsonObject { ["pipe"] = pipeName, ["grab"] = false });

    // ---- licence (the server tells what it has, and accepts or refuses keys) ----

    public async Task<int> GetCurrentLicenseKeyCom() => (int)(await CallAsync("cfs.licence", new JsonObject { ["action"] = "key" }))["value"]!;

    /// <summary>
    /// Each integer from the server is cast straight to the enum, so values the enum does not name
    /// still come through.
    /// </summary>
    public async Task<IReadOnlyCollection<LicenseKeyType>> GetAvailableLicenseKeyTypes() =>
        (await CallAsync("cfs.licence", new JsonObject { ["action"] = "types" }))["types"]!.AsArray()
        .Select(t => (LicenseKeyType)(int)t!).ToList();

    public Task SetLicenseKeyCom(TmLicenseKey key) =>
        CallAsync("cfs.licence", new JsonObject { ["action"] = "setkey", ["value"] = key.ToInteger() });

    public async Task<IReadOnlyCollection<string>> GetInstalledLicenseKeyFiles() =>
        (await CallAsync("cfs.licence", new JsonObject { ["action"] = "files" }))["files"]!.AsArray().Select(f => (string)f).ToList();

    /// <summary>
    /// Only the file name, not its local directory, is sent along with the content.
    /// </summary>
    public async Task PutLicenseKeyFile(string localPath) =>
        await CallAsync("cfs.licence", new JsonObject
        {
            ["action"] = "put", ["name"] = Path.GetFileName(localPath),
            ["content"] = Convert.ToBase64String(await File.ReadAllBytesAsync(localPath)),
        });

    public Task DeleteLicenseKeyFile(string name) =>
        CallAsync("cfs.licence", new JsonObject { ["action"] = "delete", ["name"] = name });

    /// <summary>
    /// The licence the server runs under.
    /// </summary>
    public async Task<TmLicenseInfo> GetLicenseInfo()
    {
        var r = await CallAsync("cfs.licence", new JsonObject { ["action"] = "info" });
        var info = new TmLicenseInfo();
        // A reply without "items" gives an empty licence info rather than an error.
        foreach (var i in r["items"]?.AsArray() ?? [])
        {
            // An object value is read as a version, a boolean as a flag, and anything else as
            // text: {"major":3,"minor":1} gives a version item, true a bool item, 5 the string
            // "5", and null a string item with a null value.
            LicenseDataItem item = i!["value"] switch
            {
                JsonObject v => new LicenseDataMaxVersionItem { Major = (int)v["major"]!, Minor = (int)v["minor"]! },
                JsonValue v when v.TryGetValue(out bool b) => new LicenseDataItem<bool> { Value = b },
                var v => new LicenseDataItem<string> { Value = v?.ToString() },
            };
            item.Code = (string)i["code"];
            item.ServerName = (string)i["serverName"];
            // A missing "deprecated" flag counts as false.
            item.Deprecated = (bool?)i["deprecated"] ?? false;
            info.LicenseDataItems.Add(item);
        }
        return info;
    }

    // ---- master service tree ----

    public async Task<(MSTreeNode, string)> LoadFullMSTree()
    {
        try
        {
            var r = await CallAsync("cfs.mstree");
            // The root is built with a null parent; MsTreeSerializer builds the nodes below it.
            return (MsTreeSerializer.ToNode(r["tree"]!.AsObject(), null), string.Empty);
        }
        catch (TmNativeException e)
        {
            return (null, e.Message);
        }
    }

    /// <summary>
    /// Unlike LoadFullMSTree, this has no catch, so a refusal is thrown to the caller.
    /// </summary>
    public Task SaveFullMSTree(MSTreeNode root) =>
        CallAsync("cfs.mstree", new JsonObject { ["tree"] = MsTreeSerializer.ToJson(root) });

    /// <summary>
    /// Success is (true, 0, empty) and failure (false, 1, error text).
    /// </summary>
    public async Task<(bool, uint, string)> AddPasswordToAutoBackupDigest(string password)
    {
        try
        {
            await CallAsync("cfs.backupdigest", new JsonObject { ["password"] = password });
            return (true, 0, string.Empty);
        }
        catch (TmNativeException e)
        {
            return (false, 1, e.Message);
        }
    }

    /// <summary>
    /// Whether the master service runs; with run given, starts or stops it first.
    /// </summary>
    public async Task<bool> MasterServiceRunning(bool? run = null)
    {
        // When run is null the "run" key is left out entirely, which makes the call a plain query.
        var args = new JsonObject();
        if (run != null) args["run"] = run.Value;
        return (bool)(await CallAsync("cfs.masterservice", args))["running"]!;
    }

    /// <summary>
    /// A null signature is sent as 0.
    /// </summary>
    public Task OverrideReservePipe(string pipeName, BroadcastServerSignature signature) =>
        CallAsync("cfs.reserveoverride", new JsonObject { ["pipe"] = pipeName, ["signature"] = signature?.Signature ?? 0 });

    // ---- backup and restore ----

    /// <summary>
    /// Saves the machine configuration (backupType: what to save) into a packed file in the local directory;
    /// reports its progress and the file name through the callback ("P<percent>", then "F<path>" or "E<error>").
    /// </summary>
    public Task SaveMachineConfigEx(string localDirectory, uint backupType, TmNativeCallback callback, IntPtr callbackParam) =>
        Backup(localDirectory, new JsonObject { ["type"] = backupType }, callback, callbackParam);

    /// <summary>
    /// Saves the backup of one server of the master service (prog "pcsrv" / "rbsrv", its pipe name; with
    /// retro or not), or of the user base (prog "msec", kept by the server with the password that restores it),
    /// into the local directory; reports as SaveMachineConfigEx.
    /// </summary>
    public Task SaveServerBackup(string localDirectory, string progName, string pipeName, bool withRetro,
        TmNativeCallback callback, IntPtr callbackParam, string password = null) =>
        Backup(localDirectory, new JsonObject { ["prog"] = progName, ["server"] = pipeName, ["retro"] = withRetro, ["password"] = password },
            callback, callbackParam);

    /// <summary>
    /// The task completes normally even when the backup fails; failure is told only through the "E"
    /// callback message. Exceptions other than the two caught types fault the task instead.
    /// </summary>
    private Task Backup(string localDirectory, JsonObject args, TmNativeCallback callback, IntPtr callbackParam)
    {
        return Task.Run(() =>
        {
            try
            {
                Report(callback, callbackParam, "P0");
                // A longer timeout of sixty seconds is used, since the server builds and packs the
                // whole backup before replying.
                var r = Call("cfs.backup", args, 60000);
                Directory.CreateDirectory(localDirectory);
                // The file name comes from the server's reply and is placed inside the requested
                // local directory.
                var path = Path.Combine(localDirectory, (string)r["name"]!);
                File.WriteAllBytes(path, Convert.FromBase64String((string)r["content"]!));
                // Progress jumps from P0 to P100; there are no intermediate reports.
                Report(callback, callbackParam, "P100");
                Report(callback, callbackParam, "F" + path);
            }
            catch (Exception e) when (e is TmNativeException or IOException)
            {
                Report(callback, callbackParam, "E" + e.Message);
            }
        });
    }

    private static void Report(TmNativeCallback callback, IntPtr param, string text)
    {
        // The text is sent as null-terminated UTF-8 and the length includes the terminator, e.g.
        // "P0" is passed as 3 bytes.
        var bytes = Encoding.UTF8.GetBytes(text + "\0");
        var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(bytes.Length);
        try
        {
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, bytes.Length);
            // The buffer is freed as soon as the callback returns, so the callback must copy the
            // text if it needs it later.
            callback(bytes.Length, buffer, param);
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// Names of the files in a packed file.
    /// </summary>
    public Task<(IReadOnlyCollection<string>, string)> EnumPackedFiles(string packedPath)
    {
        try
        {
            // The entry names are collected with ToList before the archive is disposed at the end
            // of this block.
            using var zip = ZipFile.OpenRead(packedPath);
            return Task.FromResult<(IReadOnlyCollection<string>, string)>((zip.Entries.Select(e => e.FullName).ToList(), string.Empty));
        }
        catch (Exception e) when (e is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            // A null list together with the error text marks failure.
            return Task.FromResult<(IReadOnlyCollection<string>, string)>((null, e.Message));
        }
    }

    /// <summary>
    /// Unpacks a packed file into a local directory; the unpacked names.
    /// </summary>
    public Task<(IReadOnlyCollection<string>, string)> UnPack(string packedPath, string targetDirectory)
    {
        try
        {
            // The final argument overwrites files already in the target directory.
            ZipFile.ExtractToDirectory(packedPath, targetDirectory, true);
            // The names come from reopening the archive, so they list every entry in it, including
            // directory entries.
            return EnumPackedFiles(packedPath);
        }
        catch (Exception e) when (e is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            return Task.FromResult<(IReadOnlyCollection<string>, string)>((null, e.Message));
        }
    }

    /// <summary>
    /// Sends a packed machine configuration to the server, which restores its files from it.
    /// </summary>
    public async Task<(bool, string)> RestoreMachineConfig(string packedPath)
    {
        try
        {
            // The whole file is read into memory and encoded before the request; errors reading it
            // are not caught here.
            await CallAsync("cfs.restore", new JsonObject
            {
                ["content"] = Convert.ToBase64String(await File.ReadAllBytesAsync(packedPath)),
            }, 60000);
            return (true, string.Empty);
        }
        catch (TmNativeException e)
        {
            return (false, e.Message);
        }
    }

    /// <summary>
    /// Restores the security base (users, passwords, rights) from a packed file. Throws TmNativeException when refused.
    /// </summary>
    public async Task RestoreSecurity(string packedPath, string description) =>
        await CallAsync("cfs.restoresecurity", new JsonObject
        {
            ["content"] = Convert.ToBase64String(await File.ReadAllBytesAsync(packedPath)), ["description"] = description,
        }, 60000);

    /// <summary>
    /// An Unspecified time is treated as local, e.g. 12:00 Unspecified on a UTC+3 machine is sent
    /// as 09:00 UTC in milliseconds; UTC and Local kinds convert as they are.
    /// </summary>
    private static long? ToMs(DateTime? time) =>
        time == null ? null : new DateTimeOffset(time.Value.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(time.Value, DateTimeKind.Local) : time.Value).ToUnixTimeMilliseconds();

    /// <summary>
    /// The result has Kind Utc; a JSON value of 1000 gives 1970-01-01 00:00:01 UTC, and a missing
    /// node gives null.
    /// </summary>
    private static DateTime? FromMs(JsonNode node) =>
        node == null ? null : DateTimeOffset.FromUnixTimeMilliseconds((long)node).UtcDateTime;
}
