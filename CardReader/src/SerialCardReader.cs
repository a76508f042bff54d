/*
 * Drives a card reader on a serial port. Each operation builds a ReaderCommand frame and sends it
 * through CommandSender for the port given at construction. Execute then checks the reply's
 * length, checksum and status. Block reads and writes go through Blocks, which packs key type,
 * 6-byte key, sector, first block and block count ahead of any block data. Beep, WriteCard,
 * ClearCard and EncryptSector turn a nonzero status into false, while ReadSN, ReadSector and
 * ReadEncryptorCard throw CardException through Read. Numbers are stored on the card high byte
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CardReader.Commands;

namespace CardReader
{
    /// <summary>
    /// 串口读卡器：命令经 CommandSender 发往 COM{port}
    /// </summary>
    public class SerialCardReader : ICardReader
    {
        /// <summary>
        /// 平卡（空白卡）密码
        /// </summary>
        public const string BlankPassword = "FFFFFFFFFFFF";

        private readonly int _port;

        static SerialCardReader()
        {
            // Registers the code pages so that WriteCard can get the GB2312 encoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// 根据端口号创建读卡器
        /// </summary>
        public SerialCardReader(int port)
        {
            _port = port;
        }

        public bool IsLittleEndian
        {
            // The host's byte order, which ReadSN uses to turn the reply into a uint.
            get { return BitConverter.IsLittleEndian; }
        }

        /// <summary>
        /// 发送命令并校验应答，应答数据放入 ResponseData，返回应答状态
        /// </summary>
        private byte Execute(ReaderCommand command)
        {
            byte[] reply = CommandSender.GetInstance(_port).Send(command.RequestData);
            if (reply.Length == 0)
                throw new CardException("读卡器无应答");
            // A whole reply is command, status and length bytes, then reply[2] data bytes, then 4
            // checksum bytes, which is 7 + reply[2] in all. For example, reply[2] = 4 needs at
            // least 11 bytes. Any extra bytes are ignored.
            if (reply.Length < 7 || reply.Length < 7 + reply[2])
                throw new CardException("读卡器应答过短");
            int length = 3 + reply[2];
            // The checksum covers the first 3 + reply[2] bytes and must equal the 4 bytes that
            // follow them.
            if (!CRC.GetCheckSum(reply.Take(length).ToArray()).SequenceEqual(reply.Skip(length).Take(4)))
                throw new CardException("读卡器应答校验错误");
            command.ResponseData = reply.Skip(3).Take(reply[2]).ToArray();
            // Short data is only rejected on success, since a failing reply may carry no data.
            if (reply[1] == 0 && command.ResponseData.Length < command.ResponseDataLength)
                throw new CardException("读卡器应答过短");
            // The status is returned as is, and the caller decides what a nonzero value means.
            return reply[1];
        }

        /// <summary>
        /// 执行命令，状态非 0 时抛出带该状态的 CardException
        /// </summary>
        private byte[] Read(ReaderCommand command)
        {
            byte status = Execute(command);
            if (status != 0)
                throw new CardException("读卡器返回状态 " + status) { ErrorCode = status };
            return command.ResponseData;
        }

        /// <summary>
        /// 读写块的命令：密码类型、密码、扇区、起始块、块数，写时其后为块数据
        /// </summary>
        private static ReaderCommand Blocks(byte code, PaswwordType type, string password, int sectorIndex, int firstBlock, int count, byte[] content)
        {
            var data = new List<byte> { (byte)type };
            // Convert.FromHexString throws on a key of odd length or with non-hex characters.
            // Twelve hex digits give the 6 key bytes the frame needs, so the header is 10 bytes
            // before any block data.
            data.AddRange(Convert.FromHexString(password));
            data.AddRange(new[] { (byte)sectorIndex, (byte)firstBlock, (byte)count });
            data.AddRange(content);
            // Reads expect 16 bytes per block, for example count 2 expects 32, and writes expect
            // no data. The byte casts keep only the low 8 bits of sector, block and count.
            return new ReaderCommand(code, data.ToArray(), code == ReaderCommand.ReadBlocks ? count * 16 : 0);
        }

        /// <summary>
        /// 整数转为 4 字节，高位在前
        /// </summary>
        private static byte[] HighFirst(long value)
        {
            // For example, 10086 (0x2766) gives {0x00, 0x00, 0x27, 0x66}. Bits above the low 32
            // are dropped.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// 15 字节内容加上块自身的校验字节
        /// </summary>
        private static byte[] WithCheckSum(byte[] content)
        {
            // The Block here only holds the bytes so that Block.GetCheckSum can be computed over
            // them. Fifteen content bytes plus that byte make one 16-byte block.
            var block = new Block(0, 0);
            block.Content.AddRange(content);
            block.Content.Add(block.GetCheckSum());
            return block.Content.ToArray();
        }

        public uint ReadSN()
        {
            // The first 4 bytes are high byte first, so they are reversed on little-endian hosts.
            // For example, {0x8A, 0x3F, 0x5C, 0x21} gives 0x8A3F5C21.
            byte[] data = Read(new ReaderCommand(ReaderCommand.ReadSN, new byte[0], 4)).Take(4).ToArray();
            return BitConverter.ToUInt32(IsLittleEndian ? data.Reverse().ToArray() : data, 0);
        }

        public bool Beep(int timers)
        {
            // The time goes out in two bytes, high byte first, and only the low 16 bits of timers
            // are kept. For example, 20 is sent as {0x00, 0x14}.
            return Execute(new ReaderCommand(ReaderCommand.Beep, new[] { (byte)(timers >> 8), (byte)timers }, 0)) == 0;
        }

        public bool WriteCard(string password, CardContent sector, int sectorIndex)
        {
            // The name is 11 GB2312 bytes, cut or zero-padded. With the 4-byte card number, it
            // makes the 15 content bytes of block 0.
            byte[] name = new byte[11];
            byte[] text = Encoding.GetEncoding("GB2312").GetBytes(sector.CardName ?? string.Empty);
            Array.Copy(text, name, Math.Min(text.Length, name.Length));
            var content = new List<byte>();
            content.AddRange(WithCheckSum(HighFirst(sector.CardNo).Concat(name).ToArray()));
            // Cash and subsidy are stored as hundredths rounded by Math.Round, for example 125.5
            // gives 12550 and 30 gives 3000. With 7 zero bytes they make the 15 bytes of block 1.
            content.AddRange(WithCheckSum(HighFirst((long)Math.Round(sector.Cash * 100)).Concat(HighFirst((long)Math.Round(sector.Subsidy * 100))).Concat(new byte[7]).ToArray()));
            // Both blocks go in one write, at blocks 0 and 1 of the sector, with key type Keya.
            return Execute(Blocks(ReaderCommand.WriteBlocks, PaswwordType.Keya, password, sectorIndex, 0, 2, content.ToArray())) == 0;
        }

        public bool ClearCard(string password, int sectorIndex)
        {
            // This writes 48 zero bytes over blocks 0 to 2. Block 3, which EncryptSector writes
            // the keys to, is left as it was.
            return Execute(Blocks(ReaderCommand.WriteBlocks, PaswwordType.Keya, password, sectorIndex, 0, 3, new byte[48])) == 0;
        }

        public Sector ReadSector(string password, int sectorIndex, byte blockCount = 01, bool passwordCard = false)
        {
            var type = passwordCard ? PaswwordType.KeyANon : PaswwordType.Keya;
            byte[] data = Read(Blocks(ReaderCommand.ReadBlocks, type, password, sectorIndex, 0, blockCount, new byte[0]));
            var sector = new Sector(sectorIndex);
            // Block i gets bytes 16*i to 16*i+15 of the reply. Blocks at or past blockCount stay
            // empty.
            for (int i = 0; i < blockCount; i++)
                sector.Content[i].Content.AddRange(data.Skip(16 * i).Take(16));
            return sector;
        }

        public string ReadEncryptorCard()
        {
            byte[] data = Read(Blocks(ReaderCommand.ReadBlocks, PaswwordType.Keya, BlankPassword, 1, 0, 1, new byte[0]));
            // Returns the first 6 bytes of block 0 of sector 1, read with the blank key, as 12
            // uppercase hex digits.
            return Convert.ToHexString(data, 0, 6);
        }

        public bool EncryptSector(PaswwordType passwordType, string oldPassword, string newPassword, int startBlockIndex, int blockCount)
        {
            byte[] key = Convert.FromHexString(newPassword);
            // Sixteen bytes: the new key, four fixed bytes, then the new key again. They are
            // written as block 3 of each sector.
            byte[] trailer = key.Concat(new byte[] { 0xFF, 0x07, 0x80, 0x69 }).Concat(key).ToArray();
            // The loop value is passed as the sector to Blocks, so (2, 2) rewrites sectors 2 and
            // 3.
            for (int sector = startBlockIndex; sector < startBlockIndex + blockCount; sector++)
            {
                // This stops at the first nonzero status, and sectors already rewritten keep the
                // new key.
                if (Execute(Blocks(ReaderCommand.WriteBlocks, passwordType, oldPassword, sector, 3, 1, trailer)) != 0)
                    return false;
            }
            return true;
        }
    }
}
