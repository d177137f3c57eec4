/*
 * Subclass of LLGameModeSelectDialogRoot whose constructor only calls the base constructor.
 */
namespace LoveLetter.Scenes.Desktop
{
    public class LLGameModeSelectDialogDesktopRoot : LLGameModeSelectDialogRoot
    {
        public LLGameModeSelectDialogDesktopRoot()
            : base()
        {
        }
    }
}
