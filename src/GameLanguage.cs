/*
 * Holds one language's serialized UI strings and per-level objective dialog lines, and serves them
 * through static methods from a single active instance. Init installs that instance and, when a
 * GameManager exists, selects the objective dialog for the current level. ReturnTextArray maps a
 * LANGAUGE_ARRAY value to its string array. HasObjectiveText picks the ObjectiveDialog whose level
 * matches and rewinds it, after which either getter hands it out for ReturnCurrentObjectiveString
 * to step through line by line.
 */
using UnityEngine;

[System.Serializable]
public class GameLanguage {

    [System.Serializable]
    public class ObjectiveDialog {
        public int level;
        public string[] objectiveText;
        public int currentTextLine {
            get;
            set;
        }

        /// <summary>
        /// Moves the cursor directly; a value at or past the end of objectiveText makes the next
        /// read return null.
        /// </summary>
        public void SetCustomObjectiveLine(int _value) {
            currentTextLine = _value;
        }
    
        public string ReturnCurrentObjectiveString() {
            int line = currentTextLine;
            currentTextLine++;
            if (objectiveText.Length > line) {
                return objectiveText[line];
            }

            return null;
        }
    }
    /// <summary>
    /// Selects which array ReturnTextArray returns; INPUT_UI_TEXTS and DIALOG_SKIP_TEXT have no
    /// case of their own and fall to the default branch, which returns dialogSkipTexts.
    /// </summary>
    public enum LANGAUGE_ARRAY {
        INPUT_UI_TEXTS,
        ROTATION_BUTTONS,
        DIALOG_SKIP_TEXT,
        NOT_CORRECT,
        OUT_OF_TIME,
        STAMP_TEXT_GREEN,
        STAMP_TEXT_YELLOW,
        STAMP_TEXT_RED,
        PAUSE_SCREEN,
        YES_NO,
        LEVEL_SELECTION,
        MAIN_MENU,
        SLOT_SELECTION,
        LEVELS_TYPE,
        CHARACTER_SELECTION,
        LEVEL_COMPLETE,
        CONTROL_MAPPING,
        STAGE_FAILED,
        ON_OFF,
        SKIN_UNLOCK,
        CHAPTERS,
        SETTINGS,
        GRAPHICS_MODE,
        SCREEN_MODE,
        LOADING,
        PRESS_ANY_KEY,
        MESSAGE,
        LANGUAGE,
        SECONDARY_CONTROLLER_PROMPT
    }

    // Indices into the levelSelection array for the controller input line.
    public enum LEVEL_SELECTION {
        SELECT = 7,
        RETURN = 8,
        CHANGE_LEVEL = 10,
        CHANGE_LEVEL_VISUAL = 11,
        CHANGE_CHARACTER = 12
    }

    public delegate void OnLanguageChange();


    public string[] rotationButtons;
    public string[] dialogSkipTexts;
    public string[] notCorrect;
    public string[] outOfTime;
    public string[] stampTextsGreen;
    public string[] stampTextsYellow;
    public string[] stampTextsRed;
    public string[] pauseScreen;

    public string[] yesNo;
    public string[] mainMenu;
    public string[] levelSelection;
    public string[] slotSelection;
    public string[] levelsType;
    public string[] characterSelection;
    public string[] levelComplete;
    public string[] controlMapping;
    public string[] stageFailed;
    public string[] onOff;
    public string[] charUnlock;
    public string[] chapterNames;
    public string[] settings;
    public string[] graphicsMode;
    public string[] screenMode;
    public string[] loading;
    public string[] pressAnyKey;
    public string[] message;
    public string[] language;
    public string[] secondaryControllerPrompt;

    public ObjectiveDialog[] objectiveTexts;

    public static OnLanguageChange OnLangChange;
    /// <summary>
    /// Dialog chosen by the last matching HasObjectiveText call; left unchanged when no level
    /// matches.
    /// </summary>
    private static ObjectiveDialog m_currentObjectiveText;
    /// <summary>
    /// The single active language that every static lookup reads from.
    /// </summary>
    protected static GameLanguage m_instance;
    public static void Init(GameLanguage lang, bool _forceChange = false) {
        if (m_instance != null && !_forceChange) {
            return;
        }

        m_instance = lang;
        if (GameManager.m_instance != null) {
            HasObjectiveText(GameManager.level);
        }
    }

    /// <summary>
    /// Turns a GameSettings.LANGUAGE name into a display label; -1 maps to the first enum value.
    /// Each underscore becomes " (" and one ")" is appended, so a name A_B yields "A (B)", while a
    /// name without an underscore comes back unchanged.
    /// </summary>
    public static string FormatLangName(int _index) {
        if (_index == -1) {
            _index = 0;
        }
        string langName = ((GameSettings.LANGUAGE)_index).ToString();
        if (langName.Contains('_')) {
            langName = langName.Insert(langName.Length, ")");
        }

        langName = langName.Replace("_", " (");
        return langName;
    }

    // Returns an array of strings depending on the LANGUGE_ARRAY value passed to it
    public static string[] ReturnTextArray(LANGAUGE_ARRAY _array) {
        // Before Init, a one-element array holding an empty string is returned, so reads of index
        // 0 show empty text.
        if (m_instance == null) {
            return new string[] { "" };
        }
        switch (_array) {
            case LANGAUGE_ARRAY.ROTATION_BUTTONS:
                return m_instance.rotationButtons;
            case LANGAUGE_ARRAY.NOT_CORRECT:
                return m_instance.notCorrect;
            case LANGAUGE_ARRAY.OUT_OF_TIME:
                return m_instance.outOfTime;
            case LANGAUGE_ARRAY.STAMP_TEXT_GREEN:
                return m_instance.stampTextsGreen;
            case LANGAUGE_ARRAY.STAMP_TEXT_YELLOW:
                return m_instance.stampTextsYellow;
            case LANGAUGE_ARRAY.STAMP_TEXT_RED:
                return m_instance.stampTextsRed;
            case LANGAUGE_ARRAY.PAUSE_SCREEN:
                return m_instance.pauseScreen;
            case LANGAUGE_ARRAY.YES_NO:
                return m_instance.yesNo;
            case LANGAUGE_ARRAY.LEVEL_SELECTION:
                return m_instance.levelSelection;
            case LANGAUGE_ARRAY.MAIN_MENU:
                return m_instance.mainMenu;
            case LANGAUGE_ARRAY.SLOT_SELECTION:
                return m_instance.slotSelection;
            case LANGAUGE_ARRAY.LEVELS_TYPE:
                return m_instance.levelsType;
            case LANGAUGE_ARRAY.CHARACTER_SELECTION:
                return m_instance.characterSelection;
            case LANGAUGE_ARRAY.LEVEL_COMPLETE:
                return m_instance.levelComplete;
            case LANGAUGE_ARRAY.CONTROL_MAPPING:
                return m_instance.controlMapping;
            case LANGAUGE_ARRAY.STAGE_FAILED:
                return m_instance.stageFailed;
            case LANGAUGE_ARRAY.ON_OFF:
                return m_instance.onOff;
            case LANGAUGE_ARRAY.SKIN_UNLOCK:
                return m_instance.charUnlock;
            case LANGAUGE_ARRAY.CHAPTERS:
                return m_instance.chapterNames;
            case LANGAUGE_ARRAY.SETTINGS:
                return m_instance.settings;
            case LANGAUGE_ARRAY.GRAPHICS_MODE:
                return m_instance.graphicsMode;
            case LANGAUGE_ARRAY.SCREEN_MODE:
                return m_instance.screenMode;
            case LANGAUGE_ARRAY.LOADING:
                return m_instance.loading;
            case LANGAUGE_ARRAY.PRESS_ANY_KEY:
                return m_instance.pressAnyKey;
            case LANGAUGE_ARRAY.MESSAGE:
                return m_instance.message;
            case LANGAUGE_ARRAY.LANGUAGE:
                return m_instance.language;
            case LANGAUGE_ARRAY.SECONDARY_CONTROLLER_PROMPT:
                return m_instance.secondaryControllerPrompt;
            default:
                return m_instance.dialogSkipTexts;
        }
    }

    /// <summary>
    /// Use this within GameLanguage.OnLangChange delegate to update the objective dialog to be able to return the objective text
    /// </summary>
    /// <param name="_level"></param>
    /// <returns></returns>
    public static bool HasObjectiveText(int _level) {
        // Linear search in which the first entry with a matching level wins, so later duplicates
        // are never picked; Init must have run, as m_instance is read directly.
        for (int i = 0; i < m_instance.objectiveTexts.Length; i++) {
            if (m_instance.objectiveTexts[i].level == _level) {
                int line = 0;
                m_currentObjectiveText = m_instance.objectiveTexts[i];
                m_currentObjectiveText.currentTextLine = line;
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Both getters return the same stored dialog, which is null until HasObjectiveText has matched
    /// a level.
    /// </summary>
    public static ObjectiveDialog GetCurrentObjectiveDialog() {
        if (m_currentObjectiveText != null) {
            return m_currentObjectiveText;
        }

        return null;
    }

    public static ObjectiveDialog ReturnCurrentLevelObjectiveDialog() {
        return m_currentObjectiveText;
    }
}
