using System.Collections.Generic;
using UnityEngine;
using CustomCamera;

/// <summary>
/// Level camera, on this object. Follows the centre of its targets (the players) inside the stage
/// bounds and backs off between the stage's MinDistance and MaxDistance as the targets spread
/// apart. With the split view on, this camera shows player 1 on the left half and SplitScreenCamera
/// shows player 2 on the right half.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static CameraController m_instance;

    public SplitScreenCamera SplitScreenCamera { get { return m_splitScreenCamera; } }

    [SerializeField] private Camera m_camera;
    [SerializeField] private SplitScreenCamera m_splitScreenCamera;
    [SerializeField] private float m_followSpeed = 4.0f;
    [SerializeField] private float m_shakeStrength = 0.3f;
    [SerializeField] private float m_shakeDuration = 0.5f;

    private List<Transform> m_targets;
    private BoxCollider m_bounds;
    private BoxCollider m_spBounds;
    private Player m_springEditPlayer;

    // Followed positions before the shake is added.
    private Vector3 m_position;
    private Vector3 m_splitPosition;
    private float m_shakeAmount;

    /// <summary>
    /// Called by GameManager.Awake before any player exists; players add themselves with AddTarget.
    /// </summary>
    public void Initialize()
    {
        m_instance = this;
        m_targets = new List<Transform>();
        m_position = transform.position;
    }

    public Camera ReturnCamera()
    {
        return m_camera;
    }

    /// <summary>
    /// The camera renders into a new screen-sized texture from now on; setting its targetTexture
    /// back to null sends rendering to the screen again.
    /// </summary>
    public RenderTexture ReturnCameraTargetTexture()
    {
        m_camera.targetTexture = new RenderTexture(Screen.width, Screen.height, 16);
        return m_camera.targetTexture;
    }

    public void AddTarget(Transform _target)
    {
        m_targets.Add(_target);
    }

    /// <summary>
    /// _elevatorBounds is the stage's single-player box: when the stage has one it limits the
    /// camera in place of _bounds while a single target is followed.
    /// </summary>
    public void ChangeBounds(BoxCollider _bounds, BoxCollider _elevatorBounds)
    {
        m_bounds = _bounds;
        m_spBounds = _elevatorBounds;
    }

    /// <summary>
    /// A random offset of m_shakeStrength that fades out over m_shakeDuration seconds.
    /// </summary>
    public void Shake()
    {
        m_shakeAmount = m_shakeStrength;
    }

    /// <summary>
    /// Turns the split view on or off at once, and the players' prompts follow the camera that now
    /// shows them. LateUpdate turns it back on while the stage uses it, two players play, no dialog
    /// is open and the level is still running.
    /// </summary>
    public void SetSplitscreenActive(bool _state)
    {
        if (m_splitScreenCamera == null)
        {
            return;
        }

        m_splitScreenCamera.gameObject.SetActive(_state);
        m_camera.rect = new Rect(0, 0, _state ? 0.5f : 1, 1);
        m_splitPosition = m_position;
        PlayerManager.RefreshPlayersKeybindsPopups();
    }

    /// <summary>
    /// While _state is true the view showing _player frames the spring from the stage's
    /// CameraPosSpringConveyor; false goes back to following.
    /// </summary>
    public void SetSpringEdit(Player _player, bool _state)
    {
        m_springEditPlayer = _state ? _player : null;
    }

    private void LateUpdate()
    {
        LevelStage _stage = GameManager.ReturnCurrentLevelStage();
        // Levels without stages and the frames before the players spawn have nothing to follow.
        if (_stage == null || m_targets.Count == 0)
        {
            return;
        }

        LevelStageBounds _stageBounds = _stage.StageBounds;
        GameManager.LEVEL_STATE _levelState = GameManager.m_instance.levelState;
        bool _split = m_splitScreenCamera != null && _stage.GetSplitscreenState() && m_targets.Count > 1 && !Dialog.isDialogEnabled
            && (_levelState == GameManager.LEVEL_STATE.IDLE || _levelState == GameManager.LEVEL_STATE.PAUSED);
        if (m_splitScreenCamera != null && _split != m_splitScreenCamera.gameObject.activeSelf)
        {
            SetSplitscreenActive(_split);
        }

        if (_split)
        {
            // Each half follows its own player at the closest distance.
            m_position = Vector3.Lerp(m_position, ViewPosition(m_targets[0].position, _stageBounds.MinDistance, m_targets[0], _stageBounds), Time.deltaTime * m_followSpeed);
            m_splitPosition = Vector3.Lerp(m_splitPosition, ViewPosition(m_targets[1].position, _stageBounds.MinDistance, m_targets[1], _stageBounds), Time.deltaTime * m_followSpeed);
            m_splitScreenCamera.transform.position = m_splitPosition;
            m_splitScreenCamera.transform.rotation = transform.rotation;
        }
        else
        {
            // The centre of all targets; the camera is as far away as they are apart, within the
            // stage's distances.
            Bounds _spread = new Bounds(m_targets[0].position, Vector3.zero);
            for (int i = 1; i < m_targets.Count; i++)
            {
                _spread.Encapsulate(m_targets[i].position);
            }
            float _distance = Mathf.Clamp(_spread.size.magnitude, _stageBounds.MinDistance, _stageBounds.MaxDistance);
            m_position = Vector3.Lerp(m_position, ViewPosition(_spread.center, _distance, null, _stageBounds), Time.deltaTime * m_followSpeed);
        }

        transform.position = m_position + Random.insideUnitSphere * m_shakeAmount;
        m_shakeAmount = Mathf.MoveTowards(m_shakeAmount, 0, Time.deltaTime * m_shakeStrength / m_shakeDuration);
    }

    /// <summary>
    /// Looks at _focus, kept inside the bounds, from _distance back along this camera's view, no
    /// higher than MaxCameraY (0 is no limit). _target null is the shared view of every target.
    /// </summary>
    private Vector3 ViewPosition(Vector3 _focus, float _distance, Transform _target, LevelStageBounds _stageBounds)
    {
        if (m_springEditPlayer != null && (_target == null || _target == m_springEditPlayer.transform))
        {
            return _stageBounds.CameraPosSpringConveyor;
        }

        BoxCollider _box = (m_targets.Count == 1 && m_spBounds != null) ? m_spBounds : m_bounds;
        Vector3 _position = _box.bounds.ClosestPoint(_focus) - transform.forward * _distance;
        if (_stageBounds.MaxCameraY != 0)
        {
            _position.y = Mathf.Min(_position.y, _stageBounds.MaxCameraY);
        }
        return _position;
    }
}
