using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zentato.Update.ControlsLibrary;

namespace Publisher.Tests
{
    /// <summary>
    /// One stand-in server for the whole run, loaded with data.json; ZENTATO_API_URL points the
    /// program at it before DataProvider is first touched. Messages the program shows are kept in
    /// Messages and answered No.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Server = new PublicationsServer.PublicationsServer(FreePort(),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), TestFolders.New());
            Server.Start();
            Environment.SetEnvironmentVariable("ZENTATO_API_URL", Server.Url);
            MessageWindow.Responder = text =>
            {
                lock (Messages) Messages.Add(text);
                return false;
            };
        }

        public static PublicationsServer.PublicationsServer Server { get; private set; }

        public static List<string> Messages { get; } = new List<string>();

        /// <summary>A port that nothing on this machine listens on.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
