using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Interfaces;

/// <summary>
/// The database of an archive server (by its pipe name).
/// </summary>
public interface IDbService
{
    Task<RbsComplexSettings> GetComplexSettings(string pipeName);
    Task SetComplexSettings(string pipeName, RbsComplexSettings newSetting);
    Task<bool> Exists(string pipeName, string fromClause, object? param = null);
}
