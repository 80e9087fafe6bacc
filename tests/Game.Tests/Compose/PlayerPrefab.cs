using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// The player prefab as the skins' playerPrefab holds it (Player, its input, sprint indicator, emote wheel, grab
// placeholder, collider, animator, outlined body, death timer), and the prefabs that Player.Init and its updates load
// from Resources: the key popups, the rotation UI, the standing indicator and the death particle.
//   PlayerPrefab.Register() before the level scene loads; GameManager then instantiates it per player.
public static class PlayerPrefab {
    public const string P1Outline = "P1Outline", P2Outline = "P2Outline";

    // Registers the Resources prefabs and sets the player prefab on every skin; returns it.
    public static GameObject Register() {
        RegisterResources();
        var prefab = Create();
        foreach (var skin in Skin.GetAllSkins()) skin.playerPrefab = prefab;
        return prefab;
    }

    public static void RegisterResources() {
        Engine.RegisterPrefab("LoadableObjects/Fx/ButtonPopupKeyboard", Popup("ButtonPopupKeyboard", typeof(TextMeshProUGUI)));
        Engine.RegisterPrefab("LoadableObjects/Fx/ButtonPopUpController", Popup("ButtonPopUpController", typeof(Image)));
        Engine.RegisterPrefab("LoadableObjects/Fx/DieParticle", Asset("DieParticle", typeof(ParticleSystem)));
        Engine.RegisterPrefab("LoadableObjects/RotationUI", RotationUIPrefab());
        Engine.RegisterPrefab("LoadableObjects/StandIndicator", Asset("StandIndicator", typeof(RectTransform), typeof(StandingInidcator)));
    }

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
        root.AddComponent<Animator>();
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

    // A key popup: the animated root, the key (text for keyboards, button sprite for pads) inside the button container
    // at child 0, and the action icon as the last child.
    static GameObject Popup(string name, System.Type key) {
        var root = Asset(name, typeof(RectTransform), typeof(Animator));
        var button = Part<RectTransform>(root, "Button");
        Part(button.gameObject, "Key", key);
        Part<Image>(root, "Icon");
        return root;
    }

    // The rotation hint with its controller and keyboard views; every part a view names is a child of its own.
    static GameObject RotationUIPrefab() {
        var root = Asset("RotationUI", typeof(RectTransform), typeof(RotationUI));
        root.GetComponent<RotationUI>().Set("controllerRotationUI", View(new RotationUI.ControllerRotationUI(), root, "Controller"))
            .Set("keyboardRotationUI", View(new RotationUI.KeyboardRotationUI(), root, "Keyboard"));
        return root;
    }

    static T View<T>(T parts, GameObject root, string name) {
        // The view shown is the one the player's input type picks: its own animated object.
        var view = Part<Animator>(root, name).gameObject;
        foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public)) {
            if (f.Name == "rotationUIgameObject") f.SetValue(parts, view);
            else if (f.FieldType == typeof(GameObject)) f.SetValue(parts, Part<RectTransform>(view, f.Name).gameObject);
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(parts, Part(view, f.Name, f.FieldType));
        }
        return parts;
    }

    static GameObject Asset(string name, params System.Type[] components) {
        var go = Engine.Prefab(name);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static T Part<T>(GameObject parent, string name) where T : Component => (T)Part(parent, name, typeof(T));

    static Component Part(GameObject parent, string name, System.Type type) {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        if (typeof(Graphic).IsAssignableFrom(type) || parent.transform is RectTransform) go.AddComponent<RectTransform>();
        return go.AddComponent(type);
    }
}
