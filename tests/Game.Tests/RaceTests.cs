/*
 * Composes a race course inside a hazard level and sends OnTriggerEnter to the start, checkpoint
 * and finish gates directly, using the first player's collider or another one. Each test checks
 * the board text, the fireworks and the FMOD global parameter Race. Course returns the course
 * together with that collider, so tests can pass the gates in any order.
 */
using FMODUnity;
using UnityEngine;
using Xunit;

public class RaceTests : GameTest {
    static (RaceCourse.Course, Collider) Course() {
        RaceCourse.Course c = null;
        var l = HazardTests.Level(new LevelScene.Options { Extra = () => c = RaceCourse.Compose() });
        return (c, l.Players[0].GetComponent<Collider>());
    }

    [Fact]
    public void GatesPassedInOrderTimeTheRaceAndShowTheWinner() {
        var (c, player) = Course();
        Assert.Equal("CROSS THE LINE TO START", c.Board.text);
        Engine.Send(c.Start, "OnTriggerEnter", player);
        // Race is set to 1 when a race starts and to 2 when it ends, whether in a win or in
        // cheating.
        Assert.Equal(1f, FMODTest.GlobalParameters["Race"]);
        Engine.Run(20.44f);
        // The board shows minutes:seconds:tenths. At 20.44 s the hundredths are dropped, giving
        // 00:20:4.
        Assert.Equal("00:20:4", c.Board.text);
        Engine.Send(c.Checkpoint, "OnTriggerEnter", player);
        Engine.Run(42);
        Engine.Send(c.Finish, "OnTriggerEnter", player);
        // 20.44 + 42 = 62.44 s is 1 min 2.44 s, shown as 01:02:4.
        Assert.Equal("WINNER!\n01:02:4", c.Board.text);
        Assert.True(c.Fireworks.isPlaying);
        Assert.Equal(2f, FMODTest.GlobalParameters["Race"]);
        Engine.Run(1);
        // The result stays on the board a second after the finish.
        Assert.Equal("WINNER!\n01:02:4", c.Board.text);
    }
    [Fact]
    public void BackThroughTheStartNeedsTheCheckpointAgainAndTheBoardShowsTenths() {
        var (c, player) = Course();
        void Pass(GameObject gate) => Engine.Send(gate, "OnTriggerEnter", player);
        Pass(c.Start);
        Pass(c.Checkpoint);
        // Crossing the start again after the checkpoint clears it, so the finish that follows
        // counts as cheating.
        Pass(c.Start);
        Pass(c.Finish);
        Assert.Equal("CHEATER", c.Board.text);

        Pass(c.Start);
        Pass(c.Checkpoint);
        Engine.Run(1.92f);
        Pass(c.Finish);
        // A 1.92 s race shows 00:01:9.
        Assert.Equal("WINNER!\n00:01:9", c.Board.text);
    }
    [Fact]
    public void SkippingTheCheckpointIsCheatingAndAWinStandsUntilTheRaceIsReset() {
        var (c, player) = Course();
        var crate = new GameObject("Crate").AddComponent<BoxCollider>();
        void Pass(GameObject gate, Collider who = null) => Engine.Send(gate, "OnTriggerEnter", who ?? player);
        Pass(c.Start, crate);                                   // only players race
        Pass(c.Checkpoint);
        Engine.Run(1);
        // A crate at the start does not start the race, and a checkpoint passed before the start
        // is ignored, so the prompt remains.
        Assert.Equal("CROSS THE LINE TO START", c.Board.text);

        Pass(c.Start);
        Engine.Run(2);
        Pass(c.Finish);
        Assert.Equal("CHEATER", c.Board.text);
        Assert.False(c.Fireworks.isPlaying);
        // A cheat ends the race without fireworks, but Race still goes to 2 and the text stays.
        Assert.Equal(2f, FMODTest.GlobalParameters["Race"]);
        Engine.Run(1);
        Assert.Equal("CHEATER", c.Board.text);

        Pass(c.Start);
        Engine.Run(3);
        Pass(c.Start);                                          // crossing the start again restarts the clock
        Engine.Run(1.44f);
        Pass(c.Checkpoint);
        Pass(c.Finish);
        // Timing counts from the second start. It shows 1.44 s as 00:01:4, not the 4.44 s since
        // the first.
        Assert.Equal("WINNER!\n00:01:4", c.Board.text);
        Pass(c.Start);
        Engine.Run(1);
        // A start crossed after a win does not restart the race. ResetRace brings back the prompt,
        // after which the next start times again.
        Assert.Equal("WINNER!\n00:01:4", c.Board.text);
        c.Manager.ResetRace();
        Assert.Equal("CROSS THE LINE TO START", c.Board.text);
        Pass(c.Start);
        Engine.Run(1.44f);
        Assert.Equal("00:01:4", c.Board.text);
    }
}
