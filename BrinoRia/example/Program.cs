// Example: every terminal operation, over UDP and over the serial port. Start the stand-in first (README).
using System;
using System.Text;
using BrinoRia;
using BrinoRia.data;

namespace BrinoRiaExample
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // The COM port number comes from the first argument, or is 3 if there is none.
            // int.Parse throws on an argument that is not a number.
            int comPort = args.Length > 0 ? int.Parse(args[0]) : 3;
            // An address in BRINORIA_ADDRESS takes the place of the broadcast address. The
            // searcher pairs it with port 9530.
            string address = Environment.GetEnvironmentVariable("BRINORIA_ADDRESS") ?? "255.255.255.255";
            // Four bytes, to fill the 4-byte password field of each packet.
            byte[] commPass = new byte[4];
            var searcher = new DevSearcher(address, 9530);

            var inactive = searcher.GetInactiveDevices(commPass);
            Console.WriteLine("Inactive terminals: {0}", inactive.Count);
            foreach (var dev in inactive)
                Console.WriteLine("  {0} serial {1}: Active {2}", dev.SMAC, dev.SerialNo, dev.Active());

            var active = searcher.GetActiveDevices(commPass);
            Console.WriteLine("Active terminals: {0}", active.Count);
            foreach (var dev in active)
                Console.WriteLine("  {0} {1} {2}", dev.SMAC, dev.DDevPara.DevName, dev.DDevPara.IPAddress);
            // Every step below works on active[0], so the run ends here when no terminal answered.
            if (active.Count == 0) return;

            var one = active[0];
            var para = one.DDevPara;
            para.DevName = "一号窗口";
            para.IPAddress = "192.168.1.50";
            Console.WriteLine("SetPara: {0}", one.SetPara(para, commPass));
            // This searches again, so the printed name and IP show whether SetPara reached the
            // terminal.
            foreach (var dev in searcher.GetActiveDevices(commPass))
                Console.WriteLine("  {0} {1} {2}", dev.SMAC, dev.DDevPara.DevName, dev.DDevPara.IPAddress);

            Console.WriteLine("SetMode: {0}", one.SetMode(1));
            Console.WriteLine("UpdateFile: {0}", one.UpdateFile(new FileData(1, 0, Encoding.ASCII.GetBytes("font chunk 0"))));
            Console.WriteLine("SetPointer: {0}", one.SetPointer(100, 250));
            var pointer = one.GetPointer();
            // GetPointer can give null, which is printed as "none".
            Console.WriteLine("GetPointer: {0}", pointer == null ? "none" : pointer.PrePointer + ", " + pointer.SePointer);
            Console.WriteLine("QueryPoint: {0}", one.QueryPoint());
            Console.WriteLine("Init: {0}", one.Init());

            // The same search as above, but over the serial port numbered by comPort.
            var serial = new DevSearcherComm(comPort).GetActiveDevices(commPass);
            Console.WriteLine("Active terminals on COM{0}: {1}", comPort, serial.Count);
            foreach (var dev in serial)
                Console.WriteLine("  {0} {1}", dev.SMAC, dev.DDevPara.DevName);
            // The serial steps only run when at least one terminal answered on that port.
            if (serial.Count > 0)
                Console.WriteLine("SetMode on COM{0}: {1}", comPort, serial[0].SetMode(0));
        }
    }
}
