/*
 * When this object's joint breaks, returns the pullable given to Init to idle; before Init,
 * nothing happens.
 */
using UnityEngine;

public class SpringJointOnBreak : MonoBehaviour
{
    private PullableObject m_pullable;

    public void Init(PullableObject _pullable)
    {
        m_pullable = _pullable;
    }

    private void OnJointBreak()
    {
        if(m_pullable != null)
        {
            m_pullable.interactableObject.ReturnToIdle();
        }
    }
}
