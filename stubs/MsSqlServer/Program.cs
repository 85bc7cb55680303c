// Stand-in for Microsoft SQL Server, for tests and local runs; not a SQL Server.
// Start by hand: dotnet run --project stubs/MsSqlServer -- --port 14330 --data <folder> --login sa --password <password>
namespace MsSqlServer;

static class Program
{
    static int Main(string[] args)
    {
        string? Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
        var (data, login, password) = (Arg("--data"), Arg("--login") ?? "sa", Arg("--password"));
        if (data == null || password == null || !int.TryParse(Arg("--port") ?? "14330", out var port))
        {
            Console.Error.WriteLine("usage: MsSqlServer --port 14330 --data <folder> --login sa --password <password>");
            return 2;
        }
        using var server = StandInServer.Start(data, login, password, port);
        server.Recorded = call => Console.WriteLine("procedure call (recorded, status 0): " + call);
        Console.WriteLine($"Stand-in SQL Server (not a SQL Server) on 127.0.0.1,{server.Port}; databases are the *.db files in {Path.GetFullPath(data)}.");
        Console.WriteLine($"Connect with SQL authentication as {login}, encryption Optional (Encrypt=False). Ctrl+C stops it.");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
        return 0;
    }
}
