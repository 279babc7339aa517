/*
 * Builds SkillData and BuffData objects from XML records, and reads or writes named numeric stats
 * on TeamData and MonsterData by string key. Skill and buff records are fetched through the
 * XMLManager singleton and parsed attribute by attribute into fresh data objects. Optional
 * attributes leave the data object's defaults in place. chkPlayerCondition resolves both of its
 * operands through getPlayerValue, so it accepts the same keys that method does. Each key, type
 * and operator string is upper-cased before it is compared, so matching ignores case; unknown stat
 * keys read as 0 and are ignored on writes.
 */
using System.Xml;
using System;
using System.Globalization;
using UnityEngine;

public class SkillManager
{
	/// <summary>
	/// Each construction replaces the shared instance, so getInstance returns whichever
	/// SkillManager was created most recently.
	/// </summary>
	public SkillManager()
	{
		s_oInstance = this;
	}

	/// <summary>
	/// Shared instance; it is set by the constructor or created lazily by getInstance.
	/// </summary>
	static private SkillManager s_oInstance = null;
	/// <summary>
	/// Returns the shared instance, creating one on first use when none has been constructed yet.
	/// </summary>
	static public SkillManager getInstance()
	{
		if (s_oInstance == null)
		{
			s_oInstance = new SkillManager();
		}
		
		return s_oInstance;
	}

	/// <summary>
	/// Combines a buff record from the "buff" table with the effect node that references it. The
	/// record supplies the base values and the effect node may override timing. The effect node
	/// needs a buff_id attribute. The buff record must carry type, spr_id, duration, period,
	/// is_harm and des, because each is read with no presence check.
	/// </summary>
	public BuffData getBuffData(XmlNode xmlEffect)
	{
		int iBufId = int.Parse(xmlEffect.Attributes["buff_id"].Value);
		XmlNode xmlBuff = XMLManager.getInstance().getElementById("buff", iBufId.ToString());
		// Type is stored upper-cased, so code comparing m_strBuffType has to use upper-case names.
		string strBuffType = xmlBuff.Attributes["type"].Value.ToUpper();

		BuffData buffData = new BuffData();
		buffData.m_iBuffId = iBufId;
		buffData.m_strBuffType = strBuffType;
		buffData.m_iSprId = int.Parse(xmlBuff.Attributes["spr_id"].Value);
		// Duration and period are parsed with the invariant culture, so "1.5" reads the same
		// whatever the device locale is.
		buffData.m_fDuration = float.Parse(xmlBuff.Attributes["duration"].Value, CultureInfo.InvariantCulture);
		buffData.m_fPeriod = float.Parse(xmlBuff.Attributes["period"].Value, CultureInfo.InvariantCulture);
		// Only the integer 1 marks the buff as harmful; 0 or any other integer gives false.
		buffData.m_bHarm = int.Parse(xmlBuff.Attributes["is_harm"].Value) == 1;
		
		// A duration or period on the effect node wins over the buff record's value. For example,
		// a record duration of 5 with an effect duration of 8 gives 8. Unlike skill effects, these
		// values are not divided by 1000.
		if (xmlEffect.Attributes["duration"] != null)
		{
			buffData.m_fDuration = float.Parse(xmlEffect.Attributes["duration"].Value, CultureInfo.InvariantCulture);
		}

		if (xmlEffect.Attributes["period"] != null)
		{
			buffData.m_fPeriod = float.Parse(xmlEffect.Attributes["period"].Value, CultureInfo.InvariantCulture);
		}

		buffData.m_xmlEffect = xmlEffect;
		buffData.m_strDes = xmlBuff.Attributes["des"].Value;

		return buffData;
	}

	/// <summary>
	/// Wraps a prefix node as a passive skill. The same node serves as the start node and as all
	/// four element nodes, so code that reads any of those slots gets the prefix itself.
	/// </summary>
	public SkillData getSkillDataByPrefix(XmlNode xmlPrefix)
	{
		SkillData skillData = new SkillData()
		{
			m_iSkillId = int.Parse(xmlPrefix.Attributes["id"].Value),
			m_skillType = SkillData.SkillType.Passive,
			m_xmlStart = xmlPrefix,
			m_xmlFire = xmlPrefix,
			m_xmlWater = xmlPrefix,
			m_xmlWind = xmlPrefix,
			m_xmlEarth = xmlPrefix
		};

		return skillData;
	}

	/// <summary>
	/// Parses a skill node. An active skill reads its costs, its four action nodes and its effect
	/// parameters; any other skill reads only its start node. The fire, water, wind and earth nodes
	/// are read for both kinds.
	/// </summary>
	public SkillData getSkillDataByXml(XmlNode xmlSkill)
	{
		SkillData skillData = new SkillData();
		skillData.m_iSkillId = int.Parse(xmlSkill.Attributes["id"].Value);
		// An unrecognised type string falls back to Active in getSkillType, so such a skill takes
		// the active branch.
		skillData.m_skillType = getSkillType(xmlSkill.Attributes["type"].Value);

		if (skillData.m_skillType == SkillData.SkillType.Active)
		{
			// Cooldown and cost attributes are optional; an absent attribute keeps SkillData's
			// default.
			if (xmlSkill.Attributes["cd"] != null)
			{
				skillData.m_fCD = float.Parse(xmlSkill.Attributes["cd"].Value);
			}

			if (xmlSkill.Attributes["rp"] != null)
			{
				skillData.m_fRp = float.Parse(xmlSkill.Attributes["rp"].Value);
			}

			if (xmlSkill.Attributes["mp"] != null)
			{
				skillData.m_fMp = float.Parse(xmlSkill.Attributes["mp"].Value);
			}

			if (xmlSkill.Attributes["sp"] != null)
			{
				skillData.m_fSp = float.Parse(xmlSkill.Attributes["sp"].Value);
			}

			if (xmlSkill.Attributes["tp"] != null)
			{
				skillData.m_fTp = float.Parse(xmlSkill.Attributes["tp"].Value);
			}

			skillData.m_xmlCastAction = XMLManager.getInstance().getElementById(xmlSkill, "cast_action");
			skillData.m_xmlReleaseAction = XMLManager.getInstance().getElementById(xmlSkill, "release_action");
			skillData.m_xmlTrapAction = XMLManager.getInstance().getElementById(xmlSkill, "trap_action");
			skillData.m_xmlHitAction = XMLManager.getInstance().getElementById(xmlSkill, "hit_action");

			// The effect node and its type attribute are dereferenced without a check, so an
			// active skill's XML has to supply both.
			XmlNode xmlEffect = XMLManager.getInstance().getElementById(xmlSkill, "effect");
			skillData.m_effectType = getEffectType(xmlEffect.Attributes["type"].Value);

			if (xmlEffect.Attributes["effect_id"] != null)
			{
				skillData.m_iEffectId = int.Parse(xmlEffect.Attributes["effect_id"].Value);
			}

			if (xmlEffect.Attributes["num"] != null)
			{
				skillData.m_iCastNum = int.Parse(xmlEffect.Attributes["num"].Value);
			}

			if (xmlEffect.Attributes["distance"] != null)
			{
				skillData.m_fDistance = float.Parse(xmlEffect.Attributes["distance"].Value);
			}

			if (xmlEffect.Attributes["size"] != null)
			{
				skillData.m_fSize = float.Parse(xmlEffect.Attributes["size"].Value);
			}

			if (xmlEffect.Attributes["speed"] != null)
			{
				skillData.m_fSpeed = float.Parse(xmlEffect.Attributes["speed"].Value);
			}

			if (xmlEffect.Attributes["angle"] != null)
			{
				skillData.m_fAngle = float.Parse(xmlEffect.Attributes["angle"].Value);
			}

			if (xmlEffect.Attributes["period"] != null)
			{
				// Period is divided by 1000, so a value of 1500 in the XML becomes 1.5.
				skillData.m_fPeriod = float.Parse(xmlEffect.Attributes["period"].Value) / 1000f;
			}

			if (xmlEffect.Attributes["radius"] != null)
			{
				skillData.m_fRadius = float.Parse(xmlEffect.Attributes["radius"].Value);
			}

			if (xmlEffect.Attributes["duration"] != null)
			{
				// Duration is scaled the same way: 2000 becomes 2.
				skillData.m_fDuration = float.Parse(xmlEffect.Attributes["duration"].Value) / 1000f;
			}

			if (xmlEffect.Attributes["push"] != null)
			{
				skillData.m_fPush = float.Parse(xmlEffect.Attributes["push"].Value);
			}

			if (xmlEffect.Attributes["push_dis"] != null)
			{
				skillData.m_fPushDis = float.Parse(xmlEffect.Attributes["push_dis"].Value);
			}

			if (xmlEffect.Attributes["delay"] != null)
			{
				skillData.m_fDelay = float.Parse(xmlEffect.Attributes["delay"].Value);
			}

			if (xmlEffect.Attributes["is_direct"] != null)
			{
				// Only the value 1 makes the skill direct; any other integer clears the flag.
				skillData.m_bDirect = int.Parse(xmlEffect.Attributes["is_direct"].Value) == 1;
			}

			skillData.m_xmlEffect = xmlEffect;
		}
		else
		{
			// A passive skill carries no costs or effect, only a start node.
			skillData.m_xmlStart = XMLManager.getInstance().getElementById(xmlSkill, "start");
		}

		// The element nodes are read for active and passive skills alike, after the branch.
		skillData.m_xmlFire = XMLManager.getInstance().getElementById(xmlSkill, "fire");
		skillData.m_xmlWater = XMLManager.getInstance().getElementById(xmlSkill, "water");
		skillData.m_xmlWind = XMLManager.getInstance().getElementById(xmlSkill, "wind");
		skillData.m_xmlEarth = XMLManager.getInstance().getElementById(xmlSkill, "earth");

		return skillData;
	}

	/// <summary>
	/// Loads a skill by id. If no record matches, skill "1" is used instead, so a bad id yields
	/// that skill's data rather than null. The level argument plays no part in the lookup.
	/// </summary>
	public SkillData getSkillDataById(int iSkillId, int iLv)
	{
		XmlNode xmlSkill = XMLManager.getInstance().getElementById("skill", iSkillId.ToString());
		if (xmlSkill == null)
		{
			xmlSkill = XMLManager.getInstance().getElementById("skill", "1");
		}

		return getSkillDataByXml(xmlSkill);
	}

	/* [Protected Function] */

	protected SkillData.SkillType getSkillType(string strSkillType)
	{
		// Active is the default, so any string other than ACTIVE or PASSIVE gives Active.
		SkillData.SkillType skillType = SkillData.SkillType.Active;
		strSkillType = strSkillType.ToUpper();
		if (strSkillType.Equals("ACTIVE"))
		{
			skillType = SkillData.SkillType.Active;
		}
		else if (strSkillType.Equals("PASSIVE"))
		{
			skillType = SkillData.SkillType.Passive;
		}

		return skillType;
	}

	protected SkillData.EffectType getEffectType(string strEffectType)
	{
		// LineShot is the default, so an unmatched effect name behaves like LINE_SHOT.
		SkillData.EffectType effectType = SkillData.EffectType.LineShot;
		strEffectType = strEffectType.ToUpper();
		if (strEffectType.Equals("LINE_SHOT"))
		{
			effectType = SkillData.EffectType.LineShot;
		}
		else if (strEffectType.Equals("ARC_SHOT"))
		{
			effectType = SkillData.EffectType.ArcShot;
		}
		else if (strEffectType.Equals("FIREWORK"))
		{
			effectType = SkillData.EffectType.Firework;
		}
		else if (strEffectType.Equals("CIRCLE"))
		{
			effectType = SkillData.EffectType.Circle;
		}
		else if (strEffectType.Equals("ARC"))
		{
			effectType = SkillData.EffectType.Arc;
		}
		else if (strEffectType.Equals("TRAP"))
		{
			effectType = SkillData.EffectType.Trap;
		}
		else if (strEffectType.Equals("CLONE"))
		{
			effectType = SkillData.EffectType.Clone;
		}
		else if (strEffectType.Equals("FLASH"))
		{
			effectType = SkillData.EffectType.Flash;
		}
		else if (strEffectType.Equals("BOUND"))
		{
			effectType = SkillData.EffectType.Bound;
		}
		else if (strEffectType.Equals("JUMP"))
		{
			effectType = SkillData.EffectType.Jump;
		}
		else if (strEffectType.Equals("DASH"))
		{
			effectType = SkillData.EffectType.Dash;
		}
		else if (strEffectType.Equals("STATUS_UP"))
		{
			effectType = SkillData.EffectType.StatusUp;
		}
		else if (strEffectType.Equals("ABSORB"))
		{
			effectType = SkillData.EffectType.Absorb;
		}
		else if (strEffectType.Equals("CHASE_SHOT"))
		{
			effectType = SkillData.EffectType.ChaseShot;
		}
		else if (strEffectType.Equals("CHASE_CIRCLE"))
		{
			effectType = SkillData.EffectType.ChaseCircle;
		}
		return effectType;
	}

	/* [Condition Function] */

	public bool chkPlayerCondition(TeamData curTeamData, string strSrc, string strOp, string strDes, string strToken)
	{
		// Compares the stat named strSrc with a threshold taken from strToken. A token ending in %
		// is taken as a percentage of the stat named strDes, and a plain number is used as it is,
		// with strDes ignored.
		strOp = strOp.ToUpper();
		float fSrcNum = getPlayerValue(curTeamData, strSrc);
		float fDesNum = getPlayerValue(curTeamData, strDes);
		float fNum = 0f;
		// Example: strSrc HP, strDes MAX_HP, token "30%", with a maximum HP of 200. The threshold
		// is 200 × 30 / 100 = 60, so LESS is true while HP is below 60.
		if (strToken.IndexOf("%") != -1)
		{
			fNum = fDesNum * (float.Parse(strToken.Replace("%", string.Empty)) / 100f);
		}
		else
		{
			fNum = float.Parse(strToken);
		}

		if (strOp.Equals("LESS"))
		{
			return fSrcNum < fNum;
		}
		else if (strOp.Equals("LEQUAL"))
		{
			return fSrcNum <= fNum;
		}
		else if (strOp.Equals("GREATER"))
		{
			return fSrcNum > fNum;
		}
		else if (strOp.Equals("GEQUAL"))
		{
			return fSrcNum >= fNum;
		}
		else if (strOp.Equals("EQUAL"))
		{
			// EQUAL and NEQUAL compare floats exactly, so a computed threshold such as 33.333
			// matches only an identical value.
			return fSrcNum == fNum;
		}
		else if (strOp.Equals("NEQUAL"))
		{
			return fSrcNum != fNum;
		}

		// An unrecognised operator makes the condition false.
		return false;
	}

	/// <summary>
	/// Maps a key to a TeamData field; key matching ignores case.
	/// </summary>
	public float getPlayerValue(TeamData teamData, string strKey)
	{
		strKey = strKey.ToUpper();
		if (strKey.Equals("ATK"))
		{
			return teamData.m_fAtk;
		}
		else if (strKey.Equals("DEF"))
		{
			return teamData.m_fDef;
		}
		else if (strKey.Equals("ATS"))
		{
			return teamData.m_fAts;
		}
		else if (strKey.Equals("ADF"))
		{
			return teamData.m_fAdf;
		}
		else if (strKey.Equals("AGI"))
		{
			return teamData.m_fAgi;
		}
		else if (strKey.Equals("SPD"))
		{
			return teamData.m_fSpd;
		}
		else if (strKey.Equals("HIT"))
		{
			return teamData.m_fHit;
		}
		else if (strKey.Equals("CRI"))
		{
			return teamData.m_fCri;
		}
		else if (strKey.Equals("CRI_DMG"))
		{
			return teamData.m_fCriDmg;
		}
		else if (strKey.Equals("ATK_DIS"))
		{
			return teamData.m_fAtkDis;
		}
		else if (strKey.Equals("ATK_SPD"))
		{
			return teamData.m_fAtkSpd;
		}
		else if (strKey.Equals("FIRE_ELE"))
		{
			return teamData.m_fFireEle;
		}
		else if (strKey.Equals("WATER_ELE"))
		{
			return teamData.m_fWaterEle;
		}
		else if (strKey.Equals("WIND_ELE"))
		{
			return teamData.m_fWindEle;
		}
		else if (strKey.Equals("EARTH_ELE"))
		{
			return teamData.m_fEarthEle;
		}
		else if (strKey.Equals("VIEW_DIS"))
		{
			return teamData.m_fViewDis;
		}
		else if (strKey.Equals("MAX_HP"))
		{
			return teamData.m_fMaxHp;
		}
		else if (strKey.Equals("MAX_MP"))
		{
			return teamData.m_fMaxMp;
		}
		else if (strKey.Equals("MAX_SP"))
		{
			return teamData.m_fMaxSp;
		}
		else if (strKey.Equals("MAX_TP"))
		{
			return teamData.m_fMaxTp;
		}
		else if (strKey.Equals("MAX_RP"))
		{
			return teamData.m_fMaxRp;
		}
		else if (strKey.Equals("HP"))
		{
			return teamData.m_fHp;
		}
		else if (strKey.Equals("MP"))
		{
			return teamData.m_fMp;
		}
		else if (strKey.Equals("SP"))
		{
			return teamData.m_fSp;
		}
		else if (strKey.Equals("TP"))
		{
			return teamData.m_fTp;
		}
		else if (strKey.Equals("RP"))
		{
			return teamData.m_fRp;
		}
		else if (strKey.Equals("ELE_DMG_MULTIPLY"))
		{
			return teamData.m_fEleDmgMultiply;
		}
		else if (strKey.Equals("ATK_DMG_MULTIPLY"))
		{
			return teamData.m_fAtkDmgMultiply;
		}
		else if (strKey.Equals("ATS_DMG_MULTIPLY"))
		{
			return teamData.m_fAtsDmgMultiply;
		}
		else if (strKey.Equals("DMG_MULTIPLY"))
		{
			return teamData.m_fDmgMultiply;
		}
		else if (strKey.Equals("TAKE_DMG_MULTIPLY"))
		{
			return teamData.m_fTakeDmgMultiply;
		}

		// An unknown key reads as 0, which can quietly satisfy LESS or EQUAL comparisons in
		// chkPlayerCondition.
		return 0f;
	}

	/// <summary>
	/// Writes a TeamData field by key, using the same key set as getPlayerValue; an unknown key
	/// changes nothing.
	/// </summary>
	public void setPlayerValue(TeamData teamData, string strKey, float fValue)
	{
		strKey = strKey.ToUpper();
		if (strKey.Equals("ATK"))
		{
			teamData.m_fAtk = fValue;
		}
		else if (strKey.Equals("DEF"))
		{
			teamData.m_fDef = fValue;
		}
		else if (strKey.Equals("ATS"))
		{
			teamData.m_fAts = fValue;
		}
		else if (strKey.Equals("ADF"))
		{
			teamData.m_fAdf = fValue;
		}
		else if (strKey.Equals("AGI"))
		{
			teamData.m_fAgi = fValue;
		}
		else if (strKey.Equals("SPD"))
		{
			teamData.m_fSpd = fValue;
		}
		else if (strKey.Equals("HIT"))
		{
			teamData.m_fHit = fValue;
		}
		else if (strKey.Equals("CRI"))
		{
			teamData.m_fCri = fValue;
		}
		else if (strKey.Equals("CRI_DMG"))
		{
			teamData.m_fCriDmg = fValue;
		}
		else if (strKey.Equals("ATK_DIS"))
		{
			teamData.m_fAtkDis = fValue;
		}
		else if (strKey.Equals("ATK_SPD"))
		{
			teamData.m_fAtkSpd = fValue;
		}
		else if (strKey.Equals("FIRE_ELE"))
		{
			teamData.m_fFireEle = fValue;
		}
		else if (strKey.Equals("WATER_ELE"))
		{
			teamData.m_fWaterEle = fValue;
		}
		else if (strKey.Equals("WIND_ELE"))
		{
			teamData.m_fWindEle = fValue;
		}
		else if (strKey.Equals("EARTH_ELE"))
		{
			teamData.m_fEarthEle = fValue;
		}
		else if (strKey.Equals("VIEW_DIS"))
		{
			teamData.m_fViewDis = fValue;
		}
		else if (strKey.Equals("MAX_HP"))
		{
			teamData.m_fMaxHp = fValue;
		}
		else if (strKey.Equals("MAX_MP"))
		{
			teamData.m_fMaxMp = fValue;
		}
		else if (strKey.Equals("MAX_SP"))
		{
			teamData.m_fMaxSp = fValue;
		}
		else if (strKey.Equals("MAX_TP"))
		{
			teamData.m_fMaxTp = fValue;
		}
		else if (strKey.Equals("MAX_RP"))
		{
			teamData.m_fMaxRp = fValue;
		}
		else if (strKey.Equals("HP"))
		{
			teamData.m_fHp = fValue;
		}
		else if (strKey.Equals("MP"))
		{
			teamData.m_fMp = fValue;
		}
		else if (strKey.Equals("SP"))
		{
			teamData.m_fSp = fValue;
		}
		else if (strKey.Equals("TP"))
		{
			teamData.m_fTp = fValue;
		}
		else if (strKey.Equals("RP"))
		{
			teamData.m_fRp = fValue;
		}
		else if (strKey.Equals("ELE_DMG_MULTIPLY"))
		{
			teamData.m_fEleDmgMultiply = fValue;
		}
		else if (strKey.Equals("ATK_DMG_MULTIPLY"))
		{
			teamData.m_fAtkDmgMultiply = fValue;
		}
		else if (strKey.Equals("ATS_DMG_MULTIPLY"))
		{
			teamData.m_fAtsDmgMultiply = fValue;
		}
		else if (strKey.Equals("DMG_MULTIPLY"))
		{
			teamData.m_fDmgMultiply = fValue;
		}
		else if (strKey.Equals("TAKE_DMG_MULTIPLY"))
		{
			teamData.m_fTakeDmgMultiply = fValue;
		}
	}
	
	/// <summary>
	/// Monster counterpart of getPlayerValue. MP, SP, TP, RP and their MAX_ keys are absent here,
	/// so those keys read as 0 for monsters.
	/// </summary>
	public float getMonsterValue(MonsterData monsterData, string strKey)
	{
		strKey = strKey.ToUpper();
		if (strKey.Equals("ATK"))
		{
			return monsterData.m_fAtk;
		}
		else if (strKey.Equals("DEF"))
		{
			return monsterData.m_fDef;
		}
		else if (strKey.Equals("ATS"))
		{
			return monsterData.m_fAts;
		}
		else if (strKey.Equals("ADF"))
		{
			return monsterData.m_fAdf;
		}
		else if (strKey.Equals("AGI"))
		{
			return monsterData.m_fAgi;
		}
		else if (strKey.Equals("SPD"))
		{
			return monsterData.m_fSpd;
		}
		else if (strKey.Equals("HIT"))
		{
			return monsterData.m_fHit;
		}
		else if (strKey.Equals("CRI"))
		{
			return monsterData.m_fCri;
		}
		else if (strKey.Equals("CRI_DMG"))
		{
			return monsterData.m_fCriDmg;
		}
		else if (strKey.Equals("ATK_DIS"))
		{
			return monsterData.m_fAtkDis;
		}
		else if (strKey.Equals("ATK_SPD"))
		{
			return monsterData.m_fAtkSpd;
		}
		else if (strKey.Equals("FIRE_ELE"))
		{
			return monsterData.m_fFireEle;
		}
		else if (strKey.Equals("WATER_ELE"))
		{
			return monsterData.m_fWaterEle;
		}
		else if (strKey.Equals("WIND_ELE"))
		{
			return monsterData.m_fWindEle;
		}
		else if (strKey.Equals("EARTH_ELE"))
		{
			return monsterData.m_fEarthEle;
		}
		else if (strKey.Equals("VIEW_DIS"))
		{
			return monsterData.m_fViewDis;
		}
		else if (strKey.Equals("MAX_HP"))
		{
			return monsterData.m_fMaxHp;
		}
		else if (strKey.Equals("HP"))
		{
			return monsterData.m_fHp;
		}
		else if (strKey.Equals("ELE_DMG_MULTIPLY"))
		{
			return monsterData.m_fEleDmgMultiply;
		}
		else if (strKey.Equals("ATK_DMG_MULTIPLY"))
		{
			return monsterData.m_fAtkDmgMultiply;
		}
		else if (strKey.Equals("ATS_DMG_MULTIPLY"))
		{
			return monsterData.m_fAtsDmgMultiply;
		}
		else if (strKey.Equals("DMG_MULTIPLY"))
		{
			return monsterData.m_fDmgMultiply;
		}
		else if (strKey.Equals("TAKE_DMG_MULTIPLY"))
		{
			return monsterData.m_fTakeDmgMultiply;
		}

		return 0f;
	}

	/// <summary>
	/// Writes a MonsterData field by key. Keys missing from getMonsterValue's set, such as MP, are
	/// ignored.
	/// </summary>
	public void setMonsterValue(MonsterData monsterData, string strKey, float fValue)
	{
		strKey = strKey.ToUpper();
		if (strKey.Equals("ATK"))
		{
			monsterData.m_fAtk = fValue;
		}
		else if (strKey.Equals("DEF"))
		{
			monsterData.m_fDef = fValue;
		}
		else if (strKey.Equals("ATS"))
		{
			monsterData.m_fAts = fValue;
		}
		else if (strKey.Equals("ADF"))
		{
			monsterData.m_fAdf = fValue;
		}
		else if (strKey.Equals("AGI"))
		{
			monsterData.m_fAgi = fValue;
		}
		else if (strKey.Equals("SPD"))
		{
			monsterData.m_fSpd = fValue;
		}
		else if (strKey.Equals("HIT"))
		{
			monsterData.m_fHit = fValue;
		}
		else if (strKey.Equals("CRI"))
		{
			monsterData.m_fCri = fValue;
		}
		else if (strKey.Equals("CRI_DMG"))
		{
			monsterData.m_fCriDmg = fValue;
		}
		else if (strKey.Equals("ATK_DIS"))
		{
			monsterData.m_fAtkDis = fValue;
		}
		else if (strKey.Equals("ATK_SPD"))
		{
			monsterData.m_fAtkSpd = fValue;
		}
		else if (strKey.Equals("FIRE_ELE"))
		{
			monsterData.m_fFireEle = fValue;
		}
		else if (strKey.Equals("WATER_ELE"))
		{
			monsterData.m_fWaterEle = fValue;
		}
		else if (strKey.Equals("WIND_ELE"))
		{
			monsterData.m_fWindEle = fValue;
		}
		else if (strKey.Equals("EARTH_ELE"))
		{
			monsterData.m_fEarthEle = fValue;
		}
		else if (strKey.Equals("VIEW_DIS"))
		{
			monsterData.m_fViewDis = fValue;
		}
		else if (strKey.Equals("MAX_HP"))
		{
			monsterData.m_fMaxHp = fValue;
		}
		else if (strKey.Equals("HP"))
		{
			monsterData.m_fHp = fValue;
		}
		else if (strKey.Equals("ELE_DMG_MULTIPLY"))
		{
			monsterData.m_fEleDmgMultiply = fValue;
		}
		else if (strKey.Equals("ATK_DMG_MULTIPLY"))
		{
			monsterData.m_fAtkDmgMultiply = fValue;
		}
		else if (strKey.Equals("ATS_DMG_MULTIPLY"))
		{
			monsterData.m_fAtsDmgMultiply = fValue;
		}
		else if (strKey.Equals("DMG_MULTIPLY"))
		{
			monsterData.m_fDmgMultiply = fValue;
		}
		else if (strKey.Equals("TAKE_DMG_MULTIPLY"))
		{
			monsterData.m_fTakeDmgMultiply = fValue;
		}
	}
}
