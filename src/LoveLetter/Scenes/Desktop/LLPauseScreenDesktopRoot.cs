/*
 * Empty subclass of LLPauseScreenRoot, mapped as an override in DesktopProvider.
 */
namespace LoveLetter.Scenes.Desktop
{
    public class LLPauseScreenDesktopRoot : LLPauseScreenRoot
    {

    }
}
