/*
 * Holds one monster's stats, its AI state as XML nodes plus a current action, and its buff lists.
 * rebaseStatus reloads the stat and multiplier fields from another instance. It keeps identity,
 * current HP, and AI and buff state unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class MonsterData
{
    public int m_iId;
    public int m_iLv;
	public int m_iSprId;
    public string m_strName;
    public float m_fHp;
    public float m_fMaxHp;
    public float m_fCri;
    public float m_fCriDmg = 1.0f;
    public float m_fAtk;
    public float m_fDef;
    public float m_fAts;
    public float m_fAdf;
    public float m_fSpd;
    public float m_fAtkDis;
    public float m_fAtkSpd;
    public float m_fFireEle;
    public float m_fWaterEle;
    public float m_fWindEle;
    public float m_fEarthEle;
    public float m_fAgi;
    public float m_fHit;
    public float m_fExp;

    public float m_fViewAngle;
    public float m_fViewDis;
    public MonsterData m_curData = null;
    public bool m_bBoss = false;
    public bool m_bSBoss = false;

    public enum SkillState
    {
        None = 0,
        Release = 1
    }

    public float m_fEleDmgMultiply = 1.0f;
    public float m_fAtkDmgMultiply = 1.0f;
    public float m_fAtsDmgMultiply = 1.0f;
    public float m_fTakeDmgMultiply = 1.0f;
    public float m_fDmgMultiply = 1.0f;
    public float m_fPush = 50.0f;
    public float m_fPushDis = 30.0f;

    /// <summary>
    /// Sets the five multipliers and m_fCriDmg to 1.0 again, the same values as their initializers;
    /// m_fPush and m_fPushDis keep only their initial 50 and 30.
    /// </summary>
    public MonsterData() {
        m_fEleDmgMultiply = 1.0f;
        m_fAtkDmgMultiply = 1.0f;
        m_fAtsDmgMultiply = 1.0f;
        m_fDmgMultiply = 1.0f;
        m_fTakeDmgMultiply = 1.0f;
        m_fCriDmg = 1.0f;
    }

    /// <summary>
    /// My AI_Related data
    /// </summary>
    public int m_iCurAction;
    public int m_iCurSubAction;
    public XmlNode m_xmlStateNode;
    public SkillState m_skillState;
    public Dictionary<int, XmlNode> m_dictSkill = new Dictionary<int, XmlNode>();
    public List<XmlNode> m_listState = new List<XmlNode>();

    /// <summary>
    /// My Buff Data
    /// </summary>
    public List<BuffData> m_listBuff = new List<BuffData>();
    /// <summary>
    /// Keys are BuffData instances, so lookups depend on BuffData's equality.
    /// </summary>
    public Dictionary<BuffData, GameObject> m_dictBuff = new Dictionary<BuffData, GameObject>();
    public XmlNode m_xmlAction;

    /// <summary>
    /// Copies only float fields, so later changes to baseData do not reach this instance. m_fHp is
    /// not copied, so it is not brought within the new m_fMaxHp. m_fExp, m_fPush, m_fPushDis, the
    /// id, level, sprite, name and boss flags stay as they were. baseData must not be null.
    /// </summary>
    public void rebaseStatus(MonsterData baseData) {
        m_fMaxHp = baseData.m_fMaxHp;
        m_fAtk = baseData.m_fAtk;
        m_fDef = baseData.m_fDef;
        m_fAts = baseData.m_fAts;
        m_fAdf = baseData.m_fAdf;
        m_fSpd = baseData.m_fSpd;
        m_fAtkDis = baseData.m_fAtkDis;
        m_fAtkSpd = baseData.m_fAtkSpd;
        m_fFireEle = baseData.m_fFireEle;
        m_fWaterEle = baseData.m_fWaterEle;
        m_fWindEle = baseData.m_fWindEle;
        m_fEarthEle = baseData.m_fEarthEle;
        m_fAgi = baseData.m_fAgi;
        m_fHit = baseData.m_fHit;

        m_fViewAngle = baseData.m_fViewAngle;
        m_fViewDis = baseData.m_fViewDis;

        m_fCri = baseData.m_fCri;
        m_fCriDmg = baseData.m_fCriDmg;
        m_fEleDmgMultiply = baseData.m_fEleDmgMultiply;
        m_fAtkDmgMultiply = baseData.m_fAtkDmgMultiply;
        m_fAtsDmgMultiply = baseData.m_fAtsDmgMultiply;
        m_fTakeDmgMultiply = baseData.m_fTakeDmgMultiply;
        m_fDmgMultiply = baseData.m_fDmgMultiply;
    }
}
