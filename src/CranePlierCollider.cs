/*
 * Drives a crane's pliers: on the driver's interaction click it toggles between open and closed,
 * grabbing the box currently targeted or dropping the one held. Trigger callbacks choose that
 * target while the pliers are open, and Update drops it when it drifts too far away, ends the grab
 * cooldown and pulls a held box onto the catch point. PlierControl, called from outside with the
 * driving player, also eases the jaw angle each call and draws a downward drop line while the
 * pliers are closed and the crane reports no rope controller. Grabbing or releasing starts a 0.4
 * second cooldown that turns off the grab collider and blocks targeting, opening and re-grabbing.
 */
using FMODUnity;
using UnityEngine;

public class CranePlierCollider : MonoBehaviour
{    
    private const string GRAB_SOUND_EMPTY = "Crane/craneGrabEmpty";
    private const string GRAB_SOUND = "Crane/craneGrab";
    
    /// <summary>
    /// Seconds between distance checks on the targeted box, so the check runs about five times a
    /// second instead of every frame.
    /// </summary>
    private const float BOX_TARGET_DISTANCE_CHECK_SAMPLE = 0.2f;
    
    [SerializeField] private CraneController m_crane;
    [SerializeField] private Transform[] m_horizontalPlier;
    [SerializeField] private AnimationCurve m_pliersOpenCurve;
    [SerializeField] private Transform m_CatchPoint;
    [SerializeField] private Transform m_craneTrajectory;
    [SerializeField] private LineRenderer m_craneTrajectoryLineRenderer;
    [SerializeField] private Rigidbody hookRb;
    [SerializeField] private BoxCollider grabColl;

    public LiftableBox AttachedLiftableBox { get; protected set; }
    private Material m_dottedLineMaterial;
    private LayerMask collisionMask;
    /// <summary>
    /// Box picked by the trigger as the next thing to grab; m_boxCatched is the box actually held,
    /// and AttachedLiftableBox exposes the same box publicly.
    /// </summary>
    private LiftableBox m_boxTarget;
    private LiftableBox m_boxCatched;
    private float deltaTimeCatchedBox;

    private float pliersRotationTarget;
    private float pliersDeltaTime;

    private bool isOnGrabCooldown;
    private float grabCollCooldown;

    private float boxTargetSample;

    /// <summary>
    /// Jaw angle in degrees that the rotation eases toward; the enum values double as the open and
    /// closed angles, and a grab overrides it with the box's own plier size.
    /// </summary>
    private int pliersAngle;
    private enum PLIER_MODE {CLOSED = 0, OPENED = 50}
    
    private PLIER_MODE plierMode;

    

    private void Start()
    {
        collisionMask = m_crane.ReturnCollisionMask();
        m_dottedLineMaterial = m_craneTrajectoryLineRenderer.sharedMaterial;
        m_craneTrajectory.gameObject.SetActive(false);
        plierMode = PLIER_MODE.OPENED;
        pliersAngle = (int) plierMode;
        pliersDeltaTime = 0;
        SetPliersRotation(1f);
    }

    /// <summary>
    /// Expects a held box, since it dereferences m_boxCatched first. Disabling the grab collider
    /// and restarting the cooldown makes OnTriggerStay ignore the box just dropped for 0.4 seconds,
    /// so it is not reselected at once.
    /// </summary>
    public void ReleaseTarget()
    {
        m_boxCatched.IsGrabbed = false;
        grabColl.enabled = false;
        isOnGrabCooldown = true;
        grabCollCooldown = 0;
        m_boxCatched.transform.SetParent(null);
        m_boxCatched.SetGrabbedByCrane(null);
        m_boxCatched = AttachedLiftableBox = null;
    }
    

    public void PlierControl(Player m_playerDriving)
    {
        if (m_playerDriving.inputManager.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION))
        {
            // Pliers holding a box stay closed until the grab cooldown has run out.
            if (plierMode == PLIER_MODE.CLOSED && (m_boxCatched == null || !isOnGrabCooldown))
            {
                RuntimeManager.PlayOneShot($"{SoundSystem.SFX_PATH}{GRAB_SOUND_EMPTY}");
                pliersDeltaTime = 0;
                plierMode = PLIER_MODE.OPENED;
                pliersAngle = (int) plierMode;
                // Opening always plays the empty sound and resets the jaw animation; a box is only
                // dropped when one is held.
                if (m_boxCatched != null && !isOnGrabCooldown) //release logic  
                {
                    m_playerDriving.inputManager.Rumble(true, 0.1f, 0.123f, 0.234f);
                    if (m_boxCatched.ReturnManufacturingPart() != null)
                    {
                        m_boxCatched.ReturnManufacturingPart().SetInitialRigidbodyKinematic(false);
                    }

                    if (hookRb == null)
                    {
                        // With no hook rigidbody the box is released at rest; otherwise it keeps
                        // the hook's current velocity, so a swinging hook throws it.
                        m_boxCatched.Release(Vector3.zero);
                    }
                    else
                    {
                        m_boxCatched.Release(hookRb.velocity);
                    }
                    
                    // Clears the box's renderer flag, as DeselectBox does for a target.
                    m_boxCatched.SetRendererEnabled(false);
                    deltaTimeCatchedBox = 0;
                    ReleaseTarget();
                    return;
                }
            }
            else if (plierMode == PLIER_MODE.OPENED)
            {
                // Resetting pliersDeltaTime restarts the easing curve from its start, so every
                // toggle replays the jaw animation.
                pliersDeltaTime = 0;
                deltaTimeCatchedBox = 0f;
                plierMode = PLIER_MODE.CLOSED;
                pliersAngle = (int) plierMode;
                if (m_boxTarget != null && !isOnGrabCooldown) //grab logic 
                {
                    m_playerDriving.inputManager.Rumble(true, 0.1f, 0.123f, 0.234f);
                    RuntimeManager.PlayOneShot($"{SoundSystem.SFX_PATH}{GRAB_SOUND}");
                    grabColl.enabled = false;
                    isOnGrabCooldown = true;
                    grabCollCooldown = 0;
                    m_craneTrajectory.gameObject.SetActive(false);
                    m_boxCatched = AttachedLiftableBox = m_boxTarget;
                    // Parenting to the pliers makes the box follow the crane; Update then slides
                    // it onto the catch point.
                    m_boxCatched.transform.SetParent(this.transform);
                    // Jaws close to the box's own size instead of the fully closed angle of 0.
                    pliersAngle = m_boxCatched.ReturnPlierSize();
                    m_boxCatched.Grab(true);
                    // Runs while m_boxTarget still points at the grabbed box so that box's
                    // renderer flag is cleared; m_boxTarget is nulled only afterwards.
                    DeselectBox();
                    m_boxCatched.SetGrabbedByCrane(this);
                    m_boxCatched.IsGrabbed = true;
                    m_boxTarget = null;
                    return;
                }
                else
                {
                    RuntimeManager.PlayOneShot($"{SoundSystem.SFX_PATH}{GRAB_SOUND_EMPTY}");
                }

            }
        }

        // Lerps from the previous frame's angle rather than from a fixed start, so the remaining
        // gap shrinks by the curve's factor each call and approaches pliersAngle smoothly.
        pliersRotationTarget = Mathf.Lerp (pliersRotationTarget, pliersAngle, m_pliersOpenCurve.Evaluate (pliersDeltaTime));
        pliersDeltaTime = Mathf.Clamp01 (pliersDeltaTime + Time.deltaTime);

        // The drop line is shown only when the pliers are closed and the crane has no rope
        // controller.
        if (m_crane.GetRopeController () == null && plierMode == PLIER_MODE.CLOSED)            
        {
            // Casts straight down up to 10 units against the crane's collision mask to find where
            // a dropped load would land.
            if (Physics.Raycast(transform.position, -Vector3.up, out RaycastHit _hit, 10f, collisionMask))
            {
                m_craneTrajectory.gameObject.SetActive(true);
                // The marker sits 0.05 above the hit point, under the pliers.
                m_craneTrajectory.position = new Vector3(transform.position.x, _hit.point.y + 0.05f,
                    transform.position.z);
                    
                m_craneTrajectoryLineRenderer.SetPosition(0, transform.position);
	            m_craneTrajectoryLineRenderer.SetPosition(1, m_craneTrajectory.position);
	 
                // Scaling the texture by four times the drop height keeps the dot spacing constant
                // along the line: 3 units of drop give an x scale of 12.
                m_dottedLineMaterial.SetTextureScale ("_MainTex", new Vector2((transform.position.y - _hit.point.y) * 4 , 1));
            }
            else
            {
                DisableTrajectory();
                // A miss also collapses both line points onto the pliers so no stale line is
                // drawn.
                m_craneTrajectoryLineRenderer.SetPosition(0, transform.position);
                m_craneTrajectoryLineRenderer.SetPosition(1, transform.position);
            }
                
        }
        else
        {
            DisableTrajectory();
        }

        SetPliersRotation(pliersRotationTarget);
    }

    public GameObject ReturnTrajectoryObject()
    {
        return m_craneTrajectory.gameObject;
    }

    /// <summary>
    /// Transforms 0 and 1 turn about X and any later ones about Y; even indices take +_target and
    /// odd ones −_target so each pair mirrors. For _target 50: 0 → (50,0,0), 1 → (−50,0,0), 2 →
    /// (0,50,0), 3 → (0,−50,0).
    /// </summary>
    void SetPliersRotation(float _target)
    {
        for (int i = 0; i < m_horizontalPlier.Length; i++)
        {
            Vector3 _axis;

            if(i + 1 <= 2){
                _axis = Vector3.right;
            }
            else{
                _axis = Vector3.up;
            }
		
            if (i % 2 == 0){
                m_horizontalPlier[i].transform.localEulerAngles = _axis * _target;
            }
            else{
                m_horizontalPlier[i].transform.localEulerAngles = _axis * -_target;

            }
        }
    }

    /// <summary>
    /// Hides the landing marker and collapses the line to a single point at the pliers.
    /// </summary>
    private void DisableTrajectory()
    {
        m_craneTrajectory.gameObject.SetActive(false);
        m_craneTrajectoryLineRenderer.SetPosition(0, transform.position);
        m_craneTrajectoryLineRenderer.SetPosition(1, transform.position);
    }

    private void Update()
    {
        // Nothing here runs unless the level is idle.
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        if (m_boxTarget != null)
        {
            boxTargetSample += Time.deltaTime;
            if (boxTargetSample >= BOX_TARGET_DISTANCE_CHECK_SAMPLE)
            {
                // Compares squared distance against 10, so the target is dropped once it is more
                // than about 3.16 units from the catch point.
                if (Vector3.SqrMagnitude(m_boxTarget.transform.position - m_CatchPoint.position) > 10)
                {
                    DeselectBox();
                    m_boxTarget = null;
                }

                boxTargetSample = 0;
            }
        }

        if (isOnGrabCooldown)
        {
            grabCollCooldown += Time.deltaTime;
            // After 0.4 seconds the grab collider is re-enabled and grabbing, releasing and
            // targeting are allowed again.
            if (grabCollCooldown > 0.4f)
            {
                grabColl.enabled = true;
                isOnGrabCooldown = false;
            }
        }
        
        // Target checks and the cooldown above keep running when the crane is unoccupied; only
        // pulling in the held box stops.
        if (!m_crane.ReturnIsOcuppied())
        {
            return;
        }

        if (m_boxCatched != null)
        {
            // The blend factor rises by 3 per second, so the pull-in lasts about a third of a
            // second and stops once the factor is clamped to 1.
            deltaTimeCatchedBox = Mathf.Clamp01(deltaTimeCatchedBox + Time.deltaTime * 3);
            if (deltaTimeCatchedBox != 1)
            {
                m_boxCatched.transform.position = Vector3.Lerp(m_boxCatched.transform.position, m_CatchPoint.position,
                    deltaTimeCatchedBox);
                // Boxes whose GetCapacity() returns something keep their own rotation; only the
                // others are turned to match the catch point.
                if (m_boxCatched.GetCapacity() == null)
                {
                    m_boxCatched.transform.rotation = Quaternion.Lerp(m_boxCatched.transform.rotation,
                        m_CatchPoint.rotation, deltaTimeCatchedBox);
                }
            }
        }
    }

    void DeselectBox()
    {
        if (m_boxTarget == null)
        {
            return;
        }
        m_boxTarget.SetRendererEnabled(false);
    }

    /// <summary>
    /// Targets only while the pliers are open, nothing is held, the cooldown is over and a player
    /// drives the crane.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (isOnGrabCooldown || m_crane.DrivingPlayer == null)
        {
            return;
        }
        
        if (plierMode == PLIER_MODE.OPENED && other.gameObject.layer == LayerMask.NameToLayer ("Box"))
        {
            if (m_boxCatched == null)
            {
                // The LiftableBox may be registered on the collider's object or on its parent, so
                // both are tried.
                LiftableBox _targ = LiftableBox.ReturnByGameObject(other.transform.gameObject);
                if (_targ == null && other.transform.parent != null)
                {
                    _targ = LiftableBox.ReturnByGameObject(other.transform.parent.gameObject);
                }

                if (_targ != null && _targ.IsGrabbed)
                {
                    return;
                }
                
                if (_targ == null)
                {
                    return;
                }
                
                // When targeting moves to another box, the previous one's renderer flag is cleared
                // first so only one box is marked.
                if (m_boxTarget != null && m_boxTarget != _targ)
                {
                    DeselectBox();
                }
                _targ.SetRendererEnabled(true);
                m_boxTarget = _targ;
            }
        }
    }

    /// <summary>
    /// Clears the target only when the leaving collider belongs to the current target; other boxes
    /// leaving the trigger change nothing.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer ("Box") && m_boxTarget != null)
        {
            LiftableBox _targ =  LiftableBox.ReturnByGameObject(other.transform.gameObject);
            if (_targ == null && other.transform.parent != null)
            {
                _targ = LiftableBox.ReturnByGameObject(other.transform.parent.gameObject);
            }

            if (_targ != null && _targ == m_boxTarget)
            {
                DeselectBox();
                m_boxTarget = null;
            }
        }
    }
}
