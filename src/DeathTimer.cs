/*
 * Counts up to the duration given to SetTimer, filling the image from 0 to 1 and turning to face
 * the camera on every frame the level is not paused. It fires the PopOff trigger once, 0.2 seconds
 * before the end, and at the end it invokes the callback and destroys its own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeathTimer : MonoBehaviour
{
    [SerializeField]
    Image m_fillImage;
    [SerializeField]
    Animator m_animator;

    bool isDisappearing;

    public delegate void OnTimerFinish();
    OnTimerFinish m_finishEvent;
    float duration;
    float currentTime;

    public void SetTimer(OnTimerFinish _finishAction, float _duration)
    {
        currentTime = 0f;
        m_finishEvent = _finishAction;
        duration = _duration;
    }

    private void Update()
    {
        if (GameManager.m_instance.levelState == GameManager.LEVEL_STATE.PAUSED) { return; }

        currentTime += Time.deltaTime;
        // With a duration of 2, the fill reads 0.25 after 0.5 seconds.
        m_fillImage.fillAmount = (currentTime / duration);

        transform.LookAt(CameraController.m_instance.ReturnCamera().transform.position);

        // invoke when complete
        if (currentTime >= duration)
        {
            m_finishEvent();
            Destroy(gameObject);
        }

        if(!isDisappearing && currentTime >= duration - 0.2f)
        {
            isDisappearing = true;
            m_animator.SetTrigger("PopOff");
        }
    }
}
