/*
 * Holds one character's stats, its eight item slots, its buffs and its battle state. calcStatus
 * rebuilds the stats from the character's XML entry plus the equipped items, and totals the cost
 * of all slots. It needs m_iCharId and the slots to be set first. rebaseStatus copies the computed
 * stats and damage multipliers from another TeamData onto this one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class TeamData
{
    public enum AttackState
    {
        None = 0,
        Normal = 1,
        Skill = 2,
    }
    public enum SkillState
    {
        None = 0,
        Cast = 1,
        Release = 2,
        Trap = 3,
        Hit = 4,
    }

    //basic
    public int m_iAccId = 0;
    public int m_iCharId = 0;
    /// <summary>
    /// The six slots from m_weapData to m_ornamentData must hold EquipData items, and the active
    /// and passive slots must hold SkillData items, because calcStatus casts them to those types.
    /// </summary>
    public BagItemData m_weapData = null;
    public BagItemData m_headData = null;
    public BagItemData m_handData = null;
    public BagItemData m_bodyData = null;
    public BagItemData m_legData = null;
    public BagItemData m_ornamentData = null;
    public BagItemData m_activeData = null;
    public BagItemData m_passiveData = null;
    
    public string m_strName = null;
    public float m_fAtk = 0.0f;
    public float m_fDef = 0.0f;
    public float m_fAts = 0.0f;
    public float m_fAdf = 0.0f;
    public float m_fAgi = 0.0f;
    public float m_fSpd = 0.0f;
    public float m_fTp = 0.0f;
    public float m_fRp = 0.0f;
    public float m_fMp = 0.0f;
    public float m_fSp = 0.0f;
    public float m_fHp = 0.0f;

    public float m_fHit = 0.0f;
    public float m_fCri = 0.0f;
    /// <summary>
    /// A multiplier, not a bonus: 1.0 means critical hits deal normal damage.
    /// </summary>
    public float m_fCriDmg = 1.0f;
    public float m_fAtkDis = 0.0f;
    public float m_fAtkSpd = 0.0f;
    /// <summary>
    /// Defaults used when the XML entry has no bullet_speed, bullet_size or bullet_dis attribute.
    /// </summary>
    public float m_fBulletSpd = 640f;
    public float m_fBulletSize = 64f;
    public float m_fBulletDis = 2000f;

    public float m_fFireEle = 0.0f;
    public float m_fWaterEle = 0.0f;
    public float m_fWindEle = 0.0f;
    public float m_fEarthEle = 0.0f;

    public float m_fViewDis = 0.0f;

    public float m_fMaxHp = 0.0f;
    public float m_fMaxMp = 0.0f;
    public float m_fMaxSp = 0.0f;
    public float m_fMaxTp = 0.0f;
    public float m_fMaxRp = 0.0f;

    public int m_iCost = 0;
    public float m_fCD = 0.0f;

    public float m_fCDRemainTime = 0.0f;
    public float m_fTotalCDTime = 0.0f;

    public bool m_bCri = false;

    //battle
    public SkillState m_skillState = SkillState.None;
    public AttackState m_attackState = AttackState.None;

    public TeamData m_curData = null;

    public List<SkillData> m_listPassiveSkill = new List<SkillData>();
    public List<BuffData> m_listBuff = new List<BuffData>();
    public Dictionary<BuffData, GameObject> m_dictBuff = new Dictionary<BuffData, GameObject>();

    public float m_fEleDmgMultiply = 1.0f;
    public float m_fAtkDmgMultiply = 1.0f;
    public float m_fAtsDmgMultiply = 1.0f;
    public float m_fDmgMultiply = 1.0f;
    public float m_fTakeDmgMultiply = 1.0f;

    public float m_fPush = 50.0f;
    public float m_fPushDis = 30.0f;

    /// <summary>
    /// Repeats the field initializers, so a new instance starts with every multiplier at 1.
    /// </summary>
    public TeamData()
    {
        m_fEleDmgMultiply = 1.0f;
        m_fAtkDmgMultiply = 1.0f;
        m_fAtsDmgMultiply = 1.0f;
        m_fDmgMultiply = 1.0f;
        m_fTakeDmgMultiply = 1.0f;

        m_fCriDmg = 1.0f;
    }

    public void calcStatus()
    {
        // The attributes read unconditionally below must exist, because reading Value from a
        // missing attribute throws.
        XmlNode node = XMLManager.getInstance().getElementById("char", m_iCharId.ToString());
        m_strName = node.Attributes["name"].Value;
        float fHp = float.Parse(node.Attributes["hp"].Value);
        float fAtk = float.Parse(node.Attributes["atk"].Value);
        float fAts = float.Parse(node.Attributes["ats"].Value);
        float fSpd = float.Parse(node.Attributes["spd"].Value);
        float fAdf = float.Parse(node.Attributes["adf"].Value);
        float fAgi = float.Parse(node.Attributes["agi"].Value);
        float fTp = float.Parse(node.Attributes["tp"].Value);
        float fRp = float.Parse(node.Attributes["rp"].Value);
        float fMp = float.Parse(node.Attributes["mp"].Value);
        float fSp = float.Parse(node.Attributes["sp"].Value);
        float fDef = float.Parse(node.Attributes["def"].Value);
        float fViewDis = float.Parse(node.Attributes["view_dis"].Value);
        float fAtkSpd = float.Parse(node.Attributes["atk_spd"].Value);

        // Optional stats default here when the XML omits them. Crit damage starts at 1.0 so that a
        // character with no cri_dmg has a neutral multiplier.
        float fHit = 0.0f;
        float fAtkDis = 0.0f;
        float fCri = 0.0f;
        float fCriDmg = 1.0f;

        float fFireEle = 0.0f;
        float fWaterEle = 0.0f;
        float fWindEle = 0.0f;
        float fEarthEle = 0.0f;
        
        if(node.Attributes["hit"]!=null)
        {
            fHit = float.Parse(node.Attributes["hit"].Value);
        }

        // Push, push distance and the bullet values are overwritten only when the attribute
        // exists. A later call for a different character therefore keeps the earlier values if the
        // new entry lacks them.
        if (node.Attributes["push"] != null)
        {
            m_fPush = float.Parse(node.Attributes["push"].Value);
        }

        if (node.Attributes["push_dis"] != null)
        {
            m_fPushDis = float.Parse(node.Attributes["push_dis"].Value);
        }

        if (node.Attributes["cri"]!=null)
        {
            fCri = float.Parse(node.Attributes["cri"].Value);
        }
        if (node.Attributes["cri_dmg"] != null)
        {
            fCriDmg = float.Parse(node.Attributes["cri_dmg"].Value);
        }

        if(node.Attributes["fire_ele"]!=null)
        {
            fFireEle = float.Parse(node.Attributes["fire_ele"].Value);
        }
        if (node.Attributes["water_ele"] != null)
        {
            fWaterEle = float.Parse(node.Attributes["water_ele"].Value);
        }
        if (node.Attributes["wind_ele"] != null)
        {
            fWindEle = float.Parse(node.Attributes["wind_ele"].Value);
        }
        if (node.Attributes["earth_ele"] != null)
        {
            fEarthEle = float.Parse(node.Attributes["earth_ele"].Value);
        }

        if (node.Attributes["bullet_speed"] != null)
        {
            m_fBulletSpd = float.Parse(node.Attributes["bullet_speed"].Value);
        }

        if (node.Attributes["bullet_size"] != null)
        {
            m_fBulletSize = float.Parse(node.Attributes["bullet_size"].Value);
        }

        if (node.Attributes["bullet_dis"] != null)
        {
            m_fBulletDis = float.Parse(node.Attributes["bullet_dis"].Value);
        }

        int iCost = 0;
        BagItemData[] arrEquipData = new BagItemData[6] { m_weapData, m_headData, m_handData, m_bodyData, m_legData, m_ornamentData };
        int i = 0;
        BagItemData itemData = null;
        EquipData equipData = null;
        int iDataLen = arrEquipData.Length;
        for(i = 0; i < iDataLen; i++)
        {
            itemData = arrEquipData[i];
            if(itemData==null)
                continue;
            // Equipment adds onto the XML base for each stat listed here. SP, view distance and
            // bullet values come from the XML alone.
            equipData = (EquipData)itemData.m_itemData;
            fAtk += equipData.m_fAtk;
            fAts += equipData.m_fAts;
            fHit += equipData.m_fHit;
            fCri += equipData.m_fCri;
            fSpd += equipData.m_fSpd;
            fAtkDis += equipData.m_fAtkDis;
            fMp += equipData.m_fMp;
            fRp += equipData.m_fRp;
            fTp += equipData.m_fTp;
            fHp += equipData.m_fHp;
            fDef += equipData.m_fDef;
            fAdf += equipData.m_fAdf;
            fAgi += equipData.m_fAgi;
            fFireEle += equipData.m_fFireEle;
            fWaterEle += equipData.m_fWaterEle;
            fWindEle += equipData.m_fWindEle;
            fEarthEle += equipData.m_fEarthEle;
            if (equipData.m_fCriDmg != 0.0f)
            {
                // Equipment crit damage is a percentage: a base of 1.5 with an item giving 20
                // becomes 1.7.
                fCriDmg += equipData.m_fCriDmg / 100.0f;
            }
            if(equipData.m_fAtkSpd != 0)
            {
                fAtkSpd += equipData.m_fAtkSpd;
            }
            iCost += equipData.m_iCost;
        }
        // atk_dis is read only when the equipped items add no attack distance in total, so an
        // item's distance replaces the base value instead of adding to it.
        if(fAtkDis == 0.0f)
        {
            fAtkDis = float.Parse(node.Attributes["atk_dis"].Value);
        }

        // The XML value plus equipment is capped at 60.
        fAtkSpd = Mathf.Min(60.0f, fAtkSpd);

        m_fAtk = fAtk;
        m_fDef = fDef;
        m_fAts = fAts;
        m_fAdf = fAdf;
        m_fAgi = fAgi;
        m_fSpd = fSpd;

        m_fMaxHp = fHp;
        m_fMaxTp = fTp;
        m_fMaxRp = fRp;
        m_fMaxMp = fMp;
        m_fMaxSp = fSp;

        // Current HP is reset to the new maximum, while MP, SP, TP and RP have only their maximums
        // set.
        m_fHp = fHp;
        m_fHit = fHit; 
        m_fCri = fCri;
        m_fCriDmg = fCriDmg; 
        m_fAtkDis = fAtkDis;
        m_fAtkSpd = fAtkSpd;
        m_fFireEle = fFireEle;
        m_fWaterEle = fWaterEle;
        m_fWindEle = fWindEle;
        m_fEarthEle = fEarthEle;
        m_fViewDis = fViewDis;

        // Skill items add only their cost here; none of their other data changes the stats.
        BagItemData[] arrSkillData = new BagItemData[2] { m_activeData, m_passiveData };
        SkillData skillData = null;
        iDataLen = arrSkillData.Length;
        for(i = 0; i<iDataLen; i++)
        {
            itemData = arrSkillData[i];
            if (itemData == null)
                continue;
            skillData = (SkillData)itemData.m_itemData;
            iCost += skillData.m_iCost;
        }

        // An empty slot adds nothing to the cost.
        m_iCost = iCost;
    }

    /// <summary>
    /// baseData must be non-null. Name, current HP, view distance, bullet and push values, cost,
    /// slots and buffs keep their present values.
    /// </summary>
    public void rebaseStatus(TeamData baseData)
    {
        m_fMaxHp = baseData.m_fMaxHp;
        m_fMaxMp = baseData.m_fMaxMp;
        m_fMaxSp = baseData.m_fMaxSp;
        m_fMaxRp = baseData.m_fMaxRp;
        m_fMaxTp = baseData.m_fMaxTp;

        m_fAtk = baseData.m_fAtk;
        m_fDef = baseData.m_fDef;
        m_fAts = baseData.m_fAts;
        m_fAdf = baseData.m_fAdf;
        m_fAgi = baseData.m_fAgi;
        m_fSpd = baseData.m_fSpd;
        m_fHit = baseData.m_fHit; 
        m_fCri = baseData.m_fCri;
        m_fCriDmg = baseData.m_fCriDmg;
        m_fAtkDis = baseData.m_fAtkDis;
        m_fAtkSpd = baseData.m_fAtkSpd;
        m_fFireEle = baseData.m_fFireEle;
        m_fWaterEle = baseData.m_fWaterEle;
        m_fWindEle = baseData.m_fWindEle;
        m_fEarthEle = baseData.m_fEarthEle;
        m_fEleDmgMultiply = baseData.m_fEleDmgMultiply;
        m_fAtkDmgMultiply = baseData.m_fAtkDmgMultiply;
        m_fAtsDmgMultiply = baseData.m_fAtsDmgMultiply;
        m_fDmgMultiply = baseData.m_fDmgMultiply;
        m_fTakeDmgMultiply = baseData.m_fTakeDmgMultiply;
        
        m_fCD = baseData.m_fCD;
    }
}
