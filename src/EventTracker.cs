using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Class to manage events triggered.
/// </summary>
public static class EventTracker
{
    private static Mission m_mission;

    /// <summary>
    /// Method to call to determin if an event has occurred.
    /// </summary>
    /// <param name="_event">The event that occured.</param>
    public static void CallEvent(GameEvent _event)
    {
        // The Mission is looked up once and cached; when none exists the event is ignored.
        if (m_mission == null)
        {
            m_mission = GameObject.FindObjectOfType<Mission>();

            if (m_mission == null)
                return;
        }

        // Every completion event of the current objective is compared with the incoming event.
        for (int i = 0; m_mission.GetCurrentObjective() != null && i < m_mission.GetCurrentObjective().m_completionEvent.Length; i++)
        {
            //check if a certain object is required to complete the objective
            GameObject specialConditionObject = m_mission.GetCurrentObjective().m_completionEvent[i].ReturnEventObject();
            // A completion event with no object set accepts an event from any object.
            bool objectIsAcceptable = _event.ReturnEventObject() == specialConditionObject || specialConditionObject == null;

            if (m_mission.GetCurrentObjective().m_completionEvent[i].ReturnEventType() == _event.ReturnEventType())
            {
                switch (_event.ReturnEventType())
                {
                    case GameEvent.EVENT_TYPE.CHECK_IF_PLACEMENT_IS_USED:
                        // Placement and driving checks go through the whole objective and then
                        // return, so the events after it are not looked at.
                        m_mission.GetCurrentObjective().CheckAllPlacements();
                        return;

                    case GameEvent.EVENT_TYPE.CHECK_IF_DRIVEN:
                        m_mission.GetCurrentObjective().CheckIfAllDriven();
                        return;

                    default:
                        if (objectIsAcceptable)
                            m_mission.GetCurrentObjective().SetEventCompleted(true, i);
                        break;
                }
            }

            // Runs for each completion event; if the objective completes here, the mission moves
            // on and later passes read the new objective while i keeps counting.
            m_mission.GetCurrentObjective().CheckIfObjectiveCompleted();
        }
    }

    /// <summary>
    /// Class to manage game events.
    /// </summary>
    [Serializable]
    public class GameEvent
    {
        [SerializeField]
        private EVENT_TYPE eventType; // Determine the type of event
        [SerializeField]
        private GameObject m_eventObject;

        /// <summary>
        /// Constructor of the GameEvent class.
        /// </summary>
        /// <param name="_eventType">Event type to be set.</param>
        /// <param name="_eventObject">Event object if required.</param>
        public GameEvent(EVENT_TYPE _eventType, GameObject _eventObject = null)
        {
            eventType = _eventType;
            m_eventObject = _eventObject;
        }

        /// <summary>
        /// Method to return the event type.
        /// </summary>
        /// <returns>The event type.</returns>
        public EVENT_TYPE ReturnEventType() { return eventType; }

        /// <summary>
        /// Null when the event is not tied to a specific object.
        /// </summary>
        public GameObject ReturnEventObject() { return m_eventObject; }
        /// <summary>
        /// List of the types of events to be handled in game.
        /// </summary>
        public enum EVENT_TYPE
        {
            GRAB,                           // The player has grabbed a box.
            PREPARE_PLACE,                  // The player is facing a placement spot.
            ROTATE,                         // The box is being rotated.
            PLACE,                          // The box has been placed on a placement.
            START_CONVEYOR,                 // Starts a particular conveyor.
            SPEED_UP,                       // Sets the conveyor to an speedier state.
            SLOW_DOWN,                      // Sets the conveyor to a slower state.
            FINISH_SPEAKING,                // The NPC has finished talking.
            CHECK_IF_PLACEMENT_IS_USED,     // Check if all placements are used.
            CHECK_IF_DRIVEN,                // Check if drivable conveyors have been driven.
            NEXT_DIALOG_LINE,               // Dialog line finished and going to next.
            STAGE_CLEARED,                  // Stage has been cleared.
            LEVEL_COMPLETED,                // Stage has been even fasterer cleared.
            SHRED_OBJECT,                   // Box has entered shredder
            STARTED_BREAKING,               // Box has been accepted and destroy process has begun.
            /// <summary>
            /// When it is the first event of a stage that is resumed, Mission completes it straight
            /// away.
            /// </summary>
            GO_TO_NEXT_STAGE,                // Automatically goes to the next stage.
            REACH_POINT,                     // Transition to cutscene
            SHIP_SAIL_AWAY,                  // Event for movement.
            SHIP_DOCK,                       // Event for movement.
            BOX_ENTERED_TRUCK,              // Box has entered truck
            BOSS_STAGE_START,               // Transition to boss stage
        }
    }
}
