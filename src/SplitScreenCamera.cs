using UnityEngine;

namespace CustomCamera
{
    /// <summary>
    /// Player 2's view in the split screen, on the right half. CameraController moves it and turns
    /// its object on and off.
    /// </summary>
    public class SplitScreenCamera : MonoBehaviour
    {
        public Camera Camera { get { return m_camera; } }

        [SerializeField] private Camera m_camera;
    }
}
