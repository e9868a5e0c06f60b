// Stand-in for the Opc.Ua application and endpoint settings (OPC Foundation UA stack): ApplicationConfiguration,
// its security settings and certificate validator, endpoint description and configuration, user identity.
// The stand-in server offers one endpoint without security (no certificates are exchanged).

using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua;

public enum ApplicationType
{
    Server = 0,
    Client = 1,
}

public class CertificateIdentifier
{
}

public class SecurityConfiguration
{
    public CertificateIdentifier ApplicationCertificate { get; set; }
    public bool AutoAcceptUntrustedCertificates { get; set; }
}

public class CertificateValidationEventArgs : EventArgs
{
    public ServiceResult Error { get; }
    public X509Certificate2 Certificate { get; }
    public bool Accept { get; set; }
}

public delegate void CertificateValidationEventHandler(CertificateValidator sender, CertificateValidationEventArgs e);

/// <summary>
/// Validates the server certificates of secured endpoints; the stand-in's endpoint has no security, so no
/// certificate reaches it.
/// </summary>
public class CertificateValidator
{
    public event CertificateValidationEventHandler CertificateValidation;
}

public class ApplicationConfiguration
{
    public string ApplicationName { get; set; }
    public string ApplicationUri { get; set; }
    public ApplicationType ApplicationType { get; set; }
    public SecurityConfiguration SecurityConfiguration { get; set; } = new();
    public CertificateValidator CertificateValidator { get; } = new();
    /// <summary>Default operation timeout of the transport, ms.</summary>
    public int OperationTimeout { get; set; } = 120000;
}

public class EndpointDescription
{
    public string EndpointUrl { get; set; }
}

public class EndpointConfiguration
{
    public int OperationTimeout { get; set; }

    public static EndpointConfiguration Create(ApplicationConfiguration applicationConfiguration)
        => new() { OperationTimeout = applicationConfiguration?.OperationTimeout ?? 120000 };
}

public class ConfiguredEndpoint
{
    public EndpointDescription Description { get; }
    public EndpointConfiguration Configuration { get; }

    /// <summary>collection: the endpoint list it belongs to (none here).</summary>
    public ConfiguredEndpoint(object collection, EndpointDescription description, EndpointConfiguration configuration)
    {
        Description = description;
        Configuration = configuration ?? new EndpointConfiguration { OperationTimeout = 120000 };
    }

    public override string ToString() => Description.EndpointUrl;
}

public class UserIdentity
{
    public string UserName { get; }
    public string Password { get; }

    /// <summary>Anonymous.</summary>
    public UserIdentity()
    {
    }

    public UserIdentity(string userName, string password)
    {
        UserName = userName;
        Password = password;
    }
}
