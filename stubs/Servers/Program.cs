// Stand-in for the servers the library talks to (SQL Server over TDS, HTTP services), for tests.
// Usage: dotnet Servers.dll --tds-port N --http-port M [--seed file.sql] [--db path] [--ignore-stdin]
// In the --seed script, {http} stands for the HTTP stand-ins' base address.
// Port 0 picks a free port. Prints "READY tds=<port> http=<port>" once both listen; exits when
// stdin closes (unless --ignore-stdin) or on Ctrl+C / SIGTERM.
using System.Net;
using System.Reflection;
using Servers.Tds;

int tdsPort = 0, httpPort = 0;
string? seed = null, db = null;
bool ignoreStdin = false;
for (int i = 0; i < args.Length; i++)
{
    string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("Missing value after " + args[i]);
    switch (args[i])
    {
        case "--tds-port": tdsPort = int.Parse(Next()); break;
        case "--http-port": httpPort = int.Parse(Next()); break;
        case "--seed": seed = Next(); break;
        case "--db": db = Next(); break;
        case "--ignore-stdin": ignoreStdin = true; break;
        default: Console.Error.WriteLine("Unknown argument " + args[i]); return 2;
    }
}

Store.Path = Path.GetFullPath(db ?? Path.Combine(Path.GetTempPath(), $"servers-{Environment.ProcessId}.db"));
Procs.Discover();
Store.RunScript(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")), "seed.sql");

using var stop = new CancellationTokenSource();
var tds = new TdsServer(tdsPort);
var tdsTask = tds.Run(stop.Token);

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [] });
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, httpPort));
builder.Services.Configure<ConsoleLifetimeOptions>(o => o.SuppressStatusMessages = true);
var app = builder.Build();
// Each HTTP stand-in is one static class in namespace Servers.Http with Map(IEndpointRouteBuilder).
foreach (var t in typeof(Program).Assembly.GetTypes().Where(t => t.Namespace == "Servers.Http").OrderBy(t => t.Name))
    t.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, [typeof(IEndpointRouteBuilder)])?.Invoke(null, [app]);
await app.StartAsync();
// The --seed script may name the HTTP stand-ins' address as {http} (e.g. configuration URLs).
if (seed != null) Store.RunScript(File.ReadAllText(seed).Replace("{http}", app.Urls.First().TrimEnd('/')), seed);

Console.WriteLine($"READY tds={tds.Port} http={new Uri(app.Urls.First()).Port}");
Console.Out.Flush();

if (!ignoreStdin)
    _ = Task.Run(() => { while (Console.In.ReadLine() != null) { } app.Lifetime.StopApplication(); });
await app.WaitForShutdownAsync();
stop.Cancel();
await tdsTask;
if (db == null)
    foreach (var f in new[] { "", "-wal", "-shm" }) try { File.Delete(Store.Path + f); } catch { }
return 0;
