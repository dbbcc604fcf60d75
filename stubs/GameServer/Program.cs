// Stand-in for TapMonster's game server: the console start (port from the first argument, optional state file second).
namespace TapMonster.GameServer
{
    public static class Program
    {
        /// <summary>Serves until standard input closes or Ctrl+C.</summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new Server(args.Length > 1 ? args[1] : null) { Log = Console.Out };
            server.Start(port);
            Console.WriteLine($"listening on http://127.0.0.1:{port}/");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.Wait();
            server.Stop();
            return 0;
        }
    }
}
