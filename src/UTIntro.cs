/*
 * Plays a chain of intro video clips one after another through a single VideoPlayer into a
 * RenderTexture that a RawImage displays, and tells introScreen once every clip is done. The
 * intro, clips and rawAnimator arrays are indexed together by introIndex. Update drives the
 * timing: while isIntroFinished is false it counts clipDurationDelta, and when the clip's time is
 * up RefreshClips fades the image and advances the index. SetOtherIntro then loads the next clip
 * and sets isOnDelay, so that a short delay later StartNext plays it. Without a gamepad, a
 * controller hint shows for six seconds first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class UTIntro : MonoBehaviour
{
    private const float CONTROLLER_ADVICE_DURATION = 6f;
    private const float DELAY_BETWEEN_INTROS = 0.25f;

    [SerializeField] private VideoPlayer vPlayer;

    [SerializeField] private RawImage[] intro;
    [SerializeField] private VideoClip[] clips;
    [SerializeField] private Animator[] rawAnimator;

    [SerializeField] private IntroScreen introScreen;
    [SerializeField] private Animator controllerAdviseScreen;

    private RenderTexture textr;

    private float clipDurationDelta;
    private float clipDuration;

    private int introIndex;

    private bool isIntroFinished, isOnDelay;

    private void Start()
    {
        vPlayer.clip = clips[introIndex];
        // The clip's length plus one second; a 5 s clip gives 6 s before RefreshClips fades it.
        clipDuration = (float)vPlayer.length + 1;

        if (Gamepad.all.Count == 0)
        {
            controllerAdviseScreen.gameObject.SetActive(true);
            // The clip timer waits while the hint shows; ControllerAdvice starts it again.
            isIntroFinished = true;
            StartCoroutine(ControllerAdvice());
            return;
        }

        controllerAdviseScreen.gameObject.SetActive(false);

        vPlayer.Prepare();
        // WaitForPrepare removes this handler again, so it runs once per Prepare.
        vPlayer.prepareCompleted += OnPrepare;
    }

    private void OnPrepare(VideoPlayer source)
    {
        StartCoroutine(WaitForPrepare());
    }

    private void RefreshClips()
    {
        isIntroFinished = true;
        // Moving the fading image to the last sibling draws it above the other UI images, so its
        // fade is seen over the next one.
        rawAnimator[introIndex].SetTrigger("Fade");
        intro[introIndex].transform.SetAsLastSibling();
        introIndex++;

        // After the last clip introIndex equals intro.Length; SetOtherIntro then reports the end
        // instead of loading a clip.
        if (introIndex < intro.Length)
            intro[introIndex].enabled = true;
    }

    private void SetCurrentIntroActive()
    {
        intro[introIndex].enabled = true;
    }

    private void StartNext()
    {
        clipDurationDelta = 0;
        isOnDelay = false;
        isIntroFinished = false;
        clipDurationDelta = 0;
        intro[introIndex].color = Color.white;
        vPlayer.Play();
    }

    public void SetOtherIntro()
    {
        if (introIndex >= intro.Length)
        {
            introScreen.IntroIsFinished();
            return;
        }

        isOnDelay = true;
        // introIndex - 1 is the image that just faded, so RefreshClips must have advanced the
        // index before this call.
        intro[introIndex - 1].enabled = false;

        vPlayer.clip = clips[introIndex];
        vPlayer.Stop();

        // A new target at the current screen size, with an 8-bit depth buffer, for the next clip.
        textr = new RenderTexture(Screen.width, Screen.height, 8);
        vPlayer.targetTexture = textr;
        intro[introIndex].texture = textr;

        vPlayer.frame = 0;
        isIntroFinished = false;
        clipDurationDelta = 0;
        clipDuration = (float)vPlayer.length + 1;

        vPlayer.Prepare();

        // The new image is enabled only once playback has started.
        vPlayer.started += (VideoPlayer a) =>
        {
            SetCurrentIntroActive();
        };
    }

    private void Update()
    {
        if (!isIntroFinished)
        {
            clipDurationDelta += Time.deltaTime;

            // 0.25 s after SetOtherIntro, StartNext plays the clip and clears the delay flag and
            // the timer, so the clip's own timing starts from zero.
            if (isOnDelay && clipDurationDelta >= DELAY_BETWEEN_INTROS)
            {
                StartNext();
                return;
            }

            if (clipDurationDelta >= clipDuration)
                RefreshClips();
        }
    }

    private IEnumerator ControllerAdvice()
    {
        yield return new WaitForSeconds(CONTROLLER_ADVICE_DURATION);

        controllerAdviseScreen.gameObject.SetActive(false);
        isIntroFinished = false;

        vPlayer.Prepare();
        vPlayer.prepareCompleted += OnPrepare;
    }

    private IEnumerator WaitForPrepare() //Only works sometimes without the yield, this "fixes it"
    {
        // Waits until the end of the frame before the texture is set up and playback starts.
        yield return new WaitForEndOfFrame();
        textr = new RenderTexture(Screen.width, Screen.height, 8);
        vPlayer.targetTexture = textr;
        // This path serves only the opening clip, so it always uses the first image.
        intro[0].texture = textr;
        intro[0].color = Color.white;
        vPlayer.prepareCompleted -= OnPrepare;
        vPlayer.Play();
    }
}
