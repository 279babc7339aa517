/*
 * Plain data holder for a raid player's position, vitals, speeds, queued attacks and buffs,
 * facing, and walk and attack progress, with no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidPlayerData
{
	public enum WalkState : int
	{
		Init = 0,
		Walk,
		End
	}
	
	public enum AttackState : int
	{
		Init = 0,
		Done
	}

	public float m_fPosX;
	public float m_fPosY;

	public float m_fHp;
	public float m_fMp;

	public float m_fSpd;
	public float m_fAtkSpd;

	public JSONArray m_jArrDamage;

	public List<RaidAttackData> m_listAttackData;
	public List<RaidBuffData> m_listBuffData;

	public Vector3 m_vDirect;
	public Vector3 m_vLocalPos;
	public float m_fAngle;

	public bool m_bTouchMove;

	public WalkState m_walkState;
	public AttackState m_attackState;
}
