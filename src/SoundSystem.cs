/*
 * Holds FMOD event path constants and plays Unity AudioClips by SOUND_TYPE, whose integer value
 * indexes the sounds array, so that array must follow the enum's order.
 */
using UnityEngine;

public class SoundSystem : MonoBehaviour
{
    public enum SOUND_TYPE
    {
        POP = 0,
        WHOOSH,
        PLACE_CONVEOYR,
        DRAGGING,
        BUTTON_CLICK,
        GRAB,
        CONVEYOR,
        BOX_BREAK,
        WIN_STAR_1,
        WIN_STAR_2,
        WIN_STAR_3,
        BOX_IN_VAN,
        CAR_MOOVING_OUT,
        AMBIENT,
        FOLD_BOX,
        CHAIR,
        BARRIER_SHUT,
        FILLER_MACHINGE,
        PAUSE_IN, 
        PAUSE_OUT, 
        PAUSE_MENU, 
        STAR_COLLECT,
        INTRO,
        MENU,
        LEVEL_SELECT_LOOP, LEVEL_SELECT_INTRO,
        WHISTLE_IN,
        WHISTLE_OUT,
        BELL
    }

    public static string SFX_PATH = "event:/Sound Effects/";
    public static string CLICK_SOUND = "event:/Sound Effects/Menu UI/click";

    public AudioClip[] sounds;
    public static SoundSystem instance;

    public void PlaySound(SOUND_TYPE _sound, float volume)
    {
        // Creates a new GameObject per call; it is destroyed once its clip has played.
        AudioSource _aus = new GameObject().AddComponent<AudioSource>();
        // E.g. BOX_BREAK is 7, so sounds[7] plays; the array needs an entry at every enum value
        // that is used.
        _aus.clip = sounds[(int)_sound];
        _aus.Play();
        Destroy(_aus.gameObject, _aus.clip.length);
        // Set after Play has started and scaled by the global sound setting, e.g. 0.5 with a
        // setting of 0.8 gives 0.4.
        _aus.volume = volume * GameSettingData.instance.soundVol;
    }
}
