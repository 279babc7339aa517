/*
 * Holds one monster's state as public fields and declares no methods. It covers status flags,
 * direction and rotation, drop data and a top-level State. Each movement or attack pattern also
 * has a small sub-state enum with its own timers and targets. Every sub-state field starts at End,
 * while m_state starts at Circular.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldMonster : MonoBehaviour
{
	public GameObject m_goInfo;
	public GameObject m_goHpBar;
	public GameObject m_goDirect;
	public GameObject m_goSpr;
	public GameObject m_goEffect;
	public GameObject m_goBotEffect;

    public GameObject m_goTargetPlayerSpr;

    public RoomData m_roomData;

    public bool m_bDead = false;

    /// <summary>
    /// All six status flags below default to false.
    /// </summary>
    public bool m_bDaze = false;
    public bool m_bFear = false;
    public bool m_bFreeze = false;
    public bool m_bSilence = false;
    public bool m_bInvincible = false;
    public bool m_bNoConsume = false;

    public Vector3 m_vPush = new Vector3();

	public float m_fWalkDis;

	public ZoneData m_zoneData;

	public MonsterData m_baseMonsterData;

	/// <summary>
	/// The defaults pair the direction "left" with a rotation of 180.
	/// </summary>
	public string m_strDirect = "left";
	public Vector3 m_vDirect;



	//방향에 따른 회전값
	public float m_fRotate = 180f;

    public Vector3 m_vTargetPos;

	public bool m_bRotateLeft;


	public float m_fAttackElapseTime;

	public float m_fTakeDmg;


    //아이템 드롭
    public JSONObject m_jDropItem; //드랍 가능한 아이템 목록 [[itemId,rate],[itemId,rate]]
    public int m_iDropId;
    public int m_iDropMoney;

    public GameObject m_goDropMoneySpr;
    public List<GameObject> m_listDropItem;


    /// <summary>
    /// The values are numbered explicitly from 0 to 10, so each name keeps its integer value if
    /// members are reordered.
    /// </summary>
    public enum State
    {
        Idle = 0,
        ChaseAttack = 1,
        ChaseShoot = 2,
        Delay = 3,
        Dash = 4,
        Circular = 5,
        Flash = 6,
        Arc = 7,
        FlashIn = 8,
        FlashOut = 9,
        Skill = 10
    }


    /// <summary>
    /// Each pattern's enum has an active value and End, and End is the value its field starts at.
    /// </summary>
    public ArcState m_arcState = ArcState.End;
    public enum ArcState
    {
        Arc = 0,
        End
    }

    public float m_fArcElapseTime;
    public float m_fArcTargetTime;

    public float m_fArcRadius;
    public float m_fArcAngle;



    public CircularState m_circularState = CircularState.End;
    public enum CircularState
    {
        OnPos = 0,  //원 밖에서 원으로 이동
        Start,      //원 안으로 이동
        End
    }

    public Vector3 m_vCircularPlayerPos;
    public Vector3 m_vCircularStartPos;
    public bool m_bCircularLeft;

    public float m_fCurCircularRotate;
    public float m_fTargetCircularRotate;


    public DashState m_dashState = DashState.End;
    public enum DashState
    {
        Dash = 0,
        End
    }

    public float m_fDashDistance;
    public Vector3 m_vDashTargetPos;
    public float m_fDashAtkDis;
    public float m_fDashSpeed;


    public ChaseState m_chaseState = ChaseState.End;
    public enum ChaseState
    {
        Walk = 0,
        End
    }

    public Vector3 m_vChaseTargetPos;
    public float m_fChaseSpeed;
    public float m_fChaseAtkDis;

    public float m_fChaseElapseTime;
    public float m_fChaseTargetTime;

    public float m_fChaseEscapeDis;
    public float m_fChaseEscapeSpeed;

    public int m_iBulletNum;


    public AccelerateState m_accelerateState = AccelerateState.End;
    public enum AccelerateState
    {
        Accelerate = 0,
        End
    }

    public DelayState m_delayState = DelayState.End;
    public enum DelayState
    {
        Delay = 0,
        End
    }

    public float m_fDelayElapseTime;
    public float m_fDelayTargetTime;



    //state
    public State m_state = State.Circular;
    /// <summary>
    /// The skill and attack sub-states also start at End.
    /// </summary>
    public SkillState m_skillState = SkillState.End;
    public AttackState m_attackState = AttackState.End;

    public float m_fAttackDelayElapseTime;

    public enum SkillState
    {
        Skill = 0,
        End
    }

    public enum AttackState
    {
        Attack = 0,
        End
    }



}
