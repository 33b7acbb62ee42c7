// Stand-in for the SkyChat server, which cannot be had here: starts it on the port given (6112 by default) and
// sends each line typed at its console to every user in a channel.
using System;
using System.Threading;
using SkyChatServer;

ChatServer server = new ChatServer();
server.Start(args.Length > 0 ? int.Parse(args[0]) : 6112);
Console.WriteLine("SkyChat stand-in server listening on 127.0.0.1:" + server.Port);
string line;
while ((line = Console.ReadLine()) != null)
    server.Broadcast(line);
Thread.Sleep(Timeout.Infinite);
