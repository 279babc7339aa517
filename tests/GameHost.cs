// Builds the scenes through Player's own code, on a clean engine, with saved prefs in a fresh folder.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameHost
{
    public static void start(string scene)
    {
        Engine.reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Program.pointAtThisMachine("127.0.0.1", 7100);
        Program.registerScenes();
        Engine.loadScene(scene);
    }

    public static GameObject find(string path)
    {
        GameObject go = Engine.find(path);
        Assert.True(go != null, "no active object " + path + " on screen:\n" + Engine.describe());
        return go;
    }

    public static void tap(string path) { Engine.tap(find(path)); }

    public static string text(string path) { return find(path).GetComponent<TextMesh>().text; }
}
