/*
 * Shows a conveyer's box progress on a text counter as "done/total", shows an icon for the
 * required box type and an optional numbered sticky note, and fires the "TurnOn" trigger on a
 * child Animator. Callers grow the total with AddBoxes and report progress with
 * UpdateBoxesCounter. The icon and sticky note are set only when the object is enabled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ConveyerProgressMonitor : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_boxesCount;

    [SerializeField] private bool isActiveOnStart;

    [SerializeField] private Sprite[] m_boxSprites;

    [SerializeField] private Image m_boxRequirementIconCont;

    [SerializeField] private ManufacturingPart.BOX_TYPE requirementBoxType;

    [SerializeField] private GameObject stickyNote;
    [SerializeField] private int stickyNoteNumber;

    [SerializeField] private SpriteRenderer stickyNoteNumberRenderer;
    [SerializeField] private Sprite[] numbersSprites;

    private Animator m_animator;

    private int maxCount;

    #region initialization

    private void OnEnable()
    {
        // The sprite is picked by the enum's integer value, so m_boxSprites must follow the
        // BOX_TYPE order.
        if (m_boxRequirementIconCont != null)
        {
            m_boxRequirementIconCont.sprite = m_boxSprites[(int)requirementBoxType];
        }

        m_animator = GetComponentInChildren<Animator>();
        if (isActiveOnStart)
        {
            TurnOn();
        }

        if (stickyNote == null)
            return;

        // A number of 0 hides the note. Any other number indexes numbersSprites directly, so the
        // array needs at least stickyNoteNumber + 1 entries.
        if (stickyNoteNumber == 0)
        {
            stickyNote.SetActive(false);
            return;
        }
        
        stickyNoteNumberRenderer.sprite = numbersSprites[stickyNoteNumber];
        stickyNote.SetActive(true);

    }

    #endregion

    #region methods

    /// <summary>
    /// The total adds up across calls and the shown count resets to zero. For example, AddBoxes(3)
    /// twice shows "0/6".
    /// </summary>
    public void AddBoxes(int _maxVal)
    {
        maxCount += _maxVal;
        UpdateBoxesCounter(0);
    }

    public int GetMaxCount()
    {
        return maxCount;
    }

    /// <summary>
    /// Only stores the type. The icon reads it in OnEnable, so a change made while enabled shows
    /// only after the next enable.
    /// </summary>
    public void SetBoxType(ManufacturingPart.BOX_TYPE _type)
    {
        requirementBoxType = _type;
    }

    public void TurnOn()
    {
        if (m_animator == null)
        {
            m_animator = GetComponentInChildren<Animator>();
        }

        if (m_animator != null)
        {
            m_animator.SetTrigger("TurnOn");
        }
    }

    public void UpdateBoxesCounter(int _val)
    {
        if (m_boxesCount == null)
        {
            return;
        }

        m_boxesCount.text = _val.ToString() + "/" + maxCount.ToString();
    }

    #endregion
}
