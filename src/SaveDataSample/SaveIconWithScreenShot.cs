/*
 * Stores a save-data mount point for a screenshot request. DoScreenShot keeps whatever mount point
 * it is given, including null, but raises the pending flag only for a non-null one.
 */
using UnityEngine;
using FMODUnity;

namespace SaveDataSample
{
    public class SaveIconWithScreenShot : MonoBehaviour {

        private bool doScreenshot;
        private Sony.PS4.SaveData.Mounting.MountPoint currentMP;

        public void DoScreenShot(Sony.PS4.SaveData.Mounting.MountPoint mp) {
            currentMP = mp;
            if (mp != null) {
                doScreenshot = true;
            }
        }

        void LateUpdate() {
            if (doScreenshot) {
            }
        }

        public void SaveIcon(Sony.PS4.SaveData.Mounting.MountPoint mp, byte[] pngBytes) {
        }
    }
}
