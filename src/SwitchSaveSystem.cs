/*
 * Maps each save category to a file path under the Game_Save mount, and turns a data string into a
 * byte array through a BinaryWriter over a MemoryStream. The SAVE_TYPE value picks between the
 * save-data file and the settings file through ReturnPathByType.
 */
using System.IO;
using UnityEngine;

public static class SwitchSaveSystem
{
    public enum SAVE_TYPE 
    { 
        SAVE_DATA,
        GAME_SETTINGS
    }

    private const string MOUNT_GAME_SAVE = "Game_Save";
    private const string SAVE_DATA_FILE = "SaveData";
    private const string SETTINGS_FILE = "Game_Settings";

    /// <summary>
    /// Paths take the form mount:/file, for example Game_Save:/SaveData and
    /// Game_Save:/Game_Settings.
    /// </summary>
    private static readonly string SAVE_DATA_PATH = string.Format("{0}:/{1}", MOUNT_GAME_SAVE, SAVE_DATA_FILE);
    private static readonly string SETTINGS_DATA_PATH = string.Format("{0}:/{1}", MOUNT_GAME_SAVE, SETTINGS_FILE);

    private static bool isInitted = false;

    public static void Init()
    {
    }

    private static void InitFile( SAVE_TYPE _saveType, bool _firstTimeLoad = true )
    {
    }

    public static void Save( SAVE_TYPE _saveType, string _dataString )
    {
    }

    public static string Load( SAVE_TYPE _saveType )
    {
        return "";
    }

    /// <summary>
    /// BinaryWriter writes the string as a length prefix followed by its UTF-8 bytes.
    /// </summary>
    private static byte[] WriteBytes( string _dataString )
    {
        byte[] buffer = null;

        using (var writer = new BinaryWriter(new MemoryStream()))
        {
            // Save data
            writer.Write(_dataString);

            // for Synchronize with cloud
            writer.BaseStream.Close();
            buffer = ((MemoryStream)writer.BaseStream).GetBuffer();
        }
        return buffer;
    }

    /// <summary>
    /// Any value outside the two enum members falls through to null.
    /// </summary>
    private static string ReturnPathByType( SAVE_TYPE _saveType )
    {
        switch (_saveType)
        {
            case SAVE_TYPE.SAVE_DATA:
                return SAVE_DATA_PATH;

            case SAVE_TYPE.GAME_SETTINGS:
                return SETTINGS_DATA_PATH;
        }

        return null;
    }
}
