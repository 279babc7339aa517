using System;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The action and skill kinds of the monster and skill tables, met in a battle as Player plays it.
/// </summary>
public class SkillTests : ScriptLogTest
{
    static WorldMonster monster(int iBaseId)
    {
        return BattleHost.battle.GetComponent<MonsterMap>().m_listMonster.Select(go => go.GetComponent<WorldMonster>())
            .First(m => m.m_baseMonsterData.m_iId == iBaseId);
    }

    static string action(WorldMonster m) { XmlNode x = m.m_baseMonsterData.m_curData.m_xmlAction; return x == null ? "" : x.Attributes["type"].Value; }

    /// <summary>Keeps the player beside the monster (in its sight) and alive, and the monster at that share of its HP, until the condition holds.</summary>
    static void chase(WorldMonster m, float fHp, Func<bool> cond)
    {
        for (int i = 0; i < 20 && !cond(); i++)
        {
            BattleHost.curTeam.m_fHp = BattleHost.curTeam.m_fMaxHp;
            m.m_baseMonsterData.m_curData.m_fHp = m.m_baseMonsterData.m_fHp * fHp;
            BattleHost.walkTo(BattleHost.cellOf(m.gameObject).x - 1, BattleHost.cellOf(m.gameObject).y, 1f, cond);
            BattleHost.runFor(cond, 0.5f);
        }
        Assert.True(cond(), "monster action " + m.m_baseMonsterData.m_curData.m_xmlAction.Attributes["id"].Value);
    }

    // ---------------- monster actions ----------------

    [Fact]
    public void AThrowersStonesAndAGoblinsPoisonSkillHurtThePlayerAndTheBuffLosesTheNoHarmGoal()
    {
        BattleHost.startStage(2);
        // The monsters are made tough, so the thrower and the goblins stay to hit.
        foreach (GameObject go in BattleHost.battle.GetComponent<MonsterMap>().m_listMonster) go.GetComponent<WorldMonster>().m_baseMonsterData.m_curData.m_fHp = 100000;
        Vector2 vGoblin = BattleHost.cellOf(monster(2).gameObject);
        BattleHost.walkTo(vGoblin.x - 1.5f, vGoblin.y, 10f);
        WorldMonster thrower = monster(4);
        float fHp = BattleHost.curTeam.m_fHp;
        BattleHost.run(() => Engine.find("MBulletCollider") != null, 10f);
        BattleHost.run(() => BattleHost.worldPlayer.m_goAttackMonsterSpr == thrower.gameObject && BattleHost.curTeam.m_fHp < fHp, 10f);

        BattleHost.run(() => BattleHost.curTeam.m_listBuff.Any(b => b.m_iBuffId == 4) && AccData.getInstance().m_bHarmBuff, 20f);
        XmlNode xmlRule = XMLManager.getInstance().getElementById(XMLManager.getInstance().getElementById(AccData.getInstance().m_xmlStage, "rule"), "1");
        Assert.False(BattleHost.gameBattle.isBattleRule(xmlRule));
        Assert.NotEmpty(BattleHost.battle.GetComponentInChildren<UIBattle>().m_goBuffContain.GetComponentsInChildren<WorldBuffIcon>());
        BattleHost.run(() => BattleHost.curTeam.m_dictBuff.Count > 0, 2f);
        noScriptErrors();
    }

    [Fact]
    public void TheGoblinKingCirclesUntilHitAndTurnsToItsSecondPatternBelowHalfHp()
    {
        BattleHost.startStage(4);
        BattleHost.walkTo(12, 3.5f);
        WorldMonster king = monster(3);
        Func<int, int, bool> actionIn = (iFrom, iTo) =>
        {
            XmlNode x = king.m_baseMonsterData.m_curData.m_xmlAction;
            int iId = x == null ? -1 : int.Parse(x.Attributes["id"].Value);
            return iId >= iFrom && iId <= iTo;
        };
        // Over half its HP it chases, swings and dashes, circles until hit, then strikes back.
        chase(king, 1f, () => actionIn(12, 12));
        chase(king, 1f, () => actionIn(14, 14));
        chase(king, 1f, () => actionIn(2, 4));
        chase(king, 0.4f, () => actionIn(6, 10));
        Assert.False(actionIn(2, 4));
        noScriptErrors();
    }

    // ---------------- player skills ----------------

    /// <summary>
    /// A new account with skill 6 worn as its active and 13 as its passive (as the skill draw and
    /// the bag page leave them on the server), in stage 1-1-1 beside the slimes, which are made
    /// tough, while the player's own attacks are held off.
    /// </summary>
    static WorldMonster[] enterWithSkills()
    {
        BattleHost.signUp();
        int[] arrSlot = BattleHost.account.m_dictTeam[1][0];
        arrSlot[6] = BattleHost.account.addBagItem(ItemRecord.create("SKILL", 6)).m_iBagId;
        arrSlot[7] = BattleHost.account.addBagItem(ItemRecord.create("SKILL", 13)).m_iBagId;
        BattleHost.refreshMainPage();
        BattleHost.openStagePage();
        BattleHost.enterStage(1);
        BattleHost.worldPlayer.m_baseTeamData.m_fAtkSpd = 0.001f;
        BattleHost.walkTo(11, 3.5f);
        WorldMonster[] arrMonster = BattleHost.battle.GetComponent<MonsterMap>().m_listMonster.Select(go => go.GetComponent<WorldMonster>()).ToArray();
        foreach (WorldMonster m in arrMonster) m.m_baseMonsterData.m_fHp = m.m_baseMonsterData.m_curData.m_fHp = 100000;
        BattleHost.run(() => BattleHost.worldPlayer.m_goTargetMonsterSpr != null, 5f);
        return arrMonster;
    }

    [Fact]
    public void EachActiveKindCostsSpAndHurtsTheMonstersAndTheMovingOnesMoveThePlayer()
    {
        WorldMonster[] arrMonster = enterWithSkills();
        Assert.Equal(6, ((SkillData)BattleHost.curTeam.m_activeData.m_itemData).m_iSkillId);
        BattleHost.curTeam.m_listPassiveSkill.Clear();
        for (int iId = 6; iId <= 12; iId++)
        {
            if (iId > 6) BattleHost.curTeam.m_activeData.m_itemData = SkillManager.getInstance().getSkillDataById(iId, 1);
            BattleHost.run(() => BattleHost.curTeam.m_skillState == TeamData.SkillState.None, 5f);
            BattleHost.walkTo(BattleHost.cellOf(arrMonster[0].gameObject).x - 1.5f, BattleHost.cellOf(arrMonster[0].gameObject).y, 2f);
            float fHp = arrMonster.Sum(m => m.m_baseMonsterData.m_curData.m_fHp);
            Vector2 vCell = BattleHost.playerCell;
            BattleHost.curTeam.m_fSp = 100;
            BattleHost.worldPlayer.m_fSpElapseTime = 0;
            BattleHost.curTeam.m_fCDRemainTime = 0;
            GameHost.tap("UIBattle");
            Assert.Equal(80, BattleHost.curTeam.m_fSp);
            Assert.True(BattleHost.runFor(() => arrMonster.Sum(m => m.m_baseMonsterData.m_curData.m_fHp) < fHp, 5f), "skill " + iId);
            if (iId >= 9 && iId <= 11) Assert.True(BattleHost.runFor(() => (BattleHost.playerCell - vCell).magnitude > 0.5f, 2f), "skill " + iId + " moves");
        }
        noScriptErrors();
    }

    [Fact]
    public void EachPassiveTriggerFiresItsEffect()
    {
        WorldMonster[] arrMonster = enterWithSkills();
        TeamData baseTeam = BattleHost.worldPlayer.m_baseTeamData;
        TeamData curTeam = BattleHost.curTeam;
        Func<int, bool> only = iId => { curTeam.m_listPassiveSkill.Clear(); curTeam.m_listPassiveSkill.Add(SkillManager.getInstance().getSkillDataById(iId, 1)); Engine.step(); return true; };
        // TARGET, RECOVER_AP: 5 SP a second on top of the 10 every 2 s.
        Assert.Equal(13, curTeam.m_listPassiveSkill[0].m_iSkillId);
        curTeam.m_fSp = 0;
        BattleHost.worldPlayer.m_fSpElapseTime = 0;
        BattleHost.runFor(() => false, 1.1f);
        Assert.Equal(5, curTeam.m_fSp);
        // HP_LESS, P_TRANSFORM: half the base def goes onto atk.
        only(15);
        curTeam.m_fHp = curTeam.m_fMaxHp * 0.4f;
        Engine.step();
        Assert.Equal(baseTeam.m_fAtk + baseTeam.m_fDef / 2, curTeam.m_fAtk, 3);
        // LOSS_HP, P_STATUS: 5% def for each 10% lost.
        only(16);
        curTeam.m_fHp = curTeam.m_fMaxHp * 0.65f;
        Engine.step();
        Assert.Equal(baseTeam.m_fDef * 1.15f, curTeam.m_fDef, 3);
        // EACH_RANGE, P_STATUS: 5% atk for each monster near.
        only(18);
        Assert.True(curTeam.m_fAtk > baseTeam.m_fAtk);
        // ALL_RANGE, REFLECT: a monster near is hit though the player does not attack.
        only(17);
        float fHp = arrMonster.Sum(m => m.m_baseMonsterData.m_curData.m_fHp);
        BattleHost.run(() => arrMonster.Sum(m => m.m_baseMonsterData.m_curData.m_fHp) < fHp, 3f);
        // START, P_BUFF: once, the atk buff.
        only(14);
        BattleHost.run(() => curTeam.m_listBuff.Count(b => b.m_iBuffId == 5) == 1, 1f);
        BattleHost.runFor(() => false, 0.5f);
        Assert.Equal(1, curTeam.m_listBuff.Count(b => b.m_iBuffId == 5));
        noScriptErrors();
    }

    [Fact]
    public void APlayerWhosePrefixDazedAMonsterStillWalks()
    {
        // The starter weapon with prefix 5: a monster that hits the player is dazed one time in five.
        // The player's own attacks are held off, and the slimes made tough.
        BattleHost.signUp();
        BattleHost.account.bagItem(1).m_item.m_strPrefix = "5";
        BattleHost.refreshMainPage();
        BattleHost.openStagePage();
        BattleHost.enterStage(1);
        BattleHost.worldPlayer.m_baseTeamData.m_fAtkSpd = 0.001f;
        WorldMonster[] arrMonster = BattleHost.battle.GetComponent<MonsterMap>().m_listMonster.Select(go => go.GetComponent<WorldMonster>()).ToArray();
        foreach (WorldMonster m in arrMonster) m.m_baseMonsterData.m_fHp = m.m_baseMonsterData.m_curData.m_fHp = 100000;
        BattleHost.walkTo(11, 3.5f, 10f, () => arrMonster.Any(m => m.m_bDaze));
        BattleHost.run(() => { BattleHost.curTeam.m_fHp = BattleHost.curTeam.m_fMaxHp; return arrMonster.Any(m => m.m_bDaze); }, 30f);
        WorldMonster dazed = arrMonster.First(m => m.m_bDaze);
        Vector2 vCell = BattleHost.playerCell;
        BattleHost.walkTo(1, 3.5f, 0.5f, () => !dazed.m_bDaze);
        Assert.True((BattleHost.playerCell - vCell).magnitude > 0.5f);
        noScriptErrors();
    }
}
