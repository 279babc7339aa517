// Helpers of the bag and character tests: a new account on the main page, the way to a page, and
// the touches a tap does not give (a long press, a swipe).
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public static class BagHost
{
    /// <summary>
    /// A new account (tutorial cleared, today's daily reward taken, set up on the server before the
    /// main page asks) on the main page. Returns the server's account.
    /// </summary>
    public static Account mainPage(string strAcc, Action<Account> setUp = null)
    {
        Account acc = GameHost.signUpToGame(strAcc, true);
        acc.m_dtDaily = GameHost.server.now.Date;
        if (setUp != null) setUp(acc);
        GameHost.waitMainPage();
        return acc;
    }

    /// <summary>Runs until the page has come in (no loading page or overlay), its tutorial hint tapped away.</summary>
    public static void waitPage(string strPage)
    {
        GameHost.runUntil(() => Engine.find(strPage) != null && Engine.find("LoadingPage") == null && Engine.find("UILoading") == null);
        Engine.run(30);
        GameHost.closeTeach();
    }

    /// <summary>A finger held on the object for a little over a second, then lifted.</summary>
    public static void longPress(GameObject go)
    {
        Vector2 pos = go.transform.position;
        int id = Input.beginTouch(go, pos);
        Engine.run(65);
        Input.endTouch(id);
        Engine.run(2);
    }

    /// <summary>A quick drag from the object, dx units sideways.</summary>
    public static void swipe(GameObject go, float dx)
    {
        Vector2 pos = go.transform.position;
        int id = Input.beginTouch(go, pos);
        Engine.step();
        Input.moveTouch(id, pos + new Vector2(dx, 0));
        Engine.step();
        Input.endTouch(id);
        Engine.run(2);
    }

    /// <summary>The bag ids the bag page lists, in order.</summary>
    public static int[] bagIds()
    {
        return GameHost.find("BagPage").GetComponentsInChildren<BagItemBtn>().Select(b => b.m_itemData.m_iBagId).ToArray();
    }

    /// <summary>The bag page's button of a bag item.</summary>
    public static GameObject bagBtn(int iBagId)
    {
        return GameHost.find("BagPage").GetComponentsInChildren<BagItemBtn>().First(b => b.m_itemData.m_iBagId == iBagId).gameObject;
    }
}
