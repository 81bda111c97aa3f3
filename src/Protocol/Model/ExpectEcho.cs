/*
 * Holds the four values an echo reply is expected to carry: command type, function type, function
 * code and channel. They come either from typed arguments or from a 4-byte array in that same
 * order.
 */
using BELRENIA.DorteTro.Driver.Protocol;

namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    class ExpectEcho
    {
        public CmdType cmdType;
        public FuncType funcType;
        public byte funcCode;
        public byte channel;

        public ExpectEcho(CmdType cmdType, FuncType funcType, byte funcCode, byte channel)
        {
            this.cmdType = cmdType;
            this.funcType = funcType;
            this.funcCode = funcCode;
            this.channel = channel;
        }

        public ExpectEcho(byte[] expect)
        {
            // A null array or any length other than 4 leaves every field at zero, its default
            // value.
            if(expect!=null&&expect.Length==4)
            {
                this.cmdType = (CmdType)expect[0];
                this.funcType = (FuncType)expect[1];
                this.funcCode = expect[2];
                this.channel = expect[3];
            }
        }
    }
}
