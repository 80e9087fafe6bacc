/*
 * Control point that caches its position and a tangent handle anchorLength units along its right
 * axis; Init must run before either property is read.
 */
using UnityEngine;

public class BezierControlPoint : MonoBehaviour
{
    public float anchorLength;
    public Vector3 m_point { get; protected set; }
    public Vector3 anchorPoint { get; protected set; }
    

    public void Init()
    {
        m_point = transform.position;
        anchorPoint = m_point + transform.right * anchorLength;
    }
    public Vector3 ReturnInvertedAnchor()
    {
        return m_point - transform.right * anchorLength;
    }

 
}
