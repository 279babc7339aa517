/*
 * Component holding per-player runtime state that other code reads and sets: facing and push
 * vectors, sprite and target object references, elapsed-time counters, status flags, room data and
 * attack state. It defines no behaviour of its own. Timers start at zero, and the attack state
 * starts as None.
 */
using UnityEngine;

public class WorldPlayer : MonoBehaviour
{
	public string m_strDirect = "bot";
	public Vector3 m_vDirect = Vector3.zero;
	public float m_fRotate = 180.0f;
	public Vector3	m_vPush = Vector3.zero;
	public	GameObject	m_goDirect;
     public GameObject m_goEffect;
    public GameObject m_goSpr;
    public TeamData m_baseTeamData;
	public 	GameObject	m_goAttackMonsterSpr;
	public float	m_fRecoverElapseTime = 0;
	public int	m_iNormalAtk;
	public float	m_fMpElapseTime = 0;
	public float	m_fRpElapseTime	= 0;
	public float	m_fSpElapseTime = 0;
	public float	m_fMoveDistance = 0;
	public bool		m_bDead;
	public bool 	m_bDaze;
	public bool		m_bFear;
	public bool		m_bFreeze;
	public bool		m_bSilence;
	public bool		m_bInvincible;		// 공격 무효
	public bool		m_bNoConsume;	// 스킬 소모량 무효
	public bool		m_bTouchMove;
	public RoomData	m_roomData;
    public float m_fAttackElapseTime = 0;
    public enum AttackState
    {
        None,
        Normal,
        Skill
    }
    public AttackState m_attackState = AttackState.None;
	public 	GameObject	m_goTargetMonsterSpr;
     public GameObject m_goTargetFragileSpr;
     public GameObject m_goTargetBoxSpr;
     public float m_fMpUse = 0;
	public bool	m_bChangePlayer = false;
}
