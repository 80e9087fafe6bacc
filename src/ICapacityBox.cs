/*
 * Contract for a capacity box that reports completion and delivery readiness, can be emptied,
 * completed or reset, and names the part it spawns.
 */
using UnityEngine;

/// <summary>
/// ICapacityBox
/// </summary>
public interface ICapacityBox
{
    bool IsCompleted();
    bool CanDeliverToTruck();
    int GetCapacity();
    void SetEmpty();
    void SetCompleted();
    void ResetToStart();
    BoxCapacity GetBoxCapacityRef();
    ManufacturingPart GetBoxToSpawn();
}
