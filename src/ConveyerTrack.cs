/*
 * Runs a conveyer belt segment on a kinematic Rigidbody. Each FixedUpdate shifts the body back
 * against the chosen axis and then calls MovePosition to return it to the transform's position, so
 * the physics step sees motion along the axis while the track itself stays put. SetTrackActive
 * fixes the axis vector and fires the active or inactive events. HandleTrackState also adds or
 * destroys the Rigidbody. On enable, child objects are collected and can be detached, and on
 * disable they are deactivated. When the bound flag is set, the shared material is swapped between
 * GameManager's active and inactive conveyer materials.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class ConveyerTrack : MonoBehaviour
{
    public enum AXIS
    {
        RIGHT=0,
        FORWARD=1,
        LEFT=2,
        BACKWARDS=3,
        UP=4,
        DOWN=5
    }

    [SerializeField] private AXIS conveyerAxis;
    [SerializeField] private bool isTrackStarted;

    [SerializeField] private bool isNoConveyerBindend;
    [SerializeField] private Transform customParent;

    [SerializeField] private bool clearChildren = true;

    [SerializeField] private UnityEvent customEventOnTrackActive;
    [SerializeField] private UnityEvent customEventOnTrackInactive;

    public const float TRACK_SPEED = 2.5f;

    private Vector3 localPos;
    private Vector3 conveyerAxisVector;
    private Vector3 rigidBodyPosition;

    private Rigidbody m_rigidbody;

    private float currentForce;

    private GameObject[] m_colliders;

    private Renderer meshRenderer;
    private bool isConveyerTexture;

    #region Init

    private void OnEnable()
    {
        meshRenderer = GetComponent<Renderer>();
        if (meshRenderer != null && GameManager.m_instance != null)
        {
            // Material swapping is allowed only when the renderer's main texture name matches the
            // main texture of one of the two conveyer materials.
            isConveyerTexture = meshRenderer.sharedMaterial.GetTexture("_MainTex").name == GameManager.m_instance.m_conveyerMaterialActive.GetTexture("_MainTex").name
                || meshRenderer.sharedMaterial.GetTexture("_MainTex").name == GameManager.m_instance.m_conveyerMaterialInActive.GetTexture("_MainTex").name;
        }
        else
        {
            isConveyerTexture = false;
        }


        // This runs before localPos is captured, so on the first enable localPos is still zero and
        // the zero check in SetTrackActive skips the position reset.
        SetTrackActive(isTrackStarted);
        if (customParent != null)
        {
            localPos = transform.localPosition;
        }
        
        m_colliders = new GameObject[transform.childCount];

        for (int i = 0; i < m_colliders.Length; i++)
        {
            if (transform.childCount < 1)
            {
                break;
            }
            // When children are detached, each SetParent(null) shifts the remaining children down,
            // so index 0 is taken every time. The childCount check above stops the loop once none
            // are left. For example, 3 children give 3 passes, all reading index 0.
            Transform child = clearChildren ? transform.GetChild(0) : transform.GetChild(i);
            m_colliders[i] = child.gameObject;
                
            if (clearChildren)
            {
                child.SetParent(null);
            }
        }
    }

    private void Start()
    {
        // Keeps any force set by SetCustomForce or SetSpeedMultiplier before Start. Only an unset
        // force of zero falls back to TRACK_SPEED.
        if (currentForce == 0)
        {
            currentForce = TRACK_SPEED;
        }
    }

    private void OnDisable()
    {
        if (m_colliders == null)
        {
            return;
        }

        for (int i = 0; i < m_colliders.Length; i++)
        {
            if (m_colliders[i] == null) continue;
            m_colliders[i].SetActive(false);
        }

    }

    #endregion

    public bool IsTrackStarted
    {
        get { return isTrackStarted; }
    }

    public void SetCustomForce(float _force)
    {
        currentForce = _force;
    }

    public void SetTrackActive(bool _state = true)
    {
        if (_state)
        {
            // The axis vector is taken from the transform as it is now. Later rotations change it
            // only when the track is activated again.
            SetConveyerAxis();
            if (m_rigidbody == null)
            {
                m_rigidbody = GetComponent<Rigidbody>();
            }

            customEventOnTrackActive?.Invoke();
        }
        else
        {
            customEventOnTrackInactive?.Invoke();
        }

        isTrackStarted = _state;

        // Material swapping and restoring the local position happen only when this flag is set.
        if (!isNoConveyerBindend)
            return;

        if (_state)
        {
            if (isConveyerTexture)
                meshRenderer.sharedMaterial = GameManager.m_instance.m_conveyerMaterialActive;
        }
        else
        {
            if (isConveyerTexture)
                meshRenderer.sharedMaterial = GameManager.m_instance.m_conveyerMaterialInActive;
            
            if (customParent != null && localPos != Vector3.zero)
            {
                transform.localPosition = localPos;
            }
        }
    }

    /// <summary>
    /// Scales the base speed. For example, a multiplier of 2 gives 2.5 * 2 = 5 units per second.
    /// </summary>
    public void SetSpeedMultiplier(float _customSpeed)
    {
        currentForce = TRACK_SPEED * _customSpeed;
    }

    public void ClearRigidbody()
    {
        if (m_rigidbody != null)
        {
            Destroy(m_rigidbody);
        }
    }

    /// <summary>
    /// Leaves any existing body alone. A new body is kinematic and has no gravity, so only the
    /// FixedUpdate position juggling moves it.
    /// </summary>
    public void AddRigidbody()
    {
        if (m_rigidbody != null)
            return;

        m_rigidbody = gameObject.AddComponent<Rigidbody>();
        m_rigidbody.isKinematic = true;
        m_rigidbody.useGravity = false;
        m_rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
    }

    public void HandleTrackState(bool state)
    {
        // SetTrackActive runs first so the axis and events are ready. On a first activation its
        // GetComponent may find no body, and AddRigidbody then creates one.
        SetTrackActive(state);
        if (state)
        {
            AddRigidbody();
        }
        else
        {
            ClearRigidbody();
        }
    }

    private void SetConveyerAxis()
    {
        switch (conveyerAxis)
        {
            case AXIS.RIGHT:
                conveyerAxisVector = transform.right;
                break;
            case AXIS.LEFT:
                conveyerAxisVector = -transform.right;
                break;
            case AXIS.FORWARD:
                conveyerAxisVector = transform.forward;
                break;
            case AXIS.BACKWARDS:
                conveyerAxisVector = -transform.forward;
                break;
            case AXIS.UP:
                conveyerAxisVector = transform.up;
                break;
            case AXIS.DOWN:
                conveyerAxisVector = -transform.up;
                break;
        }
    }

    private void FixedUpdate()
    {
        if (!isTrackStarted || m_rigidbody == null)
        {
            return;
        }


        rigidBodyPosition = transform.position;

        if (customParent == null)
        {
            m_rigidbody.position -= conveyerAxisVector * currentForce * Time.fixedDeltaTime;

            m_rigidbody.MovePosition(rigidBodyPosition);
            return;
        }

        // localPos is added in world space without the parent's rotation. The track then copies
        // the parent's rotation so it follows a moving parent.
        rigidBodyPosition = customParent.position + localPos;
        m_rigidbody.position -= transform.forward * currentForce * Time.fixedDeltaTime; // <- hard coded as direction is still local
        m_rigidbody.MovePosition(rigidBodyPosition);

        transform.rotation = customParent.rotation;
    }
}
