/*
 * Loads the subtitle table for the selected language from a JSON resource, picks the lines for
 * this cutscene and types them out one character at a time. Start also passes the pause and skip
 * labels to CinematicsSkip and scales every AudioSource by the music volume. SetNextSubtitleLine
 * is called from outside to begin each line. Update reveals characters and hides the text after
 * the line's duration, and does nothing while CinematicsSkip.isPaused is set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class SubtitlesManager : MonoBehaviour
{
    public class CinematicsSubtitles
    {
        [Serializable]
        public class Subtitles
        {
            public int cinematicIndex;
            public String[] subtitleTexts;
        }

        public List<Subtitles> subtitles;
        public string pauseText;
        public string holdToSkip;
    }

    [SerializeField] private int cinematicIndex;
    [SerializeField] private TextMeshProUGUI subtitleTmp;
    [SerializeField] private SubtitleTimers customTimers;
    [SerializeField] private CinematicsSkip cinematicsSkip;

    private int currentSubtitleLine;
    private CinematicsSubtitles cinematics;
    private CinematicsSubtitles.Subtitles currentSubtitles;
    private int charsAdded;
    private char[] textToDisplay;
    private float currentFillTime;
    private float charAddSampleTime;
    private float disableTimeTarget;
    private float disableTimeCurrent;

    private void Start()
    {
        // The resource name is Subtitles_ followed by the enum name of the selected language.
        TextAsset json =
            Resources.Load<TextAsset>("Subtitles_" + (GameSettings.LANGUAGE_SHORTENED) GameSettings.GetLanguageSelected());
        cinematics = JsonUtility.FromJson<CinematicsSubtitles>(json.text);
        AudioSource[] p = FindObjectsOfType<AudioSource>();
        foreach (var i in p)
        {
            i.volume *= GameSettingData.instance.musicVol;
        }
        
        // There is no break, so when several entries share the index the last one wins.
        for (int i = 0; i < cinematics.subtitles.Count; i++)
        {
            if (cinematics.subtitles[i].cinematicIndex == cinematicIndex)
            {
                currentSubtitles = cinematics.subtitles[i];
            }
        }

        cinematicsSkip.SetLang(cinematics.holdToSkip, cinematics.pauseText);
        GameSettings.LoadFontAsset();
    }

    public void SetNextSubtitleLine()
    {      
        // Past the last line the index is clamped, so further calls show the final line again. A
        // line with no matching timer is cleared and shown, but gets no new typing or duration.
        int current = Mathf.Clamp(currentSubtitleLine, 0, currentSubtitles.subtitleTexts.Length - 1);
        subtitleTmp.text = String.Empty;
        subtitleTmp.enabled = true;
        if (current < customTimers.subtitleTimers.Length)
        {
            currentFillTime = 0;
            charsAdded = 0;
            disableTimeCurrent = 0;
            textToDisplay = currentSubtitles.subtitleTexts[current].ToCharArray();
            // Seconds per character: a 2 second fill over 40 characters reveals one every 0.05 s.
            // Update adds at most one character per frame, so typing takes longer at low frame
            // rates.
            charAddSampleTime = customTimers.subtitleTimers[current].fillTime / textToDisplay.Length;
            disableTimeTarget = customTimers.subtitleTimers[current].duration;
        }

        currentSubtitleLine++;
    }

    private void Update()
    {
        if (CinematicsSkip.isPaused) return;
        // The duration counts from the start of the line, including the typing time.
        if (disableTimeTarget != 0)
        {
            disableTimeCurrent += Time.deltaTime;
            if (disableTimeTarget <= disableTimeCurrent)
            {
                subtitleTmp.enabled = false;
            }
        }

        if (charAddSampleTime != 0)
        {
            // Fill time stops accumulating once every character is shown, so the check below no
            // longer fires.
            if (textToDisplay != null && charsAdded < textToDisplay.Length)
            {
                currentFillTime += Time.deltaTime;
            }

            if (currentFillTime >= charAddSampleTime)
            {
                currentFillTime = 0;
                subtitleTmp.text += textToDisplay[charsAdded].ToString();
                charsAdded++;
            }
        }
    }
}
