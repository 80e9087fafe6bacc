/*
 * A ScriptableObject that describes one player skin: its ID, icon, two prefabs and whether it
 * starts locked. It also keeps a static cache of every Skin asset loaded from the Resources folder
 * Skins/. Either static getter fills the cache on first use, and later calls reuse it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SkinData", menuName = "ScriptableObjects/Skin", order = 2)]
public class Skin : ScriptableObject
{
    public bool isLockedFromStart;
    public int ID;
    public Sprite icon;
    public GameObject playerPrefab;
    public GameObject selectionPrefab;

    private const string SKINS_PATH = "Skins/";

    private static List<Skin> m_allSkins;

    private static void LoadAllSkins()
    {
        if (m_allSkins is not null)
        {
            return;
        }
        
        m_allSkins = new List<Skin>();
        m_allSkins.AddRange( Resources.LoadAll<Skin>(SKINS_PATH) );
    }

    /// <summary>
    /// Returns the shared cached list itself, so any change a caller makes affects later lookups.
    /// </summary>
    public static List<Skin> GetAllSkins()
    {
        LoadAllSkins();
        return m_allSkins;
    }

    /// <summary>
    /// Matches on the ID field, not on the position in the list, and returns the first match or
    /// null.
    /// </summary>
    public static Skin GetSkinByIndex( int _index )
    {
        LoadAllSkins();

        for (int i = 0; i < m_allSkins.Count; i++)
        {
            if (m_allSkins[i].ID == _index)
                return m_allSkins[i];
        }

        return null;
    }
}
