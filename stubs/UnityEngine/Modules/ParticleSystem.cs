// Stand-in for UnityEngine (ParticleSystem): play state and module settings kept (the module structs write through to their system); no particles exist.
namespace UnityEngine {
    public partial class ParticleSystem : Component {
        public struct MinMaxCurve {
            public MinMaxCurve(float constant) { constantMin = 0f; constantMax = constant; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public MinMaxCurve startLifetime { get => m_system.m_startLifetime; set => m_system.m_startLifetime = value; }
            public bool playOnAwake { get => m_system.m_playOnAwake; set => m_system.m_playOnAwake = value; }
        }

        public struct EmissionModule {
            readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }
            public MinMaxCurve rateOverTime { get => m_system.m_rateOverTime; set => m_system.m_rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => m_system.m_rateOverDistance; set => m_system.m_rateOverDistance = value; }
        }

        MinMaxCurve m_startLifetime = 5f;
        bool m_playOnAwake = true;
        MinMaxCurve m_rateOverTime = 10f;
        MinMaxCurve m_rateOverDistance = 0f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying { get; private set; }

        // As in Unity, the child systems play and stop along with this one.
        public void Play(bool withChildren = true) { foreach (var ps in Family(withChildren)) ps.isPlaying = true; }
        /// <summary>
        /// Unity's Stop also takes a stop behaviour whose default stops emission but keeps
        /// isPlaying true until the live particles die. This stub has no such argument and clears
        /// isPlaying at once.
        /// </summary>
        public void Stop(bool withChildren = true) { foreach (var ps in Family(withChildren)) ps.isPlaying = false; }
        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
