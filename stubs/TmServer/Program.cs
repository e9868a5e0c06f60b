// Stand-in for the TM server: starts the loopback server. Port: argument --port N, else the
// environment variable TMSERVER_PORT, else 17720. Seed: argument --seed PATH, else TMSERVER_SEED,
// else seed.json beside the program. Console commands: "stop <application>" stops a task.

using TmServer;

var port = 17720;
var seedPath = Environment.GetEnvironmentVariable("TMSERVER_SEED") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
if (int.TryParse(Environment.GetEnvironmentVariable("TMSERVER_PORT"), out var envPort)) port = envPort;
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[++i]);
    else if (args[i] == "--seed") seedPath = args[++i];
}

using var host = new TmServerHost(TmStore.Load(seedPath), port);
host.Start();
Console.WriteLine($"TM server stand-in on 127.0.0.1:{host.Port}, seed {seedPath}");

var exit = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    exit.Set();
};
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts is ["stop", var app])
            Console.WriteLine($"stop {app}: {host.StopTask(app)} connection(s)");
    }
}) { IsBackground = true }.Start();
exit.Wait();
