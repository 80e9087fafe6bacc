using UnityEngine;
using System.IO;
using FMODUnity;

// Class used to store the setting data of the game, this is not tied to the save file
[System.Serializable]
public class GameSettingData
{
    // name of the json file
    private static readonly string fileName = "SettingsData.json";
    public static GameSettingData instance;

    // video
    public int screenSizeX;
    public int screenSizeY;
    public int qualityLevel;
    public int fullScreenMode;

    // audio
    public float musicVol;
    public float soundVol;

    // Controls
    public int vibrations;
    public int hints;
    public int invertedCrane;
    // languages
    public int langaugageSelected;

    /// <summary>
    /// Not set by InitBaseStats, so a new file stores 0.
    /// </summary>
    public int inputsType; //ONLY USE FROM C# CODE

    // called at the launch of the game
    public static void Init()
    {
        string _path = Path.Combine(Application.persistentDataPath, fileName);

        if (File.Exists(_path))
        {
            instance = JsonUtility.FromJson<GameSettingData>(File.ReadAllText(_path));
            // Applies the loaded values at once; FMOD volumes are skipped if FMOD is not yet
            // initialised.
            SetCurrentSettings();
        }
        else
        {
            InitBaseStats();
            // A missing file is written straight away with the defaults.
            File.Create(_path).Close();
            File.WriteAllText(_path, JsonUtility.ToJson(instance, true));
        }
    }

    // set default settings on the game settings data
    public static void InitBaseStats()
    {
        instance = new GameSettingData();

        instance.screenSizeX = Screen.width;
        instance.screenSizeY = Screen.height;
        // Index into the project's quality levels; must exist there.
        instance.qualityLevel = 2;
        instance.fullScreenMode = (int)FullScreenMode.ExclusiveFullScreen;
        instance.musicVol = 0.7f;
        instance.soundVol = 0.7f;
        instance.vibrations = 1;
        instance.hints = 1;
        // -1 means no language chosen yet.
        instance.langaugageSelected = -1;
        instance.invertedCrane = 0;

        SetCurrentSettings();
    }

    // do the change on the Game option data based on the data in the GameSettingData instance
    public static void SetCurrentSettings()
    {
        if (RuntimeManager.IsInitialized)
        {
            RuntimeManager.GetBus("bus:/Music Volume").setVolume(instance.musicVol);

            RuntimeManager.GetBus("bus:/Sound Volume").setVolume(instance.soundVol);
        }

        Screen.fullScreenMode = (FullScreenMode)instance.fullScreenMode;

        if (SteamManager.Initialized)
        {
            // On a Steam Deck the current screen size is kept, not the stored one.
            if (Steamworks.SteamUtils.IsSteamRunningOnSteamDeck())
                Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
            else
                Screen.SetResolution(instance.screenSizeX, instance.screenSizeY, Screen.fullScreen);
        }
        else
            Screen.SetResolution(instance.screenSizeX, instance.screenSizeY, Screen.fullScreen);

        QualitySettings.SetQualityLevel(instance.qualityLevel);
    }

    // save the settings to the json file
    public static void Save()
    {
        string _path = Path.Combine(Application.persistentDataPath, fileName);
        // The file must already exist, or ReadAllText throws before the write; lastData is not
        // used.
        string lastData = File.ReadAllText(_path);

        File.WriteAllText(_path, JsonUtility.ToJson(instance, true));
    }
}
