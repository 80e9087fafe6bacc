/*
 * Eases Unity's global Time.timeScale toward one of three preset speeds and keeps the physics step
 * in proportion. SetGameSpeed lazily creates the hidden GameTime object, records the current
 * timeScale as the start point and resets progress. Update then interpolates each frame until
 * progress reaches 1, and returns to IDLE.
 */
using UnityEngine;

public class GameTime : MonoBehaviour
{

    public static GameTime instance;

    public enum GAME_SPEED
    {
        NORMAL,
        SPEED_UP,
        SLOW_DOWN,
        /// <summary>
        /// Marks that no transition is running rather than a speed. Calling SetGameSpeed(IDLE)
        /// mid-transition leaves the target unchanged and stops the easing at the current scale.
        /// </summary>
        IDLE
    }

    private const float NORMAL_SPEED = 1.0f;
    private const float SLOW_DOWN_SPEED = 0.3f;
    private const float SPEED_UP_SPEED = 1.5f;

    private float currentTimeScale = 1.0f;
    private float timeScaleTarget = 1.0f;
    private float timeScaleDelta = 1.0f;

    private GAME_SPEED gameSpeedCurrent = GAME_SPEED.NORMAL;    


    public static void Init()
    {
        instance = new GameObject("GameTime").AddComponent<GameTime>();
        // Starts idle, so Update does nothing until a speed is requested.
        instance.gameSpeedCurrent = GAME_SPEED.IDLE;
    }

    public static void SetGameSpeed(GAME_SPEED _speed)
    {
        if (instance == null)
        {
            Init();
        }

        // A repeat request during a transition is ignored. After a transition finishes the state
        // is IDLE, so the same request starts a new ease toward the same target.
        if (_speed == instance.gameSpeedCurrent)
        {
            return;
        }

        switch (_speed)
        {
            case GAME_SPEED.NORMAL:
                instance.timeScaleTarget = NORMAL_SPEED;
                break;
            case GAME_SPEED.SLOW_DOWN:
                instance.timeScaleTarget = SLOW_DOWN_SPEED;
                break;
            case GAME_SPEED.SPEED_UP:
                instance.timeScaleTarget = SPEED_UP_SPEED;
                break;
        }

        // Starts from the live timeScale, so a request that interrupts a transition continues
        // smoothly from where it was.
        instance.currentTimeScale = Time.timeScale;
        instance.timeScaleDelta = 0.0f;
        instance.gameSpeedCurrent = _speed;
    }

    void Update()
    {
        if (gameSpeedCurrent != GAME_SPEED.IDLE)
        {
            // Progress advances by the scaled deltaTime, so slowing down takes longer than a real
            // second. Halfway from 1.0 to 0.3, progress 0.5 gives a scale of 0.65 and a
            // fixedDeltaTime of 0.013.
            timeScaleDelta = Mathf.Clamp01(timeScaleDelta + Time.deltaTime);
            Time.timeScale = Mathf.Lerp(currentTimeScale, timeScaleTarget, timeScaleDelta);
            Time.fixedDeltaTime = Time.timeScale * 0.02f;

            // Clamp01 returns exactly 1 at the end, so this equality test finishes the transition.
            if (timeScaleDelta == 1.0f)
            {
                gameSpeedCurrent = GAME_SPEED.IDLE;
                timeScaleDelta = 0.0f;
            }
        }
    }

    

}
