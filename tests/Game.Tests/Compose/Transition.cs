using UnityEngine;
using UnityEngine.UI;

// The "LoadableObjects/Transition" prefab that TransitionEffect.Init instantiates: a full-screen image with the effect on it.
public static class TransitionPrefab {
    public static void Register() {
        var root = Engine.Prefab("Transition");
        var rect = root.AddComponent<RectTransform>();
        root.AddComponent<Image>();
        root.AddComponent<TransitionEffect>().Set("m_rect", rect);
        Engine.RegisterPrefab("LoadableObjects/Transition", root);
    }
}
