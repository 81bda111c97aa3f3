// Stand-in for Cypress's CyUSB.dll: only the members the driver calls, plus the calls with which a
// test or the example plays the host's part (plug a simulated board in, pull it out). It is not
// the real library; the board behind the endpoints is in SimulatedBoard.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 0x01;
    }

    public class USBDevice
    {
        public string Product { get; protected set; }
        public string Manufacturer { get; protected set; }
        public string SerialNumber { get; protected set; }
        public ushort VendorID { get; protected set; }
        public ushort ProductID { get; protected set; }
    }

    public class CyUSBDevice : USBDevice
    {
        public CyBulkEndPoint BulkInEndPt { get; private set; }
        public CyBulkEndPoint BulkOutEndPt { get; private set; }

        /// <summary>The simulated board behind the endpoints.</summary>
        public SimulatedBoard Board { get; private set; }

        /// <summary>
        /// A simulated board: parameters are the 41 DAQParameter words, in order.
        /// </summary>
        public CyUSBDevice(string manufacturer, string product, string serialNumber, ushort vendorId, ushort productId,
            ushort[] parameters, string version)
        {
            Manufacturer = manufacturer;
            Product = product;
            SerialNumber = serialNumber;
            VendorID = vendorId;
            ProductID = productId;
            Board = new SimulatedBoard(this, parameters, version);
            BulkInEndPt = new CyBulkEndPoint(Board, true);
            BulkOutEndPt = new CyBulkEndPoint(Board, false);
        }
    }

    public class CyUSBEndPoint
    {
        private readonly SimulatedBoard board;
        private readonly bool isIn;

        public uint TimeOut { get; set; }
        public int XferSize { get; set; }
        public int MaxPktSize { get { return 512; } }

        internal CyUSBEndPoint(SimulatedBoard board, bool isIn)
        {
            this.board = board;
            this.isIn = isIn;
        }

        /// <summary>
        /// OUT: the board takes one frame. IN: the board hands over whole 512-byte frames; false
        /// when it has fewer than len asks for, as a timed-out bulk read.
        /// </summary>
        public bool XferData(ref byte[] buf, ref int len)
        {
            return isIn ? board.Read(buf, ref len) : board.Write(buf);
        }
    }

    public class CyBulkEndPoint : CyUSBEndPoint
    {
        internal CyBulkEndPoint(SimulatedBoard board, bool isIn) : base(board, isIn)
        {
        }
    }

    public class USBEventArgs : EventArgs
    {
        public USBDevice Device;
        public ushort VendorID;
        public ushort ProductID;
        public string SerialNum;
    }

    public class USBDeviceList : IEnumerable, IDisposable
    {
        private static readonly List<USBDevice> plugged = new List<USBDevice>();
        private static readonly List<USBDeviceList> live = new List<USBDeviceList>();

        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;

        public USBDeviceList(byte deviceMask)
        {
            lock (live)
            {
                live.Add(this);
            }
        }

        /// <summary>Releases the list: it raises no more events.</summary>
        public void Dispose()
        {
            lock (live)
            {
                live.Remove(this);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (live)
            {
                return new List<USBDevice>(plugged).GetEnumerator();
            }
        }

        /// <summary>Host side: plugs a board in; every live list raises DeviceAttached.</summary>
        public static void Plug(USBDevice dev)
        {
            lock (live)
            {
                plugged.Add(dev);
            }
            Raise(dev, true);
        }

        /// <summary>Host side: pulls a board out; every live list raises DeviceRemoved.</summary>
        public static void Unplug(USBDevice dev)
        {
            lock (live)
            {
                plugged.Remove(dev);
            }
            Raise(dev, false);
        }

        private static void Raise(USBDevice dev, bool attached)
        {
            USBEventArgs args = new USBEventArgs
            {
                Device = attached ? dev : null,
                VendorID = dev.VendorID,
                ProductID = dev.ProductID,
                SerialNum = dev.SerialNumber
            };
            List<USBDeviceList> lists;
            lock (live)
            {
                lists = new List<USBDeviceList>(live);
            }
            foreach (USBDeviceList list in lists)
            {
                EventHandler handler = attached ? list.DeviceAttached : list.DeviceRemoved;
                handler?.Invoke(list, args);
            }
        }
    }
}
