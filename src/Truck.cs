using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

public class Truck : MonoBehaviour
{
    private const string MOVING_OUT_SOUND = "CarMovingOut"; //Sound truck
    private const string HELICOPTER_SOUND = "heliTakeOff"; //Sound heli

    /// <summary>
    /// ENTER_NORMALLY and FLY_AWAY set how the truck enters and leaves. FIELD_ENTER trucks create
    /// the lists used for loaded parts and capacity boxes.
    /// </summary>
    public enum TRUCK_TYPE { ENTER_NORMALLY, FLY_AWAY, FIELD_ENTER } //Types of trucks where some can be completed instantly or needs passing over conveyers
    public enum TYPE { TRUCK, HELICOPTER, OTHER, BOAT} //Types of trucks where some can be completed instantly or needs passing over conveyers

    public ConveyerProgressMonitor m_monitor; //Monitor type that shows boxes

    [SerializeField] private Transform m_boxPlaceholder; //Place where boxes will be placed
    [SerializeField] private Animator m_truckAnimator; //Truck animator
    [SerializeField] private ParticleSystem m_boxConfeti; //Box confetti placed on enter
    [SerializeField] private ManufacturingPart.BOX_TYPE[] boxTypes; //Types that this truck accepts
    [SerializeField] private TRUCK_TYPE truckType; //Type of truck
    [SerializeField] private UnityEvent eventOnDriveOff; //Event called when driveAway is called
    [SerializeField] private GameObject fieldCont; //Game object that contains field decoration
    [SerializeField] private ConveyerButton lockedButton; //Button to enable once required items on place completed
    [SerializeField] private bool isDecompression; //If it should enable gravity

    [SerializeField] private TYPE type; //Type of truck

    private Collider truckTrigger; //Main collider of truck
    private List<ManufacturingPart> partsInsideTheTruck = new List<ManufacturingPart>(); //List of parts inside truck
    private List<ICapacityBox> boxesWithCapacityInsideTheTruck = new List<ICapacityBox>(); //List of capacity boxes inside truck

    [Header("ONLY FOR FIELD TRUCKS")]
    [SerializeField] private bool isFieldActive; //The next part of level is active	

    private Transform[] m_boxPlaceholders; //Transform containing all the placeholder point, should be child to the variable
    private int currentPlaceholder; //Current placeholder number
    private int boxCountReq; //Amount of required boxes that truck needs
    private bool drivingAway; //Check if truck is already driving away

    private LayerMask boxMask;

    public int boxesInside { get; protected set; } //Boxes inside counter
    public bool isCompleted { get; protected set; } //Check if truck is completed

    public TRUCK_TYPE TruckType { get { return truckType; } }

    public void Init(int _maxBoxCount)
    {
        //Initialize
        truckTrigger = GetComponent<Collider>();
        // The monitor receives the required count once. Calling Init again adds those boxes to the
        // monitor a second time.
        boxCountReq = _maxBoxCount;

        if (m_monitor != null)
        {
            m_monitor.AddBoxes(boxCountReq);
        }

        boxesInside = 0;

        boxMask = LayerMask.NameToLayer("Box");

        // Every truck has the part and capacity box lists; FIELD_ENTER trucks empty them again here.
        if (truckType == TRUCK_TYPE.FIELD_ENTER)
        {
            partsInsideTheTruck = new List<ManufacturingPart>();
            boxesWithCapacityInsideTheTruck = new List<ICapacityBox>();

            SetFieldActive(isFieldActive);
        }


        if (m_boxPlaceholder != null)
        {
            m_boxPlaceholders = new Transform[m_boxPlaceholder.childCount];

            for (int _i = 0; _i < m_boxPlaceholders.Length; _i++)
            {
                m_boxPlaceholders[_i] = m_boxPlaceholder.GetChild(_i);
            }
        }
    }

    public bool CheckIfBoxTypeIsCorrect(ManufacturingPart.BOX_TYPE _boxType)
    {
        //Method that for chceks the correcteness of truck to check if desired type is in the array
        for (int _i = 0; _i < boxTypes.Length; _i++)
        {
            if (_boxType == boxTypes[_i])
            {
                // Rejects a box once the count has reached the monitor maximum.
                if (m_monitor != null && m_monitor.GetMaxCount() <= boxesInside)
                {
                    return false;
                }

                return true;
            }
        }

        return false;
    }

    public void AddBox(ManufacturingPart _box)
    {
        //Method to call when enough to add boxes and its safe
        if (TruckType == TRUCK_TYPE.FIELD_ENTER && !isFieldActive)
        {
            //Return to deny add before i enable the field
            return;
        }

        boxesInside++;

        // Non-field trucks are handed no part (null), so the box is counted but not tracked and
        // RemoveBoxFromTruck cannot remove it later.
        partsInsideTheTruck?.Add(_box);

        if (m_monitor != null)
        {
            m_monitor.UpdateBoxesCounter(boxesInside);
        }

        CheckLockedButtonState();

        if (m_boxConfeti == null)
        {
            return;
        }

        m_boxConfeti.Play();
    }

    public void SetCompleted()
    {
        //Method to call when delivered all required boxes to truck
        isCompleted = true;

        for (int _i = 0; _i < partsInsideTheTruck.Count; _i++)
        {
            if(type == TYPE.BOAT && partsInsideTheTruck[_i] != null)
            {
                partsInsideTheTruck[_i].transform.SetParent(fieldCont.transform.parent);

                if (partsInsideTheTruck[_i].m_rigidbody)
                {
                    Destroy(partsInsideTheTruck[_i].m_rigidbody);
                }
            }

            // Decompression turns gravity off for loaded parts; it assumes each part has a
            // rigidbody. A part on a boat already had its rigidbody destroyed above.
            if (isDecompression && partsInsideTheTruck[_i] != null)
            {
                partsInsideTheTruck[_i].m_rigidbody.useGravity = false;
            }

            if (partsInsideTheTruck[_i] != null)
            {
                partsInsideTheTruck[_i].isCompleted = true;
            }
        }

        for(int _i = 0; _i< boxesWithCapacityInsideTheTruck.Count; _i++)
        {
            boxesWithCapacityInsideTheTruck[_i].SetCompleted();

            if(type == TYPE.BOAT)
            {
                boxesWithCapacityInsideTheTruck[_i].GetBoxCapacityRef().SetBindedToShip(fieldCont.transform.parent);
            }
        }

        if(lockedButton != null)
        {
            // Relocks the drive-off button after delivery.
            lockedButton.SetLocked(true);
        }

        partsInsideTheTruck.Clear();

        // Increments boxesShipped once per box and refreshes the progress bar each time; capacity
        // boxes add their whole capacity to boxesInside, so they count once for each box they
        // hold.
        for(int _i = 0; _i < boxesInside; _i++)
        {
            GameManager.ReturnCurrentLevelStage().boxesShipped++;
            LevelProgressBar.instance.Refresh(transform);
        }
    }

    public void DriveAway()
    {
        //Drives away the truck with its method and plays animation
        if (drivingAway)
        {
            return;
        }

        if(eventOnDriveOff != null)
        {
            eventOnDriveOff.Invoke();
        }

        if (m_truckAnimator != null)
        {
            m_truckAnimator.SetTrigger("DriveAway");
        }

        if (type == TYPE.HELICOPTER)
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + HELICOPTER_SOUND);
        }
        else if(type == TYPE.TRUCK && truckType == TRUCK_TYPE.ENTER_NORMALLY)
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + MOVING_OUT_SOUND);
        }

        if(truckTrigger != null)
        {
            truckTrigger.enabled = false;
        }

        isCompleted = true;

        drivingAway = true;

        //Block further driving
    }

    public void SetFieldActive(bool _state)
    {
        //Method to misc activate this truck and the field decoration
        isFieldActive = _state;

        if (fieldCont != null)
        {
            fieldCont.SetActive(_state);
        }
    }

    public void RemoveBoxFromTruck(ManufacturingPart _box)
    {
        //Method to call to forcely remove from truck,
        //works on truck trigger exit
        if (partsInsideTheTruck == null)
        {
            return;
        }

        if (partsInsideTheTruck.Contains(_box))
        {
            boxesInside--;
            partsInsideTheTruck.Remove(_box);

            _box.RemoveFromTruck(this);

            if (m_monitor != null)
            {
                m_monitor.UpdateBoxesCounter(boxesInside);
            }

            return;
        }
    }

    public Transform ReturnCurrentPlaceholderPoint()
    {
        //Method to return transform
        if(m_boxPlaceholders == null)
        {
            return null;
        }

        // Hands out placeholders in child order. Once they run out, every further box shares the
        // first placeholder.
        if(currentPlaceholder < m_boxPlaceholders.Length)
        {
            Transform _return = m_boxPlaceholders[currentPlaceholder];
            currentPlaceholder++;
            return _return;
        }

        return m_boxPlaceholders[0];
    }

    public void CheckLockedButtonState()
    {
        //Check for lock state of button, if boxes inside is half of needed required, disable lock
        if (lockedButton == null)
        {
            return;
        }

        // Unlocks the button at half of the required count, rounded. For example, for 5 required
        // boxes, 5 / 2 = 2.5, and Unity rounds it to 2, so 2 boxes unlock it. For 7, 3.5 rounds to
        // 4.
        if (Mathf.RoundToInt(boxCountReq / 2f) <= boxesInside)
        {
            lockedButton.SetLocked(false);
        }
        else
        {
            lockedButton.SetLocked(true);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // FIELD_ENTER trucks handle box triggers only once their field is active, as AddBox does.
        if (truckType == TRUCK_TYPE.FIELD_ENTER && !isFieldActive)
        {
            //Return to deny further actions before i activate the field
            return;
        }

        if (other.gameObject.layer == boxMask)
        {
            ICapacityBox _capacityBox = other.gameObject.GetComponent<ICapacityBox>();

            // The capacity component may sit on the collider's object or on its direct parent, so
            // both are checked.
            if (_capacityBox == null && other.transform.parent != null)
            {
                _capacityBox = other.transform.parent.GetComponent<ICapacityBox>();
            }

            if (_capacityBox != null)
            {
                if(_capacityBox.CanDeliverToTruck() && !boxesWithCapacityInsideTheTruck.Contains(_capacityBox) &&
                    CheckIfBoxTypeIsCorrect(_capacityBox.GetBoxToSpawn().GetBoxType()))
                {

                    boxesWithCapacityInsideTheTruck.Add(_capacityBox);
                    boxesInside += _capacityBox.GetCapacity();

                    if (m_monitor != null)
                    {
                        m_monitor.UpdateBoxesCounter(boxesInside);
                    }

                    CheckLockedButtonState();
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (truckType == TRUCK_TYPE.FIELD_ENTER && !isFieldActive)
        {
            //Return to deny further actions before i activate the field
            return;
        }

        if (other.gameObject.layer == boxMask)
        {
            ICapacityBox _capacityBox = other.gameObject.GetComponent<ICapacityBox>();

            if (_capacityBox == null && other.transform.parent != null)
            {
                _capacityBox = other.transform.parent.GetComponent<ICapacityBox>();
            }

            if (_capacityBox != null && boxesWithCapacityInsideTheTruck.Contains(_capacityBox))
            {
                boxesWithCapacityInsideTheTruck.Remove(_capacityBox);
                boxesInside -= _capacityBox.GetCapacity();

                if (m_monitor != null)
                {
                    m_monitor.UpdateBoxesCounter(boxesInside);
                }

                CheckLockedButtonState();
                return;
            }

            // A plain box is assumed to have a parent holding the liftable box.
            LiftableBox _box = LiftableBox.ReturnByGameObject(other.transform.parent.gameObject);

            if(_box == null)
            {
                return;
            }

            ManufacturingPart _part = _box.ReturnManufacturingPart();

            if (_part == null)
            {
                return;
            }

            RemoveBoxFromTruck(_part);
        }
    }
}
