/*
 * Desktop settings screen that adds no members to the shared DesktopSettingsUI.
 */
using Shared.Scripts.UI;

namespace Assets.Game.UI
{
    public class LLDesktopSettingsUI : DesktopSettingsUI
    {
    }
}
