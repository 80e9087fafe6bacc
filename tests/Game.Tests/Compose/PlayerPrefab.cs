using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// The player prefab as the skins' playerPrefab holds it: Player, its input, sprint indicator, emote wheel, grab
// placeholder, collider, animator, outlined body and death timer. The Resources prefabs Player.Init loads (key popups,
// rotation UI, death particle) come with LevelScene:
//   LevelScene.Load(new LevelScene.Options { PlayerPrefab = id => prefab }) with prefab = PlayerPrefab.Create().
public static class PlayerPrefab {
    public const string P1Outline = "P1Outline", P2Outline = "P2Outline";

    public static GameObject Create() {
        var root = Engine.Prefab("Player");
        root.tag = "Player";
        root.layer = LayerMask.NameToLayer("Player");

        var body = Part<SkinnedMeshRenderer>(root, "Body");
        body.sharedMaterials = new[] { new Material(Shader.Find("Toon")) { name = "Body" } };
        var placeholder = new GameObject("BoxPlaceholder").transform;
        placeholder.SetParent(root.transform, false);
        placeholder.localPosition = new Vector3(0, 1.2f, 0.6f);

        // Emote wheel: a canvas above the head that faces the camera, the wheel and its turning selection.
        var canvas = Part<RectTransform>(root, "EmoteCanvas");
        var wheel = Part<Animator>(canvas.gameObject, "EmojiWheel");
        var selection = Part<Animator>(wheel.gameObject, "SelectionWheel");

        // Sprint indicator: the stamina bubble, the coffee boost fill, run dust and sweat.
        var indicator = Part<Animator>(root, "SprintIndicator");
        var sprint = indicator.gameObject.AddComponent<SprintBehaviour>()
            .Set("sprintIndicator", indicator)
            .Set("sprintBubbleFill", Part<Image>(indicator.gameObject, "Bubble"))
            .Set("boostCDFill", Part<Image>(indicator.gameObject, "BoostFill"))
            .Set("runParticle", Part<ParticleSystem>(root, "RunDust"))
            .Set("colorGradient", new Gradient())
            .Set("sweatParticles", new[] { Part<ParticleSystem>(root, "Sweat") })
            .Set("sweatEmissionCurve", AnimationCurve.Linear(0, 0, 1, 1));

        var collider = root.AddComponent<CapsuleCollider>();
        collider.radius = 0.3f;
        collider.height = 1.8f;
        collider.center = new Vector3(0, 0.9f, 0);
        // The controller's clips that the vehicles wait out (SetTrigger with a callback) before the driver takes over.
        root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController {
            animationClips = new[] { new AnimationClip { name = "SitDown", length = 0.5f }, new AnimationClip { name = "SitDownCrane", length = 0.5f } } };
        AddInput(root);
        root.AddComponent<Emotes>().Set("m_emojiWheelAnimator", wheel).Set("m_selectionWheel", selection.transform)
            .Set("m_selectionWheelAnimator", selection).Set("m_canvas", canvas.transform);
        root.AddComponent<GrabBoxesBehaviour>().Set("boxPlaceholder", placeholder).Set("grabColl", collider)
            .Set("throwParticle", Asset("ThrowParticle", typeof(ParticleSystem)));
        // Geometry the player can get stuck in: the level's own layer and the default one.
        root.AddComponent<ColliderCheck>().Set("mask", (LayerMask)LayerMask.GetMask("Default", "MainLevel"));
        root.AddComponent<RigidbodyVelocityClamper>();

        var deathTimer = Asset("DeathTimer", typeof(Animator), typeof(DeathTimer));
        deathTimer.GetComponent<DeathTimer>().Set("m_fillImage", Part<Image>(deathTimer, "Fill")).Set("m_animator", deathTimer.GetComponent<Animator>());
        root.AddComponent<Player>()
            .Set("p1Outline", new Material(Shader.Find("Outline")) { name = P1Outline })
            .Set("p2Outline", new Material(Shader.Find("Outline")) { name = P2Outline })
            .Set("rendererToAddOutline", new Renderer[] { body })
            .Set("m_deathTimer", deathTimer.GetComponent<DeathTimer>())
            .Set("sprintBehaviour", sprint);
        return root;
    }

    // The player's input: its PlayerInput with the players' actions, read through its InputManager.
    public static InputManager AddInput(GameObject go) {
        var input = go.AddComponent<PlayerInput>().Set("m_Actions", PlayerActions.Create());
        var manager = go.AddComponent<InputManager>();
        manager.inputScheme = input;
        return manager;
    }

    static GameObject Asset(string name, params System.Type[] components) {
        var go = Engine.Prefab(name);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static T Part<T>(GameObject parent, string name) where T : Component => (T)Part(parent, name, typeof(T));

    static Component Part(GameObject parent, string name, System.Type type) {
        var go = TitleScene.Child(parent.transform, name);
        if (typeof(Graphic).IsAssignableFrom(type) || parent.transform is RectTransform) go.AddComponent<RectTransform>();
        return go.AddComponent(type);
    }
}
