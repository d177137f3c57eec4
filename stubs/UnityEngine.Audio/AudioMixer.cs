// Stand-in for UnityEngine.Audio: an AudioMixer holding its groups (a "Master" group unless a data
// file lists others in "groupNames") and its exposed float parameters.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public List<string> groupNames = new List<string> { "Master" };
        readonly Dictionary<string, AudioMixerGroup> _groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        internal AudioMixer() { }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }

        AudioMixerGroup Group(string path)
        {
            if (!_groups.TryGetValue(path, out var g))
                _groups[path] = g = new AudioMixerGroup { name = path.Split('/').Last(), audioMixer = this };
            return g;
        }

        /// <summary>The groups whose path contains subPath (all of them for an empty one).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groupNames.Where(p => string.IsNullOrEmpty(subPath) || p.IndexOf(subPath, System.StringComparison.OrdinalIgnoreCase) >= 0).Select(Group).ToArray();

        /// <summary>
        /// SetFloat always succeeds, and GetFloat always returns true, giving 0 for a name never
        /// set; Unity returns false for a parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { _floats.TryGetValue(name, out value); return true; }
        public bool ClearFloat(string name) => _floats.Remove(name);
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
        /// <summary>
        /// Does nothing here; Unity blends the mixer toward the weighted snapshots.
        /// </summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { }
    }

    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }
}
