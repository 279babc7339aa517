// Stand-in for the game's servers (not the real ones): starts the game server (TCP), the raid relay
// (UDP) and the account gateway (HTTP) on this machine and serves until stopped.
// Usage: GameServer [--ip 127.0.0.1] [--tcp 7098] [--udp 7099] [--http 7100] [--version 2.1.3]
using System;
using System.Threading;

public static class GameServerProgram
{
    public static void Main(string[] args)
    {
        GameServer server = new GameServer();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--ip") server.m_strIp = args[i + 1];
            else if (args[i] == "--tcp") server.m_iTcpPort = int.Parse(args[i + 1]);
            else if (args[i] == "--udp") server.m_iUdpPort = int.Parse(args[i + 1]);
            else if (args[i] == "--http") server.m_iHttpPort = int.Parse(args[i + 1]);
            else if (args[i] == "--version") server.m_strVersion = args[i + 1];
        }
        server.start();
        Console.WriteLine("game server stand-in on " + server.m_strIp + ": tcp " + server.m_iTcpPort + ", udp " + server.m_iUdpPort + ", http " + server.m_iHttpPort);
        Thread.Sleep(Timeout.Infinite);
    }
}
