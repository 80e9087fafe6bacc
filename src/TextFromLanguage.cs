/*
 * Sets a label from a GameLanguage text array at a fixed index on start, leaving it unchanged when
 * the index is out of range; UpdateText repeats this.
 */
using TMPro;
using UnityEngine;

public class TextFromLanguage : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textToShow;
    [SerializeField] private int languageArrayIndex;
    [SerializeField] private GameLanguage.LANGAUGE_ARRAY languageArray;

    private void Start()
    {
        if (GameLanguage.ReturnTextArray(languageArray).Length <= languageArrayIndex) return;
        textToShow.text = GameLanguage.ReturnTextArray(languageArray)[languageArrayIndex];
    }

    public void UpdateText() => Start();
}
