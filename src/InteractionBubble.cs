/*
 * Shows a world-space hint bubble that floats above a target transform with the icon for a
 * KeyBindPopup action. The constructor spawns the bubble effect, registers it with UISystem and
 * fires its appear trigger. SetActiveAndUpdate, run in LateUpdate, shows the bubble, starts a
 * delayed hide or keeps it over the target. SetInactive completes the hide after the delay. With
 * hints at 0 the bubble is hidden at creation and SetActiveAndUpdate never shows it.
 */
using UnityEngine;

public class InteractionBubble  {
    public Animator m_InteractionAnimator;
    public Transform m_InteractionTransform;

    private Transform m_target;
    private float m_indicatorOffset;
    private bool m_isBeingDisabled;

    private SpriteRenderer m_icon;



    public InteractionBubble(Transform _targetObject, float _indicatorOffsetY, KeyBindPopup.ACTION _action) {
        m_InteractionTransform = GameManager.CreateFX("InteractionBubble", _targetObject.position + Vector3.up * _indicatorOffsetY).transform;

        UISystem.AddInteractionBubble(this);
        m_InteractionTransform.SetAsFirstSibling();
        m_icon = m_InteractionTransform.GetComponentInChildren<SpriteRenderer>();
        m_icon.sprite = UISystem.SelectIconByName(_action.ToString().ToLower());

        m_InteractionAnimator = m_InteractionTransform.GetComponent<Animator>();
        m_InteractionAnimator.SetTrigger("SetActive");
        // The follow height is 1.5 times the spawn height, so with _indicatorOffsetY 2 the bubble
        // spawns 2 units up and tracks 3 units up after updates.
        m_indicatorOffset = _indicatorOffsetY * 1.5f;
        m_InteractionTransform.eulerAngles = new Vector3(50, 0, 0);
        m_target = _targetObject;

        if (GameSettingData.instance.hints == 0) {
            m_InteractionTransform.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// Moves the bubble without changing its visibility; a hidden bubble stays where it is.
    /// </summary>
    public void UpdatePositionOnly() {
        if (m_InteractionTransform.gameObject.activeInHierarchy) {
            m_InteractionTransform.position = m_target.position + Vector3.up * m_indicatorOffset;
        }
    }

    /// <summary>
    /// Use in LateUpdate only
    /// </summary>
    /// <param name="_val"></param>
    public void SetActiveAndUpdate(bool _val = true) {
        if (GameSettingData.instance.hints == 0) {
            return;
        }
        // While a dialog is open the bubble is hidden at once, without animation, but its position
        // keeps following the target.
        if (Dialog.isDialogEnabled) {
            if (m_InteractionTransform.gameObject.activeInHierarchy) {
                m_InteractionTransform.gameObject.SetActive(false);
            }
            m_InteractionTransform.position = m_target.position + Vector3.up * m_indicatorOffset;
            return;
        }

        bool isActive = m_InteractionTransform.gameObject.activeInHierarchy;
        // Showing is immediate with the appear trigger. Hiding plays SetInactive on the animator
        // and defers SetActive(false) by 0.15 s, with m_isBeingDisabled blocking repeat hide
        // requests in the meantime.
        if (isActive != _val && _val) {
            m_InteractionTransform.gameObject.SetActive(true);
            m_InteractionAnimator.SetTrigger("SetActive");
        }
        else if (isActive != _val && !_val && !m_isBeingDisabled) {
            m_isBeingDisabled = true;
            GameManager.m_instance.InvokeActionAfterTime(0.15f, SetInactive);
            m_InteractionAnimator.SetTrigger("SetInactive");
        }

        // Uses the visibility read before the toggles, so a bubble shown this frame starts
        // following on the next call.
        if (isActive) {
            m_InteractionTransform.position = m_target.position + Vector3.up * m_indicatorOffset;
        }
    }

    /// <summary>
    /// Clears the pending-hide flag, also when the object was already hidden (a dialog opened
    /// during the delay), so later hide requests still run.
    /// </summary>
    public void SetInactive() {
        m_isBeingDisabled = false;
        if (m_InteractionTransform.gameObject.activeInHierarchy) {
            m_InteractionTransform.gameObject.SetActive(false);
        }
    }
}
