/*
 * Declares two internal classes, AIChannel and AIControl, both without members.
 */
using BELRENIA.DorteTro.Driver.Protocol.Model;

namespace BELRENIA.DorteTro.Driver.Device.Control
{
    internal class AIChannel
    {
    }

    internal class AIControl
    {
    }
}
