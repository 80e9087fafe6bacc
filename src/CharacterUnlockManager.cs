/*
 * Runs the skin unlock screen. UnlockSkins records each skin ID in the save, queues the skins and
 * shows them one at a time in a box that the player opens by holding the interaction input. Update
 * drives a fill meter that rises while the input is held and drains on release; a full meter calls
 * PopOff. After SetBoxOpened, a click either loads the next queued skin or starts the exit, whose
 * music fade runs in Update. FMOD parameters track the build-up and an unlock state counter.
 * SetInactive stops the audio and unsubscribes from device changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.UI;
using FMOD.Studio;
using FMODUnity;

public class CharacterUnlockManager : MonoBehaviour
{
    #region Variables
        #region Constants
            /// <summary>
            /// UNLOCK_BOX_SOUND, BUMP_SOUND and EXPLODE_SOUND are appended to SoundSystem.SFX_PATH,
            /// while CHAR_UNLOCK_MUSIC is used as a full event path.
            /// </summary>
            private const string UNLOCK_BOX_SOUND = "Crane/craneRopeLower";
            private const string BUMP_SOUND = "decompRoomEject";
            private const string CHAR_UNLOCK_MUSIC = "event:/Menus/Character Unlock";

            /// <summary>
            /// These are names of global FMOD Studio parameters set through
            /// RuntimeManager.StudioSystem, not event names.
            /// </summary>
            private const string CHAR_BUILD_UP = "Character Unlock Buildup";
            private const string CHAR_UNLOCK_STATE = "Character Unlock State";
            private const string EXPLODE_SOUND = "heavyItemHit";

            /// <summary>
            /// Number of seconds for the meter to go from empty to full while held, and also from
            /// full to empty after release.
            /// </summary>
            private const float FILL_DURATION = 2f;
            /// <summary>
            /// Number of seconds the meter must stay empty between IdleJump triggers on the box.
            /// </summary>
            private const float WOBBLE_BOX_DURATION = 3f;
        #endregion
        #region Serialized Variables
            [SerializeField]
            private Camera charCamera;
            [SerializeField]
            private RawImage characterRaw;

            [SerializeField]
            private Animator animator;
            [SerializeField]
            private Animator boxCartAnimator;
            [SerializeField]
            private Animator rayAnimator;
            [SerializeField]
            private Animator boxAnimator;
            [SerializeField]
            private Transform playerSpawnCont;

            [SerializeField]
            private InputManager pInput;
            [SerializeField]
            private TextMeshProUGUI charUnlockText;
            [SerializeField]
            private TextMeshProUGUI selectText;
            [SerializeField]
            private TextMeshProUGUI continueText;
            [SerializeField]
            private Image selectBtn;
            [SerializeField]
            private Image continueBtn;
            [SerializeField]
            private Image fillContinueController;
            [SerializeField]
            private Image fillContinueKeyboard;
            [SerializeField]
            private GameObject controllerCont;
            [SerializeField]
            private GameObject keyboardCont;
        
            [SerializeField]
            private GameObject cartShadow;





            [SerializeField]
            private AnimationCurve charBuildUpSfxCurve;
        #endregion
        #region Delegates
            /// <summary>
            /// Held in a field so that UnlockSkins and SetInactive add and remove the same delegate
            /// on InputSystem.onDeviceChange.
            /// </summary>
            Action<InputDevice, InputDeviceChange> OnDeviceChangeAction;
            private delegate void OnClickFill();
        #endregion
        #region Privates
            private bool isInteractable;
            private bool isBoxOpened;
            private float deltaWobble;
            
            /// <summary>
            /// Queue of skins still to show. Index 0 is the next skin, and LoadNextSkin removes it.
            /// </summary>
            private List<Skin> skinsToUnlockRow;
            /// <summary>
            /// Unlock state counter sent to FMOD: 0 for the first closed box, odd once a box opens,
            /// and even again when the next skin loads (0, 1, 2, 3, …).
            /// </summary>
            private int charUnlockStateMusic;

            /// <summary>
            /// Action run when the meter reaches full. Update always sets it to PopOff.
            /// </summary>
            private OnClickFill OnFill;
            private Animator playerCurrent;

            
            private EventInstance unlockInstance;
            private EventInstance unlockMusicInstance;
            
            /// <summary>
            /// Set once the last skin has been dismissed. From then on, Update only raises the
            /// music's "Fade Out" parameter.
            /// </summary>
            private bool isGoingOff;
            private float goingOffDelta;


            /// <summary>
            /// Meter value in the range 0–1, shared between Update and SetFillAmount. fillTarget is
            /// the image currently showing it, either the controller one or the keyboard one.
            /// </summary>
            private float fillAmount;
            private Image fillTarget;
        #endregion
    #endregion
    #region Startup
    private void Awake() 
    {
        OnDeviceChangeAction += SetImagesAndTexts;
    }
    private void OnEnable() 
    {
        SetButtons();


        // Music starts each time the screen opens and is stopped and released in SetInactive.
        unlockMusicInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(CHAR_UNLOCK_MUSIC));
        unlockMusicInstance.start();
        // Reset so that the first LoadNextSkin leaves the state at 0 instead of incrementing it.
        charUnlockStateMusic = 0;
    }
#endregion
    #region Important Functions
        public void UnlockSkins(Skin[] _skinsToUnlock)
        {
            // Level selection music is paused here and resumed in SetInactive.
            if(LevelSelectionManager.instance != null)
            {
                LevelSelectionManager.instance.PauseMusic(true);
            }
            

            // If the object was inactive, SetActive(true) runs OnEnable at once, which starts the
            // unlock music before the rest of this setup runs.
            gameObject.SetActive(true);
            DropdownMenu.isActive = true;
            
            // Each call creates a new screen-sized RenderTexture with a 16-bit depth buffer,
            // shared by the character camera and the RawImage.
            RenderTexture _texture = new RenderTexture(Screen.width, Screen.height, 16);
            charCamera.targetTexture = _texture;
            characterRaw.texture = _texture;
            
            SetButtons();
            // Paired with the removal in SetInactive.
            InputSystem.onDeviceChange += OnDeviceChangeAction;
            isInteractable = true;
            isBoxOpened = false;
            isGoingOff = false;
            goingOffDelta = 0f;
            
            
            skinsToUnlockRow = new List<Skin>();
            for (int i = 0; i < _skinsToUnlock.Length; i++)
            {
                // An ID is added to the save only if it is absent, but every skin is queued for
                // display, including skins already owned. The save happens once, after the loop.
                if(!GameSaveData.ReturnCurrentSaveSlot().skinsUnlocked.Contains(_skinsToUnlock[i].ID))
                {
                    GameSaveData.ReturnCurrentSaveSlot().skinsUnlocked.Add(_skinsToUnlock[i].ID);
                }
                skinsToUnlockRow.Add(_skinsToUnlock[i]);
            }
            GameSaveData.Save();
            LoadNextSkin();
        }
        /// <summary>
        /// This funciton will be called in bump animaiton events
        /// </summary>
        public void PlayBumpSoundFX()
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BUMP_SOUND);
        }

        public void SetInactive()
        {
            DropdownMenu.isActive = false;
            gameObject.SetActive(false);
            // Both instances are stopped immediately and then released. A released unlockInstance
            // is no longer valid, so SetReadyToOpen creates a new one next time.
            unlockMusicInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            unlockInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            unlockInstance.release();
            unlockMusicInstance.release();
            InputSystem.onDeviceChange -= OnDeviceChangeAction;

            if (LevelSelectionManager.instance != null)
            {
                LevelSelectionManager.instance.PauseMusic(false);
            }
            
        }

        public void SetReadyToOpen()
        {
            isInteractable = true;
            rayAnimator.SetTrigger("Appear");
            // The box sound instance is created on first use and reused for later skins; start
            // plays it again each time.
            if(!unlockInstance.isValid())
            {
                unlockInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToEventReference(SoundSystem.SFX_PATH + UNLOCK_BOX_SOUND));
            }
            unlockInstance.start();
        }

        public void LoadNextSkin()
        {
            // Leaves 0 unchanged for the first skin, giving the sequence 0 (closed), 1 (opened), 2
            // (next closed), 3 (opened), and so on.
            if(charUnlockStateMusic != 0)
                charUnlockStateMusic ++;
            
            RuntimeManager.StudioSystem.setParameterByName(CHAR_BUILD_UP, 0f);
            RuntimeManager.StudioSystem.setParameterByName(CHAR_UNLOCK_STATE, charUnlockStateMusic);

            boxAnimator.SetTrigger("Refresh");
            boxCartAnimator.SetTrigger("PopIn");
            cartShadow.SetActive(true);
            // The previous character is destroyed before the queue is checked, so an empty queue
            // leaves no character on screen.
            if(playerCurrent != null)
            {
                Destroy(playerCurrent.gameObject);
            }
            if(skinsToUnlockRow.Count == 0)
            {
                return;
            }
            playerCurrent = Instantiate(skinsToUnlockRow[0].selectionPrefab, playerSpawnCont, false).GetComponent<Animator>();
            // PlayerLevelSelection is stripped from the spawned copy. Its Animator is kept in
            // playerCurrent for the Dance flag.
            Destroy(playerCurrent.GetComponent<PlayerLevelSelection>());
            skinsToUnlockRow.RemoveAt(0);
        }

        public void SetBoxOpened()
        {
            // ALLOWFADEOUT lets the box sound end on its own fade. Interaction is turned back on
            // so that the next click reaches TryOpenAgain through Update.
            unlockInstance.stop(STOP_MODE.ALLOWFADEOUT);
            cartShadow.SetActive(false);
            isBoxOpened = true;
            isInteractable = true;
            playerCurrent.SetBool("Dance", true);
            boxAnimator.SetFloat("Wobble", 0f);
            charUnlockStateMusic ++;
            RuntimeManager.StudioSystem.setParameterByName(CHAR_UNLOCK_STATE, charUnlockStateMusic);

            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + EXPLODE_SOUND);
            
        }

        private void TryOpenAgain()
        {
            // If skins are left, interaction stays off until SetReadyToOpen turns it back on;
            // otherwise the exit starts.
            if(skinsToUnlockRow.Count > 0)
            {
                animator.SetTrigger("Refresh");
                rayAnimator.SetTrigger("Disappear"); 
                isInteractable = false;
                isBoxOpened = false;
                return;

            }
            animator.SetTrigger("PopOff");
            skinsToUnlockRow.Clear();
            // From here Update only fades the music; SetInactive is what closes the screen.
            isGoingOff = true;

        }

        private void PopOff()
        {
            // The meter and its image are reset so that the next box starts empty.
            fillAmount = 0f;
            fillTarget.fillAmount = fillAmount;
            animator.SetTrigger("Continue");
            boxAnimator.SetTrigger("Open");
            isInteractable = false;

        }

        private void SetFillAmount()
        {
            UpdateBuildup();

            // The image and the box wobble follow fillAmount only while the screen is interactable
            // and a target exists. The build-up parameter above is updated either way.
            if(fillTarget != null && isInteractable)
            {
                fillTarget.fillAmount = fillAmount;
                boxAnimator.SetFloat("Wobble", fillAmount);
            }

            // The exact comparison works because Mathf.Clamp01 returns exactly 1 once the sum
            // passes 1. Interaction is turned off before OnFill, so the meter stops changing.
            if(fillAmount == 1f)
            {
                isInteractable = false;
                OnFill();
            }
        }


        private void SetButtons()
        {
            charUnlockText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SKIN_UNLOCK)[0];
            selectText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SKIN_UNLOCK)[1];
            continueText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.SKIN_UNLOCK)[2];

            if(pInput.inputType == GameSettings.InputType.Controller)
            {
                controllerCont.SetActive(true);
                keyboardCont.SetActive(false);
                // Both prompts show the interaction binding's sprite for the current controller
                // type. The keyboard layout only swaps containers.
                selectBtn.sprite = UISystem.SelectButtonByName(pInput.GetAction(InputManager.PLAYER_ACTION.INTERACTION), pInput.controllerType);
                continueBtn.sprite = UISystem.SelectButtonByName(pInput.GetAction(InputManager.PLAYER_ACTION.INTERACTION), pInput.controllerType);
            
                return;
            }
            controllerCont.SetActive(false);
            keyboardCont.SetActive(true);
        }
        private void SetImagesAndTexts(InputDevice _i, InputDeviceChange _c)
        {
            // Any device change re-reads the input and reselects the prompt layout and texts.
            pInput.RefreshInputs();
            SetButtons();
        }


        #region Audio
            private void UpdateBuildup()
            {
                // The curve maps the meter value (0–1) to the build-up value. The trailing false
                // is setParameterByName's ignore-seek-speed argument.
                RuntimeManager.StudioSystem.setParameterByName(CHAR_BUILD_UP, charBuildUpSfxCurve.Evaluate(fillAmount), false);   
            }
        #endregion
        #region Frame Updating
            private void Update()
            {
                if(isGoingOff)
                {
                    // Fade Out rises by 2 per second, reaching 1 after half a second. Nothing else
                    // in Update runs during the exit.
                    goingOffDelta += Time.deltaTime * 2f;
                    unlockMusicInstance.setParameterByName("Fade Out", goingOffDelta);
                    return;
                }
                if(!isInteractable)
                {
                    return;
                }
                if(isBoxOpened)
                {
                    if(pInput.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
                    {
                        TryOpenAgain();
                    }
                    return;
                }

                // The IdleJump timer only advances while the meter is empty; at other times
                // deltaWobble keeps its value.
                if(fillAmount == 0f)
                {
                    deltaWobble += Time.deltaTime;
                    if(deltaWobble >= WOBBLE_BOX_DURATION)
                    {
                        boxAnimator.SetTrigger("IdleJump");
                        deltaWobble = 0f;
                    }
                }
                // Remembered so that a switch between the controller and keyboard fill images
                // during a hold can be detected.
                Image _previousFill = fillTarget;
                if(pInput.ListenForClickAndHold(InputManager.PLAYER_ACTION.INTERACTION))
                {
                    unlockInstance.setPaused(false);
                    if (pInput.inputType == GameSettings.InputType.Controller)
                    {
                        fillTarget = fillContinueController;
                        OnFill = new OnClickFill(PopOff);
                    }
                    else
                    {
                        fillTarget = fillContinueKeyboard;
                        OnFill = new OnClickFill(PopOff);
                    }
                }
                else
                {
                    // On release, the sound pauses and the meter drains at the fill rate. Pitch
                    // runs from 0.5 at empty to 1.5 at full, for example 1.0 at half.
                    unlockInstance.setPaused(true);
                    fillAmount =  Mathf.Clamp01(fillAmount - Time.deltaTime / FILL_DURATION);
                    unlockInstance.setPitch(0.5f + fillAmount);
                    
                    SetFillAmount();
                    if(fillAmount == 0f)
                    {
                        // Once the meter has drained, the target is cleared so that the next hold
                        // counts as a fresh start.
                        fillTarget = null;
                    }
                    return;
                }

                // Switching device in the middle of a hold zeroes the old image and restarts the
                // meter from 0.
                if(_previousFill != fillTarget)
                {
                    if(_previousFill != null)
                    {
                        _previousFill.fillAmount = 0f;
                    }
                    fillAmount = 0f;
                }
                // Each frame adds deltaTime/2, about 0.0083 at 60 fps, so a steady hold fills the
                // meter in 2 seconds.
                fillAmount =  Mathf.Clamp01(fillAmount + Time.deltaTime / FILL_DURATION);
                unlockInstance.setPitch(0.5f + fillAmount);
                SetFillAmount();
            }
        #endregion
    #endregion
}
