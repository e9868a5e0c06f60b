// Stand-in for Opc.Ua.Configuration.ApplicationInstance (OPC Foundation UA stack): the application's identity and
// the loading of its configuration file "<ConfigSectionName>.Config.xml" (an ApplicationConfiguration document).

using System.Xml.Linq;

namespace Opc.Ua.Configuration;

public class ApplicationInstance
{
    public string ApplicationName { get; set; }
    public ApplicationType ApplicationType { get; set; }
    public string ConfigSectionName { get; set; }
    public ApplicationConfiguration ApplicationConfiguration { get; private set; }

    /// <summary>
    /// Loads "&lt;ConfigSectionName&gt;.Config.xml" from the program's folder or else the current folder; reads
    /// ApplicationName, ApplicationUri, ApplicationType, SecurityConfiguration/AutoAcceptUntrustedCertificates and
    /// TransportQuotas/OperationTimeout. A missing or unreadable file is an error.
    /// </summary>
    public Task<ApplicationConfiguration> LoadApplicationConfiguration(bool silent) => Task.Run(() =>
    {
        var fileName = (ConfigSectionName ?? ApplicationName) + ".Config.xml";
        var path = new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }
            .Select(dir => Path.Combine(dir, fileName)).FirstOrDefault(File.Exists)
            ?? throw new ServiceResultException(StatusCodes.BadConfigurationError, $"configuration file {fileName} not found");
        XElement root;
        try
        {
            root = XDocument.Load(path).Root!;
        }
        catch (System.Xml.XmlException e)
        {
            throw new ServiceResultException(StatusCodes.BadConfigurationError, $"{path}: {e.Message}");
        }
        string Get(params string[] names)
        {
            var e = root;
            foreach (var name in names)
                e = e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return e?.Value.Trim();
        }
        var config = new ApplicationConfiguration
        {
            ApplicationName = Get("ApplicationName") ?? ApplicationName,
            ApplicationUri = Get("ApplicationUri"),
            ApplicationType = Get("ApplicationType") is { } type
                ? Enum.Parse<ApplicationType>(type.Split('_')[0])
                : ApplicationType,
        };
        config.SecurityConfiguration.AutoAcceptUntrustedCertificates =
            Get("SecurityConfiguration", "AutoAcceptUntrustedCertificates") == "true";
        if (int.TryParse(Get("TransportQuotas", "OperationTimeout"), out var timeout))
            config.OperationTimeout = timeout;
        ApplicationConfiguration = config;
        return config;
    });
}
