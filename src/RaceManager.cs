/*
 * Runs a timed race. The start line begins the clock, a checkpoint must be crossed before the
 * finish, and Update shows the running time each frame. A valid finish plays fireworks, shows the
 * final time and reports it to an achievement; a finish without the checkpoint shows CHEATER.
 * Either way the race stops, and once it is won it can't restart until ResetRace.
 */
using TMPro;
using UnityEngine;

public class RaceManager : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI timer;
    [SerializeField] private ParticleSystem particle; 

    [SerializeField, FMODUnity.ParamRef]
    private string raceStartParam;

    private float secondsSpent;

    private bool isRaceStarted = false;
    private bool isCheckpointTaken = false;
    /// <summary>
    /// Set only by a valid finish. It blocks StartRace until ResetRace clears it.
    /// </summary>
    private bool isRaceFinished = false;

    void Start()
    {
        timer.text = "CROSS THE LINE TO START";
    }

    public void StartRace()
    {
        if (!isRaceFinished)
        {
            isRaceStarted = true;

            // Crossing the start again mid-race restarts the clock and asks for the checkpoint again.
            secondsSpent = 0;
            isCheckpointTaken = false;

            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(raceStartParam, 1);
        }
    }

    public void TryToFinishRace()
    {
        // Crossing the finish line before the start does nothing.
        if (!isRaceStarted) return;

        if (!isCheckpointTaken)
        {
            timer.text = "CHEATER";
        }
        else
        {
            #region FIREWORKS
            particle.Play();
            #endregion

            isRaceFinished = true;
            timer.text = "WINNER!\n" + ConvertToTimer(secondsSpent);

            // A missing achievement manager is skipped by the null-conditional.
            IAchievement achievementTimeWarp = AchievementManager.Instance?.GetAchievement(AchievementManager.ACHIEVEMENT_TYPE.MECHANICS_MENACE);
            if(achievementTimeWarp != null)
            {
                // The achievement receives the raw seconds and whether the second player has
                // joined.
                achievementTimeWarp.HandleStats(secondsSpent, GameSettings.isP2Joined);
            }
        }

        // This parameter change also runs in the cheater case.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName(raceStartParam, 2);

        isRaceStarted = false;
        isCheckpointTaken = false;
    }

    public void Checkpoint()
    {
        if (isRaceStarted)
        {
            isCheckpointTaken = true;
        }
    }

    public void ResetRace()
    {
        isRaceFinished = false;
        isRaceStarted= false;
        isCheckpointTaken= false;

        secondsSpent = 0;

        timer.text = "CROSS THE LINE TO START";
    }

    private string ConvertToTimer(float _timer)
    {
        int minutes = Mathf.FloorToInt(_timer / 60);
        int seconds = Mathf.FloorToInt(_timer - minutes * 60);
        // The remainder is scaled by 10 and floored, giving the tenths digit from 0 to 9; for
        // 75.5 s this prints "01:15:5".
        float milliseconds = Mathf.FloorToInt(((_timer - (seconds + minutes * 60))) * 10);

        string stringSeconds = seconds.ToString();
        // Single-digit seconds get a leading zero, so 5 s shows as 05.
        if (seconds < 10)
        {
            stringSeconds = stringSeconds.Insert(0, "0");
        }

        return "0" + minutes + ":" + stringSeconds + ":" + milliseconds;
    }

    private void Update()
    {
        if (isRaceStarted)
        {
            secondsSpent += Time.deltaTime;

            timer.text = ConvertToTimer(secondsSpent);
        }
    }
}
