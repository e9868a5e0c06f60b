/*
 * Starts one TmServerHost for all tests in the "TmServer" collection, loaded from a seed written
 * to a unique temporary file, and makes its port known to the Tm library before that library is
 * initialised. Connect sets credentials and opens a connection by host "." and the seed's server
 * name. Dispose stops the server, then deletes the seed file.
 */
using Xunit;
using Belbeno.Oik.Tm.Helpers;
using TmServer;

namespace Belbeno.Oik.Tests;

/// <summary>
/// Starts the TM server stand-in on a free loopback port with the tests' own seed, and points the
/// Tm library at it.
/// </summary>
public sealed class TmServerFixture : IDisposable
{
    /// <summary>
    /// Users and their rights, one channel with RTU 2 and its statuses, analogs and accumulators,
    /// and the classes and tech objects the tests read.
    /// </summary>
    private const string Seed = """
        {
          "serverName": "TMS",
          "taskRights": ["set", "ack", "flags"],
          "features": [14],
          "sql": { "user": "oik", "password": "oik", "port": 5432 },
          "users": [
            { "id": 1, "name": "operator", "password": "op", "rights": ["set", "ack", "telecontrol"] },
            { "id": 2, "name": "viewer", "password": "v", "rights": [] },
            { "id": 3, "name": "admin", "password": "adm", "rights": ["set", "ack", "flags", "telecontrol", "admin"] }
          ],
          "channels": [
            { "ch": 1, "name": "ПС Тестовая", "rtus": [
              { "rtu": 2, "name": "КП 2",
                "statuses": [ { "point": 3, "name": "Выключатель В-1", "value": 0, "telecontrol": true,
                                "conditions": [ { "ch": 1, "rtu": 2, "point": 5, "value": 0 } ] },
                              { "point": 5, "name": "Заземляющий нож ЗН-1", "value": 0 } ],
                "analogs": [ { "point": 4, "name": "Ia", "value": 10.5, "unit": "А",
                               "alarms": [ { "id": 1, "name": "Перегрузка", "kind": "max", "threshold": 1000, "importance": 3 } ] },
                             { "point": 6, "name": "Положение РПН", "value": 9, "telecontrol": true, "step": 1,
                               "conditions": [ { "ch": 1, "rtu": 2, "point": 5, "value": 0 } ] } ],
                "accums": [ { "point": 5, "name": "Энергия", "value": 1250, "unit": "кВт·ч" } ] } ] }
          ],
          "statusClasses": [ { "id": 1, "name": "Выключатели" } ],
          "analogClasses": [ { "id": 1, "name": "Токи" } ],
          "techObjects": [ { "scheme": 1, "type": 4, "object": 7, "name": "Ячейка В-1", "properties": { "Напряжение": "10 кВ" } } ]
        }
        """;

    /// <summary>
    /// A GUID in the name keeps concurrent runs from sharing or overwriting one seed file.
    /// </summary>
    private readonly string _seedPath = Path.Combine(Path.GetTempPath(), $"tmserver-seed-{Guid.NewGuid():N}.json");

    public TmServerHost Server { get; }

    public TmServerFixture()
    {
        File.WriteAllText(_seedPath, Seed);
        // Port 0 lets the host pick the port; Server.Port reports the one in use.
        Server = new TmServerHost(TmStore.Load(_seedPath), 0);
        Server.Start();
        // The variable is set before InitNativeLibrary and before any Connect, which is how the
        // chosen port reaches the Tm library.
        Environment.SetEnvironmentVariable("TMSERVER_PORT", Server.Port.ToString());
        Tms.InitNativeLibrary(false, false);
    }

    /// <summary>
    /// A connection as a program opens it: credentials, then Connect to a host and server name.
    /// </summary>
    public int Connect(string user, string password, string application = "Tests")
    {
        Tms.SetUserCredentials(user, password);
        // "TMS" must equal the seed's serverName; the returned int is the connection id that later
        // calls take.
        return Tms.Connect(".", "TMS", application);
    }

    public void Dispose()
    {
        // The server is stopped before its seed file is removed.
        Server.Dispose();
        File.Delete(_seedPath);
    }
}

/// <summary>
/// Classes marked [Collection("TmServer")] share this one fixture instance, and xUnit runs the
/// tests of one collection one after another, not in parallel.
/// </summary>
[CollectionDefinition("TmServer")]
public class TmServerCollection : ICollectionFixture<TmServerFixture>
{
}
