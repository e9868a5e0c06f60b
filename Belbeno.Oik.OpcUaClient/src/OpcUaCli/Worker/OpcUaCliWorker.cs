/*
 * Bridges an OPC UA server and a TM server. It reads OPC UA node values and writes them as timed
 * TM values, addressed by each configured item's packed tma. Run calls Cycle about once a second
 * until the stop event fires. Each Cycle applies any forced disconnect and checks both
 * connections; when both are up it translates browse names to node ids once, subscribes once to
 * reported items, and reads polled and reported items on their own periods. Values from both reads
 * and subscription notifications go through TreatValue, which logs each item and, outside debug
 * mode, sends the converted values to the TM server. Init must succeed before Run, and Terminate
 * closes the TM connection and the OPC UA session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.OpcUaClient;
using Belbeno.Oik.OpcUaCli.Config;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;

namespace Belbeno.Oik.OpcUaCli.Worker
{
    public class OpcUaCliWorker
    {
        /// <summary>
        /// tm_type codes that TreatValue, Invalidate and TSrcCommand compare against; an item with
        /// any other code is logged but never written.
        /// </summary>
        private const ushort TmTypeDigital = 0x8000;
        private const ushort TmTypeAnalogFloat = 0x8001;
        private const ushort TmTypeAnalogInteger = 0x8002;
        /// <summary>
        /// Bits ORed into Vf.Type after the quality bits are settled, one constant per value kind.
        /// </summary>
        private const int FlagsDigital = 0x10;
        private const int FlagsAnalog = 0xC0;
        private const int FlagsStatusAnalog = 0x90;
        /// <summary>
        /// Written to Xt.Flags for both analog kinds; digital values leave Xt.Flags at 0.
        /// </summary>
        private const int ExtFlagsQuality = 0x08;
        /// <summary>
        /// SrcTypeMask selects the top four bits of TSrcCommand.type for the comparison with
        /// SrcTypeOperData in TmcCallback, while the three Src* codes below are matched against the
        /// low twelve bits.
        /// </summary>
        private const int SrcTypeMask = 0xF000;
        private const int SrcTypeOperData = 0x9000;
        private const int SrcStateUnion = 0x100;
        private const int SrcMeasureFloat = 0x200;
        private const int SrcMeasureStep = 0x300;
        private const uint ServerFeatureUsefulFunction = 14;
        /// <summary>
        /// Starting value of OldRC, so the first nonzero reconnect count reported by the TM server
        /// differs from it (unless it is exactly this value) and triggers OnReconnectTm.
        /// </summary>
        private const uint InitialReconnectCount = 0x1111FFFF;

        /// <summary>
        /// Shared environment object: pipe name, credentials, config path and index, stop event
        /// handle, fallback OPC UA URL/user/password and the LocStr helper used for every
        /// two-language log line.
        /// </summary>
        private Infrastructure Infra;
        public bool TmConnected;
        /// <summary>
        /// Read and written only through Interlocked. OpcDone resets it to 0, and
        /// OnMonitoredItemNotification processes a notification only while it reads 0.
        /// </summary>
        public uint OpcConnected;
        public bool ReloadConfig;
        public int TmCid;
        public uint OldRC;
        OpcUaCliConfig OpcConfig;
        public bool IsDebug;
        public int PollPeriod = 1000;
        public int ReportedPeriod = 60000;
        /// <summary>
        /// Position in the semicolon-separated URL list that the next connection attempt uses; it
        /// advances only after a failed attempt, so a working URL is reused.
        /// </summary>
        int UrlIdx;
        Session m_session;
        ApplicationConfiguration m_appconf;
        /// <summary>
        /// Environment.TickCount values of the last polled and last reported read; DoConnectOpc
        /// resets both, so the first reads after a connect wait a full period.
        /// </summary>
        int LastReportedTc, LastPolledTc;
        /// <summary>
        /// Translated and Subscribed make Translate and Subscribe run once per session; OpcDone
        /// clears both so a new session repeats them.
        /// </summary>
        bool Translated, Subscribed;
        /// <summary>
        /// Set to 1 by the notification handler when it throws, and consumed by Cycle through
        /// Interlocked.Exchange, so the teardown happens on the cycle thread instead of inside the
        /// OPC UA callback.
        /// </summary>
        uint ForceOpcDone;
        bool AutoAccept = true;
        /// <summary>
        /// Guards parsing of OpcConfig and the walks over its item lists done by FindCfgItems and
        /// ReadCycle.
        /// </summary>
        private object ConfigLock = new object();
        /// <summary>
        /// Cleared by OnReconnectTm when the TM server does not report the checked feature; while
        /// false TreatValue still logs but skips TmcSetTimedValuesUnion.
        /// </summary>
        bool Act = true;

        /// <summary>
        /// Holds the delegate passed to the native layer as TmCallback, so it stays referenced by
        /// the worker for as long as the worker itself.
        /// </summary>
        private TmNativeCallback _onCallback;

        /// <summary>
        /// Puts the worker in the fully disconnected state; Init must be called before any cycle
        /// because m_appconf and TmCid are still unset here.
        /// </summary>
        public OpcUaCliWorker(Infrastructure infra)
        {
            Infra = infra;
            TmConnected = false;
            Interlocked.Exchange(ref OpcConnected, 0);
            Translated = false;
            //Reload settings after connect to the server
            ReloadConfig = true;
            OldRC = InitialReconnectCount;
            m_appconf = null;
            m_session = null;
            ForceOpcDone = 0;

            _onCallback = TmcCallback;
        }
        /// <summary>
        /// Connects to the TM server as a task and loads the OPC UA application configuration. It
        /// returns false if initialization throws, if it yields connection id 0, or if the
        /// configuration is null.
        /// </summary>
        public bool Init()
        {
            var taskOptions = new TmOikTaskOptions()
            {
                TraceName = "OpcUaClient",
                TraceComment = "<Belbeno.Oik.OpcUaClient>"
            };
            var initializeParameters = new TmInitializeOptions()
            {
                ApplicationName = "Belbeno.Oik.OpcUaCli",
                TmServer = Infra.PipeName,
                Host = Infra.MachineName,
                User = Infra.UserName,
                Password = Infra.Password,
                TmCallback = _onCallback,
                TmCallbackParameters = IntPtr.Zero,
            };

            try
            {
                // The returned pair carries the connection id and the stop event handle that every
                // wait loop in this class polls.
                var ret = Tms.InitializeAsTaskSimple(taskOptions, initializeParameters);
                TmCid = ret.Item1;
                Infra.StopEventHandle = ret.Item2;
            }
            catch
            {
                return false;
            }
            if (TmCid == 0)
                return false;
            //Load base OPC UA settings
            var t = Infra.Application.LoadApplicationConfiguration(false);
            // Blocks until the configuration is loaded; Init runs before the cycle loop, so
            // nothing else waits on it.
            t.Wait();
            m_appconf = t.Result;
            if (m_appconf == null)
            {
                Tms.PrintError(Infra.LocStr("ApplicationConfiguration load error.\n",
                    "Ошибка загрузки ApplicationConfiguration.\n"));
                return false;
            }
            // With the application certificate cleared and untrusted certificates auto-accepted
            // (AutoAccept starts as true), CertificateValidation decides which server certificates
            // pass.
            m_appconf.SecurityConfiguration.ApplicationCertificate = null;
            m_appconf.SecurityConfiguration.AutoAcceptUntrustedCertificates = AutoAccept;
            m_appconf.CertificateValidator.CertificateValidation += CertificateValidation;

            return true;
        }
        /// <summary>
        /// Logs both connection states whenever either the TM link or the OPC UA flag shows a
        /// disconnection.
        /// </summary>
        public void CheckAllConnected()
        {
            if (!TmConnected || Interlocked.Add(ref OpcConnected, 0) == 0)
                TraceConnectedStatus();
        }
        /// <summary>
        /// Dropping the reference makes ReadCycle, Translate, Subscribe and FindCfgItems return
        /// early until TmParseConfig assigns a new one.
        /// </summary>
        public void TmCleanupConfig()
        {
            OpcConfig = null;
        }
        /// <summary>
        /// Parses the configuration file under ConfigLock and copies its debug flag and both read
        /// periods into the worker, then closes any connected session.
        /// </summary>
        public void TmParseConfig()
        {
            lock (ConfigLock)
            {
                // Set first so that when parsing returns null the worker stays in debug mode, and
                // TreatValue then only logs values without writing them.
                IsDebug = true;
                OpcConfig = OpcUaCliConfig.ParseConfig(Infra.ConfigPath);
                if (OpcConfig != null)
                {
                    IsDebug = OpcConfig.IsDebug;
                    Tms.PrintDebug(Infra.LocStr("Configuration reloaded.\n", "Произведена загрузка конфигурации.\n"));

                    PollPeriod = OpcConfig.OpcPollPeriod;
                    ReportedPeriod = OpcConfig.OpcReportedPeriod;
                }
            }

            // Closing the session makes the next CheckReconnectOpc see it as disconnected and call
            // OpcDone, which clears Translated and Subscribed so the new configuration is
            // translated and subscribed again.
            if (m_session != null && m_session.Connected)
                m_session.Close();
        }

        /// <summary>
        /// Decides whether the configuration must be (re)loaded. With a nonzero ConfigIndex it
        /// reloads only when the download succeeds; with index 0 it reloads whenever a path is set,
        /// along with a reload already pending from the constructor.
        /// </summary>
        public void TmLoadConfig()
        {
            // A successful download replaces ConfigPath with the downloaded file before the reload
            // flag is set.
            if (Infra.ConfigIndex != 0)
            {
                string dest;
                if (Tms.TryDownloadTaskConfiguration(TmCid, "Belbeno.Oik.OpcUaCli", Infra.ConfigIndex, out dest))
                {
                    Infra.ConfigPath = dest;
                    ReloadConfig = true;
                }
            }
            else if (!string.IsNullOrEmpty(Infra.ConfigPath))
                ReloadConfig = true;

            // The flag is cleared before parsing, so a parse that yields no configuration is not
            // retried until the next TM reconnect.
            if (ReloadConfig)
            {
                ReloadConfig = false;
                if (!Infra.ConfigPath.IsNullOrEmpty())
                {
                    TmCleanupConfig();
                    TmParseConfig();
                }
            }
        }
        /// <summary>
        /// Runs each time the TM reconnect count changes. It detects the server's code page,
        /// reloads the configuration, logs connection status and decides whether values may be
        /// sent.
        /// </summary>
        public void OnReconnectTm()
        {
            Tms.PrintDebug(Infra.LocStr("Connected to TM server.\n", "Есть соединение с ТМС.\n"));

            //Russian or UTF?
            IntPtr info = Tms.Native.TmcGetCfsHandle(TmCid);
            // Len must hold the structure size before the native call; a 1000-byte buffer is
            // passed along with it.
            TmNativeDefs.ComputerInfoS py = new TmNativeDefs.ComputerInfoS() { Len = (uint)Marshal.SizeOf(typeof(TmNativeDefs.ComputerInfoS)) };
            byte[] buff = new byte[1000];
            uint wasRet;
            if (Tms.Native.CfsGetComputerInfo(info, ref py, out wasRet, ref buff, 1000))
            {
                // Only a code page of 1251 switches Infra.Russian on; any other value, or a failed
                // call, leaves it as it was.
                if (py.Acp == 1251)
                {
                    Infra.Russian = true;
                }
            }

            //ConfigIndex/ConfigPath changes?
            TmLoadConfig();

            CheckAllConnected();
            // A nonzero feature result keeps Act true; zero or negative disables sending values
            // for the rest of the run.
            if (Tms.Native.TmcGetServerFeature(TmCid, ServerFeatureUsefulFunction) <= 0)
                Act = false;
        }
        /// <summary>
        /// Prints a single status line for both links and, when the TM link is down, the TM
        /// library's last connection error text if there is one.
        /// </summary>
        public void TraceConnectedStatus()
        {
            string sOpc = Infra.LocStr("disconnected", "- нет соединения");
            string sTm = Infra.LocStr("disconnected", "- нет соединения");
            if (m_session != null && m_session.Connected)
                sOpc = Infra.LocStr("connected", "- есть соединение");
            if (TmConnected)
                sTm = Infra.LocStr("connected", "- есть соединение");

            Tms.PrintDebug("TMS " + sTm + ", OPC " + sOpc);

            if(!TmConnected)
            {
                string errText = Tms.GetConnectionErrorText(TmCid);
                if (!errText.IsNullOrEmpty())
                    Tms.PrintDebug("TMS connection error: " + errText);
            }
        }
        /// <summary>
        /// Polls the TM reconnect counter: 0 means disconnected; a value different from OldRC means
        /// a new connection, which calls OnReconnectTm.
        /// </summary>
        public void CheckReconnectTm()
        {
            byte[] time = new byte[80];
            Tms.Native.TmcSystemTime(TmCid, ref time, IntPtr.Zero);

            // Example: OldRC 5 and RC 6 gives a reconnect and calls OnReconnectTm; RC 6 on the
            // next cycle calls nothing; RC 0 marks the link down and logs.
            uint RC = Tms.Native.TmcReconnectCount(TmCid);
            if (RC == 0)
            {
                TmConnected = false;
                TraceConnectedStatus();
            }
            else
            {
                TmConnected = true;
                if (RC != OldRC)
                    OnReconnectTm();
            }
            // Updated in both branches, so a drop to 0 followed by any nonzero count is handled as
            // a reconnect.
            OldRC = RC;
        }

        /// <summary>
        /// Tears down the OPC UA session and resets per-session state, so the next cycle
        /// reconnects, re-translates and re-subscribes; it does nothing when there is no session.
        /// </summary>
        public void OpcDone()
        {
            if (m_session != null)
            {
                if (m_session.Connected)
                    m_session.Close();
                m_session.Dispose();
                m_session = null;
                Translated = false;
                Subscribed = false;
                Interlocked.Exchange(ref OpcConnected, 0);
            }
        }

        /// <summary>
        /// Selects an endpoint for opcUrl, creates a session with anonymous or user/password
        /// identity, and waits for it while watching the stop event. It returns null on failure, on
        /// stop, or when Init left no configuration.
        /// </summary>
        private Session DoConnectOpc(string opcUser, string opcPwd, string opcUrl)
        {
            try
            {
                Session sess = null;
                if (m_appconf == null)
                    return null;

                // The last argument false asks SelectEndpoint not to prefer a secured endpoint.
                EndpointDescription selectedEndpoint = CoreClientUtils.SelectEndpoint(m_appconf, opcUrl, false);

                EndpointConfiguration endpointConfiguration = EndpointConfiguration.Create(m_appconf);
                // Each OPC UA service call on this endpoint may take up to 20000 ms before timing
                // out.
                endpointConfiguration.OperationTimeout = 20000;

                ConfiguredEndpoint endpoint = new ConfiguredEndpoint(null, selectedEndpoint, endpointConfiguration);


                UserIdentity userIdentity;
                // An empty user name gives an anonymous identity; a null password with a user name
                // becomes an empty string.
                if (opcUser.IsNullOrEmpty())
                    userIdentity = new UserIdentity();
                else
                    userIdentity = new UserIdentity(opcUser, opcPwd ?? string.Empty);

                Tms.PrintDebug($"Connecting {endpoint}");
                // The session timeout passed is Int32.MaxValue.
                var sessAsync = Session.Create(m_appconf, endpoint, false, false, m_appconf.ApplicationName,
                   Int32.MaxValue, userIdentity, null).ConfigureAwait(false);
                var awaiter = sessAsync.GetAwaiter();
                // Checks completion every 50 ms; if the stop event fires first, sess stays null
                // and the attempt is logged as failed.
                do
                {
                    if (awaiter.IsCompleted)
                    {
                        sess = awaiter.GetResult();
                        break;
                    }
                }
                while (!Tms.StopEventSignalDuringWait(Infra.StopEventHandle, 50));
                // Subscriptions are set to be deleted on the server when this session closes.
                if (sess != null)
                {
                    sess.DeleteSubscriptionsOnClose = true;
                    Tms.PrintDebug($"Connected {endpoint}");
                }
                else
                    Tms.PrintDebug($"Failed to connect {endpoint}");
                // Both timers restart here even when the connect failed, which is harmless because
                // Cycle reads only with a connected session.
                LastReportedTc = LastPolledTc = Environment.TickCount;
                return sess;
            }
            catch (Exception e)
            {
                Tms.PrintDebug(Infra.LocStr("Exception on reconnect to " + opcUrl + ": " + e.Message,
                    "Исключение при присоединении к " + opcUrl + ": " + e.Message));
            }

            return null;
        }

        /// <summary>
        /// Returns element UrlIdx of a semicolon-separated list and, with step set, the index that
        /// follows it. Out-of-range indices wrap to 0 when stepping, or clamp to the last element
        /// otherwise, so one user or password can serve several URLs.
        /// </summary>
        public string GetOpcConnStrElement(string s, bool step, out int nextIdx)
        {
            int n = UrlIdx;
            string[] arr = s.Split(';');
            nextIdx = n;
            if (arr.Length == 0)
                return "";
            // Example: with s "a;b;c" and UrlIdx 3, step true gives n 0, returns "a" and nextIdx
            // 1. With s "u1;u2" and step false, n clamps to 1 and "u2" is returned.
            if (n >= arr.Length)
            {
                if (step)
                    n = 0;
                else
                    n = arr.Length - 1;
            }
            // Without step, nextIdx keeps the current UrlIdx, even when it was out of range.
            if (step)
                nextIdx = (n + 1) % arr.Length;
            return arr[n];
        }
        /// <summary>
        /// Connects to OPC UA when there is no session. It picks the URL, user and password at
        /// UrlIdx, normalizes the URL, and runs DoConnectOpc on a worker task while watching the
        /// stop event. Any exception tears the session down.
        /// </summary>
        public void CheckReconnectOpc()
        {
            try
            {
                string opcUrl = "", opcUser = "", opcPwd = "";
                bool flagPort = false;
                // A session that exists but has lost its connection is disposed first, so the
                // attempt below can start a new one.
                if (m_session != null && !m_session.Connected)
                    OpcDone();

                if (m_session != null)
                    return;
                if (m_appconf == null)
                    return;

                if (Tms.StopEventSignalDuringWait(Infra.StopEventHandle, 0))
                    return;

                if (OpcConfig != null)
                {
                    opcUrl = OpcConfig.OpcAddr;
                    opcUser = OpcConfig.OpcUser;
                    opcPwd = OpcConfig.OpcPwd;
                }

                // Each of the three settings falls back independently to the Infra values when the
                // configuration leaves it empty.
                if (opcUrl.IsNullOrEmpty())
                    opcUrl = Infra.OpcUrl;
                if (opcUser.IsNullOrEmpty())
                    opcUser = Infra.OpcUser;
                if (opcPwd.IsNullOrEmpty())
                    opcPwd = Infra.OpcPwd;

                if (opcUrl.IsNullOrEmpty())
                    return;

                int tmpIdx;
                // Only the URL step result is kept; it becomes UrlIdx if this attempt fails.
                opcUrl = GetOpcConnStrElement(opcUrl, true, out tmpIdx);
                int otherIdx;
                // User and password use the same UrlIdx without stepping, so the Nth URL pairs
                // with the Nth user and password, or with the last one when their lists are
                // shorter.
                opcUser = GetOpcConnStrElement(opcUser ?? "", false, out otherIdx);
                opcPwd = GetOpcConnStrElement(opcPwd, false, out otherIdx);

                string[] arr = opcUrl.Split(':');
                if (arr.Length > 1)
                {
                    string tail = arr[arr.Length - 1];
                    if (tail.Contains("/"))
                        flagPort = true;
                    int val;
                    if (int.TryParse(tail, out val))
                        flagPort = true;
                }
                if (!flagPort)
                    opcUrl += ":4840";

                // Adds the opc.tcp scheme only when the URL has no scheme of its own.
                if (!opcUrl.Contains("://"))
                    opcUrl = "opc.tcp://" + opcUrl;

                // The connect runs on a pool thread while this thread polls every 50 ms, so a stop
                // request is seen even while the session handshake is pending.
                var connTask = Task.Run(() => DoConnectOpc(opcUser, opcPwd, opcUrl));
                if (connTask != null)
                {
                    bool completed = false;
                    var awaiter = connTask.GetAwaiter();
                    do
                    {
                        if (awaiter.IsCompleted)
                        {
                            m_session = awaiter.GetResult();
                            completed = true;
                            break;
                        }
                    }
                    while (!Tms.StopEventSignalDuringWait(Infra.StopEventHandle, 50));
                    // When stop interrupts the wait the session is left null; the task's eventual
                    // result is not stored.
                    if (!completed)
                        m_session = null;
                }
                // Stepping happens only on failure, so the next cycle tries the next URL in the
                // list.
                if (m_session == null)
                    UrlIdx = tmpIdx;
            }
            catch (Exception e)
            {
                // Clears any partly set session and its flags before the error is logged.
                OpcDone();
                Tms.PrintDebug(Infra.LocStr("Exception in CheckReconnectOpc(): " + e.Message,
                    "Исключение в CheckReconnectOpc(): " + e.Message));
            }
        }

        /// <summary>
        /// Converts a value to an unsigned 32-bit integer through its string form, using 0xffffffff
        /// for null, unparsable or unsupported types. Callers test that value to detect failure.
        /// </summary>
        private uint DvToDword(DataValue dataValue)
        {
            if (dataValue == null)
                return 0xffffffff;
            if (dataValue.WrappedValue.Value == null)
                return 0xffffffff;
            // The value's ToString output is what each branch parses, so the conversion depends on
            // the type's text form.
            string val = dataValue.WrappedValue.Value.ToString();
            BuiltInType type = dataValue.WrappedValue.TypeInfo.BuiltInType;
            if (val == null)
                return 0xffffffff;

            switch (type)
            {
                case BuiltInType.Null:
                    return 0xffffffff;
                case BuiltInType.Boolean:
                    // For booleans only the first character is tested; text beginning with T or t
                    // gives 1 and F or f gives 0.
                    if (val[0] == 'T' || val[0] == 't' || val[0] == 1)
                        return 1;
                    if (val[0] == 'F' || val[0] == 'f' || val[0] == 0)
                        return 0;
                    return 0xffffffff;
                case BuiltInType.SByte:
                case BuiltInType.Byte:
                case BuiltInType.Int16:
                case BuiltInType.UInt16:
                case BuiltInType.Int32:
                case BuiltInType.UInt32:
                case BuiltInType.Int64:
                case BuiltInType.UInt64:
                case BuiltInType.String:
                case BuiltInType.Integer:
                case BuiltInType.UInteger:
                case BuiltInType.Enumeration:
                    // Strings are accepted here if they parse as Int64; the cast keeps the low 32
                    // bits, so -1 becomes 0xffffffff, the same as a failure.
                    long t;
                    if (!Int64.TryParse(val, out t))
                        return 0xffffffff;
                    return (UInt32)t;
                case BuiltInType.Float:
                case BuiltInType.Double:
                    float t0;
                    if (!float.TryParse(val, out t0))
                        return 0xffffffff;
                    // Negative values and those above 2147483648 are rejected; the rest truncate
                    // toward zero, so 12.9 becomes 12.
                    if (t0 > 2147483648f || t0 < 0)
                        return 0xffffffff;
                    return (UInt32)t0;
                case BuiltInType.StatusCode:
                case BuiltInType.Variant:
                case BuiltInType.DateTime:
                case BuiltInType.Guid:
                case BuiltInType.ByteString:
                case BuiltInType.DataValue:
                case BuiltInType.DiagnosticInfo:
                case BuiltInType.LocalizedText:
                case BuiltInType.NodeId:
                case BuiltInType.ExpandedNodeId:
                case BuiltInType.QualifiedName:
                case BuiltInType.ExtensionObject:
                case BuiltInType.XmlElement:
                default:
                    return 0xffffffff;
            }
        }
        /// <summary>
        /// Converts a value to float through its string form, using float.MaxValue as the failure
        /// value for null, unparsable or unsupported types; TreatValue checks for it before
        /// writing.
        /// </summary>
        private float DvToFloat(DataValue dataValue)
        {
            if (dataValue == null)
                return float.MaxValue;
            if (dataValue.WrappedValue.Value == null)
                return float.MaxValue;
            string val = dataValue.WrappedValue.Value.ToString();
            BuiltInType type = dataValue.WrappedValue.TypeInfo.BuiltInType;
            if (val == null)
                return float.MaxValue;

            switch (type)
            {
                case BuiltInType.Null:
                    return float.MaxValue;
                case BuiltInType.Boolean:
                    if (val[0] == 'T' || val[0] == 't' || val[0] == 1)
                        return 1;
                    if (val[0] == 'F' || val[0] == 'f' || val[0] == 0)
                        return 0;
                    return float.MaxValue;
                case BuiltInType.SByte:
                case BuiltInType.Byte:
                case BuiltInType.Int16:
                case BuiltInType.UInt16:
                case BuiltInType.Int32:
                case BuiltInType.UInt32:
                case BuiltInType.Int64:
                case BuiltInType.UInt64:
                case BuiltInType.Integer:
                case BuiltInType.UInteger:
                case BuiltInType.Enumeration:
                    long t;
                    if (!Int64.TryParse(val, out t))
                        return float.MaxValue;
                    // Int64 values are widened to float, so large magnitudes lose low-order
                    // digits.
                    return t;
                case BuiltInType.Float:
                    float t0;
                    if (!float.TryParse(val, out t0))
                        return float.MaxValue;
                    return t0;
                // Double text is parsed as float, so values beyond float range fail to parse and
                // return float.MaxValue.
                case BuiltInType.Double:
                    float t1;
                    if (!float.TryParse(val, out t1))
                        return float.MaxValue;
                    return t1;
                case BuiltInType.StatusCode:
                case BuiltInType.Variant:
                // Unlike DvToDword, strings count as unsupported here, so a string value never
                // becomes an analog float.
                case BuiltInType.String:
                case BuiltInType.DateTime:
                case BuiltInType.Guid:
                case BuiltInType.ByteString:
                case BuiltInType.DataValue:
                case BuiltInType.DiagnosticInfo:
                case BuiltInType.LocalizedText:
                case BuiltInType.NodeId:
                case BuiltInType.ExpandedNodeId:
                case BuiltInType.QualifiedName:
                case BuiltInType.ExtensionObject:
                case BuiltInType.XmlElement:
                default:
                    return float.MaxValue;
            }
        }
        /// <summary>
        /// Resolves each named item's browse path, starting at the root folder, to a node id. Items
        /// with a fixed id keep it, and any exception forces a disconnect.
        /// </summary>
        public void TranslateConfig(List<OpcUaCfgItem> cfgItemList)
        {
            if (OpcConfig == null)
                return;
            if (m_session == null)
                return;
            if (cfgItemList == null || cfgItemList.Count == 0)
                return;
            try
            {
                int i;
                BrowsePathCollection browsePaths = new BrowsePathCollection();
                List<OpcUaCfgItem> browseItems = new List<OpcUaCfgItem>();
                foreach (OpcUaCfgItem e in cfgItemList)
                {
                    // Every item first gets back its fixed node id, so ids resolved under an
                    // earlier session do not carry over; items without a fixed id stay null until
                    // resolved below.
                    e.nodeId = e.nodeIdFixed;
                    // Unnamed items are not translated and are later skipped by ReadCycle and
                    // Subscribe.
                    if (!string.IsNullOrEmpty(e.name))
                    {
                        BrowsePath browsePath = new BrowsePath();
                        browsePath.StartingNode = ObjectIds.RootFolder;
                        // Parsing uses the session's type tree, so it needs a live session; a
                        // malformed name throws and lands in the catch, which disconnects.
                        RelativePath relativePath = RelativePath.Parse(e.name, m_session.TypeTree);
                        browsePath.RelativePath = relativePath;
                        browsePaths.Add(browsePath);
                        browseItems.Add(e);
                    }
                }
                if (browsePaths.Count <= 0)
                    return;

                m_session.TranslateBrowsePathsToNodeIds(null,
                                                       browsePaths,
                                                       out var results,
                                                       out var diagnosticInfos);
                // From here cfgItemList holds only the named items, so index i matches browsePaths
                // and results one-to-one.
                cfgItemList = browseItems;

                // Only the first target of each result is used; failures are logged and leave the
                // item's nodeId as it was.
                for (i = 0; i < results.Count && i < browsePaths.Count; i++)
                {
                    if (results[i] == null)
                        Tms.PrintDebug($"TranslateConfig(): node {cfgItemList[i].nodeIdFixed} not translated.");
                    else if (StatusCode.IsGood(results[i].StatusCode))
                    {
                        if (results[i].Targets.Count > 0)
                        {
                            var targetId = results[i].Targets[0].TargetId;
                            // An item with a fixed id keeps it even when its name translates, so
                            // the fixed id takes precedence.
                            if (cfgItemList[i].nodeId == null)
                            {
                                NodeId nodeId = ExpandedNodeId.ToNodeId(targetId, m_session.NamespaceUris);
                                cfgItemList[i].nodeId = nodeId;
                            }
                        }
                        else
                            Tms.PrintDebug($"TranslateConfig(): node {cfgItemList[i].nodeIdFixed} targets.count = 0.");
                    }
                    else
                        Tms.PrintDebug($"TranslateConfig(): node {cfgItemList[i].nodeIdFixed} not translated, status = {results[i].StatusCode}.");
                }
            }
            catch (Exception e)
            {
                Tms.PrintDebug(Infra.LocStr("Exception in TranslateConfig(): " + e.Message,
                    "Исключение в TranslateConfig(): " + e.Message));
                //Force disconnect
                OpcDone();
            }
        }

        /// <summary>
        /// Returns the config items of the chosen list whose node id text equals nodeId, using the
        /// sorted id index built by SortConfig in Translate. It returns an empty list when there is
        /// no configuration or on error.
        /// </summary>
        public List<OpcUaCfgItem> FindCfgItemsByNodeId(bool bPoll, NodeId nodeId)
        {
            List<OpcUaCfgItem> cfgItems = new List<OpcUaCfgItem>();
            if (OpcConfig == null)
                return cfgItems;
            try
            {
                // The index is a list of (Str, Index) entries sorted by node id text, where Index
                // points into the matching item list.
                List<OpcUaCfgIndexEl> index = bPoll ? OpcConfig.PolledIdIndex : OpcConfig.ReportedIdIndex;
                List<OpcUaCfgItem> lst = bPoll ? OpcConfig.Polled : OpcConfig.Reported;
                OpcUaCfgIndexEl searchKey = new OpcUaCfgIndexEl { Index = 0, Str = nodeId.ToString() };

                // BinarySearch may land on any duplicate, so the loop below steps back to the
                // first. When nothing matches the result is negative and the forward loop adds
                // nothing.
                int i = index.BinarySearch(searchKey);
                while (i > 0 && index[i - 1].Str == searchKey.Str) i--;
                // Collects consecutive entries with the same key. Example: keys "A","B","B","C"
                // with a hit at 2 steps back to 1 and collects entries 1 and 2.
                for (; i >= 0 && i < index.Count; i++)
                {
                    if (index[i].Str != searchKey.Str)
                        break;
                    int idx = (int)index[i].Index;
                    // Each entry is checked again against the item's current nodeId, which catches
                    // an index left stale after a translation.
                    if (idx < 0 || idx >= lst.Count)
                        continue;
                    if (lst[idx].nodeId != null && lst[idx].nodeId.ToString() == searchKey.Str)
                        cfgItems.Add(lst[idx]);
                    else
                        Tms.PrintDebug($"FindCfgItemsByNodeId() error: index {idx}, Str {searchKey.Str}, Node Id {lst[idx].nodeId}");
                }
            }
            catch (Exception ee)
            {
                Tms.PrintDebug(Infra.LocStr("Exception in FindCfgItemsByNodeId: " + ee.Message,
                    "Исключение в FindCfgItemsByNodeId: " + ee.Message));
            }
            return cfgItems;
        }
        /// <summary>
        /// Looks up config items under ConfigLock, by node id through the sorted index when one is
        /// given, otherwise by exact name; with both null the result is empty.
        /// </summary>
        public List<OpcUaCfgItem> FindCfgItems(bool bPoll, string name, NodeId nodeId)
        {
            List<OpcUaCfgItem> cfgItems = new List<OpcUaCfgItem>();
            lock (ConfigLock)
            {
                if (OpcConfig != null)
                {
                    if (bPoll)
                    {
                        if (nodeId != null)
                            cfgItems = FindCfgItemsByNodeId(bPoll, nodeId);
                        else if (name != null)
                            cfgItems = OpcConfig.Polled.Where(x => x.name == name).ToList();
                    }
                    else
                    {
                        if (nodeId != null)
                            cfgItems = FindCfgItemsByNodeId(bPoll, nodeId);
                        else if (name != null)
                            cfgItems = OpcConfig.Reported.Where(x => x.name == name).ToList();
                    }
                }
            }
            return cfgItems;
        }
        /// <summary>
        /// Logs each item's value and, unless in debug mode, builds one TM timed value per
        /// supported item and sends them all in a single TmcSetTimedValuesUnion call. Failures at
        /// any stage are logged and rethrown as a generic exception, which the callers turn into a
        /// disconnect.
        /// </summary>
        public void TreatValue(bool bSpontaneous, bool bPoll, DataValue dataValue, List<OpcUaCfgItem> cfgItemsList)
        {
            uint sec = 0;
            ushort ms = 0;
            bool bGood = false;
            string logHeader = "", logPoll = "";
            try
            {
                logPoll = Infra.LocStr("reported", "спонтанное");
                if (bPoll)
                    logPoll = Infra.LocStr("polled", "опрашиваемое");

                // Only notifications carry the source timestamp; polled reads keep sec 0, so the
                // TM value gets no time. Timestamps outside 2000–2100 are also dropped.
                if (bSpontaneous && dataValue != null)
                {
                    if (dataValue.SourceTimestamp.Year >= 2000 && dataValue.SourceTimestamp.Year <= 2100)
                    {
                        long utcTimestamp = DateUtil.GetUtcTimestampFromDateTime(dataValue.SourceTimestamp);
                        sec = (uint)Tms.Native.UxGmTime2UxTime(utcTimestamp);
                        ms = (ushort)dataValue.SourceTimestamp.Millisecond;
                    }
                }
                // Uncertain values count as good here; DataValue.IsBad rejects only the bad status
                // class.
                if (dataValue != null)
                {
                    if (!DataValue.IsBad(dataValue))
                        bGood = true;
                }

                logHeader = Infra.LocStr("Read", "Чтение");
                if (bSpontaneous)
                    logHeader = Infra.LocStr("Report", "Отчет");
                // The header shows the timestamp converted back from the TM seconds value, so the
                // log shows what will be written.
                if (sec != 0)
                {
                    DateTime dt = DateUtil.GetDateTimeFromTimestamp(sec, 0);
                    logHeader += $" {dt}:{ms:000}";
                }
            }
            catch (Exception e)
            {
                Tms.PrintDebug(Infra.LocStr("Exception int TreatValue[0]: " + e.Message, "Исключение TreatValue[0]: " + e.Message));
                throw new Exception("TreatValue(): failure [0].\n");
            }

            // A null list means no item is written, though the header has already been prepared.
            if (cfgItemsList == null)
                return;

            // stage records how far the per-item logging got, and the exception message reports
            // it.
            int stage = 0;
            List<TmNativeDefs.TTimedValueAndFlagsUnion> values = new List<TmNativeDefs.TTimedValueAndFlagsUnion>();
            stage = 1;
            foreach (OpcUaCfgItem item in cfgItemsList)
            {
                stage = 2;
                TmNativeDefs.TTimedValueAndFlagsUnion value = new TmNativeDefs.TTimedValueAndFlagsUnion();
                bool bSupported = false;

                uint tma = 0;
                ushort tmType = 0;
                short ch = 0, rtu = 0, point = 0;
                try
                {
                    stage = 3;
                    if (item != null)
                    {
                        tmType = item.tm_type;
                        tma = item.tma;
                        // tma packs the address: the top byte is the channel, the next byte the
                        // RTU, the low 16 bits the point. Example: 0x01020003 gives ch 1, rtu 2,
                        // point 3.
                        ch = (short)((tma >> 24) & 0xff);
                        rtu = (short)((tma >> 16) & 0xff);
                        point = (short)(tma & 0xffff);
                    }
                    stage = 4;
                    string sNodeId = "??", sName = "null", sStatus = "null", sRest = "null", sType = "??";
                    stage = 5;
                    if (item != null && item.nodeId != null)
                    {
                        sNodeId = item.nodeId.ToString();
                        sName = item.name;
                    }
                    stage = 6;
                    if (dataValue != null)
                    {
                        stage = 7;
                        sStatus = dataValue.StatusCode.ToString();
                        stage = 8;
                        // A failure to format the type or value text also marks the value bad, so
                        // it is not written as good below.
                        if (bGood)
                        {
                            try
                            {
                                sType = dataValue.WrappedValue.TypeInfo.ToString();
                            }
                            catch (Exception)
                            {
                                sType = "(unk-exc)";
                                bGood = false;
                            }
                        }
                        else
                            sType = "(unknown)";
                        stage = 9;
                        if (bGood)
                        {
                            try
                            {
                                sRest = dataValue.ToString();
                            }
                            catch (Exception)
                            {
                                sType = "(bad-exc)";
                                bGood = false;
                            }
                        }
                        else
                            sRest = "(unusable)";
                        stage = 10;
                    }
                    stage = 11;
                    // The tm_type is logged masked to its low byte.
                    string dbgPollStatus = $"{logHeader} ({logPoll}): Name = {sName}, NodeId = ({sNodeId}), Value = {sRest}, StatusCode = {sStatus}, Type = {sType}, tma = {tmType & 0xff}-{ch}:{rtu}:{point}";
                    stage = 12;
                    Tms.PrintDebug(dbgPollStatus);
                }
                catch (Exception e)
                {
                    Tms.PrintDebug(Infra.LocStr($"Exception int TreatValue[3] (stage {stage}): {e.Message}",
                        $"Исключение TreatValue[3] (stage {stage}): {e.Message}"));
                    throw new Exception("TreatValue(): failure [3].\n");
                }

                // In debug mode each item is logged only; items with tma 0 have no TM address and
                // are skipped too.
                if (IsDebug)
                    continue;
                if (tma == 0)
                    continue;
                try
                {
                    value.Vf.Adr.Ch = ch;
                    value.Vf.Adr.RTU = rtu;
                    value.Vf.Adr.Point = point;
                    // Defaults describe an unset value: Bits 0, Type 1 and Flags 1. These stay
                    // unless the value is good, converts, and passes IsNotUncertain, which zeroes
                    // Type and Flags before the kind bits are ORed in.
                    value.Vf.Value.Ulong = 0;
                    value.Vf.Bits = 0;
                    value.Vf.Type = 0;
                    value.Vf.Type |= 1;
                    value.Vf.Flags = 1;
                    value.Xt.Sec = sec;
                    value.Xt.Ms = ms;
                    value.Xt.Flags = 0;

                    switch (tmType)
                    {
                        case TmTypeDigital:
                            if (bGood)
                            {
                                // A failed conversion, 0xffffffff, leaves Bits 0 and the default
                                // flags.
                                uint trVal = DvToDword(dataValue);
                                if (trVal != 0xffffffff)
                                {
                                    value.Vf.Bits = 1;
                                    // Only the low bit is written; 3 becomes 1, 2 becomes 0.
                                    value.Vf.Value.Uchar = (byte)(trVal & 1);
                                    // An uncertain value still gets its bits and value but keeps
                                    // Type 1 and Flags 1.
                                    if (DataValue.IsNotUncertain(dataValue))
                                    {
                                        value.Vf.Flags = 0;
                                        value.Vf.Type = 0;
                                    }
                                }
                            }
                            value.Vf.Type |= FlagsDigital;
                            bSupported = true;
                            break;
                        case TmTypeAnalogFloat:
                            // DvToFloat runs twice, once to test for the float.MaxValue failure
                            // value and once to store the result.
                            if (bGood && DvToFloat(dataValue) != float.MaxValue)
                            {
                                value.Vf.Bits = 32;
                                value.Vf.Value.Flt = DvToFloat(dataValue);
                                if (DataValue.IsNotUncertain(dataValue))
                                {
                                    value.Vf.Flags = 0;
                                    value.Vf.Type = 0;
                                }
                            }
                            value.Vf.Type |= FlagsAnalog;
                            value.Xt.Flags = ExtFlagsQuality;
                            bSupported = true;
                            break;
                        case TmTypeAnalogInteger:
                            if (bGood)
                            {
                                value.Vf.Bits = 32;
                                // The result of DvToDword is stored without a failure check, so a
                                // conversion failure is written as 0xffffffff with Bits 32.
                                value.Vf.Value.Ulong = DvToDword(dataValue);
                                if (DataValue.IsNotUncertain(dataValue))
                                {
                                    value.Vf.Flags = 0;
                                    value.Vf.Type = 0;
                                }
                            }
                            value.Vf.Type |= FlagsStatusAnalog;
                            value.Xt.Flags = ExtFlagsQuality;
                            bSupported = true;
                            break;
                    }

                    if (bSupported)
                    {
                        values.Add(value);
                    }
                }
                catch (Exception e)
                {
                    Tms.PrintDebug(Infra.LocStr("Exception int TreatValue[1]: " + e.Message, "Исключение TreatValue[1]: " + e.Message));
                    throw new Exception("TreatValue(): failure [1].\n");
                }
            }
            try
            {
                // Nothing is sent when every item was skipped or unsupported, or when
                // OnReconnectTm cleared Act.
                if (values.Count > 0 && Act)
                {
                    Tms.Native.TmcSetTimedValuesUnion(TmCid, (uint)values.Count, values.ToArray());
                }
            }
            catch (Exception e)
            {
                Tms.PrintDebug(Infra.LocStr("Exception int TreatValue[2]: " + e.Message, "Исключение TreatValue[2]: " + e.Message));
                throw new Exception("TreatValue(): failure [2].\n");
            }
        }

        /// <summary>
        /// Writes an unset value (Bits 0, Type 1 plus the kind bits, Flags 1, no timestamp) for one
        /// item with a TM address. ReadCycle uses it for named items that have no node id.
        /// </summary>
        void Invalidate(OpcUaCfgItem item)
        {
            bool bSupported = false;
            if (item == null || item.tma == 0)
                return;
            List<TmNativeDefs.TTimedValueAndFlagsUnion> values = new List<TmNativeDefs.TTimedValueAndFlagsUnion>();
            TmNativeDefs.TTimedValueAndFlagsUnion value = new TmNativeDefs.TTimedValueAndFlagsUnion();

            if (item.tma == 0)
                return;
            // Same address unpacking as in TreatValue: channel from the top byte, RTU from the
            // next, point from the low 16 bits.
            value.Vf.Adr.Ch = (short)((item.tma >> 24) & 0xff);
            value.Vf.Adr.RTU = (short)((item.tma >> 16) & 0xff);
            value.Vf.Adr.Point = (short)(item.tma & 0xffff);
            value.Vf.Value.Ulong = 0;
            value.Vf.Bits = 0;
            value.Vf.Type = 0;
            value.Vf.Type |= 1;
            value.Vf.Flags = 1;
            value.Xt.Sec = 0;
            value.Xt.Ms = 0;
            value.Xt.Flags = 0;

            // Unlike TreatValue, ExtFlagsQuality is not set here for the analog kinds.
            switch (item.tm_type)
            {
                case TmTypeDigital:
                    value.Vf.Type |= FlagsDigital;
                    bSupported = true;
                    break;
                case TmTypeAnalogFloat:
                    value.Vf.Type |= FlagsAnalog;
                    bSupported = true;
                    break;
                case TmTypeAnalogInteger:
                    value.Vf.Type |= FlagsStatusAnalog;
                    bSupported = true;
                    break;
            }
            if (bSupported)
            {
                values.Add(value);
            }
            if (values.Count > 0)
            {
                Tms.Native.TmcSetTimedValuesUnion(TmCid, (uint)values.Count, values.ToArray());
                Tms.PrintDebug("Invalidate: Name = " + item.name);
            }
        }
        /// <summary>
        /// Reads the current value of every named item in the polled or reported list in one Read
        /// call and passes each result to TreatValue. Items without a node id are invalidated
        /// instead, and any failure forces a disconnect.
        /// </summary>
        public void ReadCycle(bool bPoll)
        {
            int j = 0, bPollInt = 0, stage = 0;
            string nodeIdStr = "";
            if (m_session == null)
                return;
            if (OpcConfig == null)
                return;

            var nodesToRead = new ReadValueIdCollection();
            List<OpcUaCfgItem> cfgItems = new List<OpcUaCfgItem>();
            // The lists are built under ConfigLock and the network read runs after it is released,
            // so a configuration reload is not blocked by a slow server.
            lock (ConfigLock)
            {
                try
                {
                    if (OpcConfig != null)
                    {
                        foreach (var item in bPoll ? OpcConfig.Polled : OpcConfig.Reported)
                        {
                            if (!string.IsNullOrEmpty(item.name))
                            {
                                // An unresolved item is invalidated on every cycle of its kind
                                // while it stays unresolved.
                                if (item.nodeId == null)
                                {
                                    if (item.tma != 0)
                                        Invalidate(item);
                                    continue;
                                }
                                // nodesToRead and cfgItems grow together, so result j belongs to
                                // cfgItems[j].
                                var nodeToRead = new ReadValueId()
                                {
                                    NodeId = item.nodeId,
                                    AttributeId = Attributes.Value
                                };
                                nodesToRead.Add(nodeToRead);
                                cfgItems.Add(item);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Tms.PrintDebug(Infra.LocStr("Exception on read [enum]: " + e.Message,
                        "Исключение при чтении [enum]: " + e.Message));
                    OpcDone();
                }
            }
            if (bPoll)
                bPollInt = 1;
            // Also returns when the enumeration failed and disconnected, because the lists may
            // then be empty.
            if (nodesToRead.Count <= 0 || cfgItems.Count == 0)
                return;
            Tms.PrintDebug(Infra.LocStr($"BEGIN cycle ({bPollInt})\n",
                $"НАЧАЛО цикла опроса ({bPollInt})\n"));
            try
            {
                stage = 1;
                // maxAge 0 asks the server for a fresh value, and both timestamps are requested;
                // TreatValue still ignores them for reads.
                m_session.Read(
                    null,
                        0,
                        TimestampsToReturn.Both,
                        nodesToRead,
                        out var resultsValues,
                        out var diagnosticInfos);

                stage = 2;
                // A count mismatch is reported and the whole batch dropped, since results could
                // not be matched to items.
                if (resultsValues.Count != nodesToRead.Count)
                {
                    stage = 3;
                    Tms.PrintError("resultsValues.Count != nodesToRead.Count\n");
                }
                else
                {
                    stage = 4;
                    j = 0;
                    // Each result is passed alone with its single config item, so one TreatValue
                    // call handles one item.
                    foreach (DataValue dataValue in resultsValues)
                    {
                        stage = 5;
                        nodeIdStr = "?";
                        var valueCfgItems = new List<OpcUaCfgItem>();
                        stage = 51;
                        valueCfgItems.Add(cfgItems[j]);
                        nodeIdStr = cfgItems[j].nodeId == null ? "null" : cfgItems[j].nodeId.ToString();
                        stage = 52;
                        // A throw here stops the loop, leaving later items unprocessed, and the
                        // catch disconnects.
                        TreatValue(false, bPoll, dataValue, valueCfgItems);
                        j++;
                        stage = 6;
                    }
                }
            }
            catch (Exception e)
            {
                Tms.PrintDebug(Infra.LocStr($"Exception on read (stage {stage}, node {nodeIdStr}): {e.Message}",
                    $"Исключение при чтении (stage {stage}, node {nodeIdStr}) : {e.Message}"));
                //Force disconnect
                OpcDone();
            }
        }

        /// <summary>
        /// Handles a subscription notification on the OPC UA client's thread, sending it through
        /// TreatValue as a spontaneous value for every reported item with that node id.
        /// </summary>
        void OnMonitoredItemNotification(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e)
        {
            try
            {
                bool bAccess = true;
                // Notifications are ignored while OpcConnected is nonzero, while a forced
                // disconnect is pending, or before translation.
                if (Interlocked.Add(ref OpcConnected, 0) != 0)
                    bAccess = false;
                if (Interlocked.Add(ref ForceOpcDone, 0) != 0)
                    bAccess = false;
                if (!Translated)
                    bAccess = false;

                // Other notification types, such as events, give null here and are ignored.
                MonitoredItemNotification notification = e.NotificationValue as MonitoredItemNotification;
                if (bAccess && notification != null)
                {
                    // FindCfgItems takes ConfigLock, so a reload in progress waits until this
                    // lookup is done.
                    List<OpcUaCfgItem> cfgItems = FindCfgItems(false, null, monitoredItem.StartNodeId);
                    TreatValue(true, false, notification.Value, cfgItems);
                }
            }
            catch (Exception eb)
            {
                Tms.PrintDebug(Infra.LocStr("Exception on monitoring: " + eb.Message,
                    "Исключение при наблюдении: " + eb.Message));
                // The session is not touched here; Cycle sees the flag and calls OpcDone on its
                // own thread.
                Interlocked.Exchange(ref ForceOpcDone, 1);
            }
        }
        /// <summary>
        /// Runs once per session. It resolves node ids for both lists, then rebuilds the sorted id
        /// index that FindCfgItemsByNodeId relies on. Sorting must follow translation because the
        /// index keys are node id strings.
        /// </summary>
        public void Translate()
        {
            if (OpcConfig == null)
                return;
            if (Translated == true)
                return;
            TranslateConfig(OpcConfig.Polled);
            TranslateConfig(OpcConfig.Reported);
            // Translated is set even if TranslateConfig logged failures, so unresolved items are
            // not retried until the next session.
            OpcUaCliConfig.SortConfig(OpcConfig);
            Translated = true;
        }
        /// <summary>
        /// Creates one subscription with a monitored item for each named, resolved reported item,
        /// all routed to OnMonitoredItemNotification. It must run after Translate, because items
        /// without node ids are skipped.
        /// </summary>
        public void Subscribe()
        {
            if (Subscribed)
                return;
            if (m_session == null)
                return;
            if (OpcConfig == null)
                return;
            // Set before the work, so an empty or failed subscription is not retried until OpcDone
            // clears the flag.
            Subscribed = true;
            if (OpcConfig.Reported.Count <= 0)
                return;

            int cnt = 0;
            try
            {
                // Publishing and sampling intervals of 0 let the server use its fastest rates.
                var subscription = new Subscription(m_session.DefaultSubscription)
                {
                    DisplayName = "Belbeno.Oik.OpcUaCli Subscription",
                    PublishingEnabled = true,
                    PublishingInterval = 0,
                    LifetimeCount = 0,
                    MinLifetimeInterval = 100 * 1000
                };
                m_session.AddSubscription(subscription);
                // The subscription is created on the server before items are added; ApplyChanges
                // then creates the items.
                subscription.Create();
                foreach (var item in OpcConfig.Reported)
                {
                    if (string.IsNullOrEmpty(item.name))
                        continue;
                    if (item.nodeId == null)
                        continue;

                    // Each item keeps up to 10 queued values and drops the oldest when the queue
                    // is full.
                    var monitoredItem = new MonitoredItem(subscription.DefaultItem);
                    monitoredItem.StartNodeId = item.nodeId;
                    monitoredItem.AttributeId = Attributes.Value;
                    monitoredItem.DisplayName = item.name;
                    monitoredItem.SamplingInterval = 0;
                    monitoredItem.QueueSize = 10;
                    monitoredItem.DiscardOldest = true;
                    monitoredItem.MonitoringMode = Opc.Ua.MonitoringMode.Reporting;
                    monitoredItem.Notification += OnMonitoredItemNotification;
                    subscription.AddItem(monitoredItem);
                    cnt++;
                }

                // With no usable items the subscription is disposed, but Subscribed stays true for
                // this session.
                if (cnt > 0)
                {
                    subscription.ApplyChanges();
                    Tms.PrintDebug(Infra.LocStr($"Subcribed to {cnt} values.", $"Подписались на {cnt} значений."));
                }
                else
                    subscription.Dispose();
            }
            catch (Exception e)
            {
                Tms.PrintDebug(Infra.LocStr("Exception on subscribe: " + e.Message,
                    "Исключение при подписке: " + e.Message));
                // A failure tears the session down, so the next cycle reconnects and retries the
                // subscription.
                OpcDone();
            }
        }

        /// <summary>
        /// Runs a full collection, lets pending finalizers finish, and collects again so objects
        /// freed by finalizers are reclaimed; Cycle calls it before and after the reads.
        /// </summary>
        public void HelpGC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        /// <summary>
        /// One pass of the main loop. It applies a forced disconnect, checks both links and, with
        /// both up, translates, subscribes and runs each read whose period has passed.
        /// </summary>
        public void Cycle()
        {
            // Exchange reads and clears the flag in one step, so a notification error is acted on
            // once.
            if (Interlocked.Exchange(ref ForceOpcDone, 0) != 0)
                OpcDone();
            CheckReconnectTm();
            CheckReconnectOpc();
            HelpGC();
            if (m_session != null && m_session.Connected && TmConnected)
            {
                int CurTc = Environment.TickCount;
                Translate();
                Subscribe();
                // The elapsed time is taken as an absolute difference, so a negative result still
                // counts. Example: PollPeriod 1000, LastPolledTc 5000 and CurTc 6200 give 1200, so
                // polled items are read.
                int a = CurTc - LastPolledTc;
                if (a < 0) a = -a;
                if (a >= PollPeriod)
                {
                    LastPolledTc = CurTc;
                    ReadCycle(true);
                }
                a = CurTc - LastReportedTc;
                if (a < 0) a = -a;
                // A ReportedPeriod of 0 turns off periodic reads of reported items, leaving them
                // to subscription notifications only.
                if (ReportedPeriod != 0 && a >= ReportedPeriod)
                {
                    LastReportedTc = CurTc;
                    ReadCycle(false);
                }
            }
            HelpGC();
        }
        
        void ManretrProc(TSrcCommand cmd)
        {
            var s = m_session;
        }
        /// <summary>
        /// Native TM callback. It copies the message and parses it; a 'C','F' message refreshes the
        /// TM connection, and a 'C','M' message whose type has SrcTypeOperData in its top four bits
        /// goes to ManretrProc.
        /// </summary>
        void TmcCallback(int sizeInBytes, IntPtr buf, IntPtr param)
        {
            // The size is checked before allocating, so the copy never exceeds 1024 bytes.
            if (sizeInBytes > 1024) // Too large message
                return;

            byte[] bytes = new byte[sizeInBytes];
            Marshal.Copy(buf, bytes, 0, sizeInBytes);
            var command = new TSrcCommand(bytes);

            if (command.tag0 == (byte)'C')
            {
                if(command.tag1 == (byte)'F')
                {
                    Tms.Native.TmcUpdateConnection(TmCid);
                }
                else if(command.tag1 == (byte)'M')
                {
                    int rowType = command.type & SrcTypeMask;
                    if (rowType == SrcTypeOperData)
                    {
                        ManretrProc(command);
                    }
                }
            }
        }
        /// <summary>
        /// Parsed field by field from a little-endian-agnostic BitConverter read of the byte
        /// buffer, not marshaled. val stays NaN and the other fields 0 when the buffer is not a
        /// 'C','M' message of at least 22 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        class TSrcCommand
        {
            public byte tag0, tag1;
            public UInt32 id;
            public UInt16 type, tm_type;
            public UInt16 ch, rtu, point;
            public float val = float.NaN;
            public short ascode;
            public UInt16 flags;
            public UInt16 s2;
            /// <summary>
            /// Field offsets: id at 2, type at 6, ch, rtu and point at 8, 10 and 12, value at 14,
            /// s2 at 16, flags at 18, ascode at 20. The low twelve bits of type choose how bytes
            /// 14–21 are read and which tm_type is assigned.
            /// </summary>
            public TSrcCommand(byte[] buffer)
            {
                if (buffer.Length >= 2)
                {
                    tag0 = buffer[0];
                    tag1 = buffer[1];
                    // Shorter buffers, and any other tags, keep only the two tag bytes.
                    if (buffer.Length >= 22 && tag0 == (byte)'C' && tag1 == (byte)'M')
                    {
                        id = BitConverter.ToUInt32(buffer, 2);
                        type = BitConverter.ToUInt16(buffer, 6);
                        ch = BitConverter.ToUInt16(buffer, 8);
                        rtu = BitConverter.ToUInt16(buffer, 10);
                        point = BitConverter.ToUInt16(buffer, 12);
                        flags = BitConverter.ToUInt16(buffer, 18);
                        // A type code other than the three Src* values leaves val NaN and tm_type
                        // 0.
                        switch (type & 0x0fff)
                        {
                            case SrcStateUnion:
                                // For state values only the lowest bit of byte 14 is kept, giving
                                // 0 or 1.
                                val = (buffer[14] & 1);
                                s2 = BitConverter.ToUInt16(buffer, 16);
                                tm_type = TmTypeDigital;
                                break;
                            case SrcMeasureFloat:
                                val = BitConverter.ToSingle(buffer, 14);
                                ascode = BitConverter.ToInt16(buffer, 20);
                                tm_type = TmTypeAnalogFloat;
                                break;
                            case SrcMeasureStep:
                                val = BitConverter.ToSingle(buffer, 14);
                                tm_type = TmTypeAnalogInteger;
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Waits up to 1000 ms for the stop event before each Cycle, so passes start at least a
        /// second apart and a stop ends the loop within about a second plus the current cycle.
        /// </summary>
        public void Run()
        {
            for (;;)
            {
                if (Tms.StopEventSignalDuringWait(Infra.StopEventHandle, 1000))
                {
                    Tms.PrintDebug(Infra.LocStr("Program stopping.\n",
                        "Программа останавливается.\n"));
                    break;
                }
                Cycle();
            }
        }
        /// <summary>
        /// Closes the TM connection first and zeroes TmCid, then closes and disposes any OPC UA
        /// session; calling it again does nothing.
        /// </summary>
        public void Terminate()
        {
            if (TmCid != 0)
            {
                Tms.TerminateWithoutSql(TmCid);
                TmCid = 0;
            }
            TmConnected = false;
            if (m_session != null)
            {
                OpcDone();
            }
        }
        #region CertificateHandling
        /// <summary>
        /// Accepts a server certificate only when the error is BadCertificateUntrusted and
        /// AutoAccept is true. Other cases leave e.Accept unchanged and log the certificate
        /// subject.
        /// </summary>
        protected virtual void CertificateValidation(CertificateValidator sender, CertificateValidationEventArgs e)
        {
            bool bAccepted = false;
            if (e.Error.StatusCode == StatusCodes.BadCertificateUntrusted)
            {
                if (AutoAccept)
                    bAccepted = true;
            }
            if (bAccepted)
            {
                e.Accept = true;
                return;
            }
            Tms.PrintDebug("OPC UA certificate error: Untrusted Certificate rejected. Subject = " + e.Certificate.Subject);
        }
        #endregion
    }
}
