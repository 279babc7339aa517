/*
 * Runs the Start scene, recording the loading progress text on each poll until ObbManager reports
 * Done. It then checks that the loading UI is gone, the login state and the version text. Finally
 * it taps twice to reach the account platform page.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartSceneTests
{
    [Fact]
    public void ObbCountsToDoneThenTitleTapOpensAccountPlatform()
    {
        GameHost.start("Start");
        GameStart gameStart = GameHost.find("Stage").GetComponent<GameStart>();

        List<string> shown = new List<string>();
        // Text is recorded while polling so the second-to-last count, for example 4/5 when the
        // total is 5, can still be checked once loading ends.
        GameHost.runUntil(delegate {
            GameObject goText = Engine.find("UIObb/m_goUpdateText");
            if (goText != null) shown.Add(goText.GetComponent<TextMesh>().text);
            return ObbManager.getInstance().m_obbState == ObbManager.ObbState.Done;
        });
        int iTotal = ObbManager.getInstance().getTotalNum();
        Assert.True(iTotal > 0);
        Assert.Contains("資料載入中..." + (iTotal - 1) + "/" + iTotal, shown);
        // Two engine steps are run before checking that UIObb was removed and the state moved to
        // Login.
        Engine.run(2);
        Assert.Null(Engine.find("UIObb"));
        Assert.Equal(GameStart.LoginState.Login, gameStart.m_loginState);
        Assert.Equal("Ver 1.1.3", GameHost.text("UIStart/m_goVerText"));

        // The first tap skips the intro, the next one logs in; with no saved account that is the
        // account platform's page.
        GameHost.tap("UIStart");
        Assert.Null(Engine.find("UIGSApp"));
        GameHost.tap("UIStart");
        // Two more engine steps let the second tap switch the state to GSApp before the GSPage
        // lookup.
        Engine.run(2);
        Assert.Equal(GameStart.LoginState.GSApp, gameStart.m_loginState);
        GameHost.find("UIGSApp/m_goPageContain/GSPage");
    }
}
