/*
 * Acts as a pressable switch that lets trigger contacts turn its bound conveyors off and shows its
 * state on the animator, hold animators, cord and button materials, and lamps. Entering the
 * trigger while unlocked plays a click and calls SetButtonActive, which invokes
 * m_customActionToInvokeActive; conveyors are set RUNNING directly only in Start when isActive is
 * true. With needsWeight, colliders inside the trigger are tracked, and when the list becomes
 * empty, through OnTriggerExit or the periodic sweep in Update, the button is released, invokes
 * the inactive event and sets every bound conveyor IDLE. Several methods use fields assigned only
 * in Start.
 */
using System.Collections.Generic;
using CustomCamera;
using FMODUnity;
using Studio = FMOD.Studio;
using UnityEngine;
using UnityEngine.Events;

public class ConveyerButton : MonoBehaviour
{
    private const string CLICK_SOUND = "buttonClick";
    /// <summary>
    /// Seconds between sweeps of m_holdingWeight in Update.
    /// </summary>
    private const float CHECK_VALID_SAMPLE = 0.25f;

    [SerializeField] private Conveyer[] m_conveyersBinded;
    [SerializeField] private bool isActive;
    [SerializeField] private Transform m_cordsPlaceholder;
    [SerializeField] private ConveyorLamp[] m_conveyerLamp;
    [SerializeField] private bool needsWeight;
    [SerializeField] private GameObject m_clickHoldCont;
    [SerializeField] private bool isLocked;
    [SerializeField] private Transform extraCordsPlacholder;
    [SerializeField] private UnityEvent m_customActionToInvokeActive;
    [SerializeField] private UnityEvent m_customActionToInvokeInActive;

    private Animator m_buttonAnimator;
    private bool isClickClosed;
    private Animator[] m_buttonClickHoldAnims;
    private List<Renderer> m_cordsRenderer;
    Material m_buttonMat;
    /// <summary>
    /// Transforms now pressing a weight button, with no duplicates; filled only when needsWeight is
    /// true.
    /// </summary>
    List<Transform> m_holdingWeight;
    private float extraCheckDelta;

    void Start()
    {
        m_buttonAnimator = GetComponentInChildren<Animator>();
        m_cordsRenderer = new List<Renderer>();
        if (m_cordsPlaceholder != null)
        {
            m_cordsRenderer.AddRange(m_cordsPlaceholder.GetComponentsInChildren<Renderer>());
        }

        if (extraCordsPlacholder != null)
        {
            m_cordsRenderer.AddRange(extraCordsPlacholder.GetComponentsInChildren<Renderer>());
        }

        m_buttonMat = GetComponentInChildren<MeshRenderer>().material;
        m_holdingWeight = new List<Transform>();

        // The hold container is activated and its animators cached before SetLocked, which reads
        // them.
        if (m_clickHoldCont != null)
        {
            m_clickHoldCont.SetActive(true);
            m_buttonClickHoldAnims = m_clickHoldCont.GetComponentsInChildren<Animator>();
            SetLocked(isLocked);            
        }

        if (isActive)
        {
            // isActive starts the button pressed and its conveyors running at scene start.
            m_buttonAnimator.SetBool("enabled", true);
            for (int i = 0; i < m_conveyersBinded.Length; i++)
            {
                m_conveyersBinded[i].ChangeConveyerState(Conveyer.CONVEYER_STATE.RUNNING);
            }
        }

        SetLocked(isLocked);
    }

    public void ChangeCordMaterial(float _value)
    {
        // Cord saturation is applied only when m_cordsPlaceholder is set; in that case the list
        // also holds the extra cords.
        if (m_cordsPlaceholder != null)
        {
            for (int i = 0; i < m_cordsRenderer.Count; i++)
            {
                m_cordsRenderer[i].material.SetFloat("_Saturation", _value);
            }
        }

        m_buttonMat.SetFloat("_Saturation", _value);
        for (int i = 0; i < m_conveyerLamp.Length; i++)
        {
            if (m_conveyerLamp[i] != null)
                m_conveyerLamp[i].SetLampActive(_value == 1);

        }
    }

    public void SetButtonInactive()
    {
        // Conveyer calls this when it goes IDLE; clearing isClickClosed lets the next press
        // refresh the hold animators. No event fires and no conveyor changes here.
        if(m_buttonAnimator != null)
            m_buttonAnimator.SetBool("enabled", false);
        isClickClosed = false;
        if (m_buttonClickHoldAnims != null)
        {
            for (int j = 0; j < m_buttonClickHoldAnims.Length; j++)
            {
                m_buttonClickHoldAnims[j].SetBool("Locked", isLocked);
            }
        }
    }

    public void SetButtonActive()
    {
        // Weight buttons skip the hold refresh; for others isClickClosed limits it to once per
        // press.
        if (!needsWeight && !isClickClosed)
        {

            isClickClosed = true;
            // Without m_clickHoldCont there are no hold animators to update.
            if (m_buttonClickHoldAnims != null)
            {
                for (int j = 0; j < m_buttonClickHoldAnims.Length; j++)
                {
                    m_buttonClickHoldAnims[j].SetBool("Locked", isLocked);
                }
            }
        }

        m_customActionToInvokeActive.Invoke();
        m_buttonAnimator.SetBool("enabled", true);
    }

    public void SetLocked(bool _locked)
    {
        isLocked = _locked;

        // Locking forces the button up and fires the inactive event; unlocking only updates the
        // hold animators.
        if (isLocked)
        {
            m_buttonAnimator.SetBool("enabled", false);
            if (m_customActionToInvokeInActive != null)
            {
                m_customActionToInvokeInActive.Invoke();
            }
        }

        if (m_clickHoldCont != null)
        {
            for (int j = 0; j < m_buttonClickHoldAnims.Length; j++)
            {
                m_buttonClickHoldAnims[j].SetBool("Locked", isLocked);
            }
        }
    }

    private void ClearInvalidTargets()
    {
        if (m_holdingWeight == null || !needsWeight)
        {
            return;
        }

        for (int i = 0; i < m_holdingWeight.Count; i++)
        {
            // 4 is a squared distance, so a transform more than 2 units from the button no longer
            // counts as pressing it.
            if (m_holdingWeight[i] == null ||
                Vector3.SqrMagnitude(m_holdingWeight[i].position - transform.position) > 4f)
            {
                m_holdingWeight.Remove(m_holdingWeight[i]);
            }
        }

        CheckIfNoWeightAndSetInactive();
    }
    private void CheckIfNoWeightAndSetInactive()
    {
        if (m_holdingWeight.Count != 0)
        {
            return;
        }

        // Acts only while the button is pressed, so repeated empty checks do not replay the sound
        // or the event.
        if (m_buttonAnimator.GetBool("enabled"))
        {
            m_customActionToInvokeInActive.Invoke();

            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + CLICK_SOUND);

            m_buttonAnimator.SetBool("enabled", false);
            for (int i = 0; i < m_conveyersBinded.Length; i++)
            {
                m_conveyersBinded[i].ChangeConveyerState(Conveyer.CONVEYER_STATE.IDLE);
            }
        }
    }

    private void Update()
    {
        extraCheckDelta += Time.deltaTime;
        if (extraCheckDelta > CHECK_VALID_SAMPLE)
        {
            extraCheckDelta = 0;
            ClearInvalidTargets();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isLocked)
        {
            return;
        }
        // Any collider counts as weight; the Contains check keeps each transform listed once.
        if (needsWeight && !m_holdingWeight.Contains(other.transform))
        {
            m_holdingWeight.Add(other.transform);
        }

        if (!m_buttonAnimator.GetBool("enabled"))
        {
            RuntimeManager.PlayOneShot(SoundSystem.SFX_PATH + CLICK_SOUND);
            SetButtonActive();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (isLocked)
        {
            return;
        }
        // Non-weight buttons stay pressed after the object leaves.
        if (!needsWeight)
        {
            return;
        }

        if (m_holdingWeight.Contains(other.transform))
        {
            m_holdingWeight.Remove(other.transform);
        }
        CheckIfNoWeightAndSetInactive();
    }
}
