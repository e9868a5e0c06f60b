/*
 * Login outcome codes, grouped by tens: input (1), server connections (10–12), SQL (20–21), and
 * exception (100).
 */
using System;
using System.Windows;

namespace AppBaseNs.InfrastractureNs
{
    internal enum LoginResult
    {
        Ok = 0,
        MissingMainServerInput = 1,
        TmsConnectFailed = 10,
        RbsConnectFailed = 11,
        NoUserInfo = 12,
        NoSqlRedirector = 20,
        NoSqlConnection = 21,
        Exception = 100
    }
}
