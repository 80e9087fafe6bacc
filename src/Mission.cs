using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Mission : MonoBehaviour
{
    /// <summary>
    /// Points to the last Mission started; objective methods do nothing while it is null.
    /// </summary>
    public static Mission m_itself;

    private int currentObjective; // Current objective index.
    /// <summary>
    /// All the missions the player need to fulfill per stage.
    /// </summary>
    public List<Objective> m_objectives;

    private void Start()
    {
        m_itself = this;

        // A restart or chosen stage jumps to that stage's objective and dialog line rather than
        // the first.
        if (GameManager.restartFromCheckpoint || GameManager.specificStage)
        {
            currentObjective = GameManager.ReturnCurrentLevelStage().GetStageObjectiveIndex();

            if (GameLanguage.ReturnCurrentLevelObjectiveDialog() != null)
                GameLanguage.ReturnCurrentLevelObjectiveDialog().SetCustomObjectiveLine(GameManager.ReturnCurrentLevelStage().GetStageStartingDialogLine());

            m_objectives[currentObjective].StartObjective();

            // Only the first completion event is checked; that objective needs at least one event.
            if (m_objectives[currentObjective].m_completionEvent[0].ReturnEventType() == EventTracker.GameEvent.EVENT_TYPE.GO_TO_NEXT_STAGE)
            {
                m_objectives[currentObjective].onObjectiveComplete.Invoke();
                // onObjectiveComplete is invoked directly here, so the persistent-count check in
                // CheckIfObjectiveCompleted does not apply.
                NextObjective();
            }
        }
        else
        {
            if (GameLanguage.ReturnCurrentLevelObjectiveDialog() != null)
                GameLanguage.ReturnCurrentLevelObjectiveDialog().SetCustomObjectiveLine(0);
            m_objectives[currentObjective].StartObjective();
        }

        ObjectiveDialog();
    }

    public Objective GetCurrentObjective()
    {
        // Returns null only when the index is past the list, for example when the list is empty.
        if (m_objectives.Count > currentObjective)
            return m_objectives[currentObjective];

        return null;
    }

    /// <summary>
    /// Set the objective dialog UI
    /// </summary>
    public void ObjectiveDialog()
    {
        if (GetCurrentObjective()?.hasTextLine == true)
        {
            Dialog.SetDialogUI(true);
        }
    }

    public int GetCurrentObjectiveIndex()
    {
        return currentObjective;
    }

    /// <summary>
    /// Sets the next objective on the list and starts the corresponding actions.
    /// </summary>
    public void NextObjective()
    {
        //  Change objective; past the last one there is none left to start.
        currentObjective++;
        if (m_objectives.Count <= currentObjective)
            return;

        //  Start the objective.
        m_objectives[currentObjective].StartObjective();

        ObjectiveDialog();
    }

    /// <summary>
    /// Class structuring the missions (objectives) of each stage.
    /// </summary>
    [Serializable]
    public class Objective
    {
        public bool hasTextLine; // If the objective need a text in the objective texter.
        public EventTracker.GameEvent[] m_completionEvent; // The events required for this objective.

        public UnityEvent onObjectiveStart;     // The action(s) to be triggered when this objective starts.
        public UnityEvent onObjectiveComplete;  // The action(s) to be triggered when this objective is completed.

        private bool[] eventsCompleted; // Array of bool representing the state of the events. False if the event has not been triggered, true if it has.

        /// <summary>
        /// Starts the current objective.
        /// </summary>
        public void StartObjective()
        {
            //  Restart the event boolean array.
            eventsCompleted = new bool[m_completionEvent.Length];

            //  Execute the defined start actions.
            if (onObjectiveStart != null && onObjectiveStart.GetPersistentEventCount() != 0)
                onObjectiveStart.Invoke();
        }

        /// <summary>
        /// Method to determine if this objective should wait for a conveyor to be activated.
        /// </summary>
        /// <returns>Bool: True if the objetive requires a confeyor to be started/activated. False if this is not the case.</returns>
        public bool CheckIfObjectiveIsStartConveyer()
        {
            for (int i = 0; i < m_completionEvent.Length; i++)
            {
                bool check = m_completionEvent[i].ReturnEventType() == EventTracker.GameEvent.EVENT_TYPE.START_CONVEYOR;
                if (check)
                    return check;
            }

            return false;
        }

        /// <summary>
        /// Iterates through all the placements to see if they are used.
        /// </summary>
        public void CheckAllPlacements()
        {
            if (Mission.m_itself == null)
                return;

            for (int i = 0; i < m_completionEvent.Length; i++)
            {
                if (m_completionEvent[i].ReturnEventType() == EventTracker.GameEvent.EVENT_TYPE.CHECK_IF_PLACEMENT_IS_USED)
                {
                    // The event object must carry a Placement component; the result can mark the
                    // slot complete or incomplete again.
                    bool isPlacementCorrect = m_completionEvent[i].ReturnEventObject().GetComponent<Placement>().CheckIfPlacedCorrectly();
                    SetEventCompleted(isPlacementCorrect, i);
                }
            }

            CheckIfObjectiveCompleted();
        }

        /// <summary>
        /// Iterates through all the drivable conveyors to see if they have been driven over.
        /// </summary>
        public void CheckIfAllDriven()
        {
            if (Mission.m_itself == null)
                return;

            for (int i = 0; i < m_completionEvent.Length; i++)
            {
                if (m_completionEvent[i].ReturnEventType() == EventTracker.GameEvent.EVENT_TYPE.CHECK_IF_DRIVEN)
                {
                    bool isDriven = m_completionEvent[i].ReturnEventObject().GetComponent<DriveableConveyor>().ReturnIfDriven();
                    SetEventCompleted(isDriven, i);
                }
            }

            CheckIfObjectiveCompleted();
        }

        /// <summary>
        /// Set a specific event as triggered or completed.
        /// </summary>
        /// <param name="_state">True = completed, false = not yet completed.</param>
        /// <param name="_index">The index of the event, defining which event is changed.</param>
        public void SetEventCompleted(bool _state, int _index)
        {
            if (Mission.m_itself == null)
                return;

            // Before StartObjective has run the array is null, so the objective must be started
            // first.
            eventsCompleted[_index] = _state;
        }

        /// <summary>
        /// Method that checks all the registered events inside it to see if they are completed.
        /// </summary>
        public void CheckIfObjectiveCompleted()
        {
            if (Mission.m_itself == null)
                return;

            //  Check if any event is not complete.
            for (int i = 0; i < eventsCompleted.Length; i++)
            {
                if (!eventsCompleted[i])
                    return;
            }

            //  Execute the defined complete actions.
            if (onObjectiveComplete != null && onObjectiveComplete.GetPersistentEventCount() != 0)
                onObjectiveComplete.Invoke();
            //  Go to the next Objective.
            Mission.m_itself.NextObjective();
        }
    }
}
