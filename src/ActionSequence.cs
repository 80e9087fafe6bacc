/*
 * Runs an inspector-set list of UnityEvents one after another, each firing once its delay has
 * built up. A caller polls UpdateSequence every frame and is told only on the frame the last event
 * fires, after which the sequence rewinds for reuse.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActionSequence : MonoBehaviour
{
    public UnityEvent[] actions;
    [Header("DELAY FOR EACH ACTION")]
    public float[] delayToNextAction;
    int currentActionIndex = 0;
    float currentDelayDelta = 0f;


    void ResetSequence()
    {
        currentActionIndex = 0;
    }

    public void UpdateSequence(out bool _isFinished)
    {
        currentDelayDelta += Time.deltaTime;
        // delayToNextAction[i] is the wait before actions[i] fires, so that array needs at least
        // as many entries as actions.
        if(currentDelayDelta >= delayToNextAction[currentActionIndex])
        {
            currentDelayDelta = 0f;
            actions[currentActionIndex].Invoke();
            currentActionIndex++;
            if(currentActionIndex == actions.Length)
            {
                _isFinished = true;
                ResetSequence();
                return;
            }
        }
        _isFinished = false;
    }
}
