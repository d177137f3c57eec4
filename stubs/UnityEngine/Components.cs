// Stand-in for the Unity engine's built-in components (CanvasGroup, AudioSource, ...): data only.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
    }
}

namespace UnityEngine
{
    public class Sprite : Object { }
}
