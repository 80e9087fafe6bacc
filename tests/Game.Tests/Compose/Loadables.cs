using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The prefabs and sprite sheets the code loads from Resources/LoadableObjects, as their files hold them.
public static class Loadables {
    // The wipe: a full-screen Image whose material's _Radius the TransitionEffect drives.
    public static void Transition() {
        var root = Engine.Prefab("Transition");
        var image = root.AddComponent<Image>();
        image.material = new Material(Shader.Find("UI/Transition"));
        root.AddComponent<TransitionEffect>().Set("m_rect", image.rectTransform)
            .Set("inSound", new EventReference { Path = "event:/Transition In" }).Set("outSound", new EventReference { Path = "event:/Transition Out" });
        Engine.RegisterPrefab("LoadableObjects/Transition", root);
    }

    // The key prompts (child 0 the key container, the action icon last) and the interaction bubble.
    public static void Prompts() {
        var keyboard = Engine.Prefab("ButtonPopupKeyboard");
        keyboard.AddComponent<Animator>();
        MenuUI.Text("Key", MenuUI.Node("Keys", keyboard.transform).transform);
        MenuUI.Node("Icon", keyboard.transform).AddComponent<Image>();
        Engine.RegisterPrefab("LoadableObjects/Fx/ButtonPopupKeyboard", keyboard);

        var pad = Engine.Prefab("ButtonPopUpController");
        pad.AddComponent<Animator>();
        MenuUI.Node("Button", MenuUI.Node("Buttons", pad.transform).transform).AddComponent<Image>();
        MenuUI.Node("Icon", pad.transform).AddComponent<Image>();
        Engine.RegisterPrefab("LoadableObjects/Fx/ButtonPopUpController", pad);

        var bubble = Engine.Prefab("InteractionBubble");
        bubble.AddComponent<Animator>();
        var icon = new GameObject("Icon");
        icon.transform.SetParent(bubble.transform);
        icon.AddComponent<SpriteRenderer>();
        Engine.RegisterPrefab("LoadableObjects/Fx/InteractionBubble", bubble);
    }

    // Button glyph sheets (one sprite per lower-case action name) and the action icons, for the given names.
    public static void Sprites(string[] buttons, string[] icons) {
        foreach (var sheet in new[] { "XBOX", "PS4", "PS5", "SWITCH", "DECK" })
            foreach (var b in buttons) Engine.RegisterAsset($"LoadableObjects/Sprites/buttonsUI{sheet}/{b}", new Sprite());
        foreach (var i in icons) Engine.RegisterAsset("LoadableObjects/Sprites/uiElements/" + i, new Sprite());
    }

    public static Sprite Button(string sheet, string action) => Resources.Load<Sprite>($"LoadableObjects/Sprites/buttonsUI{sheet}/{action}");
}
