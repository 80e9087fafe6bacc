/*
 * A serializable per-player input record: a player index, a mapping, and a horizontal flag that
 * only this class or a subclass can set.
 */
using UnityEngine;
using System;


[Serializable]
public class SwitchInput
{
    public bool isHorizontal { get; protected set; } = false;
    public Player.PLAYER_INDEX playerIndex;

    private SwitchControllerMaps.SwitchControllerMapping controllerMapping;

    public enum ANALOG_STICK 
    {
        LEFT,
        RIGHT
    }
}
