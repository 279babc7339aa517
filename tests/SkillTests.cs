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
        BattleHost.walkTo(12, 3.5f);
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
        BattleHost.signUp();
        // The king stands in the slimes' places of stage 1-1-1.
        XmlNode xmlKing = XMLManager.getInstance().getElementById("monster", "3").Clone();
        ((XmlElement)xmlKing).SetAttribute("id", "1");
        XmlNode xmlSlime = XMLManager.getInstance().getElementById("monster", "1");
        xmlSlime.ParentNode.ReplaceChild(xmlKing, xmlSlime);
        BattleHost.openStagePage();
        BattleHost.enterStage(1);
        BattleHost.walkTo(11, 3.5f);
        WorldMonster king = monster(1);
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
}
