/*
 * Fades the cutscene scene in on start. On LoadOut it fades out, stops and releases the
 * CinematicsSkip audio, and loads the target scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CinematicsTransitionControl : MonoBehaviour
{
    /// <summary>
    /// Static, so a value set before this scene loads is still there; customLoadOutIndex overrides
    /// it when nonzero.
    /// </summary>
    public static int sceneToLoadAfterCinematicFinish;
    
    [SerializeField] private int customLoadOutIndex;
    
    private bool loadingOut;
 
    private void Start()
    {
        TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_IN, transform, 0.5f, null);
    }

    public void LoadOut()
    {
        // loadingOut limits repeated calls, such as one per frame from a held skip, to a single
        // fade and load.
        if (!loadingOut)
        {
            loadingOut = true;

            if (customLoadOutIndex != 0)
            {
                sceneToLoadAfterCinematicFinish = customLoadOutIndex;
            }

            // Only this one target index sets the credits flag.
            if (sceneToLoadAfterCinematicFinish == 73)
            {
                Credits.isWithThankYouScreen = true;
            }
            
            TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, transform, 0.5f, ()=>
            {
                // Runs when the fade-out finishes: both instances are stopped with fade-out and
                // released before the scene changes.
                CinematicsSkip.voiceInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                CinematicsSkip.musicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                CinematicsSkip.musicInstance.release();
                CinematicsSkip.voiceInstance.release();
                SceneManager.LoadScene(sceneToLoadAfterCinematicFinish);
            });
        }
    }

    public void SetTransitionOut()
        => TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_OUT, transform, 0.5f, null);
    
    public void SetTransitionIn()         
        => TransitionEffect.Init(TransitionEffect.TRANSITION_TYPE.TRANS_IN, transform, 0.5f, null);
}
