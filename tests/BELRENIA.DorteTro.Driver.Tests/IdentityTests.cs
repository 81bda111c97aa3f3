/*
 * Checks that both device classes build their configuration from the board's parameter words and
 * their identity from the USB strings, and report ready once constructed.
 */
using BELRENIA.DorteTro.Driver.Device;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using Xunit;

namespace BELRENIA.DorteTro.Driver.Tests
{
    public class IdentityTests
    {
        [Fact]
        public void DorteTroDeviceReadsConfigAndIdentityFromTheBoard()
        {
            var dev = new DorteTroDevice(Boards.FT8202("SN42"));

            Assert.Equal(DAQModel.FT8202, dev.Model);
            Assert.Equal(2, dev.Config.DIOPortNumber);
            Assert.Equal(2, dev.Config.DACChannels);
            Assert.Equal(DAQResolution.RES16, dev.Config.ADCResolution);
            // The PFI word 0x0101 yields p0.0 and p1.0.
            Assert.Equal(new[] { new DIOPortLine(0, 0), new DIOPortLine(1, 0) }, dev.Config.PFIList);
            Assert.Equal("Brilano", dev.DeviceInfo.manufactor);
            Assert.Equal("FT8202", dev.DeviceInfo.model);
            Assert.Equal("SN42", dev.DeviceInfo.serialNumber);
            Assert.Equal("V1.2", dev.DeviceInfo.version);
            Assert.True(dev.IsDeviceReady);

            var ft = new FT8261Device(Boards.FT8261("SN61"));
            // FT8261 reports a single range, ±10 V, from the same range word.
            Assert.Equal(VoltRange.Plus_Minus_10V, Assert.Single(ft.Config.ADCRanges));
            // The oscillator word 50 (MHz) comes back in Hz.
            Assert.Equal(50000000, ft.Config.OSCFrequency);
            Assert.Equal("FT8261,SN61,V2.0", ft.DeviceInfo.model + "," + ft.DeviceInfo.serialNumber + "," + ft.DeviceInfo.version);
            Assert.True(ft.IsDeviceReady);
        }
    }
}
