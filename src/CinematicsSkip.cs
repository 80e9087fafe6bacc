/*
 * Plays a localized cutscene with its music and voice, and lets player 1 pause it or hold a button
 * to skip it. Awake sets up settings and input and picks the keyboard or controller hint. Start
 * selects the localization entry for the chosen language, plays the director and creates the audio
 * event instances. Each frame, Update starts the voice once the director reaches the delay,
 * toggles the shared isPaused flag, and fills the skip bar, calling
 * CinematicsTransitionControl.LoadOut when it is full; that class stops and releases the static
 * event instances.
 */
using System;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class CinematicsSkip : MonoBehaviour
{
    [Serializable]
    public struct CinematicLocalization
    {
        [SerializeField] private GameSettings.LANGUAGE_SHORTENED lang;
        [SerializeField] private float customDelay;
        [SerializeField] private PlayableAsset[] playable;		
        [SerializeField] private EventReference voice;		
        public EventReference GetVoice() => voice;
        public PlayableAsset[] GetAsset() => playable;
        public float GetDelay() => customDelay;       
        public GameSettings.LANGUAGE_SHORTENED GetLanguage() => lang;
    }
    
    /// <summary>
    /// Static so SubtitlesManager can freeze subtitles while paused; reset in Awake because statics
    /// keep their value across scene loads.
    /// </summary>
    public static bool isPaused;
    /// <summary>
    /// With a value of 1, the fill shown equals the seconds of skip held.
    /// </summary>
    private const float SKIP_TIME = 1f;
    [SerializeField] private Animator pauseScreen;
    [SerializeField] private GameObject controllerCont;
    [SerializeField] private GameObject keyboardCont;
    [SerializeField] private InputManager playerInput;    
    [SerializeField] private float customDelay;
    /// <summary>
    /// Multiplier applied on top of the music volume setting.
    /// </summary>
    [SerializeField] private float customMusicVol = 1f;
    [SerializeField] private Image controllerBtnFill;
    [SerializeField] private Image keyboardBtnFill;
    [SerializeField] private Image keybindController;
    [SerializeField] private CinematicsTransitionControl transitionControl;
    [SerializeField] private PlayableDirector playable;
    [SerializeField] private PlayableDirector playableOtherScene;
    [SerializeField] private EventReference voice;
    [SerializeField] private EventReference music;
    [SerializeField] private TMPro.TextMeshProUGUI pausedText;
    [SerializeField] private TMPro.TextMeshProUGUI holdToSkipKeyboard;
    [SerializeField] private TMPro.TextMeshProUGUI holdToSkipController;
   
    /// <summary>
    /// Matched against the selected language; the first match overrides the voice, delay and
    /// timeline assets, and with no match the serialized defaults stay.
    /// </summary>
    [SerializeField] private CinematicLocalization[] localization;    
    
    public static FMOD.Studio.EventInstance voiceInstance;        
    public static FMOD.Studio.EventInstance musicInstance;    
    
    private bool isVoiceStarted;
    private GameSettings.InputType current;
    private Animator currentCont;
    private float currentFillDelta;

    private void Awake()
    {
        isPaused = false;
        // Settings are initialized here only if no instance exists yet.
        if (GameSettingData.instance == null)
        {
            GameSettingData.Init();
            GameSettings.Init();
        }

        playerInput.Init(Player.PLAYER_INDEX.PLAYER_1);
        current = playerInput.inputType;

        if (current == GameSettings.InputType.Controller)
        {
            currentCont = controllerCont.GetComponent<Animator>();
        }        
        else
        {
            currentCont = keyboardCont.GetComponent<Animator>();            
        }
        currentCont.gameObject.SetActive(true); 
    }

    private void Start()
    {
        foreach (var v in localization)
        {
            if (GameSettings.GetLanguageSelected() == (int)v.GetLanguage())
            {
                voice = v.GetVoice();
                customDelay = v.GetDelay();
                // Index 0 feeds the main director and index 1 the other-scene director, so an
                // entry needs two assets when playableOtherScene is set.
                playable.playableAsset = v.GetAsset()[0];
                if (playableOtherScene != null)
                {
                    playableOtherScene.playableAsset = v.GetAsset()[1];
                }
                break;
            }
        }

        playable.Play();
        
        if (!music.IsNull)
        {
            musicInstance = RuntimeManager.CreateInstance(music);
            musicInstance.start();
            musicInstance.setVolume(GameSettingData.instance.musicVol * customMusicVol);
        }
        
        if (!voice.IsNull)
        {                        
            voiceInstance = RuntimeManager.CreateInstance(voice);
            // With a zero delay the voice starts at once; otherwise Update starts it when the
            // director time reaches customDelay.
            if (customDelay == 0f)
            {
                voiceInstance.start();
            }
            // Voice volume is the music setting doubled.
            voiceInstance.setVolume(GameSettingData.instance.musicVol * 2f);
        }
      

        if (current == GameSettings.InputType.Controller)
        {
            keyboardCont.gameObject.SetActive(false);
            keybindController.sprite = UISystem.SelectButtonByName(playerInput.GetAction(InputManager.PLAYER_ACTION.INTERACTION), playerInput.controllerType);
        }
        else                    
            controllerCont.gameObject.SetActive(false);
    }

    /// <summary>
    /// SubtitlesManager passes its loaded texts here; both hint labels share the skip text.
    /// </summary>
    public void SetLang(string _skip, string _pause)
    {        
        pausedText.text = _pause.ToUpper();
        
        holdToSkipKeyboard.text = holdToSkipController.text = _skip.ToUpper();
    }
    
    /// <summary>
    /// Holding adds deltaTime up to 1, and releasing removes twice that, so holding 0.6 s then
    /// letting go for 0.3 s returns the fill to 0. The skip animation flag clears only at 0.
    /// </summary>
    private void ChangeSkipDelta(bool _val)
    {
        if (_val)
        {
            currentCont.SetBool("SkipActive", true);
            currentFillDelta = Mathf.Clamp(currentFillDelta + Time.deltaTime, 0f, 1f);
            // Reached after one second of holding. LoadOut may be called on every further frame,
            // but it acts only once.
            if (currentFillDelta == 1f)
            {
                playable.Pause();
                transitionControl.LoadOut();
            }
        }
        else
        {
            currentFillDelta = Mathf.Clamp(currentFillDelta - Time.deltaTime * 2f, 0f, 1f);
            if (currentFillDelta == 0f)
            {
                currentCont.SetBool("SkipActive", false);
            }
        }
    }

    private void SetPaused()
    {
        voiceInstance.setPaused(isPaused);
        musicInstance.setPaused(isPaused);
    }

    private void Update()
    {
        if (!isVoiceStarted)
        {
            // isVoiceStarted limits this to a single start call from Update.
            if (playable.time >= customDelay)
            {
                voiceInstance.start();
                isVoiceStarted = true;
            }
        }
        
        if (playerInput.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            isPaused = !isPaused;
            SetPaused();
            pauseScreen.SetBool("IsPaused", isPaused);
            // Pauses the director together with the audio.
            if (isPaused) playable.Pause();
            else playable.Resume();
        }
        
        if (playerInput.ListenForClickAndHold(InputManager.PLAYER_ACTION.CLICK)
            || playerInput.ListenForClickAndHold(InputManager.PLAYER_ACTION.INTERACTION))
        {
            ChangeSkipDelta(true);
        }
        else
        {
            ChangeSkipDelta(false);
        }

        // Only the fill image for the input type chosen in Awake is updated.
        switch (current)
        {
            case GameSettings.InputType.Keyboard:
                keyboardBtnFill.fillAmount = currentFillDelta / SKIP_TIME;
                break;
            case GameSettings.InputType.Controller:
                controllerBtnFill.fillAmount = currentFillDelta / SKIP_TIME;
                break;
        }
    }
}
