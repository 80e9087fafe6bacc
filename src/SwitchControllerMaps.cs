/*
 * Serializable data that holds a control-name string for each input action. It comes in three
 * layouts, named fullControllerMapping, controllerHorizontalP1 and controllerHorizontalP2, which
 * Unity can store and edit as fields.
 */
using System;
using UnityEngine;

[Serializable]
public class SwitchControllerMaps
{
    [Serializable]
    public class SwitchControllerMapping
    {
        public string interaction;
        public string rotateLeft, rotateRight, rotateUp, rotateDown;
        public string cancel;
        public string click;
        public string edit;
        public string handbrake;
        public string upAction, downAction; //mus ou sac
        public string goUp, goDown, goLeft, goRight;
        public string pause;
        public string emote;
        public string sprint;
        public string acceleration, deceleration;
    }

    public SwitchControllerMapping fullControllerMapping;
    public SwitchControllerMapping controllerHorizontalP1;
    public SwitchControllerMapping controllerHorizontalP2;
}
