/*
 * Fits parachutes to boxes on the conveyor. A box that enters the trigger while filled, not
 * grabbed, and having a parachute not yet added is pulled to boxTarget and becomes the single
 * current target. Once the box reports it is ready, the "Drop" animation fires once.
 * AddParachuteToTarget then attaches the parachute and frees the slot for the next box.
 */
using UnityEngine;

public class ConveyorParachute : MonoBehaviour
{
    [SerializeField] private Transform boxTarget;
    [SerializeField] private Animator animator;

    private ManufacturingPart currentTarget;

    private bool isInAction;

    private void Update()
    {
        // isInAction keeps the Drop trigger from firing again every frame while the target is
        // still ready.
        if (currentTarget == null || isInAction)
            return;

        if(currentTarget.boxIsReadyForAction == true)
        {
            isInAction = true;
            animator.SetTrigger("Drop");
        }

    }

    public void AddParachuteToTarget()
    {
        if (currentTarget == null)
            return;

        currentTarget.AddParachute();
        currentTarget = null;
        isInAction = false;
    }

    private void OnTriggerStay(Collider other)
    {
        if (currentTarget != null)
            return;
        
        // The collider sits on a child of the box, so the lookup uses its parent object.
        if (other.gameObject.layer == LayerMask.NameToLayer("Box"))
        {
            LiftableBox _box = LiftableBox.ReturnByGameObject(other.transform.parent.gameObject);

            if (currentTarget != null)
                return;

            if (_box == null)
                return;

            ManufacturingPart _manufacturedPart = _box.ReturnManufacturingPart();
            if (_manufacturedPart != null &&
                _manufacturedPart.boxParachute != null &&
                !_manufacturedPart.isBoxParachuteAdded &&
                _manufacturedPart.boxFilled)
            {
                // A box a player is holding is skipped and can be picked up on a later trigger
                // stay.
                if (_manufacturedPart.GetState() == ManufacturingPart.BOX_STATE.GRABBED)
                    return;

                _manufacturedPart.AproachConveyorPartPlaceholder(boxTarget, null);
                currentTarget = _manufacturedPart;
            }

        }

    }

}
