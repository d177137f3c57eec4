// Stand-in for the Unity engine's built-in components (Camera, Canvas, CanvasGroup, CanvasRenderer,
// AudioSource, AudioListener, ParticleSystem) and RectTransformUtility. Nothing is drawn or heard:
// they hold their values, and time-based states (an AudioSource playing, a ParticleSystem alive)
// follow the frame clock. Screen space maps to world space as world = screen - screen centre
// (a root Canvas fills the screen centred on the world origin).
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Falls back to the first enabled camera when none is tagged MainCamera, unlike Unity,
        /// which then gives null.
        /// </summary>
        public static Camera main => All().FirstOrDefault(c => c.tag == "MainCamera") ?? All().FirstOrDefault();
        public static Camera current => main;
        public static Camera[] allCameras => All().ToArray();
        public static int allCamerasCount => All().Count();
        static System.Collections.Generic.IEnumerable<Camera> All() => FindObjectsOfType<Camera>().Where(c => c.enabled);

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect => (float)pixelWidth / pixelHeight;
        public int targetDisplay { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Ignores the camera's position, projection and viewport rect, so world and screen differ
        /// only by half the screen size, unlike Unity, which projects through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => RectTransformUtility.WorldToScreen(position);
        public Vector3 ScreenToWorldPoint(Vector3 position) => RectTransformUtility.ScreenToWorld(position);
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var s = WorldToScreenPoint(position);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
        /// <summary>
        /// Renders nothing, unlike Unity, which draws the camera's view once.
        /// </summary>
        public void Render() { }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int targetDisplay { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) top = c; }
                return top;
            }
        }
        public static void ForceUpdateCanvases() { }

        /// <summary>A canvas fills its parent (the screen for a root canvas).</summary>
        internal override void OnAttached()
        {
            if (transform is RectTransform rt)
            {
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
                rt.sizeDelta = Vector2.zero; rt.anchoredPosition = Vector2.zero;
            }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        Material[] _materials = new Material[1];
        float _alpha = 1f;
        public int materialCount
        {
            get => _materials.Length;
            set { var m = new Material[System.Math.Max(0, value)]; System.Array.Copy(_materials, m, System.Math.Min(m.Length, _materials.Length)); _materials = m; }
        }
        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public bool hasPopInstruction { get; set; }
        public Texture texture { get; private set; }
        public Color color { get; private set; } = Color.white;
        public void SetMaterial(Material material, int index) { if (index >= 0 && index < _materials.Length) _materials[index] = material; }
        public void SetMaterial(Material material, Texture texture) { SetMaterial(material, 0); this.texture = texture; }
        public Material GetMaterial() => GetMaterial(0);
        public Material GetMaterial(int index) => index >= 0 && index < _materials.Length ? _materials[index] : null;
        public void SetTexture(Texture texture) => this.texture = texture;
        public void SetAlpha(float alpha) => _alpha = alpha;
        public float GetAlpha() => _alpha;
        public void SetColor(Color color) => this.color = color;
        public Color GetColor() => color;
        public void EnableRectClipping(Rect rect) { }
        public void DisableRectClipping() { }
        public void Clear() { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool _playing, _paused;
        float _startTime, _elapsedAtPause;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed => _paused ? _elapsedAtPause : (Time.unscaledTime - _startTime) * System.Math.Abs(pitch);
        /// <summary>True from Play until the clip's length has passed (never, when looping), Stop or Pause.</summary>
        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused || !isActiveAndEnabled || clip == null) return false;
                if (!loop && Elapsed >= clip.length) { _playing = false; return false; }
                return true;
            }
        }
        public float time
        {
            get => _playing && clip != null ? (loop && clip.length > 0 ? Elapsed % clip.length : System.Math.Min(Elapsed, clip.length)) : 0f;
            set { _startTime = Time.unscaledTime - value / System.Math.Max(0.0001f, System.Math.Abs(pitch)); _elapsedAtPause = value; }
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            _playing = true; _paused = false; _startTime = Time.unscaledTime;
        }
        /// <summary>
        /// The delay argument is ignored and the clip starts at once, unlike Unity, which waits
        /// that many samples.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); _startTime += delay; }
        /// <summary>
        /// Plays nothing and leaves isPlaying unchanged, unlike Unity, which plays the clip over
        /// the source's current sound.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { _playing = false; _paused = false; }
        public void Pause()
        {
            if (!_playing || _paused) return;
            _elapsedAtPause = Elapsed; _paused = true;
        }
        public void UnPause()
        {
            if (!_paused) return;
            _paused = false; _startTime = Time.unscaledTime - _elapsedAtPause / System.Math.Max(0.0001f, System.Math.Abs(pitch));
        }
        /// <summary>
        /// Does nothing, unlike Unity, which creates a temporary source at the position to play the
        /// clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) { this.color = color; colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { color = max; colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; constantMin = constant; constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A view on the system's main settings; writes go to the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }
            public float duration { get => _ps._duration; set => _ps._duration = value; }
            public bool loop { get => _ps._loop; set => _ps._loop = value; }
            public MinMaxCurve startLifetime { get => _ps._startLifetime; set => _ps._startLifetime = value; }
            public MinMaxCurve startSize { get => _ps._startSize; set => _ps._startSize = value; }
            public MinMaxCurve startSpeed { get => _ps._startSpeed; set => _ps._startSpeed = value; }
            public float simulationSpeed { get => _ps._simulationSpeed; set => _ps._simulationSpeed = value; }
            public bool playOnAwake { get => _ps._playOnAwake; set => _ps._playOnAwake = value; }
            /// <summary>
            /// Held in this view struct, not on the system, so every new main reads 0 and writes
            /// are lost with the copy, unlike Unity, where they reach the system.
            /// </summary>
            public int maxParticles { get; set; }
        }

        internal MinMaxGradient _startColor = Color.white;
        internal float _duration = 1f, _simulationSpeed = 1f;
        internal bool _loop, _playOnAwake = true;
        internal MinMaxCurve _startLifetime = 1f, _startSize = 1f, _startSpeed = 1f;
        bool _playing, _paused;
        float _startTime;

        public MainModule main => new MainModule(this);
        public float time => _playing ? (Time.time - _startTime) * _simulationSpeed : 0f;
        /// <summary>Alive from Play until its duration and particle lifetime have passed (always, when looping).</summary>
        public bool isPlaying => _playing && !_paused && gameObject.activeInHierarchy && (_loop || time < _duration + _startLifetime.constant);
        public bool isStopped => !isPlaying && !_paused;
        public bool isPaused => _paused;
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => isPlaying || (withChildren && Children().Any(c => c.isPlaying));
        /// <summary>
        /// Only 1 while playing and 0 otherwise, unlike Unity, which counts the live particles.
        /// </summary>
        public int particleCount => isPlaying ? 1 : 0;

        System.Collections.Generic.IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            if (!_paused) _startTime = Time.time;
            _playing = true; _paused = false;
            if (withChildren) foreach (var c in Children()) c.Play(false);
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        /// <summary>
        /// stopBehavior is ignored, unlike Unity, where StopEmittingAndClear also removes the live
        /// particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            _playing = false; _paused = false;
            if (withChildren) foreach (var c in Children()) c.Stop(false);
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            if (_playing) _paused = true;
            if (withChildren) foreach (var c in Children()) c.Pause(false);
        }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        /// <summary>
        /// Emit and Simulate do nothing here, unlike Unity, which spawns particles or advances the
        /// simulation.
        /// </summary>
        public void Emit(int count) { }
        public void Simulate(float t) { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public static class RectTransformUtility
    {
        internal static Vector3 WorldToScreen(Vector3 p) => new Vector3(p.x + Screen.width / 2f, p.y + Screen.height / 2f, p.z);
        internal static Vector3 ScreenToWorld(Vector3 p) => new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z);

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => WorldToScreen(worldPoint);

        /// <summary>
        /// Ignores cam and always returns true, taking the depth from rect, unlike Unity, which
        /// casts a ray from the camera and returns false when it misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            var w = ScreenToWorld(screenPoint);
            worldPoint = new Vector3(w.x, w.y, rect != null ? rect.position.z : 0f);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w);
            localPoint = rect.InverseTransformPoint(w);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            return rect.rect.Contains(local);
        }
    }
}
