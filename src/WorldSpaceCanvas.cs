using UnityEngine;
using TMPro;
using FMODUnity;

public class WorldSpaceCanvas : MonoBehaviour
{
    public static WorldSpaceCanvas instance;

    [Header("LEVEL COMPLETE UI")]
    [SerializeField] TMPro.TextMeshProUGUI m_levelCompletionText;
    [SerializeField] Animator m_levelCompletionAnimator; 
    [SerializeField] ParticleSystem m_levelCompleteParticle;

    bool levelCompleteTriggered;
    const float LEVEL_COMPLETE_DELAY = 1.5f;
    /// <summary>
    /// The timer is never reset, so a second trigger on this instance would fire on the next
    /// playing frame.
    /// </summary>
    float levelCompleteTimer = 0;

    public static void Init()
    {
        //need to do this because the sripts are disabled at the start
        //this allows the script to reinitate and get the necessary components
        instance = FindObjectOfType<WorldSpaceCanvas>();
    }

    /// <summary>
    /// Trigger the Level Complete instance to do a set amount of functions and a set pause before loading the results screen
    /// </summary>
    public static void LevelCompleteTrigger()
    {
        instance.levelCompleteTriggered = true;
    }

    private void LevelComplete()
    {
        GameManager.m_instance.levelState = GameManager.LEVEL_STATE.COMPLETED;
        levelCompleteTriggered = false;
        WinScreenUI.instance.Init();
    }

    private void Update()
    {
        // The countdown only advances while playing; LevelComplete sets the state to COMPLETED, so
        // it fires once.
        if (GameManager.m_instance.levelState != GameManager.LEVEL_STATE.IDLE)
            return;
        if (levelCompleteTriggered)
        {
            levelCompleteTimer += Time.deltaTime;
            if (levelCompleteTimer >= LEVEL_COMPLETE_DELAY)
                LevelComplete();
        }
    }
}
