using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TalraTec.Server;
using TalraTecApi;

namespace TalraTec.Tests
{
    /// <summary>
    /// The stand-in server with its own data file, hosted once on a free port; WebApi points at it.
    /// </summary>
    public static class TestServer
    {
        private static readonly Lazy<string> _url = new Lazy<string>(() =>
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new TalraTecServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), port).Start();
            return "http://localhost:" + port;
        });

        public static string Start()
        {
            WebApi.URL = _url.Value;
            return _url.Value;
        }
    }
}
