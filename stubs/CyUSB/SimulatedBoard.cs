// Stand-in for the data-acquisition board behind CyUSB's endpoints: it answers the drivers' frame
// protocol (six 0xFF, type, function, code, channel, 2-byte length, payload, 4-byte sum) from
// plain state that a test or the example can set and read. It is not the board's firmware.
using System;
using System.Collections.Generic;
using System.Text;

namespace CyUSB
{
    /// <summary>
    /// Answers command frames from the OUT endpoint and supplies frames to the IN endpoint, both
    /// under a lock on the board. Write stores each command's 4-byte value under its function, code
    /// and channel, acts on the few commands it models, and queues one reply frame; a type-1 DAC
    /// frame with code 0xFF instead appends its payload to that channel's wave. Read hands out
    /// queued replies first and then, while streaming, builds sample frames from AnalogInput,
    /// taking enabled channels in turn, with per-channel sample counters that each start resets. A
    /// read fails when fewer whole 512-byte frames are ready than were asked for.
    /// </summary>
    public class SimulatedBoard
    {
        private const byte System = 0, DIO = 1, DAC = 2, ADC = 3, Counter = 4;
        private const int FrameLength = 512, PayloadSize = 480;

        private readonly USBDevice device;
        private readonly ushort[] parameters;
        private readonly string version;
        private readonly Dictionary<int, int> registers = new Dictionary<int, int>();
        private readonly Dictionary<int, int> portLevels = new Dictionary<int, int>();
        private readonly Dictionary<int, int> counts = new Dictionary<int, int>();
        private readonly Dictionary<int, List<byte>> waves = new Dictionary<int, List<byte>>();
        private readonly HashSet<int> started = new HashSet<int>();
        private readonly Queue<byte[]> replies = new Queue<byte[]>();
        private readonly Dictionary<int, int> sampleIndex = new Dictionary<int, int>();

        private bool streaming;
        private List<int> streamChannels;
        private long pointsLeft;
        private int streamCursor;

        /// <summary>Analog input: (channel, sampleIndex) gives the raw signed ADC code.</summary>
        public Func<int, int, int> AnalogInput { get; set; }

        internal SimulatedBoard(USBDevice device, ushort[] parameters, string version)
        {
            this.device = device;
            this.parameters = parameters;
            this.version = version;
        }

        private bool IsFT8261 { get { return device.Product != null && device.Product.StartsWith("FT8261"); } }

        /// <summary>The last 4-byte value told for (function type, function code, channel), or null.</summary>
        public int? Register(byte funcType, byte funcCode, byte channel)
        {
            int value;
            return registers.TryGetValue(Key(funcType, funcCode, channel), out value) ? value : (int?)null;
        }

        public byte[] Wave(int channel)
        {
            List<byte> wave;
            return waves.TryGetValue(channel, out wave) ? wave.ToArray() : new byte[0];
        }

        public bool IsStarted(int channel)
        {
            return started.Contains(channel);
        }

        public int PortLevel(int port)
        {
            int level;
            return portLevels.TryGetValue(port, out level) ? level : 0;
        }

        /// <summary>What the board sees on a DIO port from outside.</summary>
        public void SetPortLevel(int port, int level)
        {
            portLevels[port] = level;
        }

        public void SetCount(int channel, int count)
        {
            counts[channel] = count;
        }

        private static int Key(byte funcType, byte funcCode, byte channel)
        {
            return funcType << 16 | funcCode << 8 | channel;
        }

        internal bool Write(byte[] frame)
        {
            lock (this)
            {
                byte cmdType = frame[6], func = frame[7], code = frame[8], ch = frame[9];
                int length = frame[10] | frame[11] << 8;
                int value = length >= 4 ? BitConverter.ToInt32(frame, 12) : 0;
                byte[] payload = BitConverter.GetBytes(value);

                if (cmdType == 1 && func == DAC && code == 0xFF)
                {
                    if (!waves.ContainsKey(ch))
                    {
                        waves[ch] = new List<byte>();
                    }
                    for (int i = 0; i < length; i++)
                    {
                        waves[ch].Add(frame[12 + i]);
                    }
                    replies.Enqueue(Frame(2, func, code, ch, payload));
                    return true;
                }

                registers[Key(func, code, ch)] = value;
                if (func == System && code == 1)
                {
                    payload = Encoding.ASCII.GetBytes(string.Format("{0},{1},{2},{3}",
                        device.Manufacturer, device.Product, device.SerialNumber, version));
                    if (payload.Length % 2 != 0)
                    {
                        Array.Resize(ref payload, payload.Length + 1);
                    }
                    for (int i = 0; i < payload.Length; i += 2)
                    {
                        byte b = payload[i];
                        payload[i] = payload[i + 1];
                        payload[i + 1] = b;
                    }
                }
                else if (func == System && code == 2)
                {
                    payload = new byte[parameters.Length * 2];
                    Buffer.BlockCopy(parameters, 0, payload, 0, payload.Length);
                }
                else if (func == DIO && code == 2)
                {
                    portLevels[ch] = value;
                }
                else if (func == DIO && code == 3)
                {
                    payload = BitConverter.GetBytes(PortLevel(ch));
                }
                else if (func == DIO && code == 5)
                {
                    int line = (value >> 8) & 0xFF;
                    int level = PortLevel(ch) & ~(1 << line);
                    portLevels[ch] = level | (value & 1) << line;
                }
                else if (func == Counter && code == 4)
                {
                    int count;
                    counts.TryGetValue(ch, out count);
                    payload = BitConverter.GetBytes(count);
                }
                else if (func == DAC && code == 4)
                {
                    if (value == 0)
                    {
                        started.Remove(ch);
                        waves.Remove(ch);
                    }
                    else
                    {
                        started.Add(ch);
                    }
                }
                else if (func == ADC && code == 8)
                {
                    if (value == 0)
                    {
                        streaming = false;
                    }
                    else
                    {
                        StartStreaming();
                    }
                }
                replies.Enqueue(Frame(2, func, code, ch, payload));
                return true;
            }
        }

        internal bool Read(byte[] buf, ref int len)
        {
            lock (this)
            {
                int wanted = len / FrameLength;
                int given = 0;
                while (given < wanted)
                {
                    byte[] frame = replies.Count > 0 ? replies.Dequeue() : NextSampleFrame();
                    if (frame == null)
                    {
                        break;
                    }
                    Buffer.BlockCopy(frame, 0, buf, given * FrameLength, FrameLength);
                    given++;
                }
                len = given * FrameLength;
                return given == wanted;
            }
        }

        private void StartStreaming()
        {
            streamChannels = new List<int>();
            for (int c = 0; c < 16; c++)
            {
                bool enabled = IsFT8261 ? Register(ADC, 7, (byte)c) == 1 : ((Register(ADC, 7, 0) ?? 0) >> c & 1) == 1;
                if (enabled)
                {
                    streamChannels.Add(c);
                }
            }
            sampleIndex.Clear();
            streamCursor = 0;
            pointsLeft = -1;
            if (Register(ADC, 3, 0) == 1)
            {
                pointsLeft = 0;
                foreach (int c in streamChannels)
                {
                    pointsLeft += Register(ADC, 6, IsFT8261 ? (byte)c : (byte)0) ?? 0;
                }
            }
            streaming = streamChannels.Count > 0;
        }

        /// <summary>
        /// One full 480-byte sample frame, or null when not streaming or a finite capture has
        /// ended; the last frame of a finite capture is filled by continuing the input.
        /// </summary>
        private byte[] NextSampleFrame()
        {
            if (!streaming || pointsLeft == 0)
            {
                return null;
            }
            bool sync = IsFT8261 || (parameters[15] & 0x08) != 0;
            int width = sync ? 4 : parameters[12] / 8;
            byte[] payload = new byte[PayloadSize];
            for (int pos = 0; pos + width <= PayloadSize; pos += width)
            {
                int ch = streamChannels[streamCursor];
                streamCursor = (streamCursor + 1) % streamChannels.Count;
                int index;
                sampleIndex.TryGetValue(ch, out index);
                sampleIndex[ch] = index + 1;
                int code = AnalogInput == null ? 0 : AnalogInput(ch, index);
                byte[] bytes = BitConverter.GetBytes(code);
                if (sync)
                {
                    payload[pos] = (byte)ch;
                    Buffer.BlockCopy(bytes, 0, payload, pos + 1, 3);
                }
                else
                {
                    Buffer.BlockCopy(bytes, 0, payload, pos, width);
                }
                if (pointsLeft > 0)
                {
                    pointsLeft--;
                }
            }
            return Frame(1, ADC, 0, 0, payload);
        }

        private static byte[] Frame(byte cmdType, byte func, byte code, byte ch, byte[] payload)
        {
            byte[] frame = new byte[FrameLength];
            for (int i = 0; i < 6; i++)
            {
                frame[i] = 0xFF;
            }
            frame[6] = cmdType;
            frame[7] = func;
            frame[8] = code;
            frame[9] = ch;
            frame[10] = (byte)payload.Length;
            frame[11] = (byte)(payload.Length >> 8);
            Buffer.BlockCopy(payload, 0, frame, 12, payload.Length);
            int sum = 0;
            for (int i = 6; i < 12 + payload.Length; i++)
            {
                sum += frame[i];
            }
            Buffer.BlockCopy(BitConverter.GetBytes(sum), 0, frame, 12 + payload.Length, 4);
            return frame;
        }
    }
}
