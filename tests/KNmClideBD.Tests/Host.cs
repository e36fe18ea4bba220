using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using AppServer;

namespace KNmClideBD.Tests
{
    /// <summary>
    /// The stand-in server on a free loopback port, and a KNmClide pointed at it as the desktop
    /// program does.
    /// </summary>
    sealed class Host : IDisposable
    {
        readonly StallingLog log = new StallingLog();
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

        /// <summary>
        /// The next call named so waits a second on the server, and the client's current channel
        /// waits only a fifth of that for an answer, so the call times out after the server got it.
        /// </summary>
        public void Stall(string call)
        {
            log.StallOn = call + "(";
            object channel = typeof(KNmClide).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Clide);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        sealed class StallingLog : StringWriter
        {
            public volatile string StallOn;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (StallOn != null && value.StartsWith(StallOn))
                {
                    StallOn = null;
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
