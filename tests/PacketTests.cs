/*
 * Round-trips the packet layer's pieces: DevPara serialisation, packet encryption with its CRC,
 * splitting a byte stream into packets, the four-byte checksum and the block check, AES on strings
 * and the DataEncry field split. Reply builds a complete packet from a fixed header, MAC, command
 * word and CommPass, and TerminalTests reuses it to build encrypted device answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvirio.Tools;
using BrinoRia.data;
using BrinoRia.tools;
using CardReader;
using Xunit;

namespace Tests
{
    public class PacketTests
    {
        private static readonly byte[] Uplink = { (byte)'H', (byte)'P', (byte)'T', 0xCF, 0xFB, 0xB7, 0xD1, 0xC9, 0xCF, 0xD0, 0xD0 };

        internal static Packets Reply(byte[] data)
        {
            return new Packets
            {
                Header = Uplink,
                MAC = new byte[] { 1, 2, 3, 4, 5, 6 },
                CommandWord = new byte[] { 3, 0 },
                CommPass = new byte[] { 0, 0, 0, 9 },
                Data = data
            };
        }

        [Fact]
        public void DevParaReadsBackFieldsFromMacAndToArray()
        {
            var para = new DevPara { Mac = "0A-0B-0C-0D-0E-0F", DevName = "一号机", Port = 4001, CommPass = 77, WifiPassword = "secret" };
            // The record is the six MAC bytes followed by ToArray's output, so the asserted 375
            // bytes are 6 + 369, and Init has to read the MAC back from the front.
            var data = ArrayHelper.MacToHexArray(para.Mac).Concat(para.ToArray()).ToArray();
            var back = new DevPara();
            back.Init(data);
            Assert.Equal(375, data.Length);
            Assert.Equal(("0A-0B-0C-0D-0E-0F", "一号机", 4001, 77L, "secret"), (back.Mac, back.DevName, back.Port, back.CommPass, back.WifiPassword));
        }

        [Fact]
        public void EncryptedPacketDecryptsWithItsCrc()
        {
            var packet = Reply(new byte[] { 9, 8, 7, 6, 5 });
            // ToArray's result is dropped: it is called only for its effect on the packet. Every
            // EncryptPacket call in these tests is preceded by such a call.
            packet.ToArray();
            var back = DES.DecryptPacket(DES.EncryptPacket(packet));
            Assert.Equal(packet.ToArray(), back.ToArray());
            Assert.True(back.CheckCRC32());
            // Flipping a single bit of the payload must make the CRC check fail.
            back.Data[2] ^= 1;
            Assert.False(back.CheckCRC32());
        }

        [Fact]
        public void PacketManagerSplitsTwoPacketsBehindStrayBytes()
        {
            var first = Reply(new byte[] { 1 });
            var second = Reply(new byte[20]);
            first.ToArray();
            second.ToArray();
            // Three stray bytes lead the buffer, and the last of them equals the header's leading
            // 'H'. The splitter has to skip them and still return both packets in order, which the
            // data lengths 1 and 20 show.
            var buffer = new byte[] { 0x55, 0x00, 0x48 }.Concat(DES.EncryptPacket(first)).Concat(DES.EncryptPacket(second)).ToArray();
            var list = PacketManager.GetPacketListFromArray(new List<byte[]> { buffer });
            Assert.Equal(new[] { 1, 20 }, list.Select(p => p.Data.Length));
        }

        [Fact]
        public void CheckSumIsStm32Crc()
        {
            // Known answer for the input bytes 1 to 6.
            Assert.Equal(new byte[] { 0x5F, 0xF5, 0xC4, 0x45 }, CRC.GetCheckSum(new byte[] { 1, 2, 3, 4, 5, 6 }));
            var block = new Block(1, 1);
            block.Content.AddRange(Enumerable.Range(1, 15).Select(i => (byte)i));
            // The sixteenth byte is the check byte for the fifteen before it, so changing it to
            // 0xBA must fail the check.
            block.Content.Add(0xBB);
            Assert.True(block.CheckSum());
            block.Content[15] = 0xBA;
            Assert.False(block.CheckSum());
        }

        [Fact]
        public void AesMatchesEcbPkcs7()
        {
            // "card 10086" is 10 bytes, padded to one 16-byte block, which gives 32 hex
            // characters; the key is 16 ASCII characters, so this is AES-128.
            Assert.Equal("8F3B5DA050FF06129DC9F43B1C0AEDCB", DES.AesEncrypt("card 10086", "0123456789abcdef"));
            Assert.Equal("card 10086", DES.AesDecrypt("8F3B5DA050FF06129DC9F43B1C0AEDCB", "0123456789abcdef"));
        }

        [Fact]
        public void DataEncrySplitsHeaderLengthDataAndCrc()
        {
            var encry = new DataEncry();
            // Twenty bytes split as 5 header, 2 length, 9 data (values 7 to 15) and 4 CRC, since 5
            // + 2 + 9 + 4 = 20.
            encry.Init(Enumerable.Range(0, 20).Select(i => (byte)i).ToArray());
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4 }, encry.Header);
            Assert.Equal(new byte[] { 5, 6 }, encry.DataLength);
            Assert.Equal(Enumerable.Range(7, 9).Select(i => (byte)i), encry.ConvertData);
            Assert.Equal(new byte[] { 16, 17, 18, 19 }, encry.CRC32);
        }
    }
}
