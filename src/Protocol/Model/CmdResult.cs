/*
 * Pairs a result code with its message and sets IsOk to true only when the code equals
 * DAQConst.SUCCESS, which is zero; any other value, positive or negative, counts as failure.
 */
using BELRENIA.DorteTro.Driver.Protocol;

namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    class CmdResult
    {
        public string Msg;
        public int Result;
        public bool IsOk;

        public CmdResult(int result,string msg)
        {
            this.Result = result;
            this.Msg = msg;

            if(result==DAQConst.SUCCESS)
            {
                this.IsOk = true;
            }
            else
            {
                this.IsOk = false;
            }
        }
    }
}
