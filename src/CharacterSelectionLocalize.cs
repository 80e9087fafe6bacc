/*
 * Fills the character selection screen's text fields from the CHARACTER_SELECTION string array,
 * once on Start and again whenever UpdateLocale is called.
 */
using UnityEngine;
using TMPro;

public class CharacterSelectionLocalize : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI m_topField;
    [SerializeField]
    private TextMeshProUGUI m_startField;
    [SerializeField]
    private TextMeshProUGUI m_p1IndexField;
    [SerializeField]
    private TextMeshProUGUI m_p2IndexField;
    [SerializeField]
    private TextMeshProUGUI m_joinField;
    [SerializeField]
    private TextMeshProUGUI m_leaveTextField;

    public void UpdateLocale() {
        // Entries 0 to 4 of the array are read, so it must hold at least five strings or the
        // indexing throws.
        m_topField.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHARACTER_SELECTION)[0];
        m_startField.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHARACTER_SELECTION)[1];
        // Entry 2 is shared by both player labels with the number appended, so a label "P" gives
        // "P 1" and "P 2".
        m_p1IndexField.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHARACTER_SELECTION)[2] + " 1";
        m_p2IndexField.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHARACTER_SELECTION)[2] + " 2";
        m_joinField.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHARACTER_SELECTION)[3];
        m_leaveTextField.text = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHARACTER_SELECTION)[4];
    }

    private void Start() {
        UpdateLocale();
    }
}
