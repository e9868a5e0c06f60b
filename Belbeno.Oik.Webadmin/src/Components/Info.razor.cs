using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using System.Reflection;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components
{
	public partial class Info
	{
		#region Parameters

		[Inject]
		public IUserContext UserContext { get; set; } = null!;

		#endregion Parameters

		#region Properties

		private TelerikSplitter Splitter { get; set; }

		/// <summary>
		/// Minimalsprechte für Informationsguppen die im Registierungskarteien vorhanden sind
		/// </summary>
		private string AccessRights => "EditSecurity";

		/// <summary>
		/// Zeigt an, ob der anmeldete User Zugriffsrecht auf die Info > Lizensinformatione hat.
		/// </summary>
		private bool HasAccessLicenseRights => AuthService?.AuthenticationState != null &&
			AuthService.AuthenticationState.User.IsInRole(AccessRights);

		private Dictionary<string, string> _serverInfo = [];
		private Dictionary<string, string> _licenseInfo = [];
		private Dictionary<string, string> _timeInfo = [];
		private InfoContext _context = null!;

		#endregion Properties

		public Info()
		{
			// Refreshes call Refresh, which reloads all three tables.
			EnableRefreshes = true;
		}

		#region Component events

		protected override Task Refresh() => Update();

		protected override async Task OnInitializedAsync()
		{
			_context = UserContext.InfoContext;
			await Update();
		}

		protected override void OnAfterRender(bool firstRender)
		{
			// The splitter only exists after the first render, so the stored layout can be applied
			// no earlier. Later renders would overwrite a layout the user has just changed.
			if (firstRender && _context.SplitterState is not null)
			{
				Splitter?.SetState(_context.SplitterState);
			}
		}

		#endregion Component events

		#region Methods

		private async Task Update()
		{
			// A zero CfId means there is no server connection, so all tables are emptied and the
			// loader shows again.
			if (OikConn.CfsApi.CfId == IntPtr.Zero)
			{
				_serverInfo.Clear();
				_licenseInfo.Clear();
				_timeInfo.Clear();
				return;
			}

			_serverInfo = UpdateServerInfo();
			_licenseInfo = UpdateLicenseInfo();
			_timeInfo = await UpdateServerTime();
		}

		/// <summary>
		/// Dictionary mit den lokalisierte Property des <see cref="ComputerInfo"/> Element.
		/// </summary>
		/// <returns>Dictionary.</returns>
		private Dictionary<string, string> UpdateServerInfo()
		{
			var serverInfoDict = new Dictionary<string, string>();

			// ComputerInfo Data
			if (OikConn.ComputerInfo == null)
				return [];

			var properties = OikConn.ComputerInfo.GetType().GetProperties();

			foreach (var property in properties)
			{
				var value = property.GetValue(OikConn.ComputerInfo);

				if (value != null)
				{
					// The three clock values are shown in the server time table, read fresh on
					// each refresh, so they are skipped here.
					if (property.Name == nameof(ComputerInfo.LocalTime) ||
					    property.Name == nameof(ComputerInfo.InternalTime) ||
					    property.Name == nameof(ComputerInfo.ServerTimeGMT))
						continue;

					var name = GetLocalizedName(property.Name);

					// A List<string> value becomes one cell with one entry per line. Uptime is in
					// seconds: 90061 becomes 90061000 ms, which is 1 day 1 h 1 min 1 s. Any other
					// value goes through the same "Info__" lookup as the names, so enum values get
					// localized labels and unmatched text is shown as is.
					var title = value is List<string> stringList ?
						string.Join("\n", stringList) :
				   property.Name == nameof(ComputerInfo.AccessMask) ?
						GetLocalizedAccessRight((MS_AccessRights) value) :
					property.Name == nameof(ComputerInfo.Uptime) ?
						DateTimeExtensions.HumanReadableTimeSpan(TimeSpan.FromMilliseconds((ulong) value * 1000)) :
						GetLocalizedName(value.ToString());

					// Add throws on a repeated key, so two properties must never map to the same
					// localized label.
					serverInfoDict.Add(name, title);
				}
			}
			return serverInfoDict;
		}

		/// <summary>
		/// Dictionary mit den lokalisierte Property des <see cref="TmLicenseInfo"/> Element.
		/// </summary>
		/// <returns>Dictionary.</returns>
		private Dictionary<string, string> UpdateLicenseInfo()
		{
			Dictionary<string, string> licenseInfoDict = [];

			var licenseInfo = OikConn.LicenseInfo;

			// The markup already hides this pane without the role; this check also keeps the
			// license data out of the component state.
			if (!HasAccessLicenseRights || licenseInfo == null)
				return licenseInfoDict;

			foreach (var license in licenseInfo.LicenseDataItems)
			{
				if (license.Deprecated)
					continue;

				// Example: a Code of "MaxUsers" looks up "Info__LicenseInfo_MaxUsers", and the
				// ServerName is used when no such resource exists.
				var localizationKey = "Info__LicenseInfo_" + license.Code;
				// Sicher stellen, dass die Lizenzdaten mit dem Namen lokalisiert werden können.
				var name = LocalizationUtil.TryGetLocalizedName(localizationKey,
					out string localizedName) ? localizedName : license.ServerName;

				// LicenseDataMaxVersionItem must be matched before any generic item type it might
				// also match. Unknown item types show "???".
				var value = license switch
				{
					LicenseDataMaxVersionItem maxVersionItem => maxVersionItem.ShortString,
					LicenseDataItem<LicenseSecurityLevel> securityLevelItem => LocalizationUtil
						.GetLocalizedName($"Info__LicenseInfo_LicenseSecurityLevel_{securityLevelItem.Value}"),
					LicenseDataItem<LicensePlatforms> platformsItem =>
						GetLocalizedLicensePlatforms(platformsItem.Value),
					LicenseDataItem<bool> boolItem => LocalizationUtil
						.GetLocalizedName($"Info__LicenseInfo_BoolVal_{boolItem.Value}"),
					LicenseDataItem<string> stringItem => stringItem.Value,
					_ => "???"
				};

				// Add throws if two license items end up with the same label, for example two
				// codes without a resource that share a ServerName.
				licenseInfoDict.Add(name, value);
			}

			return licenseInfoDict;
		}

		/// <summary>
		/// Aktualisiert die Serverzeit.
		/// </summary>
		private async Task<Dictionary<string, string>> UpdateServerTime()
		{
			var timeDict = new Dictionary<string, string>();
			var compInfo = await OikConn.CfsApi.GetComputerInfo();

			timeDict.Add(L.Info__ServerTime_OS, $"{compInfo.LocalTime:dd.MM.yyyy HH:mm:ss.fff}");
			timeDict.Add(L.Info__ServerTime_GMT, $"{compInfo.ServerTimeGMT:dd.MM.yyyy HH:mm:ss.fff}");
			timeDict.Add(L.Info__ServerTime_Elix, $"{compInfo.InternalTime:dd.MM.yyyy HH:mm:ss.fff}");

			return timeDict;
		}

		/// <summary>
		/// Lokalisiert den übergebenen Namen.
		/// </summary>
		/// <param name="name">Text des Namen, der lokalisiert werden soll.</param>
		/// <param name="subsection">Bereich zu dem der Name gehört (optional).</param>
		private static string GetLocalizedName(string? name, string? subsection = null)
		{
			if (name == null)
				return string.Empty;

			var subsectionPrefix = string.IsNullOrEmpty(subsection) ? string.Empty : subsection + "_";
			var key = "Info__" + subsectionPrefix + name;

			string result = LocalizationUtil.GetLocalizedName(key);

			// Bei nicht lokalisierten Informationen wird die Oritnälen ausgegeben.
			return result != key ? result : name;
		}


		/// <summary>
		/// Wandelt den <see cref="MS_AccessRights"/> in ein localined in string.
		/// </summary>
		/// <param name="accessFlags">Aktuele Guppe von Zugriffburchtigunge.</param>
		/// <returns></returns>
		private static string GetLocalizedAccessRight(MS_AccessRights accessFlags) =>
			GetLocalizedFlags(accessFlags, "AccessRights");

		/// <summary>
		/// Wandelt den <see cref="LicensePlatforms"/> in ein localined in string.
		/// </summary>
		/// <param name="accessFlags">Platformen, für die die Lizenz gültig ist.</param>
		/// <returns></returns>
		private static string GetLocalizedLicensePlatforms(LicensePlatforms accessFlags) =>
		   GetLocalizedFlags(accessFlags, $"LicenseInfo_{nameof(LicensePlatforms)}", ", ");


		/// <summary>
		/// Generische Methode die ein beliebige Flags in ein localisierte String umwandelt.
		/// </summary>
		/// <typeparam name="T">Typ des Flags.</typeparam>
		/// <param name="flags">Aktuele Guppe von flags.</param>
		/// <param name="subsection">Bereich zu dem die Flags gehört.</param>
		/// <param name="separator">Text mit den der einzelne Werte der Flaggrupp voneinander getrennt werden soll.
		/// Standard ist ein Zeilenumbruch.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">Ausnahme, die ausgelost wird nur und nur wenn der übergebene Typ nicht mit
		/// <see cref="FlagsAttribute"/> annotiert ist.</exception>
		private static string GetLocalizedFlags<T>(T flags, string subsection, string separator = "\n")
			where T : struct, Enum
		{
			// Without [Flags] a value can match several members through shared bits, so such types
			// are rejected at once.
			if (!typeof(T).IsDefined(typeof(FlagsAttribute), inherit: false))
				throw new ArgumentException($"{typeof(T).Name} must be marked with [Flags].");

			List<string> localizedFlags = [];

			// Iteriere über alle Werte
			foreach (T flag in Enum.GetValues<T>())
			{
				// A member with value zero always passes HasFlag, so its label is in every result.
				if (flags.HasFlag(flag)) // Prüfe, ob das Flag gesetzt ist
				{
					localizedFlags.Add(GetLocalizedName($"{flag}", subsection));
				}
			}

			// Standardwert "\n" für Zeilenumbruch, falls kein anderer Seperator übergeben wird.
			return string.Join(separator, localizedFlags);
		}

		private async Task OnSplitterResize()
		{
			if (Splitter is not null)
			{
				// The layout is stored in the per-user context on every resize so that the next
				// visit can restore it.
				_context.SplitterState = Splitter.GetState();
				await UserContext.SaveContext();
			}
		}

		#endregion Methods

		#region Nested Types

		/// <summary>
		/// Klasse für die Anzeige der Informationen in der GenericTable
		/// </summary>
		private class InfoData
		{
			public string Name { get; set; }
			public string Value { get; set; }
		}

		#endregion Nested Types
	}
}
