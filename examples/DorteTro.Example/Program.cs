using System;
using BELRENIA.DorteTro.Driver;
using BELRENIA.DorteTro.Driver.Device;
using BELRENIA.DorteTro.Driver.Model;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using CyUSB;

namespace DorteTro.Example
{
    /// <summary>
    /// Plugs a simulated FT8202 board into the CyUSB stand-in, then uses the driver as a caller's
    /// program would.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The board: 2 DIO ports, 16-bit ADC at 48 MHz with sync sampling, 50 MHz oscillator.
            ushort[] parameters = new ushort[41];
            parameters[0] = 2;
            parameters[4] = 2;
            parameters[5] = 16;
            parameters[6] = 1000;
            parameters[7] = 10;
            parameters[8] = 4096;
            parameters[10] = 4;
            parameters[12] = 16;
            parameters[14] = 0x7F;
            parameters[15] = 0x0F;
            parameters[16] = 48;
            parameters[26] = 50;
            var board = new CyUSBDevice("Brilano", "FT8202", "EX0001", 0x04B4, 0x1004, parameters, "V1.0");
            // A 1 kHz sine of 2 V peak on AI 0, sampled at 100 kS/s on the ±10 V range.
            board.Board.AnalogInput = (ch, i) => ch == 0 ? (int)(0.2 * 32767 * Math.Sin(2 * Math.PI * i / 100)) : 0;
            USBDeviceList.Plug(board);

            DriverHelper.InitUsbDAQDevices();
            foreach (string id in DriverHelper.GetDeviceIds())
            {
                DAQDevice dev = DriverHelper.GetDevice(id);
                Console.WriteLine("Device {0}, model {1}", id, dev.Model);
                DorteTroDevice daq = DriverHelper.GetDorteTroDev(id);
                Console.WriteLine(daq.DeviceInfo);

                daq.DIOWritePort(0, 0x5A);
                Console.WriteLine("DIO port 0 reads 0x{0:X2}", daq.DIOReadPort(0));

                ACResult ac = daq.MeasureVoltageAC(0, VoltRange.Plus_Minus_10V, 100000, 2400, 10, 20000);
                Console.WriteLine("AI 0: {0:F1} Hz, Rms {1:F3} V, THD {2:F4}", ac.BaseFrequency, ac.Rms, ac.THD);
            }

            var virtualDev = new VirtualDevice();
            virtualDev.DIOWritePort(1, 0xA5);
            Console.WriteLine("Virtual DIO port 1 reads 0x{0:X2}", virtualDev.DIOReadPort(1));
        }
    }
}
