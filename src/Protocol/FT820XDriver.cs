/*
 * Drives a USB data-acquisition device through one bulk-out and one bulk-in endpoint, covering
 * system queries, digital I/O and PFI lines, DAC output, ADC setup and acquisition, and counters.
 * Commands are 20-byte packets built by CreateCMD: six 0xFF bytes, four one-byte identifiers, a
 * 2-byte length, a 4-byte value and a 4-byte byte-sum checksum. DAC wave data goes in 512-byte
 * frames from CreateFrameData, which use the same layout with a longer payload. Most public
 * methods build a packet plus an ExpectEcho and pass both to ExecuteCmd, ReceiveInt or
 * ReceiveString. Those send with SendCmd, read one 512-byte reply through ReceiveAndVerify, and
 * resend once if the reply is rejected; each rejection first drains the in endpoint through
 * ClearUsbBuffer. The constructor sets endpoint timeouts and stops ADC acquisition before any
 * caller command, and acquisition data is later pulled in bulk by ReceivePacketsData and
 * ReceiveSampleData, which validate each 512-byte frame with CheckSum.
 */
using CyUSB;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using System;
using System.Text;
using System.Runtime.InteropServices;
using ValraNia.Log;
using ValraNia.DataUtils;

namespace BELRENIA.DorteTro.Driver.Protocol
{
    /// <summary>
    /// 端点1费BulkOut
    /// 端点2费BulkIn
    /// </summary>
    class FT820XDriver
    {
        #region 常量定义
        /// <summary>
        /// Every packet and frame starts with nHeader copies of this byte, and ReceiveAndVerify
        /// uses its first occurrence in the read buffer to find where a reply begins.
        /// </summary>
        public const byte HeaderFlag = 0xff;//数据头
        public const int nHeader = 6;        //包头固定为6个ff(0xff)
        public const int nCmdType = 1;       //指令类别*
        public const int nFuncType = 1;      //功能类别*
        public const int nFuncCode = 1;      //功能编号
        public const int nChannel = 1;       //通道号
        public const int nLength = 2;        //数据长度
        /// <summary>
        /// The checksum is the plain integer sum of bytes 6 up to the end of the payload, stored as
        /// a 4-byte int right after the payload.
        /// </summary>
        public const int nCheckSum = 4;      //校验码*
        /// <summary>
        /// A command packet is 6 header + 1 command type + 1 function type + 1 function code + 1
        /// channel + 2 length + 4 value + 4 checksum = 20 bytes.
        /// </summary>
        public const int nCmdLength = 20;   //命令格式长度
        /// <summary>
        /// CreateCMD callers pass this as the length field, so CheckSum on a command or its 4-byte
        /// reply looks for the checksum at 12 + 4 = 16.
        /// </summary>
        public const int nDefaultDataLength = 4; //缺省数据块长度
        public const int nConfigLength = 40;     //配置信息数据块长度

        /// <summary>
        /// The payload begins after the 6 header bytes, the four one-byte identifiers and the
        /// 2-byte length: 6 + 4 + 2 = 12.
        /// </summary>
        public const int nDataPos = 12;  //数据起始位
        /// <summary>
        /// The size of each reply read by ReceiveFrame, each DAC frame built by CreateFrameData,
        /// and each acquisition frame counted by ReceivePacketsData.
        /// </summary>
        public const int nFrameLength = 512; //固定格式的包一帧512个字节
        //默认一次传输接收(16个固定格式的包)
        public const int nPacketPerXfer = 16;
        /// <summary>
        /// ReceiveSampleData divides the requested byte count by this to decide how many 512-byte
        /// frames to read; 480 bytes plus the 12-byte head and 4-byte checksum is 496, which fits
        /// in 512.
        /// </summary>
        public const int nPayloadSize = 480;//每帧数据块为480个字节
        /// <summary>
        /// 长度字段索引
        /// </summary>
        public const int LengthFieldIndex = 10;
        #endregion
        /// <summary>
        /// USB设备
        /// </summary>
        CyUSBDevice dev;
        /// <summary>
        /// USB发送端点
        /// </summary>
        CyBulkEndPoint outEndPoint;
        /// <summary>
        /// USB接收端点
        /// </summary>
        CyBulkEndPoint inEndPoint;

        /// <summary>
        /// Throws when dev is null. Otherwise it takes the device's bulk endpoints, gives both a
        /// 3000 ms timeout, and runs ADCStopClearBuffer so a running acquisition is stopped before
        /// the first command from a caller.
        /// </summary>
        public FT820XDriver(CyUSBDevice dev)
        {
            this.dev = dev;
            if (dev != null)
            {
                outEndPoint = dev.BulkOutEndPt;
                inEndPoint = dev.BulkInEndPt;
                // The timeouts must be set before ADCStopClearBuffer runs, because that method
                // saves these values, uses 500 ms for its own attempts, and then restores them.
                inEndPoint.TimeOut = 3000;
                outEndPoint.TimeOut = 3000;
                ADCStopClearBuffer();
            }
            else
            {
                // No endpoints are assigned on this path, so the object is never created without a
                // device.
                throw new Exception("[Error]DAQ Driver Init Fail! USB Device is Null");
            }
        }
        #region 基本功能实现
        /// <summary>
        /// 组装一个数据包
        /// </summary>
        /// <param name="ct">指令</param>
        /// <param name="ft">功能</param>
        /// <param name="funcCode">功能码</param>
        /// <param name="ch">通道号</param>
        /// <param name="lenght">数据字节长度</param>
        /// <param name="value">数据</param>
        /// <returns></returns>
        private byte[] CreateCMD(CmdType ct, FuncType ft, byte funcCode, byte ch, int lenght, int value)
        {
            // BitConverter writes the length, value and checksum in host byte order, little-endian
            // on common PCs. CheckSum and ReceiveAndVerify read them back with BitConverter in the
            // same order.
            byte[] cmd = new byte[nCmdLength];
            //包类型
            cmd[0] = HeaderFlag;
            cmd[1] = HeaderFlag;
            cmd[2] = HeaderFlag;
            cmd[3] = HeaderFlag;
            cmd[4] = HeaderFlag;
            cmd[5] = HeaderFlag;
            //指令类型
            cmd[6] = (byte)ct;
            //功能类型
            cmd[7] = (byte)ft;
            //功能码
            cmd[8] = funcCode;
            //通道号
            cmd[9] = ch;
            //设置长度参数
            byte[] len = BitConverter.GetBytes(lenght);
            // Only the low 16 bits of lenght are kept, so nDefaultDataLength (4) goes out as 04
            // 00.
            cmd[10] = len[0];
            cmd[11] = len[1];
            // The whole value is written, so a packed value of 769 (0x0301) goes out as 01 03 00
            // 00 on a little-endian host.
            len = BitConverter.GetBytes(value);
            cmd[12] = len[0];
            cmd[13] = len[1];
            cmd[14] = len[2];
            cmd[15] = len[3];
            //校验和
            int sum = 0;
            // Sums the identifiers, the length and the value (bytes 6..15). For identifiers 1, 2,
            // 3, 4, length 04 00 and value 01 00 00 00 the sum is 15, stored as 0F 00 00 00; ten
            // bytes can total at most 2550, so the int cannot overflow.
            for (int i = 6; i < 16; i++)
            {
                sum += cmd[i];
            }
            len = BitConverter.GetBytes(sum);
            cmd[16] = len[0];
            cmd[17] = len[1];
            cmd[18] = len[2];
            cmd[19] = len[3];
            return cmd;
        }

        /// <summary>
        /// 发送命令
        /// </summary>
        /// <param name="cmd">命令格式</param>
        private int SendCmd(byte[] cmd)
        {
            if (outEndPoint == null)
            {
                // A driver built through the constructor always has endpoints, so this guards only
                // against a device whose BulkOutEndPt came back null.
                throw new Exception("Please confirm device is connected.");
            }
            // XferData takes both the buffer and the length by ref, so the length starts as the
            // full packet size of 20 bytes.
            int cmdLen = cmd.Length;
            try
            {
                // Returns 0 only when the transfer reports success. A false result, or an
                // exception that is logged first, both fall through to the timeout exception
                // below, so callers never see a nonzero return.
                bool suc = outEndPoint.XferData(ref cmd, ref cmdLen);
                if (suc)
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                LogUtils.Error("[" + DriverHelper.GetDeviceId(dev) + "]Send data error", e);
            }
            throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Send data timeout.");
        }

        /// <summary>
        /// 从设备USB端点读取一帧512字节的数据
        /// </summary>
        /// <param name="data">发送数据包</param>
        /// <returns></returns>
        private int ReceiveFrame(ref byte[] data, ref int len)
        {
            if (inEndPoint == null)
            {
                throw new Exception("Please confirm device is connected.");
            }
            try
            {
                // Caps the transfer at one 512-byte frame. ReceivePacketBuffer and
                // ReceivePacketsData set larger sizes on the same endpoint, so the size has to be
                // set again before each reply read.
                inEndPoint.XferSize = FT820XDriver.nFrameLength;
                // len enters as the buffer size, and XferData replaces it with the byte count
                // received; ReceiveAndVerify then uses that count as the bound of its scan.
                bool sc = inEndPoint.XferData(ref data, ref len);
                if (!sc)
                {
                    // -1001 reports a failed transfer without throwing, while exceptions from the
                    // endpoint are rethrown wrapped with the device id.
                    return -1001;
                }
                return 0;
            }
            catch (Exception e)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Receive Frame Fail", e);
            }
        }

        /// <summary>
        /// 从设备USB端点读取完整的的返回帧
        /// </summary>
        /// <param name="data">发送数据包</param>
        /// <returns></returns>
        private CmdResult ReceiveAndVerify(ExpectEcho echo, out byte[] bytes)
        {
            try
            {
                // bytes starts as an empty array, so every early failure return still hands the
                // caller a non-null payload.
                bytes = new byte[] { };
                //接收到的数据
                int dataLen = FT820XDriver.nFrameLength;
                byte[] data = new byte[FT820XDriver.nFrameLength];
                // Reads a single frame and does not check the returned code. The checks below
                // decide whether the frame holds a reply, using dataLen as the transfer left it.
                ReceiveFrame(ref data, ref dataLen);
                //从头部开始找start标志
                int start = -1;
                for (int j = 0; j < dataLen; j++)
                {
                    if (data[j] == FT820XDriver.HeaderFlag)
                    {
                        start = j;
                        break;
                    }
                }
                if (start == -1 || start > dataLen - FT820XDriver.nCmdLength)
                {
                    return DAQCommunicationFail(DAQConst.ERROR_NOT_EXPECTED_LENGTH, "No valid data was received.");
                }
                //拷贝出实际的数据包
                byte[] newdata = new byte[dataLen - start];
                Array.Copy(data, start, newdata, 0, newdata.Length);
                int i = 0;
                // All six leading bytes must be 0xFF. The scan above found only the first one, so
                // a shorter run of 0xFF is rejected here as a bad header.
                for (int len = i + FT820XDriver.nHeader; i < len; i++)
                {
                    if (newdata[i] != FT820XDriver.HeaderFlag)
                    {
                        return DAQCommunicationFail(DAQConst.ERROR_RECEIVE_HEADER, "Unexpected data header.");
                    }
                }
                // i is 6 here and steps through the four one-byte identifier fields up to 10.
                CmdType cmdType = (CmdType)newdata[i++];
                FuncType funcType = (FuncType)newdata[i++];
                byte funcCode = newdata[i++];
                // The channel is read only to move i past it. Unlike the three fields checked
                // below, it is not compared with echo.
                byte channel = newdata[i++];
                // Any mismatch in command type, function type or function code rejects the reply.
                // A stale reply to an earlier command, or an acquisition frame, is rejected this
                // way.
                if (cmdType != echo.cmdType || funcType != echo.funcType || funcCode != echo.funcCode)
                {
                    string dataMsg = string.Format("Return:cmdTpye({0}), funcType({1}), funcCode({2}); ", cmdType, funcType, funcCode)
                        + string.Format("expected:cmdTpye({0}), funcType({1}), funcCode({2});", echo.cmdType, echo.funcType, echo.funcCode);
                    return DAQCommunicationFail(DAQConst.ERROR_RETURN_INVALID, "Unexpected Echo.\n" + dataMsg);
                }
                //接收数据长度字段
                ushort length = BitConverter.ToUInt16(newdata, i);
                i += 2;
                // CheckSum uses the same length field to place the checksum at 12 + length, so a
                // reply that ends before that position fails here.
                if (CheckSum(newdata))
                {
                    // The payload is copied only after the checksum passes; the 4-byte reply to a
                    // command gives an array of length 4.
                    bytes = new byte[length];
                    Buffer.BlockCopy(newdata, i, bytes, 0, length);
                    return new CmdResult(0, "Success");
                }
                else
                {
                    return DAQCommunicationFail(DAQConst.ERROR_RECEIVE_CHECK, "Received data verification error");
                }
            }
            catch (Exception e)
            {
                // Any exception from reading, indexing or copying is rethrown with the device id,
                // so it bypasses the single retry in the callers.
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Receive And Verify Fail", e);
            }
        }

        /// <summary>
        /// Drains the in endpoint before logging, so the next read (usually the retry in
        /// ExecuteCmd) starts on a fresh reply instead of leftover bytes. The result code is passed
        /// through unchanged.
        /// </summary>
        private CmdResult DAQCommunicationFail(int result, string msg)
        {
            ClearUsbBuffer();
            LogUtils.Error(string.Format("DAQ Communication Fail, result={0}, msg:\r\n\t====>{1}", result, msg));
            return new CmdResult(result, msg);
        }
        
        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="cmd">命令数据包</param>
        /// <returns></returns>
        private int ExecuteCmd(byte[] cmd, ExpectEcho expect)
        {
            try
            {
                // One send and one verified read. On a rejected reply the same packet is sent once
                // more, so each command costs at most two round trips.
                SendCmd(cmd);
                byte[] recvBytes;
                CmdResult result = ReceiveAndVerify(expect, out recvBytes);
                if (!result.IsOk)
                {
                    SendCmd(cmd);
                    result = ReceiveAndVerify(expect, out recvBytes);
                }
                // A second rejection becomes an exception carrying the message, and the catch
                // below wraps it again with the device id. On success the caller receives the
                // CmdResult code, which ReceiveAndVerify sets to 0.
                if (!result.IsOk)
                {
                    throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "][Execute Cmd Error]:" + result.Msg);
                }
                return result.Result;
            }
            catch (Exception e)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Execute Cmd Error", e);
            }
        }

        /// <summary>
        /// 配合GetDeviceInfo接口 接收PC返回字符串(gb2312编码)
        /// </summary>
        /// <param name="cmd">命令数据包</param>
        /// <returns></returns>
        private int ReceiveString(byte[] cmd, ExpectEcho expect, out string str)
        {
            try
            {
                // Uses the same send, verify and resend-once pattern as ExecuteCmd, but then
                // decodes the payload into text.
                SendCmd(cmd);
                byte[] bytes;
                CmdResult result = ReceiveAndVerify(expect, out bytes);
                if (!result.IsOk)
                {
                    SendCmd(cmd);
                    result = ReceiveAndVerify(expect, out bytes);
                }
                if (!result.IsOk)
                {
                    throw new Exception(result.Msg);
                }
                // Swaps each adjacent byte pair in place before conversion, so 41 00 42 00 becomes
                // 00 41 00 42.
                for (int i = 0; i < bytes.Length; i += 2)
                {
                    byte val = bytes[i];
                    bytes[i] = bytes[i + 1];
                    bytes[i + 1] = val;
                }
                // The swapped bytes are handed to DataConvert.Bytes2String with null as the second
                // argument, and that call produces the returned string.
                str = DataConvert.Bytes2String(bytes, null);
                return result.Result;
            }
            catch (Exception e)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Receive String Error", e);
            }
        }
        /// <summary>
        /// 配合XX.GetXX接口 接收小端 Int值(见:GetDIOState)
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="expect"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        private int ReceiveInt(byte[] cmd, ExpectEcho expect, out int val)
        {
            try
            {
                // Uses the same send, verify and resend-once pattern as ExecuteCmd, but then
                // decodes the first four payload bytes as an int.
                SendCmd(cmd);
                byte[] bytes;
                CmdResult result = ReceiveAndVerify(expect, out bytes);
                if (!result.IsOk)
                {
                    SendCmd(cmd);
                    result = ReceiveAndVerify(expect, out bytes);
                }
                if (!result.IsOk)
                {
                    throw new Exception(result.Msg);
                }
                // Reads the int in host byte order. A payload shorter than four bytes makes
                // ToInt32 throw.
                val = BitConverter.ToInt32(bytes, 0);
                return result.Result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 创建缓存数据包
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="ft"></param>
        /// <param name="fc"></param>
        /// <param name="port"></param>
        /// <param name="len"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte[] CreateFrameData(CmdType ct, FuncType ft, byte fc, byte port, int len, byte[] data)
        {
            // Builds a 512-byte data frame with the command layout: identifiers at 6..9, len in
            // 10..11, the data from byte 12, and the checksum right after the data. Bytes after
            // the checksum stay zero.
            byte[] frame = new byte[FT820XDriver.nFrameLength];
            //包类型
            frame[0] = HeaderFlag;
            frame[1] = HeaderFlag;
            frame[2] = HeaderFlag;
            frame[3] = HeaderFlag;
            frame[4] = HeaderFlag;
            frame[5] = HeaderFlag;
            //数据类型
            frame[6] = (byte)ct;
            frame[7] = (byte)ft;
            frame[8] = fc;
            frame[9] = port;
            //校验和
            //设置长度参数
            byte[] checksum = BitConverter.GetBytes(len);
            frame[10] = checksum[0];
            frame[11] = checksum[1];
            //数据
            Buffer.BlockCopy(data, 0, frame, nDataPos, len);
            //计算校验和
            int sum = 0;
            // Sums the identifiers, the length and the payload, the same span that CheckSum adds
            // up again. For len 400 it sums bytes 6..411 and stores the total at 412..415.
            for (int i = 6; i < len + FT820XDriver.nDataPos; i++)
            {
                sum += frame[i];
            }
            checksum = BitConverter.GetBytes(sum);
            frame[len + FT820XDriver.nDataPos + 0] = checksum[0];
            frame[len + FT820XDriver.nDataPos + 1] = checksum[1];
            frame[len + FT820XDriver.nDataPos + 2] = checksum[2];
            frame[len + FT820XDriver.nDataPos + 3] = checksum[3];
            return frame;
        }

        /// <summary>
        /// 发送数据帧
        /// 每帧包含数据块480个字节
        /// </summary>
        /// <param name="channel">通道序号</param>
        /// <param name="data">数据块</param>
        /// <returns>数据帧发送的结果</returns>
        private int SendFrameData(int channel, byte[] data)
        {
            try
            {
                // Each frame goes out as CmdType.Data with the DAC OutputWave code, and the device
                // must answer with a Return echo of that code. Convert.ToByte throws if channel is
                // outside 0..255.
                byte[] cmd = CreateFrameData(CmdType.Data, FuncType.DAC, (byte)DACFuncCode.OutputWave, Convert.ToByte(channel), data.Length, data);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DAC, (byte)DACFuncCode.OutputWave, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
        #region 驱动接口
        //--------------------------------------------------------------------------------------------------
        //  系统标识
        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// 获取硬件信息：产品名称与产品序列号(非一定有)
        /// </summary>
        /// <param name="info">硬件信息</param>
        /// <returns></returns>
        public int GetDeviceInfo(out string info)
        {
            try
            {
                // The value field is 0, and the text comes back in the reply payload through
                // ReceiveString.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.System, (byte)SystFuncCode.IDN, 0, nDefaultDataLength, 0);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.System, (byte)SystFuncCode.IDN, 0x00);
                return ReceiveString(cmd, expect, out info);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 获取硬件配置信息
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public int GetDeviceConfig(out DAQConfig config)
        {
            // config is assigned before the try block, so the out parameter is set even when the
            // method returns the error code.
            config = new DAQConfig();
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.System, (byte)SystFuncCode.Config, 0, nDefaultDataLength, 0);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.System, (byte)SystFuncCode.Config, 0x00);
                
                byte[] bytes;
                DAQParameter para = new DAQParameter();
                // The reply must hold at least as many bytes as the unmanaged size of
                // DAQParameter, as measured by Marshal.SizeOf.
                int len = Marshal.SizeOf(para);
                // Makes up to three send-and-read attempts, 1 ms apart. A success breaks out with
                // count still above zero, while three failures take count from 3 to 2 to 1 to 0
                // and return ERROR_RETURN_INVALID instead of throwing.
                int count = 3;
                do
                {
                    SendCmd(cmd);
                    CmdResult get = ReceiveAndVerify(expect, out bytes);
                    // A reply that passes its checks but is too short counts as a failed attempt,
                    // the same as a rejected one.
                    if(get.IsOk && bytes.Length >= len)
                    {
                        break;
                    }
                    count--;
                    System.Threading.Thread.Sleep(1);
                }
                while (count > 0);
                if(count <= 0)
                {
                    return DAQConst.ERROR_RETURN_INVALID;
                }
                // Copies the first len payload bytes into unmanaged memory and reads them back as
                // a DAQParameter, so the struct's marshaled layout decides how the bytes map to
                // fields. Any extra trailing bytes are ignored.
                IntPtr addr = Marshal.AllocHGlobal(len);
                Marshal.Copy(bytes, 0, addr, len);
                para = (DAQParameter)Marshal.PtrToStructure(addr, typeof(DAQParameter));
                Marshal.FreeHGlobal(addr);
                // The config is filled only from a structure that was read in full.
                config.Init(para);
                return 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //--------------------------------------------------------------------------------------------------
        // 数字功能        
        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// 设置DIO方向
        /// </summary>
        /// <param name="port">0-32</param>
        /// <param name="direction">1  为out, 0  为in</param>
        /// <returns></returns>
        public int SetDIODirection(int port, int direction)
        {
            try
            {
                // The port goes in the channel byte and the direction in the 4-byte value field.
                // Convert.ToByte throws for ports outside 0..255.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.Direction, Convert.ToByte(port), nDefaultDataLength, direction);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.Direction, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置DIO状态
        /// </summary>
        /// <param name="port">0-32</param>
        /// <param name="value">1  为out, 0  为in</param>
        /// <returns></returns>
        public int SetDIOState(int port, int value)
        {
            try
            {
                // Uses the same layout as SetDIODirection, with value sent as the port's output
                // state.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.DOState, Convert.ToByte(port), nDefaultDataLength, value);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.DOState, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 获取DIO状态
        /// </summary>
        /// <param name="port">0-32</param>
        /// <param name="value">小端模式 1  为out, 0  为in</param>
        /// <returns></returns>
        public int GetDIOState(int port, ref int value)
        {
            try
            {
                // Sends the request with value 0. ReceiveInt decodes the 4-byte state from the
                // reply, and it is copied to value only after ReceiveInt returns.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port), nDefaultDataLength, 0x00);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port));
                int val = 0;
                int result = ReceiveInt(cmd, expect, out val);
                value = val;
                return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置DIO line方向
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line">line的序号，从0开始，line的序号最大不能超过这个端口line的最大数目</param>
        /// <param name="direction">对应line的方向</param>
        /// <returns></returns>
        public int SetDIOLineDirection(int port, int line, DIODirection direction)
        {
            try
            {
                int value = (byte)direction;
                line = line << 8;
                value = value | line;
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.LineDirection, Convert.ToByte(port), nDefaultDataLength, value);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.LineDirection, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置DIO line 状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line">line的序号，从0开始，line的序号最大不能超过这个端口line的最大数目</param>
        /// <param name="level">对应line的电平设置，0:非高电平，1:高电平</param>
        /// <returns></returns>
        public int SetDIOLineState(int port, int line, DIOLevel level)
        {
            try
            {
                int value = (byte)level;
                line = line << 8;
                value = value | line;
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.LineDOState, Convert.ToByte(port), nDefaultDataLength, value);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.LineDOState, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 获取DIO状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public int GetDIOLineState(int port, int line, ref DIOLevel level)
        {
            try
            {
                // Reads the whole port with the DIState code, as GetDIOState does, then picks out
                // one bit locally.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port), nDefaultDataLength, 0);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.DIState, Convert.ToByte(port));
                int value = 0;
                int res = ReceiveInt(cmd, expect, out value);
                //state位1 表示24位的0-23位按位表示，低电平时：对应的数值为0，高电平时对应的数值为1。高位补0
                UInt32 test = Convert.ToUInt32(1 << line);
                if ((test & value) == test)
                {
                    level = DIOLevel.High;
                }
                else
                {
                    level = DIOLevel.Low;
                }
                return res;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 设置pfi的duty
        /// </summary>
        /// <param name="port">DIO的通道</param>
        /// <param name="line">line的序号，从0开始，line的序号最大不能超过这个端口line的最大数目</param>
        /// <param name="duty">占空比：单位为1%，取值范围0-100.</param>
        /// <returns></returns>
        public int SetPFIDutyRate(int port, int line, int duty)
        {
            try
            {
                port = port << 4;
                port = port | line;
                int value = duty;
                // The echo is built with the same packed byte, although ReceiveAndVerify compares
                // only the type and code fields.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFIDuty, Convert.ToByte(port), nDefaultDataLength, value);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.PFIDuty, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置pfi的频率
        /// </summary>
        /// <param name="port">DIO的通道</param>
        /// <param name="line">line的序号，从0开始，line的序号最大不能超过这个端口line的最大数目</param>
        /// <param name="period_beat">定时器计数器的计数值，其中定时期的最低频率（10000000hz）
        /// 计算公式：定时期的最低频率/要设置的频率 为频率参数。最大值为FFFFFFFF.
        /// </param>
        /// <returns></returns>
        public int SetPFIFrequency(int port, int line, int periodBeat)
        {
            try
            {
                // Uses the same nibble packing as SetPFIDutyRate. By the formula above, a 1 kHz
                // output needs periodBeat = 10000000 / 1000 = 10000.
                port = port << 4;
                port = port | line;
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFIFrequency, Convert.ToByte(port), nDefaultDataLength, periodBeat);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.PFIFrequency, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置pfi开始输出波形
        /// </summary>
        /// <param name="port">DIO的通道</param>
        /// <param name="line">PFI的序号，从0开始，line的序号最大不能超过这个端口line的最大数目</param>
        /// <param name="mode">波形是立即产生还是pfi的上升沿产生</param>
        /// <returns></returns>
        public int SetPFIStart(int port, int line, Startup mode)
        {
            try
            {
                // Uses the same nibble packing, and the start mode is sent as its integer value.
                port = port << 4;
                port = port | line;
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFIStart, Convert.ToByte(port), nDefaultDataLength, (int)mode);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.PFIStart, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置触发ai的触发输入
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="edge"></param>
        /// <returns></returns>
        public int SetPFITriAI(int port, int line, CTEdge edge)
        {
            try
            {
                // Uses the same nibble packing, with the edge enum in the value field.
                port = port << 4;
                port = port | line;
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFITriAI, Convert.ToByte(port), nDefaultDataLength, (int)edge);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.PFITriAI, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置触发ao的触发输入
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="edge"></param>
        /// <returns></returns>
        public int SetPFITriAO(int port, int line, CTEdge edge)
        {
            try
            {
                // Uses the same packing as SetPFITriAI, with the AO trigger function code.
                port = port << 4;
                port = port | line;
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DIO, (byte)DIOFuncCode.PFITriAO, Convert.ToByte(port), nDefaultDataLength, (int)edge);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DIO, (byte)DIOFuncCode.PFITriAO, Convert.ToByte(port));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //--------------------------------------------------------------------------------------------------
        // 模拟量输出
        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// 设置DAC输出模式
        /// </summary>
        /// <param name="channel">DAC输出的通道号</param>
        /// <param name="mode">输出方式</param>
        /// <returns></returns>
        public int SetDACOutputMode(int channel, DACModeValue mode)
        {
            try
            {
                // The DAC channel goes in the channel byte and the integer value of the mode enum
                // in the value field.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.Mode, Convert.ToByte(channel), nDefaultDataLength,(int)mode);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DAC, (byte)DACFuncCode.Mode, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置DAC输出电平
        /// </summary>
        /// <param name="channel">DAC输出的通道号</param>
        /// <param name="volt">设置的电压</param>
        /// <returns></returns>
        public int SetDACOutputVolt(int channel,int volt)
        {
            try
            {
                // The volt integer is sent unchanged in the 4-byte value field; no scaling is done
                // here.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.Volt, Convert.ToByte(channel), nDefaultDataLength, volt);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DAC, (byte)DACFuncCode.Volt, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 设置dac更新速率
        /// </summary>
        /// <param name="channel">dac通道</param>
        /// <param name="beat">时钟，输出更新速率计算公式为：10000000hz/寄存器值。最小频率为10hz，最大频率为1MHz，对应的数值范围为10-1000000.针对波形发生器无效。</param>
        /// <returns></returns>
        public int SetDACUpdateRate(int channel, int beat)
        {
            try
            {
                // By the formula above, a 10 kHz update rate needs beat = 10000000 / 10000 = 1000.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.UpdateRate, Convert.ToByte(channel), nDefaultDataLength, beat);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DAC, (byte)DACFuncCode.UpdateRate, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 发送波形数据:
        /// 默认每帧400个字节
        /// 可以自指定每帧字节数 但不能超过480个字节
        /// </summary>
        /// <param name="channel">DAC通道号</param>
        /// <param name="data">发送的数据，不管数据量所少，将全部发送</param>
        /// <returns></returns>
        public int SendDACWave(int channel, byte[] data,int bytesPerFrame= 400)
        {
            try
            {
                // cnt adds up the result code of each frame. ExecuteCmd throws on a frame that is
                // rejected twice, so the sum covers only accepted frames, and the remaining frames
                // are not sent.
                int cnt = 0;
                int total = data.Length;
                byte[] frameData = new byte[bytesPerFrame];

                // Sends the full frames first. For 1000 bytes at 400 per frame, this loop sends
                // bytes 0..399 and 400..799, and the last 200 bytes (from offset 800) go below as
                // a shorter frame. A bytesPerFrame of 0 raises DivideByZeroException, and an empty
                // data array sends nothing.
                for (int i = 0; i < total / bytesPerFrame; i++)
                {
                    // The one frameData buffer is reused for every full frame, and BlockCopy
                    // overwrites all bytesPerFrame bytes of it each time.
                    Array.Clear(frameData, 0, bytesPerFrame);
                    Buffer.BlockCopy(data,  bytesPerFrame * i, frameData, 0, bytesPerFrame);
                    cnt += SendFrameData(channel, frameData);
                }

                int remainLen = total % bytesPerFrame;
                if (remainLen != 0)
                {
                    // The tail gets its own array of the exact size, so that frame's length field
                    // holds remainLen instead of bytesPerFrame.
                    byte[] remainFrameData = new byte[remainLen];
                    int offset = total / bytesPerFrame * bytesPerFrame;
                    Buffer.BlockCopy(data, offset, remainFrameData, 0, remainLen);
                    cnt += SendFrameData(channel, remainFrameData);
                }
                return cnt;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置DAC开始输出
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public int SetDACStart(int channel, Startup state)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.DAC, (byte)DACFuncCode.Start, Convert.ToByte(channel), nDefaultDataLength, (int)state);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.DAC, (byte)DACFuncCode.Start, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        //--------------------------------------------------------------------------------------------------
        // 模拟量输入配置
        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// 设置Adc信号输入类型(差分输入或者单端输入)
        /// </summary>
        /// <param name="type">输入类型</param>
        /// <returns></returns>
        public int SetADCSignalType(ADCSignelType signelType)
        {
            try
            {
                // ADC settings use channel byte 0 and carry the setting in the value field.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.SignalType, 0, nDefaultDataLength, (int)signelType);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.SignalType, 0x00);
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 设置ADC收集数据方式：连续采集和有限采集
        /// </summary>
        /// <param name="mode">采集方式</param>
        /// <returns></returns>
        public int SetADCSampleMode(ADCSampleMode mode)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.SampleMode, 0, nDefaultDataLength, (int)mode);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.SampleMode, 0x00);
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置ADC输入电压范围(有效范围：正负10，正负 5，正负 2.5，正负 1)
        /// </summary>
        /// <param name="volt">电压范围(int值)</param>
        /// <returns></returns>
        public int SetADCRange(VoltRange range)
        {
            try
            {
                // The cast keeps the low 16 bits of the enum value, which then widens back to int
                // for the value field.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Range, 0, nDefaultDataLength, (ushort)range);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.Range, 0x00);
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置每个通道的采样速度
        /// </summary>
        /// <param name="sampleRate"></param>
        /// <returns></returns>
        public int SetADCSampleRate(int sampleRate)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.SampleRate, 0, nDefaultDataLength, sampleRate);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.SampleRate, 0x00);
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置有限采样的采样点数
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public int SetADCSamplePoint(int point)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Points, 0, nDefaultDataLength, point);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.Points, 0x00);
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 设置开始采样的通道：从低到高的排序 0~15：用的时候请左移下标位
        /// </summary>
        /// <param name="channels">键值对形式：0~15:采样通道,通道对应是否采集，0：采，1:不采集</param>
        /// <returns></returns>
        public int SetADCSampleChannel(int channels)
        {
            try
            {
                // channels is a bit mask with channel n at bit n, so selecting channels 0 and 2
                // sends 0b101 = 5.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Channels, 0, nDefaultDataLength, channels);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.Channels, 0x00);
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 设置ADC开始采样
        /// </summary>
        /// <param name="state">设置ADC开始的模式：立即开始还是外部信号触发开始</param>
        /// <returns></returns>
        public int SetADCStart(Startup state)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Start, 0, nDefaultDataLength, (int)state);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.Start, 0x00);
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 停止连续采集
        /// </summary>
        public void ADCStopClearBuffer()
        {
            if (dev == null)
            {
                // The endpoints are used directly below, so a missing device ends the call before
                // any timeout is changed.
                throw new Exception("DAQ device is NOT Exist! ");
            }
            try
            {
                // Uses a Start command with value 0 as the stop request. An attempt counts as done
                // only when the echo's 4-byte payload reads back as 0.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.ADC, (byte)ADCFuncCode.Start, 0, nDefaultDataLength, 0);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.ADC, (byte)ADCFuncCode.Start, 0x00);
                byte[] bytes;
                //循环停止命令5次
                int count = 5;
                // The endpoints are taken through their base type only to read and set TimeOut.
                CyUSB.CyUSBEndPoint usbEndPointIn = inEndPoint;
                CyUSB.CyUSBEndPoint usbEndPointOut = outEndPoint;
                // The current timeouts are saved so the shorter 500 ms ones used for the stop
                // attempts can be put back. The constructor relies on this to keep its 3000 ms
                // settings.
                uint orginRecvTimeout = usbEndPointIn.TimeOut;
                uint originSendTimeout = usbEndPointOut.TimeOut;
                usbEndPointIn.TimeOut = 500;
                usbEndPointOut.TimeOut = 500;
                // Exceptions inside an attempt are swallowed so the next try still runs. With the
                // post-decrement test, count 5 lets the body run up to six times, and the loop
                // ends without an error if the device never echoes 0.
                do
                {
                    try
                    {
                        if (SendCmd(cmd) == 0 && ReceiveAndVerify(expect, out bytes).IsOk)
                        {
                            // A payload shorter than four bytes makes ToInt32 throw, and the empty
                            // catch counts that as a failed attempt.
                            int val = BitConverter.ToInt32(bytes, 0);
                            if (val == 0x00)
                            {
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                while (count-- > 0);
                // These lines are reached whether or not an attempt succeeded, because the inner
                // catch keeps exceptions inside the loop.
                usbEndPointIn.TimeOut = orginRecvTimeout;
                usbEndPointOut.TimeOut = originSendTimeout;
            }
            catch (Exception e)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]ADCStopClearBuffer", e);
            }
        }
        //--------------------------------------------------------------------------------------------------
        // 计数器功能
        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// 设置CT功能
        /// </summary>
        /// <param name="channel">计数器的序号</param>
        /// <param name="mode">计数器的工作模式</param>
        /// <returns></returns>
        public int SetCTMode(int channel, CTMode mode)
        {
            try
            {
                // Counter commands carry the counter index in the channel byte and the setting in
                // the value field.
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Mode, Convert.ToByte(channel), nDefaultDataLength, (int)mode);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.Couter, (byte)CTFuncCode.Mode, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        ///  设置CT开始边沿
        /// </summary>
        /// <param name="channel">计数器的序号</param>
        /// <param name="edge">CT开始边沿</param>
        /// <returns></returns>
        public int SetCTEdge(int channel, CTEdge edge)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Edge, Convert.ToByte(channel), nDefaultDataLength, (int)edge);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.Couter, (byte)CTFuncCode.Edge, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 设置CT开始模式
        /// </summary>
        /// <param name="channel">计数器的序号</param>
        /// <param name="state">开始模式</param>
        /// <returns></returns>
        public int SetCTStart(int channel, Startup state)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Start, Convert.ToByte(channel), nDefaultDataLength, (int)state);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.Couter, (byte)CTFuncCode.Start, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 获取CT计数值
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetCTValue(int channel, ref uint value)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.Catch, Convert.ToByte(channel), nDefaultDataLength, 0);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.Couter, (byte)CTFuncCode.Catch, Convert.ToByte(channel));
                int val;
                int res = ReceiveInt(cmd, expect, out val);
                // The cast reinterprets the same 32 bits, so in the default unchecked context -1
                // reads back as 4294967295.
                value = (uint)val;
                return res;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 设置CT周期定数
        /// </summary>
        /// <param name="channel">计数器的序号</param>
        /// <param name="period"></param>
        /// <returns></returns>
        public int SetCTPeriodCount(int channel, int period)
        {
            try
            {
                byte[] cmd = this.CreateCMD(CmdType.Instructions, FuncType.Couter, (byte)CTFuncCode.PeriodCount, Convert.ToByte(channel), nDefaultDataLength, period);
                ExpectEcho expect = new ExpectEcho(CmdType.Return, FuncType.Couter, (byte)CTFuncCode.PeriodCount, Convert.ToByte(channel));
                return ExecuteCmd(cmd, expect);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
        #region 其它接口
        /// <summary>
        /// 采集的时候收到一包数据：一次传输16个包
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool ReceivePacketBuffer(ref byte[] datas, int packetPerXfer)
        {
            if (inEndPoint == null)
            {
                throw new Exception("Please confirm device is connected.");
            }
            // Reads packetPerXfer USB packets in one transfer. With a 512-byte maximum packet size
            // and 16 packets, that is 8192 bytes.
            int len = inEndPoint.MaxPktSize * packetPerXfer;
            inEndPoint.XferSize = len;
            if (datas == null || datas.Length < len)
            {
                // datas is replaced only when it is missing or too small, so a reused buffer can
                // be longer than the data just read.
                datas = new byte[len];
            }
            // Only success or failure is returned; the byte count that XferData puts in len is not
            // passed back to the caller.
            return inEndPoint.XferData(ref datas, ref len);
        }

        /// <summary>
        /// 接收指定固定格式包的数量
        /// </summary>
        /// <param name="buf">输出完整的512格式包</param>
        /// <param name="packetNum">指定512包格式包的数量</param>
        /// <returns></returns>
        public bool ReceivePacketsData(ref byte[] buf, ref int packetNum)
        {
            if (inEndPoint == null)
            {
                throw new Exception("Please confirm device is connected.");
            }
            //frameSize 512
            int packetLen = packetNum * nFrameLength;
            if (buf == null || buf.Length < packetLen)
            {
                buf = new byte[packetLen];
            }

            // leftData counts packets already read, and recvLen is the byte offset in buf where
            // the next transfer is appended.
            int leftData = 0;
            int recvLen = 0;
            // Transfers start at 128 packets each and shrink near the end. readData is sized once
            // for the largest chunk and reused for every transfer.
            int onePacketPerXfer = 128;
            int packetPerXfer = nPacketPerXfer;

            int maxDataPerXfer = inEndPoint.MaxPktSize * onePacketPerXfer;
            inEndPoint.XferSize = maxDataPerXfer;
            int len;
            byte[] readData = new byte[maxDataPerXfer];
            while (leftData < packetNum)
            {
                int left = packetNum - leftData;
                // Shrinks the chunk when fewer packets remain: it halves while above 16, and once
                // at 16 or below it drops to exactly the remaining count. For 300 packets: 128,
                // 128, then with 44 left it halves 128 to 64 to 32 and reads 32, then with 12 left
                // it halves 32 to 16 and sets 12; 128 + 128 + 32 + 12 = 300. The chunk never grows
                // back.
                while (left < onePacketPerXfer)
                {
                    if (onePacketPerXfer > packetPerXfer)
                    {
                        onePacketPerXfer = onePacketPerXfer >> 1;
                    }
                    else
                    {
                        if (left >= onePacketPerXfer)
                        {
                            break;
                        }
                        onePacketPerXfer = left;
                        break;
                    }
                }
                // The transfer size is reset for every chunk because the shrinking step may have
                // changed it.
                maxDataPerXfer = inEndPoint.MaxPktSize * onePacketPerXfer;
                inEndPoint.XferSize = maxDataPerXfer;
                len = maxDataPerXfer;

                // On a failed transfer, packetNum is set to the packets counted before it and
                // false is returned, so the caller can tell how many chunks finished.
                if (!inEndPoint.XferData(ref readData, ref len))
                {
                    packetNum = leftData;
                    return false;
                }
                // Copies the byte count the transfer reported, appending at recvLen. leftData
                // still moves forward by the full chunk size even if len came back smaller.
                Array.Copy(readData, 0, buf, recvLen, len);
                recvLen += len;
                leftData += onePacketPerXfer;
            }

            packetNum = leftData;
            return true;
        }

        /// <summary>
        /// 接收连续采样数据(设定长度)
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public bool ReceiveSampleData(ref byte[] buf, ref int len, ref string msg)
        {
            //普通数据载荷大小
            int payloadSize = nPayloadSize;
            // data starts as null, so ReceivePacketsData allocates it at exactly the size of the
            // requested frames.
            byte[] data = null;
            // Rounds up to whole 480-byte payloads: len 1000 gives 2 with remainder 40, so 3
            // frames (1536 bytes) are requested.
            int packetCount = len / payloadSize;
            if (len % payloadSize != 0)
                packetCount++;
            bool res = ReceivePacketsData(ref data, ref packetCount);
            if (res)
            {
                if (buf == null || buf.Length < len)
                {
                    // The output buffer is reallocated only when it is missing or shorter than
                    // len.
                    buf = new byte[len];
                }
                int curLen = 0;
                for (int i = 0; i < packetCount; i++)
                {
                    // Cuts frame i out of the raw buffer. Its payload is used only if it has the
                    // full 512 bytes, passes CheckSum, and carries the Data command type.
                    byte[] frame = data.SubBytes(i * nFrameLength, nFrameLength);
                    //判断一包数据块是否有效数据
                    if (frame != null && frame.Length == nFrameLength)
                    {
                        //验证数据正确性 6:代表有效的采样数据
                        if (CheckSum(frame) && frame[6] == (byte)CmdType.Data)
                        {
                            // Reads the payload length from the little-endian field at bytes
                            // 10..11.
                            int cmdLen = frame[LengthFieldIndex] + (frame[11] << 8);
                            byte[] cmdData = frame.SubBytes(nDataPos, cmdLen);
                            //最后一次数据
                            if ((curLen + cmdLen) > len)
                            {
                                cmdLen = len - curLen;
                            }

                            if (cmdData != null && cmdData.Length >= cmdLen)
                            {
                                Array.Copy(cmdData, 0, buf, curLen, cmdLen);
                                curLen += cmdLen;
                            }
                        }
                        else
                        {
                            // A rejected frame is logged with its identifier bytes and the four
                            // bytes from the length field (decoded by Bytes2Int), then skipped.
                            // Skipped frames leave buf with fewer than len filled bytes, and
                            // curLen is not reported to the caller.
                            int errorInfo = frame.Bytes2Int(LengthFieldIndex, nCheckSum);
                            LogUtils.Error(string.Format("[Receive Data Error]:cmd type[{0}], ", frame[6])
                                + string.Format("function type[{0}], function code[{1}], ", frame[7], frame[8])
                                + string.Format("data[{0}]", errorInfo));
                        }
                    }
                    else
                    {
                        int receivedLen = 0;
                        if (frame != null)
                        {
                            receivedLen = frame.Length;
                        }
                        LogUtils.Error(string.Format("[Receive Data Error]: receive length:{0}", receivedLen));
                    }
                }
            }
            else
            {
                // On failure, len is overwritten with the byte size of the frames counted by
                // ReceivePacketsData, and the last of those frames is summarized into msg if its
                // checksum holds.
                len = packetCount * nFrameLength;
                byte[] lastFrame = data.SubBytes(len - FT820XDriver.nFrameLength, FT820XDriver.nFrameLength);
                if (lastFrame != null && lastFrame.Length == FT820XDriver.nFrameLength && CheckSum(lastFrame))
                {
                    int payloadLen = lastFrame[LengthFieldIndex] + (lastFrame[11] << 8);
                    // Takes that frame's payload, then its last 12 bytes (nDataPos is used here as
                    // the count), and formats them as hex for the message.
                    string str = DataConvert.Bytes2Hex(lastFrame.SubBytes(nDataPos, payloadLen).SubBytes(payloadLen - nDataPos, nDataPos));
                    msg = string.Format("payloadLen = {0},hex last 12 byte:{1}", payloadLen, str);
                }
            }
            // msg is written only on the failure path with a valid last frame; in every other case
            // it keeps the caller's value.
            return res;
        }

        /// <summary>
        /// 验证数据校验和
        /// </summary>
        /// <param name="buf">数据</param>
        /// <returns></returns>
        public bool CheckSum(byte[] buf)
        {
            try
            {
                // The buffer must be longer than 20 bytes, so a buffer of exactly 20 bytes returns
                // false.
                if (buf == null || buf.Length <= nCmdLength)
                    return false;

                // A 4-byte command reply puts chkPos at 16, so bytes 6..15 are summed and compared
                // with the int at 16..19. A 480-byte payload puts chkPos at 492.
                int dataLen = buf[LengthFieldIndex] + (buf[11] << 8);
                int chkPos = nDataPos + dataLen;
                //检查是否接收到校验和
                if (chkPos + 4 > buf.Length)
                {
                    // A length field that points past the end of the buffer makes the check fail
                    // instead of reading out of range.
                    return false;
                }
                int checkSum = BitConverter.ToInt32(buf, chkPos);
                //计算校验和
                int sumVal = 0;
                for (int i = 6; i < chkPos; i++)
                {
                    sumVal += buf[i];
                }
                // The stored checksum is read in host byte order, the same order CreateCMD and
                // CreateFrameData used when writing it.
                return sumVal == checkSum;
            }
            catch (Exception e)
            {
                // Exceptions from inside the check are rethrown with the device id attached.
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "]Checksum Error", e);
            }
        }
        /// <summary>
        /// 清空DAQ接收端USB端点内部缓存
        /// </summary>
        private void ClearUsbBuffer()
        {
            // Without an in endpoint there is nothing to drain.
            if (inEndPoint == null)
            {
                return;
            }
            try
            {
                int dataLen = nFrameLength;
                byte[] data = new byte[nFrameLength];
                uint time = inEndPoint.TimeOut;
                // A short 200 ms timeout makes the drain end quickly once no more data is waiting;
                // the saved timeout is restored after the loop.
                inEndPoint.TimeOut = 200;
                // Keeps reading 512-byte frames while each transfer succeeds and returns a full
                // frame, and stops at the first failure, timeout or short read. dataLen is reset
                // on every pass because XferData overwrites it with the count received.
                do
                {
                    dataLen = nFrameLength;
                }
                while (inEndPoint.XferData(ref data, ref dataLen) && dataLen >= nFrameLength);
                inEndPoint.TimeOut = time;
            }
            catch (Exception e)
            {
                throw new Exception("[" + DriverHelper.GetDeviceId(dev) + "] Clear DAQ Receive Buffer Fail", e);
            }
        }
        #endregion
    }
}
