/*
 * Lets a bell control the current boat. Ringing calls an inactive ship in or sends a waiting ship
 * away, with bell and ship sounds, and switches the dock monitor panels. A one-second cooldown
 * kept in Update makes rings during it do nothing. Public Set methods show the docking, loading
 * and completed panels, and the icons are tinted by the boat's box type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipBell : MonoBehaviour
{
    private const float BELL_ACTION_TIME = 1f;

    private const string SHIP_COMING_SOUND = "shipSwimUp";
    private const string SHIP_SAIL_AWAY_SOUND = "shipSwimAway";
    private const string DOCKING_SOUND = "boatDockBell";


    [SerializeField] private Animator bell;
    [SerializeField] private Boat[] boats;

    [SerializeField] private GameObject callShipMonitor;
    [SerializeField] private GameObject sailingShipMonitor, anchorMonitor, waitMonitor, completedMonitor;
    [SerializeField] private Animator monitorAnimator;
    [SerializeField] private Image boxIcon, anchorIcon, commingShipIcon, callShipIcon;
    [SerializeField] private Sprite boxRed,boxBlue,boxGreen;
    [SerializeField] private Color32 redColor, greenColor, blueColor;

    private int currentBoat = 0;
    private bool isBellInAction = false;
    private float bellActionDeltaTime = 0;
    private void Start()
    {
        // The icons follow the first boat's box type, and the call panel shows first.
        SetShipIcons(boats[0].BoxType);
        callShipMonitor.SetActive(true);
        anchorMonitor.SetActive(false);
        completedMonitor.SetActive(false);
        sailingShipMonitor.SetActive(false);
    }

    public void SetDockingMonitor()
    {
        // Each Set method turns on one panel, turns the others off and replays the monitor's
        // TurnOn animation.
        anchorMonitor.SetActive(true);
        callShipMonitor.SetActive(false);
        sailingShipMonitor.SetActive(false);
        waitMonitor.SetActive(false);
        completedMonitor.SetActive(false);
        monitorAnimator.SetTrigger("TurnOn");
    }

    public void SetWaitForLoadMonitor()
    {
        waitMonitor.SetActive(true);
        callShipMonitor.SetActive(false);
        anchorMonitor.SetActive(false);
        sailingShipMonitor.SetActive(false);
        completedMonitor.SetActive(false);
        monitorAnimator.SetTrigger("TurnOn");
    }

    public void SetSailAway()
    {
        completedMonitor.SetActive(true);
        callShipMonitor.SetActive(false);
        anchorMonitor.SetActive(false);
        sailingShipMonitor.SetActive(false);
        waitMonitor.SetActive(false);
        monitorAnimator.SetTrigger("TurnOn");
    }

    public void BellAction()
    {
        // The cooldown begins even when the boat is neither inactive nor waiting, so such a ring
        // only animates the bell.
        if (isBellInAction) return;

        bell.SetTrigger("Ring");
        isBellInAction = true;

        if (boats[currentBoat].shipState == Boat.SHIP_STATE.IN_ACTIVE)
        {
            boats[currentBoat].CallShip();

            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + DOCKING_SOUND);
            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SHIP_COMING_SOUND);

            SetSailingMonitor();
        }

        else if (boats[currentBoat].shipState == Boat.SHIP_STATE.WAITING)
        {
            boats[currentBoat].SwimAway();

            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + DOCKING_SOUND);
            FMODUnity.RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + SHIP_SAIL_AWAY_SOUND);

            SetSailAway();
        }
    }

    private void SetShipIcons(ManufacturingPart.BOX_TYPE _boxType)
    {
        // One color tints all three icons, and the lookup also swaps the box sprite as a side
        // effect.
        anchorIcon.color = commingShipIcon.color = callShipIcon.color = GetColorByBoxType(_boxType);
    }

    private Color32 GetColorByBoxType(ManufacturingPart.BOX_TYPE _boxType)
    {
        switch (_boxType)
        {
            case ManufacturingPart.BOX_TYPE.RED:
                boxIcon.sprite = boxRed;
                return redColor;
            case ManufacturingPart.BOX_TYPE.GREEN:
                boxIcon.sprite = boxGreen;
                return greenColor;
            default:
                // Any box type other than RED or GREEN, blue included, takes the blue sprite and
                // color.
                boxIcon.sprite = boxBlue;
                return blueColor;
        }
    }

    private void SetSailingMonitor()
    {
        // This is skipped if the sailing panel is already showing, so the TurnOn animation isn't
        // replayed.
        if (sailingShipMonitor.activeInHierarchy) return;

        callShipMonitor.SetActive(false);
        sailingShipMonitor.SetActive(true);
        anchorMonitor.SetActive(false);
        monitorAnimator.SetTrigger("TurnOn");
    }

    private void Update()
    {
        if (isBellInAction)
        {
            bellActionDeltaTime += Time.deltaTime;
            // A ring locks the bell for about one second of frames; the timer then resets for the
            // next ring.
            if (bellActionDeltaTime >= BELL_ACTION_TIME)
            {
                bellActionDeltaTime = 0;
                isBellInAction = false;
            }
        }
    }
}
