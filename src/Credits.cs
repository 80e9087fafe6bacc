/*
 * Runs the credits scene. Start fades in and starts the FMOD music with an end-of-game parameter,
 * and SetCredits runs when the fade-in completes. Update then moves through up to three timed
 * phases: a 10.5 s thank-you screen (only when arriving from the end of the game), a 3 s pause,
 * and an 80.5 s scroll of cont from y -200 to 5950 along speedUpCurve. When the scroll ends, or on
 * a pause press where allowed, LoadOut fades out and loads scene 2 or scene 1.
 */
using UnityEngine;
using FMODUnity;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Credits : MonoBehaviour
{
    /// <summary>
    /// Static so the caller can set it before this scene loads; it is cleared once the thank-you
    /// screen ends, and Start keeps its value to pick the scene LoadOut loads.
    /// </summary>
    public static bool isWithThankYouScreen;
    private bool isFromEndOfGame;

    private const float THANK_YOU_DURATION = 10.5f;
    private const float DELAY_DURATION = 3f;

    private const float START_POS_Y = -200f;
    private const float END_POS_Y = 5950f;

    /// <summary>
    /// Seconds for creditsDelta to go from 0 to 1; for example, after 40.25 s of scrolling
    /// creditsDelta is 0.5 and speedUpCurve maps that to the position factor.
    /// </summary>
    private const float CREDITS_DURATION = 80.5f;

    [SerializeField] private StudioEventEmitter emitter;
    [SerializeField] private RectTransform cont;
    [SerializeField] private GameObject thankYouScreen;
    [SerializeField] private InputManager pInput;
    [SerializeField] private AnimationCurve speedUpCurve;

    private bool canPlayerInteract;

    private bool isCreditsMoving;
    private bool isOnDelay;

    private float delayDelta;
    private float creditsDelta;
    private float lerpDelta01;

    private bool isLoadingOut;

    // Start is called before the first frame update
    void Start()
    {
        // SetCredits is the fade-in's completion callback, so the panels are only shown or hidden
        // once the transition calls it.
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_IN, transform, .5f, SetCredits);

        pInput.Init(Player.PLAYER_INDEX.PLAYER_1);

        emitter.SetParameter("Fade Out", 0);

        var system = FMODUnity.RuntimeManager.StudioSystem;
        // Sets a global FMOD Studio parameter, so it applies to every event, not just this
        // emitter.
        system.setParameterByName("Credits from EOG", isWithThankYouScreen ? 1 : 0);
        isFromEndOfGame = isWithThankYouScreen;

        emitter.Play();
    }

    private void SetCredits()
    {
        creditsDelta = 0;

        if (isWithThankYouScreen)
        {
            cont.gameObject.SetActive(false);

            thankYouScreen.SetActive(true);
            // Only SetCredits sets this flag, so credits reached from the end of the game cannot
            // be skipped with pause.
            canPlayerInteract = false;
        }
        else
        {
            canPlayerInteract = true;

            isOnDelay = true;

            cont.gameObject.SetActive(true);
        }
    }

    private void LoadOut()
    {
        // Both a pause press and the end of the scroll call LoadOut, so this guard stops a second
        // fade-out and scene load.
        if (isLoadingOut) return;

        isLoadingOut = true;

        emitter.SetParameter("Fade Out", 1);

        MainMenuUIController.currentScreenAtStart = MainMenuUIController.MENU_TYPE.MAIN_MENU;
        
        // Credits that opened with the thank-you screen load scene 2, even after Update cleared the
        // flag.
        if (isFromEndOfGame)
        {
            TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, transform, 1f, () =>
            {
                SceneManager.LoadScene(2);
                DropdownMenu.isActive = false;
            });
            return;
        }

        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, transform, 1f, () =>
        {
            SceneManager.LoadScene(1);
            DropdownMenu.isActive = false;
        });
    }

    // Update is called once per frame
    void Update()
    {
        if (canPlayerInteract && pInput.ListenForClick(InputManager.PLAYER_ACTION.PAUSE))
        {
            LoadOut();
        }

            // This timer counts from the first frame, so the 0.5 s fade-in is part of the 10.5 s.
            if (isWithThankYouScreen)
            {
                delayDelta += Time.deltaTime;
                if (delayDelta >= THANK_YOU_DURATION)
                {
                    thankYouScreen.SetActive(false);
                    cont.gameObject.SetActive(true);
                    isWithThankYouScreen = false;
                    delayDelta = 0f;
                    isOnDelay = true;
                }
                return;
            }

            if (isOnDelay)
            {
                delayDelta += Time.deltaTime;
                if (delayDelta >= DELAY_DURATION)
                {
                    isCreditsMoving = true;
                    delayDelta = 0f;
                    isOnDelay = false;
                }
                return;
            }

            if (isCreditsMoving)
            {
                creditsDelta += (Time.deltaTime / CREDITS_DURATION);
                if (creditsDelta <= 1)
                {
                    lerpDelta01 = speedUpCurve.Evaluate(creditsDelta);
                } else
                {
                    // Mathf.Lerp clamps its factor to 1, so cont settles exactly at END_POS_Y
                    // before loading out.
                    lerpDelta01 = creditsDelta;
                    if (creditsDelta >= 1)
                    {
                        // Clearing this flag stops later frames from scrolling further or calling
                        // LoadOut again.
                        isCreditsMoving = false;
                        LoadOut();
                    }
                }

                cont.anchoredPosition = new Vector2(0, Mathf.Lerp(START_POS_Y, END_POS_Y, lerpDelta01));
            }
    }
}
