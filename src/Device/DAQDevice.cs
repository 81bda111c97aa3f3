/*
 * Wraps a CyUSB device handle as a DAQ device, reading its serial number, a driver-computed ID and
 * a model parsed from the product string once at construction. GetModel turns product-name
 * prefixes into DAQModel values and is static, so it can be called without an instance.
 */
using System;

using System.Runtime.CompilerServices;
using CyUSB;

namespace BELRENIA.DorteTro.Driver.Device
{
    public class DAQDevice
    {
        public const int SyncSamplePacketLen = 120;
        public const int AsyncSamplePacketLen = 240;
        public const int PacketLen = 512;
        protected DAQModel _model;
        protected string _id;
        protected string _sn;

        protected CyUSBDevice _usbDev;

        public DAQModel Model => _model;

        public string ID => _id;

        public string SN => _sn;

        public CyUSBDevice UsbDev => _usbDev;

        /// <summary>
        /// Leaves every field at its default, so ID, SN and UsbDev are null.
        /// </summary>
        public DAQDevice()
        {
        }

        public DAQDevice(CyUSBDevice usbDev)
        {
            // A null device throws before any field is assigned.
            if (usbDev == null)
            {
                throw new Exception("Invaild Usb Device");
            }

            _sn = usbDev.SerialNumber;
            _id = DriverHelper.GetDeviceId(usbDev);
            _usbDev = usbDev;
            // An unrecognised or empty product string gives DAQModel.Unkouwn.
            _model = GetModel(usbDev.Product);
        }

        /// <summary>
        /// Matching is by prefix, checked in order, so "FT8202A" gives FT8202. Null, empty or
        /// unmatched names return Unkouwn.
        /// </summary>
        public static DAQModel GetModel(string modelStr)
        {
            var model = DAQModel.Unkouwn;
            if (string.IsNullOrEmpty(modelStr))
            {
                return model;
            }

            if (modelStr.StartsWith("FT8202"))
            {
                return DAQModel.FT8202;
            }
            if (modelStr.StartsWith("FT8203"))
            {
                return DAQModel.FT8203;
            }
            if (modelStr.StartsWith("FT8204"))
            {
                return DAQModel.FT8204;
            }
            if (modelStr.StartsWith("FT8205"))
            {
                return DAQModel.FT8205;
            }
            if (modelStr.StartsWith("FT8206"))
            {
                return DAQModel.FT8206;
            }
            if (modelStr.StartsWith("FT8261"))
            {
                return DAQModel.FT8261;
            }
            if (modelStr.StartsWith("FTVirtual"))
            {
                return DAQModel.FTVirtual;
            }
            return model;
        }
    }
}
