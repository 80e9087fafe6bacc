/*
 * Extends the driveable conveyor into a foam-filling station. While the player is seated, Update
 * counts time from when the target box becomes ready and opens a TARGET_TIMER window. Drive lets
 * the player fill a folded, ready box with foam during that window; if the window passes, the exit
 * barrier opens and the box moves on unfilled. StartFilling and FillingAnimation animate the foam
 * object and the tube material's effect value over about one second.
 */
using UnityEngine;
using FMODUnity;

public class FillerConveyor : DriveableConveyor
{
    public const float FILLING_FOAM_DURATION = 1f;
    const string FILL_SOUND = "fillerMachine";

    [SerializeField] Animator m_screensAnimator;

    [SerializeField] Renderer m_foamTubesRenderer;
    [SerializeField] ParticleSystem m_foamFillParticle;
    [SerializeField] Transform m_foamFill;

    Material m_tubesMaterial;

    bool isFillingAnimationActive;
    bool particleIsActive;
    float fillingDeltaTime;

    Vector3 foamStartPos;
    Vector3 foamTargetPos;

    Vector3 foamStartRot;
    Vector3 foamTargetRot;


    Vector3 foamStartScale;
    Vector3 foamTargetScale;

    private void Awake()
    {
        m_tubesMaterial = m_foamTubesRenderer.material;

        // Set in Awake so the hooks are in place before any sit or climb-down can occur.
        m_onSitDown = OnSit;
        m_onClimbDown = ClimbDown;
    }


    public void Drive()
    {
        if(!GameManager.enablePlayerInput)
        {
            return;
        }

        // Driven runs first so that cancelling to stand up still works when no box is ready.
        Driven();

        if(m_boxTarget == null)
        {
            return;
        }

        if (!m_boxTarget.boxFolded)
        {
            return;
        }

        if (!m_boxTarget.boxIsReadyForAction)
        {
            return;
        }

        if(!canInteract)
        {
            return;
        }
        
        if (m_playerInteracting.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            canInteract = false;

            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BARRIER_SOUND);
            m_indication.SetActive(false);

            OpenExitBarrier(false);

            m_boxTarget.FillFoam();
            // Clearing the target stops Update's timer and release logic for this box.
            m_boxTarget = null;

            IAchievement m_achievement = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.MASTER_BOXER);
            if (m_achievement != null)
            {
                m_achievement.HandleStats(1);
            }
        }
    }

    public void StartFilling()
    {
        foamStartPos = m_foamFill.localPosition;
        foamStartRot = m_foamFill.localEulerAngles;
        foamStartScale = m_foamFill.localScale;

        // The foam sinks 0.03 units, turns 2 degrees about local Y and grows 0.03 in Y scale.
        foamTargetPos = foamStartPos - (Vector3.up * 0.03f);
        foamTargetRot = foamStartRot + (Vector3.up * 2);
        foamTargetScale = foamStartScale + (Vector3.up * 0.03f);

        particleIsActive = false;

        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + FILL_SOUND);


        fillingDeltaTime = 0f;
        isFillingAnimationActive = true;
    }

    void OnSit()
    {
        InputManager iMan = m_playerInteracting.inputManager;
        m_indication.SetButton(iMan.inputType,iMan.GetAction(InputManager.PLAYER_ACTION.INTERACTION), iMan.controllerType);
        
        if(m_boxTarget == null)
        {
            OpenEntryBarrier();
        }
    }

    void ClimbDown()
    {
        m_screensAnimator.SetTrigger("Inactive");
    }

    void FillingAnimation()
    {
        if(!isFillingAnimationActive) return;

        // Elapsed seconds are used directly as the lerp factor, so the motion completes after 1
        // second, matching FILLING_FOAM_DURATION; Vector3.Lerp clamps beyond that.
        fillingDeltaTime+=Time.deltaTime;
        m_foamFill.localPosition = Vector3.Lerp(foamStartPos,foamTargetPos,fillingDeltaTime);
        m_foamFill.localEulerAngles = Vector3.Lerp(foamStartRot,foamTargetRot,fillingDeltaTime);
        m_foamFill.localScale = Vector3.Lerp(foamStartScale,foamTargetScale,fillingDeltaTime);

        // lightness reaches 0.6 at 0.36 s, when the particles start, and about 1.67 when the
        // animation ends.
        float lightness = fillingDeltaTime / 0.6f;

        if (lightness >= 0.6f && !particleIsActive)
        {
            m_foamFillParticle.Play();
            particleIsActive = true;
        }
        m_tubesMaterial.SetFloat("_EffectorValue",lightness);

        if (fillingDeltaTime >= FILLING_FOAM_DURATION)
        {
            isFillingAnimationActive = false;
        }

    }

    private void Update() {
         if(Dialog.isDialogEnabled || !GameManager.enablePlayerInput || WinScreenUI.instance.isWinActive || GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        if(!isSitting)
        {
            return;
        }
        if (m_boxTarget != null)
        {
            if(!m_boxTarget.boxIsReadyForAction)
            {
                m_indication.SetActive(false);
                // Returning here also skips FillingAnimation, so the foam animation pauses while
                // the box is not ready.
                return;
            }


            m_indication.SetActive(true);

            timerToBoxFold +=Time.deltaTime;

            if(m_boxTarget.boxFolded)
            {
                // With the timer at 0.9 s the fill shows 0.5.
                m_indication.UpdateFillValue(timerToBoxFold / TARGET_TIMER);
            }

            if(timerToBoxFold < TARGET_TIMER)
            {
                canInteract = true;
            }

            // Once 1.8 s have passed without a fill, the box is released unfilled through the exit
            // barrier.
            if(timerToBoxFold > TARGET_TIMER)
            {
                OpenExitBarrier();
                m_boxTarget.ReturnToMoving();

                m_indication.SetActive(false);
                m_boxTarget = null;
            }

        }

        FillingAnimation();
    }
}
