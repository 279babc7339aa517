/*
 * Drives the "Start" scene's sign-up and login flows through GameHost against a game server that
 * is started before each test and stopped after it. Each test checks the server's account count,
 * the saved PlayerPrefs, the AccData singleton and the messages shown on failure. Starting with
 * the extra true argument reuses the account saved by an earlier sign-up, so no platform login
 * pages appear. A plain start leads to the GSPage and LoginPage flow again.
 */
using System;
using UnityEngine;
using Xunit;

public class LoginTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this constructor and Dispose give each test,
    /// and each Theory row, a fresh server with no accounts.
    /// </summary>
    public LoginTests() { GameHost.startServer(); }
    public void Dispose() { GameHost.stopServer(); }

    /// <summary>
    /// Enters the password twice, taps register and steps the engine until the Game scene loads, so
    /// it returns only after a successful sign-up.
    /// </summary>
    static void signUp(string strAcc, string strPwd)
    {
        GameHost.fillSignUp(strAcc, strPwd, strPwd);
        GameHost.tap("RegPage/m_goRegBtn");
        GameHost.runUntil(() => Engine.loadedScene == "Game");
    }

    /// <summary>
    /// On these pages the failure popup sits under m_goTopScene inside UIGSApp, so its text is read
    /// by that full path.
    /// </summary>
    static string failMessage() { return GameHost.text("m_goTopScene/UIFail/m_goMsgText"); }

    [Fact]
    public void FirstStartSignsUpCreatesTheGameAccountAndLoadsGame()
    {
        GameHost.start("Start");
        signUp("player01", "secret123");

        // The first account on a fresh server gets acc_id 1. The token saved in PlayerPrefs must
        // equal the one AccData holds, and the news link is the gateway URL with "news" appended.
        Assert.Equal(1, GameHost.server.accountCount);
        Assert.Equal(1, PlayerPrefs.GetInt("acc_id"));
        Assert.Equal(AccData.getInstance().m_strToken, PlayerPrefs.GetString("token"));
        Assert.Equal(GameHost.server.gatewayUrl + "news", AccData.getInstance().m_strNewsLink);
    }

    [Fact]
    public void SignUpTakesAnEmailWithCapitals()
    {
        GameHost.start("Start");
        signUp("Player07", "secret123");
        Assert.Equal(1, GameHost.server.accountCount);
    }

    [Fact]
    public void SecondStartLogsInWithTheSavedAccount()
    {
        GameHost.start("Start");
        signUp("player02", "secret123");
        string strToken = PlayerPrefs.GetString("token");

        // This relaunch reuses the token saved by the sign-up. The login must go straight to Game
        // without showing UIGSApp, and it must reuse the same account and token rather than create
        // a second account.
        GameHost.start("Start", true);
        GameHost.tapTitle();
        Assert.Null(Engine.find("UIGSApp"));
        GameHost.runUntil(() => Engine.loadedScene == "Game");
        Assert.Equal(strToken, AccData.getInstance().m_strToken);
        Assert.Equal(1, GameHost.server.accountCount);
    }

    [Fact]
    public void ExistingPlatformAccountSignsInAndPagesGoBack()
    {
        GameHost.start("Start");
        signUp("player03", "secret123");

        // Although player03 already exists, a plain start shows the platform pages, so the sign-in
        // here goes through GSPage and LoginPage.
        GameHost.start("Start");
        GameHost.tapTitle();
        GameHost.tap("GSPage/m_goGSBtn");
        GameHost.tap("LoginPage/m_goRegBtn");
        // Back from register returns to LoginPage. Escape there returns to GSPage with a
        // UIConfirm, which is cancelled before the login page is opened again.
        GameHost.tap("UIGSApp/m_goBackBtn");
        GameHost.find("LoginPage");
        Engine.key(KeyCode.Escape);
        GameHost.find("GSPage");
        GameHost.tap("UIConfirm/CancelBtn");
        GameHost.tap("GSPage/m_goGSBtn");

        GameHost.type("LoginPage/m_goAccText", "player03");
        GameHost.type("LoginPage/m_goPwdText", "wrongpass1");
        GameHost.tap("LoginPage/m_goLoginBtn");
        // A wrong password gets the failure popup. After it is dismissed, the right password logs
        // into account 1 without creating another account.
        GameHost.runUntil(() => Engine.find("UIGSApp/m_goTopScene/UIFail") != null);
        Assert.Equal("帳號或密碼錯誤", failMessage());
        GameHost.tap("UIFail/m_goEnterBtn");

        GameHost.type("LoginPage/m_goPwdText", "secret123");
        GameHost.tap("LoginPage/m_goLoginBtn");
        GameHost.runUntil(() => Engine.loadedScene == "Game");
        Assert.Equal(1, GameHost.server.accountCount);
        Assert.Equal(1, AccData.getInstance().m_iAccId);
    }

    [Fact]
    public void FacebookWithNoSignedInUserShowsItsFailure()
    {
        GameHost.start("Start");
        GameHost.tapTitle();
        GameHost.tap("GSPage/m_goFBBtn");
        // With no signed-in Facebook user, the failure shows at once and no account is created.
        Assert.Equal("Fackbook登入失敗！", failMessage());
        Assert.Equal(0, GameHost.server.accountCount);
    }

    /// <summary>
    /// Each row breaks exactly one sign-up check: a three-letter account, a password with a space,
    /// a confirmation that differs, or the agree box left off. The box starts ticked, so a single
    /// tap clears it.
    /// </summary>
    [Theory]
    [InlineData("abc", "secret123", "secret123", true, "帳號長度必需為6-20位元！")]
    [InlineData("player04", "secret 12", "secret 12", true, "密碼格式含禁用的符號或字元！")]
    [InlineData("player04", "secret123", "secret124", true, "密碼與重複密碼不相符！")]
    [InlineData("player04", "secret123", "secret123", false, "請同意《會員帳號使用規章》！")]
    public void SignUpMistakesShowTheirMessageAndSendNothing(string strAcc, string strPwd, string strConfirm, bool bAgree, string strMsg)
    {
        GameHost.start("Start");
        GameHost.fillSignUp(strAcc, strPwd, strConfirm);
        if (!bAgree) GameHost.tap("RegPage/m_goAgreeBtn");
        GameHost.tap("RegPage/m_goRegBtn");
        Assert.Equal(strMsg, failMessage());
        // Running 30 more frames makes sure no loading overlay appears late and the server still
        // holds no account.
        Engine.run(30);
        Assert.Null(Engine.find("UIGSApp/m_goTopScene/UILoading"));
        Assert.Equal(0, GameHost.server.accountCount);
    }

    [Fact]
    public void NewerServerVersionGivesTheUpdatePromptAndKeepsTheAccount()
    {
        // The server version is raised before start. Sign-up still creates the account and saves
        // acc_id 1, but login stops in the Outdate state. The prompt's Enter opens the gateway's
        // store URL and the scene stays Start.
        GameHost.server.m_strVersion = "2.1.4";
        GameHost.start("Start");
        GameHost.fillSignUp("player05", "secret123", "secret123");
        GameHost.tap("RegPage/m_goRegBtn");
        GameHost.runUntil(() => Engine.find("UIFail") != null);
        Assert.Equal("請更新新版本", GameHost.text("UIFail/m_goMsgText"));
        Assert.Equal(GameStart.LoginState.Outdate, GameHost.find("Stage").GetComponent<GameStart>().m_loginState);
        GameHost.tap("UIFail/EnterBtn");
        Assert.Equal(GameHost.server.gatewayUrl + "store", Application.openedURL);
        Assert.Equal("Start", Engine.loadedScene);
        Assert.Equal(1, PlayerPrefs.GetInt("acc_id"));
    }

    [Fact]
    public void ServerDownGivesTheRetryDialogAndRetryGoesOnOnceItIsBack()
    {
        GameHost.start("Start");
        signUp("player06", "secret123");
        GameServer server = GameHost.server;
        // The server is stopped after sign-up, so the relaunched login waits for the connection to
        // time out. That can take long, hence the 15 second limit, after which the retry confirm
        // appears.
        server.stop();

        GameHost.start("Start", true);
        GameHost.tapTitle();
        GameHost.runUntil(() => Engine.find("UIConfirm") != null, 15f);
        Assert.Equal("伺服器連接逾時，\n是否重試？", GameHost.text("UIConfirm/m_goMsgText"));

        // The server is restarted before Enter, so the retry succeeds and loads Game for the same
        // account.
        server.start();
        GameHost.tap("UIConfirm/EnterBtn");
        GameHost.runUntil(() => Engine.loadedScene == "Game");
        Assert.Equal(1, AccData.getInstance().m_iAccId);
    }
}
