/*
 * Drives SerialCardReader over COM8 against CardReaderStub, whose Blocks hold the card's contents
 * and which is built with the system key that ReadEncryptorCard must return. One stub and one
 * reader are shared by every test through the class fixture, so card contents and keys carry over
 * from test to test. Each test works on its own sectors (2, 3, 5 and 6), so none of them reads
 * what another wrote. MissingOrDamagedRepliesThrow instead uses a PseudoTerminal on COM9 whose
 * answers the test chooses itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CardReader;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The card reader stand-in, started once in the test process on COM8.
    /// </summary>
    public class ReaderFixture
    {
        public readonly CardReaderStub Stub = new CardReaderStub(Convert.FromHexString("5A3C96E1B247"));
        public readonly SerialCardReader Reader = new SerialCardReader(8);

        public ReaderFixture()
        {
            // The stub starts listening once, when xUnit builds the fixture for this class.
            Stub.Listen(8);
        }
    }

    public class ReaderTests : IClassFixture<ReaderFixture>
    {
        private const string Blank = SerialCardReader.BlankPassword;
        private readonly CardReaderStub _Stub;
        private readonly SerialCardReader _Reader;

        public ReaderTests(ReaderFixture fixture)
        {
            _Stub = fixture.Stub;
            _Reader = fixture.Reader;
        }

        [Fact]
        public void ReadsTheSerialNumber()
        {
            Assert.Equal(0x8A3F5C21u, _Reader.ReadSN());
        }

        [Fact]
        public void TwoCallersAtOnceEachReadTheSerialNumber()
        {
            // LongRunning gives each call its own thread, so the two ReadSN calls really overlap
            // on the one port, and both must still get the full serial number.
            var serials = Task.WhenAll(Enumerable.Range(0, 2).Select(i => Task.Factory.StartNew(() => _Reader.ReadSN(), TaskCreationOptions.LongRunning))).Result;
            Assert.All(serials, s => Assert.Equal(0x8A3F5C21u, s));
        }

        [Fact]
        public void Beeps()
        {
            Assert.True(_Reader.Beep(20));
        }

        [Fact]
        public void ReadsTheSystemKeyFromTheEncryptorCard()
        {
            Assert.Equal("5A3C96E1B247", _Reader.ReadEncryptorCard());
        }

        [Fact]
        public void EncryptSectorReplacesTheBlankKey()
        {
            // The test expects the new key to open sector 6 as well. On sector 5 the blank key
            // must then be refused for reading, with the stub's WrongKey code, and for writing.
            Assert.True(_Reader.EncryptSector(PaswwordType.Keya, Blank, "0102030405A6", 5, 2));
            Assert.Equal(16, _Reader.ReadSector("0102030405A6", 6).Block1.Content.Count);
            var refused = Assert.Throws<CardException>(() => _Reader.ReadSector(Blank, 5));
            Assert.Equal(CardReaderStub.WrongKey, refused.ErrorCode);
            Assert.False(_Reader.WriteCard(Blank, new CardContent(), 5));
        }

        [Fact]
        public void WrittenCardReadsBackWithItsCheckSums()
        {
            var card = new CardContent { CardNo = 0x01020304, CardName = "张三", Cash = 12.34, Subsidy = 5 };
            Assert.True(_Reader.WriteCard(Blank, card, 2));
            var sector = _Reader.ReadSector(Blank, 2, 2, true);
            Assert.True(sector.CheckSum());
            // Block 1 starts with CardNo 0x01020304 in big-endian order. In block 2, 0x04D2 is
            // 1234 and 0x01F4 is 500, which are Cash 12.34 and Subsidy 5 in hundredths, each after
            // two zero bytes.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xD5, 0xC5, 0xC8, 0xFD, 0 }, sector.Block1.Content.Take(9));
            Assert.Equal(new byte[] { 0, 0, 4, 0xD2, 0, 0, 1, 0xF4, 0 }, sector.Block2.Content.Take(9));
            // The test treats index 9 of the stub's blocks as part of sector 2, so corrupting one
            // byte there must make the checksum fail on the next read.
            _Stub.Blocks[9][5] ^= 0xFF;
            Assert.False(_Reader.ReadSector(Blank, 2, 2).CheckSum());
        }

        [Fact]
        public void ClearCardZeroesThreeBlocks()
        {
            // Fills stub block 12, which the test reads back as part of sector 3, with sevens so
            // that the zeroing can be seen.
            _Stub.Blocks[12] = Enumerable.Repeat((byte)7, 16).ToArray();
            Assert.True(_Reader.ClearCard(Blank, 3));
            Assert.All(_Reader.ReadSector(Blank, 3, 4).Content.Take(3), b => Assert.All(b.Content, x => Assert.Equal(0, x)));
        }

        [Fact]
        public void MissingOrDamagedRepliesThrow()
        {
            // The lambda captures reply, so reassigning it changes what port 9 returns to the next
            // request. Both this 11-byte answer and the empty one must end in CardException.
            byte[] reply = { CardReader.Commands.ReaderCommand.ReadSN, 0, 4, 1, 2, 3, 4, 0, 0, 0, 0 };
            new PseudoTerminal(9).Serve(request => reply);
            var reader = new SerialCardReader(9);
            Assert.Throws<CardException>(() => reader.ReadSN());
            reply = new byte[0];
            Assert.Throws<CardException>(() => reader.ReadSN());
        }
    }
}
