/*
 * Runs a packing seat on a conveyor. While the player sits and a box is waiting, a timer fills an
 * on-screen indicator, and pressing interaction before it runs out folds the box, closes the exit
 * barrier and adds one to the box-folding achievement stat. If the timer fills first, Update opens
 * the exit barrier and sends the box on unfolded. Update sets canInteract again each frame the
 * timer is still running. Drive clears it along with m_boxTarget, so each box can be folded at
 * most once.
 */
using UnityEngine;

public class PackingConveyor : DriveableConveyor
{
    public const float FOLD_TIME = .6f;
    private const string FOLD_SOUND = "boxFold";
    [SerializeField]
    private Animator m_wrapperAnimator;

    void Awake()
    {
        m_onSitDown = OnSit;
    }

    public void StartFold()
    {
        FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + FOLD_SOUND);
        m_wrapperAnimator.SetTrigger("Wrap");
    }

    public void Drive()
    {
        if (!GameManager.enablePlayerInput)
        {
            return;
        }
        Driven();

        
        if (m_boxTarget == null || !m_boxTarget.boxIsReadyForAction)
        {
            return;
        }
        if (canInteract == false)
        {
            return;
        }

        if (m_playerInteracting.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            canInteract = false;
            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + BARRIER_SOUND);
            m_indication.SetActive(false);
            OpenExitBarrier(false);
            m_boxTarget.Fold();
            m_boxTarget = null;
            AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.MASTER_BOXER)?.HandleStats(1);
        }
    }

    private void OnSit()
    {
        InputManager manager = m_playerInteracting.inputManager;
        // The prompt shows the button this player's device binds to interaction. The entry barrier
        // opens only when no box is held, so a new one can come in.
        m_indication.SetButton(manager.inputType, manager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), manager.controllerType);
        
        if(m_boxTarget == null)
        {
            OpenEntryBarrier(true);
        }
    }

    void Update()
    {
        if (Dialog.isDialogEnabled || !GameManager.enablePlayerInput || WinScreenUI.instance.isWinActive|| (int)GameManager.m_instance.levelState != 0 || !isSitting)
        {
            return;
        }


        if (m_boxTarget != null)
        {
            if (!m_boxTarget.boxIsReadyForAction)
            {
                m_indication.SetActive(false);
                return;
            }
            m_indication.SetActive(true);

            timerToBoxFold += Time.deltaTime;
            // The fill is elapsed time over TARGET_TIMER, e.g. 1 s against a TARGET_TIMER of 2
            // shows 0.5.
            m_indication.UpdateFillValue(timerToBoxFold/TARGET_TIMER);
            if (timerToBoxFold < TARGET_TIMER)
            {
                canInteract = true;
                return;
            }
            OpenExitBarrier(true);
            timerToBoxFold = 0;
            

            m_boxTarget.ReturnToMoving();
            m_indication.SetActive(false);
            m_boxTarget = null;
        }
    }
}
