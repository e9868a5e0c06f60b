using System.Reflection;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.ClientX.Models;

namespace Belbeno.Oik.Web.ClientX.Models;

public class AppInfo
{
    public AppCompany Company { get; }
    public string ProductName { get; }
    public string Copyright { get; }
    public string Trademark { get; }
    public string SupportUrl { get; }
    public Version Version { get; }
    public AppStage Stage { get; }

    public DateTime BuildDateTime { get; }

    public string VersionWithStage => $"{Version}{Stage.ToDisplayName()}";

    public string Description => string.Format(L.AppInfo_Description, 
        ProductName, VersionWithStage, BuildDateTime.ToString("dd.MM.yyyy HH:mm"), Copyright);

    public AppInfo()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();

        // A missing company attribute becomes an empty string, which selects the DorteLio
        // branding.
        Company = GetCompany(assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty);

        if (Company == AppCompany.GaltaTra)
        {
            ProductName = L.AppInfo_SmartScada_ProductName;
            Copyright = L.AppInfo_SmartScada_Copyright;
            Trademark = L.AppInfo_SmartScada_Trademark;
            SupportUrl = "https://partner.example/contacts/";
        }
        else
        {
            ProductName = L.AppInfo_OikDispatcher_ProductName;
            Copyright = L.AppInfo_OikDispatcher_Copyright;
            Trademark = L.AppInfo_OikDispatcher_Trademark;
            SupportUrl = "https://vendor.example/support/";
        }

        // An assembly without a version number reports 0.0 instead of throwing.
        Version = assembly.GetName().Version ?? new Version(0, 0);
        Stage = GetStage(assembly);
        // Without the build attribute, BuildDateTime is a fixed fallback date rather than an
        // error.
        BuildDateTime = assembly.GetCustomAttribute<AppBuildDateTimeAttribute>()?.DateTime ?? new DateTime(1970, 1, 1);
    }

    private static AppCompany GetCompany(string companyName)
    {
        // Case-insensitive substring match; any company name not containing it is treated as
        // DorteLio.
        if (companyName.ContainsIgnoreCase("ртсофт"))
        {
            return AppCompany.GaltaTra;
        }

        return AppCompany.DorteLio;
    }

    private static AppStage GetStage(Assembly assembly)
    {
        // Reads the stage from the informational version. Text after '+' is dropped, then the
        // second '-'-separated token is parsed ignoring case. For example, "1.2.3-beta+abc"
        // becomes "1.2.3-beta", giving tokens ["1.2.3", "beta"] and stage Beta. "1.2.3" has one
        // token and is Release. No attribute, or a label the enum does not parse such as "rc",
        // falls back to Dev.
        string? versionText = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        if (versionText is null)
        {
            return AppStage.Dev;
        }

        // Only tokens[1] counts, so "1.0-beta-2" still yields Beta.
        string[] tokens = versionText.Split('+')[0].Split('-');

        if (tokens.Length < 2)
        {
            return AppStage.Release;
        }

        if (!Enum.TryParse(tokens[1], true, out AppStage stage))
        {
            return AppStage.Dev;
        }

        return stage;
    }
}

public static class AppStageExtensions
{
    public static string ToDisplayName(this AppStage value)
    {
        return value switch
        {
            AppStage.Dev => $" {L.AppInfo_StageDev}",
            AppStage.Alpha => $" {L.AppInfo_StageAlpha}",
            AppStage.Beta => $" {L.AppInfo_StageBeta}",
            AppStage.Release => string.Empty,
            _ => string.Empty
        };
    }
}
