// The raid battle with two players: the game client and a second account driven through the
// protocol from the test, each seeing the other's moves and hits through the relay.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaidBattleTests : ScriptLogTest
{
    [Fact]
    public void RaidMapIsBuiltFromTheRaidMapInOrderWithoutStoriesAndIsTheSameEachTime()
    {
        Account other = RaidBattleHost.startRaid("raidmap1");
        RaidGameMap map = RaidBattleHost.gameMap;
        Assert.Equal(new[] { 0, 2, 1 }, map.m_listRoom.Select(r => r.m_iRoomId));
        Assert.Same(map.m_listRoom[0], map.m_firstRoomData);
        Assert.Same(map.m_listRoom[2], map.m_lastRoomData);
        Assert.Equal(new Vector2(2, 3), map.m_firstRoomData.m_v2Entry);
        Assert.Equal(new[] { "RaidMap1Asset" }, map.m_arrAsset.Take(1));
        // The static monsters of the raid map, numbered in map order in the last room.
        RaidMonsterMap monsterMap = RaidBattleHost.battle.GetComponent<RaidMonsterMap>();
        Assert.Equal(new[] { 1, 2, 3 }, monsterMap.m_listMonster.Select(go => go.GetComponent<WorldRaidMonster>().m_iRaidKey));
        Assert.Equal(new Vector3(14 * 64f, -2 * 64f, 0), monsterMap.m_listMonster[0].GetComponent<WorldCollider>().m_goColliderSpr.transform.localPosition);
        Assert.Equal(3, map.m_lastRoomData.m_iMonsterNum);
        // Both players stand at the entry.
        Assert.Equal(2, RaidBattleHost.battle.GetComponent<RaidPlayerMap>().m_listRaidPlayer.Count);
        Assert.Equal("Bravo", RaidBattleHost.playerOf(other).GetComponent<WorldRaidPlayer>().m_goNameText.GetComponent<TextMesh>().text);
        noScriptErrors();
    }

    [Fact]
    public void ThePoisonNailOfTheRaidsTrapRoomHurtsThePlayerWalkingIntoIt()
    {
        RaidBattleHost.startRaid("raidtrap1");
        TeamData curTeam = RaidBattleHost.player.GetComponent<WorldPlayer>().m_baseTeamData.m_curData;
        WorldTrap nail = RaidBattleHost.gameMap.m_listTrap.Select(go => go.GetComponent<WorldTrap>()).Single(t => t.m_strType == "NAIL");
        float fHp = curTeam.m_fHp;
        Assert.True(RaidBattleHost.walkTo(1.5f, 5) && RaidBattleHost.walkTo(1.5f, 8) && RaidBattleHost.walkTo(2, 10));
        BattleHost.run(() => nail.m_fAttackElapseTime < 0.1f && curTeam.m_fHp < fHp, 5f);
        BattleHost.run(() => AccData.getInstance().m_bHarmBuff, 1f);
        noScriptErrors();
    }

    [Fact]
    public void TwoPlayersSeeEachOthersMovesAndHitsThroughTheRelayToTheWinScreen()
    {
        Account other = RaidBattleHost.startRaid("raidbat1");
        int iMe = AccData.getInstance().m_iAccId;
        Account me = GameHost.server.findAccount(iMe);

        // The second player moves: the client shows its character where the relay says.
        GameObject goOther = RaidBattleHost.playerOf(other);
        RaidBattleHost.push(other, RaidBattleHost.blob(4 * 64f, -4 * 64f, 500f));
        RaidBattleHost.runFor(1.5f);
        Vector3 vOther = goOther.transform.localPosition;
        Assert.InRange(vOther.x, 4 * 64f - 2, 4 * 64f + 2);
        Assert.InRange(vOther.y, -4 * 64f - 2, -4 * 64f + 2);
        // A new position: the character walks there from the old one, not jumps.
        RaidBattleHost.push(other, RaidBattleHost.blob(6 * 64f, -4 * 64f, 500f));
        bool bBetween = false;
        for (int i = 0; i < 180 && goOther.transform.localPosition.x < 6 * 64f - 1; i++)
        {
            RaidBattleHost.runFor(1 / 60f);
            float fX = goOther.transform.localPosition.x;
            bBetween |= fX > 4 * 64f + 1 && fX < 6 * 64f - 1;
        }
        Assert.True(bBetween);
        Assert.InRange(goOther.transform.localPosition.x, 6 * 64f - 2, 6 * 64f + 2);

        // The client moves and pushes its own state; the second player reads it from the relay.
        Assert.True(RaidBattleHost.walkTo(5, 3));
        RaidBattleHost.runFor(1f);
        Vector3 vMe = RaidBattleHost.player.transform.localPosition;
        JSONObject jMine = RaidBattleHost.getBlob(other, iMe);
        Assert.InRange(jMine.optJSONArray("p").optFloat(0), vMe.x - 1, vMe.x + 1);
        Assert.InRange(jMine.optJSONArray("p").optFloat(1), vMe.y - 1, vMe.y + 1);
        Assert.True(vMe.x > 4 * 64f);

        // The client's own shots (character 1 fires bullets) kill the monsters on its screen, and
        // each killing blow reaches the second player through the relay, the last one too.
        // (Read while the client is in the room: its endBattle after the win takes it out.)
        List<int> listKill = new List<int>();
        Action<int> seeKills = iKills =>
        {
            for (int i = 0; i < 600 && listKill.Count < iKills && GameHost.server.findRoom(GameServer.FIRST_ROOM_NO).member(iMe) != null; i++)
            {
                JSONArray jArrMonster = RaidBattleHost.getBlob(other, iMe).optJSONArray("m");
                listKill.AddRange(jArrMonster.Cast<JSONArray>().Where(j => j.optFloat(1) <= 0).Select(j => j.optInt(0)).Except(listKill).ToList());
                RaidBattleHost.runFor(1 / 60f);
            }
        };
        Assert.True(RaidBattleHost.walkTo(12, 3));
        seeKills(2);
        Assert.Equal(1, AccData.getInstance().m_iMonsterNum);
        Assert.Equal(new[] { 1, 2 }, listKill.OrderBy(k => k));

        // The second player's hit on the last monster shows on the client, by its raid key, and
        // the poison it put on shows without hurting the monster here; its next push carries no hit.
        MonsterData lastMonster = RaidBattleHost.battle.GetComponent<RaidMonsterMap>().m_listMonster.Single().GetComponent<WorldMonster>().m_baseMonsterData.m_curData;
        JSONArray jHits = new JSONArray { new JSONArray { 3, 50f, new JSONArray { 250 }, new JSONArray { new JSONArray { 4, 4, "POISON", 5f, 1f } } } };
        RaidBattleHost.push(other, RaidBattleHost.blob(10 * 64f, -3 * 64f, 500f, jHits));
        BattleHost.run(() => lastMonster.m_fHp == 50f, 5f);
        RaidBattleHost.runFor(1.5f);
        Assert.Equal(50f, lastMonster.m_fHp);
        RaidBattleHost.push(other, RaidBattleHost.blob(10 * 64f, -3 * 64f, 500f));
        // 60 exp short of level 2: the raid's 100 exp raises the level as a stage win does.
        me.m_iExp = AccData.getInstance().m_iExp = 100;
        Assert.True(RaidBattleHost.walkTo(14, 3));
        seeKills(3);
        Assert.Equal(0, AccData.getInstance().m_iMonsterNum);
        Assert.Equal(new[] { 1, 2, 3 }, listKill.OrderBy(k => k));

        // The win: Battle.endBattle of type RAID, the win screen, the room left.
        BattleHost.waitWin();
        Assert.Null(GameHost.server.findRoom(GameServer.FIRST_ROOM_NO)?.member(iMe));
        JSONObject jRaid = RaidHost.call(me, "Raid.getAllRaidData").optJSONArray("raid").optJSONObject(0);
        Assert.True(jRaid.optBoolean("is_rule1"));
        Assert.Equal("+100", GameHost.text("UIWin/m_goExpText"));
        Assert.Equal("等級 2", GameHost.text("UIWin/m_goLvText"));
        Assert.Equal(2, me.m_iRank);
        Assert.Equal(40, me.m_iExp);
        // Back to the main page with no "chapter finished" message.
        GameHost.tap("UIWin/m_goEnterBtn");
        GameHost.runUntil(() => BattleHost.mainPageShown());
        Assert.Null(Engine.find("UIFail"));
        noScriptErrors();
    }

    [Fact]
    public void AMonsterKilledJustBeforeTheMenuOpensLeavesTheListAndThePushesGoOnAfterIt()
    {
        Account other = RaidBattleHost.startRaid("raidkill1");
        RaidMonsterMap monsterMap = RaidBattleHost.battle.GetComponent<RaidMonsterMap>();
        GameObject goMonster = monsterMap.m_listMonster[0];
        WorldMonster monster = goMonster.GetComponent<WorldMonster>();
        // The second player's killing blow on monster 1; the client opens the menu before its next
        // push, and the death animation ends (the monster destroyed) while the battle is paused.
        JSONArray jHits = new JSONArray { new JSONArray { 1, 0f, new JSONArray { 999 }, new JSONArray() } };
        RaidBattleHost.push(other, RaidBattleHost.blob(4 * 64f, -4 * 64f, 500f, jHits));
        BattleHost.run(() => monster.m_bDead, 5f);
        GameHost.tap("RaidUIBattle/m_goBackBtn");
        RaidBattleHost.push(other, RaidBattleHost.blob(4 * 64f, -4 * 64f, 500f));
        Assert.Equal(3, monsterMap.m_listMonster.Count);
        GameHost.runUntil(() => goMonster == null);
        Assert.True(goMonster == null);
        GameHost.tap("UIMenu/m_goContinueBtn");
        RaidBattleHost.runFor(1f);
        Assert.Equal(2, monsterMap.m_listMonster.Count);
        noScriptErrors();
    }

    [Fact]
    public void TheClientsSkillBuffGoesOnBesideTheSameBuffAnotherPlayerPutOnTheMonster()
    {
        Account other = RaidBattleHost.startRaid("raidbuff1");
        GameObject goMonster = RaidBattleHost.battle.GetComponent<RaidMonsterMap>().m_listMonster[0];
        MonsterData monster = goMonster.GetComponent<WorldMonster>().m_baseMonsterData.m_curData;
        monster.m_fHp = 100000;
        // The second player's burn on monster 1 comes through the relay.
        JSONArray jHits = new JSONArray { new JSONArray { 1, 100000f, new JSONArray { 1 }, new JSONArray { new JSONArray { 1, 0, "BURN", 30f, 1f } } } };
        RaidBattleHost.push(other, RaidBattleHost.blob(4 * 64f, -4 * 64f, 500f, jHits));
        BattleHost.run(() => monster.m_listBuff.Count == 1, 5f);
        RaidBattleHost.push(other, RaidBattleHost.blob(4 * 64f, -4 * 64f, 500f));
        // The client's fire skill (元素衝擊) burns the same monster.
        TeamData baseTeam = RaidBattleHost.player.GetComponent<WorldPlayer>().m_baseTeamData, team = baseTeam.m_curData;
        baseTeam.m_activeData = new BagItemData { m_itemData = SkillManager.getInstance().getSkillDataById(1, 1) };
        Assert.True(RaidBattleHost.walkTo(5, 3) && RaidBattleHost.walkTo(12, 3) && RaidBattleHost.walkTo(12, 2));
        team.m_fSp = 100;
        team.m_fCDRemainTime = 0;
        // A tap right of the stick aims the shot right, at the monster.
        Vector2 vStick = RaidBattleHost.battle.GetComponentInChildren<RaidUIBattle>().m_goStick.transform.position;
        int iTouch = Input.beginTouch(GameHost.find("RaidUIBattle"), vStick + new Vector2(100, 0));
        Engine.step();
        Input.endTouch(iTouch);
        BattleHost.run(() => monster.m_listBuff.Any(b => !b.m_bRaid), 5f);
        Assert.Equal(2, monster.m_listBuff.Count);
        noScriptErrors();
    }
}
