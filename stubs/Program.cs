// Starts the device stand-ins: the terminal bus (UDP 127.0.0.2:9530 and COM<n>) and the card
// reader (COM<m>).
using System;
using System.Threading;

namespace Stubs
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int terminalPort = args.Length > 0 ? int.Parse(args[0]) : 3;
            int readerPort = args.Length > 1 ? int.Parse(args[1]) : 4;
            new TerminalBus().Listen(terminalPort);
            Console.WriteLine("terminal stand-in: udp 127.0.0.2:9530, serial COM{0}", terminalPort);
            new CardReaderStub(Convert.FromHexString("5A3C96E1B247")).Listen(readerPort);
            Console.WriteLine("card reader stand-in: serial COM{0}", readerPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
