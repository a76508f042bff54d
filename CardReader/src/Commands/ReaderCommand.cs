using System.Collections.Generic;

namespace CardReader.Commands
{
    /// <summary>
    /// 读卡器命令：请求帧为 命令码(1) 数据长度(1) 数据 校验码(4)，
    /// 应答帧为 命令码(1) 状态(1, 0 为成功) 数据长度(1) 数据 校验码(4)，校验码为 CRC.GetCheckSum
    /// </summary>
    public class ReaderCommand : ICommand
    {
        /// <summary>
        /// 读序列号，应答 4 字节
        /// </summary>
        public const byte ReadSN = 0x01;
        /// <summary>
        /// 蜂鸣，数据为时间（10ms，2 字节高位在前）
        /// </summary>
        public const byte Beep = 0x02;
        /// <summary>
        /// 读块：密码类型、密码 6 字节、扇区、起始块、块数，应答 块数 x 16 字节
        /// </summary>
        public const byte ReadBlocks = 0x03;
        /// <summary>
        /// 写块：同读块，其后为 块数 x 16 字节
        /// </summary>
        public const byte WriteBlocks = 0x04;

        private readonly byte[] _data;

        /// <summary>
        /// 由命令码、数据与应答数据长度组成命令
        /// </summary>
        public ReaderCommand(byte code, byte[] data, int responseDataLength)
        {
            Code = code;
            _data = data;
            ResponseDataLength = responseDataLength;
            var frame = new List<byte> { code, (byte)data.Length };
            frame.AddRange(data);
            frame.AddRange(CRC.GetCheckSum(frame.ToArray()));
            RequestData = frame.ToArray();
        }

        /// <summary>
        /// 命令码
        /// </summary>
        public byte Code { get; private set; }

        public int RequestDataLength { get { return _data.Length; } }

        public int ResponseDataLength { get; private set; }

        public byte[] RequestData { get; private set; }

        public byte[] ResponseData { get; set; }
    }
}
