/*
 * Lets a row of buttons pick which box prefab a conveyer spawns. Each entry pairs a button, a box
 * prefab and an optional progress monitor. Start gives each monitor its box type, an "0/total"
 * counter and the turn-on animation. ButtonClick unselects the previous button and hands the
 * chosen prefab to the conveyer.
 */
using System;
using UnityEngine;

public class CustomConveyer : MonoBehaviour
{
    [Serializable]
    public class CustomBoxSpawn
    {
        [SerializeField] private ConveyerButton activationButton;
        [SerializeField] private ManufacturingPart boxToSpawn;
        [SerializeField] private ConveyerProgressMonitor monitor;

        public void InitMonitor()
        {
            if (monitor != null)
            {
                monitor.SetBoxType(boxToSpawn.GetBoxType());
                // Adding 0 keeps the total and just redraws the counter as "0/total".
                monitor.AddBoxes(0);
                monitor.TurnOn();
            }
                
        }

        public ConveyerButton GetButton()
        {
            return activationButton;
        }

        public ManufacturingPart GetBoxPreafb()
        {
            return boxToSpawn;
        }


    }

    [SerializeField] private Conveyer conveyer;
    [SerializeField] private CustomBoxSpawn[] customBoxes;

    private ConveyerButton currentSelectedButton;

    private void Start()
    {
        for (int i = 0; i < customBoxes.Length; i++)
        {
            customBoxes[i].InitMonitor();
        }
    }

    public void ButtonClick(int _index)
    {
        if(currentSelectedButton != null)
        {
            currentSelectedButton.SetButtonInactive();
        }

        // The index must be within customBoxes. The button itself is not changed here; only the
        // previous one is made inactive.
        currentSelectedButton = customBoxes[_index].GetButton();
        conveyer.customBox = customBoxes[_index].GetBoxPreafb();
    }
}
