/*
 * Exercises device discovery and the logger. USBDeviceList and DriverHelper are static, so each
 * scenario plugs its simulated boards, subscribes to the add and remove event, runs, then
 * unsubscribes and unplugs in a finally block; leftover boards or handlers would leak into the
 * next test, and the assembly runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELRENIA.DorteTro.Driver.Device;
using CyUSB;
using ValraNia.Log;
using Xunit;

namespace BELRENIA.DorteTro.Driver.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Every add or remove event in arrival order; true marks an add.
        /// </summary>
        private readonly List<Tuple<DAQDevice, bool>> updates = new List<Tuple<DAQDevice, bool>>();

        private void OnUpdate(DAQDevice dev, bool isAdd)
        {
            updates.Add(Tuple.Create(dev, isAdd));
        }

        private void WithBoards(Action action, params CyUSBDevice[] boards)
        {
            foreach (CyUSBDevice b in boards)
            {
                // Boards are plugged before the handler is attached, so only events raised by the
                // action itself are recorded.
                USBDeviceList.Plug(b);
            }
            DriverHelper.DeviceUpdateEvent += OnUpdate;
            try
            {
                action();
            }
            finally
            {
                DriverHelper.DeviceUpdateEvent -= OnUpdate;
                foreach (CyUSBDevice b in boards)
                {
                    USBDeviceList.Unplug(b);
                }
            }
        }

        [Fact]
        public void InitFindsOnlyKnownBrilanoBoards()
        {
            var ft8202 = Boards.FT8202("D1");
            var ft8261 = Boards.FT8261("D2");
            // A known model from another maker and a Brilano board with an unknown model: neither
            // may be picked up.
            var other = new CyUSBDevice("Acme", "FT8202", "D3", 1, 2, Boards.Parameters(true), "V1");
            var unknown = new CyUSBDevice("Brilano", "XT9000", "D4", 1, 3, Boards.Parameters(true), "V1");
            WithBoards(() =>
            {
                DriverHelper.InitUsbDAQDevices();

                // IDs are VID-PID-serial with the USB ids in decimal: 0x04B4 is 1204, 0x1004 is
                // 4100 and 0x1005 is 4101.
                string id2 = "1204-4100-D1", id61 = "1204-4101-D2";
                Assert.Equal(new[] { id2, id61 }, DriverHelper.GetDeviceIds());
                Assert.Equal(new[] { id61 }, DriverHelper.GetDeviceIds(DAQModel.FT8261));
                Assert.Equal(2, updates.Count);
                Assert.True(updates.TrueForAll(u => u.Item2));
                Assert.Equal(2, DriverHelper.GetDevices().Count);
                Assert.IsType<FT8261Device>(Assert.Single(DriverHelper.GetDevices(DAQModel.FT8261)));
                Assert.Same(DriverHelper.GetDevice(id2), DriverHelper.GetDorteTroDev(id2));
                Assert.NotNull(DriverHelper.GetFT8261Dev(id61));
                Assert.Null(DriverHelper.GetDorteTroDev(id61));
                Assert.Null(DriverHelper.GetFT8261Dev(id2));
                Assert.Null(DriverHelper.GetDevice("1-2-D3"));
            }, ft8202, ft8261, other, unknown);
        }

        [Fact]
        public void HotPlugAddsAndRemovesBoards()
        {
            var late = Boards.FT8202("H2");
            WithBoards(() =>
            {
                DriverHelper.InitUsbDAQDevices();
                updates.Clear();

                USBDeviceList.Plug(late);
                // Plugging the same board twice must raise only one add, and unplugging twice only
                // one remove.
                USBDeviceList.Plug(late);
                Assert.Equal(2, DriverHelper.GetDeviceIds().Count);
                var added = Assert.Single(updates);
                Assert.True(added.Item2);
                Assert.Equal("1204-4100-H2", added.Item1.ID);

                USBDeviceList.Unplug(late);
                USBDeviceList.Unplug(late);
                Assert.Null(DriverHelper.GetDevice("1204-4100-H2"));
                // The remove event carries the same object the add event handed out.
                Assert.Same(added.Item1, updates[1].Item1);
                Assert.False(updates[1].Item2);
                Assert.Single(DriverHelper.GetDeviceIds());
            }, Boards.FT8261("H1"), Boards.FT8261("H1"));
        }

        [Fact]
        public void GetModelMatchesProductPrefix()
        {
            // Matching is by prefix, so a suffix such as -B is accepted, but a leading character,
            // null or empty gives the Unkouwn value.
            Assert.Equal(DAQModel.FT8205, DAQDevice.GetModel("FT8205-B"));
            Assert.Equal(DAQModel.FT8261, DAQDevice.GetModel("FT8261"));
            Assert.Equal(DAQModel.Unkouwn, DAQDevice.GetModel(null));
            Assert.Equal(DAQModel.Unkouwn, DAQDevice.GetModel(""));
            Assert.Equal(DAQModel.Unkouwn, DAQDevice.GetModel("XFT8202"));
        }

        [Fact]
        public void InitializeResetsBothBoards()
        {
            CyUSBDevice a = Boards.FT8202(), b = Boards.FT8261();
            var dorte = new DorteTroDevice(a);
            var ft8261 = new FT8261Device(b);
            // Port 1 is raised before Initialize so the check can see it brought back to 0.
            a.Board.SetPortLevel(1, 0x3C);
            b.Board.SetPortLevel(1, 0x3C);

            Assert.True(dorte.Initialize());
            Assert.True(ft8261.Initialize());

            foreach (CyUSBDevice usb in new[] { a, b })
            {
                SimulatedBoard board = usb.Board;
                // After Initialize the checks expect the same registers on both boards: counter 1
                // run flag at 0, port 1 all input (0xFF), PFI p1.0 run flag at 0, and the other
                // listed registers at 0.
                Assert.Equal(0, board.Register(3, 8, 0));
                Assert.Equal(0, board.Register(2, 4, 1));
                Assert.Equal(0, board.Register(4, 3, 1));
                Assert.Equal(0, board.Register(1, 2, 1));
                Assert.Equal(0, board.PortLevel(1));
                Assert.Equal(0xff, board.Register(1, 1, 1));
                Assert.Equal(0, board.Register(1, 8, 0x10));
            }
            Assert.True(dorte.IsDeviceReady && ft8261.IsDeviceReady);

            // Different values per device show the timeout goes to that device's own bulk-in
            // endpoint.
            dorte.SetXferTimeout(1234);
            ft8261.SetXferTimeout(4321);
            Assert.Equal(1234u, a.BulkInEndPt.TimeOut);
            Assert.Equal(4321u, b.BulkInEndPt.TimeOut);
        }

        [Fact]
        public void LogWritesDatedFilesByLevel()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Logs\Driver");
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            // A fresh tag per run keeps earlier lines in the same dated files from satisfying or
            // spoiling the checks.
            string tag = Guid.NewGuid().ToString();
            try
            {
                LogUtils.Level = LogUtils.InfoLevel;
                LogUtils.Debug("debug " + tag);
                LogUtils.Info("info " + tag);
                LogUtils.Error("error " + tag, new InvalidOperationException("boom"));

                Assert.Contains("info " + tag, File.ReadAllText(Path.Combine(folder, "Info_" + date + ".log")));
                string debug = Path.Combine(folder, "Debug_" + date + ".log");
                // At Info level a Debug call writes nothing with the tag, whether or not the Debug
                // file exists.
                Assert.False(File.Exists(debug) && File.ReadAllText(debug).Contains(tag));
                string error = File.ReadAllText(Path.Combine(folder, "Error_" + date + ".log"));
                // Error lines wrap the message in brackets and append the exception type and
                // message after =>.
                Assert.Contains("[error " + tag + "] => System.InvalidOperationException: boom", error);

                LogUtils.Level = LogUtils.ErrorLevel;
                LogUtils.Info("quiet " + tag);
                Assert.DoesNotContain("quiet " + tag, File.ReadAllText(Path.Combine(folder, "Info_" + date + ".log")));
            }
            finally
            {
                // Level is static, so it is put back to Debug to keep later tests from inheriting
                // the Error level.
                LogUtils.Level = LogUtils.DebugLevel;
            }
        }
    }
}
