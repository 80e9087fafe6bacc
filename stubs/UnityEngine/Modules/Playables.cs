// Stand-in for UnityEngine.Playables: the director keeps its asset and play state, and its time runs with game time while it plays (held at the asset's end); no tracks are evaluated.
using System.Collections.Generic;

namespace UnityEngine.Playables {
    public enum PlayState { Paused, Playing }

    public partial class PlayableAsset : ScriptableObject {
        public virtual double duration { get; set; }
    }

    public partial class PlayableDirector : Behaviour {
        static readonly List<PlayableDirector> s_all = new List<PlayableDirector>();
        static PlayableDirector() {
            Engine.AfterFrame += Tick;
            Engine.OnReset += s_all.Clear;
        }
        public PlayableDirector() { s_all.Add(this); }

        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0;
        public PlayState state { get; private set; }

        public void Play() => state = PlayState.Playing;
        public void Pause() => state = PlayState.Paused;
        public void Resume() => state = PlayState.Playing;

        static void Tick() {
            s_all.RemoveAll(d => d == null);
            foreach (var d in s_all.ToArray()) {
                if (d.state != PlayState.Playing || d.gameObject == null || !d.gameObject.Live || !d.isActiveAndEnabled) continue;
                d.time += Time.deltaTime;
                if (d.duration > 0 && d.time >= d.duration) { d.time = d.duration; d.state = PlayState.Paused; }
            }
        }
    }
}
