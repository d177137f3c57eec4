// Stand-in for the Unity engine's Screen: a 1920x1080 display.
namespace UnityEngine
{
    public static partial class Screen
    {
        internal static int widthRaw = 1920, heightRaw = 1080;
        public static int width => widthRaw;
        public static int height => heightRaw;
    }
}
