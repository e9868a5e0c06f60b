// Stand-in for the TM server's configuration service (master service): configuration and other files
// kept in a folder of the stand-in (setting TMSERVER_FILES, else a folder in the temp directory; the files
// shipped in files/ beside the program are copied in at start when missing), the
// master service tree, servers, threads, logs, user security (policies, access masks, extended data),
// backup and restore of the files, and the Delta server's trace. Licence requests stay refused.

using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace TmServer;

public sealed partial class TmServerHost
{
    // Rights on the master service (the web admin's roles), as the Tm library's MS_AccessRights numbers them.
    public const uint MsReadConfig = 0x01, MsWriteConfig = 0x02, MsServersAccess = 0x04, MsTrace = 0x08,
        MsDirectoryAccess = 0x10, MsEditSecurity = 0x20, MsReadSecurityLog = 0x40, MsReadAdminLog = 0x80;

    /// <summary>The security object of the master service itself.</summary>
    public const string MsObject = "MS";

    private CfsState _cfs;

    /// <summary>A user's name as the configuration service lists it and takes it back: its kind, then its name.</summary>
    public static string CfsName(TmUser user) => user.Kind + user.Name;

    /// <summary>
    /// The configuration service's data; used under the store's lock.
    /// </summary>
    public CfsState Cfs => _cfs ??= new CfsState(this);

    internal UnauthorizedAccessException LoginRefused(string user)
    {
        lock (Store.Lock) Cfs.Log(Cfs.SecurityLog, "Аудит отказов", "Вход", user, $"Отказ во входе пользователя {user}");
        return new UnauthorizedAccessException("Неверное имя пользователя или пароль");
    }

    private void LoggedIn(Session session)
    {
        lock (Store.Lock)
        {
            Cfs.Log(Cfs.SecurityLog, "Аудит успехов", "Вход", session.UserNameForLog, $"Вход пользователя {session.UserNameForLog} ({session.Application})");
            Cfs.ServerLog($"Подключение {session.Application} ({session.UserNameForLog})");
        }
    }

    public sealed class CfsState
    {
        private readonly TmServerHost _host;
        public readonly string FilesRoot;
        public readonly List<JsonObject> SecurityLog = [];
        public readonly List<JsonObject> AdminLog = [];
        public readonly List<JsonObject> ServerLogRecords = [];
        public readonly Dictionary<string, JsonObject> Policies = [];
        public readonly Dictionary<(string User, string Object), uint> Masks = [];
        public readonly Dictionary<(string Object, string User), JsonObject> Extended = [];
        public readonly List<string> BackupDigest = [];
        public readonly HashSet<string> StoppedProcesses = [];
        public readonly Dictionary<string, HashSet<string>> ConfigEditors = [];
        public readonly DateTime Started = DateTime.UtcNow;
        public bool MasterServiceRunning = true;

        public CfsState(TmServerHost host)
        {
            _host = host;
            FilesRoot = Environment.GetEnvironmentVariable("TMSERVER_FILES") is { Length: > 0 } dir ? dir
                : Path.Combine(Path.GetTempPath(), $"oik-tmserver-files-{host.Port}");
            Directory.CreateDirectory(FilesRoot);
            if (!File.Exists(MsTreePath)) File.WriteAllText(MsTreePath, DefaultMsTree(host.Store).ToJsonString());
            // the server's own files shipped beside the program (files/), those not yet in the store
            var shipped = Path.Combine(AppContext.BaseDirectory, "files");
            if (Directory.Exists(shipped))
                foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(FilesRoot, Path.GetRelativePath(shipped, file));
                    if (File.Exists(target)) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    File.Copy(file, target);
                }
        }

        public string MsTreePath => Path.Combine(FilesRoot, "mstree.json");

        /// <summary>
        /// A path of the server's files; no way out of the files folder.
        /// </summary>
        public string FullPath(string path)
        {
            var full = Path.GetFullPath(Path.Combine(FilesRoot, (path ?? "").Replace('\\', '/').TrimStart('/')));
            if (!full.StartsWith(Path.GetFullPath(FilesRoot), StringComparison.Ordinal))
                throw new UnauthorizedAccessException($"Путь вне каталога сервера: {path}");
            return full;
        }

        public void Log(List<JsonObject> log, string type, string source, string user, string body) =>
            log.Add(new JsonObject
            {
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["type"] = type, ["source"] = source,
                ["user"] = user, ["body"] = body,
            });

        public void ServerLog(string message, uint tid = 1) =>
            ServerLogRecords.Add(new JsonObject
            {
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["type"] = "MSG",
                ["source"] = _host.Store.ServerName, ["tid"] = tid, ["pid"] = (uint)Environment.ProcessId,
                ["message"] = message,
            });

        /// <summary>
        /// The rights of a user on the master service: as set, else all for administrators and reading,
        /// servers and trace for the others.
        /// </summary>
        public uint MsMask(TmUser user)
        {
            if (user == null) return 0xFF;
            if (Masks.TryGetValue((CfsName(user), MsObject), out var mask)) return mask;
            return (user.Rights & TmStore.RightAdmin) != 0 ? 0xFFu : MsReadConfig | MsServersAccess | MsTrace;
        }

        private static JsonObject DefaultMsTree(TmStore store) => new()
        {
            ["prog"] = "portcore", ["properties"] = new JsonObject(),
            ["children"] = new JsonArray(
                new JsonObject
                {
                    ["prog"] = "pcsrv",
                    ["properties"] = new JsonObject { ["pipeName"] = store.ServerName, ["type"] = 0 },
                    // the TM server's Delta (polling) and its calculations
                    ["children"] = new JsonArray(
                        new JsonObject
                        {
                            ["prog"] = "delta_pc", ["properties"] = new JsonObject { ["pipeName"] = store.ServerName },
                            ["children"] = new JsonArray(),
                        },
                        new JsonObject
                        {
                            ["prog"] = "tmcalc_pc",
                            ["properties"] = new JsonObject { ["pipeName"] = store.ServerName, ["fUnr"] = false, ["sRel"] = false },
                            ["children"] = new JsonArray(),
                        }),
                },
                new JsonObject
                {
                    ["prog"] = "rbsrv",
                    ["properties"] = new JsonObject
                    {
                        ["pipeName"] = store.RbServerName, ["type"] = 0, ["rbfDirectory"] = "RBS",
                        ["redirectorPort"] = store.SqlPort,
                    },
                    ["children"] = new JsonArray(),
                }),
        };
    }

    private sealed partial class Session
    {
        private readonly HashSet<int> _deltaChannels = [];
        private bool _deltaRegistered;
        private int _deltaType;

        public string UserNameForLog => UserName;

        private CfsState Cfs => _host.Cfs;

        private void RequireMs(uint right, string what)
        {
            if ((Cfs.MsMask(_user) & right) == 0)
                throw new UnauthorizedAccessException($"Нет прав: {what}");
        }

        private TmUser FindUser(JsonObject r) =>
            Store.Users.FirstOrDefault(u => CfsName(u) == (string)r["user"])
            ?? throw new KeyNotFoundException($"Нет пользователя {r["user"]}");

        /// <summary>Adds a user of that name unless there is one, of the kind its first character gives.</summary>
        private void AddUserIfNew(string name)
        {
            if (Store.Users.Any(u => CfsName(u) == name)) return;
            var kind = name is ['*' or '.', ..] ? name[..1] : "";
            Store.Users.Add(new TmUser { Id = Store.Users.Select(u => u.Id).DefaultIfEmpty().Max() + 1, Name = name[kind.Length..], Kind = kind, Rights = 0x01 });
        }

        private JsonObject HandleCfs(string op, JsonObject r)
        {
            switch (op)
            {
                case "cfs.computerinfo":
                    return new JsonObject
                    {
                        ["name"] = Store.ComputerName, ["version"] = "3.0", ["user"] = UserName, ["addr"] = "127.0.0.1",
                        ["accessMask"] = Cfs.MsMask(_user), ["uptime"] = (ulong)(DateTime.UtcNow - Cfs.Started).TotalSeconds,
                        ["utc"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    };
                case "cfs.getfile":
                {
                    RequireMs(MsReadConfig | MsDirectoryAccess, "чтение файлов");
                    var path = Cfs.FullPath((string)r["path"]);
                    if (!File.Exists(path)) throw new KeyNotFoundException($"Нет файла {r["path"]}");
                    return new JsonObject { ["content"] = Convert.ToBase64String(File.ReadAllBytes(path)) };
                }
                case "cfs.putfile":
                {
                    RequireMs(MsWriteConfig, "запись файлов");
                    var path = Cfs.FullPath((string)r["path"]);
                    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                    File.WriteAllBytes(path, Convert.FromBase64String((string)r["content"] ?? ""));
                    Cfs.Log(Cfs.AdminLog, "Конфигурация", "Файлы", UserName, $"Записан файл {r["path"]}");
                    return new JsonObject();
                }
                case "cfs.deletefile":
                {
                    RequireMs(MsWriteConfig, "удаление файлов");
                    var path = Cfs.FullPath((string)r["path"]);
                    if (!File.Exists(path)) throw new KeyNotFoundException($"Нет файла {r["path"]}");
                    File.Delete(path);
                    Cfs.Log(Cfs.AdminLog, "Конфигурация", "Файлы", UserName, $"Удалён файл {r["path"]}");
                    return new JsonObject();
                }
                case "cfs.listfiles":
                {
                    var path = Cfs.FullPath((string)r["path"]);
                    var files = Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).Order().ToList() : [];
                    return new JsonObject { ["files"] = new JsonArray(files.Select(f => (JsonNode)f).ToArray()) };
                }
                case "cfs.basepath":
                    return new JsonObject { ["path"] = "" };
                case "cfs.timezones":
                    return new JsonObject
                    {
                        ["zones"] = new JsonArray(TimeZoneInfo.GetSystemTimeZones().Select(z => (JsonNode)z.Id).ToArray()),
                    };
                case "cfs.pmon":
                {
                    var process = (string)r["process"] ?? "";
                    switch ((string)r["action"])
                    {
                        case "stop":
                            RequireMs(MsServersAccess, "управление процессами");
                            Cfs.StoppedProcesses.Add(process);
                            Cfs.ServerLog($"Процесс остановлен: {process}");
                            break;
                        case "restart":
                            RequireMs(MsServersAccess, "управление процессами");
                            Cfs.StoppedProcesses.Remove(process);
                            Cfs.ServerLog($"Процесс перезапущен: {process}");
                            break;
                    }
                    // the stand-in runs no processes of its own besides the servers of its tree
                    var running = !Cfs.StoppedProcesses.Contains(process) && ServerNames().Any(process.Contains);
                    return new JsonObject { ["running"] = running, ["name"] = running ? process : "" };
                }
                case "cfs.licence":
                    // the stand-in has no licence: it reports none and refuses every key and every request for it
                    return (string)r["action"] switch
                    {
                        "key" => new JsonObject { ["value"] = 0 },
                        "types" => new JsonObject { ["types"] = new JsonArray(0) },
                        "files" => new JsonObject { ["files"] = new JsonArray() },
                        _ => throw new UnauthorizedAccessException("Лицензия отсутствует"),
                    };
                case "cfs.grab":
                {
                    var pipe = (string)r["pipe"] ?? "";
                    if (!Cfs.ConfigEditors.TryGetValue(pipe, out var editors)) Cfs.ConfigEditors[pipe] = editors = [];
                    var others = editors.Where(u => u != UserName).ToList();
                    if ((bool?)r["grab"] == true) editors.Add(UserName);
                    else editors.Remove(UserName);
                    return new JsonObject { ["users"] = new JsonArray(others.Select(u => (JsonNode)u).ToArray()) };
                }
                case "cfs.testtmcalc":
                    throw new InvalidOperationException("Сервер не выполняет расчёты (нет tmcalc)");
                case "cfs.stoptesttmcalc":
                    return new JsonObject();
                case "cfs.servers":
                    return new JsonObject { ["servers"] = Servers() };
                case "cfs.threads":
                {
                    var threads = new JsonArray();
                    using var process = Process.GetCurrentProcess();
                    foreach (ProcessThread t in process.Threads)
                    {
                        double uptime, work;
                        try
                        {
                            uptime = (DateTime.Now - t.StartTime).TotalSeconds;
                            work = t.TotalProcessorTime.TotalSeconds;
                        }
                        catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
                        {
                            continue;
                        }
                        threads.Add(new JsonObject
                        {
                            ["id"] = (uint)t.Id, ["name"] = $"{Store.ServerName} #{t.Id}", ["uptime"] = (uint)Math.Max(0, uptime),
                            ["worktime"] = (float)work,
                        });
                    }
                    return new JsonObject { ["threads"] = threads };
                }
                case "cfs.serverlog":
                {
                    IEnumerable<(JsonObject Record, int Index)> records = Cfs.ServerLogRecords.Select((x, i) => (x, i));
                    if (r["after"] != null) records = records.Where(x => x.Index >= (long)r["after"]!);
                    if (r["tid"] is { } tid && (uint)tid != 0) records = records.Where(x => (uint)x.Record["tid"]! == (uint)tid);
                    if (r["start"] is { } start) records = records.Where(x => (long)x.Record["time"]! >= (long)start);
                    if (r["end"] is { } end) records = records.Where(x => (long)x.Record["time"]! <= (long)end);
                    var list = records.Select(x => x.Record).ToList();
                    if ((int?)r["max"] is { } max && r["after"] == null) list = list.TakeLast(max).ToList();
                    return new JsonObject
                    {
                        ["records"] = new JsonArray(list.Select(x => x.DeepClone()).ToArray()),
                        ["position"] = Cfs.ServerLogRecords.Count,
                    };
                }
                case "cfs.slog":
                {
                    var isAdmin = (string)r["log"] == "admin";
                    RequireMs(isAdmin ? MsReadAdminLog : MsReadSecurityLog, isAdmin ? "журнал администратора" : "журнал безопасности");
                    IEnumerable<JsonObject> records = isAdmin ? Cfs.AdminLog : Cfs.SecurityLog;
                    if (r["start"] is { } start) records = records.Where(x => (long)x["time"]! >= (long)start);
                    if (r["end"] is { } end) records = records.Where(x => (long)x["time"]! <= (long)end);
                    if ((bool?)r["backward"] == true) records = records.Reverse();
                    if ((int?)r["max"] is > 0 and var max) records = records.Take(max);
                    return new JsonObject { ["records"] = new JsonArray(records.Select(x => x.DeepClone()).ToArray()) };
                }
                case "cfs.users":
                    return new JsonObject { ["users"] = new JsonArray(Store.Users.Select(u => (JsonNode)CfsName(u)).ToArray()) };
                case "cfs.osusers":
                    return new JsonObject { ["users"] = Store.OsUsers.DeepClone() };
                case "cfs.extendedrights":
                    return Store.ExtendedRights.DeepClone().AsObject();
                case "cfs.secdescriptors":
                    return SecurityDescriptors((string)r["prog"]);
                case "cfs.sec":
                    return Security(r);
                case "cfs.mstree":
                    if (r["tree"] is JsonObject tree)
                    {
                        RequireMs(MsWriteConfig, "запись дерева главной службы");
                        File.WriteAllText(Cfs.MsTreePath, tree.ToJsonString());
                        Cfs.Log(Cfs.AdminLog, "Конфигурация", "Главная служба", UserName, "Сохранено дерево главной службы");
                        return new JsonObject();
                    }
                    RequireMs(MsReadConfig, "чтение дерева главной службы");
                    return new JsonObject { ["tree"] = JsonNode.Parse(File.ReadAllText(Cfs.MsTreePath)) };
                case "cfs.backupdigest":
                    RequireMs(MsWriteConfig, "пароль автоархива");
                    if (string.IsNullOrEmpty((string)r["password"])) throw new InvalidOperationException("Пустой пароль");
                    Cfs.BackupDigest.Add((string)r["password"]);
                    Cfs.Log(Cfs.AdminLog, "Конфигурация", "Архив", UserName, "Добавлен пароль автоархива");
                    return new JsonObject();
                case "cfs.masterservice":
                    if (r["run"] != null)
                    {
                        RequireMs(MsServersAccess, "управление главной службой");
                        Cfs.MasterServiceRunning = (bool)r["run"]!;
                        Cfs.Log(Cfs.AdminLog, "Управление", "Главная служба", UserName,
                            Cfs.MasterServiceRunning ? "Главная служба запущена" : "Главная служба остановлена");
                    }
                    return new JsonObject { ["running"] = Cfs.MasterServiceRunning };
                case "cfs.reserveoverride":
                    RequireMs(MsServersAccess, "резервирование");
                    Cfs.ServerLog($"Резерв: канал {r["pipe"]} переназначен");
                    return new JsonObject();
                case "cfs.backup":
                    RequireMs(MsDirectoryAccess, "архивирование");
                    return Backup((uint?)r["type"] ?? 0, (string)r["prog"], (string)r["server"], (bool?)r["retro"] ?? false, (string)r["password"]);
                case "cfs.restore":
                    RequireMs(MsWriteConfig, "восстановление конфигурации");
                    Restore(Convert.FromBase64String((string)r["content"]!), security: false);
                    return new JsonObject();
                case "cfs.restoresecurity":
                    RequireMs(MsEditSecurity, "восстановление базы пользователей");
                    Restore(Convert.FromBase64String((string)r["content"]!), security: true, (string)r["description"]);
                    return new JsonObject();
                case "delta.components":
                    return new JsonObject
                    {
                        ["components"] = new JsonArray(Store.Channels.OrderBy(c => c.Key)
                            .Select(c => (JsonNode)new JsonObject { ["id"] = c.Key, ["name"] = c.Value }).ToArray()),
                    };
                case "delta.register":
                    _deltaRegistered = true;
                    return new JsonObject();
                case "delta.unregister":
                    _deltaRegistered = false;
                    _deltaChannels.Clear();
                    return new JsonObject();
                case "delta.trace":
                    if (!_deltaRegistered) throw new InvalidOperationException("Трассировщик не зарегистрирован");
                    _deltaChannels.Add((int)r["component"]!);
                    _deltaType = (int?)r["type"] ?? 0;
                    return new JsonObject();
                case "delta.stop":
                    _deltaChannels.Clear();
                    return new JsonObject();
                default:
                    throw new InvalidOperationException($"Неизвестный запрос {op}");
            }
        }

        /// <summary>The nodes of the master service tree below its root, parents first.</summary>
        private IEnumerable<JsonNode> TreeNodes()
        {
            static IEnumerable<JsonNode> Below(JsonNode node) =>
                (node["children"]?.AsArray() ?? []).SelectMany(c => new[] { c! }.Concat(Below(c!)));
            return Below(JsonNode.Parse(File.ReadAllText(Cfs.MsTreePath))!);
        }

        private IEnumerable<string> ServerNames() =>
            TreeNodes().Select(c => (string)c["properties"]?["pipeName"]).Where(n => !string.IsNullOrEmpty(n));

        private JsonArray Servers()
        {
            var users = _host.Sessions().Select((s, i) => (JsonNode)new JsonObject
            {
                ["name"] = s.UserNameForLog, ["comment"] = s.Application, ["pid"] = 0u, ["tid"] = (uint)(100 + i),
            }).ToArray();
            var servers = new JsonArray();
            uint tid = 1;
            foreach (var node in TreeNodes())
            {
                var pipe = (string)node!["properties"]?["pipeName"];
                if (string.IsNullOrEmpty(pipe)) continue;
                var prog = (string)node["prog"];
                var comment = prog switch { "pcsrv" => "(ТМ сервер)", "rbsrv" => "(Сервер архива)", "delta_pc" => "(Delta)", "tmcalc_pc" => "(Дорасчет)", _ => $"({prog})" };
                servers.Add(new JsonObject
                {
                    ["name"] = pipe, ["comment"] = comment, ["pid"] = (uint)Environment.ProcessId, ["tid"] = tid++,
                    ["created"] = new DateTimeOffset(Cfs.Started).ToUnixTimeMilliseconds(),
                    ["users"] = prog == "pcsrv" ? new JsonArray(users.Select(u => u!.DeepClone()).ToArray()) : new JsonArray(),
                });
            }
            return servers;
        }

        private static JsonObject SecurityDescriptors(string prog)
        {
            (uint, string)[] masks = prog switch
            {
                "pcsrv" => [(0x01, "Чтение"), (0x02, "Установка значений"), (0x08, "Квитирование"), (0x10, "Телеуправление"), (0x40, "Признаки")],
                "rbsrv" => [(0x01, "Чтение архива"), (0x02, "Запись архива")],
                "delta_pc" => [(0x01, "Трассировка")],
                _ => [(MsReadConfig, "Чтение конфигурации"), (MsWriteConfig, "Запись конфигурации"), (MsServersAccess, "Доступ к серверам"),
                    (MsTrace, "Трассировка"), (MsDirectoryAccess, "Доступ к каталогам"), (MsEditSecurity, "Безопасность"),
                    (MsReadSecurityLog, "Журнал безопасности"), (MsReadAdminLog, "Журнал администратора")],
            };
            var prefix = prog switch { "pcsrv" => "TMS:", "rbsrv" => "RBS:", "delta_pc" => "DELTA:", _ => MsObject };
            return new JsonObject
            {
                ["prefix"] = prefix,
                ["masks"] = new JsonArray(masks.Select(m => (JsonNode)new JsonObject
                {
                    ["mask"] = m.Item1, ["description"] = new JsonObject { ["ru"] = m.Item2, ["en"] = m.Item2 },
                }).ToArray()),
            };
        }

        private JsonObject Security(JsonObject r)
        {
            var action = (string)r["action"];
            // no user name: the user of the connection
            if (string.IsNullOrEmpty((string)r["user"]) && _user != null) r["user"] = CfsName(_user);
            var name = (string)r["user"];
            if (action.StartsWith("get"))
            {
                var user = FindUser(r);
                return action switch
                {
                    "getpolicy" => new JsonObject
                    {
                        ["policy"] = Cfs.Policies.TryGetValue(name, out var p) ? p.DeepClone()
                            : new JsonObject
                            {
                                ["PasswordSet"] = user.Password.Length > 0, ["MustChangePassword"] = user.MustChangePassword,
                                ["UserCategory"] = user.Group, ["UserTemplate"] = "", ["EnabledMacs"] = "",
                                ["NotBefore"] = "2000-01-01T00:00:00", ["NotAfter"] = "2100-01-01T00:00:00",
                            },
                    },
                    "getmask" => new JsonObject
                    {
                        ["mask"] = (string)r["object"] == MsObject ? Cfs.MsMask(user)
                            : Cfs.Masks.TryGetValue((name, (string)r["object"]), out var m) ? m : user.Rights,
                    },
                    "getextended" => new JsonObject
                    {
                        ["data"] = Cfs.Extended.TryGetValue(((string)r["object"], name), out var d) ? d.DeepClone()
                            : new JsonObject
                            {
                                ["UserId"] = user.Id, ["GroupId"] = 0, ["UserNickname"] = user.Name, ["UserPassword"] = "",
                                ["KeyId"] = "", ["Rights"] = Convert.ToBase64String(new byte[250]),
                            },
                    },
                    _ => throw new InvalidOperationException($"Неизвестный запрос безопасности {action}"),
                };
            }

            if (!(action == "password" && _user != null && name == CfsName(_user))) RequireMs(MsEditSecurity, "изменение безопасности");
            switch (action)
            {
                case "delete":
                {
                    var user = FindUser(r);
                    if (user == _user) throw new InvalidOperationException("Нельзя удалить себя");
                    Store.Users.Remove(user);
                    Cfs.Log(Cfs.SecurityLog, "Аудит успехов", "Пользователи", UserName, $"Удалён пользователь {name}");
                    break;
                }
                case "password":
                {
                    var password = (string)r["password"] ?? "";
                    if (password.Length == 0) throw new InvalidOperationException("Пустой пароль");
                    var user = FindUser(r);
                    user.Password = password;
                    user.MustChangePassword = false;
                    Cfs.Log(Cfs.SecurityLog, "Аудит успехов", "Пользователи", UserName, $"Изменён пароль пользователя {name}");
                    break;
                }
                case "setpolicy":
                {
                    AddUserIfNew(name);
                    Cfs.Policies[name] = r["policy"]!.AsObject().DeepClone().AsObject();
                    FindUser(r).MustChangePassword = (bool?)r["policy"]!["MustChangePassword"] ?? false;
                    Cfs.Log(Cfs.SecurityLog, "Аудит успехов", "Пользователи", UserName, $"Изменена политика пользователя {name}");
                    break;
                }
                case "setmask":
                    // a zero mask on the master service is how the web admin adds a user
                    AddUserIfNew(name);
                    Cfs.Masks[(name, (string)r["object"])] = (uint)r["mask"]!;
                    Cfs.Log(Cfs.SecurityLog, "Аудит успехов", "Права", UserName, $"Права {name} на {r["object"]}: 0x{(uint)r["mask"]!:X}");
                    break;
                case "setextended":
                    FindUser(r);
                    Cfs.Extended[((string)r["object"], name)] = r["data"]!.AsObject().DeepClone().AsObject();
                    break;
                default:
                    throw new InvalidOperationException($"Неизвестный запрос безопасности {action}");
            }
            return new JsonObject();
        }

        /// <summary>
        /// Packs the server's files (and its users for a full backup) into a zip; a user base given a password
        /// keeps it (hashed) and is restored with it only.
        /// </summary>
        private JsonObject Backup(uint type, string prog, string server, bool withRetro, string password = null)
        {
            using var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                // a server's backup holds its own folder, the user base only the users
                var folder = prog == "msec" ? null : string.IsNullOrEmpty(server) ? Cfs.FilesRoot : Cfs.FullPath(Path.Combine("TM_SERVER", server));
                if (folder != null && Directory.Exists(folder))
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(file, Path.GetRelativePath(Cfs.FilesRoot, file).Replace('\\', '/'));
                if (type >= 1 || prog == "msec")
                {
                    var users = new JsonArray(Store.Users.Select(u => (JsonNode)new JsonObject
                    {
                        ["id"] = u.Id, ["name"] = u.Name, ["password"] = u.Password, ["rights"] = u.Rights, ["group"] = u.Group, ["kind"] = u.Kind,
                    }).ToArray());
                    using var writer = new StreamWriter(zip.CreateEntry($"msec.{Store.ComputerName}.pkf").Open(), Encoding.UTF8);
                    writer.Write(users.ToJsonString());
                }
                if (prog == "msec" && !string.IsNullOrEmpty(password))
                    using (var writer = new StreamWriter(zip.CreateEntry("msec.password").Open()))
                        writer.Write(PasswordHash(password));
            }
            var stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var name = prog == "msec" ? $"msec.{Store.ComputerName}.{stamp}.pkf"
                : string.IsNullOrEmpty(server) ? $"{Store.ComputerName}_{stamp}.cfim"
                : $"{(prog == "rbsrv" ? "rbs" : "tms")}_{server}_{stamp}{(withRetro ? "_retro" : "")}.pkf";
            Cfs.Log(Cfs.AdminLog, "Архив", "Архив", UserName, $"Создан архив {name}");
            return new JsonObject { ["name"] = name, ["content"] = Convert.ToBase64String(memory.ToArray()) };
        }

        private static string PasswordHash(string password) =>
            Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));

        private void Restore(byte[] content, bool security, string password = null)
        {
            using var zip = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read);
            if (security)
            {
                if (zip.GetEntry("msec.password") is { } kept && new StreamReader(kept.Open()).ReadToEnd() != PasswordHash(password))
                    throw new UnauthorizedAccessException("Неверный пароль архива");
                var entry = zip.Entries.FirstOrDefault(e => e.Name.StartsWith("msec.") && e.Name.EndsWith(".pkf"))
                            ?? throw new InvalidOperationException("В архиве нет базы пользователей");
                using var reader = new StreamReader(entry.Open(), Encoding.UTF8);
                var users = JsonNode.Parse(reader.ReadToEnd())!.AsArray();
                Store.Users.Clear();
                foreach (var u in users)
                    Store.Users.Add(new TmUser
                    {
                        Id = (int)u!["id"]!, Name = (string)u["name"], Password = (string)u["password"] ?? "",
                        Rights = (uint)u["rights"]!, Group = (string)u["group"] ?? "", Kind = (string)u["kind"] ?? "*",
                    });
                Cfs.Log(Cfs.SecurityLog, "Аудит успехов", "Архив", UserName, "Восстановлена база пользователей");
                return;
            }
            foreach (var entry in zip.Entries.Where(e => !e.Name.StartsWith("msec.") && e.Name.Length > 0))
            {
                var path = Cfs.FullPath(entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                entry.ExtractToFile(path, true);
            }
            Cfs.Log(Cfs.AdminLog, "Архив", "Архив", UserName, "Конфигурация восстановлена из архива");
        }

        /// <summary>
        /// Sends a Delta "TR" datagram ("4;[time] text", zero-terminated) when this session traces the point's channel.
        /// </summary>
        public void DeltaTraceIfFollowed(TmPoint point)
        {
            string text;
            lock (Store.Lock)
            {
                if (!_deltaChannels.Contains(point.Ch)) return;
                text = $"[{point.Time.ToLocalTime():yyyy.MM.dd HH:mm:ss.fff}] Delta::Канал {point.Ch} КП {point.Rtu} {point.Type} {point.Point} {point.Name} = " +
                       point.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            var bytes = Encoding.UTF8.GetBytes(text);
            var d = new byte[4 + bytes.Length + 1];
            d[0] = (byte)'T';
            d[1] = (byte)'R';
            d[2] = (byte)('0' + (_deltaType == 1 ? 0 : 4));
            d[3] = (byte)';';
            bytes.CopyTo(d, 4);
            Push(d);
        }
    }
}
