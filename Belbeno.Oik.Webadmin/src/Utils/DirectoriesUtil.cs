/*
 * Ensures two working folders exist under the process's current directory. The temp folder is
 * created if absent, or else has its top-level files deleted. The static folder is only created
 * when it is missing.
 */
using System;
using System.IO;

namespace Belbeno.Oik.Webadmin.Utils {
    public static class DirectoriesUtil {
        public static readonly string TempPath = "tempfiles";
        public static readonly string StaticPath = "staticfiles";

        public static void Initialize() {
            if (Directory.Exists(TempPath)) {
                DirectoryInfo di = new DirectoryInfo(TempPath);
                foreach (FileInfo file in di.EnumerateFiles()) {
                    // A per-file catch keeps one undeletable file from stopping cleanup of the
                    // rest or aborting initialization.
                    try {
                        file.Delete();
                    } catch (Exception ex) {
                        Console.WriteLine("Failed to delete temp files on initi:\n" + ex.Message);
                    }
                }
            } else {
                Directory.CreateDirectory(TempPath);
            }

            if (!Directory.Exists(StaticPath)) {
                Directory.CreateDirectory(StaticPath);
            }
        }
    }
}
