/*
 * Checks how a per-player InputManager is paired with a device and control scheme and how it reads
 * actions, rumbles a pad and drives DualSense trigger effects. Each test builds the managers,
 * injects device state through InputTest, and advances frames with Engine.Step or Engine.Run
 * before asserting. Pairing is checked for one keyboard player, for a DualSense pad, for a manager
 * with no PlayerInput, and for two co-op players who are re-paired when a pad is added or removed.
 */
using UniSense;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// J13 input per player: InputManager pairs a player's PlayerInput with its device and scheme and reads its actions.
public class InputTests : GameTest {
    /// <summary>
    /// The callback assigns the built component to input, and Init runs only after Engine.Build
    /// returns, so it pairs a component that already exists.
    /// </summary>
    static InputManager Spawn(Player.PLAYER_INDEX index) {
        InputManager input = null;
        Engine.Build(() => input = PlayerPrefab.AddInput(new GameObject("Player " + index)));
        input.Init(index);
        return input;
    }

    [Fact]
    public void KeyboardPlayerReadsPressHoldReleaseAxesAndKeyLabels() {
        // With no pad attached, player 1 falls back to the keyboard and the Keyboard&Mouse scheme.
        var input = Spawn(Player.PLAYER_INDEX.PLAYER_1);
        Assert.Same(Keyboard.current, input.GetDevice());
        Assert.Equal("Keyboard&Mouse", input.inputScheme.currentControlScheme);
        Assert.Equal(GameSettings.InputType.Keyboard, input.inputType);

        InputTest.Press(Keyboard.current, "rightArrow");
        InputTest.Tap(Keyboard.current, "enter");
        InputTest.Press(Keyboard.current, "rightCtrl");
        // A single step lets all three queued events reach the actions before they are read.
        Engine.Step();
        Assert.Equal(new Vector2(1, 0), input.GetAxis(InputManager.PLAYER_ACTION.MOVE));
        Assert.Equal(new Vector2Int(1, 0), input.GetAxisRaw(InputManager.PLAYER_ACTION.MOVE));
        Assert.True(input.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION));
        Assert.True(input.ListenForClickAndHold(InputManager.PLAYER_ACTION.SPRINT));
        Engine.Step();
        // A tap counts as a click only on its own frame, while a held key keeps the hold true
        // until the frame after its release.
        Assert.False(input.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION));
        Assert.True(input.ListenForClickAndHold(InputManager.PLAYER_ACTION.SPRINT));
        InputTest.Release(Keyboard.current, "rightCtrl");
        Engine.Step();
        Assert.False(input.ListenForClickAndHold(InputManager.PLAYER_ACTION.SPRINT));

        // The prompt's key label comes from the binding of the player's scheme.
        Assert.Equal("ENTER", input.GetAction(InputManager.PLAYER_ACTION.INTERACTION));
        // FormKeyboardInputString shortens the raw label, turning "ENTER" into "ENT".
        Assert.Equal("ENT", UISystem.FormKeyboardInputString(input.GetAction(InputManager.PLAYER_ACTION.INTERACTION)));
        Assert.Equal("R SHIFT", UISystem.FormKeyboardInputString(input.GetAction(InputManager.PLAYER_ACTION.EDIT)));
    }

    [Fact]
    public void PadPlayerRumblesForItsTimeAndAPs5PadGetsTriggerEffectsUnlessVibrationsAreOff() {
        // The settings instance must exist so the vibrations setting can be switched off further
        // down.
        GameSettingData.Init();
        // The pad is added before the player spawns, so Init pairs player 1 with it instead of the
        // keyboard.
        var pad = InputTest.Add<DualSenseGamepadHID>("DualSenseGamepadHID");
        var input = Spawn(Player.PLAYER_INDEX.PLAYER_1);
        Assert.Same(pad, input.GetDevice());
        Assert.Equal("Gamepad", input.inputScheme.currentControlScheme);
        Assert.Equal(GameSettings.CONTROLLER_TYPE.PLAYSTATION5, input.controllerType);
        // On the gamepad scheme, GetAction yields the action name rather than a key label.
        Assert.Equal("interaction", input.GetAction(InputManager.PLAYER_ACTION.INTERACTION));

        InputTest.Set(pad, "leftStick", new Vector2(0, 1));
        InputTest.Tap(pad, "buttonSouth");
        Engine.Step();
        Assert.Equal(new Vector2(0, 1), input.GetAxis(InputManager.PLAYER_ACTION.MOVE));
        Assert.True(input.ListenForClick(InputManager.PLAYER_ACTION.INTERACTION));
        Assert.False(input.ListenForClick(InputManager.PLAYER_ACTION.CANCEL));

        // The high-frequency motor is set at once, the low one is still running after 0.05 s, and
        // it reads zero once 0.15 s have passed, beyond the 0.1 s time.
        input.Rumble(true, 0.1f);
        Assert.Equal(0.234f, pad.highFrequencyMotorSpeed);
        Engine.Run(0.05f);
        Assert.Equal(0.123f, pad.lowFrequencyMotorSpeed);
        Engine.Run(0.1f);
        Assert.Equal(0f, pad.lowFrequencyMotorSpeed);

        // A full sprint gives the right trigger a Section effect at force 255 after one step.
        input.SetSprinting(1f, true);
        Engine.Step();
        Assert.Equal(DualSenseTriggerEffectType.Section, pad.gamepadState.RightTrigger.Value.EffectType);
        Assert.Equal(255, pad.gamepadState.RightTrigger.Value.Continuous.Force);

        // Vibrations turned off while a timed rumble runs: its stop still reaches the pad.
        input.Rumble(true, 0.1f);
        GameSettingData.instance.vibrations = 0;
        Engine.Run(0.2f);
        Assert.Equal(0f, pad.lowFrequencyMotorSpeed);

        // With vibrations off, the trigger keeps its earlier Section effect and the new rumble
        // never starts, so neither call reaches the pad.
        input.SetSprinting(0f, false);
        input.Rumble(true, 0.1f);
        Engine.Step();
        Assert.Equal(DualSenseTriggerEffectType.Section, pad.gamepadState.RightTrigger.Value.EffectType);
        Assert.Equal(0f, pad.lowFrequencyMotorSpeed);
    }

    [Fact]
    public void AManagerWithoutPlayerInputStillFindsItsDeviceAndTheSwitchRotateAxisReadsZero() {
        // Without PlayerInput there is no scheme pairing, yet Init still resolves the keyboard as
        // the device.
        var input = new GameObject("Player").AddComponent<InputManager>();
        input.Init(Player.PLAYER_INDEX.PLAYER_1);
        Assert.Same(Keyboard.current, input.GetDevice());

        // Once a SwitchInputManager instance exists, ROTATE reads zero on this keyboard player.
        SwitchInputManager.instance = new GameObject("SwitchInput").AddComponent<SwitchInputManager>();
        Assert.Equal(Vector2.zero, input.GetAxis(InputManager.PLAYER_ACTION.ROTATE));
    }

    [Fact]
    public void AStickHeldWhileMovementIsOffIsNotReadAsMovement() {
        var player = LevelScene.Load().Players[0];
        // The key is held across both steps, but the controller stays NOT_USED until movement is
        // enabled again.
        player.enablePlayerMovement = false;                       // as an emote or a repair does
        InputTest.Press(Keyboard.current, "rightArrow");
        Engine.Step(2);
        Assert.Equal(MovementInputController.State.NOT_USED, player.m_movementInputSystem.state);
        player.enablePlayerMovement = true;
        Engine.Step(2);
        Assert.Equal(MovementInputController.State.CLICKED, player.m_movementInputSystem.state);
    }

    [Fact]
    public void CoopPlayersSplitTheKeyboardAndAreRePairedWhenAPadIsAddedOrRemoved() {
        var prefab = PlayerPrefab.Create();
        // Both players share one prefab, and P2Joined gives the level a second player.
        var level = LevelScene.Load(new LevelScene.Options { P2Joined = true, PlayerPrefab = id => prefab });
        var p1 = level.Players[0].inputManager;
        var p2 = level.Players[1].inputManager;
        Assert.Equal("Keyboard&Mouse", p1.inputScheme.currentControlScheme);
        // Player 2 takes the LeftKeyboard half, so "d" moves only player 2 and player 1 reads
        // zero.
        Assert.Equal("LeftKeyboard", p2.inputScheme.currentControlScheme);
        Assert.Equal("E", p2.GetAction(InputManager.PLAYER_ACTION.INTERACTION));
        InputTest.Press(Keyboard.current, "d");
        Engine.Step();
        Assert.Equal(new Vector2(1, 0), p2.GetAxis(InputManager.PLAYER_ACTION.MOVE));
        Assert.Equal(Vector2.zero, p1.GetAxis(InputManager.PLAYER_ACTION.MOVE));

        // A new pad re-pairs everyone: player 1 moves to it as an XBOX controller, player 2 takes
        // the whole keyboard, and player 1's keybind popup switches to Controller.
        var pad = InputTest.Add<Gamepad>("XInputControllerWindows");
        Assert.Same(pad, p1.GetDevice());
        Assert.Equal("Gamepad", p1.inputScheme.currentControlScheme);
        Assert.Equal(GameSettings.CONTROLLER_TYPE.XBOX, p1.controllerType);
        Assert.Equal("Keyboard&Mouse", p2.inputScheme.currentControlScheme);
        Assert.Equal(Vector2.zero, p2.GetAxis(InputManager.PLAYER_ACTION.MOVE));
        Assert.Equal(GameSettings.InputType.Controller, Engine.Get(level.Players[0].m_keybindPopUp, "inputType"));

        // Removing the pad restores the keyboard split and pauses the level.
        InputSystem.RemoveDevice(pad);
        Assert.Same(Keyboard.current, p1.GetDevice());
        Assert.Equal("Keyboard&Mouse", p1.inputScheme.currentControlScheme);
        Assert.Equal("LeftKeyboard", p2.inputScheme.currentControlScheme);
        Assert.Equal(GameManager.LEVEL_STATE.PAUSED, level.Manager.levelState);
    }
}
