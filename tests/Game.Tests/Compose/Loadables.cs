using UnityEngine;

// The sprite sheets the code loads from Resources/LoadableObjects/Sprites: one sprite per lower-case action name in each
// controller's button sheet, and the action icons. Register them before the scene that loads them.
public static class Loadables {
    public static void Sprites(string[] buttons, string[] icons) {
        foreach (var sheet in new[] { "XBOX", "PS4", "PS5", "SWITCH", "DECK" })
            foreach (var b in buttons) Engine.RegisterAsset($"LoadableObjects/Sprites/buttonsUI{sheet}/{b}", new Sprite());
        foreach (var i in icons) Engine.RegisterAsset("LoadableObjects/Sprites/uiElements/" + i, new Sprite());
    }

    public static Sprite Button(string sheet, string action) => Resources.Load<Sprite>($"LoadableObjects/Sprites/buttonsUI{sheet}/{action}");
}
