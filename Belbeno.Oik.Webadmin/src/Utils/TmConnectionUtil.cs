/*
 * Id 0 reuses the base pipe name; any other id follows a dollar sign, so "p" and 3 give "p$3".
 */
namespace Belbeno.Oik.Webadmin.Utils {
    public static class TmConnectionUtil {
        public static string GetDeltaPipeName(string tmcPipeName, int deltaId) {
            return deltaId == 0 ? tmcPipeName : $"{tmcPipeName}${deltaId}";
        }
    }
}
