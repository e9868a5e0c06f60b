/*
 * Exposes read-only startup values: command-line strings, a home path, P1, P2 and a user id.
 * Whoever holds it must dispose it.
 */
using System;

namespace AppBaseNs.InfrastractureNs
{
    public interface IAppLoadingContext : IDisposable
    {
        string CommandLineStr1 {get;}

        string CommandLineStr2 {get;}

        string HomePath {get;}

        string P1 {get;}

        string P2 {get;}

        int UserId {get;}
    }
}
