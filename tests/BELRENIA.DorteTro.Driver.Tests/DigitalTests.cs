/*
 * Checks the digital side of the driver against the simulated board: each scenario drives a device
 * object, then reads the board's registers and port levels to see what the driver wrote. The same
 * lambda runs on a DorteTroDevice and on an FT8261Device built from identical parameter words, so
 * a difference between the two classes fails only one pass. VirtualDevice is checked on its own,
 * with no board behind it.
 */
using System;
using BELRENIA.DorteTro.Driver.Device;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using CyUSB;
using Xunit;

namespace BELRENIA.DorteTro.Driver.Tests
{
    /// <summary>
    /// DIO, PFI and counters, each run on a DorteTroDevice and an FT8261Device.
    /// </summary>
    public class DigitalTests
    {
        /// <summary>
        /// Register groups on the simulated board, passed as the first argument of board.Register:
        /// the DIO and PFI checks read group 1, the counter checks group 4.
        /// </summary>
        private const byte DIO = 1, Counter = 4;

        /// <summary>
        /// The device is passed as dynamic so one lambda can call the same-named methods on both
        /// device types; results come back dynamic too, which is why the checks cast them before
        /// comparing.
        /// </summary>
        private static void OnBothBoards(Action<dynamic, SimulatedBoard> check)
        {
            CyUSBDevice a = Boards.FT8202(), b = Boards.FT8261();
            check(new DorteTroDevice(a), a.Board);
            check(new FT8261Device(b), b.Board);
        }

        [Fact]
        public void DigitalIOReachesTheBoardAndReadsItsLevels()
        {
            OnBothBoards((d, board) =>
            {
                d.DIOSetPortDirection(1, 0x0F);
                // Register 1 holds a port's direction mask, addressed by port number; the later
                // checks expect 0 after a write (all out) and 0xFF after a read (all in).
                Assert.Equal(0x0F, board.Register(DIO, 1, 1));
                d.DIOSetPortLineDirection(0, 3, DIODirection.Out);
                Assert.Equal(0x0300, board.Register(DIO, 4, 0));

                d.DIOSetPortValue(1, 0xA5);
                Assert.Equal(0xA5, board.PortLevel(1));
                Assert.Equal(0xA5, (int)d.DIOGetPortValue(1));
                d.DIOSetPortLineValue(0, 2, DIOLevel.High);
                Assert.Equal(0x04, board.PortLevel(0));
                Assert.Equal(DIOLevel.High, (DIOLevel)d.DIOGetPortLineValue(0, 2));

                d.DIOWritePort(0, 0x3C);
                Assert.Equal(0, board.Register(DIO, 1, 0));
                Assert.Equal(0x3C, board.PortLevel(0));
                d.DIOWritePortLine(1, 7, DIOLevel.Low);
                Assert.Equal(0x0700, board.Register(DIO, 4, 1));
                Assert.Equal(0x25, board.PortLevel(1));

                // Levels set on the board side stand for external inputs; the checks below expect
                // each read to switch the port or line to input first.
                board.SetPortLevel(1, 0x81);
                Assert.Equal(0x81, (int)d.DIOReadPort(1));
                Assert.Equal(0xFF, board.Register(DIO, 1, 1));
                Assert.Equal(DIOLevel.High, (DIOLevel)d.DIOReadPortLine(1, 0));
                Assert.Equal(0x0001, board.Register(DIO, 4, 1));
                Assert.Equal(DIOLevel.Low, (DIOLevel)d.DIOReadPortLine(1, 1));
            });
        }

        [Fact]
        public void VirtualDeviceKeepsDigitalState()
        {
            var d = new VirtualDevice();
            d.DIOWritePort(2, 0x5A);
            Assert.Equal(0x5A, d.DIOReadPort(2));
            Assert.Equal(0x5A, d.DIOGetPortValue(2));

            d.DIOWritePortLine(1, 4, DIOLevel.High);
            Assert.Equal(DIOLevel.High, d.DIOGetPortLineValue(1, 4));
            Assert.Equal(0x10, d.DIOGetPortValue(1));
            d.DIOSetPortLineValue(1, 4, DIOLevel.Low);
            d.DIOSetPortValue(3, 0x02);
            Assert.Equal(DIOLevel.High, d.DIOReadPortLine(3, 1));

            d.DIOSetPortDirection(0, 0x0F);
            d.DIOSetPortLineDirection(0, 5, DIODirection.Out);
            d.DIOWritePort(0, 0x77);
            Assert.True(d.Initialize());
            Assert.Equal(0, d.DIOGetPortValue(0));

            Assert.Equal(0u, d.CounterReadEdge(0, CTEdge.RaiseEdge, 1));
            Assert.Empty(d.ADCSampleDatas(0, 100000, 240, VoltRange.Plus_Minus_10V));
            Assert.False(d.ADCSampleStart());

            var ex = Assert.Throws<Exception>(() => d.DIOWritePort(4, 1));
            Assert.Equal("port index overflow", ex.Message);
        }

        [Fact]
        public void PFISendsScaledValuesToThePortLineChannel()
        {
            OnBothBoards((d, board) =>
            {
                d.PFIStartSquare(1, 0, 1000, 0.25);
                // Period and high time are counts of the 50 MHz oscillator: 50 000 000 / 1000 Hz =
                // 50 000 and 0.25 × 50 000 = 12 500. The last argument addresses the line, p1.0 as
                // 0x10 and p0.0 as 0.
                Assert.Equal(50000, board.Register(DIO, 7, 0x10));
                Assert.Equal(12500, board.Register(DIO, 6, 0x10));
                Assert.Equal(1, board.Register(DIO, 8, 0x10));

                d.PFISetFrequency(0, 0, 2000);
                Assert.Equal(25000, board.Register(DIO, 7, 0));
                d.PFISetDutyRate(0, 0, 30);
                Assert.Equal(1500, board.Register(DIO, 6, 0));
                d.PFIStart(0, 0);
                Assert.Equal(1, board.Register(DIO, 8, 0));
                d.PFIStop(0, 0);
                Assert.Equal(0, board.Register(DIO, 8, 0));
                d.PFITriAI(0, 0, CTEdge.FallEdge);
                Assert.Equal(1, board.Register(DIO, 9, 0));
                d.PFITriAO(1, 0, CTEdge.RaiseEdge);
                Assert.Equal(0, board.Register(DIO, 10, 0x10));
            });
        }

        [Fact]
        public void PFIRefusesOtherLinesAndBadDutyRates()
        {
            OnBothBoards((d, board) =>
            {
                // p0.1 is not among the PFI lines, which the parameter word 0x0101 limits to p0.0
                // and p1.0.
                Exception ex = Assert.Throws<Exception>((Action)(() => d.PFIStart(0, 1)));
                Assert.Equal("[Error] P0.1 is not PFI", ex.Message);
                ex = Assert.Throws<Exception>((Action)(() => d.PFIStartSquare(0, 0, 1000, 1.5)));
                Assert.Equal("[Error]PFIStartSquare duty range must in [0,1]", ex.Message);
                // Null means the register was never written, so a refused call must leave the
                // board untouched.
                Assert.Null(board.Register(DIO, 8, 1));
                Assert.Null(board.Register(DIO, 7, 0));
            });
        }

        [Fact]
        public void CountersTurnTheBoardCountIntoEdgesPeriodsAndWidths()
        {
            OnBothBoards((d, board) =>
            {
                board.SetCount(1, 1234);
                Assert.Equal(1234u, (uint)d.CounterReadEdge(1, CTEdge.FallEdge, 1));
                // Register 1 takes the mode (0 edge count, 1 period, 3 negative pulse width in
                // these checks), 2 the edge, 3 the run flag, which is back at 0 after a read, and
                // 5 the period count.
                Assert.Equal(0, board.Register(Counter, 1, 1));
                Assert.Equal(1, board.Register(Counter, 2, 1));
                Assert.Equal(0, board.Register(Counter, 3, 1));

                board.SetCount(0, 5000);
                // The expected values equal count ÷ (50 × period count), 50 being the oscillator
                // MHz: 5000 ÷ (50 × 50) = 2, 500 ÷ (50 × 1) = 10, 5000 ÷ (50 × 100) = 1.
                Assert.Equal(2.0, (double)d.CounterReadPeriod(0, 1, 50u), 9);
                Assert.Equal(1, board.Register(Counter, 1, 0));
                Assert.Equal(50, board.Register(Counter, 5, 0));

                board.SetCount(0, 500);
                Assert.Equal(10.0, (double)d.CounterReadPulseWidth(0, CTMode.NegativePulseWidth, 1), 9);
                Assert.Equal(3, board.Register(Counter, 1, 0));

                d.CounterStart(1, CTMode.Cycle, CTEdge.None, 100u);
                Assert.Equal(1, board.Register(Counter, 3, 1));
                Assert.Equal(100, board.Register(Counter, 5, 1));
                board.SetCount(1, 5000);
                Assert.Equal(1.0, (double)d.CounterRead(1, CTMode.Cycle, 100u), 9);
                d.CounterStop(1);
                Assert.Equal(0, board.Register(Counter, 3, 1));
            });
        }

        [Fact]
        public void CountersRefuseChannelAndPeriodCountOutOfRange()
        {
            OnBothBoards((d, board) =>
            {
                // The limits come from the parameter words: two counters give channels 0 and 1,
                // and the period count cap is 1000.
                Exception ex = Assert.Throws<Exception>(() => d.CounterReadEdge(2, CTEdge.RaiseEdge, 1));
                Assert.Equal("Channel number out of range [0 - 1].", ex.Message);
                ex = Assert.Throws<Exception>(() => d.CounterReadPeriod(0, 1, 1001u));
                Assert.Equal("Period count out of range [0 - 1000].", ex.Message);
                Assert.Null(board.Register(Counter, 3, 0));
            });
        }
    }
}
