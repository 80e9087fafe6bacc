/*
 * Invokes OnClick every frame from pointer down until pointer up on this object, so holding
 * repeats the event at the frame rate.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class SoundBtn : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private UnityEvent OnClick;

    bool isClicked = false;
    public void OnPointerDown(PointerEventData eventData)
    {
        isClicked = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isClicked = false;
    }
    private void Update()
    {
        if (isClicked)
        {
            OnClick.Invoke();
        }
    }
}
