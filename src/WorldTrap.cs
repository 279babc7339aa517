/*
 * Holds a trap's settings and running values: position, offset, direction, rotation, timers,
 * speeds, push, size, delay, and release and hit counts, plus its XML nodes and room. It has no
 * methods, so other scripts must read and change these fields.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class WorldTrap : MonoBehaviour {

	public enum TrapState{
		Trap,
		End

	};

	public string m_strType;

	public GameObject m_goTopTrap;
	public GameObject m_goBotTrap;

	public GameObject m_goBladeTrap;
	public GameObject m_goReleaseTrap;


	public int m_iPosX;
	public int m_iPosY;

	public int m_iOffsetX;
	public int m_iOffsetY;


	public string m_strBaseDirect;
	public string m_strDirect;
	public float m_fRotate;


	public float m_fElapseDistance;
	public float m_fAttackElapseTime;
	public float m_fPeriodElapseTime;

	public float m_fAtkSpd = 0.5f;
	public float m_fPeriod;
	public float m_fDistance;


	public float m_fSpeed;
	public float m_fSprSpeed;

	public bool m_bReverse = true;

	public int m_iReleaseNum;

	public float m_fSize;
	public float m_fDelay;

	public float m_fPush;
	public float m_fPushDis;
	public float m_fDelayElapseTime;

	/// <summary>
	/// Kept as text with a percent sign, not as a number.
	/// </summary>
	public string m_strHp = "5%";

	/// <summary>
	/// A new trap starts in End, not Trap.
	/// </summary>
	public TrapState m_trapState = TrapState.End;

	public XmlNode m_xmlTrap;

	public RoomData m_roomData;

	public List<GameObject> m_listRelease;

	public int m_iHitNum;

	public XmlNode m_xmlBuff;
}
