/*
 * Drives a UI button's hover and selection look. Pointer enter and exit, and the static helpers
 * that work over an array of these components, swap the button image between selectedColor and
 * notSelectedColor and tint the optional action label white or textColor. They also play FMOD
 * hover sounds and set or clear the EventSystem selection. Start attaches a click sound, and
 * SetupButton can replace the click handlers and the label. DeselectCurrentMousePointer moves the
 * cursor and then runs the exit path on the currently selected button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using FMODUnity;

public class ButtonSelection : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI m_actionText;
    [SerializeField][Header("ASSIGN ONLY IN SETTINGS")]
    private TextMeshProUGUI m_selectionTitle;
    [SerializeField][Header("ASSIGN ONLY IN SETTINGS")]
    private Image parentPlaceholder;
    [SerializeField] private Button m_sectionButton;
    [SerializeField] private Color32 notSelectedColor;
    [SerializeField] private Color32 selectedColor;
    [SerializeField] private Color32 textColor;
    [SerializeField] private UnityEvent m_eventOnPointerEnter;
    [SerializeField] private UnityEvent m_eventOnPointerExit;
    const string CLICK_SOUND = "event:/Sound Effects/Menu UI/click";
    const string HOVER_SOUND = "event:/Sound Effects/Menu UI/menuHover";
    private void Start()
    {
        // If SetupButton is later called with an action, RemoveAllListeners drops this listener. A
        // SetupButton call made before Start leaves it in place.
        m_sectionButton.onClick.AddListener(delegate { RuntimeManager.PlayOneShot(ButtonSelection.CLICK_SOUND); });
        
    }
    public Color32 GetSelectedColor()
    {
        return selectedColor;
    }
    public void SelectParent(bool _state)
    {
        if(parentPlaceholder == null)
        {
            return;
        }
        // A deselected parent takes textColor, not notSelectedColor.
        if (_state)
        {
            parentPlaceholder.color = selectedColor;
        }
        else
        {
            parentPlaceholder.color = textColor;
        }
    }
    public static void DeselectCurrentMousePointer()
    {
        if (Mouse.current == null)
        {
            return;
        }
        // Screen.width / 2 is integer division, so a 1921 pixel wide screen puts the cursor at x
        // 960, y 10.
        Mouse.current.WarpCursorPosition(new Vector2(Screen.width / 2, 10));
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        ButtonSelection temp = selected != null ? selected.GetComponentInParent<ButtonSelection>() : null;
        if (temp != null)
        {
            // OnPointerExit never reads its event data, so null is accepted. The call clears the
            // EventSystem selection and restores the button's unselected colours.
            temp.OnPointerExit(null);
        }
    }
    public static void SelectButtonFromGroupByIndex(ButtonSelection[] _array,int _index, int _oldIndex = -1)
    {
        // _oldIndex defaults to -1, which DeselectButtonFromArray treats as no previous button.
        // Moving from 2 to 3, for example, restores index 2's colours before index 3 is selected,
        // sounded and tinted.
        ButtonSelection.DeselectButtonFromArray(_array, _oldIndex);
        _array[_index].GetBtn().Select();
        RuntimeManager.PlayOneShot(HOVER_SOUND);
        _array[_index].GetBtn().image.color = _array[_index].selectedColor;
        if (_array[_index].GetActionText() == null)
        {
            return;
        }
        _array[_index].GetActionText().color = Color.white;

    }
    public static void DeselectButtonFromArray(ButtonSelection[] _array, int _index)
    {
        if (_index == -1)
        {
            return;
        }
        _array[_index].GetBtn().image.color = _array[_index].notSelectedColor;
        _array[_index].SelectParent(false);
        if (_array[_index].GetActionText() == null)
        {
            return;
        }
        _array[_index].GetActionText().color = _array[_index].textColor;
    }
    public Button GetBtn()
    {
        return m_sectionButton;
    }
    public TextMeshProUGUI GetActionText()
    {
        return m_actionText;
    }
    
    public void SetParentText(string _value)
    {
        m_selectionTitle.text = _value;
    }
    public void SetupButton(ClickAction _onClick,string _action = null)
    {
        // A null label keeps the existing text, so only the action changes.
        if(m_actionText != null && _action != null)
        {
            m_actionText.text = _action;
        }

        if(_onClick != null)
        {
            // If Start has already run, this also removes its click-sound listener, leaving only
            // _onClick. A null _onClick keeps the current listeners.
            m_sectionButton.onClick.RemoveAllListeners();
            // The lambda adapts the parameterless ClickAction to the UnityAction that AddListener
            // takes.
            m_sectionButton.onClick.AddListener(delegate { _onClick(); });
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (m_sectionButton == null)
        {
            return;
        }
        if (EventSystem.current == null)
        {
            return;
        }
        RuntimeManager.PlayOneShot(HOVER_SOUND);
        // Making the hovered button the EventSystem selection keeps pointer hover and navigation
        // selection on one object until OnPointerExit clears it.
        EventSystem.current.SetSelectedGameObject(m_sectionButton.gameObject);
        m_sectionButton.image.color = selectedColor;
        if(m_actionText != null)
        {
            m_actionText.color = Color.white;
        }
        
        if (m_eventOnPointerEnter == null)
        {
            return;
        }
        m_eventOnPointerEnter.Invoke();
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        // There are no null guards here, so m_sectionButton and EventSystem.current must exist
        // whenever this runs.
        EventSystem.current.SetSelectedGameObject(null);
        m_sectionButton.image.color = notSelectedColor;
        if(m_actionText != null)
        {
            m_actionText.color = textColor;
        }
        if(m_eventOnPointerExit == null)
        {
            return;
        }
        m_eventOnPointerExit.Invoke();
    }
    public delegate void ClickAction();
}
