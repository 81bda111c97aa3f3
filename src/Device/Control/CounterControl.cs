/*
 * Declares two internal classes, CounterChannel and CounterControl, both without members.
 */
using BELRENIA.DorteTro.Driver.Protocol.Model;

namespace BELRENIA.DorteTro.Driver.Device.Control
{
    internal class CounterChannel
    {
    }

    internal class CounterControl
    {
    }
}
