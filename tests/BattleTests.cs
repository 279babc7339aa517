/*
 * Drives stage select, stage entry, support buffs, the battle itself and its endings through the
 * game's scene objects and the GameServer. Each test first sets up an account through BattleHost,
 * often changing its fields directly. It then taps, drags or walks through the GameHost, Engine
 * and BattleHost helpers, and checks both BattleHost.account and the client-side AccData
 * singleton. Order inside a test matters: taps act on pages that earlier steps opened, and
 * runUntil or run waits let frame-driven animations and server replies settle before asserting.
 * Almost every test ends with noScriptErrors from ScriptLogTest.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Stage select, the dungeon battle and its ends, played through the game's own code beside the
/// server stand-in. Every test also checks that no script threw on the way.
/// </summary>
public class BattleTests : ScriptLogTest
{
    /// <summary>
    /// Treats an object as greyed when the red channel of its first child SpriteRenderer's material
    /// colour is below 1, so an untinted white sprite reads as not grey. An object with no
    /// SpriteRenderer child makes this throw a NullReferenceException.
    /// </summary>
    static bool isGrey(GameObject go) { return go.GetComponentInChildren<SpriteRenderer>().material.color.r < 1f; }

    // ---------------- stage select ----------------

    [Fact]
    public void StageSelectOpensUnlockedStagesGreysLockedOnesAndShowsGoalsAndRewards()
    {
        BattleHost.signUp();
        // Unlocks 1-1-2 with its first and third goals met, which later shows stars 1 and 3 but
        // not star 2 on stage button 2. An all-false entry for 1-2-1 is enough to open the second
        // section button.
        BattleHost.account.m_dictLocation["1-1-2"] = new[] { true, false, true };
        BattleHost.account.m_dictLocation["1-2-1"] = new bool[3];
        BattleHost.openStagePage();

        // The page opens on the last open section; locked sections are greyed.
        SectionSelectBtn[] arrSection = GameHost.find("StagePage").GetComponentsInChildren<SectionSelectBtn>();
        // Section buttons come back in hierarchy order, and the third stays locked because no
        // location key reaches it.
        Assert.Equal(new[] { true, true, false }, arrSection.Select(b => b.m_bOpen));
        Assert.True(isGrey(arrSection[2].gameObject) && !isGrey(arrSection[1].gameObject));
        Assert.Equal("古老遺跡", GameHost.find("Stage/StageBtn1").GetComponent<StageBtn>().m_goNameText.GetComponent<TextMesh>().text);
        Assert.False(GameHost.find("Stage/StageBtn2").GetComponent<StageBtn>().m_bOpen);
        // The section strip dragged one button right settles on the first section.
        Engine.press(arrSection[1].gameObject, new Vector2(140, 0), 0.2f);
        GameHost.runUntil(() => GameHost.find("Stage/StageBtn1").GetComponent<StageBtn>().m_iSectionId == 1);

        StageBtn stage1 = GameHost.find("Stage/StageBtn1").GetComponent<StageBtn>();
        StageBtn stage2 = GameHost.find("Stage/StageBtn2").GetComponent<StageBtn>();
        StageBtn stage3 = GameHost.find("Stage/StageBtn3").GetComponent<StageBtn>();
        // Only 1-1-2 was unlocked beyond the first stage, so stage 3 is closed and drawn grey.
        // Stage 2's stars mirror the true, false, true array set above.
        Assert.True(stage1.m_bOpen && stage2.m_bOpen && !stage3.m_bOpen);
        Assert.True(isGrey(stage3.gameObject) && !isGrey(stage2.gameObject));
        Assert.True(stage2.m_goStar1.activeSelf && !stage2.m_goStar2.activeSelf && stage2.m_goStar3.activeSelf);
        Assert.Equal("擊敗所有敵人", stage2.m_goRuleText.GetComponent<TextMesh>().text);

        // Tapping a locked stage must not start anything, so the account's battle is still null
        // after 30 frames.
        GameHost.tap("Stage/StageBtn3");
        Engine.run(30);
        Assert.Null(BattleHost.account.m_battle);

        // The flip button turns the stage cards to their back, which carries the second and third
        // goal texts. The second tap turns them back so the reward button on the front can be hit.
        GameHost.tap("StagePage/m_goFlipBtn");
        Assert.True(stage2.m_goBack.activeSelf && !stage2.m_goFront.activeSelf);
        Assert.Equal("不受異常狀態影響", stage2.m_goRuleText2.GetComponent<TextMesh>().text);
        Assert.Equal("240秒內通關", stage2.m_goRuleText3.GetComponent<TextMesh>().text);
        GameHost.tap("StagePage/m_goFlipBtn");
        Engine.tap(stage2.m_goRewardBtn);
        GameHost.runUntil(() => Engine.find("UIStageReward") != null);
        // Stage 2 lists three reward items, and tapping the popup root closes it.
        Assert.Equal(3, GameHost.find("UIStageReward/m_goContain").GetComponentsInChildren<BagItemBtn>().Length);
        GameHost.tap("UIStageReward");

        // With these locations only chapter 1 is open and the second chapter button is greyed.
        // Choosing chapter 1 returns to the stage page, confirmed by waiting for both the page and
        // its first stage button.
        GameHost.tap("StagePage/m_goChapterBtn");
        GameHost.runUntil(() => Engine.find("ChapterPage") != null && Engine.find("ChapterBtn") != null);
        ChapterBtn[] arrChapter = GameHost.find("ChapterPage").GetComponentsInChildren<ChapterBtn>();
        Assert.Equal(6, arrChapter.Length);
        Assert.True(arrChapter[0].m_bOpen && !arrChapter[1].m_bOpen && isGrey(arrChapter[1].gameObject));
        Engine.tap(arrChapter[0].gameObject);
        GameHost.runUntil(() => Engine.find("StagePage") != null && Engine.find("Stage/StageBtn1") != null);
        noScriptErrors();
    }

    // ---------------- entering a stage ----------------

    [Fact]
    public void TooLittleEnergyOffersEnergyAndTheBattleDoesNotStart()
    {
        BattleHost.signUp();
        // Energy is emptied and the main page refreshed so the client sees the new value before
        // the stage page opens. Tapping a stage then raises the low-energy confirmation instead of
        // a battle.
        BattleHost.account.m_iEnergy = 0;
        BattleHost.refreshMainPage();
        BattleHost.openStagePage();

        GameHost.tap("Stage/StageBtn1");
        Assert.StartsWith("行動力不足", GameHost.text("UIConfirm/m_goMsgText"));
        GameHost.tap("UIConfirm/CancelBtn");
        Engine.run(30);
        // After cancelling, both the account's battle record and the scene's battle object must
        // still be absent.
        Assert.Null(BattleHost.account.m_battle);
        Assert.Null(BattleHost.battle);
        noScriptErrors();
    }

    [Fact]
    public void FullBagOffersBagSlotsAndTheBattleDoesNotStart()
    {
        BattleHost.signUp();
        // With a bag size of 1 the entry is refused with the bag-space confirmation.
        BattleHost.account.m_iBagSize = 1;
        BattleHost.refreshMainPage();
        BattleHost.openStagePage();

        GameHost.tap("Stage/StageBtn1");
        Assert.StartsWith("背包空間不足", GameHost.text("UIConfirm/m_goMsgText"));
        GameHost.tap("UIConfirm/CancelBtn");
        Engine.run(30);
        Assert.Null(BattleHost.account.m_battle);
        // Energy must still read 30, so a refused entry charged nothing.
        Assert.Equal(30, BattleHost.account.m_iEnergy);
        noScriptErrors();
    }

    [Fact]
    public void AnEventBattleOpensInItsWindowAndRecordsItsGoals()
    {
        // Works on the server calls directly, with no scene, so only the account record is
        // checked.
        GameServer server = GameHost.server;
        BattleHost.signUp();
        Account acc = BattleHost.account;
        DateTime dtNow = server.now;
        // Event 1 is open on Saturdays and Sundays.
        server.m_clockOffset = TimeSpan.FromDays((6 - (int)dtNow.DayOfWeek + 7) % 7 + 3);
        Assert.True(server.call("Battle.initBattle", BattleHost.request("type", "EVENT", "event_id", 1)).optBoolean("is_fail"));
        // Without the extra 3 days the offset lands exactly on Saturday, inside the event window,
        // so initBattle answers is_battle.
        server.m_clockOffset = TimeSpan.FromDays((6 - (int)dtNow.DayOfWeek + 7) % 7);
        Assert.True(server.call("Battle.initBattle", BattleHost.request("type", "EVENT", "event_id", 1)).optBoolean("is_battle"));
        Assert.Equal(1, server.call("Battle.getBattleData", BattleHost.request("type", "EVENT")).optInt("event_id"));
        // Ending with goals 1 and 3 cleared stores them under event id 1 in m_dictEventRule. The
        // location map still holds only 1-1-1, so an event clear unlocks no stage.
        server.call("Battle.endBattle", BattleHost.request("type", "EVENT", "drop_id", new JSONArray(), "drop_money", 0, "is_clear1", 1, "is_clear2", 0, "is_clear3", 1));
        Assert.Equal(new[] { true, false, true }, acc.m_dictEventRule[1]);
        Assert.Equal(new[] { "1-1-1" }, acc.m_dictLocation.Keys);
    }

    // ---------------- support buffs ----------------

    [Fact]
    public void SupportBuffsAreDrawnInOrderTheFirstFreeBeforeTheBattle()
    {
        BattleHost.signUp();
        // Unlocking 1-1-2 lets stage 2 be entered. The wait then outlasts any teaching or loading
        // overlay until the free first support has been drawn.
        BattleHost.account.m_dictLocation["1-1-2"] = new bool[3];
        BattleHost.openStagePage();
        GameHost.tap("Stage/StageBtn2");
        GameHost.runUntil(() => Engine.find("UIBattleBuff") != null);
        BattleHost.run(() => Engine.find("UITeach") == null && Engine.find("UILoading") == null && AccData.getInstance().m_listSupportData.Count == 1, 10f);
        Account acc = BattleHost.account;
        // The server offers five buffs. The first drawn support matches the first buff in that
        // list, and money is still 5000 because that draw cost nothing.
        Assert.Equal(5, acc.m_battle.m_listBuff.Count);
        Assert.Equal(5000, acc.m_iMoney);
        Assert.Equal(acc.m_battle.m_listBuff[0], AccData.getInstance().m_listSupportData[0].m_iBuffId);

        // Tapping item button 3 adds nothing, since the count stays 1 after 30 frames. Button 2,
        // the next in order, is drawn and charged BUFF_PRICE.
        GameHost.tap("UIBattleBuff/m_goItemBtn3");
        Engine.run(30);
        Assert.Equal(1, AccData.getInstance().m_listSupportData.Count);
        GameHost.tap("UIBattleBuff/m_goItemBtn2");
        GameHost.runUntil(() => AccData.getInstance().m_listSupportData.Count == 2);
        Assert.Equal(5000 - GameServer.BUFF_PRICE, acc.m_iMoney);
        // Server and client money must agree, and the SUPPORT counter counts both draws, the free
        // one included.
        Assert.Equal(acc.m_iMoney, AccData.getInstance().m_iMoney);
        Assert.Equal(2, acc.m_dictDone["SUPPORT"]);

        GameHost.tap("UIBattleBuff/m_goEnterBtn");
        BattleHost.waitBattle();
        // Entering closes the buff window and starts the battle unpaused, with one buff icon for
        // each support drawn.
        Assert.False(BattleHost.gameBattle.m_bPause);
        Assert.Equal(2, BattleHost.battle.GetComponentInChildren<UIBattle>().m_goBuffContain.GetComponentsInChildren<WorldBuffIcon>().Length);
        noScriptErrors();
    }

    // ---------------- the battle ----------------

    [Fact]
    public void JoystickWalksThePlayerAndWallsStopIt()
    {
        BattleHost.startStage(1);
        // Stage 1 places the player at cell (2, 3). Here walkTo returns true when the target cell
        // is reached and false when a wall holds the player back until the time runs out.
        Assert.Equal(new Vector2(2, 3), BattleHost.playerCell);
        Assert.True(BattleHost.walkTo(5, 3));
        Assert.Equal(BattleHost.gameMap.m_listRoom[0], BattleHost.worldPlayer.m_roomData);
        // The top wall fills row 0, so the player stops a radius below it.
        Assert.False(BattleHost.walkTo(5, -2, 2f));
        // The 0.9 to 1.1 ranges allow for where the collider settles against the wall. x stays at
        // 5 because the push was straight up.
        Assert.InRange(BattleHost.playerCell.y, 0.9f, 1.1f);
        Assert.InRange(BattleHost.playerCell.x, 4.9f, 5.1f);
        // Through the opening into the next room.
        Assert.True(BattleHost.walkTo(6, 3.5f));
        Assert.True(BattleHost.walkTo(9, 3.5f));
        Assert.Equal(BattleHost.gameMap.m_listRoom[1], BattleHost.worldPlayer.m_roomData);
        Assert.Contains(BattleHost.gameMap.m_listRoom[1], BattleHost.gameMap.m_listVisitedRoom);
        noScriptErrors();
    }

    [Fact]
    public void NormalAttacksHitMonstersByThemselvesAndATapCastsTheSkill()
    {
        BattleHost.startStage(1);
        // x 11 brings the player near the monsters. The two waits need first a chosen target, then
        // a drop in the monsters' summed HP, with no input given, so the attacks are automatic.
        BattleHost.walkTo(11, 3.5f);
        WorldMonster[] arrMonster = BattleHost.battle.GetComponent<MonsterMap>().m_listMonster.Select(go => go.GetComponent<WorldMonster>()).ToArray();
        float fHp = arrMonster.Sum(m => m.m_baseMonsterData.m_curData.m_fHp);
        BattleHost.run(() => BattleHost.worldPlayer.m_goTargetMonsterSpr != null, 5f);
        BattleHost.run(() => arrMonster.Sum(m => m.m_baseMonsterData.m_curData.m_fHp) < fHp, 3f);

        // Full SP and no cooldown make the skill castable. A tap on the battle UI spends 10 SP,
        // from 100 to 90, and starts the cooldown. The find call only requires the skill's effect
        // collider to exist.
        BattleHost.curTeam.m_fSp = 100;
        BattleHost.curTeam.m_fCDRemainTime = 0;
        GameHost.tap("UIBattle");
        Assert.Equal(90, BattleHost.curTeam.m_fSp);
        Assert.True(BattleHost.curTeam.m_fCDRemainTime > 0);
        GameHost.find("PEffectCollider");
        noScriptErrors();
    }

    [Fact]
    public void AReserveCharacterSwapsIn()
    {
        BattleHost.signUp();
        // Setting m_arrChar[1] to 1 gives the team a second member, shown on char button 2 with id
        // 2, and no third button exists.
        BattleHost.account.m_arrChar[1] = 1;
        BattleHost.refreshMainPage();
        BattleHost.openStagePage();
        BattleHost.enterStage(1);
        Assert.Equal(1, AccData.getInstance().m_iCharId);
        Assert.Equal(2, GameHost.find("UIBattle/m_goSelectChar/m_goCharBtn2").GetComponent<UIBattleCharBtn>().m_iCharId);
        Assert.Null(Engine.find("m_goCharBtn3"));

        // A swap exchanges ids: the player becomes character 2 and the same button now offers
        // character 1. The second stat label changes to this character's text.
        GameHost.tap("UIBattle/m_goSelectChar/m_goCharBtn2");
        BattleHost.run(() => AccData.getInstance().m_iCharId == 2, 2f);
        Assert.Equal(2, BattleHost.worldPlayer.m_baseTeamData.m_iCharId);
        Assert.Equal("TP:", GameHost.text("UIBattle/m_goStaticText2"));
        Assert.Equal(1, GameHost.find("UIBattle/m_goSelectChar/m_goCharBtn2").GetComponent<UIBattleCharBtn>().m_iCharId);
        noScriptErrors();
    }

    [Fact]
    public void DoorsLockBehindThePlayerAndOpenWhenTheRoomIsCleared()
    {
        BattleHost.startStage(1);
        // Door zone 0 of the second room stays unlocked while the player stands in the opening at
        // x 6. It locks once the player is inside at x 10, creating its collider and sprite.
        DoorZoneData door = BattleHost.gameMap.m_listRoom[1].m_listDoorZone[0];
        BattleHost.walkTo(6, 3.5f);
        Assert.False(door.m_bLock);
        BattleHost.walkTo(10, 3.5f);
        Assert.True(door.m_bLock);
        Assert.NotNull(door.m_goColliderSpr);
        Assert.NotNull(door.m_goDoorSpr);
        // With the door locked, walking back fails and the player stops just inside, at x 8.9 to
        // 9.2.
        Assert.False(BattleHost.walkTo(6, 3.5f, 2f));
        Assert.InRange(BattleHost.playerCell.x, 8.9f, 9.2f);

        // The last monster opens the door: its wall goes at once, the sprite after its animation.
        BattleHost.clearMonsters(13, 3);
        // m_bLock still reads true after the door opens, so passage depends on the collider, not
        // on this flag.
        Assert.Null(door.m_goColliderSpr);
        BattleHost.run(() => door.m_goDoorSpr == null, 2f);
        Assert.True(door.m_bLock);
        noScriptErrors();
    }

    [Fact]
    public void EachTrapKindHurtsThePlayerWalkingIntoItAndThePoisonNailLosesTheNoHarmBuffGoal()
    {
        // In stage 2's first room, x 4 is clear and x 6 is poison floor costing 5% of max HP,
        // rounded down. Example: a max HP of 1234 gives 61.7, which floors to 61.
        BattleHost.startStage(2);
        float fHp = BattleHost.curTeam.m_fHp;
        BattleHost.walkTo(4, 3);
        Assert.Equal(fHp, BattleHost.curTeam.m_fHp);
        BattleHost.walkTo(6, 3);
        BattleHost.run(() => BattleHost.curTeam.m_fHp < fHp, 2f);
        Assert.Equal(Mathf.FloorToInt(BattleHost.curTeam.m_fMaxHp * 0.05f), fHp - BattleHost.curTeam.m_fHp);
        // Rule 1 of the stage is the NO_HARM_BUFF goal, and it holds while no harmful buff has
        // landed.
        System.Xml.XmlNode xmlRule = XMLManager.getInstance().getElementById(XMLManager.getInstance().getElementById(AccData.getInstance().m_xmlStage, "rule"), "1");
        Assert.Equal("NO_HARM_BUFF", xmlRule.Attributes["type"].Value);
        Assert.True(BattleHost.gameBattle.isBattleRule(xmlRule));

        // Down into the trap room: each trap hits where the player stands (its cooldown restarts).
        BattleHost.walkTo(1.5f, 5);
        BattleHost.walkTo(1.5f, 8);
        // Each tuple names a trap type and the cell where its attack reaches the player. The wait
        // needs the trap's attack timer freshly restarted (under 0.1 s) and HP below the value
        // read before the walk, with up to 20 s for slow cycles.
        foreach (var (strType, fX, fY) in new[] { ("NAIL", 2f, 10f), ("SAW", 3f, 13f), ("CANNON", 4f, 12f), ("ROCK", 7f, 12f), ("BLADE", 6f, 10f), ("SHOT", 10f, 10f), ("TREE", 10f, 12f) })
        {
            // Single also asserts that the stage holds exactly one trap of each listed type.
            WorldTrap trap = BattleHost.gameMap.m_listTrap.Select(go => go.GetComponent<WorldTrap>()).Single(t => t.m_strType == strType);
            // Blade and saw traps must carry a GameSprite on their moving part before the hit is
            // awaited.
            if (strType == "BLADE" || strType == "SAW") Assert.NotNull(trap.m_goBladeTrap.GetComponent<GameSprite>());
            fHp = BattleHost.curTeam.m_fHp;
            Assert.True(BattleHost.walkTo(fX, fY));
            BattleHost.run(() => trap.m_fAttackElapseTime < 0.1f && BattleHost.curTeam.m_fHp < fHp, 20f);
        }
        // The nail's poison is a harmful buff.
        Assert.True(AccData.getInstance().m_bHarmBuff);
        // After the poison the client's harmful-buff flag is set and the NO_HARM_BUFF goal is
        // lost.
        Assert.False(BattleHost.gameBattle.isBattleRule(xmlRule));
        noScriptErrors();
    }

    [Fact]
    public void ATweenGivenOnlyADelayWaitsItAsTheCannonTrapTimersNeed()
    {
        // The tween has only a delay of 0.5 s and no movement. 29 frames must not reach its end,
        // while two more must fire the end callback exactly once.
        int iCalls = 0;
        new GameObject("Shell").AddComponent<TweenNode>().setDelay(0.5f).addEndCallback(go => iCalls++);
        Engine.run(29);
        Assert.Equal(0, iCalls);
        Engine.run(2);
        Assert.Equal(1, iCalls);
    }

    [Fact]
    public void DropsAndCardsArePickedUpFromKilledMonsters()
    {
        BattleHost.startStage(1);
        // The first monster to die carries every drop: the money, the map's RECOVER_HP and a card.
        WorldMonster[] arrMonster = BattleHost.battle.GetComponent<MonsterMap>().m_listMonster.Select(go => go.GetComponent<WorldMonster>()).ToArray();
        WorldMonster weak = arrMonster[0], strong = arrMonster[1];
        // The other one stays in the far corner, out of the fight.
        strong.m_baseMonsterData.m_curData.m_fHp = strong.m_baseMonsterData.m_fHp = 100000;
        strong.m_baseMonsterData.m_fViewDis = 0;
        strong.GetComponent<WorldCollider>().m_goColliderSpr.transform.localPosition = new Vector3(16.5f * 64, -5.5f * 64, 0);
        // Both drop lists are merged onto the weak monster, null lists counting as empty. The JSON
        // drop and its id move over too if the weak one had none, so a single kill yields
        // everything.
        weak.m_listDropItem = (weak.m_listDropItem ?? new System.Collections.Generic.List<GameObject>()).Concat(strong.m_listDropItem ?? new System.Collections.Generic.List<GameObject>()).ToList();
        strong.m_listDropItem = null;
        if (weak.m_jDropItem == null) { weak.m_jDropItem = strong.m_jDropItem; weak.m_iDropId = strong.m_iDropId; }
        strong.m_jDropItem = null;
        // The merged money drops must total 100, the amount later expected in m_iBattleGetMoney.
        Assert.Equal(100, weak.m_listDropItem.Select(go => go.GetComponent<WorldDropItem>()).Where(d => d.m_itemType == WorldDropItem.ItemType.Money).Sum(d => d.m_iMoney));
        // HP is cut to 100 so the RECOVER_HP pickup shows as a clear rise.
        BattleHost.curTeam.m_fHp = 100;

        // The first walk stops early if the monster dies. The second follows the monster's cell
        // until within 2 cells or dead, and the run then waits for the kill.
        BattleHost.walkTo(11, 3.5f, 10f, () => weak.m_bDead);
        BattleHost.walkTo(BattleHost.cellOf(weak.gameObject).x, BattleHost.cellOf(weak.gameObject).y, 5f, () => weak.m_bDead || (BattleHost.cellOf(weak.gameObject) - BattleHost.playerCell).magnitude < 2f);
        BattleHost.run(() => weak.m_bDead, 10f);
        Assert.Equal(1, AccData.getInstance().m_iMonsterNum);
        Assert.Equal(1, AccData.getInstance().m_jArrBattleDropId.Count);
        // The card counts in exactly one of the copper, silver or gold tallies, so their sum must
        // be 1.
        BattleHost.run(() => AccData.getInstance().m_iBattleGetMoney == 100 && AccData.getInstance().m_iCopperNum + AccData.getInstance().m_iSilverNum + AccData.getInstance().m_iGoldNum == 1, 5f);
        // The map's drop is a RECOVER_HP of 20%.
        Assert.True(BattleHost.curTeam.m_fHp >= 100 + BattleHost.curTeam.m_fMaxHp * 0.2f - 30);
        noScriptErrors();
    }

    [Fact]
    public void StoryAndQuoteZonesShowOnce()
    {
        BattleHost.startStage(2);
        GameMap gameMap = BattleHost.gameMap;
        int iStories = 0;
        // The walk stops as soon as the quote sprite appears. Walking out and back in must leave a
        // single TextMesh under the floor scene, so the quote is not shown twice.
        BattleHost.walkTo(4, 3, 5f, () => Engine.find("QuoteSpr") != null);
        Assert.Equal("小心地上的毒沼！", GameHost.find("QuoteSpr").GetComponentInChildren<TextMesh>().text);
        BattleHost.walkTo(2, 3);
        BattleHost.walkTo(5, 3.5f);
        Assert.Single(gameMap.m_goFloorScene.GetComponentsInChildren<TextMesh>());

        StoryZoneData story = gameMap.m_lastRoomData.m_listStoryZone[0];
        for (int i = 0; i < 2; i++)
        {
            // The predicate never ends the walk. At each check it resets the count to 0 if the
            // story window is up before m_bShow is set, and adds one whenever the window is
            // present. A final 1 therefore means the window was seen in one check only, with
            // m_bShow already set, across both passes.
            Assert.True(BattleHost.walkTo(12, 3.5f, 8f, () => { if (Engine.find("UIStory") != null && !story.m_bShow) iStories = -1; if (Engine.find("UIStory") != null) iStories++; return false; }));
            Assert.True(story.m_bShow);
            BattleHost.walkTo(10.1f, 3.5f);
        }
        Assert.Equal(504, story.m_iStoryId);
        Assert.Equal(1, iStories);
        noScriptErrors();
    }

    [Fact]
    public void MinimapFollowsAndFullMapPausesTheBattleUntilClosed()
    {
        BattleHost.startStage(1);
        GameObject goMiniMap = GameHost.find("UIBattle/UIMap/m_goContain");
        // The minimap holds exactly two children named MapRoom2(Clone).
        Assert.Equal(2, goMiniMap.transform.Cast<Transform>().Count(t => t.name == "MapRoom2(Clone)"));
        GameObject goExplored = GameHost.find("UIBattle/UIMap2/m_goContain");
        BattleHost.walkTo(9, 3.5f);
        // The explored map gains the second room once the player enters it, two grid columns from
        // the first.
        BattleHost.run(() => goExplored.GetComponentsInChildren<MapRoom>().Length == 2, 1f);
        MapRoom[] arrRoom = goExplored.GetComponentsInChildren<MapRoom>();
        Assert.Equal(2, arrRoom[1].m_iCoordX - arrRoom[0].m_iCoordX);

        // The full map pauses the battle once its state is Ready and lists more than two children.
        // The enter button closes it and unpauses within the same tap.
        GameHost.tap("UIBattle/m_goMapBtn");
        GameHost.runUntil(() => Engine.find("UIFullMap") != null && GameHost.find("UIFullMap").GetComponent<UIFullMap>().m_state == UIFullMap.State.Ready);
        Assert.True(BattleHost.gameBattle.m_bPause);
        Assert.True(GameHost.find("UIFullMap/m_goView/m_goContain").transform.childCount > 2);
        GameHost.tap("UIFullMap/m_goEnterBtn");
        Assert.Null(Engine.find("UIFullMap"));
        Assert.False(BattleHost.gameBattle.m_bPause);
        noScriptErrors();
    }

    [Fact]
    public void MenuPausesResumesAndQuitsWithoutEndingTheBattle()
    {
        BattleHost.startStage(1);
        // The menu shows the stage title and pauses the battle. Battle time must not advance over
        // 60 frames while the menu is open.
        GameHost.tap("UIBattle/m_goBackBtn");
        Assert.Equal("初次冒險", GameHost.text("UIMenu/m_goTitleText"));
        Assert.True(BattleHost.gameBattle.m_bPause);
        float fTime = AccData.getInstance().m_fBattleTime;
        Engine.run(60);
        Assert.Equal(fTime, AccData.getInstance().m_fBattleTime);
        GameHost.tap("UIMenu/m_goContinueBtn");
        Assert.Null(Engine.find("UIMenu"));
        Assert.False(BattleHost.gameBattle.m_bPause);

        GameHost.tap("UIBattle/m_goBackBtn");
        // Quitting after the confirmation returns to the main page and removes the battle object.
        // The account's battle keeps m_bEnd false, so a quit is not counted as an ending.
        GameHost.tap("UIMenu/m_goQuitBtn");
        Assert.Equal("確認要退出關卡？", GameHost.text("UIConfirm/m_goMsgText"));
        GameHost.tap("UIConfirm/EnterBtn");
        GameHost.runUntil(() => BattleHost.mainPageShown());
        Assert.Null(BattleHost.battle);
        Assert.False(BattleHost.account.m_battle.m_bEnd);
        Assert.Equal(1, PlayerPrefs.GetInt("is_teach_battle"));
        noScriptErrors();
    }

    // ---------------- the end of a battle ----------------

    [Fact]
    public void TheBattleIsLostPastItsTimeWithTheBattleTimeSupportsAdded()
    {
        BattleHost.startStage(2);
        // One BATTLE_TIME support adds 30 s. With it counted, 610 s must still be inside the limit
        // and 630 s past it.
        AccData.getInstance().m_listSupportData = new System.Collections.Generic.List<SupportData> { new SupportData { m_iBuffId = 1, m_strType = "BATTLE_TIME", m_fTime = 30 } };
        AccData.getInstance().m_fBattleTime = 610;
        Engine.run(30);
        Assert.Equal(GameBattle.State.Ready, BattleHost.gameBattle.m_state);
        AccData.getInstance().m_fBattleTime = 630;
        GameHost.runUntil(() => Engine.find("LoseEffect") != null);
        noScriptErrors();
    }

    [Fact]
    public void WinShowsRewardsAndExpThenTheNewCharacterAndTheCardDraw()
    {
        BattleHost.startStage(1);
        // Clearing the monsters from cell (13, 3) wins stage 1, and waitWin returns the win
        // screen.
        BattleHost.clearMonsters(13, 3);
        UIWin uiWin = BattleHost.waitWin();
        Account acc = BattleHost.account;
        // Stage 1 gives 20 exp to both the screen and the account, and offers character 2 as the
        // next character.
        Assert.Equal(20, uiWin.m_iExp);
        Assert.Equal(20, acc.m_iTotalExp);
        Assert.Equal(2, uiWin.m_iNextChar);
        Assert.Equal(AccData.getInstance().m_iBattleGetMoney, uiWin.m_iDropMoney);
        Assert.Equal(acc.m_iMoney, AccData.getInstance().m_iMoney);
        Assert.Equal(AccData.getInstance().m_jArrBattleDropId.Count, uiWin.m_jArrItem.Count);
        // Items whose type is outside ItemRecord.BAG_TYPES are added back on the right, so the
        // check reduces to this: bag plus mail equals 2 plus the drops of bag types.
        Assert.Equal(2 + uiWin.m_jArrItem.Count(), acc.bagItemNum + acc.m_listMail.Count + uiWin.m_jArrItem.Count(j => !ItemRecord.BAG_TYPES.Contains(((JSONObject)j).optJSONObject("item").optString("type"))));
        // The first goal of 1-1-1 is met, 1-1-2 is unlocked, the second character slot reads 1 and
        // CLEAR_BATTLE is counted once.
        Assert.True(acc.m_dictLocation["1-1-1"][0]);
        Assert.True(acc.m_dictLocation.ContainsKey("1-1-2"));
        Assert.Equal(1, acc.m_arrChar[1]);
        Assert.Equal(1, acc.m_dictDone["CLEAR_BATTLE"]);
        Assert.Equal("+20", GameHost.text("UIWin/m_goExpText"));
        // A long press on a dropped item shows its detail.
        BagHost.longPress(uiWin.GetComponentsInChildren<BagItemBtn>().First(b => b.m_itemData.m_itemData.m_itemType == ItemData.ItemType.Weap).transform.parent.gameObject);
        GameHost.runUntil(() => Engine.find("UIDetail/m_goInfo") != null);
        GameHost.tap("UIDetail/m_goEnterBtn");

        GameHost.tap("UIWin/m_goEnterBtn");
        // Confirming the win shows the new character's name screen before the card draw.
        Assert.Equal("漣", GameHost.text("UINextChar/m_goNameText"));
        GameHost.tap("UINextChar");
        // The first box opens free.
        BattleHost.waitCardDraw();
        // Bag and money are read after the free first draw, when m_iDrawNum is 1. Tapping box 2 is
        // the second draw and raises it to 2.
        int iBag = acc.bagItemNum + acc.m_listMail.Count, iMoney = acc.m_iMoney;
        Assert.Equal(1, acc.m_battle.m_iDrawNum);
        GameHost.tap("UIBattleDraw/m_goItemBtn2");
        GameHost.runUntil(() => GameHost.find("UIBattleDraw/m_goItemBtn2").GetComponent<BattleDrawItem>().m_goGetIcon.activeSelf);
        Assert.Equal(2, acc.m_battle.m_iDrawNum);
        // The second box costs money and gives its item.
        ItemRecord drawn = acc.m_battle.m_listDraw[1];
        // Money drops by DRAW_PRICE and gains the record's amount when the drawn type is MONEY,
        // reading m_listDraw[1] as box 2's record. Example: 5000 before and a MONEY record of 300
        // give 5300 - DRAW_PRICE.
        Assert.Equal(iMoney - GameServer.DRAW_PRICE + (drawn.m_strType == "MONEY" ? drawn.m_iNum : 0), acc.m_iMoney);
        Assert.Equal(iBag + (drawn.isBagItem ? 1 : 0), acc.bagItemNum + acc.m_listMail.Count);
        GameHost.tap("UIBattleDraw/m_goEnterBtn");
        GameHost.runUntil(() => BattleHost.mainPageShown());
        // Back on the main page no win or rating popup is left, and the client's m_bChar2 flag is
        // set.
        Assert.Null(Engine.find("UIWin"));
        Assert.Null(Engine.find("UIRank"));
        Assert.True(AccData.getInstance().m_bChar2);
        noScriptErrors();
    }

    [Fact]
    public void WinningStage112AsksForARating()
    {
        BattleHost.startStage(2);
        // Stage 2's monsters are cleared from cell (14, 3). Finishing the draw after this win
        // opens the rating popup, and 1-1-3 is unlocked.
        BattleHost.clearMonsters(14, 3);
        BattleHost.waitWin();
        GameHost.tap("UIWin/m_goEnterBtn");
        BattleHost.waitCardDraw();
        GameHost.tap("UIBattleDraw/m_goEnterBtn");
        GameHost.runUntil(() => Engine.find("UIRank") != null);
        Assert.True(BattleHost.account.m_dictLocation.ContainsKey("1-1-3"));
        noScriptErrors();
    }

    [Fact]
    public void ALostBattleRevivesThroughContinueBattle()
    {
        BattleHost.startStage(2);
        Account acc = BattleHost.account;
        // HP 0 kills the player. The lose effect plays and is then replaced by the revive offer,
        // whose money price reads 1000.
        BattleHost.curTeam.m_fHp = 0;
        GameHost.runUntil(() => Engine.find("LoseEffect") != null);
        GameHost.runUntil(() => Engine.find("UIReborn") != null);
        Assert.Null(Engine.find("LoseEffect"));
        Assert.Equal("1000", GameHost.text("UIReborn/m_goRebornBtn2/m_goRebornText"));

        int iPoint = acc.m_iPoint;
        // Button 3 revives for points and takes REBORN_POINT on both sides. The battle returns to
        // Ready with full HP, a living player and no ending.
        GameHost.tap("UIReborn/m_goRebornBtn3");
        GameHost.runUntil(() => Engine.find("UIReborn") == null);
        Assert.Equal(iPoint - GameServer.REBORN_POINT, acc.m_iPoint);
        Assert.Equal(acc.m_iPoint, AccData.getInstance().m_iPoint);
        Assert.Equal(GameBattle.State.Ready, BattleHost.gameBattle.m_state);
        Assert.Equal(BattleHost.curTeam.m_fMaxHp, BattleHost.curTeam.m_fHp);
        Assert.False(BattleHost.worldPlayer.m_bDead);
        Assert.False(acc.m_battle.m_bEnd);

        // Too little money for the second revive leaves the offer open.
        BattleHost.curTeam.m_fHp = 0;
        GameHost.runUntil(() => Engine.find("UIReborn") != null);
        // Money is zeroed after the offer opens, so the money revive fails with a message and the
        // offer stays up.
        acc.m_iMoney = 0;
        GameHost.tap("UIReborn/m_goRebornBtn2");
        Assert.Equal("金錢不足！", GameHost.text("UIFail/m_goMsgText"));
        GameHost.tap("UIFail");
        GameHost.find("UIReborn");
        // A restart fetches the battle again.
        GameObject goOld = BattleHost.battle;
        // Button 1 restarts: the old battle object is destroyed and a new one loaded, with the
        // player back at (2, 3) and full HP.
        GameHost.tap("UIReborn/m_goRebornBtn1");
        GameHost.runUntil(() => goOld == null);
        BattleHost.waitBattle();
        Assert.Equal(new Vector2(2, 3), BattleHost.playerCell);
        Assert.Equal(BattleHost.curTeam.m_fMaxHp, BattleHost.curTeam.m_fHp);
        // ... and the supports are drawn again, the first free.
        Assert.Equal(1, acc.m_battle.m_iBuffNum);
        Assert.Equal(0, acc.m_iMoney);
        noScriptErrors();
    }

    [Fact]
    public void GivingUpThroughTheLoseScreenEndsTheBattleLost()
    {
        BattleHost.startStage(1);
        Account acc = BattleHost.account;
        BattleHost.curTeam.m_fHp = 0;
        GameHost.runUntil(() => Engine.find("UIReborn") != null);
        // The close button asks whether to give up. Cancelling leaves the revive offer in place.
        GameHost.tap("UIReborn/m_goCloseBtn");
        Assert.Equal("確定要放棄這次的冒險嗎？", GameHost.text("UILose/m_goMsgText"));
        GameHost.tap("UILose/m_goCancelBtn");
        Assert.Null(Engine.find("UILose"));
        GameHost.find("UIReborn");

        GameHost.tap("UIReborn/m_goCloseBtn");
        GameHost.tap("UILose/m_goEnterBtn");
        GameHost.runUntil(() => BattleHost.mainPageShown());
        // Confirming the give-up ends the battle lost: 1-1-2 is not unlocked, no exp is given and
        // no win screen shows.
        Assert.True(acc.m_battle.m_bEnd);
        Assert.False(acc.m_battle.m_bWin);
        Assert.False(acc.m_dictLocation.ContainsKey("1-1-2"));
        Assert.Equal(0, acc.m_iTotalExp);
        Assert.Null(Engine.find("UIWin"));
        noScriptErrors();
    }

    // ---------------- the first run ----------------

    [Fact]
    public void ANewAccountPlaysTheTutorialBattleWithItsTeachSteps()
    {
        // signUp(true) sends a new account straight into the tutorial battle: stage 1 of type
        // STAGE, no buff window, teaching step 10 first.
        BattleHost.signUp(true);
        GameHost.runUntil(() => BattleHost.battle != null && Engine.find("UITeach") != null, 15f);
        Assert.Equal("STAGE", AccData.getInstance().m_strBattleType);
        Assert.Equal(1, AccData.getInstance().m_iStageId);
        Assert.Null(Engine.find("UIBattleBuff"));
        Assert.Equal(10, GameHost.find("UITeach").GetComponent<UITeach>().m_iTeachId);

        BattleHost.clearMonsters(13, 3);
        BattleHost.waitWin();
        // Winning stores teach steps 10 through 14 as a comma list in PlayerPrefs. After the win
        // and new character screens, step 15 shows.
        Assert.Equal("10,11,12,13,14", PlayerPrefs.GetString("teach_id"));
        Assert.Equal(1, PlayerPrefs.GetInt("is_teach_battle"));
        GameHost.tap("UIWin/m_goEnterBtn");
        GameHost.tap("UINextChar");
        GameHost.runUntil(() => Engine.find("UITeach") != null);
        Assert.Equal(15, GameHost.find("UITeach").GetComponent<UITeach>().m_iTeachId);
        noScriptErrors();
    }
}
