/*
 * Moves and rotates its transform between two poses over separate durations, both eased by one
 * curve, and removes itself when neither is running. Transitions start from SetPositionTransition
 * and SetRotationTransition, or in Start from the two inspector targets; Update advances both on
 * each unpaused frame, runs each transition's callback on completion, and once both are done
 * invokes the inspector event and destroys the component.
 */
using UnityEngine;
using UnityEngine.Events;

public class TransformTransition : MonoBehaviour
{
    public delegate void OnComplete();

    [SerializeField] AnimationCurve m_curve;

    [SerializeField] Transform m_customStartTarget, m_customEndTarget;
    [SerializeField] float customPosDuration, customRotDuration;
    [SerializeField] UnityEvent m_customCompleteEvent;

    Vector3 startPos, endPos;
    Quaternion startRot, endRot;
    OnComplete onCompletePos, onCompleteRot;

    bool isPosSet, isRotSet;
    float deltaTimePos;
    float deltaTimePosStep;
    float deltaTimeRot;
    float deltaTimeRotStep;

    /// <summary>
    /// Snaps to the start target first so the first frame already shows the start pose.
    /// </summary>
    void Start()
    {
        if (m_customEndTarget != null && m_customStartTarget != null)
        {
            transform.position = m_customStartTarget.position;
            transform.rotation = m_customStartTarget.rotation;

            SetPositionTransition(m_customStartTarget.position, m_customEndTarget.position, customPosDuration, null);
            SetRotationTransition(m_customStartTarget.rotation, m_customEndTarget.rotation, customRotDuration, null);

            m_customEndTarget = null;
            m_customStartTarget = null;
        }
    }

    public void SetPositionTransition(Vector3 _startPos, Vector3 _endPos, float _animationDuration, OnComplete _onPosComplete)
    {
        startPos = _startPos;
        endPos = _endPos;
        onCompletePos = _onPosComplete;
        // Progress per second; a 0.5 second duration gives a step of 2, reaching 1 after half a
        // second.
        deltaTimePosStep = (1.0f / _animationDuration);
        isPosSet = true;
    }

    public void SetRotationTransition(Quaternion _startRot, Quaternion _endRot, float _animationDuration, OnComplete _onRotComplete)
    {
        startRot = _startRot;
        endRot = _endRot;
        onCompleteRot = _onRotComplete;
        deltaTimeRotStep = (1.0f / _animationDuration);
        isRotSet = true;
    }

    void Update()
    {
        if (GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED)
        {
            return;
        }

        // This also fires on the first unpaused frame if no transition was started, so callers
        // must set one before then.
        if (isPosSet == false && isRotSet == false)
        {
            if (m_customCompleteEvent != null)
            {
                m_customCompleteEvent.Invoke();
            }

            Destroy(this);
            return;
        }

        if (isPosSet == true)
        {
            deltaTimePos = Mathf.Clamp01(deltaTimePos + (Time.deltaTime * deltaTimePosStep));

            transform.position = Vector3.Lerp(startPos, endPos, m_curve.Evaluate(deltaTimePos));

            // Clamp01 makes progress land exactly on 1, so this equality check is reached.
            if (deltaTimePos == 1)
            {
                if (onCompletePos != null)
                {
                    onCompletePos();
                }

                isPosSet = false;
            }
        }

        if (isRotSet == true)
        {
            deltaTimeRot = Mathf.Clamp01(deltaTimeRot + (Time.deltaTime * deltaTimeRotStep));

            transform.rotation = Quaternion.Lerp(startRot, endRot, m_curve.Evaluate(deltaTimeRot));

            if (deltaTimeRot == 1)
            {
                if (onCompleteRot != null)
                {
                    onCompleteRot();
                }

                isRotSet = false;
            }
        }
    }
}
