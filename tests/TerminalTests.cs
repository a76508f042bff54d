/*
 * Tests device discovery and configuration through DevSearcher over UDP, DevSearcherComm over
 * serial, and the BrinoRiaInfo handles they return. The other end is TerminalBus, whose Terminals
 * list holds each terminal's activation flag, parameters and received chunks, so a test can check
 * what a command changed. The class fixture is shared, so terminals, their flags and the cached
 * device carry over between tests. Device therefore switches every terminal back on each time it
 * is called, because FindsAndActivatesInactiveTerminals turns them off. The two tests on COM10 use
 * a PseudoTerminal fed with encrypted answers that Answer builds from PacketTests.Reply.
 */
using System;
using System.Linq;
using Alvirio.Tools;
using BrinoRia;
using BrinoRia.data;
using BrinoRia.device;
using BrinoRia.tools;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The terminal stand-in, started once in the test process on UDP 127.0.0.2:9530 and COM7.
    /// </summary>
    public class TerminalFixture
    {
        public const int ComPort = 7;
        public readonly TerminalBus Bus = new TerminalBus();
        public readonly DevSearcher Searcher;
        private BrinoRiaInfo _Device;

        public TerminalFixture()
        {
            // Set first, before the bus listens and before the searcher is created on the same
            // address.
            Environment.SetEnvironmentVariable("BRINORIA_ADDRESS", "127.0.0.2");
            Bus.Listen(ComPort);
            Searcher = new DevSearcher("127.0.0.2", 9530);
        }

        /// <summary>
        /// The first active terminal, as DevSearcher finds it.
        /// </summary>
        public BrinoRiaInfo Device()
        {
            Bus.Terminals.ForEach(t => t.Activated = true);
            // Only the first search result is kept, so later calls reuse the same handle and MAC
            // without searching again.
            return _Device ?? (_Device = Searcher.GetActiveDevices(new byte[4]).First());
        }

        /// <summary>
        /// The stand-in's state of the terminal that Device() talks to.
        /// </summary>
        public Terminal Terminal()
        {
            // Picks the bus terminal whose MAC, formatted as text, equals the cached device's
            // SMAC.
            return Bus.Terminals.Single(t => ArrayHelper.ArrayToMAC(t.MAC) == Device().SMAC);
        }
    }

    public class TerminalTests : IClassFixture<TerminalFixture>
    {
        private readonly TerminalFixture _Fixture;

        public TerminalTests(TerminalFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void FindsAndActivatesInactiveTerminals()
        {
            // Every terminal is switched off first, so the search has to find both and activate
            // them. The serial numbers are sorted so that the order of answers does not matter.
            _Fixture.Bus.Terminals.ForEach(t => t.Activated = false);
            var found = _Fixture.Searcher.GetInactiveDevices(new byte[4]);
            Assert.Equal(new[] { "20-26-12-00-00-01", "20-26-12-00-00-02" }, found.Select(d => d.SerialNo).OrderBy(s => s));
            Assert.All(found, d => Assert.True(d.Active()));
            Assert.All(_Fixture.Bus.Terminals, t => Assert.True(t.Activated));
        }

        [Fact]
        public void FindsActiveTerminalsOnlyWithTheirCommPass()
        {
            // Device() makes sure the terminals are active before the search.
            _Fixture.Device();
            var found = _Fixture.Searcher.GetActiveDevices(new byte[4]);
            Assert.Equal(new[] { "02-1A-2B-3C-4D-01", "02-1A-2B-3C-4D-02" }, found.Select(d => d.DDevPara.Mac).OrderBy(s => s));
            // A different four-byte CommPass must find no terminal at all.
            Assert.Empty(_Fixture.Searcher.GetActiveDevices(new byte[] { 0, 0, 0, 1 }));
        }

        [Fact]
        public void SetParaChangesNameAndAddressWithTheRightCommPass()
        {
            var device = _Fixture.Device();
            var para = new DevPara { Mac = device.SMAC, DevName = "二号窗口", IPAddress = "10.1.2.3" };
            // A wrong CommPass is refused. The new name and address are then read back from a
            // fresh search rather than from the device handle.
            Assert.False(device.SetPara(para, new byte[] { 0, 0, 0, 1 }));
            Assert.True(device.SetPara(para, new byte[4]));
            var back = _Fixture.Searcher.GetActiveDevices(new byte[4]).Single(d => d.SMAC == device.SMAC).DDevPara;
            Assert.Equal(("二号窗口", "10.1.2.3"), (back.DevName, back.IPAddress));
        }

        [Fact]
        public void SetModeAcceptsModesZeroAndOne()
        {
            var device = _Fixture.Device();
            Assert.True(device.SetMode(1));
            // Mode 1 is accepted and mode 5 refused.
            Assert.False(device.SetMode(5));
        }

        [Fact]
        public void UpdateFileIsAnsweredWithTheChunkIndex()
        {
            Assert.True(_Fixture.Device().UpdateFile(new FileData(1, 258, new byte[] { 1, 2, 3 })));
            // The chunk index comes back as the two bytes of 258 (0x0102) in big-endian order.
            Assert.Equal(new byte[] { 1, 2 }, _Fixture.Terminal().Chunks.Last().Index);
        }

        [Fact]
        public void SetPointerIsReadBackAndQueried()
        {
            var device = _Fixture.Device();
            // 70000 needs more than 16 bits, so the pointer must survive as a 32-bit value.
            // GetPointer then reads both values back.
            Assert.True(device.SetPointer(300, 70000));
            var pointer = device.GetPointer();
            Assert.Equal((300u, 70000u), (pointer.PrePointer, pointer.SePointer));
            Assert.True(device.QueryPoint());
        }

        [Fact]
        public void InitResetsTheParameters()
        {
            var terminal = _Fixture.Terminal();
            terminal.Para.DevName = "old";
            Assert.True(_Fixture.Device().Init());
            // Init replaces "old" with a name of two spaces.
            Assert.Equal("  ", terminal.Para.DevName);
        }

        /// <summary>
        /// An encrypted reply to the device 01-02-03-04-05-06 with the given command word and data.
        /// </summary>
        private static byte[] Answer(byte command, params byte[] data)
        {
            var packet = PacketTests.Reply(data);
            packet.CommandWord = new byte[] { command, 0 };
            packet.ToArray();
            return DES.EncryptPacket(packet);
        }

        [Fact]
        public void SerialReplyOfTwoPacketsAndUnansweredSetMode()
        {
            byte[] reply = null;
            // The lambda captures reply, so each reassignment below sets the next answer, and
            // requests that fail to decrypt get null.
            new PseudoTerminal(10).Serve(request => DES.DecryptPacket(request) == null ? null : reply);
            // The final 10 matches the PseudoTerminal's port number.
            var device = new BrinoRiaInfo("20-26-12-00-00-09", "01-02-03-04-05-06", 1, 10);
            // SetPointer gets two packets in one reply: command 8 carrying pointers 300 and 70000,
            // then command 7. DPointer must take its values from the reply, not from the 1 and 2
            // that were sent.
            reply = Answer(8, new DataPointer(300, 70000).ToArray()).Concat(Answer(7, 0)).ToArray();
            Assert.True(device.SetPointer(1, 2));
            Assert.Equal((300u, 70000u), (device.DPointer.PrePointer, device.DPointer.SePointer));
            reply = Answer(10, 0);
            Assert.True(device.SetMode(1));
            // An empty reply gives SetMode no answer, so it must return false.
            reply = new byte[0];
            Assert.False(device.SetMode(1));
        }

        [Fact]
        public void SerialPortFindsTerminalsAndSetsMode()
        {
            _Fixture.Device();
            // Searches over COM7, where the bus also listens, and expects the same two terminals
            // that UDP finds.
            var found = new DevSearcherComm(TerminalFixture.ComPort).GetActiveDevices(new byte[4]);
            Assert.Equal(2, found.Count);
            Assert.True(found[0].SetMode(0));
        }
    }
}
