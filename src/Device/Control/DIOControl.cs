/*
 * Keeps digital I/O state in memory only and sends nothing to a device. DIOControl owns a list of
 * ports, each built with 8 pins. PortControl packs its pins' levels and directions into int
 * bitmasks, where bit i maps to pin i. The single-pin calls and the whole-port calls read and
 * write the same PinControl objects, so the two views always agree. Reset returns every port to
 * all-low inputs.
 */
using BELRENIA.DorteTro.Driver.Protocol.Model;
using System;
using System.Collections.Generic;

namespace BELRENIA.DorteTro.Driver.Device.Control
{
    public class PinControl
    {
        /// <summary>
        /// Left unset, this starts as Low, because Low is the enum's zero value.
        /// </summary>
        public DIOLevel Level;

        /// <summary>
        /// New pins start as inputs, so a fresh port's direction mask reads as 0.
        /// </summary>
        public DIODirection Direction = DIODirection.In;
    }

    public class PortControl
    {
        private List<PinControl> Pins = new List<PinControl>();

        /// <summary>
        /// A pinNumber of zero or less leaves the port empty, so the masks read as 0 and every pin
        /// index throws.
        /// </summary>
        public PortControl(int pinNumber)
        {
            for (int i = 0; i < pinNumber; i++)
            {
                this.Pins.Add(new PinControl());
            }
        }

        /// <summary>
        ///     获取端口的电平状态
        /// </summary>
        /// <returns></returns>
        public int GetValue()
        {
            // Example: on an 8-pin port with pins 1 and 3 High, the result is 0b1010 = 10.
            int value = 0;
            for (int i = 0; i < Pins.Count; i++)
            {
                if (Pins[i].Level == DIOLevel.High)
                {
                    value |= 1 << i;
                }
            }
            return value;
        }

        /// <summary>
        ///     设置端口电平
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(int value)
        {
            for (int i = 0; i < Pins.Count; i++)
            {
                // Bits at or above Pins.Count are ignored. For example, value 5 on 8 pins sets
                // pins 0 and 2 High and the other six Low.
                var j = 1 << i;
                if ((value & j) == j)
                {
                    Pins[i].Level = DIOLevel.High;
                }
                else
                {
                    Pins[i].Level = DIOLevel.Low;
                }
            }
        }

        /// <summary>
        ///     获取单个引脚电平
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public DIOLevel GetPin(int pin)
        {
            // Only the upper bound is checked here; a negative pin reaches the List indexer, which
            // throws ArgumentOutOfRangeException.
            if (pin < Pins.Count)
            {
                return Pins[pin].Level;
            }
            throw new Exception(string.Format("Pin index overflow, input index={0},but max index={1}",
                pin, Pins.Count));
        }

        /// <summary>
        ///     指定引脚输出电平状态
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="level"></param>
        public void SetPin(int pin, DIOLevel level)
        {
            if (pin < Pins.Count)
            {
                Pins[pin].Level = level;
            }
            else
            {
                throw new Exception(string.Format("Pin index overflow, input index={0},but max index={1}",
                    pin, Pins.Count));
            }
        }

        /// <summary>
        ///     设置端口中引脚的方向
        /// </summary>
        /// <param name="dir"></param>
        public void SetDirection(int dir)
        {
            for (int i = 0; i < Pins.Count; i++)
            {
                var j = 1 << i;
                // A set bit means output even though DIODirection.Out has the numeric value 0, so
                // this mask cannot be cast straight to DIODirection values.
                if ((dir & j) == j)
                {
                    Pins[i].Direction = DIODirection.Out;
                }
                else
                {
                    Pins[i].Direction = DIODirection.In;
                }
            }
        }

        /// <summary>
        ///     获取端口中引脚的方向
        /// </summary>
        /// <returns></returns>
        public int GetDirection()
        {
            int dir = 0;
            for (int i = 0; i < Pins.Count; i++)
            {
                // This is the inverse of SetDirection: outputs become set bits, so pin 0 as an
                // output with the rest as inputs reads back as 1.
                if(Pins[i].Direction==DIODirection.Out)
                {
                    dir = dir | (1 << i);
                }
            }
            return dir;
        }

        /// <summary>
        ///     指定引脚输入输出方向
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="dir"></param>
        public void SetPinDirection(int pin, DIODirection dir)
        {
            if (pin < Pins.Count)
            {
                Pins[pin].Direction = dir;
            }
            else
            {
                throw new Exception(string.Format("Pin index overflow, input index={0},but max index={1}",
                    pin, Pins.Count));
            }
        }

        /// <summary>
        ///     获取指定引脚输入输出方向
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public DIODirection GetPinDirection(int pin)
        {
            if (pin < Pins.Count)
            {
                return Pins[pin].Direction;
            }
            throw new Exception(string.Format("Pin index overflow, input index={0},but max index={1}",
                pin, Pins.Count));
        }
    }

    public class DIOControl
    {
        private List<PortControl> Ports = new List<PortControl>();

        public DIOControl(int portNumber)
        {
            // Every port gets 8 pins whatever the device, so mask bits above 0xFF are dropped by
            // SetValue and SetDirection.
            for (int i = 0; i < portNumber; i++)
            {
                // 默认8路端口数，可能会修改
                Ports.Add(new PortControl(8));
            }
        }

        /// <summary>
        ///     重置数字通道
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < Ports.Count; i++)
            {
                // Levels are cleared before directions; both calls change only the in-memory pins.
                Ports[i].SetValue(0);
                Ports[i].SetDirection(0);
            }
        }

        /// <summary>
        ///     获取端口通道实例
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public PortControl this[int index]
        {
            get
            {
                // As with pins, only the upper bound is checked: too-large indices throw a plain
                // Exception, and negative ones throw ArgumentOutOfRangeException from the list.
                if (index < Ports.Count)
                {
                    return Ports[index];
                }
                throw new Exception("port index overflow");
            }
        }
    }
}
