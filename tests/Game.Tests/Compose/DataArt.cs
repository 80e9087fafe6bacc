/*
 * Gives every skin a selection prefab (with an Animator and a PlayerLevelSelection) and a player
 * prefab, then sets each single-player and co-op level's background and stage sprites from
 * Resources.
 */
using System.Linq;
using UnityEngine;

// What the data assets reference besides their JSON: each skin's selection and player prefabs, each level's images.
public static class DataArt {
    static Sprite Art(string name) => Resources.Load<Sprite>("Art/" + name);

    public static void Give() {
        foreach (var skin in Skin.GetAllSkins()) {
            skin.selectionPrefab = Engine.Prefab("SkinSelection" + skin.ID);
            skin.selectionPrefab.AddComponent<Animator>();
            skin.selectionPrefab.AddComponent<PlayerLevelSelection>();
            skin.playerPrefab = Engine.Prefab("SkinPlayer" + skin.ID);
        }
        LevelsDataManager.SetLevels();
        // Names come from the build index: a level at index 4 gets Art/Level4 and the stages
        // Art/Level4_1 to Art/Level4_3.
        foreach (var level in LevelsDataManager.m_spLevels.Concat(LevelsDataManager.m_coopLevels))
            level.Set("m_backgroundImage", Art("Level" + level.BuildIndex()))
                .Set("m_stageImages", Enumerable.Range(1, 3).Select(s => Art("Level" + level.BuildIndex() + "_" + s)).ToArray());
    }
}
