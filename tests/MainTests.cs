/*
 * Plays the Game scene after sign-up, covering the update step that counts bundles and loads
 * tables, the main page's account figures, energy regeneration, page navigation, daily and online
 * rewards, naming, the tutorial start, the news web view and the quit confirm.
 * GameHost.signUpToGame returns the server's Account, so tests can compare server state with
 * AccData on the client. Its flag is false only where the tutorial is expected to start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MainTests : IDisposable
{
    public MainTests() { GameHost.startServer(); }
    public void Dispose() { GameHost.stopServer(); }

    [Fact]
    public void UpdateCountsTheBundlesThenTablesLoadAndTheMainPageShowsTheAccount()
    {
        Account acc = GameHost.signUpToGame("main01", true);
        List<string> shown = new List<string>();
        // The update text exists only while updating, so the delegate samples it every frame until
        // GameMain reaches Done. The collected texts must include the first step, "1/" followed by
        // the total.
        GameHost.runUntil(delegate {
            GameObject goText = Engine.find("UIUpdate/m_goUpdateText");
            if (goText != null) shown.Add(goText.GetComponent<TextMesh>().text);
            return GameHost.find("Stage").GetComponent<GameMain>().m_state == GameMain.State.Done;
        });
        // More than one bundle must be counted. The weapon table and the World/stage_bg element
        // must be loaded before the main page opens.
        int iTotal = UpdateManager.getInstance().getTotalNum();
        Assert.True(iTotal > 1);
        Assert.Contains("資料更新中...1/" + iTotal, shown);
        Assert.NotNull(XMLManager.getInstance().getElementById("weap", "1"));
        Assert.NotNull(XMLManager.getInstance().getElement("World/stage_bg"));

        GameHost.waitMainPage();
        // The money text fills in only after account data arrives, so the test waits for it. Then
        // point, level 1 and a full 30/30 energy are read.
        GameHost.runUntil(() => GameHost.text("UIMain/m_goMoneyText") == acc.m_iMoney.ToString());
        Assert.Equal(acc.m_iPoint.ToString(), GameHost.text("UIMain/m_goPointText"));
        Assert.Equal("等級\n1", GameHost.text("UIMain/m_goLvText"));
        Assert.Equal("30/30", GameHost.text("UIMain/m_goEpText"));

        // Tapping the conductor must change the quote within 30 frames.
        string strQuote = GameHost.text("MainPage/m_goQuoteText");
        GameHost.tap("MainPage/m_goConductorBtn");
        Engine.run(30);
        Assert.NotEqual(strQuote, GameHost.text("MainPage/m_goQuoteText"));
    }

    [Fact]
    public void EnergyComesBackOneEveryFiveMinutes()
    {
        GameHost.signUpToGame("main02", true);
        GameHost.waitMainPage();
        AccData acc = AccData.getInstance();
        // Server time is local time plus m_lTimeDiff. With the last tick 290 s ago, less than one
        // 300 s period has passed, so energy stays at 20. At 700 s two whole periods (600 s) have
        // passed, giving 22, and the 100 s already spent in the third period leaves 200 s, so the
        // countdown shows 03:xx.
        acc.m_iEnergy = 20;
        long lServerNow = GeneralManager.getInstance().getNowTime() + acc.m_lTimeDiff;
        acc.m_lEnergyTime = lServerNow - 290;
        Engine.step();
        Assert.Equal("20/30", GameHost.text("UIMain/m_goEpText"));
        acc.m_lEnergyTime = lServerNow - 700;
        Engine.run(2);
        Assert.StartsWith("03:", GameHost.text("UIMain/m_goEpTimeText"));
        Assert.Equal("22/30", GameHost.text("UIMain/m_goEpText"));
    }

    [Fact]
    public void BottomBarOpensPagesAndBackReturns()
    {
        GameHost.signUpToGame("main03", true);
        GameHost.waitMainPage();
        GameHost.closeDaily();
        // openPage waits for its target page. Opening CharPage removes MainPage, back from
        // ShopPage returns to CharPage, and home goes back to the main page.
        GameHost.openPage("UIMain/m_goCharBtn", "CharPage");
        Assert.Null(Engine.find("MainPage"));
        GameHost.openPage("UIMain/m_goShopBtn", "ShopPage");
        GameHost.openPage("UIMain/m_goBackBtn", "CharPage");
        GameHost.tap("UIMain/m_goHomeBtn");
        GameHost.waitMainPage();
    }

    [Fact]
    public void DailyRewardComesOnTheFirstVisitOfADayOnly()
    {
        Account acc = GameHost.signUpToGame("main04", true);
        GameHost.runUntil(() => Engine.find("UIDaily") != null);
        // The server counts one daily reward, and the first day's item shows 1000. A same-day
        // relaunch shows no UIDaily and the count stays at 1.
        Assert.Equal(1, acc.m_iDailyNum);
        Assert.Equal("1000", GameHost.text("UIDaily/m_goNumText#1"));
        GameHost.closeDaily();

        GameHost.start("Start", true);
        GameHost.tapTitle();
        GameHost.runUntil(() => Engine.loadedScene == "Game");
        GameHost.waitMainPage();
        Engine.run(30);
        Assert.Null(Engine.find("UIDaily"));
        Assert.Equal(1, acc.m_iDailyNum);
    }

    [Fact]
    public void OnlineBoxCountsDownAndIsClaimedOnlyAtZero()
    {
        Account acc = GameHost.signUpToGame("main05", true);
        GameHost.waitMainPage();
        GameHost.closeDaily();
        int iMoney = acc.m_iMoney;
        // The online box starts at five minutes, so right after sign-up it reads 00:04:5x. Tapping
        // it early gives no money.
        Assert.Equal("00:04:5", GameHost.text("MainPage/m_goOnlineBoxText").Substring(0, 7));
        GameHost.tap("MainPage/m_goOnlineBoxBtn");
        Engine.run(10);
        Assert.Equal(iMoney, acc.m_iMoney);

        // Five minutes on (the server's clock), the page comes back with the box ready.
        GameHost.server.m_clockOffset = TimeSpan.FromMinutes(5);
        // Leaving and re-entering the main page reloads it against the moved server clock. The
        // hint replaces the countdown, and claiming adds 500 first on the server, then in AccData.
        GameHost.openPage("UIMain/m_goShopBtn", "ShopPage");
        GameHost.tap("UIMain/m_goHomeBtn");
        GameHost.waitMainPage();
        GameHost.runUntil(() => Engine.find("MainPage/m_goOnlineBoxHint") != null);
        Assert.Null(Engine.find("MainPage/m_goOnlineBoxText"));
        GameHost.tap("MainPage/m_goOnlineBoxBtn");
        GameHost.runUntil(() => acc.m_iMoney == iMoney + 500);
        GameHost.runUntil(() => AccData.getInstance().m_iMoney == iMoney + 500);
    }

    [Fact]
    public void NameIsSetInUICreateAndARenameNeedsPoints()
    {
        Account acc = GameHost.signUpToGame("main06", true);
        GameHost.waitMainPage();
        GameHost.closeDaily();
        GameHost.openPage("UIMain/m_goShopBtn", "ShopPage");
        GameHost.tap("ShopPage/m_goNameBtn");
        GameHost.find("UICreate");
        // The name is typed into UICreate and Engine.type's result must be true. After Enter, the
        // name is set on the server and shown in the main UI.
        Assert.True(Engine.type("Hero"));
        Engine.run(2);
        GameHost.tap("UICreate/m_goEnterBtn");
        GameHost.runUntil(() => Engine.find("UICreate") == null);
        Assert.Equal("Hero", acc.m_strName);
        Assert.Equal("Hero", GameHost.text("UIMain/m_goNameText"));

        // Points are set to 2 on both server and client. The second rename is refused with the
        // not-enough-points message, and UICreate never opens.
        acc.m_iPoint = 2;
        AccData.getInstance().m_iPoint = 2;
        GameHost.tap("ShopPage/m_goNameBtn");
        Assert.Equal("所持靈石不足！", GameHost.text("UIFail/m_goMsgText"));
        Assert.Null(Engine.find("UICreate"));
    }

    [Fact]
    public void TheTutorialStartsStageOneForANewAccountOnly()
    {
        // A new account is expected to enter battle type STAGE at chapter, section and stage 1.
        GameHost.signUpToGame("main07", false);
        GameHost.runUntil(() => AccData.getInstance().m_strBattleType == "STAGE");
        Assert.Equal(1, AccData.getInstance().m_iChapterId);
        Assert.Equal(1, AccData.getInstance().m_iSectionId);
        Assert.Equal(1, AccData.getInstance().m_iStageId);

        // The battle type is cleared so the second account's check cannot pass on the first
        // account's value. The second account, signed up with true, must leave it null after 30
        // frames.
        AccData.getInstance().m_strBattleType = null;
        GameHost.signUpToGame("main08", true);
        GameHost.waitMainPage();
        Engine.run(30);
        Assert.Null(AccData.getInstance().m_strBattleType);
    }

    [Fact]
    public void NewsOpensTheWebViewOnTheNewsLinkAndCloses()
    {
        GameHost.signUpToGame("main09", true);
        GameHost.waitMainPage();
        GameHost.closeDaily();
        GameHost.tap("MainPage/m_goNewsBtn");
        // The news page's web view must point at the gateway's news URL and be visible. Its close
        // button removes UINews.
        WebViewObject webView = GameHost.find("UINews").GetComponent<WebViewObject>();
        Assert.Equal(GameHost.server.gatewayUrl + "news", webView.URL);
        Assert.True(webView.Visibility);
        GameHost.tap("UINews/m_goCloseBtn");
        Assert.Null(Engine.find("UINews"));
    }

    [Fact]
    public void EscapeAsksAndConfirmingQuits()
    {
        GameHost.signUpToGame("main10", true);
        GameHost.waitMainPage();
        // Escape on the main page asks for confirmation, and Enter sets Engine.quitRequested.
        Engine.key(KeyCode.Escape);
        Assert.Equal("確認要退出遊戲？", GameHost.text("UIConfirm/m_goMsgText"));
        GameHost.tap("UIConfirm/EnterBtn");
        Assert.True(Engine.quitRequested);
    }
}
