/*
 * Holds connection and tracing settings with defaults and overwrites them from attributes of the
 * first child element of an XML file's root. Each setting changes only when its attribute gives a
 * usable value, so missing or bad attributes keep the earlier value. Load reports failures through
 * Tms.PrintError instead of throwing. The credentials come only from UpdateSqlUsernamePassword.
 */
using Belbeno.Oik.Tm.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;


namespace Belbeno.Oik.Topology.Services
{
    public class Config
    {
        public static readonly string DebugConfigPath = Path.Combine(AppContext.BaseDirectory, "config.knx");


        public bool IsDebugMode { get; private set; }
        public string SqlHost { get; private set; } = "127.0.0.1";
        public int SqlPort { get; private set; } = 5432;
        public TraceType TraceType { get; private set; } = TraceType.ToClosestSource;


        public string SqlUsername { get; private set; } = "postgres";
        public string SqlPassword { get; private set; } = "";

        public void Load(string configPath)
        {
            // A null or empty path keeps every default and prints nothing.
            if (string.IsNullOrEmpty(configPath))
                return;

            try
            {
                if (File.Exists(configPath) == false)
                    throw new Exception("Ошибка загрузки файла конфигурации задачи: " + configPath);

                var root = XDocument.Load(configPath).Root;
                // Only the first child of the root is read; a missing root or child leads to the
                // exception below.
                var settings = root?.Elements().ElementAtOrDefault(0);

                if (settings == null)
                    throw new Exception("Ошибочный файл конфигурации");


                var str = settings.Attribute("knxTopologyIsDebug")?.Value; // Debug mode

                // Only a value starting with '+', such as "+1", turns debug mode on; other values
                // leave the flag unchanged.
                if (str?.StartsWith('+') ?? false)
                {
                    IsDebugMode = true;

                    Tms.PrintMessage("Режим отладки включен");
                }


                str = settings.Attribute("knxTopologySqlHost")?.Value; // Postgres hostname
                if (!string.IsNullOrEmpty(str))
                {
                    SqlHost = str;

                    Tms.PrintMessage($"SQL хост: " + SqlHost);
                }


                if (int.TryParse(settings.Attribute("knxTopologySqlPort")?.Value, out var portVal)) // Postges port
                {
                    SqlPort = portVal;

                    Tms.PrintMessage($"SQL порт: {SqlPort}");
                }


                // The number must match a defined TraceType member, so a value such as 99 is
                // skipped and the previous trace type kept.
                if (int.TryParse(settings.Attribute("knxTopologyTraceType")?.Value, out var tTypeVal) && Enum.IsDefined(typeof(TraceType), tTypeVal))
                {
                    TraceType = (TraceType)tTypeVal;

                    var msg = TraceType switch
                    {
                        TraceType.Simple => "Трассировка до источника (простой режим) включена",
                        TraceType.ToClosestSource => "Трассировка до источника (минимальный маршрут) включена",
                        _ => "Трассировка до источников отключена"
                    };

                    Tms.PrintMessage(msg);
                }
            }
            catch (Exception err)
            {
                // Settings applied before the failure stay set.
                Tms.PrintError(err.Message);
            }
        }

        /// <summary>
        /// Both credentials are replaced together without checks.
        /// </summary>
        public void UpdateSqlUsernamePassword(string username, string password)
        {
            SqlUsername = username;
            SqlPassword = password;
        }
    }
}
