// Stand-in for AiUnity's common library: Singleton<T>, the log UI's ButtonState/IButtonStateChange, and imported empty namespaces.
namespace AiUnity.Common.Patterns
{
    /// <summary>A lazily made single instance of T, reached through the static Instance.</summary>
    public class Singleton<T> where T : class, new()
    {
        static T _instance;
        static readonly object _lock = new object();

        public static T Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_lock) return _instance ??= new T();
            }
        }

        public static bool InstanceExists => _instance != null;
    }
}

namespace AiUnity.Common.LogUI.Scripts
{
    public enum ButtonState { Pressed, Released }

    /// <summary>Handler notified by ButtonStateManager when its toggle button changes state.</summary>
    public interface IButtonStateChange : UnityEngine.EventSystems.IEventSystemHandler
    {
        void ButtonStateChange(ButtonState buttonState);
    }
}

// A namespace only exists for other assemblies if it holds a type, hence the internal markers.
namespace AiUnity.Common.Log { internal static class NamespaceMarker { } }
namespace AiUnity.Common.Extensions { internal static class NamespaceMarker { } }
namespace AiUnityCommon.Unity.Logging { internal static class NamespaceMarker { } }
