/*
 * Links a stage to a lever. The stage's star-earned event makes the lever available, and
 * CompleteStage completes the stage only once it has started.
 */
using UnityEngine;

public class StageCompletion : MonoBehaviour
{
    [SerializeField] private LevelStage stage;
    [SerializeField] private Lever activationLever;

    void Start()
    {
        stage.OnStarEarnedEvent = activationLever.SetAvailable;
    }

    public void CompleteStage()
    {
        if(stage != null && stage.GetIsStageStarted() && activationLever != null)
        {
            stage.Complete();
        }
    }
}
