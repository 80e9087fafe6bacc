using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest {
    [Fact]
    public void Smoke() {
        var l = LevelScene.Load(new LevelScene.Options { P2Joined = true, Objectives = new List<Mission.Objective> {
            LevelScene.Objective(true, EventTracker.GameEvent.EVENT_TYPE.FINISH_SPEAKING), LevelScene.Objective(false, EventTracker.GameEvent.EVENT_TYPE.STAGE_CLEARED) } });
        Engine.Run(5);
        Assert.Equal(2, l.Players.Length);
        Assert.True(Dialog.isDialogEnabled);
    }
}
