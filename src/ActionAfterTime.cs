using UnityEngine;

/// <summary>
/// One-shot timer. It creates its own GameObject and calls Action once, after duration seconds of
/// gameplay time.
/// </summary>
public class ActionAfterTime : MonoBehaviour
{
    private float currentDelta;

    private float duration;

    private ActionOnTimeEnd Action;
    public delegate void ActionOnTimeEnd();


    public static ActionAfterTime InitAction(float _duration, ActionOnTimeEnd _action)
    {
        ActionAfterTime result = new GameObject("ActionAfterTime").AddComponent<ActionAfterTime>();
        result.Action = _action;
        result.duration = _duration;

        return result;
    }

    public void TerminateAction()
    {
        Destroy(this);
        Destroy(gameObject);
    }

    private void Update()
    {
        // When no GameManager exists the timer still runs. It pauses only when a manager exists
        // and the level state is not IDLE.
        if(GameManager.m_instance != null && GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
        {
            return;
        }

        currentDelta += Time.deltaTime;

        if (currentDelta >= duration)
        {
            Action();

            // Destroying the GameObject also removes this component, so the action fires only
            // once.
            Destroy(gameObject);
        }
    }
}
