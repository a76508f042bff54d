/*
 * Asks devices on one port for their state and turns the replies into BrinoRiaInfo entries. A
 * request is built as a Packets object with a fixed header, six zero MAC bytes, the caller's
 * password and a command word. A CRC32 is then added and the packet is encrypted with
 * DES.EncryptPacket. It is sent once through the CommandSender fetched for the port in the
 * constructor. The reply is split into packets by PacketManager and parsed one by one, and packets
 * that fail to parse are logged to the console and dropped. Dispose closes that sender.
 */
using CardReader.Commands;
using CardReader;
using BrinoRia.command;
using BrinoRia.data;
using BrinoRia.device;
using BrinoRia.tools;
using Alvirio.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrinoRia
{
    /// <summary>
    /// 设备搜索器操作类(轮询)
    /// </summary>
    public class DevSearcherComm : IDisposable, ICommand
    {
        private static readonly object lockHelper = new object();

        /// <summary>
        /// Fetched once per object from CommandSender.GetInstance(port); every request and the
        /// final Close go through it.
        /// </summary>
        private CommandSender _commandSender;

        public bool IsLittleEndian { get; private set; }

        public int RequestDataLength { get; }

        public int ResponseDataLength { get; }

        public byte[] RequestData { get; }

        public byte[] ResponseData { get; set; }

        /// <summary>
        /// When IsLittleEndian is true, which the constructor always sets, the whole array is
        /// reversed into a new one, e.g. {0x01,0x02,0x03} becomes {0x03,0x02,0x01}; otherwise the
        /// same array is returned.
        /// </summary>
        public byte[] GetResponse(byte[] content)
        {
            if (IsLittleEndian)
            {
                // reverse bytes order.
                content = content.Reverse().ToArray();
            }
            return content;
        }
        /// <summary>
        /// 保存已经探测到的设备列表
        /// </summary>
        public List<BrinoRiaInfo> _DevList = new List<BrinoRiaInfo>();

        /// <summary>
        /// 端口号设置
        /// </summary>
        private int _port = 1;

        /// <summary>
        /// 数据处理时数组初始化大小
        /// </summary>
        public int DataLength { get; private set; } = 1024;


        /// <summary>
        /// 根据端口号 创建对象
        /// </summary>
        /// <param name="port">端口号</param>
        public DevSearcherComm(int port)
        {
            IsLittleEndian = true;
            DataLength = 1024;
            _commandSender = CommandSender.GetInstance(port);
            _port = port;
        }
        /// <summary>
        /// 获取串口下所有活动的设备
        /// </summary>
        /// <param name="CommPass">串口密码要求是6位ASCII码</param> 
        /// <returns>活动的设备列表</returns>
        public List<BrinoRiaInfo> GetActiveDevices(byte[] CommPass)
        {
            // The password bytes are placed into the packet as given, with no length check here.
            byte[] request_data = this.Organize(BrinoRia.command.Command.GetActivedDevs, CommPass);

            var content = new List<byte[]>();
            //接收数据
            content.Add(this._commandSender.Send(request_data));

            // A single reply may hold several packets, and each one that parses becomes one device
            // entry.
            var recv_packets = PacketManager.GetPacketListFromArray(content);

            //　解析接收数据
            return AnalyzePackets(recv_packets, Command.GetActivedDevs);
        }
        /// <summary>
        /// 组织发送的数据
        /// </summary>
        /// <param name="comm">命令字</param>
        /// <param name="CommPass">设备密码</param>
        /// <returns></returns>
        private byte[] Organize(Command comm, byte[] CommPass)
        {
            Packets send = new Packets()
            {
                Header = new byte[] {
                    (byte)'H',
                    (byte)'P',
                    (byte)'T',
                    0xCF,
                    0xFB,
                    0xB7,
                    0xD1,
                    0xCF,
                    0xC2,
                    0xD0,
                    0xD0,
                },
                MAC = new byte[6],
                CommPass = CommPass,
            };

            // Only the two query commands set Data to null explicitly; commands without a case
            // leave CommandWord as the initializer left it.
            switch (comm)
            {
                case Command.GetInactiveDevs:
                    send.CommandWord = new byte[] { 0x01, 0x00 };
                    send.Data = null;
                    break;
                case Command.ActiveDev:
                    send.CommandWord = new byte[] { 0x02, 0x00 };
                    break;
                case Command.GetActivedDevs:
                    send.CommandWord = new byte[] { 0x03, 0x00 };
                    send.Data = null;
                    break;
                case Command.InitDev:
                    send.CommandWord = new byte[] { 0x04, 0x00 };
                    break;
                case Command.SetDevPara:
                    send.CommandWord = new byte[] { 0x05, 0x00 };
                    break;
                case Command.UploadFont:
                    send.CommandWord = new byte[] { 0x06, 0x00 };
                    break;

            }
            // Must stay after the switch, because the CRC covers the command word and data set
            // above; changing a field after this line would leave the CRC stale.
            send.CRC32 = send.GetCRC32();
            return DES.EncryptPacket(send);
        }

        /// <summary>
        /// 解析数据包
        /// </summary>
        /// <param name="packets">原始数据包</param>
        /// <param name="command">命令字</param>
        private List<BrinoRiaInfo> AnalyzePackets(List<Packets> packets, Command command)
        {
            // Any command other than the two handled below yields an empty list.
            List<BrinoRiaInfo> retDevList = new List<BrinoRiaInfo>();
            switch (command)
            {
                case Command.GetInactiveDevs:
                    foreach (var packet in packets)
                    {
                        try
                        {
                            // The TID is formatted from the packet data with the same helper that
                            // formats the MAC.
                            string TID = ArrayHelper.ArrayToMAC(packet.Data);
                            string MAC = ArrayHelper.ArrayToMAC(packet.MAC);
                            var hptdevinfo = new BrinoRiaInfo(TID, MAC, 1, _port);
                            retDevList.Add(hptdevinfo);
                        }
                        catch (Exception exception)
                        {
                            Console.WriteLine("设备反序列化 失败:" + exception.Message);
                        }

                    }
                    break;
                case Command.GetActivedDevs:
                    foreach (var packet in packets)
                    {
                        try
                        {
                            var dPara = new DevPara();
                            dPara.Init(packet.Data);
                            var hptdevinfo = new BrinoRiaInfo(dPara, 1, _port);
                            retDevList.Add(hptdevinfo);
                        }
                        catch (Exception exception)
                        {
                            Console.WriteLine("设备反序列化 失败:" + exception.Message);
                        }
                    }
                    break;
                default:
                    break;
            }
            return retDevList;
        }

        /// <summary>
        /// 解析收到的数据
        /// </summary>
        /// <param name="packet">收到的数据包</param>
        private void Analyze(Packets packet)
        {
            // The command word is turned into an int and cast to Command; values with no matching
            // case fall through to default and are ignored.
            Command command = (Command)ArrayHelper.bytesToInt(packet.CommandWord);
            switch (command)
            {
                case Command.GetInactiveDevs:
                    string TID = ArrayHelper.ArrayToMAC(packet.Data);
                    string MAC = ArrayHelper.ArrayToMAC(packet.MAC);
                    BrinoRiaInfo devInfo = new BrinoRiaInfo(TID, MAC);
                    // Entries added here skip the duplicate-MAC check that AddDevice applies.
                    _DevList.Add(devInfo);

                    break;
                case Command.ActiveDev:
                    break;
                case Command.GetActivedDevs:
                    DevPara dPara = new DevPara();
                    // The expected size is the serialized length of a fresh DevPara plus 6. If the
                    // data has any other length, a message is logged and the list stays unchanged.
                    int len = dPara.ToArray().Length + 6;
                    if (packet.Data.Length != len)
                    {
                        Console.WriteLine("接收到的数据长度不对！无法初始化!");
                        break;
                    }
                    dPara.Init(packet.Data);
                    AddDevice(dPara);
                    break;
                case Command.InitDev:
                    break;
                case Command.SetDevPara:
                    break;
                case Command.UploadFont:
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="dPara"></param>
        private void AddDevice(DevPara dPara)
        {
            // Linear scan comparing the incoming MAC with each stored SMAC; the first match stops
            // the search. The result is that this path adds at most one entry per MAC.
            bool isNew = true;
            foreach (var item in _DevList)
            {
                if (dPara.Mac.Equals(item.SMAC))
                {
                    isNew = false;
                    break;
                }
            }
            if (isNew)
            {
                BrinoRiaInfo devInfo = new BrinoRiaInfo(dPara);
                _DevList.Add(devInfo);
            }
        }
        public void Dispose()
        {
            // Closes the sender fetched in the constructor, so the object should not send after
            // this.
            _commandSender.Close();
        }
    }
}
