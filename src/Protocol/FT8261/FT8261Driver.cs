/*
 * Builds and parses the framed bulk-transfer protocol of the FT8261 device over the CyUSB IN and
 * OUT endpoints. Each command from CreateCMD is a 20-byte frame: six 0xFF header bytes, four
 * routing bytes, a 2-byte length, a 4-byte value and a 4-byte additive checksum. Most public
 * setters build such a command, pair it with the echo the device must return, and pass both to
 * ExecuteCmd, ReceiveString or ReceiveInt. Those send on bulk OUT, read one 512-byte reply from
 * bulk IN, check header, echo and checksum, and resend once on failure. Waveforms go out as
 * 512-byte data frames from CreateFrameData, and sampled data comes back as runs of 512-byte
 * frames whose payloads ReceiveSampleData joins. The two endpoints and their timeouts are shared
 * state; several methods lower a timeout for a while and then restore it.
 */
using CyUSB;
using BELRENIA.DorteTro.Driver.Protocol.FT8261.Model;
using BELRENIA.DorteTro.Driver.Protocol.Model;

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BELRENIA.DorteTro.Driver.Protocol.FT8261
{
    /// <summary>
    /// USB2.0 驱动部分
    /// </summary>
    internal class FT8261Driver
    {
        /// <summary>
        /// Marker byte repeated six times at the start of every frame. ReceiveAndVerify also uses
        /// its first occurrence to find where a reply begins.
        /// </summary>
        public const byte HeaderFlag = 0xFF;

        //数据长度
        public const int nHeader = 6;
        /// <summary>
        /// Field widths in bytes after the six-byte header. With the 4-byte value they add up to
        /// nCmdLength, 6+1+1+1+1+2+4+4 = 20.
        /// </summary>
        public const int nCmdType = 1;
        public const int nFuncType = 1;
        public const int nFuncCode = 1;
        public const int nChannel = 1;
        public const int nLength = 2;
        public const int nCheckSum = 4;

        /// <summary>
        /// 命令字节长度
        /// </summary>
        public const int nCmdLength = nHeader + nCmdType + nFuncType + nFuncCode + nChannel + nLength + 4 + nCheckSum;
        /// <summary>
        /// Value written into the length field of every CreateCMD command. CheckSum reads it back,
        /// so it looks for the checksum of a command at 12 + 4 = 16, which is where CreateCMD
        /// writes it.
        /// </summary>
        public const int nDefaultDataLength = 4;
        public const int nConfigLength = 40;

        /// <summary>
        /// Offset of the first payload byte: six header bytes, four routing bytes and two length
        /// bytes, 6 + 4 + 2 = 12.
        /// </summary>
        public const int nDataPos = nHeader + 2 + 2 + 2;//6+6=12

        /// <summary>
        /// 每一帧的总长度
        /// </summary>
        public const int nFrameLength = 512;
        /// <summary>
        /// 每次交换的帧数
        /// </summary>
        public const int nPacketPerXfer = 16;
        /// <summary>
        /// 每帧负载长度
        /// </summary>
        public const int nPayloadSize = 480;

        /// <summary>
        /// Index of the low byte of the 16-bit length field. The high byte is at index 11, and
        /// readers combine them as buf[10] + (buf[11] &lt;&lt; 8).
        /// </summary>
        public const int LengthFieldIndex = 10;

        /// <summary>
        /// 设备类
        /// </summary>
        private CyUSBDevice dev;
        /// <summary>
        /// Bulk Out端点
        /// </summary>
        private CyBulkEndPoint outEndPoint;
        /// <summary>
        /// Bulk In端点
        /// </summary>
        private CyBulkEndPoint inEndPoint;

        /// <summary>
        /// Takes the bulk endpoints from the given device and gives both a 500 ms transfer timeout.
        /// It then stops any running acquisition and drains pending input, so later replies line up
        /// with their commands. A null device throws instead.
        /// </summary>
        public FT8261Driver(CyUSBDevice dev)
        {
            this.dev = dev;

            if (dev != null)
            {
                outEndPoint = dev.BulkOutEndPt;
                inEndPoint = dev.BulkInEndPt;
                inEndPoint.TimeOut = 500;
                outEndPoint.TimeOut = 500;

                // Must run after the endpoints and timeouts are set, because it sends and reads
                // through both and saves and restores their timeouts.
                ADCStopClearBuffer();
            }
            else
            {
                throw new Exception("[Error]DAQ Driver Init Fail! USB Device is Null");
            }
        }

        #region USB 通讯底层
        /// <summary>
        /// 构建发送指令数据
        /// </summary>
        private byte[] CreateCMD(CmdType ct, FuncType ft, byte funcCode, byte ch, int lenght, int value)
        {
            // Builds a fixed 20-byte command. Bytes 0-5 are the header, 6 the command type, 7 the
            // function type, 8 the function code and 9 the channel or port. Bytes 10-11 hold the
            // low two bytes of lenght, 12-15 the four bytes of value, and 16-19 the checksum.
            // Multi-byte fields use BitConverter's byte order, little-endian on x86/x64, which
            // matches how CheckSum decodes the length.
            byte[] buf = new byte[nCmdLength];
            buf[0] = HeaderFlag;
            buf[1] = HeaderFlag;
            buf[2] = HeaderFlag;
            buf[3] = HeaderFlag;
            buf[4] = HeaderFlag;
            buf[5] = HeaderFlag;

            buf[6] = (byte)ct;
            buf[7] = (byte)ft;
            buf[8] = funcCode;
            buf[9] = ch;

            // Only the low 16 bits of lenght are kept, so a length above 65535 loses its upper
            // bits.
            byte[] tmp = BitConverter.GetBytes(lenght);
            buf[10] = tmp[0];
            buf[11] = tmp[1];

            tmp = BitConverter.GetBytes(value);
            buf[12] = tmp[0];
            buf[13] = tmp[1];
            buf[14] = tmp[2];
            buf[15] = tmp[3];

            // The checksum is the int sum of bytes 6 through 15, with the header left out. For
            // example, channel 2, length 4 and value 1 add 2 + 4 + 1 = 7 on top of the type and
            // code bytes. CheckSum recomputes the same range because it finds the checksum at 12 +
            // 4.
            int sum = 0;
            for (int i = 6; i < 16; i++)
            {
                sum += buf[i];
            }
            tmp = BitConverter.GetBytes(sum);
            buf[16] = tmp[0];
            buf[17] = tmp[1];
            buf[18] = tmp[2];
            buf[19] = tmp[3];

            return buf;
        }
        /// <summary>
        /// 发送指令底层方法
        /// </summary>
        private int SendCmd(byte[] cmd)
        {
            // Writes the whole buffer to bulk OUT in one transfer and returns 0 on success. A
            // failed or timed-out transfer throws a timeout exception, and so does a library
            // exception after it is logged, so callers never see a non-zero return.
            if (outEndPoint == null)
            {
                throw new Exception("Please confirm device is connected.");
            }

            int xLen = cmd.Length;
            bool status = false;
            try
            {
                //注意outEndPoint.Timeout设置，如果过短，会导致XferData操作超时
                status = outEndPoint.XferData(ref cmd, ref xLen);
                if (status)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                ValraNia.Log.LogUtils.Error($"[{DriverHelper.GetDeviceId(dev)}]Send data error", ex);
            }

            throw new Exception($"[{DriverHelper.GetDeviceId(dev)}]Send data timeout.");
        }

        private int ReceiveFrame(ref byte[] data, ref int len)
        {
            // Reads up to one 512-byte frame from bulk IN into data. len goes in as the buffer
            // size and comes back as the byte count read. Returns 0 on success or -1001 when the
            // transfer reports failure; library exceptions are wrapped and rethrown.
            if (inEndPoint == null)
            {
                throw new Exception("Please confirm device is connected.");
            }
            try
            {
                // XferSize is set on every call because the multi-packet readers in this class
                // change it to larger sizes.
                inEndPoint.XferSize = nFrameLength;
                if (!inEndPoint.XferData(ref data, ref len))
                {
                    return -1001;
                }

                return 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"[{DriverHelper.GetDeviceId(dev)}]Receive Frame Fail", ex);
            }
        }

        /// <summary>
        /// 接收指定数据的底层方法
        /// </summary>
        private CmdResult ReceiveAndVerify(ExpectEcho echo, out byte[] bytes)
        {
            // Reads one reply frame and checks it against the expected echo. It finds the first
            // 0xFF, needs at least 20 bytes from there, checks all six header bytes, and compares
            // command type, function type and function code; the channel byte is read but not
            // compared. It then runs CheckSum. On success bytes holds the payload and the code is
            // 0. Each failure drains bulk IN through DAQCommunicationFail and returns its error
            // code.
            try
            {
                bytes = new byte[0];
                int xLen = nFrameLength;
                byte[] buf = new byte[nFrameLength];

                ReceiveFrame(ref buf, ref xLen);

                int headerPos = -1;
                for (int i = 0; i < xLen; i++)
                {
                    if (buf[i] == HeaderFlag)
                    {
                        headerPos = i;
                        break;
                    }
                }
                // Example: with 512 bytes read and the first 0xFF at index 500, only 12 bytes
                // remain, fewer than nCmdLength (20), so the reply is rejected.
                if (headerPos == -1 || headerPos > (xLen - nCmdLength))
                {
                    return DAQCommunicationFail(DAQConst.ERROR_NOT_EXPECTED_LENGTH, "No valid data was received.");
                }

                // Copying from headerPos re-bases the frame, so the fixed offsets (6 for command
                // type, 10 for length, 12 for payload) still hold when junk bytes came before the
                // header.
                byte[] validBuf = new byte[xLen - headerPos];
                Array.Copy(buf, headerPos, validBuf, 0, validBuf.Length);

                //校验Header
                int pos = 0;
                for (int j = pos + nHeader; pos < j; pos++)
                {
                    if (validBuf[pos] != HeaderFlag)
                    {
                        return DAQCommunicationFail(DAQConst.ERROR_RECEIVE_HEADER, "Unexpected data header.");
                    }
                }
                //校验命令
                CmdType cmdType = (CmdType)validBuf[pos++];
                FuncType funcType = (FuncType)validBuf[pos++];
                byte funcCode = validBuf[pos++];
                byte port = validBuf[pos++];
                if (cmdType != echo.cmdType || funcType != echo.funcType || funcCode != echo.funcCode)
                {
                    string msg = $"Return:cmdTpye({cmdType}), funcType({funcType}), funcCode({funcCode}); " +
                             $"expected:cmdTpye({echo.cmdType}), funcType({echo.funcType}), funcCode({echo.funcCode});";
                    return DAQCommunicationFail(DAQConst.ERROR_RETURN_INVALID, "Unexpected Echo.\n" + msg);
                }
                //获取长度
                UInt16 len = BitConverter.ToUInt16(validBuf, pos); pos += 2;
                if (CheckSum(validBuf))
                {
                    bytes = new byte[len];
                    Buffer.BlockCopy(validBuf, pos, bytes, 0, len);

                    return new CmdResult(0, "Success");
                }
                else
                {
                    return DAQCommunicationFail(DAQConst.ERROR_RECEIVE_CHECK, "Received data verification error");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Receive And Verify Fail", ex);
            }
        }

        /// <summary>
        /// Shared failure path for reply checks. It drains frames still waiting on bulk IN, so a
        /// resend by the caller is not answered by stale data, then logs the code and message and
        /// returns them as a CmdResult.
        /// </summary>
        private CmdResult DAQCommunicationFail(int result, string msg)
        {
            ClearUsbBuffer();
            ValraNia.Log.LogUtils.Error(string.Format("DAQ Communication Fail, result={0}, msg:\r\n\t====>{1}", result, msg));
            return new CmdResult(result, msg);
        }

        /// <summary>
        /// 执行底层
        /// </summary>
        private int ExecuteCmd(byte[] cmd, ExpectEcho expect)
        {
            // Sends a command and checks its echo, resending once if the first reply fails. A
            // second failure throws with the reply message, which the outer catch wraps again. The
            // payload is discarded. ReceiveAndVerify sets the code to 0 on success, so every
            // setter built on this returns 0 or throws.
            try
            {
                SendCmd(cmd);
                byte[] bytes;
                CmdResult res = ReceiveAndVerify(expect, out bytes);
                if (!res.IsOk)
                {
                    SendCmd(cmd);
                    res = ReceiveAndVerify(expect, out bytes);
                }
                if (!res.IsOk)
                {
                    throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "][Execute Cmd Error]:" + res.Msg);
                }
                return res.Result;
            }
            catch (Exception ex)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Execute Cmd Error", ex);
            }
        }

        /// <summary>
        /// 执行底层
        /// </summary>
        private int ReceiveString(byte[] cmd, ExpectEcho expect, out string str)
        {
            // Follows the same send, check and single-resend sequence as ExecuteCmd, then turns
            // the payload into text.
            try
            {
                SendCmd(cmd);

                byte[] bytes;
                CmdResult res = ReceiveAndVerify(expect, out bytes);
                if (!res.IsOk)
                {
                    SendCmd(cmd);
                    res = ReceiveAndVerify(expect, out bytes);
                }
                if (!res.IsOk)
                {
                    throw new Exception(res.Msg);
                }

                // Swaps each byte pair in place before conversion, so a payload of A B C D becomes
                // B A D C.
                for (int i = 0; i < bytes.Length; i += 2)
                {
                    byte tmp = bytes[i];
                    bytes[i] = bytes[i + 1];
                    bytes[i + 1] = tmp;
                }

                str = ValraNia.DataUtils.DataConvert.Bytes2String(bytes);
                return res.Result;
            }
            catch (Exception ex)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Receive String Error", ex);
            }
        }

        /// <summary>
        /// 执行底层
        /// </summary>
        private int ReceiveInt(byte[] cmd, ExpectEcho expect, out int val)
        {
            // Follows the same sequence as ExecuteCmd, then reads the first four payload bytes as
            // an Int32 in BitConverter's order. A payload shorter than four bytes makes ToInt32
            // throw.
            try
            {
                SendCmd(cmd);

                byte[] bytes;
                CmdResult res = ReceiveAndVerify(expect, out bytes);
                if (!res.IsOk)
                {
                    SendCmd(cmd);
                    res = ReceiveAndVerify(expect, out bytes);
                }
                if (!res.IsOk)
                {
                    throw new Exception(res.Msg);
                }
                val = BitConverter.ToInt32(bytes, 0);
                return res.Result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 构建下发波形数据Buffer
        /// </summary>
        private byte[] CreateFrameData(CmdType ct, FuncType ft, byte fc, byte port, int len, byte[] data)
        {
            // Builds a full 512-byte data frame. Header and routing bytes match CreateCMD, the
            // 16-bit length is at 10-11, and len data bytes start at offset 12. The int sum of
            // bytes 6 through len + 11 is stored at len + 12, and bytes after it stay zero. The
            // checksum needs len + 16 ≤ 512, so len can be at most 496; with the default 400 the
            // checksum sits in bytes 412-415.
            byte[] buf = new byte[nFrameLength];
            buf[0] = HeaderFlag;
            buf[1] = HeaderFlag;
            buf[2] = HeaderFlag;
            buf[3] = HeaderFlag;
            buf[4] = HeaderFlag;
            buf[5] = HeaderFlag;

            buf[6] = (byte)ct;
            buf[7] = (byte)ft;
            buf[8] = fc;
            buf[9] = port;

            byte[] tmp = BitConverter.GetBytes(len);
            buf[10] = tmp[0];
            buf[11] = tmp[1];

            Buffer.BlockCopy(data, 0, buf, 12, len);

            int sum = 0;
            for (int i = 6; i < len + 12; i++)
            {
                sum += buf[i];
            }
            tmp = BitConverter.GetBytes(sum);
            buf[len + 12] = tmp[0];
            buf[len + 13] = tmp[1];
            buf[len + 14] = tmp[2];
            buf[len + 15] = tmp[3];

            return buf;
        }
        /// <summary>
        /// Wraps one chunk of waveform bytes as a Data frame for the channel and sends it through
        /// ExecuteCmd, which waits for an Input echo with the same function and code. A channel
        /// above 255 makes Convert.ToByte throw.
        /// </summary>
        private int SendFrameData(int channel, byte[] data)
        {
            try
            {
                byte[] cmd = CreateFrameData(CmdType.Data, FuncType.DAC, (byte)DACFuncCode.OutputWave, Convert.ToByte(channel), data.Length, data);

                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DAC, (byte)DACFuncCode.OutputWave, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region 系统
        /// <summary>
        /// 获取设备的固件信息
        /// </summary>
        public int GetDeviceInfo(out string info)
        {
            try
            {
                // Asks the System function for IDN with a zero value and returns the reply payload
                // as text through ReceiveString.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.System, (byte)SystFuncCode.IDN, 0x00, nDefaultDataLength, 0);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.System, (byte)SystFuncCode.IDN, 0x00);

                int ret = ReceiveString(cmd, e, out info);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 读取设备当前配置
        /// </summary>
        /// <param name="config">返回设备配置</param>
        public int GetDeviceConfig(out BELRENIA.DorteTro.Driver.Protocol.Model.DAQConfig config)
        {
            // config is created before the request, so it holds a default object even when an
            // error code is returned.
            config = new BELRENIA.DorteTro.Driver.Protocol.Model.DAQConfig();

            try
            {
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.System, (byte)SystFuncCode.Config, 0x00, nDefaultDataLength, 0);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.System, (byte)SystFuncCode.Config, 0x00);

                byte[] bts = null;
                DAQParameter daq = new DAQParameter();
                int len = Marshal.SizeOf(daq);
                // Makes up to three attempts of send and check. Each attempt also needs a payload
                // at least as large as the marshalled DAQParameter, and a shorter payload counts
                // as a failure. Unlike ExecuteCmd, running out of attempts returns an error code
                // rather than throwing.
                int retry = 3;
                do
                {
                    SendCmd(cmd);
                    if (ReceiveAndVerify(e, out bts).IsOk && bts.Length >= len)
                    {
                        break;
                    }
                    retry--;
                    System.Threading.Thread.Sleep(1);
                } while (retry > 0);

                // retry reaches 0 only when the third attempt fails, because a successful attempt
                // breaks before the decrement.
                if (retry <= 0)
                {
                    return DAQConst.ERROR_RETURN_INVALID;
                }

                // The payload is copied into unmanaged memory and read back as DAQParameter, so
                // the struct's layout decides which bytes fill which fields. Only the first len
                // bytes are used.
                IntPtr structPtr = Marshal.AllocHGlobal(len);
                Marshal.Copy(bts, 0, structPtr, len);
                daq = (DAQParameter)Marshal.PtrToStructure(structPtr, typeof(DAQParameter));
                Marshal.FreeHGlobal(structPtr);

                config.Init(daq);

                return 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region DIO
        /// <summary>
        /// 设置数字通道端口的方向
        /// </summary>
        /// <param name="port">要操作的指定端口,P0~P3,0代表P0</param>
        /// <param name="direction">1=write,0=read</param>
        public int SetDIODirection(int port, int direction)
        {
            try
            {
                // Sends the whole-port direction as the 32-bit value, with the port number in the
                // channel byte.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.Direction, Convert.ToByte(port), nDefaultDataLength, direction);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.Direction, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 设置数字通道端口的状态
        /// </summary>
        /// <param name="port">要操作的指定端口,P0~P3,0代表P0</param>
        /// <param name="value">8位二进制,备注LSB~MSB顺序</param>
        public int SetDIOState(int port, int value)
        {
            try
            {
                // Writes value unchanged into bytes 12-15, with the port number in the channel
                // byte.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.DOState, Convert.ToByte(port), nDefaultDataLength, value);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.DOState, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 读取数字通道端口的状态
        /// </summary>
        /// <param name="port">要操作的指定端口,P0~P3,0代表P0</param>
        /// <param name="value">8位二进制,备注LSB~MSB顺序</param>
        public int GetDIOState(int port, ref int value)
        {
            try
            {
                // Reads the port's input state as an Int32 from the reply payload, using a zero
                // value field in the request.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port), nDefaultDataLength, 0);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port));
                int val;
                int ret = ReceiveInt(cmd, e, out val);
                value = val;

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int SetDIOLineDirection(int port, int line, DIODirection direction)
        {
            try
            {
                int val = (int)direction;
                line <<= 8;
                val |= line;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.LineDirection, Convert.ToByte(port), nDefaultDataLength, val);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.LineDirection, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);
                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetDIOLineState(int port, int line, DIOLevel level)
        {
            try
            {
                // Uses the same packing as SetDIOLineDirection, with the level in the low byte and
                // the line number shifted up by 8 bits.
                int val = (int)level;
                line <<= 8;
                val |= line;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.LineDOState, Convert.ToByte(port), nDefaultDataLength, val);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.LineDOState, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int GetDIOLineState(int port, int line, ref DIOLevel level)
        {
            try
            {
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port), nDefaultDataLength, 0);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port));
                int val = 0;
                int ret = ReceiveInt(cmd, e, out val);

                uint b = Convert.ToUInt32(1 << line);
                if ((b & val) == b)
                {
                    level = DIOLevel.High;
                }
                else
                {
                    level = DIOLevel.Low;
                }

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region PFI
        public int SetPFIDutyRate(int port, int line, int duty)
        {
            try
            {
                port <<= 4;
                port |= line;
                int val = duty * 50;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFIDuty, Convert.ToByte(port), nDefaultDataLength, val);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.PFIDuty, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetPFIFrequency(int port, int line, int period)
        {
            try
            {
                // Uses the same port and line packing as SetPFIDutyRate. The period is also
                // multiplied by 50, so 20 is sent as 1000.
                port <<= 4;
                port |= line;
                int val = period * 50;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFIFrequency, Convert.ToByte(port), nDefaultDataLength, val);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.PFIFrequency, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetPFIStart(int port, int line, Startup mode)
        {
            try
            {
                // Uses the same port and line packing, with the start mode's enum value in the
                // value field.
                port <<= 4;
                port |= line;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFIStart, Convert.ToByte(port), nDefaultDataLength, (int)mode);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.PFIStart, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetPFITriAI(int port, int line, CTEdge edge)
        {
            try
            {
                // Uses the same port and line packing, sending the edge's enum value under the
                // PFITriAI code.
                port <<= 4;
                port |= line;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFITriAI, Convert.ToByte(port), nDefaultDataLength, (int)edge);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.PFITriAI, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetPFITriAO(int port, int line, CTEdge edge)
        {
            try
            {
                // Uses the same port and line packing, sending the edge's enum value under the
                // PFITriAO code.
                port <<= 4;
                port |= line;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFITriAO, Convert.ToByte(port), nDefaultDataLength, (int)edge);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DIO, (byte)DIOFuncCode.PFITriAO, Convert.ToByte(port));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region DAC
        public int SetDACOutputMode(int channel, DACModeValue mode)
        {
            try
            {
                // Sends the mode's enum value for the channel, which must fit a byte for
                // Convert.ToByte.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.Mode, Convert.ToByte(channel), nDefaultDataLength, (int)mode);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DAC, (byte)DACFuncCode.Mode, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetDACOutputVolt(int channel, int volt)
        {
            try
            {
                // Sends volt as given into the 32-bit value field, with no scaling in this method.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.Volt, Convert.ToByte(channel), nDefaultDataLength, volt);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DAC, (byte)DACFuncCode.Volt, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetDACRange(int channel, DACRangeType_FT8261 range)
        {
            try
            {
                // The range is sent under the DAC Attenuation function code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.Attenuation, Convert.ToByte(channel), nDefaultDataLength, (int)range);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DAC, (byte)DACFuncCode.Attenuation, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetDACUpdateRate(int channel, ADCSampleRate_FT8261 rate)
        {
            try
            {
                // The DAC update rate takes the same enum type as SetADCSampleRate and sends its
                // numeric value.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.UpdateRate, Convert.ToByte(channel), nDefaultDataLength, (int)rate);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DAC, (byte)DACFuncCode.UpdateRate, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetDACChannelType(int channel, DACChannelType chType)
        {
            try
            {
                // Sends the channel type's enum value under the DAC ChannelType code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.ChannelType, Convert.ToByte(channel), nDefaultDataLength, (int)chType);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DAC, (byte)DACFuncCode.ChannelType, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 下发波形
        /// 默认400字节一帧
        /// </summary>
        public int SendDACWave(int channel, byte[] data, int bytesPerFrame = 400)
        {
            // Splits data into bytesPerFrame chunks and sends and echoes each as its own frame,
            // then sends a shorter last frame for any remainder. For 1000 bytes at 400 per frame,
            // that is two 400-byte frames and then one frame of 1000 % 400 = 200 bytes starting at
            // offset 800. Each frame adds 0 or throws, so the sum is 0 on success, and empty data
            // sends nothing. bytesPerFrame must stay at or below 496 to leave room for the
            // checksum.
            try
            {
                int ret = 0;

                int size = data.Length;
                byte[] newdata = new byte[bytesPerFrame];
                for (int i = 0; i < size / bytesPerFrame; i++)
                {
                    Array.Clear(newdata, 0, bytesPerFrame);
                    Buffer.BlockCopy(data, i * bytesPerFrame, newdata, 0, bytesPerFrame);
                    ret += SendFrameData(channel, newdata);
                }

                if (size % bytesPerFrame != 0)
                {
                    byte[] remainData = new byte[size % bytesPerFrame];
                    Buffer.BlockCopy(data, size / bytesPerFrame * bytesPerFrame, remainData, 0, size % bytesPerFrame);
                    ret += SendFrameData(channel, remainData);
                }
                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetDACStart(int channel, Startup state)
        {
            try
            {
                // Sends the state's enum value under the DAC Start code for the channel.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.Start, Convert.ToByte(channel), nDefaultDataLength, (int)state);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.DAC, (byte)DACFuncCode.Start, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region ADC
        public int SetADCSampleMode(int mode)
        {
            try
            {
                // Uses channel byte 0, so the mode applies to the ADC as a whole rather than to
                // one channel.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.SampleMode, 0, nDefaultDataLength, mode);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.SampleMode, 0);

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCRange(int channel, VoltRange range)
        {
            try
            {
                // The cast to ushort narrows the enum value to 16 bits before it is widened back
                // into the 32-bit value field.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Range, Convert.ToByte(channel), nDefaultDataLength, (ushort)range);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.Range, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCSampleRate(int channel, ADCSampleRate_FT8261 sampleRate)
        {
            try
            {
                // Sends the sample rate's enum value for the channel under the SampleRate code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.SampleRate, Convert.ToByte(channel), nDefaultDataLength, (int)sampleRate);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.SampleRate, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCSamplePoint(int channel, int point)
        {
            try
            {
                // Sends point unchanged as the 32-bit value for the channel.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Points, Convert.ToByte(channel), nDefaultDataLength, point);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.Points, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCSampleChannel(int channel, bool isEnable)
        {
            try
            {
                // Encodes the flag as 1 for enabled and 0 for disabled in the value field.
                int en = isEnable ? 1 : 0;
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Channels, Convert.ToByte(channel), nDefaultDataLength, en);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.Channels, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCAttenuation(int channel, ADCAttenuation_FT8261 attenuation)
        {
            try
            {
                // The attenuation is sent under the DisableAttenuation function code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.DisableAttenuation, Convert.ToByte(channel), nDefaultDataLength, (int)attenuation);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.DisableAttenuation, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCGain(int channel, ADCGain_FT8261 gain)
        {
            try
            {
                // Sends the gain's enum value for the channel under the Gain code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Gain, Convert.ToByte(channel), nDefaultDataLength, (int)gain);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.Gain, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCHiPass(int channel, ADCHiPass_FT8261 value)
        {
            try
            {
                // Sends the enum value for the channel under the HiPass code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.HiPass, Convert.ToByte(channel), nDefaultDataLength, (int)value);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.HiPass, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetADCCoupe(int channel, ADCCoupe_FT8261 value)
        {
            try
            {
                // Sends the enum value for the channel under the Coupe code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Coupe, Convert.ToByte(channel), nDefaultDataLength, (int)value);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.Coupe, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetChannelType(int channel, ChannelType_Ft8261 value)
        {
            try
            {
                // Sends under the ADC function type with its ChannelType code, unlike
                // SetDACChannelType, which uses the DAC function type.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.ChannelType, Convert.ToByte(channel), nDefaultDataLength, (int)value);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.ChannelType, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int SetADCStart()
        {
            try
            {
                // Sends the ADC Start code with value 1 on channel 0. ADCStopClearBuffer sends the
                // same code with value 0.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Start, 0, nDefaultDataLength, 1);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.Start, 0);

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void ADCStopClearBuffer()
        {
            // Sends the ADC Start code with value 0 and repeats until the device echoes a payload
            // whose first int is 0. Both endpoints run at a 100 ms timeout meanwhile, so a silent
            // device does not stall each attempt for the full 500 ms. Exceptions inside an
            // attempt, including a payload too short for ToInt32, are swallowed so the next
            // attempt runs. Afterwards the saved timeouts are restored and bulk IN is drained.
            if (dev == null)
            {
                throw new Exception("DAQ device is NOT Exist! ");
            }
            try
            {
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Start, 0, nDefaultDataLength, 0);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.ADC, (byte)ADCFuncCode.Start, 0);

                // With the post-decrement test n-- > 0 starting at 5, the body runs at most six
                // times: the tests see 5, 4, 3, 2 and 1, then stop at 0.
                int n = 5;

                byte[] bytes;
                uint curTimeout_In = inEndPoint.TimeOut;
                uint curTimeout_Out = outEndPoint.TimeOut;

                inEndPoint.TimeOut = 100;
                outEndPoint.TimeOut = 100;

                do
                {
                    try
                    {
                        if (SendCmd(cmd) == 0)
                        {
                            CmdResult res = ReceiveAndVerify(e, out bytes);

                            if (res.IsOk)
                            {
                                int ret = BitConverter.ToInt32(bytes, 0);
                                if (ret == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch { }
                } while (n-- > 0);

                // Reached whether or not any attempt succeeded, because the attempts' exceptions
                // never leave the loop.
                inEndPoint.TimeOut = curTimeout_In;
                outEndPoint.TimeOut = curTimeout_Out;

                ClearUsbBuffer();
            }
            catch (Exception ex)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]ADCStopClearBuffer", ex);
            }
        }
        #endregion

        #region Counter
        public int SetCTMode(int channel, CTMode mode)
        {
            try
            {
                // Counter commands use the Couter function type with the channel in the channel
                // byte and the mode's enum value as the value.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Mode, Convert.ToByte(channel), nDefaultDataLength, (int)mode);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.Couter, (byte)CTFuncCode.Mode, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetCTEdge(int channel, CTEdge edge)
        {
            try
            {
                // Sends the edge's enum value for the counter channel under the Edge code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Edge, Convert.ToByte(channel), nDefaultDataLength, (int)edge);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.Couter, (byte)CTFuncCode.Edge, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetCTStart(int channel, Startup state)
        {
            try
            {
                // Sends the state's enum value under the counter Start code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Start, Convert.ToByte(channel), nDefaultDataLength, (int)state);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.Couter, (byte)CTFuncCode.Start, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int GetCTValue(int channel, ref uint value)
        {
            try
            {
                // Reads the count under the Catch code. The Int32 reply is reinterpreted as uint,
                // keeping its bit pattern, so -1 becomes 4294967295.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Catch, Convert.ToByte(channel), nDefaultDataLength, 0);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.Couter, (byte)CTFuncCode.Catch, Convert.ToByte(channel));
                int val = 0;

                int ret = ReceiveInt(cmd, e, out val);
                value = (uint)val;

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public int SetCTPeriodCount(int channel, int period)
        {
            try
            {
                // Sends period unchanged as the 32-bit value under the PeriodCount code.
                byte[] cmd = CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.PeriodCount, Convert.ToByte(channel), nDefaultDataLength, period);
                ExpectEcho e = new ExpectEcho(CmdType.Input, FuncType.Couter, (byte)CTFuncCode.PeriodCount, Convert.ToByte(channel));

                int ret = ExecuteCmd(cmd, e);

                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Sample Data

        /// <summary>
        /// 从数据端点接收数据包流
        /// </summary>
        /// <param name="datas">接收数据缓冲区,如果Buffer为空或者Buffer长度不够，将重新分配足够长度的Buffer</param>
        /// <param name="packetPerXfer"></param>
        /// <returns></returns>
        public bool ReceivePacketBuffer(ref byte[] datas, int packetPerXfer)
        {
            // Does one bulk IN transfer of packetPerXfer maximum-size packets, for example 512 ×
            // 16 = 8192 bytes, and grows datas when it is null or too small. Only the success flag
            // is returned; the number of bytes actually read is not passed back.
            if (inEndPoint == null)
            {
                throw new Exception(@"Please confirm device is connected.");
            }

            int xLen = inEndPoint.MaxPktSize * packetPerXfer;
            inEndPoint.XferSize = xLen;
            if (datas == null || datas.Length < xLen)
            {
                datas = new byte[xLen];
            }

            return inEndPoint.XferData(ref datas, ref xLen);
        }

        /// <summary>
        /// 以帧的方式接收数据,packetNum是指要接收的帧数
        /// </summary>
        public bool ReceivePacketsData(ref byte[] buf, ref int packetNum)
        {
            if (inEndPoint == null)
            {
                throw new Exception(@"Please confirm device is connected.");
            }

            // Reads packetNum frames into buf as a series of bulk transfers, each asking for as
            // many packets as suit the remaining count, starting at 128 (0x80). buf grows when it
            // is null or shorter than packetNum × 512. On return packetNum holds the packets
            // counted so far, which after a failed transfer excludes that transfer.
            int xferSize = packetNum * nFrameLength;

            if (buf == null || buf.Length < xferSize)
            {
                buf = new byte[xferSize];
            }

            //批量接收数据
            int rRecPackets = 0;
            int rBufPos = 0;
            int nPerReqPackets = 0x80;

            int txbytes = inEndPoint.MaxPktSize * nPerReqPackets;
            inEndPoint.XferSize = txbytes;

            // Sized for the largest request and reused for every transfer. Requests only shrink,
            // so it never needs to grow.
            byte[] RcvBuffer = new byte[txbytes];  // Buffer for holding received data
            int xLen;
            while (rRecPackets < packetNum)
            {
                //大致保证每次都能收到nPacketPerXfer*nRegetCount个包,在接包时，可能会因为连接速度的原因而多接到几包
                //XferSize应该是要求要接收到的字节数XferSiz
                //新建RcvBuffer是为了防止重分配造成Buffer内容丢失
                int lessRPackets = packetNum - rRecPackets;

                // Shrinks the request while it exceeds the remaining count, halving down to no
                // less than nPacketPerXfer (16) and then taking the exact remainder. For packetNum
                // 100: 128 halves to 64, and transfers of 64, then 32 (36 left), then 4 (16 is
                // still more than the 4 left) add up to 100.
                while (lessRPackets < nPerReqPackets)
                {
                    if (nPerReqPackets > nPacketPerXfer)
                    {
                        nPerReqPackets >>= 1;
                    }
                    else
                    {
                        if (lessRPackets >= nPerReqPackets)
                        {
                            break;
                        }
                        else
                        {
                            nPerReqPackets = lessRPackets;
                            break;
                        }
                    }
                }

                // Byte counts come from the endpoint's MaxPktSize while buf is sized in 512-byte
                // frames, so one USB packet is treated as one frame.
                txbytes = inEndPoint.MaxPktSize * nPerReqPackets;
                inEndPoint.XferSize = txbytes;

                xLen = txbytes;
                if (!inEndPoint.XferData(ref RcvBuffer, ref xLen))
                {
                    packetNum = rRecPackets;
                    return false;
                }

                Array.Copy(RcvBuffer, 0, buf, rBufPos, xLen);
                rBufPos += xLen;
                // The count advances by the requested packets, not by xLen, so a short transfer
                // still counts as a full request.
                rRecPackets += nPerReqPackets;//不关心在返回0的情况下，XferSize将会如何
            }

            packetNum = rRecPackets;
            return true;
        }

        /// <summary>
        /// 接收真实数据
        /// </summary>
        public bool ReceiveSampleData(ref byte[] buf, ref int len, ref string msg)
        {
            // Turns len payload bytes into a frame count at 480 payload bytes per frame, rounding
            // up. For len 1000, 1000 / 480 = 2 with 40 left over, so 3 frames are requested.
            byte[] dataReceive = null;
            int packetNum = (len / nPayloadSize);
            if ((len % nPayloadSize) != 0)
            {
                packetNum++;
            }

            bool isOk = ReceivePacketsData(ref dataReceive, ref packetNum);
            if (isOk)
            {
                if (buf == null || buf.Length < len)
                {
                    buf = new byte[len];
                }
                int bufPos = 0;
                int pnum = 0;

                // A 512-byte frame adds its payload (from offset 12, with the length from bytes
                // 10-11) only when CheckSum passes and byte 6 is the Data command type. Other
                // full-length frames are skipped without logging.
                while (pnum < packetNum)
                {
                    byte[] frameData = ValraNia.DataUtils.DataConvert.SubBytes(dataReceive, pnum * nFrameLength, nFrameLength);
                    pnum++;

                    if (frameData != null && frameData.Length == nFrameLength)
                    {
                        if (CheckSum(frameData) && frameData[6] == (byte)CmdType.Data)
                        {
                            int dataLen = frameData[LengthFieldIndex] + (frameData[11] << 8);

                            byte[] payload = ValraNia.DataUtils.DataConvert.SubBytes(frameData, nDataPos, dataLen);
                            // Clips the last copy so buf never receives more than len bytes. For
                            // len 1000, bufPos is 960 after two frames, so the third frame's 480
                            // bytes are cut to 40.
                            if (bufPos + dataLen > len)
                            {
                                dataLen = len - bufPos;
                            }
                            if (payload != null && payload.Length >= dataLen)
                            {
                                Array.Copy(payload, 0, buf, bufPos, dataLen);
                                bufPos += dataLen;
                            }
                        }
                    }
                    else
                    {
                        // Frames of another length are logged with their type and code bytes and
                        // four bytes read from the length field onward.
                        int errNo = ValraNia.DataUtils.DataConvert.Bytes2Int(frameData, LengthFieldIndex, 4);
                        ValraNia.Log.LogUtils.Error(string.Format("[Receive Data Error]:cmd type[{0}], ", frameData[6])
                            + string.Format("function type[{0}], function code[{1}], ", frameData[7], frameData[8])
                            + string.Format("data[{0}]", errNo));
                    }
                }
            }
            else
            {
                // On failure len is overwritten with packetNum × 512, the bytes of frames counted
                // before the failed transfer, not a payload count. buf is left untouched in this
                // path.
                len = packetNum * nFrameLength;

                //接收最后一帧以查看报错原因
                byte[] lastFrame = ValraNia.DataUtils.DataConvert.SubBytes(dataReceive, len - nFrameLength, nFrameLength);
                // If the last counted frame passes CheckSum, msg reports its payload length and
                // the hex of the payload's final nDataPos (12) bytes.
                if (lastFrame != null && lastFrame.Length == nFrameLength)
                {
                    if (CheckSum(lastFrame))
                    {
                        int dataLen = lastFrame[LengthFieldIndex] + (lastFrame[11] << 8);
                        string hex = ValraNia.DataUtils.DataConvert.Bytes2Hex(ValraNia.DataUtils.DataConvert.SubBytes(
                            ValraNia.DataUtils.DataConvert.SubBytes(lastFrame, nDataPos, dataLen),
                            dataLen - nDataPos, nDataPos));
                        msg = string.Format("payloadLen = {0},hex last 12 byte:{1}", dataLen, hex);
                    }
                }
            }

            return isOk;
        }

        /// <summary>
        /// 清除USB接收端口的数据
        /// </summary>
        private void ClearUsbBuffer()
        {
            // Drains bulk IN by reading 512-byte frames at a 100 ms timeout until a read fails or
            // returns less than a full frame, then restores the previous timeout. A missing
            // endpoint returns quietly.
            if (inEndPoint == null)
            {
                return;
            }

            try
            {
                int xLen = nFrameLength;
                byte[] buf = new byte[nFrameLength];
                uint timeout = inEndPoint.TimeOut;

                //到这里,已知是正确的情况,一般都能正常读几次
                inEndPoint.TimeOut = 100;
                do
                {
                    // xLen is reset before each read because XferData overwrites it with the byte
                    // count actually received.
                    xLen = nFrameLength;
                } while (inEndPoint.XferData(ref buf, ref xLen) && xLen >= nFrameLength);

                inEndPoint.TimeOut = timeout;
            }
            catch (Exception ex)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "] Clear DAQ Receive Buffer Fail", ex);
            }
        }

        /// <summary>
        /// 数据包和校验
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public bool CheckSum(byte[] buf)
        {
            try
            {
                // Reads the 16-bit length at 10-11, expects a 4-byte int sum at 12 + length, and
                // compares it with the sum of bytes 6 up to that position. Buffers of nCmdLength
                // (20) bytes or fewer fail, and so do buffers whose stated length would put the
                // checksum past the end. In a 512-byte frame the stated length can be at most 512
                // - 16 = 496.
                if (buf == null || buf.Length <= nCmdLength)
                {
                    return false;
                }
                int payloadLen = buf[LengthFieldIndex] + (buf[11] << 8);

                //数据长度12字节
                int checkPos = nDataPos + payloadLen;	//以sum作为校验和指针进行累加,sum的4字节是校验和的存储位置
                if (checkPos + 4 > buf.Length)
                {
                    return false;
                }

                //返回接收校验和
                int rcvSum = BitConverter.ToInt32(buf, checkPos);

                //计算和校验
                int sum = 0;
                for (int i = 6; i < checkPos; i++)
                {
                    sum += buf[i];
                }

                return sum == rcvSum;
            }
            catch (Exception ex)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Checksum Error", ex);
            }
        }

        #endregion
    }

}
