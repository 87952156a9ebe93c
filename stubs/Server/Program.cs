// Stand-in for the TalraTec server, which can't be had here: serves every call of the program's
// WebApi client on the given port (default 9081) from data.json beside the exe.
using System;
using System.IO;
using System.Threading;

namespace TalraTec.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9081;
            using (var server = new TalraTecServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), port))
            {
                server.Start();
                Console.WriteLine("TalraTec stand-in server on http://localhost:" + port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
