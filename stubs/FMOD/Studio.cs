// Stand-in for the FMOD Studio API: event instance, bus and studio system handles over the state kept in FMODTest; nothing sounds.
using System;
using FMODUnity;

namespace FMOD {
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio {
    public enum PLAYBACK_STATE { PLAYING = 0, STOPPED = 2, STARTING = 3 }

    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public struct EventInstance {
        internal FMODTest.Event handle;

        internal EventInstance(FMODTest.Event e) { handle = e; }

        public bool isValid() => handle != null && !handle.Destroyed;

        RESULT Do(Action<FMODTest.Event> change) {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            change(handle);
            return RESULT.OK;
        }

        /// <summary>
        /// start sets PLAYING at once; in FMOD the instance reports STARTING until the studio
        /// system's next update has started it.
        /// </summary>
        public RESULT start() => Do(e => { e.State = PLAYBACK_STATE.PLAYING; e.Starts++; });

        /// <summary>
        /// Either stop mode gives STOPPED at once, whereas FMOD keeps an ALLOWFADEOUT stop in its
        /// STOPPING state while the fade-out plays.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(e => {
            e.State = PLAYBACK_STATE.STOPPED;
            e.LastStop = mode;
            if (e.Released) e.Destroyed = true;
        });

        // A released instance lives on until it stops, as in FMOD.
        public RESULT release() => Do(e => {
            e.Released = true;
            if (e.State == PLAYBACK_STATE.STOPPED) e.Destroyed = true;
        });

        public RESULT setPaused(bool paused) => Do(e => e.Paused = paused);

        public RESULT getPlaybackState(out PLAYBACK_STATE state) {
            state = isValid() ? handle.State : default;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => Do(e => e.Parameters[name] = value);

        public RESULT setVolume(float volume) => Do(e => e.Volume = volume);

        public RESULT getVolume(out float volume) {
            volume = isValid() ? handle.Volume : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPitch(float pitch) => Do(e => e.Pitch = pitch);
    }

    public struct Bus {
        internal string path;

        internal Bus(string path) { this.path = path; }

        public RESULT setVolume(float volume) {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            FMODTest.BusVolumes[path] = volume;
            return RESULT.OK;
        }
    }

    public struct System {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) {
            FMODTest.GlobalParameters[name] = value;
            return RESULT.OK;
        }
    }
}
