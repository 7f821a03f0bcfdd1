// Stand-in for the lecture servers (root login server + lecture server): plain, in memory, 127.0.0.1 only.
using System;
using System.Threading;

namespace LectureServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int rootPort, lecturePort;
            if (args.Length != 2 || !int.TryParse(args[0], out rootPort) || !int.TryParse(args[1], out lecturePort))
            {
                Console.Error.WriteLine("usage: LectureServer.exe ROOTPORT LECTUREPORT");
                return 2;
            }
            StandInServer server = new StandInServer(rootPort, lecturePort);
            Console.WriteLine("LectureServer stand-in: root 127.0.0.1:" + server.RootPort + ", lecture 127.0.0.1:" + server.LecturePort);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
