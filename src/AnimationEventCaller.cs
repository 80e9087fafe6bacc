/*
 * Lets an animation event fire one of several inspector-assigned UnityEvents by index.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventCaller : MonoBehaviour
{
    [SerializeField]
    private UnityEvent[] m_event;

    public void CallEvent(int _index)
    {
        m_event[_index].Invoke();
    }
}
