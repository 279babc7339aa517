// Builds the scenes through Player's own code, on a clean engine, with saved prefs in a fresh
// folder, beside the server stand-in on loopback.
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameHost
{
    public static GameServer server;

    /// <summary>A fresh server stand-in on this machine (the previous one stopped).</summary>
    public static GameServer startServer()
    {
        stopServer();
        // A free port can be taken by another process between the look-up and the bind: try again.
        for (int i = 0; ; i++)
        {
            server = new GameServer { m_iTcpPort = 0, m_iUdpPort = 0, m_iHttpPort = 0 };
            try { server.start(); return server; }
            catch (Exception) when (i < 3) { server.stop(); }
        }
    }

    /// <summary>Stops the server once the game is gone and its last request has had its answer.</summary>
    public static void stopServer()
    {
        if (server == null) return;
        Engine.reset();
        Thread.Sleep(100);
        server.stop();
        server = null;
    }

    /// <summary>Loads the scene on a clean engine; a new install unless bKeepPrefs (the same phone again).</summary>
    public static void start(string scene, bool bKeepPrefs = false)
    {
        Engine.reset();
        // A new launch: the game's singletons start over.
        foreach (Type t in typeof(GameMain).Assembly.GetTypes())
        {
            System.Reflection.FieldInfo f = t.GetField("s_oInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (f != null && !t.IsGenericTypeDefinition) f.SetValue(null, null);
        }
        if (!bKeepPrefs)
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        if (server != null) Program.pointAtThisMachine("127.0.0.1", server.m_iTcpPort, server.m_iUdpPort, server.m_iHttpPort);
        Program.registerScenes();
        Engine.loadScene(scene);
    }

    /// <summary>Runs frames, a millisecond apart so that the servers' replies come in, until the condition holds.</summary>
    public static void runUntil(Func<bool> cond, float maxSeconds = 12f)
    {
        for (int i = 0; i < maxSeconds * 60 && !cond(); i++)
        {
            Engine.step();
            Thread.Sleep(1);
        }
        Assert.True(cond(), "condition not met; screen:\n" + Engine.describe());
    }

    public static GameObject find(string path)
    {
        GameObject go = Engine.find(path);
        Assert.True(go != null, "no active object " + path + " on screen:\n" + Engine.describe());
        return go;
    }

    public static void tap(string path) { Engine.tap(find(path)); }

    public static void type(string path, string text)
    {
        tap(path);
        Assert.True(Engine.type(text));
    }

    /// <summary>The text the object shows (a TextMesh, or a uGUI Text), once it shows one.</summary>
    public static string text(string path)
    {
        runUntil(() => Engine.find(path) != null && shown(Engine.find(path)) != "");
        return shown(find(path));
    }

    static string shown(GameObject go)
    {
        UnityEngine.UI.Text[] arrText = go.GetComponents<UnityEngine.UI.Text>();
        return arrText.Length > 0 ? arrText[0].text : go.GetComponent<TextMesh>().text;
    }

    /// <summary>The title, past the expansion-data check and its intro, tapped to log in.</summary>
    public static void tapTitle()
    {
        runUntil(() => find("Stage").GetComponent<GameStart>().m_loginState == GameStart.LoginState.Login);
        tap("UIStart");
        tap("UIStart");
    }

    /// <summary>
    /// A new account signed up from the title, in the "Game" scene; with bClearTeach its tutorial
    /// is marked cleared on the server before the main page asks. Returns the server's account.
    /// </summary>
    public static Account signUpToGame(string strAcc, bool bClearTeach)
    {
        start("Start");
        fillSignUp(strAcc, "secret123", "secret123");
        tap("RegPage/m_goRegBtn");
        runUntil(() => Engine.loadedScene == "Game");
        Account acc = server.findAccount(AccData.getInstance().m_iAccId);
        if (bClearTeach) acc.m_iTeach = 1;
        return acc;
    }

    /// <summary>Runs until the main page has entered (its loading page gone).</summary>
    public static void waitMainPage()
    {
        runUntil(() => Engine.find("MainPage") != null && Engine.find("LoadingPage") == null && Engine.find("UILoading") == null);
    }

    /// <summary>Taps the daily reward away, if it shows, once its reward has been shown.</summary>
    public static void closeDaily()
    {
        for (int i = 0; i < 200 && Engine.find("UIDaily") != null; i++) Engine.tap(Engine.find("UIDaily"));
        Assert.Null(Engine.find("UIDaily"));
    }

    /// <summary>Taps a button of the bottom bar or a page and waits for the page it opens, past its teach popup.</summary>
    public static void openPage(string strBtn, string strPage)
    {
        tap(strBtn);
        runUntil(() => Engine.find(strPage) != null && Engine.find("LoadingPage") == null);
        Engine.run(30);
        closeTeach();
    }

    /// <summary>Taps through the teach popup, if one shows.</summary>
    public static void closeTeach()
    {
        for (int i = 0; i < 50 && Engine.find("UITeach") != null; i++) Engine.tap(Engine.find("UITeach/m_goTouchMask"));
        Assert.Null(Engine.find("UITeach"));
    }

    /// <summary>Opens the sign-up page of the account platform and fills it in.</summary>
    public static void fillSignUp(string strAcc, string strPwd, string strConfirm)
    {
        tapTitle();
        tap("GSPage/m_goGSBtn");
        tap("LoginPage/m_goRegBtn");
        type("RegPage/m_goAccText", strAcc);
        type("RegPage/m_goPwdText", strPwd);
        type("RegPage/m_goCPwdText", strConfirm);
        type("RegPage/m_goEmailText", strAcc + "@example.com");
    }
}

/// <summary>
/// A test beside the server stand-in that also checks that no script threw: the engine logs a
/// script's exception to standard error, which is kept here and passed on at the end.
/// </summary>
public abstract class ScriptLogTest : IDisposable
{
    readonly TextWriter m_errOld = Console.Error;
    readonly StringWriter m_err = new StringWriter();

    protected ScriptLogTest()
    {
        Console.SetError(m_err);
        GameHost.startServer();
    }

    public void Dispose()
    {
        GameHost.stopServer();
        Console.SetError(m_errOld);
        m_errOld.Write(m_err.ToString());
    }

    protected void noScriptErrors()
    {
        string strLog = m_err.ToString();
        Assert.False(strLog.Contains("Exception:"), strLog);
    }
}
