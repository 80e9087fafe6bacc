// Stand-in for FMOD for Unity: StudioEventEmitter, a component that owns one event instance, plays it on Start if configured and stops it on destroy if configured.
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity {
    public enum EmitterGameEvent { None, ObjectStart, ObjectDestroy }

    public class StudioEventEmitter : MonoBehaviour {
        public EventReference EventReference;
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;
        public bool AllowFadeout = true;

        EventInstance instance;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public EventInstance EventInstance => instance;

        void Start() {
            if (PlayEvent == EmitterGameEvent.ObjectStart) Play();
        }

        void OnDestroy() {
            if (StopEvent == EmitterGameEvent.ObjectDestroy) Stop();
        }

        /// <summary>
        /// An empty EventReference makes Play throw from CreateInstance in this stub, while FMOD
        /// for Unity's emitter returns without playing.
        /// </summary>
        public void Play() {
            if (!instance.isValid()) {
                instance = RuntimeManager.CreateInstance(EventReference);
                RuntimeManager.AttachInstanceToGameObject(instance, transform);
            }
            foreach (var p in parameters) instance.setParameterByName(p.Key, p.Value);
            instance.start();
        }

        public void Stop() {
            if (!instance.isValid()) return;
            instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            instance.release();
        }

        public bool IsPlaying() {
            if (!instance.isValid()) return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false) {
            parameters[name] = value;
            if (instance.isValid()) instance.setParameterByName(name, value, ignoreseekspeed);
        }
    }
}
