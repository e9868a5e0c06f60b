namespace Belbeno.Oik.Tm.Helpers;

public static partial class Tms
{
    /// <summary>
    /// Reads the TM arguments of this process's command line: --host H, --server NAME, --user U,
    /// --password P, --config PATH, --config-index N (also written --name=value). Other arguments are
    /// left to the program.
    /// </summary>
    public static TmCommandLineConfiguration ParseTmCommandLineArguments()
    {
        var args = Environment.GetCommandLineArgs();
        var configuration = new TmCommandLineConfiguration();
        for (var i = 1; i < args.Length; i++)
        {
            var name = args[i];
            string value;
            var separator = name.IndexOf('=');
            if (separator > 0)
            {
                value = name[(separator + 1)..];
                name = name[..separator];
            }
            else if (i + 1 < args.Length)
            {
                value = args[i + 1];
            }
            else
            {
                break;
            }

            var known = true;
            switch (name)
            {
                case "--host": configuration.Host = value; break;
                case "--server": configuration.TmServer = value; break;
                case "--user": configuration.User = value; break;
                case "--password": configuration.Password = value; break;
                case "--config": configuration.ConfigPath = value; break;
                case "--config-index": configuration.ConfigIndex = int.TryParse(value, out var index) ? index : 0; break;
                default: known = false; break;
            }

            if (known && separator <= 0) i++;
        }

        return configuration;
    }
}
