/*
 * Runs the raid flow on the Game scene against a fresh server per test. It covers the raid list
 * and its energy check, creating rooms and joining them by quick join or by number, the leader's
 * avatar, kick and start controls, and leaving. The signed-up player acts through taps, while the
 * other members come from RaidHost.otherPlayer and act only through RaidHost.call and createRoom
 * on the server. Rooms are numbered from GameServer.FIRST_ROOM_NO, so the first room a test
 * creates has that number.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaidTests : IDisposable
{
    public RaidTests() { GameHost.startServer(); }
    public void Dispose() { GameHost.stopServer(); }

    /// <summary>
    /// Raid popups are top-level UIFail objects, unlike the login ones, so the message is read from
    /// there.
    /// </summary>
    static string failMessage() { return GameHost.text("UIFail/m_goMsgText"); }

    /// <summary>
    /// Dismisses the popup and asserts it is gone, so a later find cannot pick up a stale message.
    /// </summary>
    static void closeFail()
    {
        GameHost.tap("UIFail/EnterBtn");
        Assert.Null(Engine.find("UIFail"));
    }

    [Fact]
    public void RaidListAsksForANameFirstAndChoosingARaidOpensTheLobby()
    {
        Account acc = GameHost.signUpToGame("raid01", true);
        // Raid 1 gets only its first rule star. Energy 7 is enough to open raid 1's lobby but not
        // raid 2's.
        acc.m_dictRaidRule[1] = new[] { true, false, false };
        acc.m_iEnergy = 7;
        RaidHost.waitMainPage();
        // The first visit to the raid list with no name set opens UICreate. The list appears only
        // after a name is entered, and that name reaches the server.
        GameHost.tap("MainPage/m_goRaidBtn");
        GameHost.find("UICreate");
        Assert.True(Engine.type("Raider"));
        Engine.run(2);
        GameHost.tap("UICreate/m_goEnterBtn");
        GameHost.runUntil(() => Engine.find("RaidStagePage/StageBtn1") != null);
        RaidHost.waitPage("RaidStagePage");
        Assert.Equal("Raider", acc.m_strName);

        // The cards follow StageBtn0, StageBtn1 order. The second card carries raid id 2, and only
        // card0's first star is lit, from the rule set above.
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

        // Choosing raid 1 opens RaidPage and stores raid id 1 in AccData.
        GameHost.tap("RaidStagePage/StageBtn0");
        RaidHost.waitPage("RaidPage");
        Assert.Equal(1, AccData.getInstance().m_iRaidId);
    }

    [Fact]
    public void CreatingARoomShowsItWithThePlayerAsLeader()
    {
        // The creator becomes leader of room FIRST_ROOM_NO for raid 1 and fills slot 1 with name,
        // level 1 and the leader mark. The leader sees Start, not Ready.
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
        // With no rooms, quick join fails with a message. Afterwards it puts the player into the
        // Leader's room as member 2, who sees Ready instead of Start.
        RaidHost.toRaidPage("raid03");
        GameHost.tap("RaidPage/m_goQuickBtn");
        Assert.Equal("目前沒有可加入的房間", failMessage());
        closeFail();

        Account leader = RaidHost.otherPlayer("Leader");
        Account other = RaidHost.otherPlayer("Other");
        // Other's raid-2 room is created first, so quick join has to pass over an existing room of
        // another raid and pick the one for raid 1.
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
    public void JoinByNumberIgnoresUnderscoresAndBadTextFailsOnAnUnknownRoomAndJoins()
    {
        RaidHost.toRaidPage("raid04");
        Account leader = RaidHost.otherPlayer("Leader");
        int iRoomNo = RaidHost.createRoom(leader);

        GameHost.tap("RaidPage/m_goJoinBtn");
        // An empty number shows five underscore placeholders. Enter with it starts no loading, and
        // Cancel closes only the popup.
        Assert.Equal("_ _ _ _ _", GameHost.text("UIRaidJoin/m_goRoomText"));
        GameHost.tap("UIRaidJoin/m_goEnterBtn");
        Assert.Null(Engine.find("UILoading"));
        GameHost.tap("UIRaidJoin/m_goCancelBtn");
        Assert.Null(Engine.find("UIRaidJoin"));
        Assert.NotNull(Engine.find("RaidPage"));

        GameHost.tap("RaidPage/m_goJoinBtn");
        // Empty and non-numeric input is dropped before any request: no loading, no failure
        // message, and the popup stays open for another try.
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

        // An unknown room number fails and keeps the popup open. The real number closes it, opens
        // the room page, and the server room then holds two members.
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
        // The server marks the second character owned and the client sets m_bChar2, so the avatar
        // picker can step to avatar 2.
        acc.m_arrChar[1] = 1;
        AccData.getInstance().m_bChar2 = true;
        GameHost.tap("RaidPage/m_goCreateBtn");
        RaidHost.waitPage("RaidRoomPage");
        int iRoomNo = GameServer.FIRST_ROOM_NO;
        Account b = RaidHost.otherPlayer("Bravo");
        Account c = RaidHost.otherPlayer("Charlie");
        // Bravo and Charlie join through the server, and the client polls until a third bar
        // appears. The leader sees kick buttons on the others' bars but not on the own bar.
        RaidHost.call(b, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", 1, "char_id", 1);
        RaidHost.call(c, "Raid.joinRoom", "room_no", iRoomNo, "raid_id", 1, "char_id", 1);
        GameHost.runUntil(() => RaidHost.bar(3) != null);
        Assert.Equal("Bravo", GameHost.text("RaidRoomPage/m_goPlayerBtn2/m_goNameText"));
        Assert.NotNull(Engine.find("RaidRoomPage/m_goPlayerBtn2/m_goKickBtn"));
        Assert.Null(Engine.find("RaidRoomPage/m_goPlayerBtn1/m_goKickBtn"));

        // Avatar: the own bar opens the picker; next skips to the next owned character.
        GameHost.tap("RaidRoomPage/m_goPlayerBtn1");
        // The picker is shown by moving it to local (0, 0, -20). Hidden, it sits at (5000, 5000,
        // 5000), as the member test checks.
        Assert.Equal(new Vector3(0, 0, -20), GameHost.find("RaidRoomPage/m_goSelectAvatar").transform.localPosition);
        // Next moves to the next owned character, and tapping the picker confirms it. The server
        // member records avatar 2 first, then the leader's bar shows it.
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
        // The refused start leaves the room in WAIT. Bravo then readies through updateRoomData,
        // which reports is_update.
        Assert.Equal("WAIT", GameHost.server.findRoom(iRoomNo).m_strState);
        Assert.True(RaidHost.call(b, "Raid.updateRoomData", "avatar", 1, "ready", 1).optBoolean("is_update"));
        int iEnergy = acc.m_iEnergy;
        // Once every member is ready, the start sets the room to START and the client enters a
        // RAID battle. The leader is marked joined, pays 5 energy for raid 1 and gets raid battle
        // id 1.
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
        // The player joins the Leader's room by quick join as member 2. Readying sets m_iReady to
        // 1 on the server.
        RaidHost.toRaidPage("raid06");
        Account leader = RaidHost.otherPlayer("Leader");
        int iRoomNo = RaidHost.createRoom(leader);
        GameHost.tap("RaidPage/m_goQuickBtn");
        RaidHost.waitPage("RaidRoomPage");
        int iAccId = AccData.getInstance().m_iAccId;

        GameHost.tap("RaidRoomPage/m_goReadyBtn");
        GameHost.runUntil(() => GameHost.server.findRoom(iRoomNo).member(iAccId).m_iReady == 1);
        // A member sees no kick button. Once ready, tapping the own bar leaves the picker at its
        // hidden position.
        Assert.Null(Engine.find("RaidRoomPage/m_goPlayerBtn1/m_goKickBtn"));
        GameHost.tap("RaidRoomPage/m_goPlayerBtn2");
        Assert.Equal(new Vector3(5000, 5000, 5000), GameHost.find("RaidRoomPage/m_goSelectAvatar").transform.localPosition);

        // The leader kicks the player through the server. The client shows the timeout-or-kicked
        // message and goes back to RaidPage.
        Assert.True(RaidHost.call(leader, "Raid.kickPlayer", "kick_id", iAccId).optBoolean("is_kick"));
        Assert.Equal("連線逾時\n或已被踢出房間！", failMessage());
        GameHost.runUntil(() => Engine.find("RaidPage") != null && Engine.find("RaidRoomPage") == null);
    }

    [Fact]
    public void QuitLeavesTheRoomAndTheNextMemberLeads()
    {
        // When the leader quits, the room survives with Bravo as leader and the leaver's m_iRoomNo
        // is reset to 0. Bravo quitting as the last member removes the room.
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
}
