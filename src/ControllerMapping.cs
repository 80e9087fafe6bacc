/*
 * Fills the on-screen control labels with text from the CONTROL_MAPPING language table and fills
 * them again whenever the game language changes. Start fills them once and then subscribes
 * SetLanguage to GameLanguage.OnLangChange, so each later change rewrites every label in place.
 * SetString does the writing, and TrimAndReplace derives the shorter lift label from the lift-up
 * entry.
 */
using UnityEngine;
using TMPro;

public class ControllerMapping : MonoBehaviour
{
    [SerializeField] private GameSettings.InputType inputType;

    [Header("BUBBLES")]
    [SerializeField] private TextMeshProUGUI cancelBubble;
    [SerializeField] private TextMeshProUGUI movementBubble;
    [SerializeField] private TextMeshProUGUI interactBubble;
    [SerializeField] private TextMeshProUGUI liftUpBubble;
    [SerializeField] private TextMeshProUGUI liftDownBubble;
    [SerializeField] private TextMeshProUGUI rotateBubble;
    [SerializeField] private TextMeshProUGUI emoteBubble;
    [SerializeField] private TextMeshProUGUI brakeBubble;
    [SerializeField] private TextMeshProUGUI accelBubble;
    [SerializeField] private TextMeshProUGUI pauseBubble;
    [SerializeField] private TextMeshProUGUI editBubble;
    [SerializeField] private TextMeshProUGUI liftBubble;
    [SerializeField] private TextMeshProUGUI sprintBubble;
    [SerializeField] private TextMeshProUGUI startDrive;
    [SerializeField] private TextMeshProUGUI stopDrive;
    [SerializeField] private TextMeshProUGUI grabReleaseCrane;
    [SerializeField] private TextMeshProUGUI rotateCrane;
    [SerializeField] private TextMeshProUGUI liftUpDownCrane;
    [SerializeField] private TextMeshProUGUI reverseBubble;

    private void Start()
    {
        SetLanguage();
        // The handler is removed again in OnDestroy, so the event keeps no destroyed component.
        GameLanguage.OnLangChange += SetLanguage;
    }

    private void OnDestroy()
    {
        GameLanguage.OnLangChange -= SetLanguage;
    }

    private void SetLanguage()
    {
        // Each label reads a fixed position in the CONTROL_MAPPING array, so that array must hold
        // at least 20 entries. Positions 11 and 12 are not read here.
        SetString(cancelBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[0]);
        SetString(movementBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[1]);
        SetString(interactBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[2]);
        SetString(liftUpBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[3]);
        SetString(liftDownBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[4]);
        SetString(rotateBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[5]);
        SetString(emoteBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[6]);
        SetString(accelBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[7]);
        SetString(brakeBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[8]);
        SetString(pauseBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[9]);
        SetString(editBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[10]);
        SetString(sprintBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[13]);
        SetString(startDrive, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[14]);
        SetString(stopDrive, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[15]);
        SetString(grabReleaseCrane, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[16]);
        SetString(rotateCrane, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[17]);
        SetString(liftUpDownCrane, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[18]);
        SetString(reverseBubble, GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[19]);
        // liftBubble has no entry of its own. It reuses the lift-up text (position 3) with "UP "
        // removed, so a text such as "UP LIFT" would show as "LIFT".
        string _up = GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CONTROL_MAPPING)[3];
        TrimAndReplace("UP ", "", ref _up);
        SetString(liftBubble, _up);
    }

    /// <summary>
    /// Changes the caller's string through ref. It replaces every occurrence of _word with
    /// _replaceWith, and leaves the string unchanged when _word is absent. A null _string would
    /// throw on Contains.
    /// </summary>
    private void TrimAndReplace(string _word, string _replaceWith, ref string _string)
    {
        if(!_string.Contains(_word))
        {
            return;
        }
        _string = _string.Replace(_word, _replaceWith);
    }

    /// <summary>
    /// A bubble left unassigned in the inspector is skipped, so one prefab can leave out any label
    /// it does not show.
    /// </summary>
    private void SetString(TextMeshProUGUI _field, string _text)
    {
        if(_field == null)
        {
            return;
        }
        // Line spacing is reset to 0 each time the text is written.
        _field.lineSpacing = 0;
        _field.text = _text;
    }
}
