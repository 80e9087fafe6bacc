/*
 * Builds an in-memory InputActionAsset that has three control schemes and a single "Player" action
 * map. Each button action gets one key for each of the two keyboard schemes and one gamepad
 * control. Each axis action gets a four-key 2D vector composite for each keyboard scheme and one
 * gamepad stick. Every call to Create returns a new asset, so no bindings are shared between
 * calls.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// The players' input actions asset, as the project's .inputactions file would hold it: the three control schemes that
// InputManager activates and one action per name it reads (PLAYER_ACTION in lower case, plus its axis names).
public static class PlayerActions {
    // action, Keyboard&Mouse (right hand), LeftKeyboard (left hand), Gamepad
    static readonly (string action, string km, string left, string pad)[] Buttons = {
        ("interaction", "enter", "e", "buttonSouth"), ("cancel", "backspace", "q", "buttonEast"), ("click", "space", "f", "buttonSouth"),
        ("edit", "rightShift", "r", "buttonWest"), ("up_action", "pageUp", "t", "rightShoulder"), ("down_action", "pageDown", "g", "leftShoulder"),
        ("go_up", "upArrow", "w", "dpad/up"), ("go_down", "downArrow", "s", "dpad/down"), ("go_left", "leftArrow", "a", "dpad/left"), ("go_right", "rightArrow", "d", "dpad/right"),
        ("rotate_left", "k", "z", "leftShoulder"), ("rotate_right", "l", "x", "rightShoulder"), ("rotate_up", "o", "1", "dpad/up"), ("rotate_down", "p", "2", "dpad/down"),
        ("pause", "escape", "tab", "start"), ("sprint", "rightCtrl", "leftShift", "leftStickPress"), ("emote", "m", "c", "buttonNorth"),
        ("handbrake", "n", "v", "buttonEast"), ("home", "home", "h", "select"),
        ("acceleration", "upArrow", "w", "rightTrigger"), ("deceleration", "downArrow", "s", "leftTrigger"),
        ("accelerate", "upArrow", "w", "rightTrigger"), ("decelerate", "downArrow", "s", "leftTrigger"),
    };
    /// <summary>
    /// Key arrays are ordered up, down, left, right, because Composite reads them by index. For
    /// example, move on LeftKeyboard gives w, s, a, d.
    /// </summary>
    static readonly (string action, string[] km, string[] left, string pad)[] Axes = {
        ("move", new[] { "upArrow", "downArrow", "leftArrow", "rightArrow" }, new[] { "w", "s", "a", "d" }, "leftStick"),
        ("rotate", new[] { "o", "p", "k", "l" }, new[] { "1", "2", "z", "x" }, "rightStick"),
        ("rightAxis", new[] { "o", "p", "k", "l" }, new[] { "1", "2", "z", "x" }, "rightStick"),
    };

    /// <summary>
    /// CreateInstance makes a fresh asset each time, so two PlayerInputs never share one set of
    /// actions.
    /// </summary>
    public static InputActionAsset Create() {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        // These scheme names double as the binding groups passed below, so the strings must match
        // exactly for a scheme to pick up its bindings.
        asset.AddControlScheme("Keyboard&Mouse");
        asset.AddControlScheme("LeftKeyboard");
        asset.AddControlScheme("Gamepad");
        var map = asset.AddActionMap("Player");
        foreach (var b in Buttons) {
            // One key can drive several actions: upArrow feeds go_up, acceleration, accelerate and
            // the move composite, and each action reads it on its own.
            var a = map.AddAction(b.action, InputActionType.Button);
            a.AddBinding("<Keyboard>/" + b.km, "Keyboard&Mouse");
            a.AddBinding("<Keyboard>/" + b.left, "LeftKeyboard");
            a.AddBinding("<Gamepad>/" + b.pad, "Gamepad");
        }
        foreach (var x in Axes) {
            // Value actions carry the composite's or the stick's Vector2 instead of a pressed
            // state.
            var a = map.AddAction(x.action, InputActionType.Value);
            Composite(a, x.km, "Keyboard&Mouse");
            Composite(a, x.left, "LeftKeyboard");
            a.AddBinding("<Gamepad>/" + x.pad, "Gamepad");
        }
        return asset;
    }

    /// <summary>
    /// Maps keys[0..3] to up, down, left and right; an array shorter than four throws. For example,
    /// rotate on Keyboard&amp;Mouse gives up=o, down=p, left=k, right=l.
    /// </summary>
    static void Composite(InputAction a, string[] keys, string group) =>
        a.AddCompositeBinding("2DVector").With("up", "<Keyboard>/" + keys[0], group).With("down", "<Keyboard>/" + keys[1], group)
            .With("left", "<Keyboard>/" + keys[2], group).With("right", "<Keyboard>/" + keys[3], group);
}
