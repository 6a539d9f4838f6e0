/*
 * Declares a public class that has no members, fields or behavior.
 */
namespace Syrorel.Net.SilverPeer.Client.Desktop
{
    public class DesktopClientStub
    {
    }
}
