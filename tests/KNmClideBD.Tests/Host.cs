using System;
using System.IO;
using System.Linq;
using AppServer;

namespace KNmClideBD.Tests
{
    /// <summary>
    /// The stand-in server on a free loopback port, and a KNmClide pointed at it as the desktop
    /// program does.
    /// </summary>
    sealed class Host : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly StandInServer server;
        public readonly KNmClide Clide = new KNmClide();

        public Host(int idleSeconds = 0)
        {
            server = new StandInServer(0, idleSeconds, log);
            server.Start();
            Clide.Set_Appserver("127.0.0.1", server.Port.ToString());
        }

        /// <summary>The server's log: one line per call it received.</summary>
        public string[] Calls => log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("session")).ToArray();

        public void Dispose()
        {
            server.Dispose();
        }
    }
}
