/*
 * Finds devices on the local network over UDP. It builds a command packet, sends it to a broadcast
 * or given address, collects replies for a fixed polling window and turns them into BrinoRiaInfo
 * records. GetInactiveDevices and GetActiveDevices both run SendMessage, ReceiveMsg,
 * PacketManager.GetPacketListFromArray and AnalyzePackets in that order, so each call blocks for
 * the whole receive window. Organize builds each outgoing packet, sets its CRC and passes it
 * through DES.EncryptPacket. Analyze and AddDevice fill the shared public _DevList instead of
 * returning a list, and one socket is used for both sending and receiving until Dispose releases
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using BrinoRia.command;
using BrinoRia.data;
using BrinoRia.tools;
using BrinoRia.device;
using Alvirio.Tools;

namespace BrinoRia
{
    public class DevSearcher : IDisposable
    {
        /// <summary>
        /// Used both to send and to receive, so replies must come back to the port this socket was
        /// given by its first SendTo; Dispose sets it to null.
        /// </summary>
        private Socket _ServerSocket = null;
        private IPEndPoint _ServerIPEndPoint = null;
        /// <summary>
        /// Default destination port, used only by the parameterless constructor.
        /// </summary>
        private int _Port = 9530;

        /// <summary>
        /// Filled only by Analyze and AddDevice; the Get methods return their own new lists and do
        /// not touch it.
        /// </summary>
        public List<BrinoRiaInfo> _DevList = new List<BrinoRiaInfo>();

        private static DevSearcher instance;
        /// <summary>
        /// Lazily creates one shared searcher using double-checked locking on lockHelper, so
        /// concurrent first calls still create a single instance bound to the default broadcast
        /// endpoint.
        /// </summary>
        public static DevSearcher Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockHelper)
                    {
                        if (instance == null)
                        {
                            instance = new DevSearcher();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Makes Dispose(bool) run its cleanup once, even if both Dispose and the finalizer call
        /// it.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Targets the limited broadcast address on port 9530; the Broadcast socket option is
        /// required for SendTo to that address.
        /// </summary>
        public DevSearcher()
        {
            _ServerIPEndPoint = new IPEndPoint(IPAddress.Broadcast, _Port);

            _ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _ServerSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
        }

        public DevSearcher(string ipAddress, int port)
        {
            // The match is exact text, so any other spelling of the broadcast address goes to the
            // else branch; a null ipAddress throws here.
            if (ipAddress.Equals("255.255.255.255"))
            {
                _ServerIPEndPoint = new IPEndPoint(IPAddress.Broadcast, port);

                _ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _ServerSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            }
            else
            {
                // IPAddress.Parse throws on text that is not an address, and this branch does not
                // set the Broadcast option.
                _ServerIPEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
                _ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }
        }

        public event Action<string> Message;

        /// <summary>
        /// Invokes the handlers on a thread-pool task, so subscribers run off the caller's thread
        /// and exceptions they throw do not reach the caller.
        /// </summary>
        private void OnMessage(string message)
        {
            if (this.Message == null) return;
            // Checks again inside the task because handlers may be removed between scheduling and
            // running.
            Task.Factory.StartNew(() => {
                if (this.Message != null)
                {
                    this.Message(message);
                }
            });
        }

        /// <summary>
        /// The result of SendMessage is not checked, so a failed send still waits through the
        /// receive window and returns an empty list.
        /// </summary>
        public List<BrinoRiaInfo> GetInactiveDevices(Byte[] CommPass)
        {
            SendMessage( Command.GetInactiveDevs,  CommPass);

            // Blocks for up to 200 polling steps, about two seconds when nothing arrives.
            List<byte[]> datas = ReceiveMsg(_ServerSocket);

            List<Packets> devsList = PacketManager.GetPacketListFromArray(datas);

            return AnalyzePackets(devsList, Command.GetInactiveDevs);
        }

        /// <summary>
        /// Same sequence as GetInactiveDevices, but each reply payload is decoded as a full
        /// DevPara.
        /// </summary>
        public List<BrinoRiaInfo> GetActiveDevices(Byte[] CommPass)
        {
            SendMessage(Command.GetActivedDevs, CommPass);

            List<byte[]> datas = ReceiveMsg(_ServerSocket);

            List<Packets> pl = PacketManager.GetPacketListFromArray(datas);

            return AnalyzePackets(pl, Command.GetActivedDevs);
        }
        /// <summary>
        /// 发送报文信息
        /// </summary>
        /// <param name="comm">网卡设备报文指令</param>
        /// <returns>布尔类型（true，false）</returns>
        public bool SendMessage(Command comm, Byte[] CommPass)
        {
            //组装报文内容，（把各种报文解析过程进行函数再封装）
            Byte[] data = Organize(comm, CommPass);

            // After Dispose the socket is null, so this returns false without sending.
            if (_ServerSocket != null && _ServerIPEndPoint != null && data != null)//判断下,socket服务器端不为空,要发送的endponit不为空，内容也正常
            {
                try
                {
                    //try catch下发送信息内容。
                    _ServerSocket.SendTo(data, 0, data.Length, SocketFlags.None, _ServerIPEndPoint);

                    // True means only that SendTo did not throw; it says nothing about whether any
                    // device received the packet.
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            return false;
        }


        #region 对数据报文进行分析和校验,（初步分析类型，进行返回对象）
        /// <summary>
        /// 对接收的数据进行  packets 解析
        /// </summary>
        /// <param name="packets"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        private List<BrinoRiaInfo> AnalyzePackets(List<Packets> packets, Command command)
        {
            //设备列表为用
            List<BrinoRiaInfo> listDevs = new List<BrinoRiaInfo>();

            // Only the two discovery commands produce entries; every other command returns an
            // empty list.
            switch (command)
            {
                //发现指令
                case Command.GetInactiveDevs:
                    foreach (Packets pk in packets)
                    {
                        // Each packet has its own try, so one reply that fails to decode is logged
                        // and skipped while the rest are still returned.
                        try
                        {
                            //目标设备的MAC地址，内容可以为设备的广播地址
                            String mac = ArrayHelper.ArrayToMAC(pk.Data);
                            //发送设备的MAC地址
                            String smac = ArrayHelper.ArrayToMAC(pk.MAC);

                           BrinoRiaInfo DevInfo = new BrinoRiaInfo(mac, smac);
                           listDevs.Add(DevInfo);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("设备反序列化 失败:" + ex.Message);
                        }
                    }
                    break;

                //激活指令
                case Command.ActiveDev:
                    break;
                //查询设备信息指令
                case Command.GetActivedDevs:
                    // Unlike Analyze, this path does not check the payload length and does not
                    // remove duplicate MACs.
                    foreach (Packets pk in packets)
                    {
                        try
                        {
                            //设备初始化
                            DevPara dPara = new DevPara();
                            dPara.Init(pk.Data);

                            //添加设备
                            BrinoRiaInfo DevInfo = new BrinoRiaInfo(dPara);
                            listDevs.Add(DevInfo);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("设备反序列化 失败:" + ex.Message);
                        }

                    }
                    break;
                //初始化设备指令
                case Command.InitDev:
                    break;
                //设置设备参数
                case Command.SetDevPara:
                    break;
                //上传字库
                case Command.UploadFont:
                    break;
            }

            // Never null; empty when no reply arrived or none decoded.
            return listDevs;
        }
        /// <summary>
        /// 接收sclient网卡接收到的信息
        /// </summary>
        /// <param name="sclient"></param>
        private List<Byte[]> ReceiveMsg(Socket sclient)
        {
            // Local addresses are read once per receive so that our own broadcast, echoed back to
            // this socket, can be filtered out.
            String[] localIps = IPManager.GetLocalIpv4();
            List<Byte[]> datas = new List<byte[]>();

            EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);

            // The count drops on every step, including steps that receive data, so a busy network
            // shortens the window instead of lengthening it.
            int loop = 200;
            while (loop > 0)
            {
                try
                {
                //如果有数据可以接收
                if (sclient.Available > 0)
                {
                    // For UDP, Available can cover several queued datagrams, so the buffer may be
                    // larger than the one datagram ReceiveFrom returns; SubByte later trims it to
                    // len.
                    Byte[] arr = new byte[sclient.Available];
                    //接收指定长度的消息，并返回接收到的源地址对象
                    int len = sclient.ReceiveFrom(arr, ref endPoint);
                    if (len > 0)
                    {
                        String ip = endPoint.ToString().Split(new char[] { ':' })[0];
                        // Replies from any of this machine's own IPv4 addresses are dropped.
                        if (localIps != null && localIps.Contains(ip))
                        {
                            continue;
                        }
                        // The continue skips the sleep so the next queued datagram is read at
                        // once.
                        datas.Add(ArrayHelper.SubByte(arr, 0, len));
                        continue;
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    // Runs even on continue or after an exception, so the loop always ends after
                    // 200 steps.
                    loop--;
                }
            }
            return datas;
        }

        /// <summary>
        /// 把接收的数据拆分为packets列表
        /// </summary>
        /// <param name="packetList"></param>
        /// <param name="data"></param>
        private void ArrayToPacketList(List<Packets> packetList, Byte[] data)
        {
            //第一个包头位置
            int first = PacketManager.FirstHeaderOf(data);
            // Bytes before the first header are ignored, and a buffer with no header adds nothing.
            if (first == -1)
            {
                Console.WriteLine("\r\n----------------------接收的数据包错误:找不到第一个包头位置！---------------------");
                return;
            }

            int length = data.Length;
            // Starts the next search past the 11-byte header, so the same header is not found
            // again at offset zero.
            Byte[] rest = ArrayHelper.SubByte(data, first + 11, length - first - 11);
            // The result is relative to rest. Example: first = 0 and second = 39 give a second
            // header at 0 + 11 + 39 = 50 in data.
            int second = PacketManager.FirstHeaderOf(rest);
            if (second == -1)
            {
                //只有一个包
                Byte[] arr = ArrayHelper.SubByte(data, first, length - first);
                // A packet that fails to decrypt is dropped silently, while one that fails its CRC
                // check is logged.
                Packets pk = DES.DecryptPacket(arr);
                if (pk == null)
                {
                    return;
                }
                if (pk.CheckCRC32())
                {
                    packetList.Add(pk);
                }
                else
                {
                    Console.WriteLine("\r\n----------------------校验不通过!-------------------------");
                }
            }
            else
            {
                //第二个包头在data中的位置
                int next = first + 11 + second;
                // With first = 0 and next = 50, bytes 0 to 49 form one packet.
                Byte[] arr = ArrayHelper.SubByte(data, first, next - first);
                Packets pk = DES.DecryptPacket(arr);
                if (pk != null && pk.CheckCRC32())
                {
                    packetList.Add(pk);
                }
                else
                {
                    Console.WriteLine("\r\n----------------------校验不通过!-------------------------");
                }

                // Recursion continues on the bytes from the next header on, so each header found
                // adds one recursion level.
                data = ArrayHelper.SubByte(data, next, length - next);
                ArrayToPacketList(packetList, data);
            }
        }
        #endregion

        #region 组装报文
        /// <summary>
        /// 报文组装
        /// </summary>
        /// <param name="comm"></param>
        /// <returns></returns>
        private Byte[] Organize(Command comm, Byte[] CommPass)
        {
            //实例化指令集报文
            Packets packets = new Packets();

            //包头
            packets.Header = new Byte[] { 0x48, 0x50,0x54, 0xcf, 0xfb, 0XB7, 0xD1, 0xCF, 0XC2, 0xD0, 0xD0 };
            //目标设备的MAC
            packets.MAC = new Byte[] { 0, 0, 0, 0, 0, 0 };
            //密码
                 packets.CommPass = CommPass;

            //指令对包
            switch (comm)
            {
                //发现指令
                case Command.GetInactiveDevs:
                    // Discovery and query send no payload; their command words differ only in the
                    // first byte.
                    packets.CommandWord = new Byte[] { 0X1,0X0 };
                    packets.Data = null;
                    break;
                //激活指令
                case Command.ActiveDev:
                    // Activation, init, parameter and font commands set only the command word and
                    // leave Data as Packets creates it.
                    packets.CommandWord = new Byte[] { 0x02, 0x00 };
                    break;
                //查询设备信息指令
                case Command.GetActivedDevs:
                    packets.CommandWord = new Byte[]{ 0x3, 0x0 };
                    packets.Data = null;
                    break;
                //初始化设备指令
                case Command.InitDev:
                    packets.CommandWord = new Byte[] { 0x04, 0x00 };
                    break;
                //设置设备指令
                case Command.SetDevPara:
                    packets.CommandWord = new Byte[] { 0x05, 0x00 };
                    break;
                //上传字库
                case Command.UploadFont:
                    packets.CommandWord = new Byte[] { 0x06, 0x00 };
                    break;
                // An unlisted command leaves CommandWord unset but is still checksummed and
                // encrypted.
                default:
                    break;
            }

            // Must come after every field is set, because the CRC covers the assembled packet.
            packets.CRC32 = packets.GetCRC32();

            // Returns the encrypted bytes that SendMessage sends unchanged.
            return DES.EncryptPacket(packets);
        }
        #endregion

        #region 对发送返回的数据进行处理
        /// <summary>
        /// 解析报文对象
        /// </summary>
        /// <param name="packet"></param>
        private void Analyze(Packets packet)
        {
            // The command comes from the reply's own command word, not from what was sent, and
            // values outside the enum match no case.
            Command command = (Command)ArrayHelper.bytesToInt(packet.CommandWord);

            switch (command)
            {
                case Command.GetInactiveDevs:
                    {
                        //目标设备的MAC地址，内容可以为设备的广播地址
                        String mac = ArrayHelper.ArrayToMAC(packet.Data);
                        //发送设备的MAC地址
                        String smac = ArrayHelper.ArrayToMAC(packet.MAC);

                        BrinoRiaInfo DevInfo = new BrinoRiaInfo(mac, smac);

                        // Added without a duplicate check, so repeated discovery replies give
                        // repeated entries.
                        _DevList.Add(DevInfo);
                        break;
                    }
                //激活指令
                case Command.ActiveDev:
                    break;
                //查询设备信息指令
                case Command.GetActivedDevs:
                    {
                        DevPara tempPara = new DevPara();

                        // The payload must be exactly one serialized DevPara plus 6 bytes; any
                        // other length is logged and the reply ignored.
                        int len = tempPara.ToArray().Length + 6;
                        if (packet.Data.Length != len)
                        {
                            Console.WriteLine("接收到的数据长度不对！无法初始化!");
                            break;
                        }

                        tempPara.Init(packet.Data);

                        // AddDevice drops the reply if its MAC is already listed.
                        AddDevice(tempPara);
                        break;
                    }
                //初始化设备指令
                case Command.InitDev:
                    break;
                //设置设备参数
                case Command.SetDevPara:
                    break;
                //上传字库
                case Command.UploadFont:
                    break;
            }
        }

        /// <summary>
        /// Linear scan, so each add costs one comparison per listed device.
        /// </summary>
        private void AddDevice(DevPara dPara)
        {
            bool isNew = true;
            foreach (BrinoRiaInfo dev in _DevList)
            {
                // Compares the reply's Mac with the sender MAC stored as SMAC, so a device already
                // listed by discovery is not added again.
                if (dPara.Mac.Equals(dev.SMAC))//检查是否有重复的mac地址
                {
                    isNew = false;
                    break;
                }
            }
            if (isNew)
            {
                BrinoRiaInfo dev = new BrinoRiaInfo(dPara);
                _DevList.Add(dev);
            }
        }

        #endregion

        // Implement IDisposable.
        public void Dispose()
        {
            // Suppressing finalization stops the finalizer from repeating cleanup that has already
            // run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both disposing values do the same work, so the socket is closed even when the finalizer
        /// runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_ServerSocket != null)
                {
                    // A UDP socket only counts as connected after Connect, which nothing shown
                    // here calls, so this normally goes straight to Close.
                    if (_ServerSocket.Connected)
                    {
                        _ServerSocket.Disconnect(false);
                    }
                    _ServerSocket.Close();
                    _ServerSocket.Dispose();
                    _ServerSocket = null;
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~DevSearcher()
        {
            Dispose(false);
        }

        /// <summary>
        /// Static and readonly so every thread locks the same object in Instance.
        /// </summary>
        private static readonly object lockHelper = new object();
    }
}
