using UniSense;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// J13 input per player: InputManager pairs a player's PlayerInput with its device and scheme and reads its actions.
public class InputTests : GameTest {
    static InputManager Spawn(Player.PLAYER_INDEX index) {
        InputManager input = null;
        Engine.Build(() => input = PlayerPrefab.AddInput(new GameObject("Player " + index)));
        input.Init(index);
        return input;
    }

    [Fact]
    public void KeyboardPlayerReadsPressHoldReleaseAxesAndKeyLabels() {
        var input = Spawn(Player.PLAYER_INDEX.PLAYER_1);
        Assert.Same(Keyboard.current, input.GetDevice());
        Assert.Equal("Keyboard&Mouse", input.inputScheme.currentControlScheme);
        Assert.Equal(GameSettings.InputType.Keyboard, input.inputType);

        InputTest.Press(Keyboard.current, "rightArrow");
        InputTest.Tap(Keyboard.current, "enter");
        InputTest.Press(Keyboard.current, "rightCtrl");
        Engine.Step();
        Assert.Equal(new Vector2(1, 0), input.GetAxis(InputManager.PLAYER_ACTION.MOVE));
        Assert.Equal(new Vector2Int(1, 0), input.GetAxisRaw(InputManager.PLAYER_ACTION.MOVE));
        Assert.True(input.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION));
        Assert.True(input.ListenForClickAndHold(InputManager.PLAYER_ACTION.SPRINT));
        Engine.Step();
        Assert.False(input.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION));
        Assert.True(input.ListenForClickAndHold(InputManager.PLAYER_ACTION.SPRINT));
        InputTest.Release(Keyboard.current, "rightCtrl");
        Engine.Step();
        Assert.False(input.ListenForClickAndHold(InputManager.PLAYER_ACTION.SPRINT));

        // The prompt's key label comes from the binding of the player's scheme.
        Assert.Equal("ENTER", input.GetAction(InputManager.PLAYER_ACTION.INTERACTION));
        Assert.Equal("ENT", UISystem.FormKeyboardInputString(input.GetAction(InputManager.PLAYER_ACTION.INTERACTION)));
        Assert.Equal("R SHIFT", UISystem.FormKeyboardInputString(input.GetAction(InputManager.PLAYER_ACTION.EDIT)));
    }

    [Fact]
    public void PadPlayerRumblesForItsTimeAndAPs5PadGetsTriggerEffectsUnlessVibrationsAreOff() {
        GameSettingData.Init();
        var pad = InputTest.Add<DualSenseGamepadHID>("DualSenseGamepadHID");
        var input = Spawn(Player.PLAYER_INDEX.PLAYER_1);
        Assert.Same(pad, input.GetDevice());
        Assert.Equal("Gamepad", input.inputScheme.currentControlScheme);
        Assert.Equal(GameSettings.CONTROLLER_TYPE.PLAYSTATION5, input.controllerType);
        Assert.Equal("interaction", input.GetAction(InputManager.PLAYER_ACTION.INTERACTION));

        InputTest.Set(pad, "leftStick", new Vector2(0, 1));
        InputTest.Tap(pad, "buttonSouth");
        Engine.Step();
        Assert.Equal(new Vector2(0, 1), input.GetAxis(InputManager.PLAYER_ACTION.MOVE));
        Assert.True(input.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION));
        Assert.False(input.ListenForClick(InputManager.PLAYER_ACTION.CANCEL));

        input.Rumble(true, 0.1f);
        Assert.Equal(0.234f, pad.highFrequencyMotorSpeed);
        Engine.Run(0.05f);
        Assert.Equal(0.123f, pad.lowFrequencyMotorSpeed);
        Engine.Run(0.1f);
        Assert.Equal(0f, pad.lowFrequencyMotorSpeed);

        input.SetSprinting(1f, true);
        Engine.Step();
        Assert.Equal(DualSenseTriggerEffectType.Section, pad.gamepadState.RightTrigger.Value.EffectType);
        Assert.Equal(255, pad.gamepadState.RightTrigger.Value.Continuous.Force);

        GameSettingData.instance.vibrations = 0;
        input.SetSprinting(0f, false);
        input.Rumble(true, 0.1f);
        Engine.Step();
        Assert.Equal(DualSenseTriggerEffectType.Section, pad.gamepadState.RightTrigger.Value.EffectType);
        Assert.Equal(0f, pad.lowFrequencyMotorSpeed);
    }
}
