/*
 * Flies a star from where it spawns to the progress bar's star slot along a curved path, then
 * removes it: one second of delay, one second of motion, and one second of waiting before
 * destruction.
 */
using UnityEngine;

public class Star : MonoBehaviour
{
    Camera m_camera;
    [SerializeField] AnimationCurve m_movementCurve;
    [SerializeField] AnimationCurve m_scaleCurve;

    float movementDeltaTime;
    float destroyTime;
    float delayStart;
    int starIndex;
    bool isStarUIset;

    Vector3 startPos, targetPos, midPointPos, point1Pos, point2Pos;
    Vector3 startScale;

    private void Start()
    {
        startPos = transform.position;

        m_camera = CameraController.m_instance.ReturnCamera();

        // The camera-to-star direction is flattened to the ground plane without renormalizing, so
        // the control point moves 5 to 10 units toward the camera, scaled by that flattened
        // length.
        Vector3 directionToCamera = (startPos - m_camera.transform.position).normalized;
        directionToCamera = new Vector3(directionToCamera.x, 0, directionToCamera.z);
        midPointPos = startPos- (directionToCamera * Random.Range(5.0f, 10.0f));

        targetPos = LevelProgressBar.ReturnStarPointPlaceholder().position;

        startScale = transform.localScale;

        transform.LookAt(m_camera.transform.position, Vector3.up);
    }

    public void SetStarIndex(int _index)
    {
        starIndex = _index;
    }

    void Update()
    {
        if (delayStart != 1)
        {
            delayStart = Mathf.Clamp01(delayStart + Time.deltaTime);
            return;
        }

        if (movementDeltaTime == 1)
        {
            destroyTime += Time.deltaTime;
            if (destroyTime >= 1)
            {
                Destroy(gameObject);
            }
            return;
        }

        // Checks the previous frame's progress, so the slot is marked earned once, shortly before
        // the star arrives.
        if (!isStarUIset && movementDeltaTime >= 0.9f)
        {
            LevelProgressBar.instance.SetStarEarned(starIndex);
            isStarUIset = true;
        }

        movementDeltaTime = Mathf.Clamp01(movementDeltaTime + Time.deltaTime);

        point1Pos = Vector3.Lerp(startPos, midPointPos, m_movementCurve.Evaluate(movementDeltaTime));
        point2Pos = Vector3.Lerp(midPointPos, targetPos, m_movementCurve.Evaluate(movementDeltaTime));

        // Lerping between two lerps gives a quadratic Bezier; at eased value 0.5 the star sits at
        // 0.25 start + 0.5 midpoint + 0.25 target.
        transform.position = Vector3.Lerp(point1Pos, point2Pos, m_movementCurve.Evaluate(movementDeltaTime));
        transform.localScale = startScale * m_scaleCurve.Evaluate(movementDeltaTime);
    }
}
