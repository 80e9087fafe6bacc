/*
 * Shows and hides a menu panel through its Animator. Showing reactivates the object, fires PopUp
 * and raises OnMenuActive; hiding fires PopOff and stores a callback that DisableObject runs after
 * deactivating the object. Without an animator, SetActive does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class MenuUIObject : MonoBehaviour {

    [SerializeField] private Animator m_animator;
    public UnityEvent OnMenuActive;

    public delegate void OnAnimationComplete();
    private OnAnimationComplete OnComplete;

    public void SetActiveWithoutDelegate(bool _state) {
        SetActive(_state, null);
    }

    public void DisableObject() {
        gameObject.SetActive(false);
        OnComplete?.Invoke();
    }
    public void SetActive(bool _state, OnAnimationComplete _onComplete = null) {

        if (m_animator == null) {
            return;
        }

        if (_state) {
            if (!gameObject.activeInHierarchy) {
                gameObject.SetActive(_state);
            }

            m_animator.SetTrigger("PopUp");
            OnMenuActive.Invoke();
        }
        else {
            if(_onComplete != null) {
                // Only a non-null callback replaces the stored one, so a hide without a callback
                // keeps the previous one.
                OnComplete = _onComplete;
            }

            if (!gameObject.activeInHierarchy) {
                return;
            }
            m_animator.SetTrigger("PopOff");
            
        }
    }


}
