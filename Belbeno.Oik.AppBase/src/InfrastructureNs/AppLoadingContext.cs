/*
 * Parses the command-line arguments once into properties and debug switches, and on Dispose tells
 * the bootstrapper that loading has finished. Arguments starting with '/' are flags, matched by
 * case-insensitive prefix in a fixed branch order, and some flags consume the arguments that
 * follow them. Logging options gathered here are read later through TryGetLogEventLevelMin, the
 * verbosity levels and Topics.
 */
using Serilog.Events;
using ConvertUtils = Belbeno.Oik.Utils.ConvertUtils;
using DebugUtils = Belbeno.Oik.Utils.DebugUtils;

namespace AppBaseNs.InfrastructureNs {
	public class AppLoadingContext :IDisposable {
		public Bootstrapper Bootstrapper { get; private set; }
		public string CommandLineStr1 { get; private set; }
		public string CommandLineStr2 { get; private set; }
		public string P1 { get; private set; }
		public string P2 { get; private set; }
		public int UserId { get; private set; }
		public bool IsAutoLogon { get; private set; }
		public string AutoUser { get; private set; }
		public string AutoMainServer { get; private set; }
		public string AutoBackupServer { get; private set; }
		public bool IsGoToMainDocument { get; private set; }
		public bool LogToFile { get; private set; }

		/// <summary>
		/// Filled only by /logt_ options and stays null when there are none; '/logt_7_1' adds (7,
		/// 1), and a topic number that is not positive is skipped.
		/// </summary>
		public List<(int TopicNo, int IsOn)> Topics { get; private set; }

		/// <summary>
		/// Returns false while no level was chosen (-1), and the out value is then meaningless;
		/// otherwise 0..5 map onto Serilog's Verbose..Fatal.
		/// </summary>
		public bool TryGetLogEventLevelMin(out LogEventLevel levelMin) {
			levelMin = (LogEventLevel)LogEventLevelMin;
			return LogEventLevelMin != -1;
		}

		public int LogEventLevelMin { get; private set; } = -1;

		public int LogVerbosityLevel { get; private set; } = -1;

		public int LogVerbosityLevelSql { get; private set; } = -1;

		public AppLoadingContext(Bootstrapper bootstrapper) {
			Bootstrapper = bootstrapper;
		}

		public void ProceedCommandLineArgsPreview(string[] args) {
			ProceedCommandLineArgs(args);
		}

		public void ProceedCommandLineArgs(string[] args) {
			if (_done) {
				return;
			}
			// Set before the empty check, so the first call of either method, even with no
			// arguments, makes every later call a no-op.
			_done = true;

			if (args == null || args.Length == 0) {
				return;
			}

			var logEventLevelMin = LogEventLevelMin;
			// Once any flag is seen this stays true, so only arguments at index 0 or 1 that come
			// before the first flag are kept as positional strings.
			var isFlag = false;
			for (var i = 0; i < args.Length; i++) {
				var s = args[i].Trim();
				if (s.StartsWith("/")) {
					isFlag = true;
					// Prefix matching means '/p1x' also counts as /p1; the first branch that
					// matches wins.
					if (s.StartsWith("/flag1", StringComparison.InvariantCultureIgnoreCase)) {
						DebugUtils.IsFlag1 = true;
						DebugUtils.IsFdwDebug = true;
					} else if (s.StartsWith("/fix1", StringComparison.InvariantCultureIgnoreCase)) {
						DebugUtils.IsFix1 = true;
					} else if (s.StartsWith("/john", StringComparison.InvariantCultureIgnoreCase)) {
						DebugUtils.IsJohn = true;
					} else if (s.StartsWith("/alex", StringComparison.InvariantCultureIgnoreCase)) {
						DebugUtils.IsAlex = true;
					} else if (s.StartsWith("/go_main",
						StringComparison.InvariantCultureIgnoreCase)) {
						IsGoToMainDocument = true;
					} else if (s.StartsWith("/p1",
						StringComparison.InvariantCultureIgnoreCase)) {
						// A value flag takes the next argument; if the flag is last, break ends
						// the whole parse, and the level gathered so far is still stored after the
						// loop.
						i++;
						if (i == args.Length) {
							break;
						}
						P1 = args[i].Trim();
					} else if (s.StartsWith("/p2",
						StringComparison.InvariantCultureIgnoreCase)) {
						i++;
						if (i == args.Length) {
							break;
						}
						P2 = args[i].Trim();
					} else if (s.StartsWith("/logf", StringComparison.InvariantCultureIgnoreCase)) {
						LogToFile = true;
					} else if (s.StartsWith("/log_file", StringComparison.InvariantCultureIgnoreCase)) {
						LogToFile = true;
					} else if (s.StartsWith("/log_verbose",
						StringComparison.InvariantCultureIgnoreCase)) {
						// /log_verbose (0) and /log_debug (1) apply only while no level is set,
						// but /logl_ always overrides, so '/log_debug /logl_3' and '/logl_3
						// /log_debug' both give 3.
						if (logEventLevelMin == -1) {
							logEventLevelMin = 0;
						}
					} else if (s.StartsWith("/log_debug",
						StringComparison.InvariantCultureIgnoreCase)) {
						if (logEventLevelMin == -1) {
							logEventLevelMin = 1;
						}
					} else if (s.StartsWith("/logl_",
						StringComparison.InvariantCultureIgnoreCase)) {
						// Six is the length of '/logl_'; values outside 0..5 leave the level
						// unchanged.
						var optionValue = s.Substring(6);
						var n = ConvertUtils.ParseInt(optionValue, -1);
						if (n >= 0 && n <= 5) {
							logEventLevelMin = n;
						}
					} else if (s.StartsWith("/logp_",
						StringComparison.InvariantCultureIgnoreCase)) {
						var optionValue = s.Substring(6);
						// '/logp_2_3' sets LogVerbosityLevel 2 and LogVerbosityLevelSql 3, while
						// '/logp_2' sets only the first.
						var split = optionValue?.Split('_');
						if (split != null) {
							if (split.Length >= 1) {
								LogVerbosityLevel = ConvertUtils.ParseInt(split[0], -1);
							}
							if (split.Length > 1) {
								LogVerbosityLevelSql = ConvertUtils.ParseInt(split[1], -1);
							}
						}
					} else if (s.StartsWith("/logt_",
						StringComparison.InvariantCultureIgnoreCase)) {
						var optionValue = s.Substring(6);
						var split = optionValue?.Split('_');
						if (split != null && split.Length == 2) {
							var topicNo = ConvertUtils.ParseInt(split[0], -1);
							var turnOn = ConvertUtils.ParseInt(split[1], -1);
							if (topicNo > 0) {
								Topics ??= new List<(int TopicNo, int IsOn)>();
								Topics.Add((topicNo, turnOn));
							}
						}
					} else if (s.StartsWith("/autologon",
						StringComparison.InvariantCultureIgnoreCase)) {
						// ii looks ahead without moving i, and i advances only for each non-flag
						// value consumed. Auto logon is enabled only when three such values
						// follow; an optional fourth becomes the backup server. With fewer values
						// nothing is stored.
						var ii = i;
						ii++;
						if (ii == args.Length) {
							break;
						}
						var nextArg = args[ii].Trim();
						if (!nextArg.StartsWith("/")) {
							i++;
							var sUser = nextArg;
							ii++;
							if (ii == args.Length) {
								break;
							}
							nextArg = args[ii].Trim();
							if (!nextArg.StartsWith("/")) {
								i++;
								var sPassword = nextArg;
								ii++;
								if (ii == args.Length) {
									break;
								}
								nextArg = args[ii].Trim();
								if (!nextArg.StartsWith("/")) {
									i++;
									var sMainServer = nextArg;
									IsAutoLogon = true;
									// Overwrites any earlier /p1 value, and a later /p1 would
									// overwrite this in turn.
									P1 = sPassword;
									AutoUser = sUser;
									AutoMainServer = sMainServer;
									ii++;
									if (ii == args.Length) {
										break;
									}
									nextArg = args[ii].Trim();
									if (!nextArg.StartsWith("/")) {
										i++;
										var sBackupServer = nextArg;
										AutoBackupServer = sBackupServer;
									}
								}
							}
						}
					} else if (s.StartsWith("/userid",
						StringComparison.InvariantCultureIgnoreCase)) {
						i++;
						if (i == args.Length) {
							break;
						}
						// int.Parse throws FormatException on non-numeric text, and the exception
						// reaches the caller; /testcode behaves the same.
						UserId = int.Parse(args[i].Trim());
					} else if (s.StartsWith("/testcode", StringComparison.InvariantCultureIgnoreCase)) {
						i++;
						if (i == args.Length) {
							break;
						}
						DebugUtils.TestCode = int.Parse(args[i].Trim());
					}
				} else if (!isFlag) {
					switch (i) {
						case 0:
							CommandLineStr1 = s;
							break;
						case 1:
							CommandLineStr2 = s;
							break;
					}
				}
			}

			LogEventLevelMin = logEventLevelMin;
		}

		private bool _done;

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~AppLoadingContext() {
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing) {
			ReleaseUnmanagedResources();
			if (disposing) {
				ReleaseManagedResources();
			}
		}

		protected virtual void ReleaseUnmanagedResources() {
		}

		/// <summary>
		/// Nulling Bootstrapper lets OnAppLoaded fire at most once. The finalizer passes false and
		/// never reaches this method, so only an explicit Dispose sends the notification.
		/// </summary>
		protected virtual void ReleaseManagedResources() {
			P1 = null;
			P2 = null;
			Bootstrapper?.OnAppLoaded();
			Bootstrapper = null;
		}
	}
}
