using UnityEngine;
using FMODUnity;

/// <summary>
/// Class to manage the vending machine.
/// </summary>
public class VendingMachine : MonoBehaviour
{
    /// <summary>
    /// Seconds the player stays locked at the machine before returning to idle.
    /// </summary>
    private const float DURATION = 3f;
    /// <summary>
    /// Range used to gather nearby players; the keybind popup uses the shorter 2.25 distance, so
    /// players between the two are tracked without being shown the prompt.
    /// </summary>
    private const float INTERACTION_DISTANCE = 2.5f;
    private const string SOUND_FX = "CoffeeMachine";

    [SerializeField] private Animator vendorAnimator;      // Animator component of the vending machine.
    [SerializeField] private Transform standPoint;         // Stand point of the player.
    [SerializeField] private Transform m_keybindPlaceholder; // Will get moved to the key above the machine
    [SerializeField] private Transform interactionPoint;   // Interaction distance of the player.

    private Player playerInAction;         // The player interacting with the machine.
    private Player[] m_playersWithinDistance; // Will contain all players in the vecinity, if any.

    private float currentDelta; // Timer that counts the duration of the animation.

    private bool isInAction; // To know when it is already interacting.

    /// <summary>
    /// Starts the machine's action sequence.
    /// </summary>
    private void StartMachine()
    {
        RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SOUND_FX);

        playerInAction.DrinkCoffee();
        isInAction = true;

        // Interaction stays disabled until ReturnIdle restores it DURATION seconds later.
        playerInAction.canPlayerInteract = false;
        vendorAnimator.SetTrigger("StartCoffee");

        // Static flag on GameManager that records the coffee was drunk.
        GameManager.CoffeeDrank = true;
    }

    /// <summary>
    /// Returns to the Idle loop after the action has ended.
    /// </summary>
    private void ReturnIdle()
    {
        isInAction = false;
        currentDelta = 0;

        playerInAction.ReturnToIdle();
        playerInAction.canPlayerInteract = true;
        playerInAction.enablePlayerMovement = true;

        // The boost is given only after the animation ends, at the same time control is returned.
        playerInAction.SetCoffeeBoost();
        playerInAction = null;
    }

    /// <summary>
    /// Sets the keybinds in distance of specific player.
    /// </summary>
    /// <param name="_player"></param>
    private void SetKeyBindsInDistance(Player _player)
    {
        bool inDistance = Vector3.Distance(interactionPoint.position, _player.ReturnPosition()) < 2.25f;

        _player.m_keybindPopUp.ChangeButton(_player.inputManager.GetAction(InputManager.PLAYER_ACTION.INTERACTION), _player.inputManager.controllerType);
        _player.m_keybindPopUp.ChangeTargetAndIcon(m_keybindPlaceholder, KeyBindPopup.ACTION.INTERACT);
        // The prompt is hidden whenever another player already occupies the machine.
        _player.m_keybindPopUp.SetActiveAndUpdate(inDistance && playerInAction == null);
    }

    private void Update()
    {
        // While the level is not active the animator is frozen and timers and input stop, so
        // pausing does not let the drink finish.
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            if (vendorAnimator.speed != 0)
                vendorAnimator.speed = 0;

            return;
        }
        else if (vendorAnimator.speed != 1)
            vendorAnimator.speed = 1;

        if (isInAction)
        {
            currentDelta += Time.deltaTime;
            if (currentDelta >= DURATION)
                ReturnIdle();

            return;
        }

        // playerInAction is set while the player walks to the stand point, before isInAction; this
        // blocks new users during that walk.
        if (playerInAction != null)
            return;

        m_playersWithinDistance = PlayerManager.PlayersWithinRange(interactionPoint.position, INTERACTION_DISTANCE);

        for (int i = 0; i < m_playersWithinDistance.Length; i++)
        {
            // if the player is holding a box, or is dead, don't allow interction
            if (m_playersWithinDistance[i].GetGrabBehaviour().currentBoxInRange || m_playersWithinDistance[i].GetPlayerState() == Player.PLAYER_STATE.Dead)
                continue;

            //set the buttons and Images of the tooltip
            SetKeyBindsInDistance(m_playersWithinDistance[i]);

            if (m_playersWithinDistance[i].inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION) && playerInAction == null)
            {
                for (int o = 0; o < m_playersWithinDistance.Length; o++)
                    m_playersWithinDistance[o].m_keybindPopUp.SetActiveAndUpdate(false);

                playerInAction = m_playersWithinDistance[i];
                playerInAction.m_keybindPopUpExtra.SetActiveAndUpdate(false);
                // StartMachine is passed as the callback, so the drink starts only once the player
                // has reached the stand point.
                playerInAction.SetMovingItself(new Vector3(standPoint.position.x, standPoint.position.y, standPoint.position.z), transform.position, StartMachine);
                return;
            }
        }
    }
}
