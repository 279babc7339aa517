// Helpers of the raid battle tests: the game client leads a room of raid 1 with a second player
// driven through the protocol from the test (join, ready, sync, relay blobs), and the battle's
// state is read from its components.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public static class RaidBattleHost
{
    public static GameObject battle { get { GameMain g = BattleHost.gameMain; return g == null || g.m_goBattle == null || g.m_goBattle.GetComponent<RaidGameBattle>() == null ? null : g.m_goBattle; } }
    public static RaidGameBattle gameBattle { get { return battle.GetComponent<RaidGameBattle>(); } }
    public static RaidGameMap gameMap { get { return battle.GetComponent<RaidGameMap>(); } }
    public static GameObject player { get { return battle.GetComponent<RaidPlayerMap>().m_goPlayerSpr; } }

    /// <summary>The character of the account in the battle.</summary>
    public static GameObject playerOf(Account acc)
    {
        return battle.GetComponent<RaidPlayerMap>().m_listRaidPlayer.Single(go => go.GetComponent<WorldRaidPlayer>().m_iRaidKey == acc.m_iAccId);
    }

    /// <summary>
    /// The game client creates a room of the raid and starts it with the second player ready; the
    /// second player joins the battle and syncs. Returns once the game client's battle runs
    /// (rule panel closed). The second player is returned.
    /// </summary>
    public static Account startRaid(string strUser, int iCard = 0)
    {
        RaidHost.toRaidPage(strUser, iCard);
        GameHost.tap("RaidPage/m_goCreateBtn");
        RaidHost.waitPage("RaidRoomPage");
        int iRoomNo = GameServer.FIRST_ROOM_NO;
        int iRaidId = GameHost.server.findRoom(iRoomNo).m_iRaidId;
        Account other = RaidHost.otherPlayer("Bravo");
        Assert.True(RaidHost.call(other, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", iRaidId, "char_id", 1).optBoolean("is_join"));
        Assert.True(RaidHost.call(other, "Raid.updateRoomData", "avatar", 1, "ready", 1).optBoolean("is_update"));
        GameHost.runUntil(() => RaidHost.bar(2) != null);
        GameHost.tap("RaidRoomPage/m_goStartBtn");
        GameHost.runUntil(() => GameHost.server.findRoom(iRoomNo).m_strState == "START");
        Assert.True(RaidHost.call(other, "Raid.joinRaidBattle").optBoolean("is_join"));
        RaidHost.call(other, "Raid.syncRaid");
        GameHost.runUntil(() => battle != null && gameBattle.m_state != RaidGameBattle.State.Init, 15f);
        Assert.True(RaidHost.call(other, "Raid.chkRaidSync").optBoolean("is_sync"));
        BattleHost.run(() => !gameBattle.m_bPause && Engine.find("UIRule") == null, 10f);
        return other;
    }

    /// <summary>A relay blob: the player's state ("p", RaidGameBattle.serialPlayerData order) and the monsters it hit ("m").</summary>
    public static string blob(float fX, float fY, float fHp, JSONArray jArrMonster = null)
    {
        JSONArray jP = new JSONArray { fX, fY, fHp, 0f, 200f, 1f, 1, new JSONArray(), new JSONArray(), new JSONArray() };
        JSSerializer jss = new JSSerializer();
        return jss.getHexString(jss.serializeData(GameServer.reply("p", jP, "m", jArrMonster ?? new JSONArray())));
    }

    public static void push(Account acc, string strBlob)
    {
        Assert.True(RaidHost.call(acc, "RaidCache.pushRaidData", "data", strBlob).optBoolean("is_push"));
    }

    /// <summary>The latest blob of the member as the account gets it from the relay, or null when none yet.</summary>
    public static JSONObject getBlob(Account acc, int iMemberAccId)
    {
        JSONObject jGet = RaidHost.call(acc, "RaidCache.getRaidData");
        Assert.True(jGet.optBoolean("is_get"));
        JSONObject jMember = jGet.optJSONArray("raid").Cast<JSONObject>().Single(j => j.optInt("acc_id") == iMemberAccId);
        if (jMember.optString("data") == "0") return null;
        JSDeserializer jsd = new JSDeserializer();
        return jsd.deserializeData(jsd.getByteArray(jMember.optString("data")));
    }

    /// <summary>The client's cell (x, y with y down), from its world position.</summary>
    public static Vector2 playerCell
    {
        get { Vector3 v = player.transform.localPosition; return new Vector2(v.x / 64f, -v.y / 64f); }
    }

    /// <summary>
    /// Holds the raid battle's joystick toward the cell until the client's player is within 0.3
    /// cells of it, a story on the way skipped; false when the time runs out.
    /// </summary>
    public static bool walkTo(float fCellX, float fCellY, float fMaxSeconds = 10f)
    {
        GameObject goJoystick = battle.GetComponentInChildren<RaidUIBattle>().m_goJoystick;
        Vector2 vDown = goJoystick.transform.position;
        int iTouch = Input.beginTouch(goJoystick, vDown);
        Engine.step();
        for (int i = 0; i < fMaxSeconds * 60; i++)
        {
            Vector2 vDelta = new Vector2(fCellX, fCellY) - playerCell;
            if (vDelta.magnitude < 0.3f) break;
            if (BattleHost.overlay())
            {
                Input.endTouch(iTouch);
                Engine.step();
                BattleHost.dismiss();
                iTouch = Input.beginTouch(goJoystick, vDown);
                Engine.step();
                continue;
            }
            // Screen y is up, cells count down.
            Input.moveTouch(iTouch, vDown + new Vector2(vDelta.x, -vDelta.y).normalized * 40f);
            Engine.step();
        }
        Input.endTouch(iTouch);
        Engine.step();
        Engine.step();
        return (new Vector2(fCellX, fCellY) - playerCell).magnitude < 0.3f;
    }

    /// <summary>Runs frames for the given seconds (the relay is polled every third of a second).</summary>
    public static void runFor(float fSeconds)
    {
        for (int i = 0; i < fSeconds * 60; i++) { Engine.step(); System.Threading.Thread.Sleep(1); }
    }
}
