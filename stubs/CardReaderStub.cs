// Stand-in for the RF card reader with one card in its field, on a pseudo-terminal linked as
// COM<m>. It checks each frame's CRC.GetCheckSum and the key given, and reads and writes the
// card's 16 sectors of 4 blocks for real.
using System;
using System.Linq;
using CardReader;
using CardReader.Commands;

namespace Stubs
{
    /// <summary>
    /// 读卡器替身：帧格式见 ReaderCommand
    /// </summary>
    public class CardReaderStub
    {
        /// <summary>
        /// 状态：校验错误、密码错误、块不在扇区内、未知命令
        /// </summary>
        public const byte BadCheck = 1, WrongKey = 2, OutsideSector = 3, UnknownCommand = 4;

        /// <summary>
        /// 卡序列号
        /// </summary>
        public uint SerialNo = 0x8A3F5C21;
        /// <summary>
        /// 卡的 64 个块（扇区 s 的第 b 块为 Blocks[4 * s + b]）
        /// </summary>
        public readonly byte[][] Blocks = new byte[64][];

        /// <summary>
        /// 平卡：各扇区尾块为 FFFFFFFFFFFF / FF 07 80 69 / FFFFFFFFFFFF，扇区 1 首块前 6 字节为系统密码
        /// </summary>
        public CardReaderStub(byte[] systemKey)
        {
            for (int i = 0; i < 64; i++)
                Blocks[i] = i % 4 == 3 ? Convert.FromHexString("FFFFFFFFFFFFFF078069FFFFFFFFFFFF") : new byte[16];
            Array.Copy(systemKey, Blocks[4], 6);
        }

        /// <summary>
        /// 应答帧：命令码 状态 数据长度 数据 校验码
        /// </summary>
        private static byte[] Reply(byte code, byte status, byte[] data)
        {
            byte[] frame = new byte[] { code, status, (byte)data.Length }.Concat(data).ToArray();
            return frame.Concat(CRC.GetCheckSum(frame)).ToArray();
        }

        /// <summary>
        /// 对收到的字节应答；请求未收全时返回 null
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            if (request.Length < 2 || request.Length < 6 + request[1]) return null;
            byte code = request[0];
            byte[] data = request.Skip(2).Take(request[1]).ToArray();
            if (!CRC.GetCheckSum(request.Take(2 + data.Length).ToArray()).SequenceEqual(request.Skip(2 + data.Length).Take(4)))
                return Reply(code, BadCheck, new byte[0]);
            switch (code)
            {
                case ReaderCommand.ReadSN:
                    return Reply(code, 0, new[] { (byte)(SerialNo >> 24), (byte)(SerialNo >> 16), (byte)(SerialNo >> 8), (byte)SerialNo });
                case ReaderCommand.Beep:
                    Console.WriteLine("reader: beep {0} ms", (data[0] << 8 | data[1]) * 10);
                    return Reply(code, 0, new byte[0]);
                case ReaderCommand.ReadBlocks:
                case ReaderCommand.WriteBlocks:
                    return Reply(code, ReadOrWrite(code, data, out byte[] read), read);
            }
            return Reply(code, UnknownCommand, new byte[0]);
        }

        /// <summary>
        /// 读写块：校验密码类型对应的密码，写入或读出所给的块
        /// </summary>
        private byte ReadOrWrite(byte code, byte[] data, out byte[] read)
        {
            read = new byte[0];
            if (data.Length < 10) return UnknownCommand;
            int sector = data[7], first = data[8], count = data[9];
            if (sector > 15 || first + count > 4 || (code == ReaderCommand.WriteBlocks && data.Length != 10 + 16 * count))
                return OutsideSector;
            byte[] trailer = Blocks[4 * sector + 3];
            var type = (PaswwordType)data[0];
            int keyAt = type == PaswwordType.Keya || type == PaswwordType.KeyANon ? 0 : type == PaswwordType.Keyb || type == PaswwordType.KeybNon ? 10 : -1;
            if (keyAt < 0 || !trailer.Skip(keyAt).Take(6).SequenceEqual(data.Skip(1).Take(6)))
                return WrongKey;
            for (int i = 0; i < count; i++)
            {
                if (code == ReaderCommand.WriteBlocks)
                    Blocks[4 * sector + first + i] = data.Skip(10 + 16 * i).Take(16).ToArray();
                else
                    read = read.Concat(Blocks[4 * sector + first + i]).ToArray();
            }
            return 0;
        }

        /// <summary>
        /// 在伪终端 COM{comPort} 上应答
        /// </summary>
        public void Listen(int comPort)
        {
            new PseudoTerminal(comPort).Serve(Answer);
        }
    }
}
