/*
 * Runs the title screen. Once IntroIsFinished is called, it loads save and settings data,
 * localizes the prompt texts, starts the menu music and enables a mouse-driven camera tilt. After
 * a two-second hold the any-key prompt pops in, and the next key press calls TryTransitToGame,
 * which plays a transition and then loads scene 1. The static instance also works as a once-only
 * latch for that transition.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using FMOD.Studio;
using FMODUnity;

public class IntroScreen : MonoBehaviour
{
    public delegate void ActionToCall();
    public const string MENU_MUSIC_PATH = "event:/Menus/Main Menu";

    private const float SENSITIVITY = 80f;
    private const float ANGLE_Y_MAX = 4f;
    private const float ANGLE_Y_MIN = -3f;
    private const float ANGLE_X_MIN = -2f;
    private const float ANGLE_X_MAX = 1.5f;
    private const float START_DELAY = 2f;

    private const string MOUNT_NAME = "aocRoot";
    private string aocName = "content1";

    public static EventInstance introMusic;

    [SerializeField] private TextMeshProUGUI pressText;
    [SerializeField] private TextMeshProUGUI continueText;

    [SerializeField] private Transform backgroundImage;
    [SerializeField] private Transform canvas;
    [SerializeField] private Animator anyKeyItem;
    [SerializeField] private Camera m_camera;
    [SerializeField] private Animator mainSceneAnim;
    [SerializeField] private StudioEventEmitter emitter;
    [SerializeField] private LogoLocalization logoLocalization;

    public static IntroScreen instance;

    private bool isIntroFinished;
    private Vector2 deltaPos;
    private Vector2 midPoint;
    private float timerTillStart;
    private bool isInTransition;

    private void Awake()
    {
        // Creates a new Steam host object every time this component wakes.
        GameObject sw = new GameObject("SteamWorks");
        SteamManager steam = sw.AddComponent<SteamManager>();
        steam.gameObject.AddComponent<SteamHandler>();
    }

    private void Start()
    {

        instance = this;
        // midPoint starts at zero, so this leaves it at minus half the screen size. Adding the
        // mouse position in Update then gives the offset from the screen centre.
        midPoint -= new Vector2(Screen.width / 2, Screen.height / 2);

        if (FirstLevelControlMapping.instance != null)
        {
            UnityEngine.InputSystem.InputSystem.onDeviceChange += RefreshFirstLevelInput;
        }
    }


    public void CallEventAfterTime(ActionToCall _action)
    {
        StartCoroutine(CallAfterTime(_action));
    }

    /// <summary>
    /// Uses a fixed one-second delay. The coroutine belongs to this component, so it stops if the
    /// object is destroyed or deactivated first.
    /// </summary>
    private System.Collections.IEnumerator CallAfterTime(ActionToCall _action)
    {
        yield return new WaitForSeconds(1f);
        _action.Invoke();
    }

    public void IntroIsFinished()
    {

        GameSaveData.Init();
        GameSettingData.Init();
        GameSettings.Init();
        logoLocalization.enabled = true;

        pressText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.DIALOG_SKIP_TEXT)[0].ToUpper();
        continueText.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.DIALOG_SKIP_TEXT)[1].ToUpper();
        m_camera.enabled = true;
        isIntroFinished = true;
        // The static field keeps this music instance reachable after this screen's scene unloads.
        introMusic = FMODUnity.RuntimeManager.CreateInstance(FMODUnity.RuntimeManager.PathToEventReference(MENU_MUSIC_PATH));
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Menu Intro", 0);
        introMusic.start();
        mainSceneAnim.SetTrigger("PopIn");
    }

    private void RefreshFirstLevelInput(UnityEngine.InputSystem.InputDevice _i, UnityEngine.InputSystem.InputDeviceChange _c)
    {
        FirstLevelControlMapping.instance.SetInputTypeActive();
    }


    void LoadNext()
    {
        // Unsubscribing before the load stops the static InputSystem event from keeping this
        // handler after the scene is gone.
        UnityEngine.InputSystem.InputSystem.onDeviceChange -= RefreshFirstLevelInput;
        SceneManager.LoadScene(1);
    }

    public static void TryTransitToGame()
    {
        if (instance == null)
        {
            return;
        }
        instance.isInTransition = true;
        // Clearing instance after the transition starts makes any later call return early, so the
        // scene load is queued only once.
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, instance.canvas, .5f, instance.LoadNext);
        instance = null;
    }

    private void Update()
    {
        if (!isIntroFinished)
        {
            return;
        }

        deltaPos = midPoint + new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        deltaPos /= SENSITIVITY;

        // For example, on a 1920x1080 screen with the mouse at (1280, 540), the offset is (320, 0)
        // / 80 = (4, 0). That gives a pitch of clamp(0) = 0 and a yaw of -clamp(4, -3, 4) = -4
        // degrees, and the Lerp eases toward that each frame.
        deltaPos = new Vector3(Mathf.Clamp(deltaPos.y, ANGLE_X_MIN, ANGLE_X_MAX), -Mathf.Clamp(deltaPos.x, ANGLE_Y_MIN, ANGLE_Y_MAX));

        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(deltaPos), Time.deltaTime * 2f);
        backgroundImage.transform.eulerAngles = transform.eulerAngles;

        // The clamp lets the timer land exactly on 2, which fires the prompt trigger once and
        // skips this block from then on. Key presses are ignored until then.
        if (timerTillStart != START_DELAY)
        {
            timerTillStart = Mathf.Clamp(timerTillStart + Time.deltaTime, 0f, START_DELAY);
            if (timerTillStart == START_DELAY)
            {
                anyKeyItem.SetTrigger("Pop");
            }

            return;
        }
        if (isInTransition)
        {
            return;
        }

        if (Input.anyKeyDown)
        {
            TryTransitToGame();
        }

    }
}
