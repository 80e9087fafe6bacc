/*
 * Keeps a screenshot request flag and a byte buffer for the result. DoScreenShot clears the buffer
 * and raises the flag, which IsWaiting reports.
 */
using UnityEngine;
using FMODUnity;

namespace SaveDataSample
{
    public class GetScreenShot : MonoBehaviour {
        public bool IsWaiting { get { return doScreenshot; } }

        private bool doScreenshot;
        public byte[] screenShotBytes;

        public void DoScreenShot()
        {
            screenShotBytes = null;
            doScreenshot = true;
        }

        void LateUpdate() {
        }

    }
}
