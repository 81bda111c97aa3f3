/*
 * Pairs a channel number with a growable list of sample values that starts empty.
 */
using System.Collections.Generic;

namespace BELRENIA.DorteTro.Driver.Model
{
    public class ChannelDatas
    {
        public int Channel;
        public List<double> Datas = new List<double>();

        public ChannelDatas(int channel)
        {
            Channel = channel;
        }
    }
}
