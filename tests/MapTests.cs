// What the battle maps hold past the first stage: the boss stage (map3) with its stories and
// buff pickups, the exit stage (map2), and the raid map's zones.
using System.Linq;
using UnityEngine;
using Xunit;

public class MapTests : ScriptLogTest
{
    [Fact]
    public void TheBossStageOpensWithAStoryChoiceDropsABuffShowsTheBossBarAndEndsWithAStory()
    {
        BattleHost.signUp();
        for (int i = 2; i <= 4; i++) BattleHost.account.m_dictLocation["1-1-" + i] = new bool[3];
        BattleHost.openStagePage();
        GameHost.tap("Stage/StageBtn4");

        // The start story: a portrait and a background, then a choice that poisons the boss.
        BattleHost.run(() => Engine.find("UIStory") != null && GameHost.find("UIStory").GetComponent<UIStory>().m_state == UIStory.State.Ready, 15f);
        UIStory uiStory = GameHost.find("UIStory").GetComponent<UIStory>();
        Assert.Equal(505, uiStory.m_iStoryId);
        Assert.True(uiStory.m_goLeftChar.activeSelf && uiStory.m_goBackBG.activeSelf);
        GameHost.tap("UIStory/m_goNextBtn");
        GameHost.tap("UIStory/m_goNextBtn");
        SelectBtn[] arrSelect = uiStory.m_goSelectContain.GetComponentsInChildren<SelectBtn>();
        Assert.Equal(new[] { "正面迎戰", "先在首領的食物下毒" }, arrSelect.Select(b => b.m_goSelectText.GetComponent<TextMesh>().text));
        Engine.tap(arrSelect[1].gameObject);
        GameObject goBoss = BattleHost.battle.GetComponent<MonsterMap>().m_goBossSpr;
        Assert.Equal("哥布林王", goBoss.GetComponent<WorldMonster>().m_baseMonsterData.m_strName);
        Assert.Equal("POISON", goBoss.GetComponent<WorldMonster>().m_baseMonsterData.m_curData.m_listBuff.Single().m_strBuffType);
        BattleHost.waitBattle();

        // The sub-boss of the first room is marked; the boss shows on the minimap.
        WorldMonster[] arrMonster = BattleHost.battle.GetComponent<MonsterMap>().m_listMonster.Select(go => go.GetComponent<WorldMonster>()).ToArray();
        WorldMonster sboss = arrMonster.Single(m => m.m_baseMonsterData.m_bSBoss);
        Assert.Equal("SBossSpr(Clone)", sboss.m_goBotEffect.transform.Cast<Transform>().Single().name);
        Assert.Single(GameHost.find("UIBattle/UIMap/m_goContain").transform.Cast<Transform>(), t => t.name == "MapBoss(Clone)");

        // The map's drops are buffs; the first one picked up opens its detail and pauses the battle.
        foreach (WorldMonster m in arrMonster.Where(m => m != sboss))
        {
            sboss.m_listDropItem = (sboss.m_listDropItem ?? new System.Collections.Generic.List<GameObject>()).Concat(m.m_listDropItem ?? new System.Collections.Generic.List<GameObject>()).ToList();
            m.m_listDropItem = null;
        }
        Assert.Equal(2, sboss.m_listDropItem.Count(go => go.GetComponent<WorldDropItem>().m_xmlDrop?.Attributes["type"].Value == "P_BUFF"));
        sboss.m_baseMonsterData.m_curData.m_fHp = 1;
        Assert.True(BattleHost.walkTo(BattleHost.cellOf(sboss.gameObject).x, BattleHost.cellOf(sboss.gameObject).y, 10f, () => sboss.m_bDead));
        BattleHost.run(() => Engine.find("UIBuffDetail") != null, 5f);
        Assert.True(BattleHost.gameBattle.m_bPause);
        Assert.Contains(GameHost.text("UIBuffDetail/m_goDesText").Split('\n')[0], new[] { "力量提升：攻擊力提升。", "無敵：不會受到傷害。" });
        GameHost.tap("UIBuffDetail");
        Assert.Null(Engine.find("UIBuffDetail"));
        Assert.False(BattleHost.gameBattle.m_bPause);

        // Near the boss its HP bar shows; killing it meets "擊敗首領" (rule 1).
        Assert.False(BattleHost.battle.GetComponentInChildren<UIBattle>().m_goBossHp.activeSelf);
        BattleHost.walkTo(6, 3.5f);
        BattleHost.walkTo(10, 3.5f);
        Assert.True(BattleHost.battle.GetComponentInChildren<UIBattle>().m_goBossHp.activeSelf);
        goBoss.GetComponent<WorldMonster>().m_baseMonsterData.m_curData.m_fHp = 50;
        BattleHost.clearMonsters(14, 3);
        Assert.True(AccData.getInstance().m_bKillBoss);

        // The end story plays before the win.
        BattleHost.run(() => Engine.find("UIStory") != null, 5f);
        Assert.Equal(503, GameHost.find("UIStory").GetComponent<UIStory>().m_iStoryId);
        BattleHost.waitWin();
        Assert.True(BattleHost.account.m_dictLocation["1-1-4"][1]);
        noScriptErrors();
    }

    [Fact]
    public void TheExitStageIsWonAtTheExitWithMonstersLeft()
    {
        BattleHost.signUp();
        BattleHost.account.m_dictLocation["1-2-1"] = new bool[3];
        BattleHost.openStagePage();
        BattleHost.enterStage(1);
        Assert.Equal("抵達出口", AccData.getInstance().m_xmlStage.SelectSingleNode("*[@id='rule']/*[@id='0']").Attributes["name"].Value);
        Assert.NotNull(BattleHost.gameMap.m_goExitSpr);
        Assert.NotNull(Engine.find("ExitTagSpr(Clone)"));

        Assert.True(BattleHost.walkTo(17, 3, 20f, () => BattleHost.gameBattle.m_state == GameBattle.State.End));
        BattleHost.waitWin();
        Assert.True(AccData.getInstance().m_iMonsterNum > 0);
        Assert.True(BattleHost.account.m_dictLocation["1-2-1"][0]);
        noScriptErrors();
    }

    [Fact]
    public void TheRaidMapsBoxFragileQuoteStoryAndDoorWorkAndItsBossShowsItsBar()
    {
        RaidBattleHost.startRaid("raidzone1");
        RaidGameMap map = RaidBattleHost.gameMap;
        RoomData room0 = map.m_listRoom[0];
        DoorZoneData door = map.m_lastRoomData.m_listDoorZone[0];

        // Raid 1 counts its box: between the box and the fragile the character opens the one and
        // breaks the other; the quote shows on the way.
        Assert.True(RaidBattleHost.walkTo(4, 3));
        Assert.Equal("哥布林王就在前面！", GameHost.find("QuoteSpr").GetComponentInChildren<TextMesh>().text);
        BattleHost.run(() => AccData.getInstance().m_iBoxOpen == 1 && room0.m_listFragile.Count == 0, 5f);
        Assert.Null(room0.m_goBoxSpr);

        // The story zone pauses the raid on this client until the story ends.
        GameObject goJoystick = RaidBattleHost.battle.GetComponentInChildren<RaidUIBattle>().m_goJoystick;
        int iTouch = Input.beginTouch(goJoystick, goJoystick.transform.position);
        Engine.step();
        Input.moveTouch(iTouch, (Vector2)goJoystick.transform.position + new Vector2(40, 0));
        for (int i = 0; i < 120 && Engine.find("UIStory") == null; i++) Engine.step();
        Input.endTouch(iTouch);
        Assert.Equal(506, GameHost.find("UIStory").GetComponent<UIStory>().m_iStoryId);
        Assert.True(RaidBattleHost.gameBattle.m_bPause);

        // Past the door the room locks behind the player; the boss's bar shows.
        Assert.True(RaidBattleHost.walkTo(10, 3));
        Assert.False(RaidBattleHost.gameBattle.m_bPause);
        Assert.True(door.m_bLock);
        Assert.NotNull(door.m_goDoorSpr);
        Assert.True(RaidBattleHost.battle.GetComponent<RaidMonsterMap>().m_goBossSpr.GetComponent<WorldMonster>().m_baseMonsterData.m_bBoss);
        Assert.True(RaidBattleHost.battle.GetComponentInChildren<RaidUIBattle>().m_goBossHp.activeSelf);
        noScriptErrors();
    }
}
