/*
 * Holds a stage's camera limits and exposes the serialized values as read-only properties. Awake
 * calls OnValidate, so the properties are filled at runtime as well as after Inspector edits.
 */
using UnityEngine;

public class LevelStageBounds : MonoBehaviour
{
    public float MaxDistance { get; protected set; }
    public float MinDistance { get; protected set; }
    public float MaxCameraY { get; protected set; }
    public Vector3 CameraPosSpringConveyor { get; protected set; }

    [SerializeField, Header("LEAVE 0 IF NOT USING")] private float maxCameraYPos;
    [SerializeField] private float minDistance;
    [SerializeField] private float maxDistance;
    [SerializeField, Header("Only for coop")] private Vector3 cameraPosSpringConveyor;

    private void Awake()
    {
        OnValidate();
    }

    private void OnValidate()
    {
        MaxDistance = maxDistance;
        MinDistance = minDistance;
        MaxCameraY = maxCameraYPos;
        CameraPosSpringConveyor = cameraPosSpringConveyor;
    }
}
