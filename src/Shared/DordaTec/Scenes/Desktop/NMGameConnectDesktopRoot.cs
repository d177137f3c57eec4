/*
 * Desktop variant of NMGameConnectRoot, adding no members of its own.
 */
namespace Shared.DordaTec.Scenes.Desktop
{
    public class NMGameConnectDesktopRoot : NMGameConnectRoot
    {
    }
}
