// Helpers of the shop, gacha, mail, mission and event tests: an account of the server stand-in
// past its tutorial, on the "Game" scene's main page, and the pages of the main UI.
using System;
using UnityEngine;
using Xunit;

public static class ShopHost
{
    /// <summary>
    /// A new account in the "Game" scene with its tutorial cleared and today's daily reward taken
    /// on the server, changed by setup before the main page asks for it; waits for the main page.
    /// </summary>
    public static Account startMain(string strAcc, Action<Account> setup = null)
    {
        Account acc = GameHost.signUpToGame(strAcc, true);
        if (setup != null) setup(acc);
        acc.m_dtDaily = GameHost.server.now.Date;
        waitPage(UIMain.UIPage.Main);
        return acc;
    }

    public static UIMain uiMain()
    {
        GameObject goUIMain = GameHost.find("Stage").GetComponent<GameMain>().m_goUIMain;
        return goUIMain == null ? null : goUIMain.GetComponent<UIMain>();
    }

    /// <summary>Waits until the page has slid in and no request overlay is up.</summary>
    public static void waitPage(UIMain.UIPage page)
    {
        GameHost.runUntil(() =>
        {
            UIMain ui = uiMain();
            return ui != null && ui.m_curPage == page && ui.m_uiState == UIMain.UIState.In && Engine.find("UILoading") == null;
        });
        Engine.runSeconds(0.5f);
    }

    /// <summary>Taps a button of the bottom menu and waits for its page.</summary>
    public static void openPage(string strBtn, UIMain.UIPage page)
    {
        GameHost.tap("UIMain/m_goMenu/" + strBtn);
        waitPage(page);
    }

    /// <summary>The message of the UIFail on top, closed after reading.</summary>
    public static string closeFail()
    {
        GameHost.runUntil(() => Engine.find("UIFail") != null);
        string strMsg = GameHost.text("UIFail/m_goMsgText");
        GameHost.tap("UIFail/EnterBtn");
        return strMsg;
    }

    /// <summary>Answers the confirm dialog on top (its message returned).</summary>
    public static string confirm(bool bYes)
    {
        GameHost.runUntil(() => Engine.find("UIConfirm") != null);
        string strMsg = GameHost.text("UIConfirm/m_goMsgText");
        GameHost.tap(bYes ? "UIConfirm/EnterBtn" : "UIConfirm/CancelBtn");
        return strMsg;
    }
}
