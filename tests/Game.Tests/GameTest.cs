using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of every test: a fresh player (engine, scenes, prefabs, time), the game's statics as a new process has them,
// and persistentDataPath in a temp folder of its own.
public abstract class GameTest : IDisposable {
    protected readonly string DataPath;

    protected GameTest() {
        Engine.Reset();
        ResetStatics(typeof(GameManager).Assembly);
        DataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.persistentDataPath = DataPath;
    }

    public virtual void Dispose() {
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    static void ResetStatics(Assembly asm) {
        foreach (var t in asm.GetTypes().Where(t => !t.IsGenericTypeDefinition)) {
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            t.TypeInitializer?.Invoke(null, null);
        }
    }

    protected string ReadData(string file) => File.ReadAllText(Path.Combine(DataPath, file));
}
