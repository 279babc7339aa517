using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaidTests : IDisposable
{
    public RaidTests() { GameHost.startServer(); }
    public void Dispose() { GameHost.stopServer(); }

    static string failMessage() { return GameHost.text("UIFail/m_goMsgText"); }

    static void closeFail()
    {
        GameHost.tap("UIFail/EnterBtn");
        Assert.Null(Engine.find("UIFail"));
    }

    [Fact]
    public void RaidListAsksForANameFirstAndChoosingARaidOpensTheLobby()
    {
        Account acc = GameHost.signUpToGame("raid01", true);
        acc.m_dictRaidRule[1] = new[] { true, false, false };
        acc.m_iEnergy = 7;
        RaidHost.waitMainPage();
        GameHost.tap("MainPage/m_goRaidBtn");
        GameHost.find("UICreate");
        Assert.True(Engine.type("Raider"));
        Engine.run(2);
        GameHost.tap("UICreate/m_goEnterBtn");
        GameHost.runUntil(() => Engine.find("RaidStagePage/StageBtn1") != null);
        RaidHost.waitPage("RaidStagePage");
        Assert.Equal("Raider", acc.m_strName);

        RaidBtn card0 = GameHost.find("RaidStagePage/StageBtn0").GetComponent<RaidBtn>();
        RaidBtn card1 = GameHost.find("RaidStagePage/StageBtn1").GetComponent<RaidBtn>();
        Assert.Equal("哥布林王討伐戰", card0.m_goNameText.GetComponent<TextMesh>().text);
        Assert.Equal("遺跡守護者", card1.m_goNameText.GetComponent<TextMesh>().text);
        Assert.Equal(2, card1.m_iRaidId);
        Assert.True(card0.m_goStar1.activeSelf);
        Assert.False(card0.m_goStar2.activeSelf);
        Assert.False(card1.m_goStar1.activeSelf);

        // Not enough energy for the raid's ep: the buy-energy confirm, no lobby.
        GameHost.tap("RaidStagePage/StageBtn1");
        Assert.StartsWith("行動力不足", GameHost.text("UIConfirm/m_goMsgText"));
        GameHost.tap("UIConfirm/CancelBtn");
        Assert.Null(Engine.find("RaidPage"));

        GameHost.tap("RaidStagePage/StageBtn0");
        RaidHost.waitPage("RaidPage");
        Assert.Equal(1, AccData.getInstance().m_iRaidId);
    }

    [Fact]
    public void CreatingARoomShowsItWithThePlayerAsLeader()
    {
        Account acc = RaidHost.toRaidPage("raid02");
        GameHost.tap("RaidPage/m_goCreateBtn");
        RaidHost.waitPage("RaidRoomPage");

        RaidRoom room = GameHost.server.findRoom(GameServer.FIRST_ROOM_NO);
        Assert.Equal(acc.m_iAccId, room.m_iLeaderId);
        Assert.Equal(1, room.m_iRaidId);
        Assert.Equal(GameServer.FIRST_ROOM_NO.ToString(), GameHost.text("RaidRoomPage/m_goRoomText"));
        Assert.Equal("哥布林王討伐戰", GameHost.text("RaidRoomPage/m_goStageBtn/m_goNameText"));
        Assert.Equal("raid02", GameHost.text("RaidRoomPage/m_goPlayerBtn1/m_goNameText"));
        Assert.Equal("等級: 1", GameHost.text("RaidRoomPage/m_goPlayerBtn1/m_goLvText"));
        Assert.NotNull(Engine.find("RaidRoomPage/m_goPlayerBtn1/m_goLeader"));
        Assert.NotNull(Engine.find("RaidRoomPage/m_goStartBtn"));
        Assert.Null(Engine.find("RaidRoomPage/m_goReadyBtn"));
    }

    [Fact]
    public void QuickJoinTakesAWaitingRoomOfTheRaidOrSaysThereIsNone()
    {
        RaidHost.toRaidPage("raid03");
        GameHost.tap("RaidPage/m_goQuickBtn");
        Assert.Equal("目前沒有可加入的房間", failMessage());
        closeFail();

        Account leader = RaidHost.otherPlayer("Leader");
        Account other = RaidHost.otherPlayer("Other");
        RaidHost.createRoom(other, 2);
        int iRoomNo = RaidHost.createRoom(leader, 1);
        GameHost.tap("RaidPage/m_goQuickBtn");
        RaidHost.waitPage("RaidRoomPage");
        Assert.Equal(iRoomNo.ToString(), GameHost.text("RaidRoomPage/m_goRoomText"));
        Assert.Equal("Leader", GameHost.text("RaidRoomPage/m_goPlayerBtn1/m_goNameText"));
        Assert.Equal("raid03", GameHost.text("RaidRoomPage/m_goPlayerBtn2/m_goNameText"));
        Assert.NotNull(Engine.find("RaidRoomPage/m_goReadyBtn"));
        Assert.Null(Engine.find("RaidRoomPage/m_goStartBtn"));
    }

    [Fact]
    public void QuickJoinSkipsRoomsThatAreFullStartedOrOfAnotherRaid()
    {
        Account[] players = Enumerable.Range(1, 7).Select(i => RaidHost.otherPlayer("P" + i)).ToArray();
        int iFull = RaidHost.createRoom(players[0]);
        for (int i = 1; i < 4; i++) Assert.True(RaidHost.call(players[i], "Raid.joinRoom", "room_no", iFull, "raid_id", 1, "char_id", 1).optBoolean("is_join"));
        int iStarted = RaidHost.createRoom(players[4]);
        Assert.True(RaidHost.call(players[4], "Raid.startRaid").optBoolean("is_start"));
        RaidHost.createRoom(players[5], 2);

        JSONObject jResult = RaidHost.call(players[6], "Raid.quickJoinRoom", "raid_id", 1, "char_id", 1);
        Assert.False(jResult.optBoolean("is_join"));
        Assert.True(jResult.optBoolean("is_fail"));
        // Join by number: full, started, another raid's and unknown rooms answer is_join false.
        Assert.False(RaidHost.call(players[6], "Raid.joinRoom", "room_no", iFull, "raid_id", 1, "char_id", 1).optBoolean("is_join"));
        Assert.False(RaidHost.call(players[6], "Raid.joinRoom", "room_no", iStarted, "raid_id", 1, "char_id", 1).optBoolean("is_join"));
        Assert.False(RaidHost.call(players[6], "Raid.joinRoom", "room_no", iStarted + 1, "raid_id", 1, "char_id", 1).optBoolean("is_join"));
        Assert.False(RaidHost.call(players[6], "Raid.joinRoom", "room_no", 99999, "raid_id", 1, "char_id", 1).optBoolean("is_join"));
        Assert.Equal(0, players[6].m_iRoomNo);
    }

    [Fact]
    public void JoinByNumberIgnoresUnderscoresAndBadTextFailsOnAnUnknownRoomAndJoins()
    {
        RaidHost.toRaidPage("raid04");
        Account leader = RaidHost.otherPlayer("Leader");
        int iRoomNo = RaidHost.createRoom(leader);

        GameHost.tap("RaidPage/m_goJoinBtn");
        Assert.Equal("_ _ _ _ _", GameHost.text("UIRaidJoin/m_goRoomText"));
        GameHost.tap("UIRaidJoin/m_goEnterBtn");
        Assert.Null(Engine.find("UILoading"));
        GameHost.tap("UIRaidJoin/m_goCancelBtn");
        Assert.Null(Engine.find("UIRaidJoin"));
        Assert.NotNull(Engine.find("RaidPage"));

        GameHost.tap("RaidPage/m_goJoinBtn");
        foreach (string strBad in new[] { "", "12a" })
        {
            GameHost.tap("UIRaidJoin/m_goRoomBtn");
            Assert.True(Engine.type(strBad));
            Engine.step();
            GameHost.tap("UIRaidJoin/m_goEnterBtn");
            Engine.run(10);
            Assert.Null(Engine.find("UIFail"));
            Assert.Null(Engine.find("UILoading"));
            Assert.NotNull(Engine.find("UIRaidJoin"));
        }

        GameHost.tap("UIRaidJoin/m_goRoomBtn");
        Assert.True(Engine.type("99999"));
        Engine.step();
        GameHost.tap("UIRaidJoin/m_goEnterBtn");
        Assert.Equal("加入房間失敗！", failMessage());
        closeFail();
        Assert.NotNull(Engine.find("UIRaidJoin"));

        GameHost.tap("UIRaidJoin/m_goRoomBtn");
        Assert.True(Engine.type(iRoomNo.ToString()));
        Engine.step();
        GameHost.tap("UIRaidJoin/m_goEnterBtn");
        RaidHost.waitPage("RaidRoomPage");
        Assert.Null(Engine.find("UIRaidJoin"));
        Assert.Equal(iRoomNo.ToString(), GameHost.text("RaidRoomPage/m_goRoomText"));
        Assert.Equal(2, GameHost.server.findRoom(iRoomNo).members.Count());
    }

    [Fact]
    public void LeaderChangesAvatarKicksAndStartsOnceAllAreReady()
    {
        Account acc = RaidHost.toRaidPage("raid05");
        acc.m_arrChar[1] = 1;
        AccData.getInstance().m_bChar2 = true;
        GameHost.tap("RaidPage/m_goCreateBtn");
        RaidHost.waitPage("RaidRoomPage");
        int iRoomNo = GameServer.FIRST_ROOM_NO;
        Account b = RaidHost.otherPlayer("Bravo");
        Account c = RaidHost.otherPlayer("Charlie");
        RaidHost.call(b, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", 1, "char_id", 1);
        RaidHost.call(c, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", 1, "char_id", 1);
        GameHost.runUntil(() => RaidHost.bar(3) != null);
        Assert.Equal("Bravo", GameHost.text("RaidRoomPage/m_goPlayerBtn2/m_goNameText"));
        Assert.NotNull(Engine.find("RaidRoomPage/m_goPlayerBtn2/m_goKickBtn"));
        Assert.Null(Engine.find("RaidRoomPage/m_goPlayerBtn1/m_goKickBtn"));

        // Avatar: the own bar opens the picker; next skips to the next owned character.
        GameHost.tap("RaidRoomPage/m_goPlayerBtn1");
        Assert.Equal(new Vector3(0, 0, -20), GameHost.find("RaidRoomPage/m_goSelectAvatar").transform.localPosition);
        GameHost.tap("RaidRoomPage/m_goSelectAvatar/m_goNextBtn");
        GameHost.tap("RaidRoomPage/m_goSelectAvatar");
        GameHost.runUntil(() => GameHost.server.findRoom(iRoomNo).member(acc.m_iAccId).m_iAvatar == 2);
        GameHost.runUntil(() => RaidHost.bar(1).m_iAvatarId == 2);

        // Kick.
        GameHost.tap("RaidRoomPage/m_goPlayerBtn3/m_goKickBtn");
        GameHost.runUntil(() => RaidHost.bar(3) == null);
        Assert.Null(GameHost.server.findRoom(iRoomNo).member(c.m_iAccId));

        // Start: refused while Bravo is not ready; once ready the room starts and each member joins the battle.
        GameHost.tap("RaidRoomPage/m_goStartBtn");
        Assert.Equal("還有玩家尚未準備", failMessage());
        closeFail();
        Assert.Equal("WAIT", GameHost.server.findRoom(iRoomNo).m_strState);
        Assert.True(RaidHost.call(b, "Raid.updateRoomData", "avatar", 1, "ready", 1).optBoolean("is_update"));
        int iEnergy = acc.m_iEnergy;
        GameHost.tap("RaidRoomPage/m_goStartBtn");
        GameHost.runUntil(() => GameHost.server.findRoom(iRoomNo).m_strState == "START");
        GameHost.runUntil(() => AccData.getInstance().m_strBattleType == "RAID");
        Assert.True(GameHost.server.findRoom(iRoomNo).member(acc.m_iAccId).m_bJoined);
        Assert.Equal(iEnergy - 5, acc.m_iEnergy);
        Assert.Equal(1, acc.m_iRaidBattleId);
    }

    [Fact]
    public void AMemberGetsReadyThenCannotChangeAvatarAndAKickedMemberIsSentBack()
    {
        RaidHost.toRaidPage("raid06");
        Account leader = RaidHost.otherPlayer("Leader");
        int iRoomNo = RaidHost.createRoom(leader);
        GameHost.tap("RaidPage/m_goQuickBtn");
        RaidHost.waitPage("RaidRoomPage");
        int iAccId = AccData.getInstance().m_iAccId;

        GameHost.tap("RaidRoomPage/m_goReadyBtn");
        GameHost.runUntil(() => GameHost.server.findRoom(iRoomNo).member(iAccId).m_iReady == 1);
        Assert.Null(Engine.find("RaidRoomPage/m_goPlayerBtn1/m_goKickBtn"));
        GameHost.tap("RaidRoomPage/m_goPlayerBtn2");
        Assert.Equal(new Vector3(5000, 5000, 5000), GameHost.find("RaidRoomPage/m_goSelectAvatar").transform.localPosition);

        Assert.True(RaidHost.call(leader, "Raid.kickPlayer", "kick_id", iAccId).optBoolean("is_kick"));
        Assert.Equal("連線逾時\n或已被踢出房間！", failMessage());
        GameHost.runUntil(() => Engine.find("RaidPage") != null && Engine.find("RaidRoomPage") == null);
    }

    [Fact]
    public void QuitLeavesTheRoomAndTheNextMemberLeads()
    {
        Account acc = RaidHost.toRaidPage("raid07");
        GameHost.tap("RaidPage/m_goCreateBtn");
        RaidHost.waitPage("RaidRoomPage");
        Account b = RaidHost.otherPlayer("Bravo");
        RaidHost.call(b, "Raid.joinRoom", "room_no", GameServer.FIRST_ROOM_NO, "raid_id", 1, "char_id", 1);

        GameHost.tap("RaidRoomPage/m_goQuitBtn");
        GameHost.runUntil(() => Engine.find("RaidPage") != null && Engine.find("RaidRoomPage") == null);
        RaidRoom room = GameHost.server.findRoom(GameServer.FIRST_ROOM_NO);
        Assert.Null(room.member(acc.m_iAccId));
        Assert.Equal(b.m_iAccId, room.m_iLeaderId);
        Assert.Equal(0, acc.m_iRoomNo);

        Assert.True(RaidHost.call(b, "Raid.quitRoom").optBoolean("is_quit"));
        Assert.Null(GameHost.server.findRoom(GameServer.FIRST_ROOM_NO));
    }

    [Fact]
    public void OnlyTheLeaderKicksOrStartsAndAvatarsMustBeOwned()
    {
        Account a = RaidHost.otherPlayer("Alpha");
        Account b = RaidHost.otherPlayer("Bravo");
        int iRoomNo = RaidHost.createRoom(a);
        RaidHost.call(b, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", 1, "char_id", 3);
        Assert.Equal(1, GameHost.server.findRoom(iRoomNo).member(b.m_iAccId).m_iAvatar);

        Assert.Equal("只有房主可以踢人", RaidHost.call(b, "Raid.kickPlayer", "kick_id", a.m_iAccId).optJSONObject("fail").optString("msg"));
        Assert.Equal("玩家不在房間裡", RaidHost.call(a, "Raid.kickPlayer", "kick_id", a.m_iAccId).optJSONObject("fail").optString("msg"));
        Assert.False(RaidHost.call(b, "Raid.startRaid").optBoolean("is_start"));
        Assert.False(RaidHost.call(b, "Raid.updateRoomData", "avatar", 2, "ready", 1).optBoolean("is_update"));
        Assert.False(RaidHost.call(b, "Raid.updateRoomData", "avatar", 5, "ready", 1).optBoolean("is_update"));
        Assert.True(RaidHost.call(b, "Raid.updateRoomData", "avatar", 1, "ready", 1).optBoolean("is_update"));
        Assert.False(RaidHost.call(b, "Raid.joinRaidBattle").optBoolean("is_join"));
        Assert.True(RaidHost.call(a, "Raid.getRoomData").optBoolean("is_get"));
        Assert.True(GameHost.server.call("Raid.getRoomData", GameServer.reply("acc_id", a.m_iAccId, "token", "stale")).optBoolean("is_fail"));
    }

    [Fact]
    public void ChkRaidSyncWaitsForEveryMemberAndAMemberWithoutEnergyLeaves()
    {
        Account a = RaidHost.otherPlayer("Alpha");
        Account b = RaidHost.otherPlayer("Bravo");
        Account c = RaidHost.otherPlayer("Charlie");
        a.m_arrChar[2] = 1;
        int iRoomNo = RaidHost.createRoom(a);
        RaidHost.call(a, "Raid.updateRoomData", "avatar", 3, "ready", 0);
        foreach (Account x in new[] { b, c })
        {
            RaidHost.call(x, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", 1, "char_id", 1);
            RaidHost.call(x, "Raid.updateRoomData", "avatar", 1, "ready", 1);
        }
        Assert.True(RaidHost.call(a, "Raid.startRaid").optBoolean("is_start"));

        c.m_iEnergy = 4;
        Assert.False(RaidHost.call(c, "Raid.joinRaidBattle").optBoolean("is_join"));
        Assert.Null(GameHost.server.findRoom(iRoomNo).member(c.m_iAccId));
        Assert.Equal(4, c.m_iEnergy);

        foreach (Account x in new[] { a, b }) Assert.True(RaidHost.call(x, "Raid.joinRaidBattle").optBoolean("is_join"));
        RaidHost.call(a, "Raid.syncRaid");
        Assert.False(RaidHost.call(a, "Raid.chkRaidSync").optBoolean("is_sync"));
        RaidHost.call(b, "Raid.syncRaid");
        JSONObject jSync = RaidHost.call(b, "Raid.chkRaidSync");
        Assert.True(jSync.optBoolean("is_sync"));
        Assert.Equal("START", jSync.optJSONObject("room").optString("room_state"));
        JSONArray jEquip = jSync.optJSONArray("equip");
        Assert.Equal(2, jEquip.Count);
        Assert.Equal(a.m_iAccId, jEquip.optJSONObject(0).optInt("acc_id"));
        Assert.Equal(3, jEquip.optJSONObject(0).optInt("char_id"));
        Assert.Equal(b.m_iAccId, jEquip.optJSONObject(1).optInt("acc_id"));
        Assert.Equal(1, jEquip.optJSONObject(1).optJSONObject("weap_data").optInt("bag_id"));
    }

    [Fact]
    public void TheRelayGivesEachMemberTheOthersLatestBlobOverUdp()
    {
        GameHost.start("Start");
        Account a = RaidHost.otherPlayer("Alpha");
        Account b = RaidHost.otherPlayer("Bravo");
        Account stranger = RaidHost.otherPlayer("Stranger");
        int iRoomNo = RaidHost.createRoom(a);
        RaidHost.call(b, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", 1, "char_id", 1);

        Func<float, string> blob = x =>
        {
            JSONArray jP = new JSONArray { x, 120f, 500f };
            JSSerializer jss = new JSSerializer();
            return jss.getHexString(jss.serializeData(GameServer.reply("p", jP, "m", new JSONArray())));
        };
        Assert.True(RaidHost.relay(a, "RaidCache.pushRaidData", "data", blob(10f)).optBoolean("is_push"));
        JSONArray jRaid = RaidHost.relay(a, "RaidCache.getRaidData").optJSONArray("raid");
        Assert.Equal("0", jRaid.optJSONObject(1).optString("data"));

        Assert.True(RaidHost.relay(a, "RaidCache.pushRaidData", "data", blob(30f)).optBoolean("is_push"));
        Assert.True(RaidHost.relay(b, "RaidCache.pushRaidData", "data", blob(70f)).optBoolean("is_push"));
        Assert.False(RaidHost.relay(b, "RaidCache.pushRaidData", "data", "XYZ").optBoolean("is_push"));
        Assert.False(RaidHost.relay(stranger, "RaidCache.pushRaidData", "data", blob(1f)).optBoolean("is_push"));
        Assert.False(RaidHost.relay(stranger, "RaidCache.getRaidData").optBoolean("is_get"));

        foreach (var (me, other, x) in new[] { (a, b, 70f), (b, a, 30f) })
        {
            JSONObject jGet = RaidHost.relay(me, "RaidCache.getRaidData");
            Assert.True(jGet.optBoolean("is_get"));
            JSONObject jOther = jGet.optJSONArray("raid").Cast<JSONObject>().Single(j => j.optInt("acc_id") == other.m_iAccId);
            JSDeserializer jsd = new JSDeserializer();
            JSONObject jBlob = jsd.deserializeData(jsd.getByteArray(jOther.optString("data")));
            Assert.Equal(x, jBlob.optJSONArray("p").optFloat(0));
        }
    }

    [Fact]
    public void RaidBattleDataAndEndBattleGrantThePickedDropsAndStarsThenLeaveTheRoom()
    {
        Account a = RaidHost.otherPlayer("Alpha");
        int iRoomNo = RaidHost.createRoom(a);
        Assert.True(GameHost.server.raidBattleData(a).optBoolean("is_fail"));
        RaidHost.call(a, "Raid.startRaid");
        RaidHost.call(a, "Raid.joinRaidBattle");

        JSONObject jBattle = GameHost.server.raidBattleData(a);
        Assert.True(jBattle.optBoolean("is_battle"));
        Assert.Equal(1, jBattle.optInt("raid_id"));
        Assert.Equal(500, jBattle.optInt("drop_money"));
        Assert.Equal(3, jBattle.optJSONArray("item").Count);
        Assert.Equal(3, jBattle.optJSONArray("item").optJSONObject(0).optInt("color"));
        Assert.False(jBattle.optBoolean("is_clear1"));

        Func<JSONArray, int, JSONObject> end = (jDrop, iMoney) => GameHost.server.raidEndBattle(a, GameServer.reply(
            "type", "RAID", "drop_id", jDrop, "drop_money", iMoney, "is_clear1", 1, "is_clear2", 0, "is_clear3", 1));
        Assert.True(end(new JSONArray { 0, 0 }, 0).optBoolean("is_fail"));
        Assert.True(end(new JSONArray { 3 }, 0).optBoolean("is_fail"));
        Assert.True(end(new JSONArray(), 501).optBoolean("is_fail"));

        int iMoney = a.m_iMoney, iBag = a.bagItemNum;
        JSONObject jEnd = end(new JSONArray { 0, 2 }, 300);
        Assert.True(jEnd.optBoolean("is_battle"));
        Assert.Equal(iMoney + 300, jEnd.optInt("money"));
        Assert.Equal(iBag + 2, a.bagItemNum);
        Assert.Equal(100, jEnd.optInt("total_exp"));
        Assert.Equal(2, jEnd.optJSONArray("item").Count);
        Assert.Equal("WEAP", jEnd.optJSONArray("item").optJSONObject(0).optJSONObject("item").optString("type"));
        Assert.Null(GameHost.server.findRoom(iRoomNo));
        Assert.True(end(new JSONArray(), 0).optBoolean("is_fail"));

        JSONObject jRaid = RaidHost.call(a, "Raid.getAllRaidData").optJSONArray("raid").optJSONObject(0);
        Assert.True(jRaid.optBoolean("is_rule1"));
        Assert.False(jRaid.optBoolean("is_rule2"));
        Assert.True(jRaid.optBoolean("is_rule3"));
    }
}
