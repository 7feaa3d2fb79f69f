// Stand-in for the game engine's audio (AudioClip, AudioSource, AudioListener) and ParticleSystem: no sound or particles, only their timing by Time.time.
using System;

namespace UnityEngine {
public class AudioClip : Object {
    AudioClip() { }
    public float length { get; private set; }
    // Stand-in's own: a clip of the given length in seconds.
    public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
}

public class AudioListener : Behaviour {
    public static float volume { get; set; } = 1;
}

public class AudioSource : Behaviour {
    [field: SerializeField] public AudioClip clip { get; set; }
    [field: SerializeField] public float pitch { get; set; } = 1;
    [field: SerializeField] public bool loop { get; set; }
    [field: SerializeField] public bool playOnAwake { get; set; } = true;
    float clipEnd = float.NegativeInfinity, shotsEnd = float.NegativeInfinity;

    float EndOf(AudioClip c) => Time.time + c.length / Math.Max(Math.Abs(pitch), 0.01f);
    public void Play() { if (clip != null) clipEnd = loop ? float.PositiveInfinity : EndOf(clip); }
    /// <summary>
    /// volumeScale is ignored because nothing is heard, while Unity scales the shot's volume by it.
    /// </summary>
    public void PlayOneShot(AudioClip clip, float volumeScale = 1) { if (clip != null) shotsEnd = Math.Max(shotsEnd, EndOf(clip)); }
    public void Stop() { clipEnd = shotsEnd = float.NegativeInfinity; }
    public bool isPlaying => enabled && gameObject.activeInHierarchy && Time.time < Math.Max(clipEnd, shotsEnd);
    void OnEnable() { if (playOnAwake) Play(); }
    void OnDisable() => Stop();
}

public class ParticleSystem : Component {
    [SerializeField] float m_Duration = 5;
    [SerializeField] bool m_Loop = true;
    bool playing; float start;

    public bool isPlaying => playing && gameObject.activeInHierarchy && (m_Loop || Time.time - start < m_Duration);
    public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) if (!p.isPlaying) { p.start = Time.time; p.playing = true; } }
    public MainModule main => new MainModule(this);
    public struct MainModule {
        readonly ParticleSystem system;
        internal MainModule(ParticleSystem system) { this.system = system; }
        public float duration { set => system.m_Duration = value; }
    }
    ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
}
}
