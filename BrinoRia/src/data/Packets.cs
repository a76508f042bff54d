using System.Collections.Generic;
using Alvirio.Tools;
using BrinoRia.Tools;

namespace BrinoRia.data
{
    /// <summary>
    /// 协议报文：报头 11B，数据长度 2B，MAC 6B，命令字 2B，通讯密码 4B，数据（不定长，可为空），CRC32 4B
    /// </summary>
    public class Packets
    {
        /// <summary>
        /// 报头 11字节
        /// </summary>
        private byte[] _Header;
        public byte[] Header
        {
            get { return _Header; }
            set { _Header = value; }
        }
        /// <summary>
        /// 数据长度 2字节（高位在前）：其后 MAC、命令字、密码、数据与 CRC32 的字节数，由各字段得出
        /// </summary>
        public byte[] DataLength
        {
            get { return ArrayHelper.IntToBytes(16 + (Data == null ? 0 : Data.Length), 2); }
        }
        /// <summary>
        /// 目标或来源设备 MAC 6字节
        /// </summary>
        private byte[] _MAC;
        public byte[] MAC
        {
            get { return _MAC; }
            set { _MAC = value; }
        }
        /// <summary>
        /// 命令字 2字节
        /// </summary>
        private byte[] _CommandWord;
        public byte[] CommandWord
        {
            get { return _CommandWord; }
            set { _CommandWord = value; }
        }
        /// <summary>
        /// 通讯密码 4字节
        /// </summary>
        private byte[] _CommPass;
        public byte[] CommPass
        {
            get { return _CommPass; }
            set { _CommPass = value; }
        }
        /// <summary>
        /// 数据 不定长，可为空
        /// </summary>
        private byte[] _Data;
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
        /// <summary>
        /// 校验值 4字节
        /// </summary>
        private byte[] _CRC32;
        public byte[] CRC32
        {
            get { return _CRC32; }
            set { _CRC32 = value; }
        }

        /// <summary>
        /// 从解密后的报文（含报头）读出各字段
        /// </summary>
        public void Init(byte[] arr)
        {
            int i = 0;
            Header = ArrayHelper.SubByte(arr, i, 11);
            // The 2 length bytes are skipped: DataLength is derived from the fields read here.
            i += 11 + 2;
            MAC = ArrayHelper.SubByte(arr, i, 6);
            i += 6;
            CommandWord = ArrayHelper.SubByte(arr, i, 2);
            i += 2;
            CommPass = ArrayHelper.SubByte(arr, i, 4);
            i += 4;
            int length = arr.Length - 4 - i;
            Data = length > 0 ? ArrayHelper.SubByte(arr, i, length) : null;
            CRC32 = ArrayHelper.SubByte(arr, arr.Length - 4, 4);
        }

        /// <summary>
        /// 报头与 CRC32 之间的字节
        /// </summary>
        private byte[] Body()
        {
            List<byte> list = new List<byte>();
            list.AddRange(DataLength);
            list.AddRange(MAC);
            list.AddRange(CommandWord);
            list.AddRange(CommPass);
            if (Data != null)
            {
                list.AddRange(Data);
            }
            return list.ToArray();
        }

        /// <summary>
        /// 计算报头与 CRC32 之间字节的 CRC32（高位在前）
        /// </summary>
        public byte[] GetCRC32()
        {
            return ArrayHelper.IntToBytes(CRC32Helper.Cal_CRC(CRC32Helper.ByteToUInt32(Body())), 4);
        }

        /// <summary>
        /// CRC32 是否与内容相符
        /// </summary>
        public bool CheckCRC32()
        {
            return ArrayHelper.Compare(GetCRC32(), CRC32);
        }

        /// <summary>
        /// 算出 CRC32 后转为字节数组
        /// </summary>
        public byte[] ToArray()
        {
            CRC32 = GetCRC32();
            return ArrayHelper.AddBytes(ArrayHelper.AddBytes(Header, Body()), CRC32);
        }
    }
}
