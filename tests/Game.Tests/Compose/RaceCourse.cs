using TMPro;
using UnityEngine;
using static LevelScene;

// The race course a level holds: the RaceManager with its board (timer text), fireworks and music parameter, and its
// three gates (start, checkpoint, finish), each a trigger with a RaceCheckpoint. Build it inside a level scene.
public static class RaceCourse {
    public class Course {
        public RaceManager Manager;
        public TextMeshProUGUI Board;
        public ParticleSystem Fireworks;
        public GameObject Start, Checkpoint, Finish;
    }

    public static Course Compose() {
        var c = new Course();
        var go = Child(null, "Race");
        c.Board = Text(Ui(go, "Board"), "Timer");
        c.Fireworks = Child(go, "Fireworks").AddComponent<ParticleSystem>();
        c.Manager = go.AddComponent<RaceManager>().Set("timer", c.Board).Set("particle", c.Fireworks).Set("raceStartParam", "Race");
        GameObject Gate(RaceCheckpoint.CHECKPOINT_TYPE type, Vector3 pos) {
            var g = Child(go, type.ToString(), pos);
            g.AddComponent<BoxCollider>();
            g.AddComponent<RaceCheckpoint>().Set("checkpointType", type).Set("raceManager", c.Manager);
            return g;
        }
        c.Start = Gate(RaceCheckpoint.CHECKPOINT_TYPE.START, new Vector3(0, 0, 2));
        c.Checkpoint = Gate(RaceCheckpoint.CHECKPOINT_TYPE.CHECKPOINT, new Vector3(6, 0, 2));
        c.Finish = Gate(RaceCheckpoint.CHECKPOINT_TYPE.FINISH, new Vector3(0, 0, 3));
        return c;
    }
}
