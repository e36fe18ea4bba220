// Starts the stand-in application server: dotnet run --project stubs/AppServer -- PORT [IDLE_SECONDS]
using System;
using System.Threading;
using AppServer;

StandInServer server = new StandInServer(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0, Console.Out);
server.Start();
Console.WriteLine("Stand-in application server on 127.0.0.1:" + server.Port);
Thread.Sleep(Timeout.Infinite);
