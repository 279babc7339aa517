/*
 * Holds one skill's definition as public fields on top of ItemData: character type, active or
 * passive kind, effect shape, XML nodes for start, element and cast, release, hit and trap phases
 * and their actions, plus costs, cooldown, timing, geometry and push values. There is no logic
 * here; other code fills and reads the fields.
 */
using UnityEngine;
using System.Xml;

public class SkillData : ItemData {

	public enum SkillType
	{
		Active = 0,
		Passive	
	}

	public enum EffectType
	{
		/// <summary>
		/// Values run consecutively from LineShot 0 to Cast 16, so any stored integer code depends
		/// on this order.
		/// </summary>
		LineShot = 0,
		ArcShot,
		Firework,
		Circle,
		Arc,
		Trap,
		Clone,
		Flash,
		Bound,
		Jump,
		Dash,
		StatusUp,
		Absorb,
		ChaseShot,
		ChaseCircle,
		Combo,
		Cast
	}

	public bool m_bDirect = true;

	public EquipData.CharType m_charType;
	public SkillType m_skillType = SkillType.Active;
	public EffectType m_effectType = EffectType.LineShot;

	public XmlNode m_xmlEffect;
	public XmlNode m_xmlStart;
	public XmlNode m_xmlFire;

	public XmlNode m_xmlWater;
	public XmlNode m_xmlWind;
	public XmlNode m_xmlEarth;

	public float m_fCD = 0f;
	public float m_fRp = 0f;
	public float m_fMp = 0f;
	public float m_fSp = 0f;
	public float m_fTp = 0f;
	public int m_iSkillId;

	public int m_iEffectId;

	// skill
	public XmlNode m_xmlCast;
	public XmlNode m_xmlRelease;
	public XmlNode m_xmlHit;
	public XmlNode m_xmlTrap;

	// action
	public XmlNode m_xmlCastAction;
	public XmlNode m_xmlTrapAction;
	public XmlNode m_xmlReleaseAction;
	public XmlNode m_xmlHitAction;

	public float m_fReleaseTime = 0f;
	public int m_iReleaseNum = 0;
	public int m_iCastNum = 0;
	public bool m_bRaid = false;
	public float m_fPeriod = 0f;

	public float m_fDistance = 0f;
	public float m_fSize = 0f;
	public float m_fSpeed = 0f;
	public float m_fRadius = 0f;
	public float m_fAngle = 0f;
	public float m_fDuration = 0f;
	public float m_fDelay = 0f;

	public int m_iStartNum = 0;
	public int m_iMaxStartNum = 0;

	public float m_fPush = 0f;
	public float m_fPushDis = 0f;

	public float m_fRecoverElapseTime = 0f;

	public bool m_bStart = false;

}
