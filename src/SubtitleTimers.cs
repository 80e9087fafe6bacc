/*
 * Asset holding an array of subtitle timing pairs, fillTime and duration, created from the Assets
 * menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SubtitleTimer", menuName = "ScriptableObjects/SubtitleTimer", order = 3)]
public class SubtitleTimers : ScriptableObject
{
    [System.Serializable]
    public struct Subtitle
    {
        public float fillTime;
        public float duration;
    }

    public Subtitle[] subtitleTimers;
}
