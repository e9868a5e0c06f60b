/*
 * Login outcomes, grouped by value: 0 is success, 1 is missing input, 10 to 17 are server and
 * licence failures, 20 to 24 are SQL failures and 100 is an exception.
 */
namespace AppBaseNs.InfrastructureNs
{
    internal enum LoginResult
    {
        Ok = 0,
        MissingMainServerInput = 1,
        TmsConnectFailed = 10,
        RbsConnectFailed = 11,
        NoUserInfo = 12,
        ServerLicenseExpired = 13,
        ServerIsInPassiveMode = 14,
        Client10LicenseMissing = 15,
        WindowsLicenseMissing = 16,
        LinuxLicenseMissing = 17,
        NoSqlRedirector = 20,
        NoSqlConnection = 21,
        NoSqlMigrations = 22,
        OutOfDateSqlMigrations = 23,
        NoSqlForeignData = 24,
        Exception = 100,
    }
}
