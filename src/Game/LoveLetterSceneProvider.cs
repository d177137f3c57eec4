/*
 * Builds two fixed SceneProvider instances once, when the class is first used, and hands one of
 * them out per runtime platform. Each registration pairs a base scene-root type with its desktop
 * variant. The default provider registers nine pairs as aspect overrides tied to the horizontal
 * layout orientation, while the desktop provider registers eleven as plain overrides: the same
 * nine plus the pause screen and settings roots. LoveLetterInstaller passes the chosen provider
 * into SceneDirector.
 */
using Shared.Scripts;
using Shared.Scripts.Settings;
using UnityEngine;

namespace Game
{
    public static class LoveLetterSceneProvider
    {
        /// <summary>
        /// Shared instances: every call returns one of these two objects rather than a new
        /// provider, so all callers see the same registrations.
        /// </summary>
        private static readonly SceneProvider DesktopProvider;
        private static readonly SceneProvider DefaultProvider;

        static LoveLetterSceneProvider() // static constructor : https://msdn.microsoft.com/en-GB/library/k9x6w0hc.aspx
        {
            // The pause screen and settings roots get no entry in this set; the other nine match
            // the desktop pairs but carry the horizontal orientation argument.
            DefaultProvider = new SceneProvider();
            DefaultProvider.AddAspectOverride<Scenes.LLGameRoot, LoveLetter.Scenes.Desktop.LLGameDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);            
            DefaultProvider.AddAspectOverride<LLGameModeSelectDialogRoot, LoveLetter.Scenes.Desktop.LLGameModeSelectDialogDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);
            DefaultProvider.AddAspectOverride<Scenes.LLGameConfigRoot, LoveLetter.Scenes.Desktop.LLGameConfigDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);
            DefaultProvider.AddAspectOverride<global::Shared.DordaTec.Scenes.NMGameConnectRoot, global::Shared.DordaTec.Scenes.Desktop.NMGameConnectDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);
            DefaultProvider.AddAspectOverride<LoveLetter.Scenes.LLResultsSceneRoot, LoveLetter.Scenes.Desktop.LLResultsSceneDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);
            DefaultProvider.AddAspectOverride<Scenes.LLTitleRoot, LoveLetter.Scenes.Desktop.LLTitleDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);
            DefaultProvider.AddAspectOverride<LoveLetter.Scenes.LLAccoladeInfoDialogRoot, LoveLetter.Scenes.Desktop.LLAccoladeInfoDialogDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);
            DefaultProvider.AddAspectOverride<LoveLetter.Scenes.LLGuardSelectDialogRoot, LoveLetter.Scenes.LLGuardSelectDialogDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);
            DefaultProvider.AddAspectOverride<LoveLetter.Scenes.LLRoundCompleteDialogRoot, LoveLetter.Scenes.LLRoundCompleteDialogDesktopRoot>(ScreenInfo.LayoutOrientation.Horizontal);

            DesktopProvider = new SceneProvider();
            DesktopProvider.AddOverride<LLGameModeSelectDialogRoot, LoveLetter.Scenes.Desktop.LLGameModeSelectDialogDesktopRoot>();
            DesktopProvider.AddOverride<Scenes.LLGameConfigRoot, LoveLetter.Scenes.Desktop.LLGameConfigDesktopRoot>();
            DesktopProvider.AddOverride<LoveLetter.Scenes.LLPauseScreenRoot, LoveLetter.Scenes.Desktop.LLPauseScreenDesktopRoot>();
            DesktopProvider.AddOverride<Scenes.LLSettingsRoot, LoveLetter.Scenes.Desktop.LLDesktopSettingsRoot>();
            DesktopProvider.AddOverride<Scenes.LLGameRoot, LoveLetter.Scenes.Desktop.LLGameDesktopRoot>();
            DesktopProvider.AddOverride<Scenes.LLTitleRoot, LoveLetter.Scenes.Desktop.LLTitleDesktopRoot>();
            DesktopProvider.AddOverride<global::Shared.DordaTec.Scenes.NMGameConnectRoot, global::Shared.DordaTec.Scenes.Desktop.NMGameConnectDesktopRoot>();
            DesktopProvider.AddOverride<LoveLetter.Scenes.LLResultsSceneRoot, LoveLetter.Scenes.Desktop.LLResultsSceneDesktopRoot>();
            DesktopProvider.AddOverride<LoveLetter.Scenes.LLAccoladeInfoDialogRoot, LoveLetter.Scenes.Desktop.LLAccoladeInfoDialogDesktopRoot>();
            DesktopProvider.AddOverride<LoveLetter.Scenes.LLGuardSelectDialogRoot, LoveLetter.Scenes.LLGuardSelectDialogDesktopRoot>();
            DesktopProvider.AddOverride<LoveLetter.Scenes.LLRoundCompleteDialogRoot, LoveLetter.Scenes.LLRoundCompleteDialogDesktopRoot>();
        }

        /// <summary>
        /// Only the Windows and macOS player values select the desktop set; every other
        /// RuntimePlatform value falls through to the default set. Example:
        /// RuntimePlatform.OSXPlayer returns DesktopProvider, RuntimePlatform.LinuxPlayer returns
        /// DefaultProvider.
        /// </summary>
        public static SceneProvider GetProviderForPlatform(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.OSXPlayer:
                    return DesktopProvider;
            }

            return DefaultProvider;
        }
    }
}
