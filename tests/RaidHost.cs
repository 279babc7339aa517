// Helpers of the raid tests: the game client brought to the raid pages, other players driven
// through the same protocol straight on the server stand-in.
using System;
using UnityEngine;
using Xunit;

public static class RaidHost
{
    /// <summary>Calls an RPC as the account (acc_id and token added to the key, value pairs).</summary>
    public static JSONObject call(Account acc, string strMethod, params object[] arrKeyValue)
    {
        JSONObject jData = GameServer.reply(arrKeyValue);
        jData.Add("acc_id", acc.m_iAccId);
        jData.Add("token", acc.m_strToken);
        return GameHost.server.call(strMethod, jData);
    }

    /// <summary>Another player: a play-now account, named.</summary>
    public static Account otherPlayer(string strName)
    {
        JSONObject jAcc = GameHost.server.call("Login.createAcc", GameServer.reply("user_id", 0, "token", "0"));
        Account acc = GameHost.server.findAccount(jAcc.optInt("acc_id"));
        Assert.True(call(acc, "Login.setName", "name", strName).optBoolean("is_set"));
        return acc;
    }

    /// <summary>A room of the raid led by the account; returns its number.</summary>
    public static int createRoom(Account acc, int iRaidId = 1)
    {
        JSONObject jResult = call(acc, "Raid.createRoom", "char_id", 1, "raid_id", iRaidId);
        Assert.True(jResult.optBoolean("is_create"));
        return jResult.optJSONObject("room").optInt("room_no");
    }

    /// <summary>A named, tutorial-cleared game client on the lobby page (RaidPage) of the raid's card (index from 0).</summary>
    public static Account toRaidPage(string strUser, int iCard = 0)
    {
        Account acc = GameHost.signUpToGame(strUser, true);
        acc.m_strName = strUser;
        acc.m_iName = 1;
        waitMainPage();
        GameHost.tap("MainPage/m_goRaidBtn");
        GameHost.runUntil(() => Engine.find("RaidStagePage/StageBtn" + iCard) != null);
        waitPage("RaidStagePage");
        GameHost.tap("RaidStagePage/StageBtn" + iCard);
        waitPage("RaidPage");
        return acc;
    }

    /// <summary>Waits for the main page of a new account and taps its first daily reward away.</summary>
    public static void waitMainPage()
    {
        GameHost.waitMainPage();
        GameHost.runUntil(() => Engine.find("UIDaily") != null);
        GameHost.closeDaily();
    }

    /// <summary>Waits until the page is in (loaded, no request pending, the bottom bar's touch mask lifted), past its teach popup.</summary>
    public static void waitPage(string strPage)
    {
        GameHost.runUntil(() => Engine.find(strPage) != null && Engine.find("LoadingPage") == null && Engine.find("UILoading") == null
            && GameHost.find("UIMain").GetComponent<UIMain>().m_goTouchMask.transform.localPosition.z > 0);
        GameHost.closeTeach();
    }

    /// <summary>The room page's bar of slot n (1..4), or null when the slot is empty.</summary>
    public static PlayerBar bar(int iSlot)
    {
        GameObject go = Engine.find("RaidRoomPage/m_goPlayerBtn" + iSlot + "/PlayerBar");
        return go == null ? null : go.GetComponent<PlayerBar>();
    }
}
