/*
 * Plays a radius-driven transition by animating a _Radius value on a UI image's material from 0 up
 * to 1.2 or from 1.2 down to 0. Init spawns the prefab under the given canvas, plays the matching
 * FMOD sound and sets the starting radius; Update then advances the radius each frame and, on
 * reaching the target, runs the finish callback once and removes the component.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class TransitionEffect : MonoBehaviour
{
    public enum TRANSITION_TYPE { TRANS_IN, TRANS_OUT }
    
    public delegate void OnTransitionFinished();

    [SerializeField] RectTransform m_rect;

    [SerializeField] EventReference outSound, inSound;

    float m_currentTransitionTarget;
    float m_startingRadius;
    float m_currentTransitionRadius;

    float m_duration;
    float m_currentDuration;

    Material m_transitionMaterial;
    GameObject m_transitionObject;

    OnTransitionFinished finishedAction;

    public static void Init (TRANSITION_TYPE _type, Transform _canvas, float _duration, OnTransitionFinished _action = null)
    {
        TransitionEffect _transition = Instantiate(Resources.Load("LoadableObjects/Transition", typeof(TransitionEffect)), _canvas) as TransitionEffect;
        // Registered with UISystem as exempt from disabling, and placed last among the canvas
        // children so it draws over them.
        UISystem.AddObjectsToIgnoreDisable(_transition.gameObject);
        _transition.name = "TransitionEffect";
        _transition.transform.SetAsLastSibling();
        
        _transition.m_rect.anchoredPosition = Vector2.zero;
        _transition.m_transitionObject = _transition.gameObject;
        _transition.m_transitionMaterial = _transition.m_transitionObject.GetComponent<Image>().material;

        _transition.finishedAction = _action;

        switch (_type)
        {
            case TRANSITION_TYPE.TRANS_IN:
                {
                    RuntimeManager.PlayOneShot(_transition.inSound);
                    _transition.m_currentTransitionRadius = _transition.m_startingRadius = 0;
                    _transition.m_currentTransitionTarget = 1.2f;

                    _transition.m_duration = _duration;
                }
                break;

            case TRANSITION_TYPE.TRANS_OUT:
                {
                    _transition.m_currentTransitionRadius = _transition.m_startingRadius = 1.2f;
                    _transition.m_currentTransitionTarget = 0;

                    _transition.m_duration = _duration;
                    RuntimeManager.PlayOneShot(_transition.outSound);
                }
                break;
        }

        _transition.m_transitionMaterial.SetFloat("_Radius", _transition.m_currentTransitionRadius);
    }

    void Update()
    {
        // Lerp clamps its factor, so once progress reaches 1 the radius equals the target and this
        // test passes on the next frame.
        if (Mathf.Abs(m_currentTransitionRadius - m_currentTransitionTarget) < 0.0001f)
        {
            if (finishedAction != null)
            {
                finishedAction();
            }
            if (finishedAction != null)
            {
                finishedAction = null;
            }

            Destroy(this);
            return;
        }

        // Progress grows by deltaTime / duration; with a 0.5 second duration at 60 frames per
        // second each step adds about 0.033, so about 30 frames.
        m_currentDuration += Time.deltaTime / m_duration;
        m_currentTransitionRadius = Mathf.Lerp(m_startingRadius, m_currentTransitionTarget, m_currentDuration);
        m_transitionMaterial.SetFloat("_Radius", m_currentTransitionRadius);
    }
}
