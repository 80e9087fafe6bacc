/*
 * Holds, as a ScriptableObject asset, per-chapter data (a name, the skins to unlock and a
 * cinematic scene index), and fills the names from the CHAPTERS text array by position.
 */
using System;
using UnityEngine;


[CreateAssetMenu(fileName = "ChapterObject", menuName = "ScriptableObjects/ChapterObject", order = 2)]
public class ChapterObject : ScriptableObject
{
    [Serializable]
    public struct ChapterData
    {
        [SerializeField]
        private string name;
        [SerializeField]
        private Skin[] skinsToUnlock;

        [SerializeField]
        private int cinematicIndex;

        public void SetName(string _name)
        {
            name = _name;
        }
        
        public string GetName()
        {
            return name;
        }

        public Skin[] GetSkinsToUnlock()
        {
            return skinsToUnlock;
        }

        public int GetCinematicIndex()
        {
            return cinematicIndex;
        }
    }

    [SerializeField]
    private ChapterData[] chapter;

    public void SetChapterNames()
    {
        for (int i = 0; i < chapter.Length; i++)
        {
            // Assigning through chapter[i] changes the stored array element, since an array
            // element of struct type is a variable. The CHAPTERS array must have at least
            // chapter.Length entries.
            chapter[i].SetName(GameLanguage.ReturnTextArray(GameLanguage.LANGAUGE_ARRAY.CHAPTERS)[i]);
        }
    }

    public ChapterData GetChapterByIndex(int _index)
    {
        // Returns a copy of the struct, so calling SetName on the result leaves the stored chapter
        // unchanged.
        return chapter[_index];
    }

}
