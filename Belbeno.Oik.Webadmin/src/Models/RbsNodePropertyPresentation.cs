using System.ComponentModel.DataAnnotations;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models;
/// <summary>
/// property presentation class for <see cref="IRbsNodeProperties"/>
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize(Roles = "WriteConfig")]
public class RbsNodePropertyPresentation : ReservedNodePropertyPresentation
{

    /// <inheritdoc cref="IRbsNodeProperties.RbfDirectory"/>
    [Display(Order = 31)]
    [LocalizedName]
    [Ignore]
    public string RbfDirectory { get; set; } = String.Empty;

    /// <inheritdoc cref="IRbsNodeProperties.DocPath"/>
    [Display(Order = 32)]
    [LocalizedName]
    [Ignore]
    public string DocPath { get; set; } = String.Empty;

    /// <inheritdoc cref="IRbsNodeProperties.JournalSqlcs"/>
    [Display(Order = 33)]
    [LocalizedName]
    [Ignore]
    public string JournalSqlcs { get; set; } = String.Empty;

    /// <inheritdoc cref="IRbsNodeProperties.DtmxSqlcs"/>
    [Display(Order = 34)]
    [LocalizedName]
    [Ignore]
    public string DtmxSqlcs { get; set; } = String.Empty;

    /// <inheritdoc cref="IRbsNodeProperties.BinPath"/>
    [Display(Order = 35)]
    [LocalizedName]
    public string BinPath { get; set; } = String.Empty;

    /// <inheritdoc cref="IRbsNodeProperties.DataPath"/>
    [Display(Order = 36)]
    [LocalizedName]
    public string DataPath { get; set; } = String.Empty;

    /// <inheritdoc cref="IRbsNodeProperties.RedirectorPort"/>
    [Display(Order = 37)]
    [LocalizedName]
    public short RedirectorPort { get; set; }

    /// <inheritdoc cref="IRbsNodeProperties.HasRedirector()"/>
    [Ignore]
    public bool HasRedirector => RedirectorPort != 0;

}
