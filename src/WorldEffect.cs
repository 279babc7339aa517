/*
 * Per-instance state for a spawned skill effect, held as public fields: its owner, its skill data,
 * top and bottom effect objects, distance, timing, delay, angle and push. No behaviour is shown
 * here.
 */
using UnityEngine;

public class WorldEffect : MonoBehaviour
{
	public GameObject m_goOwner = null;
	public SkillData m_skillData = null;

	public GameObject m_goDebug = null;
	public GameObject m_goTopEffect = null;
	public GameObject m_goTopEffectSpr = null;
	public GameObject m_goBotEffect = null;
	public GameObject m_goBotEffectSpr = null;

	public float m_fRotate = 0f;

	public float m_fDistance = 0f;
	public float m_fTotalDis = 0f;

	/// <summary>
	/// Unity serialises public fields, so these starting values apply only where the inspector or
	/// code does not change them.
	/// </summary>
	public float m_fAtkDis = 64f;
	public float m_fRadius = 0f;

	public float m_fSpeed = 640f;
	public float m_fDuration = 0f;
	public float m_fPeriod = 0f;
	public float m_fElapseTime = 0f;
	public float m_fTotalTime = 0f;

	public float m_fDelayElapseTime = 0f;
	public float m_fDelay = 0f;

	public float m_fAngle = 0f;
	public float m_fPush = 0f;
}
