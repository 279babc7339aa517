// The start: does the host's part of a Unity player. It points GameConfig's servers at this
// machine, registers the two scenes the code loads by name, loads "Start" and runs the engine loop
// until Application.Quit or, once its input has ended, until the commands read are done. The
// phone's screen and touchscreen are stood in for in text: commands on standard input, one a line:
// tap <object name or path>, hold <object> <seconds>, drag <object> <dx> <dy> <seconds>,
// key <KeyCode>, type <text>, wait <seconds>, screen.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        pointAtThisMachine("127.0.0.1", 7098, 7099, 7100);
        registerScenes();
        Engine.loadScene("Start");

        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        while (!Engine.quitRequested && !lines.IsCompleted)
        {
            string line;
            if (lines.TryTake(out line)) runCommand(line.Trim());
            else frame();
        }
    }

    /// <summary>The game server, raid relay and account gateway of the stand-in on this machine.</summary>
    public static void pointAtThisMachine(string strIp, int iServerPort, int iRaidServerPort, int iGatewayPort)
    {
        GameConfig.getInstance().m_strServerIp = strIp;
        GameConfig.getInstance().m_iServerPort = iServerPort;
        GameConfig.getInstance().m_iRaidServerPort = iRaidServerPort;
        GameConfig.getInstance().m_strGateway = "http://" + strIp + ":" + iGatewayPort + "/apps/";
    }

    /// <summary>
    /// "Start": the object "Stage" with GameStart and the title screen; "Game": "Stage" with GameMain,
    /// and the object "GSIAP" with GSIAP.
    /// </summary>
    public static void registerScenes()
    {
        Engine.registerScene("Start", delegate {
            GameStart gameStart = makeStage<GameStart>();
            GameObject goTitle = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UIStart/UIStart"));
            goTitle.GetComponent<Transform>().SetParent(gameStart.m_goUIScene.GetComponent<Transform>(), false);
        });
        Engine.registerScene("Game", delegate {
            new GameObject("GSIAP").AddComponent<GSIAP>();
            makeStage<GameMain>();
        });
    }

    /// <summary>The stage script on an inactive object, its public GameObject fields bound to blank children, then activated.</summary>
    static T makeStage<T>() where T : MonoBehaviour
    {
        GameObject goStage = new GameObject("Stage");
        goStage.SetActive(false);
        T script = goStage.AddComponent<T>();
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.FieldType != typeof(GameObject)) continue;
            GameObject go = new GameObject(f.Name.Replace("m_go", ""));
            go.transform.SetParent(goStage.transform, false);
            f.SetValue(script, go);
        }
        goStage.SetActive(true);
        return script;
    }

    static void frame()
    {
        Engine.step();
        Thread.Sleep(16);
    }

    static void runCommand(string line)
    {
        int sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        if (cmd == "tap")
        {
            GameObject go = Engine.find(arg);
            if (go == null) Console.WriteLine("no such object: " + arg);
            else Engine.tap(go);
        }
        else if (cmd == "hold" || cmd == "drag")
        {
            // hold <object> <seconds>; drag <object> <dx> <dy> <seconds>
            string[] a = arg.Split(' ');
            GameObject go = a.Length > 1 ? Engine.find(a[0]) : null;
            float[] f = Array.ConvertAll(a, x => { float v; return float.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0f; });
            if (go == null) Console.WriteLine("no such object: " + (a.Length > 0 ? a[0] : ""));
            else if (cmd == "hold") Engine.press(go, Vector2.zero, f[1]);
            else if (a.Length == 4) Engine.press(go, new Vector2(f[1], f[2]), f[3]);
            else Console.WriteLine("drag <object> <dx> <dy> <seconds>");
        }
        else if (cmd == "key")
        {
            KeyCode k;
            if (Enum.TryParse(arg, true, out k)) Engine.key(k);
            else Console.WriteLine("no such key: " + arg);
        }
        else if (cmd == "type")
        {
            if (!Engine.type(arg)) Console.WriteLine("nothing takes text: tap a field first");
        }
        else if (cmd == "wait")
        {
            int n = (int)(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) * 60f);
            for (int i = 0; i < n && !Engine.quitRequested; i++) frame();
        }
        else if (cmd == "screen") Console.Write(Engine.describe());
        else if (cmd != "") Console.WriteLine("commands: tap <object>, hold <object> <seconds>, drag <object> <dx> <dy> <seconds>, key <KeyCode>, type <text>, wait <seconds>, screen");
    }
}
