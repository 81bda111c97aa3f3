/*
 * Declares two internal classes, AOChannel and AOControl, both without members.
 */
namespace BELRENIA.DorteTro.Driver.Device.Control
{
    internal class AOChannel
    {
    }

    internal class AOControl
    {
    }
}
