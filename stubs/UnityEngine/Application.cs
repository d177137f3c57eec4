// Stand-in for the Unity engine's Application, SystemInfo, QualitySettings and the platform enums:
// a Linux desktop player. Settings: STUBS_DATA_PATH moves persistentDataPath, STUBS_PLATFORM (a
// RuntimePlatform name), STUBS_SYSTEM_LANGUAGE (a SystemLanguage name) and STUBS_REACHABILITY (a
// NetworkReachability name) override the defaults.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Hugarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }

    public static partial class Application
    {
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("STUBS_PLATFORM"), true, out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android;
        public static bool isConsolePlatform => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; internal set; } = true;
        public static bool runInBackground { get; set; } = true;
        public static string productName => "Game";
        public static string companyName => "Company";
        public static string identifier => "com.company.game";
        public static string version => "1.0.0";
        public static string unityVersion => "2019.4.40f1";
        public static ApplicationInstallMode installMode => ApplicationInstallMode.DeveloperBuild;
        /// <summary>The link the player was opened with: the first command-line argument holding "://", else empty.</summary>
        public static string absoluteURL => Array.Find(Environment.GetCommandLineArgs(), a => a.Contains("://")) ?? "";
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("STUBS_SYSTEM_LANGUAGE"), true, out SystemLanguage l) ? l : SystemLanguage.English;
        public static NetworkReachability internetReachability =>
            Enum.TryParse(Environment.GetEnvironmentVariable("STUBS_REACHABILITY"), true, out NetworkReachability r) ? r : NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>The folder "Data" beside the build output (not created).</summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>The AssetBundles data folder beside the build output (AssetBundle.LoadFromFile reads it).</summary>
        public static string streamingAssetsPath => AssetLoader.BundlesRoot;
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "stubs-cache");
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("STUBS_DATA_PATH");
                // Unity's Linux player keeps this path in the config folder (XDG_CONFIG_HOME, by
                // default ~/.config), while this stub uses LocalApplicationData, which .NET maps
                // to ~/.local/share on Linux.
                var p = !string.IsNullOrEmpty(env) ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity3d", companyName, productName);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void Quit() => EngineLoop.Quit();
        /// <summary>
        /// exitCode is ignored here, unlike Unity, which uses it as the process exit code on
        /// desktop players.
        /// </summary>
        public static void Quit(int exitCode) => EngineLoop.Quit();
        /// <summary>
        /// Only prints the URL, unlike Unity, which opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL " + url);
        /// <summary>
        /// Always true here, unlike Unity, which returns false for a scene that is not in the
        /// build.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;

        internal static void ResetState() { targetFrameRate = -1; isFocused = true; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => "Linux " + Environment.OSVersion.Version + " 64bit";
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Linux;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier => "00000000000000000000000000000000";
        public static int systemMemorySize => 8192;
        public static int graphicsMemorySize => 1024;
        public static string graphicsDeviceName => "Null Device";
        public static string processorType => "x86_64";
        public static int processorCount => Environment.ProcessorCount;
        public static bool supportsVibration => false;
        public const string unsupportedIdentifier = "n/a";
    }

    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        /// <summary>
        /// The level is always 0 and SetQualityLevel ignores its index here, unlike Unity, which
        /// switches to the chosen level and reports it.
        /// </summary>
        public static int GetQualityLevel() => 0;
        public static void SetQualityLevel(int index) { }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class ScreenCapture
    {
        /// <summary>No image here: logs the request.</summary>
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize) => Debug.Log("CaptureScreenshot " + filename);
    }

    public class TouchScreenKeyboard
    {
        public static Rect area => new Rect(0, 0, 0, 0);
        public static bool visible => false;
        public static bool isSupported => false;
        public static bool hideInput { get; set; }
    }

    /// <summary>The Android bridge: never reached on this platform.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) => throw new NotSupportedException("AndroidJavaObject is only on Android");
        protected AndroidJavaObject() { }
        public void Call(string methodName, params object[] args) => throw new NotSupportedException();
        public T Call<T>(string methodName, params object[] args) => throw new NotSupportedException();
        public void CallStatic(string methodName, params object[] args) => throw new NotSupportedException();
        public T CallStatic<T>(string methodName, params object[] args) => throw new NotSupportedException();
        public T Get<T>(string fieldName) => throw new NotSupportedException();
        public T GetStatic<T>(string fieldName) => throw new NotSupportedException();
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw new NotSupportedException("AndroidJavaClass is only on Android");
    }
}
