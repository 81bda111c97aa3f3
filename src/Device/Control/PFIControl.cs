/*
 * Declares two internal classes, PFIChannel and PFIControl, both without members.
 */
namespace BELRENIA.DorteTro.Driver.Device.Control
{
    internal class PFIChannel
    {
    }

    internal class PFIControl
    {
    }
}
