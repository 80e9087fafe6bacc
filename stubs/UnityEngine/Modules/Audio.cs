// Stand-in for UnityEngine (audio): clips are blank placeholders and sources keep their clip, volume and play state; nothing sounds.
namespace UnityEngine {
    public partial class AudioClip : Object {
        public float length { get; set; }
    }

    public partial class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }
}
