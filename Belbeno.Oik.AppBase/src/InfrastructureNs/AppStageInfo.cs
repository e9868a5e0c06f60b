/*
 * Works out the app stage once, lazily, from the pre-release label in the entry assembly's
 * informational version, falling back to Dev when no version is found.
 */
using System.Reflection;
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs {
	public static class AppStageInfo {
		public static AppStage Current => CurrentStage.Value;
		private static readonly Lazy<AppStage> CurrentStage = new(Detect);

		private static AppStage Detect() {
			var version = Assembly.GetEntryAssembly()?
				.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
				?.InformationalVersion;
			if (version == null) {
				return AppStage.Dev;
			}
			// '1.2.3-beta+abc' gives ["1.2.3", "beta"] and so Beta; '1.2.3-beta.4' gives "beta.4",
			// which matches no case and gives Release.
			var parts = version.Split('+')[0].Split('-');

			if (parts.Length >= 2) {
				switch (parts[1].ToLowerInvariant()) {
					case "dev": return AppStage.Dev;
					case "alpha": return AppStage.Alpha;
					case "beta": return AppStage.Beta;
					case "release": return AppStage.Release;
					default: return AppStage.Release;
				}
			}

			return AppStage.Release;
		}
	}
}
