// Stand-in for the canteen terminals: one bus with two terminals that answer the library's
// requests over UDP (127.0.0.2:9530) and over a pseudo-terminal linked as COM<n>.
// Each reply is computed from the request and the terminal's own state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Alvirio.Tools;
using BrinoRia.command;
using BrinoRia.data;
using BrinoRia.tools;
using BrinoRia.Tools;

namespace Stubs
{
    /// <summary>
    /// 一台终端的状态
    /// </summary>
    public class Terminal
    {
        public byte[] MAC;
        public byte[] SerialNo;
        public bool Activated;
        public DevPara Para;
        public DataPointer Pointer = new DataPointer();
        public byte Mode;
        public List<FileData> Chunks = new List<FileData>();

        public Terminal(byte[] mac, byte[] serialNo)
        {
            MAC = mac;
            SerialNo = serialNo;
            Para = new DevPara { Mac = ArrayHelper.ArrayToMAC(mac) };
        }

        /// <summary>
        /// 通讯密码是否与本机相符
        /// </summary>
        private bool PassOk(Packets request)
        {
            return ArrayHelper.ISEquals(request.CommPass, ArrayHelper.IntToBytes(Para.CommPass));
        }

        /// <summary>
        /// 本机对请求的应答数据，不应答时为 null
        /// </summary>
        public byte[] Answer(Packets request)
        {
            byte[] data = request.Data;
            switch ((Command)ArrayHelper.bytesToInt(request.CommandWord))
            {
                case Command.GetInactiveDevs:
                    return Activated ? null : SerialNo;
                case Command.ActiveDev:
                    if (!ArrayHelper.ISEquals(Encryption.EncryConverse(data), SerialNo)) return new byte[] { 1 };
                    Activated = true;
                    return new byte[] { 0 };
                case Command.GetActivedDevs:
                    return Activated && PassOk(request) ? ArrayHelper.AddBytes(MAC, Para.ToArray()) : null;
                case Command.InitDev:
                    Para = new DevPara { Mac = Para.Mac };
                    return new byte[] { 0 };
                case Command.SetDevPara:
                    if (!PassOk(request) || data == null || data.Length != Para.ToArray().Length) return new byte[] { 1 };
                    Para.Init(ArrayHelper.AddBytes(MAC, data));
                    return new byte[] { 0 };
                case Command.UploadFont:
                    var chunk = new FileData(data[0], ArrayHelper.ArrayToInt(ArrayHelper.SubByte(data, 1, 2)), ArrayHelper.SubByte(data, 5, data.Length - 5));
                    Chunks.Add(chunk);
                    return chunk.Index;
                case Command.SetPointer:
                    Pointer.Init(data);
                    return new byte[] { 0 };
                case Command.GetPointer:
                    return Pointer.ToArray();
                case Command.QueryPointer:
                    return new byte[] { (byte)(Pointer.PrePointer <= Pointer.SePointer ? 0 : 1) };
                case Command.SelectMode:
                    Mode = data[0];
                    return new byte[] { (byte)(Mode <= 1 ? 0 : 1) };
            }
            return null;
        }
    }

    /// <summary>
    /// 两台终端所在的总线
    /// </summary>
    public class TerminalBus
    {
        /// <summary>
        /// 上行报头（PacketManager.FirstHeaderOf 所找的报头）
        /// </summary>
        private static readonly byte[] Uplink = { (byte)'H', (byte)'P', (byte)'T', 0xCF, 0xFB, 0xB7, 0xD1, 0xC9, 0xCF, 0xD0, 0xD0 };

        public readonly List<Terminal> Terminals = new List<Terminal>
        {
            new Terminal(new byte[] { 0x02, 0x1A, 0x2B, 0x3C, 0x4D, 0x01 }, new byte[] { 0x20, 0x26, 0x12, 0x00, 0x00, 0x01 }),
            new Terminal(new byte[] { 0x02, 0x1A, 0x2B, 0x3C, 0x4D, 0x02 }, new byte[] { 0x20, 0x26, 0x12, 0x00, 0x00, 0x02 })
        };

        /// <summary>
        /// 各受访终端的加密应答包；不能解密或校验不过的请求无应答
        /// </summary>
        public List<byte[]> Answer(Packets request)
        {
            var replies = new List<byte[]>();
            if (request == null || !request.CheckCRC32()) return replies;
            bool all = request.MAC.All(b => b == 0);
            lock (Terminals)
            {
                foreach (var terminal in Terminals.Where(t => all || ArrayHelper.ISEquals(t.MAC, request.MAC)))
                {
                    byte[] data;
                    try { data = terminal.Answer(request); }
                    catch (Exception) { data = null; }
                    if (data == null) continue;
                    var reply = new Packets { Header = Uplink, MAC = terminal.MAC, CommandWord = request.CommandWord, CommPass = request.CommPass, Data = data };
                    reply.ToArray();
                    replies.Add(DES.EncryptPacket(reply));
                }
            }
            Console.WriteLine("terminals: command {0} from {1}, {2} answer(s)", ArrayHelper.bytesToInt(request.CommandWord), ArrayHelper.ArrayToMAC(request.MAC), replies.Count);
            return replies;
        }

        /// <summary>
        /// 在 UDP 127.0.0.2:9530 与伪终端 COM{comPort} 上应答
        /// </summary>
        public void Listen(int comPort)
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 9530));
            var thread = new Thread(() =>
            {
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = udp.Receive(ref remote);
                    foreach (var reply in Answer(DES.DecryptPacket(request)))
                        udp.Send(reply, reply.Length, remote);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            new PseudoTerminal(comPort).Serve(buffer =>
            {
                // A request is whole once DES.DecryptPacket finds all the bytes its length names.
                var request = buffer.Length < 19 ? null : DES.DecryptPacket(buffer);
                return request == null ? null : Answer(request).SelectMany(r => r).ToArray();
            });
        }
    }
}
