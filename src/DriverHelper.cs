/*
 * Keeps a static registry of attached CyUSB data-acquisition devices, keyed by a
 * vendor-product-serial string, and tells subscribers when entries come and go. InitUsbDAQDevices
 * must run first. It builds the USB device list, registers each device already present through
 * AddDAQDevice, and then hooks the attach and remove events so later changes take the same add and
 * remove paths. AddDAQDevice wraps a device through CreateDevice only when its manufacturer and
 * model match, stores it, and raises DeviceUpdateEvent with isAdd true; removal raises it with
 * false. The query methods read the dictionary and return new lists, so callers cannot change the
 * registry through them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Contexts;
using CyUSB;

namespace BELRENIA.DorteTro.Driver
{
    public static class DriverHelper
    {

        /// <summary>
        /// Source of the attach and remove events; null until InitUsbDAQDevices runs, and replaced
        /// on each later call.
        /// </summary>
        private static USBDeviceList Devices = null;
        /// <summary>
        /// 初始化USB信息
        /// </summary>
        public static void InitUsbDAQDevices()
        {
            try
            {
                // Constructing the list enumerates devices already attached; the existing
                // dictionary is cleared and the previous list released, so a repeated init
                // starts from the current set.
                Devices?.Dispose();
                Devices = new USBDeviceList(CyConst.DEVICES_CYUSB);
                DevicesDict.Clear();
                foreach (USBDevice dev in Devices)
                {
                    // Devices that report no product or manufacturer string are not registered
                    // during the initial scan; the attach handler makes no such check and relies
                    // on CreateDevice alone.
                    if (!string.IsNullOrEmpty(dev.Product) && !string.IsNullOrEmpty(dev.Manufacturer))
                    {
                        // Added as on attach, so a second device with an ID already tracked is
                        // skipped.
                        AddDAQDevice(dev);
                    }
                }
                // Handlers are attached after the initial scan, so devices already present are
                // reported only through the loop above.
                Devices.DeviceAttached += new EventHandler(usbDevices_DeviceAttached);
                Devices.DeviceRemoved += new EventHandler(usbDevices_DeviceRemoved);
            }
            catch (Exception e)
            {
                ValraNia.Log.LogUtils.Error("Initialize DAQ Error", e);
                // The failure is logged and then rethrown wrapped, so the caller of the init
                // method still sees it.
                throw new Exception("Initialize DAQ Error", e);
            }
        }
        private const string Manufacturer = "Brilano";

        /// <summary>
        /// Subscribers get the wrapped device, with true when it was just registered and false when
        /// it was just removed.
        /// </summary>
        public delegate void DeviceUpdate(BELRENIA.DorteTro.Driver.Device.DAQDevice dev, bool isAdd);
        public static event DeviceUpdate DeviceUpdateEvent;
        private static void UpdateDAQDevice(BELRENIA.DorteTro.Driver.Device.DAQDevice dev, bool isAdd)
        {
            // Handlers run synchronously inside AddDAQDevice or RemoveDAQDevice, after the
            // dictionary has already been updated, so a handler that queries the registry sees the
            // new state.
            DeviceUpdateEvent?.Invoke(dev, isAdd);
        }

        private static void usbDevices_DeviceAttached(object sender, EventArgs e)
        {
            try
            {
                if (e != null)
                {
                    var dev = (e as USBEventArgs).Device;
                    if (dev != null)
                    {
                        // CreateDevice still filters by manufacturer and model here, so foreign
                        // devices attach without any entry or event.
                        AddDAQDevice(dev);
                    }
                }
            }
            catch (Exception ex)
            {
                ValraNia.Log.LogUtils.Error("New USB Attached Error", ex);
                throw new Exception("New USB Attached Error", ex);
            }
        }

        private static void usbDevices_DeviceRemoved(object sender, EventArgs e)
        {
            try
            {
                if (e != null)
                {
                    var arg = (e as USBEventArgs);
                    // The ID is rebuilt from the event's own fields, so it must format exactly
                    // like GetDeviceId(USBDevice) for the entry to be found; a null argument gives
                    // an empty ID, which no registered device ever has.
                    RemoveDAQDevice(GetDeviceId(arg));
                }
            }
            catch (Exception ex)
            {
                ValraNia.Log.LogUtils.Error("Removed USB Error", ex);
                throw new Exception("Removed USB Error", ex);
            }
        }
        private static void AddDAQDevice(USBDevice dev)
        {
            // Duplicate IDs are ignored: the first device registered under an ID stays, and no
            // event is raised for the second.
            string id = GetDeviceId(dev);
            if (!DevicesDict.ContainsKey(id))
            {
                Device.DAQDevice device = CreateDevice(dev);
                if (device != null)
                {
                    // Keyed by device.ID rather than the id computed above, so the duplicate check
                    // holds only while the two agree.
                    DevicesDict.Add(device.ID, device);
                    UpdateDAQDevice(device, true);
                }
            }

        }
        private static void RemoveDAQDevice(string id)
        {
            if (DevicesDict.ContainsKey(id))
            {
                // Fetched before removal so subscribers still receive the same instance that was
                // registered.
                BELRENIA.DorteTro.Driver.Device.DAQDevice dev = DevicesDict[id];
                DevicesDict.Remove(id);
                UpdateDAQDevice(dev, false);
            }
        }
        /// <summary>
        /// Returns null for other manufacturers or an unknown model; FT8261 gets its own type and
        /// every other known model becomes a DorteTroDevice.
        /// </summary>
        private static Device.DAQDevice CreateDevice(USBDevice dev)
        {
            if (dev != null)
            {
                if (dev.Manufacturer == Manufacturer)
                {
                    if (Device.DAQDevice.GetModel(dev.Product) == Device.DAQModel.Unkouwn)
                    {
                        return null;
                    }
                    Device.DAQDevice device = null;
                    if (Device.DAQDevice.GetModel(dev.Product) == Device.DAQModel.FT8261)
                    {
                        // Both wrapper constructors take a CyUSBDevice, so the cast throws
                        // InvalidCastException for any other USBDevice subtype; in the attach
                        // handler that exception is logged and rethrown.
                        device = new Device.FT8261Device((CyUSBDevice)dev);
                    }
                    else
                    {
                        device = new Device.DorteTroDevice((CyUSBDevice)dev);
                    }
                    return device;
                }
            }
            return null;
        }

        public static string GetDeviceId(USBDevice dev)
        {
            if (dev == null)
            {
                return "";
            }
            // For example, VendorID 1204, ProductID 241 and serial A1 give "1204-241-A1"; a null
            // device gives an empty string.
            return string.Format("{0}-{1}-{2}", dev.VendorID, dev.ProductID, dev.SerialNumber);
        }

        private static string GetDeviceId(USBEventArgs dev)
        {
            if (dev == null)
            {
                return "";
            }
            // Must mirror the format above exactly; the event arguments carry the serial as
            // SerialNum.
            return string.Format("{0}-{1}-{2}", dev.VendorID, dev.ProductID, dev.SerialNum);
        }

        /// <summary>
        /// Written by the init method and by the attach and remove handlers, and read by every
        /// getter; it is created once here and cleared only by InitUsbDAQDevices.
        /// </summary>
        private static Dictionary<string, Device.DAQDevice> DevicesDict = new Dictionary<string, BELRENIA.DorteTro.Driver.Device.DAQDevice>();

        public static List<String> GetDeviceIds()
        {
            List<string> keys = new List<string>();
            if (DevicesDict != null)
            {
                keys.AddRange(DevicesDict.Keys);
            }
            return keys;
        }
        /// <summary>
        /// Compares each device's Model and returns an empty list when nothing matches.
        /// </summary>
        public static List<String> GetDeviceIds(Device.DAQModel model)
        {
            List<string> keys = new List<string>();
            if (DevicesDict != null)
            {
                foreach (String key in DevicesDict.Keys)
                {
                    if (DevicesDict[key].Model == model)
                    {
                        keys.Add(key);
                    }
                    
                }
                
            }
            return keys;
        }
        /// <summary>
        /// Returns null for an ID that is not registered; a null id makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static Device.DAQDevice GetDevice(String id)
        {
            Device.DAQDevice dev = null;
            if (DevicesDict != null && DevicesDict.ContainsKey(id))
            {
                dev = DevicesDict[id];
            }
            return dev;
        }
        public static List<Device.DAQDevice> GetDevices()
        {
            List<Device.DAQDevice> daqs = new List<BELRENIA.DorteTro.Driver.Device.DAQDevice>();
            if (DevicesDict != null)
            {
                daqs.AddRange(DevicesDict.Values);
            }
            return daqs;
        }
        public static List<Device.DAQDevice> GetDevices(Device.DAQModel model)
        {
            List<Device.DAQDevice> daqs = new List<BELRENIA.DorteTro.Driver.Device.DAQDevice>();
            if (DevicesDict != null)
            {
                foreach (String key in DevicesDict.Keys)
                {
                    if (DevicesDict[key].Model == model)
                    {
                        daqs.Add(DevicesDict[key]);
                    }

                }

            }
            return daqs;
        }

        public static Device.DorteTroDevice GetDorteTroDev(String id)
        {
            if (DevicesDict != null && DevicesDict.ContainsKey(id))
            {
                // Relies on enum order: every model up to FT8206 is treated as a DorteTroDevice.
                if (DevicesDict[id].Model <= Device.DAQModel.FT8206)
                {
                    return (Device.DorteTroDevice)DevicesDict[id];
                }
            }
            return null;

        }
        /// <summary>
        /// Returns null when the ID is missing or names a device of another model, so the cast only
        /// runs on a matching entry.
        /// </summary>
        public static Device.FT8261Device GetFT8261Dev(String id)
        {
            if (DevicesDict != null && DevicesDict.ContainsKey(id))
            {
                if (DevicesDict[id].Model == Device.DAQModel.FT8261)
                {
                    return (Device.FT8261Device)DevicesDict[id];
                }
            }
            return null;
        }
    }
}
