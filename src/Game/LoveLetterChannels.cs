/*
 * Names of the pub/sub channels for game-specific messages; the analytics listener subscribes to
 * all four.
 */
namespace Game
{
    public static class LoveLetterChannels
    {
        public static readonly string LLC_Tutorial = "LL-Tutorial";
        public static readonly string LLC_Achievement = "LL-Achievement";
        public static readonly string LLC_GameStart = "LL-GameStart";
        public static readonly string LLC_GameEnd = "LL-GameEnd";
    }
}
