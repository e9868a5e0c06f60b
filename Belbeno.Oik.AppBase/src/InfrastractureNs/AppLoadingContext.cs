/*
 * Parses the application's launch arguments into properties and gives derived classes a standard
 * dispose pattern. ProceedCommandLineArgs is the entry point: leading bare arguments fill two
 * positional strings, and slash switches set a home path, two string values, a user id or static
 * debug flags in DebugUtils. Dispose and the finalizer both go through Dispose(bool), whose two
 * release hooks are empty here and can be overridden.
 */
using System;
using Belbeno.Oik.Utils;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.InfrastractureNs
{
	/// <summary>
	/// Контекст для загрузки приложения.
	/// </summary>
    public class AppLoadingContext : IAppLoadingContext, IDisposable
    {
        protected readonly Infrastructure Infr;

        #region Properties
        public string CommandLineStr1 { get; private set; }
        public string CommandLineStr2 { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one can also be set from outside, not only by the
        /// /home switch.
        /// </summary>
        public string HomePath { get; set; }
        public string P1 { get; private set; }
        public string P2 { get; private set; }
        public int UserId { get; private set; }
        #endregion

        /// <summary>
        /// Only stores the infrastructure reference; the properties keep their defaults (null
        /// strings, UserId 0) until ProceedCommandLineArgs runs.
        /// </summary>
        public AppLoadingContext(Infrastructure infr)
        {
            Infr = infr;
        }

        #region Public virtual
        /// <summary>
        /// Проанализирует аргументы запуска, и заполнит соответствующие свойства
        /// </summary>
        /// <param name="args">Аргументы запуска</param>
        public virtual void ProceedCommandLineArgs(string[] args)
        {
            // Null or empty input leaves every property unchanged.
            if (args == null || args.Length == 0)
            {
                return;
            }

            // Once any switch has been seen, later bare arguments are no longer treated as
            // positional.
            bool argsExist = false;
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i].Trim();
                // Switch names are matched as case-insensitive prefixes, so "/HOMEDIR" is handled
                // as /home.
                if (arg.StartsWith("/"))
                {
                    argsExist = true;
                    if (arg.StartsWith("/home", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A switch that takes a value consumes the next argument; if none remains,
                        // parsing stops and the property keeps its previous value.
                        i = i + 1;
                        if (i == args.Length)
                        {
                            break;
                        }
                        HomePath = args[i].Trim();
                    }
                    else if (arg.StartsWith("/flag1", StringComparison.InvariantCultureIgnoreCase))
                    {
                        DebugUtils.IsAlex = true;
                    }
					else if (arg.StartsWith("/flag2", StringComparison.InvariantCultureIgnoreCase))
					{
						DebugUtils.IsJohn = true;
					}
					else if (arg.StartsWith("/p1", StringComparison.InvariantCultureIgnoreCase))
                    {
                        i = i + 1;
                        if (i == args.Length)
                        {
                            break;
                        }
                        P1 = args[i].Trim();
                    }
                    else if (arg.StartsWith("/p2", StringComparison.InvariantCultureIgnoreCase))
                    {
                        i = i + 1;
                        if (i == args.Length)
                        {
                            break;
                        }
                        P2 = args[i].Trim();
                    }
                    else if (arg.StartsWith("/userid", StringComparison.InvariantCultureIgnoreCase))
                    {
                        i = i + 1;
                        if (i == args.Length)
                        {
                            break;
                        }
                        // int.Parse throws FormatException or OverflowException on a non-numeric
                        // or out-of-range value, which also stops the rest of the parsing.
                        UserId = int.Parse(args[i].Trim());
                        
                    }
                }
                else if (!argsExist)
                {
                    // Only the first two positions are captured. For {"a","b","/p1","x","c"},
                    // CommandLineStr1 is "a", CommandLineStr2 is "b", P1 is "x", and "c" is
                    // ignored because a switch came before it.
                    switch (i)
                    {
                        case 0:
                            CommandLineStr1 = arg;
                            break;
                        case 1:
                            CommandLineStr2 = arg;
                            break;
                    }
                }
            }
        }
        #endregion


        #region Dispose
        /// <summary>
        /// Освободить все занятые ресурсы
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because resources are already released; otherwise
            // Dispose(false) would run again at collection.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~AppLoadingContext()
        {
            // Reached only when Dispose was not called, so only unmanaged resources are released.
            Dispose(false);
        }

        /// <summary>
        /// Освободить все занятые ресурсы (метод, вызываемый из Dispose() или деструктора)
        /// </summary>
        /// <param name="disposing">Если true, то вызван из Dispose()</param>
        protected virtual void Dispose(bool disposing)
        {
            // Unmanaged resources are released on both paths; managed ones only from Dispose(),
            // since during finalization other managed objects may already be collected.
            ReleaseUnmanagedResources();
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        /// <summary>
        /// Освободить неуправляемые ресурсы
        /// </summary>
        protected virtual void ReleaseUnmanagedResources()
        {
        }

        /// <summary>
        /// Освободить управляемые ресурсы
        /// </summary>
        protected virtual void ReleaseManagedResources()
        {
        }
        #endregion
    }
}
