// Stand-in for UnityEngine.Video: the player keeps its clip, target and play state; Prepare and Play answer with prepareCompleted and started on the next frame, as the real player does; no picture is decoded.
using System.Collections.Generic;

namespace UnityEngine.Video {
    public partial class VideoClip : Object {
        public double length { get; set; }
    }

    public partial class VideoPlayer : Behaviour {
        public delegate void EventHandler(VideoPlayer source);

        static readonly List<VideoPlayer> s_pending = new List<VideoPlayer>();
        static VideoPlayer() {
            Engine.BeforeFrame += Deliver;
            Engine.OnReset += s_pending.Clear;
        }

        bool m_preparing, m_starting;

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public long frame { get; set; }
        public double length => clip != null ? clip.length : 0;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        public void Prepare() {
            if (isPrepared || m_preparing) return;
            m_preparing = true;
            if (!s_pending.Contains(this)) s_pending.Add(this);
        }
        public void Play() {
            if (isPlaying) return;
            isPlaying = true;
            Prepare();
            m_starting = true;
            if (!s_pending.Contains(this)) s_pending.Add(this);
        }
        public void Stop() {
            isPlaying = isPrepared = m_preparing = m_starting = false;
            s_pending.Remove(this);
        }

        static void Deliver() {
            foreach (var vp in s_pending.ToArray()) {
                s_pending.Remove(vp);
                if (vp == null) continue;
                // Without a clip there is nothing to prepare, and nothing is reported.
                if (vp.clip == null) { vp.m_preparing = vp.m_starting = false; continue; }
                if (vp.m_preparing) { vp.m_preparing = false; vp.isPrepared = true; vp.prepareCompleted?.Invoke(vp); }
                if (vp.m_starting && vp.isPlaying) { vp.m_starting = false; vp.started?.Invoke(vp); }
            }
        }
    }
}
