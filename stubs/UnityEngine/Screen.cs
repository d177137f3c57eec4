// Stand-in for the Unity engine's Screen: a 1920x1080 desktop display at 60 Hz, full-screen window.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static partial class Screen
    {
        internal static int widthRaw = 1920, heightRaw = 1080;
        static ScreenOrientation _orientation = ScreenOrientation.LandscapeLeft;

        public static int width => widthRaw;
        public static int height => heightRaw;
        /// <summary>
        /// The value is fixed at 96 here, unlike Unity, which reports the real display's DPI.
        /// </summary>
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        /// <summary>
        /// The list is fixed here, unlike Unity, which lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static Rect safeArea => new Rect(0, 0, widthRaw, heightRaw);
        /// <summary>The display's orientation; AutoRotation lets it stay as it is.</summary>
        public static ScreenOrientation orientation
        {
            get => _orientation;
            set { if (value != ScreenOrientation.AutoRotation && value != ScreenOrientation.Unknown) _orientation = value; }
        }
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width > 0) widthRaw = width;
            if (height > 0) heightRaw = height;
            fullScreenMode = fullscreenMode;
        }
        /// <summary>
        /// The preferredRefreshRate argument is ignored here, unlike Unity, which asks the display
        /// for that rate.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate) => SetResolution(width, height, fullscreenMode);

        internal static void ResetState()
        {
            widthRaw = 1920; heightRaw = 1080; _orientation = ScreenOrientation.LandscapeLeft;
            fullScreenMode = FullScreenMode.FullScreenWindow; sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}

namespace UnityEngine
{
    /// <summary>The one display of this machine, the size of the screen.</summary>
    public sealed class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public static Display main => displays[0];
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }
}
