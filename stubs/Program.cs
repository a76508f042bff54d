// Starts the device stand-ins: the terminal bus (UDP 127.0.0.2:9530 and COM<n>).
using System;
using System.Threading;

namespace Stubs
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int terminalPort = args.Length > 0 ? int.Parse(args[0]) : 3;
            new TerminalBus().Listen(terminalPort);
            Console.WriteLine("terminal stand-in: udp 127.0.0.2:9530, serial COM{0}", terminalPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
