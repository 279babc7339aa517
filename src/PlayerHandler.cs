/*
 * Runs the player side of a room-based battle once per frame: movement, targeting, normal attacks,
 * skills, bullets, drops, doors, story and quote zones, and monster buff ticks. The caller drives
 * it through doProcess, doMonsterBuff, resetStatus and doPause, passing the frame's elapsed time,
 * which is stored in m_fElapseTime for the timers. doProcess does nothing until the GameBattle,
 * GameMap, MonsterMap and PlayerMap components on the same object report Ready. On the first such
 * frame it copies XML roots, room lists and scene objects from GameMap, hooks touch input and
 * switches to Ready. Touch callbacks only set flags (m_bTouchMove, m_bSkillClick, m_iNextPlayerId)
 * that the next doProcess consumes, and physics runs on separate collider objects whose positions
 * are copied back onto the sprites. Directions and targeting math use a flipped-y frame (see
 * getTLLocalPos), so a y sign is negated whenever a value goes back into scene coordinates.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

/// <summary>
/// Reads and writes the shared AccData singleton for the active character id, team list, counters
/// and rewards. It shares its monster and room lists by reference with MonsterMap and GameMap, so
/// removing a dead monster here also removes it from MonsterMap's list.
/// </summary>
public class PlayerHandler : MonoBehaviour
{
	/// <summary>
	/// Init lasts until the first doProcess frame in which all four sibling components are Ready;
	/// from then on the state is Ready. resetStatus, doMonsterBuff and doPause return early while
	/// the state is still Init, because the fields they use are only filled by the init block.
	/// </summary>
	public enum State
	{
		Init = 1,
		Ready,
	};
	/// <summary>
	/// Down is set only when a press starts on the joystick object, and Move events steer the
	/// player only while Down. resetStick puts the state back to Up.
	/// </summary>
	public enum TouchState
	{
		Up = 1,
		Down,
	};

	public PlayerHandler.State m_state = PlayerHandler.State.Init;
	public PlayerHandler.TouchState m_touchState = PlayerHandler.TouchState.Up;

	private GameBattle m_gameBattle = null;
	private GameMap m_gameMap = null;
	private MonsterMap m_monsterMap = null;
	private PlayerMap m_playerMap = null;

	private GameObject m_goPlayerSpr = null;

	/// <summary>
	/// Local position of the last Down touch. Walking takes its direction from this point to the
	/// current finger, and a release is counted as a tap when it lands near this point.
	/// </summary>
	private Vector3 m_vDown;
	/// <summary>
	/// Elapsed time of the current frame, handed in by every public entry point before any early
	/// return, and read by the buff, recovery, cooldown and effect timers.
	/// </summary>
	private float m_fElapseTime = 0;
	private float m_fDownTime = 0;
	/// <summary>
	/// Converts degrees to radians for the Mathf.Sin call in the arc test.
	/// </summary>
	private float m_fDegToRad = Mathf.PI/180;
	/// <summary>
	/// Size of one map cell, copied from GameMap during init; it stays 0 before then. It sizes the
	/// player's hit rectangle and sets the sprite depth.
	/// </summary>
	private float m_fCellSize = 0;
	/// <summary>
	/// Scale from distance per frame to Rigidbody2D velocity. Example: a speed of 300 at the fixed
	/// 60 fps gives 5 units per frame, and 5 * 45 = 225 velocity.
	/// </summary>
	private float m_fRBodySpd = 45;
	/// <summary>
	/// Fixed frame rate used to turn per-second speeds into per-frame distances. It is a constant,
	/// not measured from the actual frame time.
	/// </summary>
	private float m_fFps = 60;
	/// <summary>
	/// Distance a chasing drop item moves toward the player each frame. Half of it, 15, is the
	/// pickup radius.
	/// </summary>
	private float m_fMaxSpeed = 30;

	/// <summary>
	/// Same list object as GameMap.m_listRoom, assigned during init.
	/// </summary>
	private List<RoomData> m_listRoom = null;
	private List<GameObject> m_listDropItem;
	private List<GameObject> m_listEffect;
	private List<GameObject> m_listBullet;

	private UIBattle m_uiBattle = null;

	private GameObject m_goWorldScene = null;
	private GameObject m_goEffectScene = null;
	private GameObject m_goFloorScene = null;
	private GameObject m_goColliderScene = null;
	private GameObject m_goJoystick = null;
	private GameObject m_goStick = null;

	private GameObject m_goCharBtn1 = null;
	private GameObject m_goCharBtn2 = null;
	private GameObject m_goCharBtn3 = null;
	private GameObject m_goCharBtn4 = null;

	/// <summary>
	/// Same list object as MonsterMap.m_listCurMonster. Every kill path removes the dead monster
	/// from it, and loops over it step their index back when a call reports a kill.
	/// </summary>
	private List<GameObject> m_listMonster = null;

	private GameObject m_goEffectSprPrefab = null;
	private GameObject m_goDmgTextPrefab = null;
	private GameObject m_goTargetFlagPrefab = null;
	private GameObject m_goDefendSprPrefab = null;
	private GameObject m_goDeadSprPrefab = null;
	private GameObject m_goItemSprPrefab = null;
	private GameObject m_goDebugArcPrefab = null;
	private GameObject m_goDebugCirclePrefab = null;
	private GameObject m_goRewardSprPrefab = null;
	private GameObject m_goQuoteSprPrefab = null;

	/// <summary>
	/// Holds at most one target marker at a time. setAutoTarget clears it before placing a new one,
	/// so only the current target carries a flag.
	/// </summary>
	private GameObject m_goTargetFlag;

	private GameObject m_goWorldCamera;

	private GameMain m_gameMain = null;

	/// <summary>
	/// Character id requested by a button click. doProcess switches when it differs from
	/// AccData.m_iCharId. Start seeds it with the current id so that no switch happens on the first
	/// frame.
	/// </summary>
	private int m_iNextPlayerId = 0;
	/// <summary>
	/// Set by a short tap on release and cleared by doSkillClick at its start, so one tap tries a
	/// skill at most once.
	/// </summary>
	private bool m_bSkillClick = false;
	private Vector3 m_vTouchPos;
	private Vector3 m_vTouchLocalPos;
	/// <summary>
	/// Cleared at the start of every touch event and set only by a Move while the joystick is held.
	/// It therefore stays true between Move events, and walking continues until the next touch
	/// event of any kind.
	/// </summary>
	private bool m_bTouchMove = false;

	private XmlNode m_xmlDoorRoot = null;
	private XmlNode m_xmlCharRoot = null;
	private XmlNode m_xmlBulletRoot = null;
	private XmlNode m_xmlBuffRoot = null;
	private XmlNode m_xmlEffectRoot = null;
	/// <summary>
	/// Same list object as GameMap.m_listVisitedRoom. handlePlayerRoom adds each room the player
	/// enters once.
	/// </summary>
	private List<RoomData> m_listVisitedRoom = null;

	/// <summary>
	/// Loads the world prefabs and caches the sibling battle components. Stage data from GameMap is
	/// not read here, because GameMap may not be Ready yet.
	/// </summary>
	private void Start()
	{
		m_iNextPlayerId = AccData.getInstance().m_iCharId;

		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();

		m_listDropItem = new List<GameObject>();
		m_listEffect = new List<GameObject>();
		m_listBullet = new List<GameObject>();

		m_goItemSprPrefab = Resources.Load<GameObject>("Prefabs/World/ItemSpr");
		m_goEffectSprPrefab = Resources.Load<GameObject>("Prefabs/World/EffectSpr");
		m_goDmgTextPrefab = Resources.Load<GameObject>("Prefabs/World/DmgText");
		m_goTargetFlagPrefab = Resources.Load<GameObject>("Prefabs/World/TargetFlag");
		m_goDefendSprPrefab = Resources.Load<GameObject>("Prefabs/World/DefendSpr");
		m_goDeadSprPrefab = Resources.Load<GameObject>("Prefabs/World/DeadSpr");
		m_goRewardSprPrefab = Resources.Load<GameObject>("Prefabs/World/RewardSpr");
		m_goQuoteSprPrefab = Resources.Load<GameObject>("Prefabs/World/QuoteSpr");

		// All four components must sit on this same GameObject; doProcess checks their states
		// before any other field is used.
		m_gameBattle = this.gameObject.GetComponent<GameBattle>();
		m_gameMap = this.gameObject.GetComponent<GameMap>();
		m_monsterMap = this.gameObject.GetComponent<MonsterMap>();
		m_playerMap = this.gameObject.GetComponent<PlayerMap>();
		m_uiBattle = this.gameObject.GetComponentInChildren<UIBattle>();
	}

	/// <summary>
	/// Rebuilds the active character's current stats for the frame. rebaseStatus is called with the
	/// base data first, then passive skills and support P_STATUS effects run against that result.
	/// If the order were reversed, the rebase would run after the bonuses were applied.
	/// </summary>
	public void resetStatus(float fElapseTime)
	{
		m_fElapseTime = fElapseTime;

		if (this.m_state != PlayerHandler.State.Ready)
		{
			return;
		}

		// Reloads the shared monster list reference, so that this frame's loops work on the list
		// MonsterMap currently exposes.
		this.m_listMonster = this.m_monsterMap.m_listCurMonster;

		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		curTeamData.rebaseStatus(teamData);
		this.handlePassiveSkill();
		this.handleSupportEffect(curTeamData);
	}

	/// <summary>
	/// Ticks the buffs of every live monster. A poison or burn tick can kill a monster, and the
	/// kill path removes it from m_listMonster; the index is then stepped back so the monster that
	/// shifted into that slot is not skipped.
	/// </summary>
	public void doMonsterBuff(float fElapseTime)
	{
		m_fElapseTime = fElapseTime;

		if (this.m_state != PlayerHandler.State.Ready)
		{
			return;
		}

		int i = 0;
		GameObject goMonsterSpr = null;
		WorldMonster worldMonster = null;

		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];
			worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

			doMonsterBuff(goMonsterSpr);

			if (worldMonster.m_bDead)
			{
				i--;
			}
		}
	}

	/// <summary>
	/// Resets all status flags and then sets them again from the buffs that are still active. A
	/// flag therefore holds only while a buff that sets it remains in the list, and expiring a buff
	/// needs no separate undo step.
	/// </summary>
	protected void doMonsterBuff(GameObject goMonsterSpr)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		worldMonster.m_bDaze = false;
		worldMonster.m_bFear = false;
		worldMonster.m_bFreeze = false;
		worldMonster.m_bSilence = false;
		worldMonster.m_bInvincible = false;
		worldMonster.m_bNoConsume = false;

		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;

		// m_listBuff holds the active buffs; m_dictBuff maps a buff to the visual effect object
		// shown for it, if any.
		List<BuffData> listBuff = curMonsterData.m_listBuff;
		Dictionary<BuffData,GameObject> dictBuff = curMonsterData.m_dictBuff;

		int i = 0;
		BuffData buffData = null;

		for (i = 0; i < listBuff.Count; i++)
		{
			buffData = listBuff[i];

			// Both timers advance together. The duration timer decides when the buff expires, and
			// the period timer spaces out repeated effects.
			buffData.m_fDurationElapseTime += m_fElapseTime;
			buffData.m_fPeriodElapseTime += m_fElapseTime;

			// Expired buff: its visual is destroyed if present, and it is removed from the list in
			// place. The index then steps back so the next buff, now in this slot, is still
			// processed this frame.
			if (buffData.m_fDurationElapseTime >= buffData.m_fDuration)
			{
				if (dictBuff.ContainsKey(buffData))
				{
					UnityEngine.Object.Destroy(dictBuff[buffData]);
					dictBuff.Remove(buffData);
				}

				listBuff.Remove(buffData);
				i--;
			}
			else
			{
				// The visual is destroyed once all its animations have ended, even though the buff
				// is still running. doBuffEffect creates a fresh one on the next tick because the
				// dictionary no longer has the key, so the visual keeps replaying.
				if ((dictBuff.ContainsKey(buffData)) && (this.chkEffectEnd(dictBuff[buffData])))
				{
					UnityEngine.Object.Destroy(dictBuff[buffData]);
					dictBuff.Remove(buffData);
				}

				// A period of 0 applies the effect every frame. A positive period applies it each
				// time the timer reaches the period and then resets the timer to 0, so any
				// overshoot is dropped; with period 1 and 0.016 s frames it fires about every 63
				// frames. A negative period never fires.
				if (buffData.m_fPeriod == 0)
				{
					this.doBuffEffect(goMonsterSpr, buffData);
				}
				else if ((buffData.m_fPeriod > 0) && (buffData.m_fPeriodElapseTime >= buffData.m_fPeriod))
				{
					buffData.m_fPeriodElapseTime = 0;
					this.doBuffEffect(goMonsterSpr, buffData);
				}
			}
		}
	}

	/// <summary>
	/// Applies one buff tick to a monster by type name. Flag types only set the flag that
	/// doMonsterBuff cleared earlier in the frame; POISON and BURN deal damage; STATUS and
	/// RECOVER_HP change current stats. Unknown types do nothing here, apart from the visual below.
	/// </summary>
	protected void doBuffEffect(GameObject goMonsterSpr, BuffData buffData)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;
		string strBuffType = buffData.m_strBuffType;

		if ((strBuffType.Equals("POISON")) || (strBuffType.Equals("BURN")))
		{
			float fAts = monsterData.m_fAts;
			// The "ats" attribute is either a percentage of the monster's base ats (from
			// m_baseMonsterData, not the current data) or a flat amount. Example: "20%" with a
			// base ats of 150 deals 30; "12" deals 12.
			string strPercent = buffData.m_xmlEffect.Attributes["ats"].Value;
			float fTotalDmg = 0;

			if (strPercent.IndexOf("%") != -1)
			{
				fTotalDmg = fAts * (float.Parse(strPercent.Replace("%", string.Empty)) / 100f);
			}
			else
			{
				fTotalDmg = float.Parse(strPercent);
			}

			this.doBuffAttackDamage(goMonsterSpr, fTotalDmg);
		}
		else if (strBuffType.Equals("DAZE"))
		{
			worldMonster.m_bDaze = true;
		}
		else if (strBuffType.Equals("FEAR"))
		{
			worldMonster.m_bFear = true;
		}
		else if (strBuffType.Equals("FREEZE"))
		{
			worldMonster.m_bFreeze = true;
		}
		else if (strBuffType.Equals("SILENCE"))
		{
			worldMonster.m_bSilence = true;
		}
		else if (strBuffType.Equals("NO_CONSUME"))
		{
			worldMonster.m_bNoConsume = true;
		}
		else if (strBuffType.Equals("INVINCIBLE"))
		{
			worldMonster.m_bInvincible = true;
		}
		else if ((strBuffType.Equals("STATUS")) && (buffData.m_xmlEffect != null))
		{
			this.handleMonsterStatusEffect(goMonsterSpr, buffData.m_xmlEffect);
		}
		else if ((strBuffType.Equals("RECOVER_HP")) && (buffData.m_xmlEffect != null))
		{
			this.handleMonsterRecoverHpBuff(goMonsterSpr, buffData.m_xmlEffect);
		}

		// The visual is created only once per buff, on the first tick with no visual stored, and
		// only when the buff has a sprite id. It is placed on the monster's effect layer and keyed
		// by the buff, so doMonsterBuff can destroy it later.
		if ((curMonsterData.m_dictBuff.ContainsKey(buffData) == false) && (buffData.m_iSprId != 0))
		{
			GameObject goBuffEffectSpr = this.getBuffEffectSpr(buffData.m_iSprId, "release", worldMonster.m_goEffect);
			curMonsterData.m_dictBuff[buffData] = goBuffEffectSpr;
		}
	}

	/// <summary>
	/// Heals a monster from the "hp" attribute, either a percentage of current max HP or a flat
	/// amount, and caps the result at max HP. Example: "10%" with max HP 500 adds 50, so 480 HP
	/// becomes 500, not 530.
	/// </summary>
	protected void handleMonsterRecoverHpBuff(GameObject goMonsterSpr, XmlNode xmlEffect)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;

		string strPercent = xmlEffect.Attributes["hp"].Value;
		float fTotalHp = 0;

		if (strPercent.IndexOf("%") != -1)
		{
			fTotalHp = curMonsterData.m_fMaxHp * (float.Parse(strPercent.Replace("%", string.Empty)) / 100f);
		}
		else
		{
			fTotalHp = float.Parse(strPercent);
		}

		curMonsterData.m_fHp += fTotalHp;
		curMonsterData.m_fHp = Mathf.Min(curMonsterData.m_fHp, curMonsterData.m_fMaxHp);
	}

	/// <summary>
	/// Builds a buff visual from the buff XML entry with the given id. The prefab has a top and a
	/// bottom layer, and each layer is hidden when the XML lacks "top_"/"bot_" plus the action;
	/// otherwise it is animated from the shared texture. No end callback is added, so the caller
	/// owns the object's lifetime, which doMonsterBuff manages through m_dictBuff.
	/// </summary>
	protected GameObject getBuffEffectSpr(int buffId, string strAction, GameObject goEffectLayer)
	{
		XmlNode xmlEffect = XMLManager.getInstance().getElementById(this.m_xmlBuffRoot, buffId.ToString());

		string strTexName = xmlEffect.Attributes["tex_name"].Value;
		GameObject goEffectSpr = UnityEngine.Object.Instantiate(this.m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

		goEffectSpr.transform.parent = goEffectLayer.transform;
		goEffectSpr.transform.localPosition = new Vector3(0, 0, 0);
		goEffectSpr.transform.localScale = new Vector3(1, 1, 1);
	
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

		XmlNode xmlTopEffect = XMLManager.getInstance().getElementById(xmlEffect, "top_" + strAction);
		XmlNode xmlBotEffect = XMLManager.getInstance().getElementById(xmlEffect, "bot_" + strAction);

		if (xmlTopEffect == null)
		{
			worldEffect.m_goTopEffect.SetActive(false);
		}
		else
		{
			GameSprite topSprite = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();

			topSprite.m_strAction = "top_" + strAction;
			topSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
			topSprite.play();
		}
		
		if (xmlBotEffect == null)
		{
			worldEffect.m_goBotEffect.SetActive(false);
		}
		else
		{
			GameSprite botSprite = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();

			botSprite.m_strAction = "bot_" + strAction;
			botSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
			botSprite.play();
		}

		return goEffectSpr;
	}

	/// <summary>
	/// Applies buff damage to a monster. The amount is floored and raised to at least 1 (0.4
	/// becomes 1, 7.9 becomes 7). There is no miss roll and no defense. On a kill it runs the same
	/// bookkeeping as the other damage paths, except that the player's current target is left
	/// untouched.
	/// </summary>
	protected void doBuffAttackDamage(GameObject goMonsterSpr, float fTotalDmg)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;

		int iTotalDmg = Mathf.FloorToInt(fTotalDmg);
		iTotalDmg = Mathf.Max(1, iTotalDmg);

		curMonsterData.m_fHp -= iTotalDmg;
		worldMonster.m_fTakeDmg += iTotalDmg;

		this.showDmgText(goMonsterSpr, iTotalDmg);

		// Kill bookkeeping: the room's monster count drops, and at zero the room's locked doors
		// open. The monster is flagged dead and removed from the shared list, which is the removal
		// the caller's index step-back relies on. The boss flag and global count are updated, then
		// the death effect and any drops play.
		if (curMonsterData.m_fHp <= 0)
		{
			worldMonster.m_roomData.m_iMonsterNum--;

			if (worldMonster.m_roomData.m_iMonsterNum <= 0)
			{
				this.clearWorldDoor(worldMonster.m_roomData);
			}

			worldMonster.m_bDead = true;
			this.m_listMonster.Remove(goMonsterSpr);

			if (curMonsterData.m_bBoss == true)
			{
				AccData.getInstance().m_bKillBoss = true;
			}

			AccData.getInstance().m_iMonsterNum--;
			this.showDeadEffect(goMonsterSpr);

			if (worldMonster.m_jDropItem != null)
			{
				this.doDropReward(goMonsterSpr);
			}

			if (worldMonster.m_listDropItem != null)
			{
				this.doDropItem(goMonsterSpr);
			}
		}
		else
		{
			this.showHurtEffect(goMonsterSpr);
		}
	}

	/// <summary>
	/// Prepares every team member at battle start. WorldPlayer.m_baseTeamData is pointed at each
	/// member in turn, because handlePassiveSkill reads the member through it. HP and TP are then
	/// filled to their maxima, which the bonuses just applied may have raised. Afterwards the
	/// active character is restored; character ids are 1-based, hence the -1.
	/// </summary>
	public void resetPlayerHp()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		int i = 0;
		TeamData teamData = null;
		TeamData curTeamData = null;
		int iTeamMemberNum = AccData.getInstance().m_listTeamData.Count;

		for (i = 0; i < iTeamMemberNum; i++)
		{
			teamData = AccData.getInstance().m_listTeamData[i];
			curTeamData = teamData.m_curData;

			worldPlayer.m_baseTeamData = teamData;
			this.handlePassiveSkill();
			this.handleSupportEffect(curTeamData);

			curTeamData.m_fHp = curTeamData.m_fMaxHp;
			curTeamData.m_fTp = curTeamData.m_fMaxTp;
		}

		worldPlayer.m_baseTeamData = AccData.getInstance().m_listTeamData[AccData.getInstance().m_iCharId - 1];
	}

	/// <summary>
	/// Stops input and the player's physics body, so the player does not keep sliding while the
	/// battle is paused.
	/// </summary>
	public void doPause()
	{
		if (this.m_state != PlayerHandler.State.Ready)
		{
			return;
		}

		this.resetStick();

		GameObject goColliderSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Rigidbody2D rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = Vector2.zero;
	}

	/// <summary>
	/// Per-frame entry point. It returns until all four sibling components are Ready. The init
	/// block then runs once, and afterwards the steps run in a fixed order: character switch, touch
	/// input, sprite following the physics body, camera, living-player logic, and finally effects.
	/// </summary>
	public void doProcess(float fElapseTime)
	{
		m_fElapseTime = fElapseTime;

		if (this.m_gameBattle.m_state != GameBattle.State.Ready)
		{
			return;
		}

		if (this.m_gameMap.m_state != GameMap.State.Ready)
		{
			return;
		}

		if (this.m_monsterMap.m_state != MonsterMap.State.Ready)
		{
			return;
		}

		if (this.m_playerMap.m_state != PlayerMap.State.Ready)
		{
			return;
		}

		// One-time setup. Stage data is copied from GameMap here rather than in Start, because
		// GameMap only has it once its state is Ready.
		if (this.m_state == PlayerHandler.State.Init)
		{
			this.m_xmlDoorRoot = this.m_gameMap.m_xmlDoorRoot;
			this.m_xmlCharRoot = this.m_gameMap.m_xmlCharRoot;
			this.m_xmlBulletRoot = this.m_gameMap.m_xmlBulletRoot;
			this.m_xmlBuffRoot = this.m_gameMap.m_xmlBuffRoot;
			this.m_xmlEffectRoot = this.m_gameMap.m_xmlEffectRoot;

			this.m_fCellSize = this.m_gameMap.m_fCellSize;
			this.m_listRoom = this.m_gameMap.m_listRoom;
			this.m_listVisitedRoom = this.m_gameMap.m_listVisitedRoom;
			this.m_listMonster = this.m_monsterMap.m_listCurMonster;

			this.m_goWorldScene = this.m_gameMap.m_goWorldScene;
			this.m_goEffectScene = this.m_gameMap.m_goEffectScene;
			this.m_goWorldCamera = this.m_gameMap.m_goWorldCamera;
			this.m_goFloorScene = this.m_gameMap.m_goFloorScene;
			this.m_goColliderScene = this.m_gameMap.m_goColliderScene;

			// All four listeners share one callback, which branches on the event type.
			this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(this.doTouchCallback);
			this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Up).addCallback(this.doTouchCallback);
			this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(this.doTouchCallback);
			this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);

			this.m_goJoystick = this.m_uiBattle.m_goJoystick;
			this.m_goStick = this.m_uiBattle.m_goStick;
			this.m_goPlayerSpr = this.m_playerMap.m_goPlayerSpr;

			this.m_goCharBtn1 = this.m_uiBattle.m_goCharBtn1;
			this.m_goCharBtn2 = this.m_uiBattle.m_goCharBtn2;
			this.m_goCharBtn3 = this.m_uiBattle.m_goCharBtn3;
			this.m_goCharBtn4 = this.m_uiBattle.m_goCharBtn4;

			// Needs m_goPlayerSpr, which was assigned just above.
			this.resetPlayerHp();

			this.m_state = PlayerHandler.State.Ready;
		}

		if (this.m_state == PlayerHandler.State.Ready)
		{
			// The switch is made here, not in the touch callback. changePlayer ignores a member
			// with no HP and leaves m_iNextPlayerId unchanged, so the request is retried every
			// frame until that member has HP or another button is clicked.
			if (this.m_iNextPlayerId != AccData.getInstance().m_iCharId)
			{
				this.changePlayer(this.m_iNextPlayerId);
			}

			if (this.m_bTouchMove == true)
			{
				this.doPlayerWalk();
			}

			if (this.m_bSkillClick == true)
			{
				this.doSkillClick();
			}

			// Copies the physics body position to the sprite first, so the camera centers on this
			// frame's position.
			this.updateCharPos();
			this.centerOnChar();

			WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
			
			if (worldPlayer.m_bDead == false)
			{
				// The attack timer advances only while the player is alive. Normal attacks, box
				// opening and fragile breaking each fire once it reaches 1 / attack speed.
				worldPlayer.m_fAttackElapseTime += m_fElapseTime;
				this.handlePlayerRoom();
				this.setAutoTarget();
				this.handleSkillCD();

				this.handleRecoverMp();
				this.handleRecoverRp();
				this.handleRecoverSp();
				this.handleRecoverTp();

				this.handleWorldDoor();
				this.handleWorldQuote();
				this.handleWorldStory();
				// Runs before handlePlayerStand, so a daze or freeze in that step can zero the
				// knockback velocity set here.
				this.handlePlayerPush();

				this.handleWorldBullet();
				this.handleSkillAttack();
				this.handlePlayerStand();
				this.handleWorldDrop();
			}

			// Runs even while the player is dead, so skill effects already in flight still move,
			// hit and clean up.
			this.handleWorldEffect();
		}
	}

	/// <summary>
	/// Uses one tap to try the active skill. It does nothing while the player is dead, dazed,
	/// feared or silenced, while on cooldown, or without enough of the character's resource.
	/// Otherwise it turns the player from the stick toward the tap, pays the cost, then casts.
	/// </summary>
	protected void doSkillClick()
	{
		this.m_bSkillClick = false;

		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();

		if ((worldPlayer.m_bDead == true) || (worldPlayer.m_bDaze == true) || (worldPlayer.m_bFear == true) || (worldPlayer.m_bSilence == true) || (this.chkSkillCD() == false) || (this.chkSkillNeed() == false))
		{
			return;
		}

		Vector3 vTouchLocalPos = this.m_goWorldScene.transform.InverseTransformPoint(this.m_vTouchPos);
		Vector3 vStickLocalPos = this.m_goWorldScene.transform.InverseTransformPoint(this.m_goStick.transform.position);

		// Both points are taken into world-scene local space and y is negated to match the flipped
		// frame that getAngle expects. The skill code aims at the current target if there is one;
		// this facing only decides the direction when there is none.
		Vector3 vDeltaPos = VectorMath.getInstance().minus(new Vector3(vTouchLocalPos.x, -vTouchLocalPos.y, 0), new Vector3(vStickLocalPos.x, -vStickLocalPos.y, 0));
		vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);

		float fAngle = this.getAngle(vDeltaPos);
		this.setPlayerRotate(this.m_goPlayerSpr, fAngle);

		this.doSkillNeed();
		this.doSkillAttack();

		this.m_gameMain.playAudioFx("fx7");
	}

	/// <summary>
	/// Makes the first room whose bounds contain the player's flipped position the current room and
	/// records it as visited once. If no room contains the player, the previous room stays current.
	/// </summary>
	protected void handlePlayerRoom()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		Vector3 vLocalPos = this.m_goPlayerSpr.transform.localPosition;
		int i = 0;
		RoomData roomData = null;
		int iRoomNum = this.m_listRoom.Count;

		for (i = 0; i < iRoomNum; i++)
		{
			roomData = this.m_listRoom[i];

			if (roomData.m_rcWorldBounds.Contains(new Vector2(vLocalPos.x, -vLocalPos.y)) == true)
			{
				worldPlayer.m_roomData = roomData;

				if (this.m_listVisitedRoom.Contains(roomData) == false)
				{
					this.m_listVisitedRoom.Add(roomData);
				}

				break;
			}
		}
	}

	/// <summary>
	/// Moves every player bullet for one frame. doBulletChaseAction returns false after the bullet
	/// has hit or expired; the bullet is removed here and the index stepped back to account for the
	/// shift.
	/// </summary>
	protected void handleWorldBullet()
	{
		int i = 0;
		GameObject goBulletSpr = null;

		for (i = 0; i < this.m_listBullet.Count; i++)
		{
			goBulletSpr = this.m_listBullet[i];

			this.updateBulletPos(goBulletSpr);
			
			if (this.doBulletChaseAction(goBulletSpr) == false)
			{
				this.m_listBullet.Remove(goBulletSpr);
				
				i--;
			}
		}
	}

	/// <summary>
	/// Copies the collider's physics position onto the sprite and keeps the sprite's own z, so draw
	/// order is not disturbed.
	/// </summary>
	protected void updateBulletPos(GameObject goBulletSpr)
	{
		GameObject goColliderSpr = goBulletSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Vector3 vPBody = goColliderSpr.transform.localPosition;
		Vector3 vPos = goBulletSpr.transform.localPosition;

		goBulletSpr.transform.localPosition = new Vector3(vPBody.x, vPBody.y, vPos.z);
	}

	/// <summary>
	/// Moves one bullet and returns false once it is finished. A bullet hits the first monster in
	/// list order within half of its size, not only the monster it was fired at. On a hit or on
	/// expiry, the collider is destroyed and the bullet object goes back to the pool under
	/// "PBullet" plus its id.
	/// </summary>
	protected bool doBulletChaseAction(GameObject goBulletSpr)
	{
		WorldBullet worldBullet = goBulletSpr.GetComponent<WorldBullet>();
		GameObject goColliderSpr = goBulletSpr.GetComponent<WorldCollider>().m_goColliderSpr;

		int i = 0;
		GameObject goMonsterSpr = null;
		GameObject goCurMonster = null;

		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];

			if (this.isMonsterInView(goBulletSpr, goMonsterSpr, worldBullet.m_fAtkDis))
			{
				goCurMonster = goMonsterSpr;
				break;
			}
		}

		if (goCurMonster != null)
		{
			UnityEngine.Object.Destroy(goBulletSpr.GetComponent<WorldCollider>());
			UnityEngine.Object.Destroy(goColliderSpr);
			ObjectPool.getInstance().pushObject("PBullet" + worldBullet.m_iBulletId, goBulletSpr);

			this.doNormalAttackDamage(goCurMonster);
			return false;
		}

		// Distance per frame at the fixed 60 fps. The direction is (0,-1) rotated by the bullet's
		// angle in the flipped frame; the velocity's y is negated to go back to scene coordinates.
		// Example: speed 600 gives 10 per frame and a velocity magnitude of 450.
		float fDis = worldBullet.m_fSpeed / this.m_fFps;

		Vector3 vDir = new Vector3(0, -1, 0);
		Vector3 vDeltaPos = VectorMath.getInstance().rotate(vDir, worldBullet.m_fRotate);
		vDeltaPos.Normalize();

		Rigidbody2D rBody = null;
		WorldColliderHit worldColliderHit = goColliderSpr.GetComponent<WorldColliderHit>();

		worldBullet.m_fDistance += fDis;

		// The bullet expires when its accumulated travel reaches its range or when its collider
		// has flagged a wall hit.
		if (worldBullet.m_fDistance >= worldBullet.m_fTotalDis || worldColliderHit.m_bHitWall)
		{
			UnityEngine.Object.Destroy(goBulletSpr.GetComponent<WorldCollider>());
			UnityEngine.Object.Destroy(goColliderSpr);
			UnityEngine.Object.Destroy(goBulletSpr.GetComponent<WorldCollider>());
			ObjectPool.getInstance().pushObject("PBullet" + worldBullet.m_iBulletId, goBulletSpr);

			return false;
		}

		rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fDis * this.m_fRBodySpd, -vDeltaPos.y * fDis * this.m_fRBodySpd);
		return true;
	}

	/// <summary>
	/// Applies and decays knockback on the player. Pushes below 1 are ignored, and pushes above 30
	/// are scaled down to 30. The velocity is the push times 45, and the push then loses 20% per
	/// frame. Example: 10, 8, 6.4 and so on reach 1 or less after 11 frames, when the push and the
	/// velocity are zeroed.
	/// </summary>
	protected void handlePlayerPush()
	{
		float fMinMag = 1f;
		float fAccXY = 0.2f;
		float fMaxMag = 30f;

		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		// Vector3 is a struct, so vPush is a copy and must be written back to m_vPush below for
		// the decay to persist.
		Vector3 vPush = worldPlayer.m_vPush;

		if (vPush.magnitude >= fMinMag)
		{
			if (vPush.magnitude > fMaxMag)
			{
				vPush.Normalize();

				vPush.x *= fMaxMag;
				vPush.y *= fMaxMag;
			}

			GameObject goColliderSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
			Rigidbody2D rBody = goColliderSpr.GetComponent<Rigidbody2D>();

			rBody.velocity = Vector2.zero;
			rBody.velocity = new Vector2(vPush.x * this.m_fRBodySpd, vPush.y * this.m_fRBodySpd);

			Vector3 vAccP = new Vector3(-vPush.x, -vPush.y, 0);

			vAccP.x *= fAccXY;
			vAccP.y *= fAccXY;

			vPush.x += vAccP.x;
			vPush.y += vAccP.y;

			if (vPush.magnitude <= fMinMag)
			{
				worldPlayer.m_vPush = new Vector3(0, 0, 0);
				rBody.velocity = Vector2.zero;
			}
			else
			{
				worldPlayer.m_vPush = vPush;
			}
		}
	}

	/// <summary>
	/// Restores 2 MP for each full second of accumulated time, capped at max MP. The timer resets
	/// to 0 instead of subtracting the period, so time beyond the second is lost. This affects only
	/// the active character.
	/// </summary>
	protected void handleRecoverMp()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;
		float fPeriod = 1;

		worldPlayer.m_fMpElapseTime += m_fElapseTime;

		if (worldPlayer.m_fMpElapseTime >= fPeriod)
		{
			worldPlayer.m_fMpElapseTime = 0;
			curTeamData.m_fMp += 2;
			curTeamData.m_fMp = Mathf.Min(curTeamData.m_fMp, curTeamData.m_fMaxMp);
		}
	}

	/// <summary>
	/// Drains RP by 1 every 3 seconds, down to 0. Every normal or skill hit adds 2 RP and resets
	/// this timer, so the drain starts only after 3 seconds without a hit.
	/// </summary>
	protected void handleRecoverRp()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;
		float fPeriod = 3;

		worldPlayer.m_fRpElapseTime += m_fElapseTime;

		if (worldPlayer.m_fRpElapseTime >= fPeriod)
		{
			worldPlayer.m_fRpElapseTime = 0;
			curTeamData.m_fRp -= 1;
			curTeamData.m_fRp = Mathf.Max(0, curTeamData.m_fRp);
		}
	}

	/// <summary>
	/// Every 2 seconds, SP rises by 10 (capped at max) while a monster is targeted, and falls by 5
	/// (down to 0) otherwise. The timer runs in both cases, so switching targets does not restart
	/// it.
	/// </summary>
	protected void handleRecoverSp()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;
		float fPeriod = 2;

		worldPlayer.m_fSpElapseTime += m_fElapseTime;

		if (worldPlayer.m_goTargetMonsterSpr != null)
		{
			if (worldPlayer.m_fSpElapseTime >= fPeriod)
			{
				worldPlayer.m_fSpElapseTime = 0;
				curTeamData.m_fSp += 10;
				curTeamData.m_fSp = Mathf.Min(curTeamData.m_fSp, curTeamData.m_fMaxSp);
			}
		}
		else
		{
			if (worldPlayer.m_fSpElapseTime >= fPeriod)
			{
				worldPlayer.m_fSpElapseTime = 0;
				curTeamData.m_fSp -= 5;
				curTeamData.m_fSp = Mathf.Max(0, curTeamData.m_fSp);
			}
		}
	}

	/// <summary>
	/// Grants 5 TP, capped at max, once 128 units have been walked. doPlayerWalk adds each frame's
	/// move distance. The counter is reset to 0, so any distance beyond 128 does not carry over.
	/// </summary>
	protected void handleRecoverTp()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if (worldPlayer.m_fMoveDistance >= 128 * 1)
		{
			worldPlayer.m_fMoveDistance = 0;
			curTeamData.m_fTp += 5;
			curTeamData.m_fTp = Mathf.Min(curTeamData.m_fTp, curTeamData.m_fMaxTp);
		}
	}

	/// <summary>
	/// Counts the active character's skill cooldown down by the frame time and stops at 0;
	/// chkSkillCD allows a skill only at 0.
	/// </summary>
	protected void handleSkillCD()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if (curTeamData.m_fCDRemainTime > 0)
		{
			curTeamData.m_fCDRemainTime -= m_fElapseTime;
			curTeamData.m_fCDRemainTime = Mathf.Max(0, curTeamData.m_fCDRemainTime);
		}
	}

	/// <summary>
	/// Switches to the next living team member, wrapping past the last id to 1 and checking each of
	/// the other members once. Example with 4 members and current id 3: tries 4, then 1, then 2. If
	/// no other member has HP, nothing changes.
	/// </summary>
	protected void changeNextPlayer()
	{
		int iCharId = AccData.getInstance().m_iCharId;
		TeamData teamData = null;
		TeamData curTeamData = null;
		int iTeamMemberNum = AccData.getInstance().m_listTeamData.Count;
		int i = 0;

		for (i = 1; i <= iTeamMemberNum - 1; i++)
		{
			iCharId += 1;

			if (iCharId > iTeamMemberNum)
			{
				iCharId = 1;
			}

			// The names are swapped here: curTeamData holds the list entry and teamData its
			// m_curData. The HP check reads the current data.
			curTeamData = AccData.getInstance().m_listTeamData[iCharId - 1];
			teamData = curTeamData.m_curData;

			if (teamData.m_fHp > 0)
			{
				this.changePlayer(iCharId);
				break;
			}
		}
	}

	/// <summary>
	/// Makes the given 1-based character active unless it is already active or has no current HP.
	/// It rebinds WorldPlayer to the member's data, clears the dead flag and loads the character's
	/// sprite by id. It then clears WorldEffect children from the effect layer, replaces the
	/// member's buff-visual dictionary with an empty one, and tells the battle UI.
	/// </summary>
	protected void changePlayer(int iCharId)
	{
		if (iCharId == AccData.getInstance().m_iCharId)
		{
			return;
		}

		TeamData teamData = AccData.getInstance().m_listTeamData[iCharId - 1];
		TeamData curTeamData = teamData.m_curData;

		if (curTeamData.m_fHp <= 0)
		{
			return;
		}

		AccData.getInstance().m_iCharId = iCharId;

		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();

		worldPlayer.m_baseTeamData = teamData;
		worldPlayer.m_goSpr.SetActive(true);
		worldPlayer.m_bDead = false;

		XmlNode xmlChar = XMLManager.getInstance().getElementById(this.m_xmlCharRoot, iCharId.ToString());

		var strTexName = xmlChar.Attributes["tex_name"].Value;
		GameSprite gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();

		gameSprite.m_strAction = "stand";
		gameSprite.initSprite(xmlChar, UpdateManager.getInstance().getSpriteAsset(strTexName));
		gameSprite.play();

		GeneralManager.getInstance().clearChild(worldPlayer.m_goEffect, typeof(WorldEffect));
		
		curTeamData.m_dictBuff = new Dictionary<BuffData,GameObject>(); //Reset buff status
		this.m_uiBattle.changeChar(iCharId);
	}

	/// <summary>
	/// Returns the player to the stand animation when no skill is running and either the current
	/// animation has ended or the stick was released mid-walk. Daze or freeze zeroes the body's
	/// velocity every frame, which overrides walking and knockback.
	/// </summary>
	protected void handlePlayerStand()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if (curTeamData.m_skillState == TeamData.SkillState.None)
		{
			GameSprite gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();

			if (gameSprite.m_state == GameSprite.State.End)
			{
				this.changeAction(this.m_goPlayerSpr, "stand", 0);
			}
			else if ((this.m_touchState == PlayerHandler.TouchState.Up) && (this.getAction(this.m_goPlayerSpr).Equals("walk")))
			{
				this.changeAction(this.m_goPlayerSpr, "stand", 0);
			}
		}

		if ((worldPlayer.m_bDaze == true) || (worldPlayer.m_bFreeze == true))
		{
			GameObject goColliderSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
			Rigidbody2D rBody = goColliderSpr.GetComponent<Rigidbody2D>();
			rBody.velocity = Vector2.zero;
		}
	}

	/// <summary>
	/// Picks the player's target for the frame and acts on it. Monsters and fragile objects count
	/// only within half the view distance; the room's box counts at any distance. A missing
	/// candidate gets a distance of 99999.
	/// </summary>
	protected void setAutoTarget()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		Vector3 vPlayerLocalPos = this.m_goPlayerSpr.transform.localPosition;

		float fMinMonsterDis = 99999;

		GameObject goMonsterSpr = this.getTargetMonsterSpr(curTeamData.m_fViewDis);
		
		if (goMonsterSpr != null)
		{
			Vector3 vMonsterLocalPos = goMonsterSpr.transform.localPosition;
			Vector3 vDeltaPos = VectorMath.getInstance().minus(vMonsterLocalPos, vPlayerLocalPos);
			
			fMinMonsterDis = VectorMath.getInstance().magnitude(vDeltaPos);
		}

		float fMinFragileDis = 99999;

		GameObject goFragileSpr = this.getTargetFragileSpr(curTeamData.m_fViewDis);
		
		if (goFragileSpr != null)
		{
			Vector3 vMonsterLocalPos = goFragileSpr.transform.localPosition;
			Vector3 vDeltaPos = VectorMath.getInstance().minus(vMonsterLocalPos, vPlayerLocalPos);

			fMinFragileDis = VectorMath.getInstance().magnitude(vDeltaPos);
		}

		float fMinBoxDis = 99999;
		GameObject goBoxSpr = worldPlayer.m_roomData.m_goBoxSpr;

		if (goBoxSpr != null)
		{
			Vector3 vBoxLocalPos = goBoxSpr.transform.localPosition;
			Vector3 vDeltaPos = VectorMath.getInstance().minus(vBoxLocalPos, vPlayerLocalPos);

			fMinBoxDis = VectorMath.getInstance().magnitude(vDeltaPos);
		}
		
		// Priority: a fragile object strictly nearer than both the box and the monster wins, then
		// a box strictly nearer than the other two, then any monster in view. Example: monster
		// 200, fragile 150, no box: the fragile object is chosen. Ties fall through to the later
		// branches.
		if ((fMinFragileDis < fMinBoxDis) && (fMinFragileDis < fMinMonsterDis))
		{
			if (goFragileSpr != null)
			{
				// The marker is rebuilt only when the target actually changes, so the same target
				// keeps its flag from frame to frame.
				if (goFragileSpr != worldPlayer.m_goTargetFragileSpr)
				{
					this.clearTargetFlag();

					worldPlayer.m_goTargetMonsterSpr = null;
					worldPlayer.m_goTargetBoxSpr = null;
					worldPlayer.m_goTargetFragileSpr = goFragileSpr;

					this.setTargetFlag(goFragileSpr);
				}
			}
			else
			{
				this.clearTargetFlag();
				
				worldPlayer.m_goTargetMonsterSpr = null;
				worldPlayer.m_goTargetBoxSpr = goBoxSpr;
				worldPlayer.m_goTargetFragileSpr = null;
			}	
		}
		else if ((fMinBoxDis < fMinFragileDis) && (fMinBoxDis < fMinMonsterDis))
		{
			if (goBoxSpr != null)
			{
				if (goBoxSpr != worldPlayer.m_goTargetBoxSpr)
				{
					this.clearTargetFlag();
					
					worldPlayer.m_goTargetMonsterSpr = null;
					worldPlayer.m_goTargetBoxSpr = goBoxSpr;
					worldPlayer.m_goTargetFragileSpr = null;
					
					this.setTargetFlag(goBoxSpr);
				}
			}
			else
			{
				this.clearTargetFlag();
				
				worldPlayer.m_goTargetMonsterSpr = null;
				worldPlayer.m_goTargetBoxSpr = goBoxSpr;
				worldPlayer.m_goTargetFragileSpr = null;
			}
		}
		else if (goMonsterSpr != null)
		{
			if (goMonsterSpr != worldPlayer.m_goTargetMonsterSpr)
			{
				this.clearTargetFlag();
				
				worldPlayer.m_goTargetMonsterSpr = goMonsterSpr;
				worldPlayer.m_goTargetBoxSpr = null;
				worldPlayer.m_goTargetFragileSpr = null;
				
				this.setTargetFlag(goMonsterSpr);
			}
		}
		else
		{
			// With nothing else chosen, the room's box, which may be null, is kept as the target
			// without a marker; it is opened only once it comes within attack range below.
			this.clearTargetFlag();
			
			worldPlayer.m_goTargetMonsterSpr = null;
			worldPlayer.m_goTargetBoxSpr = goBoxSpr;
			worldPlayer.m_goTargetFragileSpr = null;
		}

		// Acts on the chosen target. Monsters are handed to doNormalAttack, which applies its own
		// range rules. Fragile objects and boxes are used only when within half the attack
		// distance.
		if (worldPlayer.m_goTargetMonsterSpr != null)
		{
			WorldMonster worldMonster = worldPlayer.m_goTargetMonsterSpr.GetComponent<WorldMonster>();

			if ((worldPlayer.m_bDead == false) && (worldPlayer.m_bDaze == false) && (worldPlayer.m_bFear == false) && (worldMonster.m_bDead == false))
			{
				this.doNormalAttack();
			}
		}
		else if (worldPlayer.m_goTargetFragileSpr != null)
		{
			if (this.isMonsterInView(this.m_goPlayerSpr, worldPlayer.m_goTargetFragileSpr, curTeamData.m_fAtkDis))
			{
				this.doFragileBreak();
			}
		}
		else if (worldPlayer.m_goTargetBoxSpr != null)
		{
			if (this.isMonsterInView(this.m_goPlayerSpr, worldPlayer.m_goTargetBoxSpr, curTeamData.m_fAtkDis))
			{
				this.doBoxOpen();
			}
		}
	}

	/// <summary>
	/// Breaks the targeted fragile object once the attack timer reaches 1 / attack speed, then
	/// resets the timer. The object is removed from the room's list so it cannot be targeted again.
	/// The attack animation lasts at most 0.5 s: attack speed 2 gives 0.5, attack speed 1 still
	/// plays in 0.5. If an attack animation is already showing, it restarts instead.
	/// </summary>
	protected void doFragileBreak()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		float fPeriod = 1 / curTeamData.m_fAtkSpd;
		RoomData roomData = worldPlayer.m_roomData;

		if (worldPlayer.m_fAttackElapseTime >= fPeriod)
		{
			worldPlayer.m_fAttackElapseTime = 0;
			
			GameObject goFragileSpr = worldPlayer.m_goTargetFragileSpr;
			WorldItem worldItem = goFragileSpr.GetComponent<WorldItem>();
			GameSprite gameSprite = worldItem.m_goSpr.GetComponent<GameSprite>();
			gameSprite.changeAction("break");

			roomData.m_listFragile.Remove(goFragileSpr);

			if (curTeamData.m_skillState == TeamData.SkillState.None)
			{
				if (this.getAction(this.m_goPlayerSpr).Equals("attack") == false)
				{
					fPeriod = Mathf.Min(fPeriod, 0.5f);
					this.changeAction(this.m_goPlayerSpr, "attack", fPeriod);
				}
				else
				{
					worldPlayer.m_goSpr.GetComponent<GameSprite>().initAction();
					worldPlayer.m_goSpr.GetComponent<GameSprite>().play();
				}
			}
		}
	}

	/// <summary>
	/// Opens the targeted box on the same attack timer as breaking fragile objects. The room's box
	/// is cleared so it is not targeted again, and the global opened-box count goes up.
	/// </summary>
	protected void doBoxOpen()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		float fPeriod = 1 / curTeamData.m_fAtkSpd;
		RoomData roomData = worldPlayer.m_roomData;

		if (worldPlayer.m_fAttackElapseTime >= fPeriod)
		{
			worldPlayer.m_fAttackElapseTime = 0;

			GameObject goBoxSpr = worldPlayer.m_goTargetBoxSpr;
			WorldItem worldItem = goBoxSpr.GetComponent<WorldItem>();
			GameSprite gameSprite = worldItem.m_goSpr.GetComponent<GameSprite>();
			gameSprite.changeAction("open");

			roomData.m_goBoxSpr = null;
			AccData.getInstance().m_iBoxOpen++;

			if (curTeamData.m_skillState == TeamData.SkillState.None)
			{
				if (this.getAction(this.m_goPlayerSpr).Equals("attack") == false)
				{
					fPeriod = Mathf.Min(fPeriod, 0.5f);
					this.changeAction(this.m_goPlayerSpr, "attack", fPeriod);
				}
				else
				{
					worldPlayer.m_goSpr.GetComponent<GameSprite>().initAction();
					worldPlayer.m_goSpr.GetComponent<GameSprite>().play();
				}
			}
		}
	}

	/// <summary>
	/// Opens a room's locked doors after its last monster dies. For each locked zone the blocking
	/// wall collider is destroyed and the door sprite, if there is one, plays its exit animation.
	/// Unlocked zones are skipped.
	/// </summary>
	protected void clearWorldDoor(RoomData roomData)
	{
		int i = 0;
		DoorZoneData doorZoneData = null;
		int iDoorNum = roomData.m_listDoorZone.Count;

		for (i = 0; i < iDoorNum; i++)
		{
			doorZoneData = roomData.m_listDoorZone[i];

			if (doorZoneData.m_bLock == false)
			{
				continue;
			}

			if (doorZoneData.m_goColliderSpr != null)
			{
				UnityEngine.Object.Destroy(doorZoneData.m_goColliderSpr);
				doorZoneData.m_goColliderSpr = null;
			}

			if (doorZoneData.m_goDoorSpr != null)
			{
				this.doDoorOut(doorZoneData.m_goDoorSpr);
			}
		}
	}

	/// <summary>
	/// Plays the door's "lock_out" animation and destroys the door sprite when it ends. The sound
	/// and the door tutorial are triggered right away.
	/// </summary>
	protected void doDoorOut(GameObject goDoorSpr)
	{
		WorldItem worldItem = goDoorSpr.GetComponent<WorldItem>();
		GameSprite gameSprite = worldItem.m_goSpr.GetComponent<GameSprite>();

		gameSprite.addEndCallback((gameObject) =>
		{
			UnityEngine.Object.Destroy(goDoorSpr);
		});

		gameSprite.changeAction("lock_out");
		this.m_gameMain.playAudioFx("fx2");
		this.m_gameBattle.doDoorTeach();
	}

	/// <summary>
	/// Closes the current room's doors once the player is inside it. The player's hit box is one
	/// cell centered on the flipped position; example: cell 64, player at (320,-640) gives the rect
	/// (288,608,64,64). Each unlocked zone the player is not standing on is locked while monsters
	/// remain, so no door closes on top of the player.
	/// </summary>
	protected void handleWorldDoor()
	{
		Vector3 vLocalPos = this.m_goPlayerSpr.transform.localPosition;
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		Rect rcPlayer = new Rect(vLocalPos.x - m_fCellSize/2, -vLocalPos.y - m_fCellSize/2, m_fCellSize, m_fCellSize);
		int i = 0;
		int iDoorNum = 0;
		DoorZoneData doorZoneData = null;
		RoomData roomData = worldPlayer.m_roomData;

		iDoorNum = roomData.m_listDoorZone.Count;

		for (i = 0; i < iDoorNum; i++)
		{
			doorZoneData = roomData.m_listDoorZone[i];

			if (doorZoneData.m_bLock == true)
			{
				continue;
			}

			if (doorZoneData.m_rcWorldBounds.Overlaps(rcPlayer) == true)
			{
				continue;
			}

			if (roomData.m_iMonsterNum <= 0)
			{
				continue;
			}

			this.createDoor(roomData, doorZoneData);
		}
	}

	/// <summary>
	/// Locks a door zone. A door sprite is created only for a positive door id, but a wall collider
	/// is always created and added to the room's wall bounds, so even a zone without a visible door
	/// blocks movement. The sprite's z is derived from its row, which gives it a draw depth.
	/// </summary>
	protected void createDoor(RoomData roomData, DoorZoneData zoneData)
	{
		if (zoneData.m_iDoorId > 0)
		{
			XmlNode xmlDoor = XMLManager.getInstance().getElementById(this.m_xmlDoorRoot, zoneData.m_iDoorId.ToString());
			GameObject goDoorSpr = this.getDoorSpr(xmlDoor, zoneData.m_strDirect);
			goDoorSpr.transform.parent = this.m_goWorldScene.transform;
			goDoorSpr.transform.localPosition = new Vector3(zoneData.m_iPosX * this.m_fCellSize, -zoneData.m_iPosY * this.m_fCellSize, -(zoneData.m_iPosY / this.m_fCellSize));
			goDoorSpr.transform.localScale = new Vector3(1, 1, 1);
			zoneData.m_goDoorSpr = goDoorSpr;
		}

		WallBounds wallBounds = new WallBounds(zoneData.m_rcBounds, this.m_fCellSize);
		roomData.addWallBounds(wallBounds);

		zoneData.m_goColliderSpr = this.createWallCollider(wallBounds);
		zoneData.m_bLock = true;

		this.m_gameMain.playAudioFx("fx1");
	}

	/// <summary>
	/// Builds a door sprite playing "lock_in". The direction code sets the mirror: "n" keeps the
	/// art, "h" flips it horizontally, "v" flips it vertically. Any other code leaves the prefab's
	/// scale unchanged.
	/// </summary>
	protected GameObject getDoorSpr(XmlNode xmlDoor, string strDirect)
	{
		var strTexName = xmlDoor.Attributes["tex_name"].Value;
		GameObject goDoorSpr = UnityEngine.Object.Instantiate(this.m_goItemSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		WorldItem worldItem = goDoorSpr.GetComponent<WorldItem>();
		GameSprite gameSprite = worldItem.m_goSpr.AddComponent<GameSprite>();
		gameSprite.m_strAction = "lock_in";
		gameSprite.initSprite(xmlDoor, UpdateManager.getInstance().getSpriteAsset(strTexName));
		gameSprite.play();

		if (strDirect.Equals("n"))
		{
			worldItem.m_goDirect.transform.localScale = new Vector3(1, 1, 1);
		}
		else if (strDirect.Equals("h"))
		{
			worldItem.m_goDirect.transform.localScale = new Vector3(-1, 1, 1);
		}
		else if (strDirect.Equals("v"))
		{
			worldItem.m_goDirect.transform.localScale = new Vector3(1, -1, 1);
		}

		return goDoorSpr;
	}

	/// <summary>
	/// Starts each story zone at most once, when the player's cell rect overlaps it. All rooms
	/// touching the rect are searched, so zones near a room edge also trigger. The stick is reset
	/// and the battle paused, and the story's close callback unpauses it.
	/// </summary>
	protected void handleWorldStory()
	{
		Vector3 vLocalPos = this.m_goPlayerSpr.transform.localPosition;
		Rect rcPlayer = new Rect(vLocalPos.x - m_fCellSize / 2, -vLocalPos.y - m_fCellSize / 2, m_fCellSize, m_fCellSize);

		List<RoomData> listRoom = this.getRoomCollision(rcPlayer);
		int i = 0;	
		int j = 0;
		int iStoryNum = 0;
		StoryZoneData storyZoneData = null;
		RoomData roomData = null;
		int iRoomNum = listRoom.Count;

		for (i = 0; i < iRoomNum; i++)
		{
			roomData = listRoom[i];
			iStoryNum = roomData.m_listStoryZone.Count;

			for (j = 0; j < iStoryNum; j++)
			{
				storyZoneData = roomData.m_listStoryZone[j];

				if (storyZoneData.m_bShow == true)
				{
					continue;
				}

				if (storyZoneData.m_rcWorldBounds.Overlaps(rcPlayer) == false)
				{
					continue;
				}
				
				storyZoneData.m_bShow = true;
				this.resetStick();

				this.m_gameBattle.m_bPause = true;
				this.m_gameBattle.showStory(storyZoneData.m_iStoryId, (gameObject) =>
				{
					this.m_gameBattle.m_bPause = false;
				});
			}
		}
	}

	/// <summary>
	/// Places each quote zone's text once, when the player first overlaps the zone. Position is the
	/// room origin plus the zone cell minus half a cell, times the cell size. Example: room x 10,
	/// zone x 3, cell 64 gives x = 12.5 * 64 = 800. The text goes on the floor layer and is not
	/// removed here.
	/// </summary>
	protected void handleWorldQuote()
	{
		Vector3 vLocalPos = this.m_goPlayerSpr.transform.localPosition;
		Rect rcPlayer = new Rect(vLocalPos.x - m_fCellSize / 2, -vLocalPos.y - m_fCellSize / 2, m_fCellSize, m_fCellSize);

		List<RoomData> listRoom = this.getRoomCollision(rcPlayer);
		int i = 0;	
		int j = 0;
		int iQuoteNum = 0;
		QuoteZoneData quoteZoneData = null;
		RoomData roomData = null;
		int iRoomNum = listRoom.Count;
		GameObject goQuoteSpr = null;
		
		for (i = 0; i < iRoomNum; i++)
		{
			roomData = listRoom[i];
			iQuoteNum = roomData.m_listQuoteZone.Count;
			
			for (j = 0; j < iQuoteNum; j++)
			{
				quoteZoneData = roomData.m_listQuoteZone[j];
				
				if (quoteZoneData.m_bShow == true)
				{
					continue;
				}
				
				if (quoteZoneData.m_rcWorldBounds.Overlaps(rcPlayer) == false)
				{
					continue;
				}

				quoteZoneData.m_bShow = true;
				goQuoteSpr = UnityEngine.Object.Instantiate(this.m_goQuoteSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

				goQuoteSpr.transform.parent = this.m_goFloorScene.transform;
				goQuoteSpr.transform.localPosition = new Vector3((roomData.m_iRoomX + quoteZoneData.m_iPosX - 0.5f) * this.m_fCellSize, -(roomData.m_iRoomY + quoteZoneData.m_iPosY  - 0.5f) * this.m_fCellSize, -10);
				goQuoteSpr.transform.localScale = new Vector3(1, 1, 1);
				
				goQuoteSpr.GetComponentInChildren<TextMesh>().text = quoteZoneData.m_strMsg;
			}
		}
	}

	/// <summary>
	/// Moves every active skill effect for one frame through the handler for its effect type. Each
	/// handler removes its effect from m_listEffect before returning false, so the index steps back
	/// on false.
	/// </summary>
	protected void handleWorldEffect()
	{
		WorldEffect worldEffect = null;
		SkillData skillData = null;
		GameObject goEffectSpr = null;
		int i = 0;

		for (i = 0; i < this.m_listEffect.Count; i++)
		{
			goEffectSpr = this.m_listEffect[i];
			worldEffect = goEffectSpr.GetComponent<WorldEffect>();
			skillData = worldEffect.m_skillData;

			this.updateEffectPos(goEffectSpr);

			if ((skillData.m_effectType == SkillData.EffectType.LineShot) || (skillData.m_effectType == SkillData.EffectType.ArcShot))
			{
				if (this.doSkillChaseShot(goEffectSpr) == false)
				{
					i--;
				}
			}
			else if (skillData.m_effectType == SkillData.EffectType.Firework)
			{
				if (this.doSkillChaseFirework(goEffectSpr) == false)
				{
					i--;
				}
			}
			else if (skillData.m_effectType == SkillData.EffectType.Dash)
			{
				if (this.doSkillChaseDash(goEffectSpr) == false)
				{
					i--;
				}
			}
			else if (skillData.m_effectType == SkillData.EffectType.Jump)
			{
				if (this.doSkillChaseJump(goEffectSpr) == false)
				{
					i--;
				}
			}	
			else if (skillData.m_effectType == SkillData.EffectType.Circle)
			{
				if (this.doSkillChaseCircle(goEffectSpr) == false)
				{
					i--;
				}
			}
			else if (skillData.m_effectType == SkillData.EffectType.Arc)
			{
				if (this.doSkillChaseArc(goEffectSpr) == false)
				{
					i--;
				}
			}	
			else if (skillData.m_effectType == SkillData.EffectType.Trap)
			{
				if (this.doSkillChaseTrap(goEffectSpr) == false)
				{
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Copies the effect collider's physics position to the effect sprite, keeping the sprite's z.
	/// </summary>
	protected void updateEffectPos(GameObject goEffectSpr)
	{
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Vector3 vPBody = goColliderSpr.transform.localPosition;
		Vector3 vPos = goEffectSpr.transform.localPosition;
		
		goEffectSpr.transform.localPosition = new Vector3(vPBody.x, vPBody.y, vPos.z);
	}

	/// <summary>
	/// Carries the player along with a jump effect by giving the player's body the same velocity as
	/// the effect collider. When the travel distance set by initJumpEffect is covered, or a wall is
	/// hit, it hits every monster within half the effect's size. It then ends the skill state,
	/// stops the player and destroys the effect.
	/// </summary>
	protected bool doSkillChaseJump(GameObject goEffectSpr)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		// With speed set to distance / duration in initJumpEffect, the jump takes about duration *
		// 60 frames. Example: 300 units over 0.5 s gives speed 600, 10 units per frame, and 30
		// frames.
		float fDis = worldEffect.m_fSpeed / this.m_fFps;

		Vector3 vDir = new Vector3(0, -1, 0);
		Vector3 vDeltaPos = VectorMath.getInstance().rotate(vDir, worldEffect.m_fRotate);
		vDeltaPos.Normalize();

		Rigidbody2D rBody = null;

		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit worldColliderHit = goColliderSpr.GetComponent<WorldColliderHit>();

		worldEffect.m_fDistance += fDis;

		if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall)
		{
			int i = 0;
			GameObject goMonsterSpr = null;

			for (i = 0; i < this.m_listMonster.Count; i++)
			{
				goMonsterSpr = this.m_listMonster[i];

				if (this.isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis))
				{
					// doSkillHit returns false when the monster died and was removed from the
					// list, so the index is stepped back.
					if (this.doSkillHit(worldEffect.m_skillData, goMonsterSpr) == false)
					{
						i--;
					}
				}	
			}

			WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
			TeamData curTeamData = worldPlayer.m_baseTeamData.m_curData;
			curTeamData.m_skillState = TeamData.SkillState.None;

			GameObject goColliderPlayerSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;

			rBody = goColliderPlayerSpr.GetComponent<Rigidbody2D>();
			rBody.velocity = Vector2.zero;

			this.m_listEffect.Remove(goEffectSpr);

			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);
			return false;
		}

		rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fDis * this.m_fRBodySpd, -vDeltaPos.y * fDis * this.m_fRBodySpd);

		GameObject goColliderPlayerSpr1 = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		rBody = goColliderPlayerSpr1.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fDis * this.m_fRBodySpd, -vDeltaPos.y * fDis * this.m_fRBodySpd);

		return true;
	}

	/// <summary>
	/// Moves the player with a dash effect like a jump, but checks for hits every frame while
	/// moving. A monster that stays within half the effect's size can therefore be hit on several
	/// frames. At the end it clears the skill state and stops the player; doSkillRelease keeps Dash
	/// in the Release state until this point.
	/// </summary>
	protected bool doSkillChaseDash(GameObject goEffectSpr)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		float fDis = worldEffect.m_fSpeed / this.m_fFps;
		
		Vector3 vDir = new Vector3(0, -1, 0);
		Vector3 vDeltaPos = VectorMath.getInstance().rotate(vDir, worldEffect.m_fRotate);
		vDeltaPos.Normalize();
		
		Rigidbody2D rBody = null;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit worldColliderHit = goColliderSpr.GetComponent<WorldColliderHit>();

		worldEffect.m_fDistance += fDis;

		if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall)
		{
			this.m_listEffect.Remove(goEffectSpr);

			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);

			WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
			TeamData curTeamData = worldPlayer.m_baseTeamData.m_curData;
			curTeamData.m_skillState = TeamData.SkillState.None;
			
			GameObject goColliderPlayerSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
			rBody = goColliderPlayerSpr.GetComponent<Rigidbody2D>();
			rBody.velocity = Vector2.zero;

			return false;
		}

		rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fDis * this.m_fRBodySpd, -vDeltaPos.y * fDis * this.m_fRBodySpd);

		GameObject goColliderPlayerSpr1 = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		rBody = goColliderPlayerSpr1.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fDis * this.m_fRBodySpd, -vDeltaPos.y * fDis * this.m_fRBodySpd);

		int i = 0;
		GameObject goMonsterSpr = null;
		
		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];
			
			if (this.isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis))
			{
				if (this.doSkillHit(worldEffect.m_skillData, goMonsterSpr) == false)
				{
					i--;
				}
			}	
		}

		return true;
	}

	/// <summary>
	/// Stationary cone effect that lasts m_fDuration. Every m_fPeriod it hits the monsters inside
	/// the cone. initReleaseEffect starts the pulse timer at 1, so with a period of 1 s or less the
	/// first pulse fires on the first frame.
	/// </summary>
	protected bool doSkillChaseArc(GameObject goEffectSpr)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		worldEffect.m_fElapseTime += m_fElapseTime;
		worldEffect.m_fTotalTime += m_fElapseTime;

		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;

		if (worldEffect.m_fTotalTime >= worldEffect.m_fDuration)
		{
			this.m_listEffect.Remove(goEffectSpr);
			
			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);
			return false;
		}	

		if (worldEffect.m_fElapseTime >= worldEffect.m_fPeriod)
		{
			worldEffect.m_fElapseTime = 0;

			int i = 0;
			GameObject goMonsterSpr = null;
			
			for (i = 0; i < this.m_listMonster.Count; i++)
			{
				goMonsterSpr = this.m_listMonster[i];
				
				if (this.isMonsterInArcView(goEffectSpr, goMonsterSpr, worldEffect.m_fRotate, worldEffect.m_fAtkDis, worldEffect.m_fAngle))
				{
					if (this.doSkillHit(worldEffect.m_skillData, goMonsterSpr) == false)
					{
						i--;
					}
				}	
			}
		}

		return true;
	}

	/// <summary>
	/// Waits until any monster comes within half the trap's size, then hits every monster within
	/// half of m_fRadius and spawns the "trap" animation where the trap was. The trap disappears
	/// unused after m_fDuration, which is accumulated from Time.deltaTime.
	/// </summary>
	protected bool doSkillChaseTrap(GameObject goEffectSpr)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		worldEffect.m_fTotalTime += Time.deltaTime;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		
		if (worldEffect.m_fTotalTime >= worldEffect.m_fDuration)
		{
			this.m_listEffect.Remove(goEffectSpr);
			
			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);
			return false;
		}	

		int i = 0;
		bool bTrigger = false;
		GameObject goMonsterSpr = null;
		
		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];
			
			if (this.isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis))
			{
				bTrigger = true;
				break;
			}	
		}

		if (bTrigger == true)
		{
			for (i = 0; i < this.m_listMonster.Count; i++)
			{
				goMonsterSpr = this.m_listMonster[i];

				if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fRadius))
				{
					if (this.doSkillHit(worldEffect.m_skillData, goMonsterSpr) == false)
					{
						i--;
					}
				}	
			}

			Vector3 vLocalPos = goEffectSpr.transform.localPosition;
			this.m_listEffect.Remove(goEffectSpr);
			
			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);

			// The burst animation is a separate, self-destroying effect, because the trap object
			// itself was destroyed just above.
			this.getSkillEffect(worldEffect.m_skillData.m_iEffectId, this.m_goEffectScene, "trap", new Vector3(vLocalPos.x, vLocalPos.y, 0), true);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Stationary area effect: every m_fPeriod for m_fDuration it hits all monsters within half the
	/// effect's size. Like the arc, its first pulse fires at once when the period is 1 s or less.
	/// </summary>
	protected bool doSkillChaseCircle(GameObject goEffectSpr)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		worldEffect.m_fElapseTime += m_fElapseTime;
		worldEffect.m_fTotalTime += m_fElapseTime;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		
		if (worldEffect.m_fTotalTime >= worldEffect.m_fDuration)
		{
			this.m_listEffect.Remove(goEffectSpr);
			
			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);
			return false;
		}	

		if (worldEffect.m_fElapseTime >= worldEffect.m_fPeriod)
		{
			worldEffect.m_fElapseTime = 0;

			int i = 0;
			GameObject goMonsterSpr = null;
			
			for (i = 0; i < this.m_listMonster.Count; i++)
			{
				goMonsterSpr = this.m_listMonster[i];
				
				if (this.isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis))
				{
					if (this.doSkillHit(worldEffect.m_skillData, goMonsterSpr) == false)
					{
						i--;
					}
				}	
			}
		}
		return true;
	}

	/// <summary>
	/// Moves a firework like a shot. It bursts on the first frame any monster comes within half its
	/// size, hitting every monster within half of m_fRadius and spawning the "trap" animation. It
	/// is removed without bursting when it runs out of range or hits a wall.
	/// </summary>
	protected bool doSkillChaseFirework(GameObject goEffectSpr)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		float fDis = worldEffect.m_fSpeed / this.m_fFps;
		
		Vector3 vDir = new Vector3(0, -1, 0);
		Vector3 vDeltaPos = VectorMath.getInstance().rotate(vDir, worldEffect.m_fRotate);
		vDeltaPos.Normalize();
		
		Rigidbody2D rBody = null;

		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit worldColliderHit = goColliderSpr.GetComponent<WorldColliderHit>();

		worldEffect.m_fDistance += fDis;

		if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall)
		{
			this.m_listEffect.Remove(goEffectSpr);
			
			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);
			return false;
		}

		rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fDis * this.m_fRBodySpd, -vDeltaPos.y * fDis * this.m_fRBodySpd);

		int i = 0;
		bool bTrigger = false;
		GameObject goMonsterSpr = null;
		
		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];
			
			if (this.isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis))
			{
				bTrigger = true;
				break;
			}	
		}

		if (bTrigger == true)
		{
			for (i = 0; i < this.m_listMonster.Count; i++)
			{
				goMonsterSpr = this.m_listMonster[i];
				
				if (this.isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fRadius))
				{
					if (this.doSkillHit(worldEffect.m_skillData, goMonsterSpr) == false)
					{
						i--;
					}
				}	
			}

			Vector3 vEntryPos = goEffectSpr.transform.localPosition;
			this.getSkillEffect(worldEffect.m_skillData.m_iEffectId, this.m_goEffectScene, "trap", new Vector3(vEntryPos.x, vEntryPos.y, 0), true);

			this.m_listEffect.Remove(goEffectSpr);

			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Moves a single-target shot. The first monster in list order within half its size takes one
	/// hit and the shot is removed. Range and walls end it the same way as bullets.
	/// </summary>
	protected bool doSkillChaseShot(GameObject goEffectSpr)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		float fDis = worldEffect.m_fSpeed / this.m_fFps;

		Vector3 vDir = new Vector3(0, -1, 0);
		Vector3 vDeltaPos = VectorMath.getInstance().rotate(vDir, worldEffect.m_fRotate);
		vDeltaPos.Normalize();

		Rigidbody2D rBody = null;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit worldColliderHit = goColliderSpr.GetComponent<WorldColliderHit>();

		worldEffect.m_fDistance += fDis;

		if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall)
		{
			this.m_listEffect.Remove(goEffectSpr);
			
			UnityEngine.Object.Destroy(goEffectSpr);
			UnityEngine.Object.Destroy(goColliderSpr);
			return false;
		}

		rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fDis * this.m_fRBodySpd, -vDeltaPos.y * fDis * this.m_fRBodySpd);


		int i = 0;
		GameObject goMonsterSpr = null;

		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];

			if (this.isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis))
			{
				// The effect is destroyed before the hit is applied; the return right after makes
				// the outcome of the hit irrelevant to the loop.
				this.m_listEffect.Remove(goEffectSpr);

				UnityEngine.Object.Destroy(goEffectSpr);
				UnityEngine.Object.Destroy(goColliderSpr);

				if (this.doSkillHit(worldEffect.m_skillData, goMonsterSpr) == false)
				{
					i--;
				}

				return false;
			}	
		}

		return true;
	}

	/// <summary>
	/// Cone test. Both positions are taken into world-scene local space with y flipped, and the
	/// offset is rotated by -fRotate so that the facing direction points along negative y. Example:
	/// fAngle 90 gives sin(45°) about 0.707; the unit offset (0.5,-0.866) passes because 0.5 &lt;
	/// 0.866 * 0.707 = 0.61. The monster must also be within half of fViewDis.
	/// </summary>
	protected bool isMonsterInArcView(GameObject goPlayerSpr, GameObject goMonsterSpr, float fRotate, float fViewDis, float fAngle)
	{
		Vector3 vPlayerLocalPos = goPlayerSpr.transform.position;
		vPlayerLocalPos = this.m_goWorldScene.transform.InverseTransformPoint(vPlayerLocalPos);

		Vector3 vMonsterLocalPos = goMonsterSpr.transform.position;
		vMonsterLocalPos = this.m_goWorldScene.transform.InverseTransformPoint(vMonsterLocalPos);

		Vector3 vDeltaPPos = VectorMath.getInstance().minus(new Vector3(vMonsterLocalPos.x, -vMonsterLocalPos.y, 0), new Vector3(vPlayerLocalPos.x, -vPlayerLocalPos.y, 0));
		Vector3 vDeltaPPosN  = VectorMath.getInstance().normalize(VectorMath.getInstance().rotate(vDeltaPPos, -fRotate));

		bool bInView = false;

		// Below 180° the monster must be in front and inside the half-angle; at exactly 180° it
		// only has to be in front; above 180°, anything in front counts, as does anything outside
		// the excluded wedge behind.
		if (fAngle < 180)
		{
			float fCurAngle = fAngle / 2;
			bInView = (vDeltaPPosN.y < 0) && (Mathf.Abs(vDeltaPPosN.x) < Mathf.Abs(vDeltaPPosN.y) * Mathf.Sin(fCurAngle * this.m_fDegToRad));
		}
		else if (fAngle == 180)
		{
			bInView = (vDeltaPPosN.y < 0);
		}
		else if (fAngle > 180)
		{
			float fCurAngle = (360 - fAngle) / 2;
			bInView = (vDeltaPPosN.y > 0) || ((vDeltaPPosN.y < 0) && (Mathf.Abs(vDeltaPPosN.x) > Mathf.Abs(vDeltaPPosN.y) * Mathf.Sin(fCurAngle * this.m_fDegToRad)));
		}

		Vector3 vDeltaPos = VectorMath.getInstance().minus(vMonsterLocalPos, vPlayerLocalPos);
		float fDis = VectorMath.getInstance().magnitude(vDeltaPos);

		return (bInView) && (fDis <= fViewDis/2);
	}

	/// <summary>
	/// Circle test on world-scene local positions: true when the distance is at most half of
	/// fViewDis, so the value acts as a diameter. Example: 200 reaches 100 units. The y flip does
	/// not change the distance.
	/// </summary>
	protected bool isMonsterInView(GameObject goPlayerSpr, GameObject goMonsterSpr, float fViewDis)
	{
		Vector3 vPlayerLocalPos = goPlayerSpr.transform.position;
		vPlayerLocalPos = this.m_goWorldScene.transform.InverseTransformPoint(vPlayerLocalPos);

		Vector3 vMonsterLocalPos = goMonsterSpr.transform.position;
		vMonsterLocalPos = this.m_goWorldScene.transform.InverseTransformPoint(vMonsterLocalPos);

		Vector3 vDeltaPos = VectorMath.getInstance().minus(new Vector3(vMonsterLocalPos.x, -vMonsterLocalPos.y, 0), new Vector3(vPlayerLocalPos.x, -vPlayerLocalPos.y, 0));
		float fDis = VectorMath.getInstance().magnitude(vDeltaPos);

		return (fDis <= fViewDis/2);
	}

	/// <summary>
	/// Nearest fragile object in the current room within half the view distance. Because the
	/// comparison uses &lt;=, a later object at equal distance replaces an earlier one. Returns
	/// null when none are in range.
	/// </summary>
	protected GameObject getTargetFragileSpr(float fViewDis)
	{
		Vector3 vPlayerLocalPos = this.m_goPlayerSpr.transform.localPosition;
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		RoomData roomData = worldPlayer.m_roomData;
		int i = 0;

		Vector3 vFragileLocalPos;
		Vector3 vDeltaPos;
		float fDis = 0;
		float fMinDis = 99999;
		GameObject goCurFragileSpr = null;
		GameObject goFragileSpr = null;

		for (i = 0; i < roomData.m_listFragile.Count; i++)
		{
			goFragileSpr = roomData.m_listFragile[i];
			vFragileLocalPos = goFragileSpr.transform.localPosition;
			vDeltaPos = VectorMath.getInstance().minus(vFragileLocalPos, vPlayerLocalPos);
			fDis = VectorMath.getInstance().magnitude(vDeltaPos);

			if ((fDis <= fViewDis/2) && (fDis <= fMinDis))
			{
				fMinDis = fDis;
				goCurFragileSpr = goFragileSpr;
			}
		}

		return goCurFragileSpr;
	}

	/// <summary>
	/// Nearest live monster within half the view distance, compared on local positions. Ties go to
	/// the later list entry, and null is returned when none are in range.
	/// </summary>
	protected GameObject getTargetMonsterSpr(float fViewDis)
	{
		Vector3 vPlayerLocalPos = this.m_goPlayerSpr.transform.localPosition;
		int i = 0;

		Vector3 vMonsterLocalPos;
		Vector3 vDeltaPos;
		float fDis = 0;
		float fMinDis = 99999;
		GameObject goCurMonsterSpr = null;
		GameObject goMonsterSpr = null;

		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];
			vMonsterLocalPos = goMonsterSpr.transform.localPosition;
			vDeltaPos = VectorMath.getInstance().minus(vMonsterLocalPos, vPlayerLocalPos);
			fDis = VectorMath.getInstance().magnitude(vDeltaPos);

			if ((fDis <= fViewDis/2) && (fDis <= fMinDis))
			{
				fMinDis = fDis;
				goCurMonsterSpr = goMonsterSpr;
			}
		}

		return goCurMonsterSpr;
	}

	/// <summary>
	/// Returns a new list of every room whose bounds overlap the rect, so an edge position can
	/// report two rooms.
	/// </summary>
	protected List<RoomData> getRoomCollision(Rect rcBounds)
	{
		List<RoomData> listRoom = new List<RoomData>();
		int i = 0;
		RoomData roomData = null;
		int iRoomNum = this.m_listRoom.Count;

		for (i = 0; i < iRoomNum; i++)
		{
			roomData = this.m_listRoom[i];

			if (rcBounds.Overlaps(roomData.m_rcWorldBounds) == false)
			{
				continue;
			}

			listRoom.Add(roomData);
		}

		return listRoom;
	}

	/// <summary>
	/// Turns raw touch events into the flags doProcess reads. Events are ignored while the battle
	/// is paused and for any touch beyond the first finger. m_bTouchMove is cleared on every event
	/// and set again only by a Move while the joystick is held.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (this.m_gameBattle.m_bPause == true)
		{
			return;
		}

		if (evt.TouchIndex > 0)
		{
			return;
		}

		this.m_bTouchMove = false;

		if (evt.Type == TouchEvent.EventType.Down)
		{
			this.m_vDown = evt.LocalPos;
			this.m_fDownTime = Time.time;

			if (evt.Target == this.m_goJoystick)
			{
				this.m_touchState = PlayerHandler.TouchState.Down;
			}
		}
		else if (evt.Type == TouchEvent.EventType.Move)
		{
			if (this.m_touchState == PlayerHandler.TouchState.Down)
			{
				this.m_vTouchPos = evt.Pos;
				this.m_vTouchLocalPos = evt.LocalPos;
				
				this.m_bTouchMove = true;
			}
		}
		else if (evt.Type == TouchEvent.EventType.Up)
		{
			// A release on a character button is left to the Click branch, so it never counts as a
			// skill tap.
			if ((evt.Target == this.m_goCharBtn1) || (evt.Target == this.m_goCharBtn2) || (evt.Target == this.m_goCharBtn3) || (evt.Target == this.m_goCharBtn4))
			{
			}
			else 
			{
				// A tap is a release within 50 units, measured as |dx| + |dy|, of the Down point
				// and within 1 second. Example: moving (20,15) gives 35, so the release counts as
				// a tap if it is quick enough.
				float fMagnitude = Mathf.Abs(m_vDown.x - evt.LocalPos.x) + Mathf.Abs(m_vDown.y - evt.LocalPos.y);
				float fDeltaTime = Time.time - this.m_fDownTime;
				
				if ((fMagnitude < 50) && (fDeltaTime < 1))
				{
					this.m_vTouchPos = evt.Pos;
					this.m_vTouchLocalPos = evt.LocalPos;
					this.m_bSkillClick = true;
				}
			}

			// Every release stops walking, including a tap and a release on a button.
			this.resetStick();
		}
		else if (evt.Type == TouchEvent.EventType.Click)
		{
			// Only buttons 2 to 4 request a switch, using the id stored on the button; a click on
			// button 1 changes nothing here.
			if (evt.Target == this.m_goCharBtn2)
			{
				this.m_iNextPlayerId = this.m_goCharBtn2.GetComponent<UIBattleCharBtn>().m_iCharId;
			}
			else if (evt.Target == this.m_goCharBtn3)
			{
				this.m_iNextPlayerId = this.m_goCharBtn3.GetComponent<UIBattleCharBtn>().m_iCharId;
			}
			else if (evt.Target == this.m_goCharBtn4)
			{
				this.m_iNextPlayerId = this.m_goCharBtn4.GetComponent<UIBattleCharBtn>().m_iCharId;
			}
		}
	}

	/// <summary>
	/// Skill allowed only once the remaining cooldown is 0 or less.
	/// </summary>
	protected bool chkSkillCD()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		return (curTeamData.m_fCDRemainTime <= 0);
	}

	/// <summary>
	/// A skill needs an active skill item and no skill already casting or releasing. With
	/// no-consume active the cost is skipped. Otherwise the resource depends on the character id: 1
	/// uses SP, 2 TP, 3 MP, 4 RP. Any other id returns false.
	/// </summary>
	protected bool chkSkillNeed()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if (curTeamData.m_activeData == null)
		{
			return false;
		}

		if (curTeamData.m_activeData.m_itemData == null)
		{
			return false;
		}

		if (curTeamData.m_skillState != TeamData.SkillState.None)
		{
			return false;
		}

		SkillData skillData = curTeamData.m_activeData.m_itemData as SkillData;

		if (worldPlayer.m_bNoConsume == true)
		{
			return true;
		}

		if (AccData.getInstance().m_iCharId == 1)
		{
			return (curTeamData.m_fSp >= skillData.m_fSp);
		}
		else if (AccData.getInstance().m_iCharId == 2)
		{
			return (curTeamData.m_fTp >= skillData.m_fTp);
		}	
		else if (AccData.getInstance().m_iCharId == 3)
		{
			return (curTeamData.m_fMp >= skillData.m_fMp);
		}
		else if (AccData.getInstance().m_iCharId == 4)
		{
			return (curTeamData.m_fRp >= skillData.m_fRp);
		}	

		return false;
	}

	/// <summary>
	/// Pays the skill cost from the same resource chkSkillNeed checked, unless no-consume is
	/// active. Character 3's MP spent is also added to m_fMpUse. All four resources are then
	/// clamped at 0.
	/// </summary>
	protected void doSkillNeed()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;
		SkillData skillData = curTeamData.m_activeData.m_itemData as SkillData;

		if (worldPlayer.m_bNoConsume == true)
		{
			return;
		}

		if (AccData.getInstance().m_iCharId == 1)
		{
			curTeamData.m_fSp -= skillData.m_fSp;
		}
		else if (AccData.getInstance().m_iCharId == 2)
		{
			curTeamData.m_fTp -= skillData.m_fTp;
		}	
		else if (AccData.getInstance().m_iCharId == 3)
		{
			curTeamData.m_fMp -= skillData.m_fMp;

			worldPlayer.m_fMpUse += skillData.m_fMp;
		}
		else if (AccData.getInstance().m_iCharId == 4)
		{
			curTeamData.m_fRp -= skillData.m_fRp;
		}	

		curTeamData.m_fMp = Mathf.Max(0, curTeamData.m_fMp);
		curTeamData.m_fSp = Mathf.Max(0, curTeamData.m_fSp);
		curTeamData.m_fTp = Mathf.Max(0, curTeamData.m_fTp);
		curTeamData.m_fRp = Mathf.Max(0, curTeamData.m_fRp);
	}

	/// <summary>
	/// Puts the joystick knob back to center, sets TouchState Up, ends a walk animation if no skill
	/// is running, and stops the player's body. It is also used on pause and when a story starts.
	/// </summary>
	protected void resetStick()
	{
		this.m_bTouchMove = false;
		this.m_touchState = PlayerHandler.TouchState.Up;
		this.m_goStick.transform.localPosition = new Vector3(0, 0, -1);

		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if ((curTeamData.m_skillState == TeamData.SkillState.None) && (this.getAction(this.m_goPlayerSpr).Equals("walk")))
		{
			this.changeAction(this.m_goPlayerSpr, "stand", 0);
		}

		GameObject goColliderSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Rigidbody2D rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = Vector2.zero;
	}

	/// <summary>
	/// Walks the player toward the finger. The direction runs from the Down point to the current
	/// touch in local touch space and is normalized. The velocity is speed / 60 * 45 along it.
	/// Dead, dazed or frozen players do not move.
	/// </summary>
	protected void doPlayerWalk()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();

		if ((worldPlayer.m_bDead == true) || (worldPlayer.m_bDaze == true) || (worldPlayer.m_bFreeze == true))
		{
			return;
		}

		Vector3 vPos = new Vector3(this.m_vTouchPos.x, this.m_vTouchPos.y, this.m_vTouchPos.z);
		Vector3 vLocalPos = new Vector3(this.m_vTouchLocalPos.x, this.m_vTouchLocalPos.y, this.m_vTouchLocalPos.z);
		
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		float fMove = curTeamData.m_fSpd / this.m_fFps;

		Vector3 vDir = new Vector3(0, 1, 0);
		Vector3 vDeltaPos = new Vector3(vLocalPos.x - this.m_vDown.x, vLocalPos.y - this.m_vDown.y, 0);
		
		vDeltaPos.Normalize();

		GameObject goColliderSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Rigidbody2D rBody = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody.velocity = new Vector2(vDeltaPos.x * fMove * this.m_fRBodySpd, vDeltaPos.y * fMove * this.m_fRBodySpd);

		worldPlayer.m_vDirect = vDeltaPos;

		// The facing angle is measured from straight up, (0,1), and takes its sign from x. The
		// player turns and plays the walk animation only when no skill is running and no attack
		// animation is showing.
		float fAngle = VectorMath.getInstance().angle(vDir, vDeltaPos);
		
		if (vDeltaPos.x < 0)
		{
			fAngle = -fAngle;
		}

		if ((curTeamData.m_skillState == TeamData.SkillState.None) && (this.getAction(this.m_goPlayerSpr).Equals("attack") == false))
		{
			this.setPlayerRotate(this.m_goPlayerSpr, fAngle);
			this.changeAction(this.m_goPlayerSpr, "walk", 0);
		}

		Vector3 vStickLocalPos = this.m_goStick.transform.localPosition;
		// The knob follows the finger in joystick space but is held within 50 units of the center.
		// Example: finger at (80,60) has magnitude 100 and is pulled back to (40,30).
		Vector3 vVStickLocalPos = this.m_goJoystick.transform.InverseTransformPoint(vPos);

		vStickLocalPos.x = vVStickLocalPos.x;
		vStickLocalPos.y = vVStickLocalPos.y;

		float fMaxMoveDis = 100;
		float fMagnitude = VectorMath.getInstance().magnitude(new Vector3(vStickLocalPos.x, -vStickLocalPos.y, 0));

		if (fMagnitude > fMaxMoveDis/2)
		{
			Vector3 vDirect = VectorMath.getInstance().normalize(new Vector3(vStickLocalPos.x, -vStickLocalPos.y, 0));

			vStickLocalPos.x = vDirect.x * (fMaxMoveDis/2);
			vStickLocalPos.y = -vDirect.y * (fMaxMoveDis/2);
		}

		this.m_goStick.transform.localPosition = vStickLocalPos;
		// Each frame's intended move distance counts toward the TP reward, whether or not walls
		// blocked the body.
		worldPlayer.m_fMoveDistance += fMove;
	}

	/// <summary>
	/// Attaches a new marker 160 units above the target. As a child of the target it goes away when
	/// the target is destroyed.
	/// </summary>
	protected void setTargetFlag(GameObject goTargetSpr)
	{
		GameObject goTargetFlag = UnityEngine.Object.Instantiate(this.m_goTargetFlagPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

		goTargetFlag.transform.parent = goTargetSpr.transform;
		goTargetFlag.transform.localPosition = new Vector3(0, 160, -10);
		goTargetFlag.transform.localScale = new Vector3(1, 1, 1);

		this.m_goTargetFlag = goTargetFlag;
	}
	
	protected void clearTargetFlag()
	{
		if (this.m_goTargetFlag != null)
		{
			UnityEngine.Object.Destroy(this.m_goTargetFlag);
			this.m_goTargetFlag = null;
		}
	}


	/// <summary>
	/// Runs the normal attack. Characters 1 and 3 fire a bullet at the target (bullet 3 for
	/// character 1, bullet 5 otherwise) from any distance in view. Other characters strike
	/// directly, only within half the attack distance. Either way the period is 1 / attack speed,
	/// e.g. 1.5 gives 0.667 s, and the animation is capped at 0.5 s.
	/// </summary>
	protected void doNormalAttack()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if ((AccData.getInstance().m_iCharId == 1) || (AccData.getInstance().m_iCharId == 3))
		{
			float fPeriod = 1 / curTeamData.m_fAtkSpd;

			if (worldPlayer.m_fAttackElapseTime >= fPeriod)
			{
				worldPlayer.m_fAttackElapseTime = 0;

				// The player turns and animates only when no skill is running; the shot itself
				// still fires during a skill.
				if (curTeamData.m_skillState == TeamData.SkillState.None)
				{
					Vector3 vDeltaPos = this.getTargetDeltaPos();
					float fAngle = this.getAngle(vDeltaPos);

					this.setPlayerRotate(this.m_goPlayerSpr, fAngle);

					fPeriod = Mathf.Min(fPeriod, 0.5f);

					this.changeAction(this.m_goPlayerSpr, "attack", fPeriod);
				}

				int iBulletId = (AccData.getInstance().m_iCharId == 1) ? 3 : 5;
				this.createBullet(iBulletId);

				if (AccData.getInstance().m_iCharId == 1)
				{
					this.m_gameMain.playAudioFx("fx3");
				}
				else if ((AccData.getInstance().m_iCharId == 2) || (AccData.getInstance().m_iCharId == 4))
				{
					this.m_gameMain.playAudioFx("fx4");
				}
				else if (AccData.getInstance().m_iCharId == 3)
				{
					this.m_gameMain.playAudioFx("fx5");
				}
			}
		}
		else
		{
			if (this.isMonsterInView(this.m_goPlayerSpr, worldPlayer.m_goTargetMonsterSpr, curTeamData.m_fAtkDis))
			{
				float fPeriod = 1 / curTeamData.m_fAtkSpd;

				if (worldPlayer.m_fAttackElapseTime >= fPeriod)
				{
					worldPlayer.m_fAttackElapseTime = 0;

					if (curTeamData.m_skillState == TeamData.SkillState.None)
					{
						Vector3 vDeltaPos = this.getTargetDeltaPos();
						float fAngle = this.getAngle(vDeltaPos);

						this.setPlayerRotate(this.m_goPlayerSpr, fAngle);

						fPeriod = Mathf.Min(fPeriod, 0.5f);

						this.changeAction(this.m_goPlayerSpr, "attack", fPeriod);
					}

					this.doNormalAttackDamage(worldPlayer.m_goTargetMonsterSpr);

					if (AccData.getInstance().m_iCharId == 1)
					{
						this.m_gameMain.playAudioFx("fx3");
					}
					else if ((AccData.getInstance().m_iCharId == 2) || (AccData.getInstance().m_iCharId == 4))
					{
						this.m_gameMain.playAudioFx("fx4");
					}
					else if (AccData.getInstance().m_iCharId == 3)
					{
						this.m_gameMain.playAudioFx("fx5");
					}
				}
			}
		}
	}

	/// <summary>
	/// Spawns a pooled bullet aimed at the current target using the team's bullet speed, size and
	/// range. The start point is moved 32 units from the player toward the target along the
	/// normalized flipped-frame direction. The pool is filled first if it is empty.
	/// </summary>
	protected void createBullet(int iBulletId)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;
		float fBulletSpd = curTeamData.m_fBulletSpd;
		float fBulletSize = curTeamData.m_fBulletSize;
		float fBulletDis = curTeamData.m_fBulletDis;
		GameObject goMonsterSpr = worldPlayer.m_goTargetMonsterSpr;

		//Calculate start and end position
		Vector3 vStartPos = this.m_goPlayerSpr.transform.localPosition;
		vStartPos = new Vector3(vStartPos.x, -vStartPos.y, vStartPos.z);
		
		Vector3 vEndPos = goMonsterSpr.transform.localPosition;
		vEndPos = new Vector3(vEndPos.x, -vEndPos.y, vEndPos.z);
		
		Vector3 vDir = new Vector3(vEndPos.x - vStartPos.x, vEndPos.y - vStartPos.y, 0);
		vDir = VectorMath.getInstance().normalize(vDir);

		vStartPos.x += vDir.x * 32; //Adjust distance of bullet entry.
		vStartPos.y += vDir.y * 32;

		if (ObjectPool.getInstance().getObjectNum("PBullet" + iBulletId) <= 0)
		{
			this.addBulletPool(iBulletId);
		}
		
		GameObject goBulletSpr = ObjectPool.getInstance().popObject("PBullet" + iBulletId);
		goBulletSpr.transform.parent = this.m_goWorldScene.transform;
		// vStartPos is in the flipped frame, so y is negated back for the sprite; z -20 sets its
		// draw depth.
		goBulletSpr.transform.localPosition = new Vector3(vStartPos.x, -vStartPos.y, -20);
		goBulletSpr.transform.localScale = new Vector3(1, 1, 1);

		WorldBullet worldBullet = goBulletSpr.GetComponent<WorldBullet>();
		worldBullet.m_iBulletId = iBulletId;
		worldBullet.m_goMonsterSpr = goMonsterSpr;
		worldBullet.m_fSpeed = fBulletSpd;
		worldBullet.m_fAtkDis = fBulletSize;
		worldBullet.m_fDistance = 0;
		worldBullet.m_fTotalDis = fBulletDis;
		worldBullet.m_fRotate = this.getAngle(vDir);
		worldBullet.transform.rotation = Quaternion.AngleAxis(-worldBullet.m_fRotate, Vector3.forward);
		
		this.m_listBullet.Add(goBulletSpr);
		
		// createBulletCollider negates y again, which puts the collider on the same scene point as
		// the sprite.
		goBulletSpr.AddComponent<WorldCollider>().m_goColliderSpr = this.createBulletCollider(goBulletSpr, new Vector3(vStartPos.x, vStartPos.y, 0), worldBullet.m_fAtkDis);
	}

	/// <summary>
	/// Builds the physics proxy a bullet moves with: a trigger circle on the WorldPBullet layer,
	/// with a radius of half the bullet size and no drag, rotation or gravity. The hit component
	/// records the bullet and the collider type, and its m_bHitWall flag is what
	/// doBulletChaseAction reads.
	/// </summary>
	protected GameObject createBulletCollider(GameObject goBulletSpr, Vector3 vEntryPos, float fSize)
	{
		GameObject goColliderSpr = new GameObject("PBulletCollider");
		goColliderSpr.layer = LayerMask.NameToLayer("WorldPBullet");
		goColliderSpr.transform.parent = this.m_goColliderScene.transform;
		goColliderSpr.transform.localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
		goColliderSpr.transform.localScale = new Vector3(1, 1, 1);

		CircleCollider2D circleCollider = goColliderSpr.AddComponent<CircleCollider2D>();
		circleCollider.center = new Vector2(0, 0);
		circleCollider.radius = fSize / 2;
		circleCollider.isTrigger = true;
		
		Rigidbody2D rBody = goColliderSpr.AddComponent<Rigidbody2D>();
		rBody.drag = 0;
		rBody.angularDrag = 0;
		rBody.fixedAngle = true;
		rBody.gravityScale = 0;

		WorldColliderHit worldColliderHit = goColliderSpr.AddComponent<WorldColliderHit>();
		worldColliderHit.m_goParent = goBulletSpr;
		worldColliderHit.m_collType = WorldColliderHit.ColliderType.PBullet;

		return goColliderSpr;
	}

	/// <summary>
	/// Registers a factory under "PBullet" plus the id that dresses each new pooled bullet with
	/// this bullet's sprite, playing the "still" animation.
	/// </summary>
	protected void addBulletPool(int iBulletId)
	{
		XmlNode xmlBullet = XMLManager.getInstance().getElementById(this.m_xmlBulletRoot, iBulletId.ToString());
		string strTexName = xmlBullet.Attributes["tex_name"].Value;

		ObjectPool.getInstance().addObject("PBullet" + iBulletId, "Prefabs/World/BulletSpr", (goClone) =>
		{
			WorldBullet worldBullet = goClone.GetComponent<WorldBullet>();
			GameSprite gameSprite = worldBullet.m_goSpr.AddComponent<GameSprite>();
			gameSprite.m_strAction = "still";
			gameSprite.initSprite(xmlBullet, UpdateManager.getInstance().getSpriteAsset(strTexName));
			gameSprite.play();

			return goClone;
		});
	}

	/// <summary>
	/// Applies one skill hit to one monster. It works on a throwaway copy of the player's current
	/// stats, so P_STATUS parts of the skill raise only this hit's numbers. Effects aimed at
	/// monsters or the player still apply for real. It grants 2 RP, resets the RP drain timer, and
	/// returns false only when the monster died.
	/// </summary>
	protected bool doSkillAttackDamage(SkillData skillData, GameObject goMonsterSpr)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		TeamData tmpTeamData = new TeamData();
		tmpTeamData.rebaseStatus(curTeamData);
		curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp + 2, curTeamData.m_fMaxRp);
		worldPlayer.m_fRpElapseTime = 0;

		List<GameObject> listMonster = new List<GameObject>();
		listMonster.Add(goMonsterSpr);

		// The skill's character effects run before the miss roll, so a miss still applies them.
		this.handleSkillEffect(skillData, tmpTeamData, listMonster);

		if (this.isMiss(tmpTeamData, curMonsterData))
		{
			this.showMissText(goMonsterSpr);
			return true;
		}
		
		int iTotalDmg = this.getTotalDmg(tmpTeamData, curMonsterData);

		curMonsterData.m_fHp -= iTotalDmg;
		worldMonster.m_fTakeDmg += iTotalDmg;

		this.showDmgText(goMonsterSpr, iTotalDmg);

		if (curMonsterData.m_fHp <= 0)
		{
			worldMonster.m_roomData.m_iMonsterNum--;

			if (worldMonster.m_roomData.m_iMonsterNum <= 0)
			{
				this.clearWorldDoor(worldMonster.m_roomData);
			}

			worldMonster.m_bDead = true;
			this.m_listMonster.Remove(goMonsterSpr);
			worldPlayer.m_goTargetMonsterSpr = null;

			if (curMonsterData.m_bBoss == true)
			{
				AccData.getInstance().m_bKillBoss = true;
			}

			AccData.getInstance().m_iMonsterNum--;
			this.showDeadEffect(goMonsterSpr);

			if (worldMonster.m_jDropItem != null)
			{
				this.doDropReward(goMonsterSpr);
			}

			if (worldMonster.m_listDropItem != null)
			{
				this.doDropItem(goMonsterSpr);
			}

			return false;
		}
		else
		{
			this.showHurtEffect(goMonsterSpr);

			if (skillData.m_fPush != 0)
			{
				// Knockback chance: a whole-number roll from 1 to 100 against m_fPush as a
				// percentage, so a push of 30 succeeds 30% of the time.
				float fRandom = Mathf.RoundToInt(UnityEngine.Random.Range(1f, 100f));

				if (fRandom <= skillData.m_fPush)
				{
					this.pushMonster(goMonsterSpr, skillData.m_fPushDis);
				}
			}
		}

		return true;
	}

	/// <summary>
	/// The chance to hit is the hit stat minus the monster's agility, clamped at 0, against a 1 to
	/// 100 roll. Example: hit 95 and agility 20 give a 75% chance to hit. A hit stat of at least
	/// agility + 100 never misses.
	/// </summary>
	protected bool isMiss(TeamData teamData, MonsterData monsterData)
	{
		float fHit = teamData.m_fHit - monsterData.m_fAgi;
		fHit = Mathf.Max(0, fHit);

		float fRandom = UnityEngine.Random.Range(1f, 100f);

		return (fRandom <= fHit) ? false : true;
	}

	/// <summary>
	/// Damage formula. Physical and magical parts each shrink with the defense: atk * atk / (atk +
	/// 2 * def). Example: atk 100 and def 25 give 10000 / 150 = 66.7. The max(1, ...) guard keeps
	/// the divisor at 1 or more.
	/// </summary>
	protected int getTotalDmg(TeamData teamData, MonsterData monsterData)
	{
		float fAtk = teamData.m_fAtk * (teamData.m_fAtk / Mathf.Max(1, teamData.m_fAtk + (monsterData.m_fDef * 2)));
		float fAts = teamData.m_fAts * (teamData.m_fAts / Mathf.Max(1, teamData.m_fAts + (monsterData.m_fAdf * 2)));
		float fFireEle = teamData.m_fFireEle;
		float fWaterEle = teamData.m_fWaterEle;
		float fEarthEle = teamData.m_fEarthEle;
		float fWindEle = teamData.m_fWindEle;

		fFireEle = Mathf.Max(0, fFireEle);
		fWaterEle = Mathf.Max(0, fWaterEle);
		fEarthEle = Mathf.Max(0, fEarthEle);
		fWindEle = Mathf.Max(0, fWindEle);

		// The monster's element values are capped at 1000 in its data itself, not in a copy, so
		// the resistance factor stays between 0 and 1.
		monsterData.m_fFireEle = Mathf.Min(monsterData.m_fFireEle, 1000);
		monsterData.m_fWaterEle = Mathf.Min(monsterData.m_fWaterEle, 1000);
		monsterData.m_fEarthEle = Mathf.Min(monsterData.m_fEarthEle, 1000);
		monsterData.m_fWindEle = Mathf.Min(monsterData.m_fWindEle, 1000);

		// Each element deals its player value times (1 - monster element / 1000). Example: monster
		// fire 250 gives a factor of 0.75, so 40 fire becomes 30. Negative player element values
		// were clamped to 0 above.
		float fFireResist = 1 - (monsterData.m_fFireEle / 1000f);
		float fWaterResist = 1 - (monsterData.m_fWaterEle / 1000f);
		float fEarthResist = 1 - (monsterData.m_fEarthEle / 1000f);
		float fWindResist = 1 - (monsterData.m_fWindEle / 1000f);

		float fFire = fFireEle * fFireResist;
		float fWater = fWaterEle * fWaterResist;
		float fEarth = fEarthEle * fEarthResist;
		float fWind = fWindEle * fWindResist;

		fAtk = Mathf.Max(0, fAtk * teamData.m_fAtkDmgMultiply);
		fAts = Mathf.Max(0, fAts * teamData.m_fAtsDmgMultiply);

		float fTotalAtk = fAtk + fAts + fFire + fWater + fEarth + fWind;
		// The sum is scaled by the player's damage multiplier and the monster's damage-taken
		// multiplier. A critical, rolled 1 to 100 against m_fCri, then multiplies it by m_fCriDmg
		// + 0.5. The result is floored and raised to at least 1.
		fTotalAtk = Mathf.Max(0, fTotalAtk * teamData.m_fDmgMultiply * monsterData.m_fTakeDmgMultiply);

		float fCriRandom = UnityEngine.Random.Range(1f, 100f);
		bool bCritical = (fCriRandom <= teamData.m_fCri) ? true : false;

		if (bCritical == true)
		{
			fTotalAtk *= teamData.m_fCriDmg+0.5f;
		}

		int iTotalDmg = Mathf.FloorToInt(fTotalAtk);
		iTotalDmg = Mathf.Max(1, iTotalDmg);

		return iTotalDmg;
	}

	/// <summary>
	/// Starts the drop animation for every item the monster carries.
	/// </summary>
	protected void doDropItem(GameObject goMonsterSpr)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		int i = 0;
		int iNum = worldMonster.m_listDropItem.Count;
		GameObject goDropSpr = null;

		for (i = 0; i < iNum; i++)
		{
			goDropSpr = worldMonster.m_listDropItem[i];
			this.doDropEffect(goMonsterSpr, goDropSpr);
		}
	}

	/// <summary>
	/// Throws a drop item out from the monster with a bouncing tween lasting 1 s, at a random angle
	/// value and a radius of 64 to 128. It is parked at (5000,5000) until the tween takes over. It
	/// stays in the Drop state, ignored by handleWorldDrop, until the tween ends and switches it to
	/// Chase.
	/// </summary>
	protected void doDropEffect(GameObject goMonsterSpr, GameObject goDropSpr)
	{
		Vector3 vLocalPos = goMonsterSpr.transform.localPosition;
		int iAngle = Mathf.RoundToInt(UnityEngine.Random.Range(1, 360));
		int iRange = Mathf.RoundToInt(UnityEngine.Random.Range(64f, 128f));
		Vector3 vEndPos = new Vector3(vLocalPos.x + Mathf.Cos(iAngle) * iRange, vLocalPos.y + Mathf.Sin(iAngle) * iRange, 0);
		WorldDropItem worldDropItem = goDropSpr.GetComponent<WorldDropItem>();

		worldDropItem.m_dropState = WorldDropItem.DropState.Drop;
		this.m_listDropItem.Add(goDropSpr);

		goDropSpr.transform.localPosition = new Vector3(5000, 5000, -20);
		goDropSpr.AddComponent<TweenNode>().addParams("posX", vLocalPos.x, vEndPos.x).addParams("posY", vLocalPos.y, vEndPos.y).setTransition(TweenEquations.easeOutBounce).setDuration(1).addEndCallback((gameObject) =>
		{
			worldDropItem.m_dropState = WorldDropItem.DropState.Chase;
		});
	}

	/// <summary>
	/// Pulls each chasing drop 30 units per frame straight toward the player, working in the
	/// flipped frame. An item within 15 is picked up and destroyed, and the index stepped back.
	/// Example: at 40 away it moves to 10 and is taken on the next frame.
	/// </summary>
	protected void handleWorldDrop()
	{
		Vector3 vGap = this.m_goPlayerSpr.transform.localPosition;
		vGap = new Vector3(vGap.x, -vGap.y, 0);

		Vector3 vLocalPos;
		Vector3 vDel;
		int i = 0;

		float fDis = 0;
		float fSpeed = m_fMaxSpeed;

		GameObject goDropSpr = null;
		WorldDropItem worldDropItem = null;

		for (i = 0; i < this.m_listDropItem.Count; i++)
		{
			goDropSpr = this.m_listDropItem[i];
			worldDropItem = goDropSpr.GetComponent<WorldDropItem>();

			if (worldDropItem.m_dropState != WorldDropItem.DropState.Chase)
			{
				continue;
			}

			vLocalPos = goDropSpr.transform.localPosition;
			vLocalPos = new Vector3(vLocalPos.x, -vLocalPos.y, 0);

			vDel = VectorMath.getInstance().minus(vGap, vLocalPos);
			fDis = VectorMath.getInstance().magnitude(vDel);

			if (fDis < fSpeed/2)
			{
				this.doDropItemEffect(goDropSpr);

				this.m_listDropItem.Remove(goDropSpr);
				UnityEngine.Object.Destroy(goDropSpr);
				
				i--;
			}
			else
			{
				vDel = VectorMath.getInstance().normalize(vDel);

				vLocalPos = goDropSpr.transform.localPosition;

				vLocalPos.x += vDel.x * fSpeed;
				vLocalPos.y -= vDel.y * fSpeed;

				goDropSpr.transform.localPosition = vLocalPos;
			}
		}
	}

	/// <summary>
	/// Applies a picked-up drop. Money adds to the battle total. P_STATUS changes the active
	/// character's current stats directly, so it lasts only until the next rebase in resetStatus.
	/// P_BUFF adds a buff and opens its detail UI. RECOVER_HP and RECOVER_AP use the periodic
	/// recovery handlers with a new SkillData.
	/// </summary>
	protected void doDropItemEffect(GameObject goDropSpr)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		WorldDropItem worldDropItem = goDropSpr.GetComponent<WorldDropItem>();

		if (worldDropItem.m_itemType == WorldDropItem.ItemType.Money)
		{
			AccData.getInstance().m_iBattleGetMoney += worldDropItem.m_iMoney;
		}
		else if (worldDropItem.m_itemType == WorldDropItem.ItemType.Item)
		{
			XmlNode xmlEffect = worldDropItem.m_xmlDrop;
			string strType = xmlEffect.Attributes["type"].Value.ToUpper();

			if (strType.Equals("P_STATUS"))
			{
				this.handlePlayerStatusEffect(this.m_goPlayerSpr, curTeamData, xmlEffect);
			}
			else if (strType.Equals("P_BUFF"))
			{
				handlePlayerBuffEffect(this.m_goPlayerSpr, xmlEffect);
			
				BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
				int iDropId = goDropSpr.GetComponent<WorldDropItem>().m_iDropId;

				m_gameMain.showBuffDetailUI(buffData, iDropId);
			}
			else if (strType.Equals("RECOVER_HP"))
			{
				this.handlePlayerRecoverHp(this.m_goPlayerSpr, new SkillData(), xmlEffect);
			}
			else if (strType.Equals("RECOVER_AP"))
			{
				this.handlePlayerRecoverAp(this.m_goPlayerSpr, new SkillData(), xmlEffect);
			}
		}
	}

	/// <summary>
	/// Shows a reward card flying off a killed monster. The monster's "color" value picks the card:
	/// 4 or more gold, 2 or 3 silver, 1 copper. Values below 1 keep the prefab sprite and add no
	/// count.
	/// </summary>
	protected void doDropReward(GameObject goMonsterSpr)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

		Vector3 vCardPos = base.gameObject.transform.InverseTransformPoint(new Vector3(0, 480, 0));
		
		Vector3 vLocalPos = goMonsterSpr.transform.localPosition;
		GameObject goRewardSpr = UnityEngine.Object.Instantiate(this.m_goRewardSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		
		goRewardSpr.transform.parent = this.m_goWorldScene.transform;
		goRewardSpr.transform.localPosition = new Vector3(vLocalPos.x, vLocalPos.y, -20);
		goRewardSpr.transform.localScale = new Vector3(1, 1, 1);
		
		WorldReward worldReward = goRewardSpr.GetComponent<WorldReward>();

		JSONObject jDropItem = worldMonster.m_jDropItem;
		int iColor = jDropItem.optInt("color");

		if (iColor >= 4)
		{
			worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/gold_card");
		}
		else if (iColor >= 2)
		{
			worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/silver_card");
		}
		else if (iColor >= 1)
		{
			worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/copper_card");
		}

		// After 0.5 s the card spins once in 0.5 s. It is then moved under this object at the same
		// on-screen position and flown in 0.2 s to the point (0,480), where it is destroyed and
		// its tier counter increases.
		goRewardSpr.AddComponent<TweenNode>().addParams("rotateY", 0, 360).setDelay(0.5f).setDuration(0.5f).addEndCallback((gameObject) =>
		{
			Vector3 vLocalPos1 = this.gameObject.transform.InverseTransformPoint(goRewardSpr.transform.position);

			goRewardSpr.transform.parent = base.gameObject.transform;
			goRewardSpr.transform.localPosition = new Vector3(vLocalPos1.x, vLocalPos1.y, -500);
			goRewardSpr.transform.localScale = new Vector3(1, 1, 1);

			goRewardSpr.AddComponent<TweenNode>().addParams("posX", vLocalPos1.x, vCardPos.x).addParams("posY", vLocalPos1.y, vCardPos.y).setDuration(0.2f).addEndCallback((gameObject1) =>
			{
				UnityEngine.Object.Destroy(goRewardSpr);

				if (iColor >= 4)
				{
					AccData.getInstance().m_iGoldNum++;
				}
				else if (iColor >= 2)
				{
					AccData.getInstance().m_iSilverNum++;
				}
				else if (iColor >= 1)
				{
					AccData.getInstance().m_iCopperNum++;
				}
			});
		});

		// The drop id is recorded at once, before the card animation finishes.
		AccData.getInstance().m_jArrBattleDropId.Add(worldMonster.m_iDropId);
	}

	/// <summary>
	/// Applies one hit from a REFLECT skill part. The effect node's stat changes go into a
	/// temporary copy of the player's stats only. Unlike the normal and skill paths, it grants no
	/// RP. It returns false only when the monster died, with the same kill handling as the other
	/// damage paths.
	/// </summary>
	protected bool doReflectAttackDamage(GameObject goMonsterSpr, XmlNode xmlEffectNode)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		TeamData tmpTeamData = new TeamData();
		tmpTeamData.rebaseStatus(curTeamData);

		this.handlePlayerStatusEffect(this.m_goPlayerSpr, tmpTeamData, xmlEffectNode);

		if (this.isMiss(tmpTeamData, curMonsterData))
		{
			this.showMissText(goMonsterSpr);	
			return true;
		}
		
		int iTotalDmg = this.getTotalDmg(tmpTeamData, curMonsterData);

		curMonsterData.m_fHp -= iTotalDmg;
		worldMonster.m_fTakeDmg += iTotalDmg;

		this.showDmgText(goMonsterSpr, iTotalDmg);

		if (curMonsterData.m_fHp <= 0)
		{
			worldMonster.m_roomData.m_iMonsterNum--;

			if (worldMonster.m_roomData.m_iMonsterNum <= 0)
			{
				this.clearWorldDoor(worldMonster.m_roomData);
			}
			
			worldMonster.m_bDead = true;
			this.m_listMonster.Remove(goMonsterSpr);
			worldPlayer.m_goTargetMonsterSpr = null;

			if (curMonsterData.m_bBoss == true)
			{
				AccData.getInstance().m_bKillBoss = true;
			}

			AccData.getInstance().m_iMonsterNum--;
			this.showDeadEffect(goMonsterSpr);

			if (worldMonster.m_jDropItem != null)
			{
				this.doDropReward(goMonsterSpr);
			}

			if (worldMonster.m_listDropItem != null)
			{
				this.doDropItem(goMonsterSpr);
			}

			return false;
		}
		else
		{
			this.showHurtEffect(goMonsterSpr);

			if (tmpTeamData.m_fPush != 0)
			{
				float fRandom = Mathf.RoundToInt(UnityEngine.Random.Range(1f, 100f));

				if (fRandom <= tmpTeamData.m_fPush)
				{
					this.pushMonster(goMonsterSpr, tmpTeamData.m_fPushDis);
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Applies one normal attack hit. It counts the attack for the NORMAL_ATK passive trigger,
	/// grants 2 RP and resets the RP drain timer. Damage uses a copy of the current stats; the
	/// return value is false only when the monster died.
	/// </summary>
	protected bool doNormalAttackDamage(GameObject goMonsterSpr)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		TeamData tmpTeamData = new TeamData();
		tmpTeamData.rebaseStatus(curTeamData);
		curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp + 2, curTeamData.m_fMaxRp);
		worldPlayer.m_fRpElapseTime = 0;

		// Counted before the miss roll, so missed attacks also advance the NORMAL_ATK trigger.
		worldPlayer.m_iNormalAtk++;

		if (this.isMiss(tmpTeamData, curMonsterData))
		{
			this.showMissText(goMonsterSpr);	
			return true;
		}
		
		int iTotalDmg = this.getTotalDmg(tmpTeamData, curMonsterData);

		curMonsterData.m_fHp -= iTotalDmg;
		worldMonster.m_fTakeDmg += iTotalDmg;

		this.showDmgText(goMonsterSpr, iTotalDmg);

		if (curMonsterData.m_fHp <= 0)
		{
			worldMonster.m_roomData.m_iMonsterNum--;

			if (worldMonster.m_roomData.m_iMonsterNum <= 0)
			{
				this.clearWorldDoor(worldMonster.m_roomData);
			}
			
			worldMonster.m_bDead = true;
			this.m_listMonster.Remove(goMonsterSpr);
			worldPlayer.m_goTargetMonsterSpr = null;

			if (curMonsterData.m_bBoss == true)
			{
				AccData.getInstance().m_bKillBoss = true;
			}

			AccData.getInstance().m_iMonsterNum--;
			this.showDeadEffect(goMonsterSpr);

			if (worldMonster.m_jDropItem != null)
			{
				this.doDropReward(goMonsterSpr);
			}

			if (worldMonster.m_listDropItem != null)
			{
				this.doDropItem(goMonsterSpr);
			}

			return false;
		}
		else
		{
			this.showHurtEffect(goMonsterSpr);

			if (tmpTeamData.m_fPush != 0)
			{
				float fRandom = Mathf.RoundToInt(UnityEngine.Random.Range(1f, 100f));

				if (fRandom <= tmpTeamData.m_fPush)
				{
					this.pushMonster(goMonsterSpr, tmpTeamData.m_fPushDis);
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Knocks the monster's sprite 10 units opposite its facing and tints it red. When the defend
	/// animation ends, the animation object is destroyed and the offset and color are restored.
	/// </summary>
	protected void showHurtEffect(GameObject goMonsterSpr)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

		Vector3 vHit = worldMonster.m_vDirect;
		worldMonster.m_goDirect.transform.localPosition = new Vector3(-vHit.x*10, -vHit.y*10, -0.001f);
		GeneralManager.getInstance().setColor(worldMonster.m_goSpr, 1, 0, 0, 1);

		GameObject goDefendSpr = UnityEngine.Object.Instantiate(this.m_goDefendSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		goDefendSpr.transform.parent = worldMonster.m_goEffect.transform;
		goDefendSpr.transform.localPosition = new Vector3(0, 0, -400);
		goDefendSpr.transform.localScale = new Vector3(1, 1, 1);

		goDefendSpr.GetComponentInChildren<GameSprite>().addEndCallback((gameObject) =>
		{
			UnityEngine.Object.Destroy(goDefendSpr);
			worldMonster.m_goDirect.transform.localPosition = new Vector3(0, 0, -0.001f);
			GeneralManager.getInstance().setColor(worldMonster.m_goSpr, 1, 1, 1, 1);
		});
	}

	/// <summary>
	/// Adds knockback along the unit direction from the player to the monster, scaled by the push
	/// distance; y is negated to go from the flipped frame to the monster's push vector.
	/// </summary>
	protected void pushMonster(GameObject goMonsterSpr, float fPushDis)
	{
		Vector3 vDir = this.getTargetDeltaPos(goMonsterSpr);
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

		worldMonster.m_vPush.x += vDir.x * fPushDis;
		worldMonster.m_vPush.y -= vDir.y * fPushDis;
	}

	/// <summary>
	/// Hides the monster's sprite and plays the death animation on its effect layer. The whole
	/// monster object is destroyed only when that animation ends; until then it stays in the scene
	/// but is already out of the monster list.
	/// </summary>
	protected void showDeadEffect(GameObject goMonsterSpr)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

		worldMonster.m_goSpr.SetActive(false);

		GameObject goDeadSpr = UnityEngine.Object.Instantiate(this.m_goDeadSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		goDeadSpr.transform.parent = worldMonster.m_goEffect.transform;
		goDeadSpr.transform.localPosition = new Vector3(0, 0, -400);
		goDeadSpr.transform.localScale = new Vector3(1, 1, 1);

		goDeadSpr.GetComponentInChildren<GameSprite>().addEndCallback((gameObject) =>
		{
			UnityEngine.Object.Destroy(goDeadSpr);
			UnityEngine.Object.Destroy(goMonsterSpr);
		});
	}

	/// <summary>
	/// Floats a "MISS" label from y 90 to 150 over 0.5 s above the monster, then destroys it.
	/// </summary>
	protected void showMissText(GameObject goMonsterSpr)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

		GameObject goDmgText = UnityEngine.Object.Instantiate(this.m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		goDmgText.transform.parent = worldMonster.m_goEffect.transform;
		goDmgText.transform.localPosition = new Vector3(0, 115, -400);
		goDmgText.transform.localScale = new Vector3(1, 1, 1);
		
		TextMesh tMesh = goDmgText.GetComponentInChildren<TextMesh>();
		tMesh.characterSize = 5;
		tMesh.text = "MISS";
		
		goDmgText.AddComponent<TweenNode>().addParams("posY", 90, 150).setDuration(0.5f).addEndCallback((gameObject) =>
		{
			UnityEngine.Object.Destroy(goDmgText);
		});
	}

	/// <summary>
	/// Floats the damage number above the monster for 0.5 s. At 1000 or more it gets size 7 yellow,
	/// at 10000 size 9 red, at 100000 size 11 magenta; smaller numbers keep size 5 and the prefab
	/// color. The larger tiers rise higher: 12000 goes from 115 to 200.
	/// </summary>
	protected void showDmgText(GameObject goMonsterSpr, int iTotalDmg)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		
		GameObject goDmgText = UnityEngine.Object.Instantiate(this.m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		goDmgText.transform.parent = worldMonster.m_goEffect.transform;
		goDmgText.transform.localPosition = new Vector3(0, 115, -400);
		goDmgText.transform.localScale = new Vector3(1, 1, 1);

		TextMesh tMesh = goDmgText.GetComponentInChildren<TextMesh>();
		
		float fAddPosY = 0;
		
		tMesh.characterSize = 5;

		if (iTotalDmg >= 100000)
		{
			fAddPosY = 90;
			tMesh.characterSize = 11;
			GeneralManager.getInstance().setTextColor(tMesh.gameObject, 1, 0, 1, 1);
		}
		else if (iTotalDmg >= 10000)
		{
			fAddPosY = 50;
			tMesh.characterSize = 9;
			GeneralManager.getInstance().setTextColor(tMesh.gameObject, 1, 0, 0, 1);
		}
		else if (iTotalDmg >= 1000)
		{
			fAddPosY = 10;
			tMesh.characterSize = 7;
			GeneralManager.getInstance().setTextColor(tMesh.gameObject, 1, 1, 0, 1);
		}
		
		tMesh.text = iTotalDmg.ToString();
		
		goDmgText.AddComponent<TweenNode>().addParams("posY", 115, 150 + fAddPosY).setDuration(0.5f).addEndCallback((gameObject) =>
		{
			UnityEngine.Object.Destroy(goDmgText);
		});
	}

	/// <summary>
	/// Angle of a flipped-frame direction from straight up, (0,-1) in that frame, made negative
	/// when x is negative. Example: (1,0) gives 90 and (-1,0) gives -90.
	/// </summary>
	protected float getAngle(Vector3 vDeltaPos)
	{
		Vector3 vDir = new Vector3(0, -1, 0);
		float fAngle = VectorMath.getInstance().angle(vDeltaPos, vDir);

		if (vDeltaPos.x < 0)
		{
			fAngle = -fAngle;
		}

		return fAngle;
	}

	/// <summary>
	/// Sets the player's facing from an angle. Within 45° of up it is "top", beyond 135° "bot",
	/// otherwise "left" or "right" by sign. Negative angles keep the art unmirrored; zero and
	/// positive angles mirror it horizontally. The angle is stored for changeAction and aiming.
	/// </summary>
	protected void setPlayerRotate(GameObject goPlayerSpr, float fAngle)
	{
		WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();

		if (Mathf.Abs(fAngle) < 45)
		{
			worldPlayer.m_strDirect = "top";
		}
		else if (Mathf.Abs(fAngle) > 135)
		{
			worldPlayer.m_strDirect = "bot";
		}
		else
		{
			worldPlayer.m_strDirect = (fAngle < 0) ? "left" : "right";
		}
		
		if (fAngle < 0)
		{
			worldPlayer.m_goDirect.transform.localScale = new Vector3(1, 1, 1);
		}
		else
		{
			worldPlayer.m_goDirect.transform.localScale = new Vector3(-1, 1, 1);
		}

		worldPlayer.m_fRotate = fAngle;
	}

	/// <summary>
	/// Returns the current animation name without its direction suffix. The regex drops a trailing
	/// underscore plus lowercase letters, so "walk_tl" becomes "walk"; "cast_down" is returned
	/// whole.
	/// </summary>
	protected string getAction(GameObject goPlayerSpr)
	{
		WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
		GameSprite gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();

		string strCurAction = gameSprite.m_strAction.Equals("cast_down") ? gameSprite.m_strAction : Regex.Replace(gameSprite.m_strAction, "_[a-z]+$", string.Empty);

		return strCurAction;
	}

	/// <summary>
	/// Plays an action with a direction suffix. walk, attack and throw pick one of five 45° sectors
	/// from the absolute rotation; mirroring covers the right side. Example: rotation -100 gives
	/// "attack_left". jump, dash and hurt use the facing word, with "right" mapped to "left". Other
	/// actions get no suffix.
	/// </summary>
	protected void changeAction(GameObject goPlayerSpr, string strAction, float fActionTime)
	{
		WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
		GameSprite gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();

		bool bRotateAvailable = false;
		bool bDirectAvailable = false;

		if ((strAction.Equals("walk")) || (strAction.Equals("attack")) || (strAction.Equals("throw")) || (strAction.Equals("jump")) || (strAction.Equals("dash")) || (strAction.Equals("hurt")))
		{
			bDirectAvailable = true;
		}

		if ((strAction.Equals("walk")) || (strAction.Equals("attack")) || (strAction.Equals("throw")))
		{
			bRotateAvailable = true;
		}

		if (bDirectAvailable)
		{
			if (bRotateAvailable)
			{
				float fAngle = Mathf.Abs(worldPlayer.m_fRotate);

				if (fAngle <= 22.5f)
				{
					strAction = strAction + "_top";
				}
				else if ((fAngle > 22.5f) && (fAngle <= 67.5f))
				{
					strAction = strAction + "_tl";
				}
				else if ((fAngle > 67.5f) && (fAngle <= 112.5f))
				{
					strAction = strAction + "_left";
				}
				else if ((fAngle > 112.5f) && (fAngle <= 157.5f))
				{
					strAction = strAction + "_bl";
				}
				else
				{
					strAction = strAction + "_bot";
				}
			}
			else
			{
				string strDirect = worldPlayer.m_strDirect;
				
				if (strDirect.Equals("right"))
				{
					strDirect = "left";
				}

				strAction = strAction + "_" + strDirect;
			}
		}

		// An unfinished hurt animation cannot be interrupted.
		if ((gameSprite.m_strAction.IndexOf("hurt") != -1) && (gameSprite.m_state != GameSprite.State.End))
		{
			return;
		}

		// Asking again for the attack already showing restarts it instead of switching, so
		// back-to-back attacks each play from the start.
		if ((strAction.IndexOf("attack") != -1) && (gameSprite.m_strAction.Equals(strAction)))
		{
			gameSprite.replay();
			return;
		}

		gameSprite.changeAction(strAction, fActionTime, true);
	}

	/// <summary>
	/// Starts the active skill. It resets the release counters, sets the cooldown to the skill's
	/// own plus the character's cooldown stat and keeps that total, then begins the cast.
	/// </summary>
	protected void doSkillAttack()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		SkillData skillData = curTeamData.m_activeData.m_itemData as SkillData;
		skillData.m_fReleaseTime = 0;
		skillData.m_iReleaseNum = 0;
		
		curTeamData.m_fCDRemainTime = skillData.m_fCD + curTeamData.m_fCD;
		curTeamData.m_fTotalCDTime = curTeamData.m_fCDRemainTime;

		this.doSkillCast(skillData);
	}

	/// <summary>
	/// Runs the start check of each passive skill the active character has. The passives apply to
	/// whichever data WorldPlayer currently points at, which is why resetPlayerHp rebinds it first.
	/// </summary>
	protected void handlePassiveSkill()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;
		int i = 0;
		SkillData passiveSkillData = null;
		int iPassiveSkillNum = curTeamData.m_listPassiveSkill.Count;

		for (i = 0; i < iPassiveSkillNum; i++)
		{
			passiveSkillData = curTeamData.m_listPassiveSkill[i];
			this.handleSkillStart(passiveSkillData);
		}	
	}

	/// <summary>
	/// Decides whether a passive skill fires now. A 1 to 100 roll must not exceed the "percent"
	/// attribute. The "type" attribute then picks the condition and the monsters the skill's
	/// effects receive. By default that list is the current target, or empty.
	/// </summary>
	protected void handleSkillStart(SkillData skillData)
	{
		XmlNode xmlStartNode = skillData.m_xmlStart;
		float fPercent = float.Parse(xmlStartNode.Attributes["percent"].Value.Replace("%", string.Empty));

		float fRandom = UnityEngine.Random.Range(1f, 100f);

		if (fRandom > fPercent)
		{
			return;
		}

		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;
		List<GameObject> listMonster = new List<GameObject>();

		if (worldPlayer.m_goTargetMonsterSpr != null)
		{
			listMonster.Add(worldPlayer.m_goTargetMonsterSpr);
		}

		string strType = null;
		strType = xmlStartNode.Attributes["type"].Value.ToUpper();

		// TAKE_DMG fires against the monster stored in m_goAttackMonsterSpr; that field is cleared
		// at the end of this method, so each stored attacker is used at most once.
		if (strType.Equals("TAKE_DMG"))
		{
			if (worldPlayer.m_goAttackMonsterSpr != null)
			{
				listMonster = new List<GameObject>();
				listMonster.Add(worldPlayer.m_goAttackMonsterSpr);
				this.handleSkillEffect(skillData, curTeamData, listMonster);
			}
		}
		else if (strType.Equals("TARGET"))
		{
			if (worldPlayer.m_goTargetMonsterSpr != null)
			{
				this.handleSkillEffect(skillData, curTeamData, listMonster);
			}
		}
		else if (strType.Equals("START"))
		{
			// START fires only once per SkillData, guarded by m_bStart.
			if (skillData.m_bStart == false)
			{
				skillData.m_bStart = true;
				this.handleSkillEffect(skillData, curTeamData, listMonster);
			}
		}
		else if (strType.Equals("STATIC"))
		{
			this.handleSkillEffect(skillData, curTeamData, listMonster);
		}
		else if (strType.Equals("HP_LESS"))
		{
			// HP_LESS fires while current HP is below a percentage of max HP or a flat value.
			// Example: "30%" with max 1000 fires below 300.
			string strPercent = xmlStartNode.Attributes["hp"].Value;
			float fCurHp = curTeamData.m_fHp;
			float fTotalHp = 0;

			if (strPercent.IndexOf("%") != -1)
			{
				fTotalHp = curTeamData.m_fMaxHp * (float.Parse(strPercent.Replace("%", string.Empty)) / 100f);
			}
			else
			{
				fTotalHp = float.Parse(strPercent);
			}

			if (fCurHp < fTotalHp)
			{
				this.handleSkillEffect(skillData, curTeamData, listMonster);
			}
		}
		else if (strType.Equals("NORMAL_ATK"))
		{
			// NORMAL_ATK fires on every num-th normal attack. A counter above num is first reduced
			// modulo num, then firing happens at exactly num and resets it to 0. Example with num
			// 3: a count of 3 fires; a count of 4 becomes 1.
			int iNum = int.Parse(xmlStartNode.Attributes["num"].Value);

			if (worldPlayer.m_iNormalAtk > iNum)
			{
				worldPlayer.m_iNormalAtk = worldPlayer.m_iNormalAtk % iNum;
			}

			if (worldPlayer.m_iNormalAtk == iNum)
			{
				worldPlayer.m_iNormalAtk = 0;
				this.handleSkillEffect(skillData, curTeamData, listMonster);
			}
		}
		else if (strType.Equals("LOSS_HP"))
		{
			// LOSS_HP fires once per full threshold of missing HP. Example: max 1000, HP 650,
			// "10%": 350 / 100 floors to 3 triggers.
			string strPercent = xmlStartNode.Attributes["hp"].Value;
			float fLossHp = curTeamData.m_fMaxHp - curTeamData.m_fHp;
			float fTotalHp = 0;
			
			if (strPercent.IndexOf("%") != -1)
			{
				fTotalHp = curTeamData.m_fMaxHp * (float.Parse(strPercent.Replace("%", string.Empty)) / 100f);
			}
			else
			{
				fTotalHp = float.Parse(strPercent);
			}

			fLossHp = Mathf.Max(0, fLossHp);
			int iTriggerNum = Mathf.FloorToInt(fLossHp/fTotalHp);
			int i = 0;

			for (i = 0; i < iTriggerNum; i++)
			{
				this.handleSkillEffect(skillData, curTeamData, listMonster);
			}
		}
		else if (strType.Equals("ALL_RANGE"))
		{
			// ALL_RANGE fires once on every monster within half the radius, and only if there is
			// at least one.
			float fRadius = float.Parse(xmlStartNode.Attributes["radius"].Value);
			
			listMonster = this.getMonsterInView(this.m_goPlayerSpr, fRadius);

			if (listMonster.Count > 0)
			{
				this.handleSkillEffect(skillData, curTeamData, listMonster);
			}
		}
		else if (strType.Equals("EACH_RANGE"))
		{
			// EACH_RANGE applies the effect to the whole list min(monster count, num) times.
			// Example: 5 monsters in range and num 3 give three applications.
			float fRadius = float.Parse(xmlStartNode.Attributes["radius"].Value);
			listMonster = this.getMonsterInView(this.m_goPlayerSpr, fRadius);
			
			if (listMonster.Count > 0)
			{
				int iNum = int.Parse(xmlStartNode.Attributes["num"].Value);
				iNum = Mathf.Min(listMonster.Count, iNum);
				int i = 0;

				for (i = 0; i < iNum; i++)
				{
					this.handleSkillEffect(skillData, curTeamData, listMonster);
				}
			}
		}

		worldPlayer.m_goAttackMonsterSpr = null;
	}

	/// <summary>
	/// Collects every live monster within half of fRadius of the player sprite.
	/// </summary>
	protected List<GameObject> getMonsterInView(GameObject goPlayerSpr, float fRadius)
	{
		List<GameObject> listMonster = new List<GameObject>();
		int i = 0;
		GameObject goMonsterSpr = null;

		for (i = 0; i < this.m_listMonster.Count; i++)
		{
			goMonsterSpr = this.m_listMonster[i];

			if (this.isMonsterInView(this.m_goPlayerSpr, goMonsterSpr, fRadius))
			{
				listMonster.Add(goMonsterSpr);
			}
		}

		return listMonster;
	}

	/// <summary>
	/// Picks the part of a skill for the active character: id 1 uses the fire node, 2 water, 3
	/// wind, 4 earth. Any other id gives null.
	/// </summary>
	protected XmlNode getSkillCharEffect(SkillData skillData)
	{
		XmlNode xmlEffect = null;

		if (AccData.getInstance().m_iCharId == 1)
		{
			xmlEffect = skillData.m_xmlFire;
		}
		else if (AccData.getInstance().m_iCharId == 2)
		{
			xmlEffect = skillData.m_xmlWater;
		}
		else if (AccData.getInstance().m_iCharId == 3)
		{
			xmlEffect = skillData.m_xmlWind;
		}
		else if (AccData.getInstance().m_iCharId == 4)
		{
			xmlEffect = skillData.m_xmlEarth;
		}

		return xmlEffect;
	}

	/// <summary>
	/// Applies the P_STATUS support entries in AccData to the given stats; support entries of other
	/// types are skipped.
	/// </summary>
	protected void handleSupportEffect(TeamData curTeamData)
	{
		int i = 0;
		SupportData supportData = null;
		int iSupportNum = AccData.getInstance().m_listSupportData.Count;

		for (i = 0; i < iSupportNum; i++)
		{
			supportData = AccData.getInstance().m_listSupportData[i];

			if (supportData.m_strType.Equals("P_STATUS"))
			{
				this.handlePlayerStatusEffect(this.m_goPlayerSpr, curTeamData, supportData.m_xmlEffect);
			}
		}
	}

	/// <summary>
	/// Runs each effect part of a skill's character node. Children are looked up by id "0" up to
	/// the child count minus 1, so they must be numbered that way. REFLECT deals damage, while the
	/// STATUS, TRANSFORM and BUFF parts go to the player (P_) or to each listed monster (M_), and
	/// RECOVER parts heal the player.
	/// </summary>
	protected void handleSkillEffect(SkillData skillData, TeamData curTeamData, List<GameObject> listMonster)
	{
		XmlNode xmlEffect = this.getSkillCharEffect(skillData);
		int iNum = xmlEffect.ChildNodes.Count;

		XmlNode xmlEffectNode = null;
		string strType = null;
		int i = 0;
		int j = 0;
		GameObject goMonsterSpr = null;
		int iMonsterNum = listMonster.Count;

		for (i = 0; i < iNum; i++)
		{
			xmlEffectNode = XMLManager.getInstance().getElementById(xmlEffect, i.ToString());
			strType = xmlEffectNode.Attributes["type"].Value.ToUpper();

			if (strType.Equals("REFLECT"))
			{
				for (j = 0; j < iMonsterNum; j++)
				{
					goMonsterSpr = listMonster[j];

					this.doReflectAttackDamage(goMonsterSpr, xmlEffectNode);
				}
			}
			else if (strType.Equals("P_STATUS"))
			{
				this.handlePlayerStatusEffect(this.m_goPlayerSpr, curTeamData, xmlEffectNode);
			}
			else if (strType.Equals("M_STATUS"))
			{
				for (j = 0; j < iMonsterNum; j++)
				{
					goMonsterSpr = listMonster[j];

					this.handleMonsterStatusEffect(goMonsterSpr, xmlEffectNode);
				}
			}
			else if (strType.Equals("P_TRANSFORM"))
			{
				this.handlePlayerTransformEffect(this.m_goPlayerSpr, curTeamData, xmlEffectNode);
			}
			else if (strType.Equals("P_BUFF"))
			{
				handlePlayerBuffEffect(this.m_goPlayerSpr, xmlEffectNode);
			}
			else if (strType.Equals("M_BUFF"))
			{
				for (j = 0; j < iMonsterNum; j++)
				{
					goMonsterSpr = listMonster[j];

					handleMonsterBuffEffect(goMonsterSpr, xmlEffectNode);
				}
			}
			else if (strType.Equals("RECOVER_HP"))
			{
				this.handlePlayerRecoverHp(this.m_goPlayerSpr, skillData, xmlEffectNode);
			}
			else if (strType.Equals("RECOVER_AP"))
			{
				this.handlePlayerRecoverAp(this.m_goPlayerSpr, skillData, xmlEffectNode);
			}
		}		
	}

	/// <summary>
	/// Periodic resource recovery for the active character. The timer is stored on the SkillData,
	/// so it persists between calls for the same skill. When it reaches "period" it resets, and the
	/// "ap" amount, a percentage of the character's max or flat, is added to that character's
	/// resource and capped at the max. Example: character 3 with max MP 200 and "10%" gets 20.
	/// </summary>
	protected void handlePlayerRecoverAp(GameObject goPlayerSpr, SkillData skillData, XmlNode xmlEffect)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		float fPeriod = float.Parse(xmlEffect.Attributes["period"].Value);
		skillData.m_fRecoverElapseTime += m_fElapseTime;

		float fTotalAp = 0;

		if (skillData.m_fRecoverElapseTime >= fPeriod)
		{
			skillData.m_fRecoverElapseTime = 0;

			string strPercent = xmlEffect.Attributes["ap"].Value;

			if (AccData.getInstance().m_iCharId == 1)
			{
				fTotalAp = curTeamData.m_fMaxSp;
			}
			else if (AccData.getInstance().m_iCharId == 2)
			{
				fTotalAp = curTeamData.m_fMaxTp;
			}
			else if (AccData.getInstance().m_iCharId == 3)
			{
				fTotalAp = curTeamData.m_fMaxMp;
			}
			else if (AccData.getInstance().m_iCharId == 4)
			{
				fTotalAp = curTeamData.m_fMaxRp;
			}

			float fAddAp = 0;

			if (strPercent.IndexOf("%") != -1)
			{
				fAddAp = fTotalAp * (float.Parse(strPercent.Replace("%", string.Empty)) / 100f);
			}
			else
			{
				fAddAp = float.Parse(strPercent);
			}

			if (AccData.getInstance().m_iCharId == 1)
			{
				curTeamData.m_fSp += fAddAp;
				curTeamData.m_fSp = Mathf.Min(curTeamData.m_fSp, fTotalAp);
			}
			else if (AccData.getInstance().m_iCharId == 2)
			{
				curTeamData.m_fTp += fAddAp;
				curTeamData.m_fTp = Mathf.Min(curTeamData.m_fTp, fTotalAp);
			}
			else if (AccData.getInstance().m_iCharId == 3)
			{
				curTeamData.m_fMp += fAddAp;
				curTeamData.m_fMp = Mathf.Min(curTeamData.m_fMp, fTotalAp);
			}
			else if (AccData.getInstance().m_iCharId == 4)
			{
				curTeamData.m_fRp += fAddAp;
				curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp, fTotalAp);
			}

			this.showRecoverEffect("recover_ap_spr", "release", worldPlayer.m_goEffect);
		}
	}

	/// <summary>
	/// Periodic HP recovery with the same SkillData timer. The "hp" amount is a percentage of max
	/// HP or flat and is capped at max. Example: "5%" of 800 heals 40.
	/// </summary>
	protected void handlePlayerRecoverHp(GameObject goPlayerSpr, SkillData skillData, XmlNode xmlEffect)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		float fPeriod = float.Parse(xmlEffect.Attributes["period"].Value);
		skillData.m_fRecoverElapseTime += m_fElapseTime;

		if (skillData.m_fRecoverElapseTime >= fPeriod)
		{
			skillData.m_fRecoverElapseTime = 0;

			string strPercent = xmlEffect.Attributes["hp"].Value;
			float fAddHp = 0;
			
			if (strPercent.IndexOf("%") != -1)
			{
				fAddHp = curTeamData.m_fMaxHp * (float.Parse(strPercent.Replace("%", string.Empty)) / 100f);
			}
			else
			{
				fAddHp = float.Parse(strPercent);
			}

			curTeamData.m_fHp += fAddHp;
			curTeamData.m_fHp = Mathf.Min(curTeamData.m_fHp, curTeamData.m_fMaxHp);

			this.showRecoverEffect("recover_hp_spr", "release", worldPlayer.m_goEffect);
		}
	}

	/// <summary>
	/// Plays a named recover animation from the "sprite" XML group on the player's effect layer.
	/// Each half that exists destroys the whole object once every animation in it has ended; a
	/// missing half is hidden.
	/// </summary>
	protected void showRecoverEffect(string strName, string strAction, GameObject goEffectLayer)
	{
		XmlNode xmlEffect = XMLManager.getInstance().getElementById("sprite", strName);

		GameObject goEffectSpr = UnityEngine.Object.Instantiate(this.m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		goEffectSpr.transform.parent = goEffectLayer.transform;
		goEffectSpr.transform.localPosition = new Vector3(0, 0, 0);
		goEffectSpr.transform.localScale = new Vector3(1, 1, 1);

		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

		XmlNode xmlTopEffect = XMLManager.getInstance().getElementById(xmlEffect, "top_" + strAction);
		XmlNode xmlBotEffect = XMLManager.getInstance().getElementById(xmlEffect, "bot_" + strAction);

		GameSprite gameSprite = null;

		if (xmlTopEffect == null)
		{
			worldEffect.m_goTopEffect.SetActive(false);
		}
		else
		{
			gameSprite = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();

			gameSprite.m_strName = strName;
			gameSprite.m_strAction = "top_" + strAction;
			gameSprite.initSprite();
			gameSprite.play();
			gameSprite.addEndCallback((gameObject) =>
			{
				if (this.chkEffectEnd(goEffectSpr))
				{
					UnityEngine.Object.Destroy(goEffectSpr);
				}
			});
		}
		
		if (xmlBotEffect == null)
		{
			worldEffect.m_goBotEffect.SetActive(false);
		}
		else
		{
			gameSprite = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();

			gameSprite.m_strName = strName;
			gameSprite.m_strAction = "bot_" + strAction;
			gameSprite.initSprite();
			gameSprite.play();
			gameSprite.addEndCallback((gameObject) =>
			{
				if (this.chkEffectEnd(goEffectSpr))
				{
					UnityEngine.Object.Destroy(goEffectSpr);
				}
			});
		}
	}

	/// <summary>
	/// Turns an M_BUFF effect node into a buff and merges it into the monster's buff list through
	/// addBuff.
	/// </summary>
	protected void handleMonsterBuffEffect(GameObject goMonsterSpr, XmlNode xmlEffect)
	{
		BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;

		this.addBuff(curMonsterData.m_listBuff, buffData);
	}

	/// <summary>
	/// Two buffs count as the same when their buff ids match and every attribute of A, apart from
	/// the bookkeeping ones listed below, exists in B with an equal string value. Attributes that
	/// only B has are not checked, so the test is one-sided.
	/// </summary>
	protected bool isSameBuff(BuffData buffDataA, BuffData buffDataB)
	{
		if (buffDataA.m_iBuffId != buffDataB.m_iBuffId)
		{
			return false;
		}

		XmlNode node = null;
		string strName = null;
		string strValue = null;
		int i = 0;
		int iAttrNum = buffDataA.m_xmlEffect.Attributes.Count;

		for (i = 0; i < iAttrNum; i++)
		{
			node = buffDataA.m_xmlEffect.Attributes.Item(i);
			strName = node.Name;
			strValue = node.Value;

			if ((strName.Equals("spr_id")) || (strName.Equals("buff_id")) || (strName.Equals("id")) || (strName.Equals("name")) || (strName.Equals("type")) || (strName.Equals("duration")) || (strName.Equals("is_harm")))
			{
				continue;
			}

            if ((buffDataB.m_xmlEffect == null) || (buffDataB.m_xmlEffect.Attributes == null) || 
                (buffDataB.m_xmlEffect.Attributes[strName] == null) || (!buffDataB.m_xmlEffect.Attributes[strName].Value.Equals(strValue)))
            {
                return false;
            }
		}

		return true;
	}

	/// <summary>
	/// Merges a new buff into a list. A matching buff gets the new duration added to its own,
	/// without restarting its elapsed time. Example: 5 s, of which 2 have passed, plus a new 3 s
	/// buff gives 8 s total with 6 left. A non-matching buff is appended.
	/// </summary>
	protected void addBuff(List<BuffData> listBuff, BuffData buffDataB)
	{
		BuffData buffDataA = null;
		int i = 0;
		bool bFind = false;
		int iNum = listBuff.Count;

		for (i = 0; i < iNum; i++)
		{
			buffDataA = listBuff[i];

			if (this.isSameBuff(buffDataA, buffDataB))
			{
				buffDataA.m_fDuration += buffDataB.m_fDuration;
				bFind = true;
				break;
			}
		}

		if (bFind == false)
		{
			listBuff.Add(buffDataB);
		}
	}

	/// <summary>
	/// Turns a P_BUFF effect node into a buff and merges it into the active character's buff list.
	/// </summary>
	protected void handlePlayerBuffEffect(GameObject goPlayerSpr, XmlNode xmlEffect)
	{
		BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);

		WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		this.addBuff(curTeamData.m_listBuff, buffData);
	}

	/// <summary>
	/// Adds part of one stat to another. A "%" value takes a share of the source stat from the base
	/// data; otherwise the value is added flat. Example: "30%" with a base ATK of 200 adds 60 to
	/// the destination. Unlike the status handlers, the result is not clamped at 0.
	/// </summary>
	protected void handlePlayerTransformEffect(GameObject goPlayerSpr, TeamData curTeamData, XmlNode xmlEffect)
	{
		WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		string strSrc = xmlEffect.Attributes["src"].Value.ToUpper();
		string strDes = xmlEffect.Attributes["des"].Value.ToUpper();
		string strValue = xmlEffect.Attributes["value"].Value.ToUpper();

		float fDes = SkillManager.getInstance().getPlayerValue(curTeamData, strDes);

		if (strValue.IndexOf("%") != -1)	
		{
			float fSrc = SkillManager.getInstance().getPlayerValue(teamData, strSrc);
			fDes += fSrc * (float.Parse(strValue.Replace("%", string.Empty))/100);
		}
		else
		{
			fDes += float.Parse(strValue);
		}

		SkillManager.getInstance().setPlayerValue(curTeamData, strDes, fDes);
	}

	/// <summary>
	/// Applies a status change to a monster's current stats. For each listed name present as an
	/// attribute, a "%" value adds that share of the base stat and a plain value adds itself. The
	/// result is clamped at 0. Example: def "-20%" with base 50 and current 50 gives 40.
	/// </summary>
	protected void handleMonsterStatusEffect(GameObject goMonsterSpr, XmlNode xmlEffect)
	{
		string[] strArr = {"atk", "def", "ats", "adf", "agi", "spd", "hit", "cri", "cri_dmg", "atk_dis", "atk_spd", "fire_ele", "water_ele", "wind_ele", "earth_ele", "view_dis", "ele_dmg_multiply", "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply", "dmg_multiply", "max_hp"};
		
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData monsterData = worldMonster.m_baseMonsterData;
		MonsterData curMonsterData = monsterData.m_curData;

		int i = 0;
		float fTotalValue = 0;
		float fValue = 0;
		string strName = null;
		string strValue = null;
		int iNum = strArr.Length;

		for (i = 0; i < iNum; i++)
		{
			strName = strArr[i];

			if (xmlEffect.Attributes[strName] == null)
			{
				continue;
			}

			strValue = xmlEffect.Attributes[strName].Value;
			fValue = SkillManager.getInstance().getMonsterValue(curMonsterData, strName.ToUpper());

			if (strValue.IndexOf("%") != -1)
			{
				fTotalValue = SkillManager.getInstance().getMonsterValue(monsterData, strName.ToUpper());
				fValue += fTotalValue * (float.Parse(strValue.Replace("%", string.Empty)) / 100f);
			}
			else
			{
				fValue += float.Parse(strValue);
			}

			fValue = Mathf.Max(0, fValue);

			SkillManager.getInstance().setMonsterValue(curMonsterData, strName.ToUpper(), fValue);
		}
	}

	/// <summary>
	/// Player version of the status change. It also covers the max resources and "cd". Percentages
	/// are of the base data and results are clamped at 0. It writes into whichever stats it is
	/// given, a throwaway copy for hits and the current data otherwise.
	/// </summary>
	protected void handlePlayerStatusEffect(GameObject goPlayerSpr, TeamData curTeamData, XmlNode xmlEffect)
	{
		string[] strArr = {"atk", "def", "ats", "adf", "agi", "spd", "hit", "cri", "cri_dmg", "atk_dis", "atk_spd", "fire_ele", "water_ele", "wind_ele", "earth_ele", "view_dis", "ele_dmg_multiply", "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply", "dmg_multiply", "max_hp", "max_mp", "max_sp", "max_tp", "max_rp", "cd"};
		
		WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;

		int i = 0;
		float fTotalValue = 0;
		float fValue = 0;
		string strName = null;
		string strValue = null;
		int iNum = strArr.Length;

		for (i = 0; i < iNum; i++)
		{
			strName = strArr[i];

			if (xmlEffect.Attributes[strName] == null)
			{
				continue;
			}

			strValue = xmlEffect.Attributes[strName].Value;
			fValue = SkillManager.getInstance().getPlayerValue(curTeamData, strName.ToUpper());

			if (strValue.IndexOf("%") != -1)
			{
				fTotalValue = SkillManager.getInstance().getPlayerValue(teamData, strName.ToUpper());
				fValue += fTotalValue * (float.Parse(strValue.Replace("%", string.Empty)) / 100f);
			}
			else
			{
				fValue += float.Parse(strValue);
			}

			fValue = Mathf.Max(0, fValue);

			SkillManager.getInstance().setPlayerValue(curTeamData, strName.ToUpper(), fValue);
		}
	}

	/// <summary>
	/// Continues a skill that is still casting or releasing, once per frame, so multi-frame casts
	/// and repeated shots move forward.
	/// </summary>
	protected void handleSkillAttack()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if (curTeamData.m_activeData == null)
		{
			return;
		}

		if (curTeamData.m_activeData.m_itemData != null)
		{
			SkillData skillData = curTeamData.m_activeData.m_itemData as SkillData;
			
			if (curTeamData.m_skillState == TeamData.SkillState.Cast)
			{
				this.doSkillCast(skillData);
			}
			else if (curTeamData.m_skillState == TeamData.SkillState.Release)
			{
				this.doSkillRelease(skillData);
			}
		}
	}

	/// <summary>
	/// Cast phase. On entry it sets Cast, plays the cast action, whose time is given in
	/// milliseconds, and spawns the cast effect. The release follows once the cast action has ended
	/// or another action has replaced it. A skill without a cast action releases in the same frame.
	/// </summary>
	protected void doSkillCast(SkillData skillData)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		GameSprite gameSprite = null;

		if (curTeamData.m_skillState != TeamData.SkillState.Cast)
		{
			curTeamData.m_skillState = TeamData.SkillState.Cast;

			if (skillData.m_xmlCastAction != null)
			{
				this.changeAction(this.m_goPlayerSpr, skillData.m_xmlCastAction.Attributes["action"].Value, int.Parse(skillData.m_xmlCastAction.Attributes["time"].Value) / 1000f);
			}
		
			this.getSkillEffect(skillData.m_iEffectId, worldPlayer.m_goEffect, "cast", new Vector3(0, 0, 0), true);
		}

		if (curTeamData.m_skillState == TeamData.SkillState.Cast)
		{
			bool bRelease = true;

			if (skillData.m_xmlCastAction != null)
			{
				if (this.getAction(this.m_goPlayerSpr).Equals(skillData.m_xmlCastAction.Attributes["action"].Value) == false)
				{
					bRelease = true;
				}
				else
				{
					gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();

					if (gameSprite.m_state != GameSprite.State.End)
					{
						bRelease = false;
					}
				}
			}

			if (bRelease)
			{
				this.doSkillRelease(skillData);
			}
		}
	}

	/// <summary>
	/// Release phase. On entry it spawns the effect for the skill's type, counting the first shot
	/// for LineShot and Firework, and plays the release action.
	/// </summary>
	protected void doSkillRelease(SkillData skillData)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = teamData.m_curData;

		if (curTeamData.m_skillState != TeamData.SkillState.Release)
		{
			curTeamData.m_skillState = TeamData.SkillState.Release;

			if ((skillData.m_effectType == SkillData.EffectType.LineShot) || (skillData.m_effectType == SkillData.EffectType.Firework))
			{	
				this.initLineShotEffect(skillData);
				skillData.m_iReleaseNum++;
			}	
			else if (skillData.m_effectType == SkillData.EffectType.ArcShot)
			{
				this.initArcShotEffect(skillData);
			}
			else if (skillData.m_effectType == SkillData.EffectType.Circle)
			{
				this.initCircleEffect(skillData);
			}
			else if (skillData.m_effectType == SkillData.EffectType.Arc)
			{
				this.initArcEffect(skillData);
			}
			else if (skillData.m_effectType == SkillData.EffectType.Dash)
			{
				this.initDashEffect(skillData);
			}
			else if (skillData.m_effectType == SkillData.EffectType.Flash)
			{
				this.initFlashEffect(skillData);
			}
			else if (skillData.m_effectType == SkillData.EffectType.Jump)
			{
				this.initJumpEffect(skillData);
			}
			else if (skillData.m_effectType == SkillData.EffectType.Trap)
			{
				this.initTrapEffect(skillData);
			}

			if (skillData.m_xmlReleaseAction != null)
			{
				this.changeAction(this.m_goPlayerSpr, skillData.m_xmlReleaseAction.Attributes["action"].Value, int.Parse(skillData.m_xmlReleaseAction.Attributes["time"].Value) / 1000f);
			}
		}

		// LineShot and Firework stay in Release until all shots have gone out. Dash stays until
		// doSkillChaseDash ends it. Every other type returns to None in this same call.
		if (curTeamData.m_skillState == TeamData.SkillState.Release)
		{
			if ((skillData.m_effectType == SkillData.EffectType.LineShot) || (skillData.m_effectType == SkillData.EffectType.Firework))
			{
				// LineShot and Firework fire m_iCastNum shots, one every m_fPeriod seconds. The first
				// shot goes out when the release begins. Example: a cast count of 3 with period
				// 0.2 fires at 0, 0.2 and 0.4 seconds.
				if (skillData.m_iReleaseNum < skillData.m_iCastNum)
				{
					skillData.m_fReleaseTime += Time.deltaTime;

					if (skillData.m_fReleaseTime >= skillData.m_fPeriod)
					{
						skillData.m_fReleaseTime = 0;
						this.initLineShotEffect(skillData);
						skillData.m_iReleaseNum++;
					}
				}
				else
				{
					curTeamData.m_skillState = TeamData.SkillState.None;
				}
			}	
			else if (skillData.m_effectType != SkillData.EffectType.Dash)
			{
				curTeamData.m_skillState = TeamData.SkillState.None;
			}
		}
	}

	/// <summary>
	/// Plays the skill's hit animation on the monster, then applies the damage. Returns false when
	/// the monster died.
	/// </summary>
	protected bool doSkillHit(SkillData skillData, GameObject goMonsterSpr)
	{
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

		this.getSkillEffect(skillData.m_iEffectId, worldMonster.m_goEffect, "hit", new Vector3(0, 0, 0), true);
		return this.doSkillAttackDamage(skillData, goMonsterSpr);
	}

	/// <summary>
	/// True when every GameSprite under the object is in the End state, and also when there are
	/// none.
	/// </summary>
	protected bool chkEffectEnd(GameObject goEffectSpr)
	{
		GameSprite[] gameSpriteArr = goEffectSpr.GetComponentsInChildren<GameSprite>();
		int i = 0;
		GameSprite gameSprite = null;
		int iNum = gameSpriteArr.Length;

		for (i = 0; i < iNum; i++)
		{
			gameSprite = gameSpriteArr[i];

			if (gameSprite.m_state != GameSprite.State.End)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Creates an invisible effect holder with both layers hidden. It is used when a skill has no
	/// release animation, so it can still move, hit and expire.
	/// </summary>
	protected GameObject getSkillDummyEffect(GameObject goEffectLayer, Vector3 vLocalPos)
	{
		GameObject goEffectSpr = UnityEngine.Object.Instantiate(this.m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		goEffectSpr.transform.parent = goEffectLayer.transform;
		goEffectSpr.transform.localPosition = vLocalPos;
		goEffectSpr.transform.localScale = new Vector3(1, 1, 1);
		
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		worldEffect.m_goTopEffect.SetActive(false);
		worldEffect.m_goBotEffect.SetActive(false);

		return goEffectSpr;
	}

	/// <summary>
	/// Spawns the effect with the given id for an action. It returns null when the id is 0 or the
	/// XML has neither "top_" nor "bot_" plus the action. With bEndDestroy each half destroys the
	/// whole object once all its animations have ended; without it the caller must destroy it.
	/// </summary>
	protected GameObject getSkillEffect(int iEffectId, GameObject goEffectLayer, string strAction, Vector3 vLocalPos, bool bEndDestroy)
	{
		XmlNode xmlEffect = null;
		GameObject goEffectSpr = null;
		WorldEffect worldEffect = null;
		GameSprite gameSprite = null;

		if (iEffectId != 0)
		{
			xmlEffect = XMLManager.getInstance().getElementById(this.m_xmlEffectRoot, iEffectId.ToString());

			XmlNode xmlTopEffect = XMLManager.getInstance().getElementById(xmlEffect, "top_" + strAction);
			XmlNode xmlBotEffect = XMLManager.getInstance().getElementById(xmlEffect, "bot_" + strAction);

			string strTexName = xmlEffect.Attributes["tex_name"].Value;
			
			if ((xmlTopEffect != null) || (xmlBotEffect != null))
			{
				goEffectSpr = UnityEngine.Object.Instantiate(this.m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
				goEffectSpr.transform.parent = goEffectLayer.transform;
				goEffectSpr.transform.localPosition = vLocalPos;
				goEffectSpr.transform.localScale = new Vector3(1, 1, 1);
				
				worldEffect = goEffectSpr.GetComponent<WorldEffect>();

				if (xmlTopEffect == null)
				{
					worldEffect.m_goTopEffect.SetActive(false);
				}
				else
				{
					gameSprite = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();

					gameSprite.m_strAction = "top_" + strAction;
					gameSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
					gameSprite.play();

					if (bEndDestroy)
					{
						gameSprite.addEndCallback((gameObject) =>
						{
							if (this.chkEffectEnd(goEffectSpr))
							{
								UnityEngine.Object.Destroy(goEffectSpr);
							}
						});
					}
				}
				
				if (xmlBotEffect == null)
				{
					worldEffect.m_goBotEffect.SetActive(false);
				}
				else
				{
					gameSprite = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();

					gameSprite.m_strAction = "bot_" + strAction;
					gameSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
					gameSprite.play();

					if (bEndDestroy)
					{
						gameSprite.addEndCallback((gameObject) =>
						{
							if (this.chkEffectEnd(goEffectSpr))
							{
								UnityEngine.Object.Destroy(goEffectSpr);
							}
						});
					}
				}
			}
		}

		return goEffectSpr;
	}

	/// <summary>
	/// Jump release, only when a monster is targeted. It faces the target, stores the distance as
	/// the skill's travel, and sets speed so the jump lasts m_fDuration. The start point is moved 1
	/// unit toward the target. Nothing is spawned without a target.
	/// </summary>
	protected void initJumpEffect(SkillData skillData)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);

		if (worldPlayer.m_goTargetMonsterSpr != null)
		{
			float fAngle = this.getTargetRotate();
			this.setPlayerRotate(this.m_goPlayerSpr, fAngle);
			
			Vector3 vDeltaPos;
			Vector3 vEndPos = this.getTLLocalPos(worldPlayer.m_goTargetMonsterSpr);
			vDeltaPos = new Vector3(vEndPos.x - vEntryPos.x, vEndPos.y - vEntryPos.y, 0);
			float fDis = VectorMath.getInstance().magnitude(vDeltaPos);
			skillData.m_fDistance = fDis;
			skillData.m_fSpeed = fDis / skillData.m_fDuration;
			vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
			vEntryPos.x += vDeltaPos.x;
			vEntryPos.y += vDeltaPos.y;

			this.initReleaseEffect(skillData, fAngle, this.m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
		}
	}

	/// <summary>
	/// Flash release, only with a target: it moves the player's physics body straight to the
	/// target's world position and hits once. Nothing is added to m_listEffect, so there is nothing
	/// left to move later.
	/// </summary>
	protected void initFlashEffect(SkillData skillData)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		GameObject goEndSpr = worldPlayer.m_goTargetMonsterSpr;

		if (goEndSpr != null)
		{ 
			float fAngle = this.getTargetRotate();
			this.setPlayerRotate(this.m_goPlayerSpr, fAngle);

			this.getSkillEffect(skillData.m_iEffectId, worldPlayer.m_goEffect, "release", new Vector3(0, 0, 0), true);

			Vector3 vEndPos = goEndSpr.transform.position;
			Rigidbody2D rBody = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
			rBody.position = new Vector2(vEndPos.x, vEndPos.y);

			this.doSkillHit(skillData, goEndSpr);
		}
	}

	/// <summary>
	/// Dash release from the player's position, moved 1 unit toward the target or facing. The
	/// effect moves on the effect layer and carries the player.
	/// </summary>
	protected void initDashEffect(SkillData skillData)
	{
		float fAngle = this.getTargetRotate();
		this.setPlayerRotate(this.m_goPlayerSpr, fAngle);

		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);
		Vector3 vDeltaPos = this.getTargetDeltaPos();
		vEntryPos.x += vDeltaPos.x;
		vEntryPos.y += vDeltaPos.y;

		this.initReleaseEffect(skillData, fAngle, this.m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
	}

	/// <summary>
	/// Arc release: the cone effect sits at the origin of the player's own effect layer, rotated to
	/// face the target.
	/// </summary>
	protected void initArcEffect(SkillData skillData)
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		float fAngle = this.getTargetRotate();
		this.setPlayerRotate(this.m_goPlayerSpr, fAngle);
		
		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);
		Vector3 vDeltaPos = this.getTargetDeltaPos();
		vEntryPos.x += vDeltaPos.x;
		vEntryPos.y += vDeltaPos.y;
		
		this.initReleaseEffect(skillData, fAngle, worldPlayer.m_goEffect, new Vector3(0, 0, 0));
	}

	/// <summary>
	/// Trap release: placed m_fDistance along the aim direction with rotation 0. Example: distance
	/// 200 and direction (0.6,0.8) put it at the player's position plus (120,160) in the flipped
	/// frame.
	/// </summary>
	protected void initTrapEffect(SkillData skillData)
	{
		float fAngle = this.getTargetRotate();
		this.setPlayerRotate(this.m_goPlayerSpr, fAngle);
		
		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);
		Vector3 vDeltaPos = this.getTargetDeltaPos();
		vEntryPos.x += vDeltaPos.x * skillData.m_fDistance;
		vEntryPos.y += vDeltaPos.y * skillData.m_fDistance;
		
		this.initReleaseEffect(skillData, 0, this.m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
	}

	/// <summary>
	/// Circle release: placed m_fDistance along the aim direction with rotation 0, like the trap.
	/// </summary>
	protected void initCircleEffect(SkillData skillData)
	{
		float fAngle = this.getTargetRotate();
		this.setPlayerRotate(this.m_goPlayerSpr, fAngle);
		
		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);
		Vector3 vDeltaPos = this.getTargetDeltaPos();
		vEntryPos.x += vDeltaPos.x * skillData.m_fDistance;
		vEntryPos.y += vDeltaPos.y * skillData.m_fDistance;
		
		this.initReleaseEffect(skillData, 0, this.m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
	}

	/// <summary>
	/// One shot from the player, moved 1 unit toward the aim and rotated to it. LineShot and
	/// Firework both use this, once per shot.
	/// </summary>
	protected void initLineShotEffect(SkillData skillData)
	{
		float fAngle = this.getTargetRotate();
		this.setPlayerRotate(this.m_goPlayerSpr, fAngle);
		
		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);
		Vector3 vDeltaPos = this.getTargetDeltaPos();
		vEntryPos.x += vDeltaPos.x;
		vEntryPos.y += vDeltaPos.y;
		
		this.initReleaseEffect(skillData, fAngle, this.m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
	}

	/// <summary>
	/// Fans m_iCastNum shots evenly across m_fAngle, centered on the aim. Example: angle 60 and 4
	/// shots give a gap of 20 and headings of aim -30, -10, +10, +30.
	/// </summary>
	protected void initArcShotEffect(SkillData skillData)
	{
		float fAngle = this.getTargetRotate();
		this.setPlayerRotate(this.m_goPlayerSpr, fAngle);
		
		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);
		Vector3 vDeltaPos = this.getTargetDeltaPos();
		vEntryPos.x += vDeltaPos.x;
		vEntryPos.y += vDeltaPos.y;

		float fGapAngle = skillData.m_fAngle / (skillData.m_iCastNum - 1);
		float fStartAngle = fAngle - skillData.m_fAngle / 2;
		int i = 0;
		
		for (i = 0; i < skillData.m_iCastNum; i++)
		{
			this.initReleaseEffect(skillData, fStartAngle + i * fGapAngle, this.m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
		}
	}

	/// <summary>
	/// Builds a moving or pulsing skill effect. It uses the release animation or an invisible
	/// holder, copies the skill's numbers onto it, and adds it to m_listEffect. It also creates its
	/// collider, which the handlers move with physics. The pulse timer starts at 1, so the first
	/// pulse comes early.
	/// </summary>
	protected void initReleaseEffect(SkillData skillData, float fAngle, GameObject goLayerSpr, Vector3 vLocalPos)
	{
		GameObject goEffectSpr = this.getSkillEffect(skillData.m_iEffectId, goLayerSpr, "release", vLocalPos, false);

		if (goEffectSpr == null)
		{
			goEffectSpr = this.getSkillDummyEffect(goLayerSpr, vLocalPos);
		}

		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
		worldEffect.m_fRotate = fAngle;
		worldEffect.transform.rotation = Quaternion.AngleAxis(-worldEffect.m_fRotate, Vector3.forward);
		worldEffect.m_fElapseTime = 1;

		worldEffect.m_fAngle = skillData.m_fAngle;
		worldEffect.m_fAtkDis = skillData.m_fSize;
		worldEffect.m_fSpeed = skillData.m_fSpeed;
		worldEffect.m_fTotalDis = skillData.m_fDistance;
		worldEffect.m_fRadius = skillData.m_fRadius;
		worldEffect.m_fDuration = skillData.m_fDuration;
		worldEffect.m_fPeriod = skillData.m_fPeriod;
		worldEffect.m_fPush = skillData.m_fPush;

		worldEffect.m_skillData = skillData;

		this.m_listEffect.Add(goEffectSpr);

		// vLocalPos is in scene coordinates; y is negated here and negated again in
		// createEffectCollider, so the collider starts at the effect's position.
		goEffectSpr.AddComponent<WorldCollider>().m_goColliderSpr = this.createEffectCollider(goEffectSpr, new Vector3(vLocalPos.x, -vLocalPos.y, 0), worldEffect.m_fAtkDis);
	}

	/// <summary>
	/// Builds the physics proxy for a skill effect: a trigger circle on the WorldPEffect layer,
	/// with a radius of half the size and no drag, rotation or gravity. Its hit component supplies
	/// the wall flag the chase handlers check.
	/// </summary>
	protected GameObject createEffectCollider(GameObject goEffectSpr, Vector3 vEntryPos, float fSize)
	{
		GameObject goColliderSpr = new GameObject("PEffectCollider");
		goColliderSpr.layer = LayerMask.NameToLayer("WorldPEffect");
		goColliderSpr.transform.parent = this.m_goColliderScene.transform;
		goColliderSpr.transform.localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
		goColliderSpr.transform.localScale = new Vector3(1, 1, 1);
		
		CircleCollider2D circleCollider = goColliderSpr.AddComponent<CircleCollider2D>();
		circleCollider.center = new Vector2(0, 0);
		circleCollider.radius = fSize / 2;
		circleCollider.isTrigger = true;
		
		Rigidbody2D rBody = goColliderSpr.AddComponent<Rigidbody2D>();
		rBody.drag = 0;
		rBody.angularDrag = 0;
		rBody.fixedAngle = true;
		rBody.gravityScale = 0;
		
		WorldColliderHit worldColliderHit = goColliderSpr.AddComponent<WorldColliderHit>();
		worldColliderHit.m_goParent = goEffectSpr;
		worldColliderHit.m_collType = WorldColliderHit.ColliderType.PEffect;
		
		return goColliderSpr;
	}

	/// <summary>
	/// Draws the size of an effect for inspection. An arc gets one arc sprite per whole degree,
	/// rotated across the cone; other types get one circle. Scale is size / 1000.
	/// </summary>
	protected void showDebugSize(GameObject goEffectSpr, SkillData skillData)
	{
		WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

		if (skillData.m_effectType == SkillData.EffectType.Arc)
		{
			if (skillData.m_fAngle > 0)
			{
				int iNum = Mathf.FloorToInt(skillData.m_fAngle);
				int iStartAngle = Mathf.FloorToInt(skillData.m_fAngle / 2);
				float fSize = skillData.m_fSize / 1000;

				int i = 0;
				GameObject goDebugSpr = null;

				for (i = 0; i < iNum; i++)
				{
					goDebugSpr = UnityEngine.Object.Instantiate(this.m_goDebugArcPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
					goDebugSpr.transform.parent = worldEffect.m_goDebug.transform;
					goDebugSpr.transform.localPosition = new Vector3(0, 0, 0);
					goDebugSpr.transform.localScale = new Vector3(fSize, fSize, 1);
					goDebugSpr.transform.localRotation = Quaternion.AngleAxis(-i + iStartAngle, Vector3.forward);
				}
			}
		}
		else
		{
			if (skillData.m_fSize > 0)
			{
				float fSize = skillData.m_fSize / 1000;
				
				GameObject goDebugSpr = UnityEngine.Object.Instantiate(this.m_goDebugCirclePrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
				goDebugSpr.transform.parent = worldEffect.m_goDebug.transform;
				goDebugSpr.transform.localPosition = new Vector3(0, 0, 0);
				goDebugSpr.transform.localScale = new Vector3(fSize, fSize, 1);
			}
		}
	}

	/// <summary>
	/// Local position with y negated. This is the flipped frame used for directions, targeting and
	/// aiming, in which y grows downward.
	/// </summary>
	protected Vector3 getTLLocalPos(GameObject goPlayerSpr)
	{
		Vector3 vLocalPos = goPlayerSpr.transform.localPosition;
		vLocalPos = new Vector3(vLocalPos.x, -vLocalPos.y, vLocalPos.z);

		return vLocalPos;
	}

	/// <summary>
	/// Unit vector from the player to the monster in the flipped frame.
	/// </summary>
	protected Vector3 getTargetDeltaPos(GameObject goMonsterSpr)
	{
		Vector3 vEntryPos = this.getTLLocalPos(this.m_goPlayerSpr);
		Vector3 vEndPos = this.getTLLocalPos(goMonsterSpr);
		
		Vector3 vDeltaPos = new Vector3(vEndPos.x - vEntryPos.x, vEndPos.y - vEntryPos.y, 0);
		vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);

		return vDeltaPos;
	}

	/// <summary>
	/// Aim direction: toward the current target if any, otherwise straight up rotated by the
	/// player's stored facing.
	/// </summary>
	protected Vector3 getTargetDeltaPos()
	{
		WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
		Vector3 vDeltaPos;

		if (worldPlayer.m_goTargetMonsterSpr != null)
		{
			vDeltaPos = this.getTargetDeltaPos(worldPlayer.m_goTargetMonsterSpr);
		}
		else
		{
			Vector3 vDir = new Vector3(0, -1, 0);
			vDeltaPos = VectorMath.getInstance().rotate(vDir, worldPlayer.m_fRotate);
		}

		return vDeltaPos;
	}

	/// <summary>
	/// Aim angle in the same convention as getAngle and setPlayerRotate.
	/// </summary>
	protected float getTargetRotate()
	{
		Vector3 vDeltaPos = this.getTargetDeltaPos();

		float fAngle = this.getAngle(vDeltaPos);

		return fAngle;
	}

	/// <summary>
	/// Centers the world camera on the player in this object's local space, at z -999.
	/// </summary>
	protected void centerOnChar()
	{
		Vector3 vPos = this.m_goPlayerSpr.transform.position;
		Vector3 vLocalPos = base.gameObject.transform.InverseTransformPoint(vPos);
		this.m_goWorldCamera.transform.localPosition = new Vector3(vLocalPos.x, vLocalPos.y, -999);
	}

	/// <summary>
	/// Moves the player sprite to the physics body's position and derives z from y so sprites sort
	/// by height on screen. Example: cell 64 and y -640 give z = -640 / 4096 = -0.156.
	/// </summary>
	protected void updateCharPos()
	{
		GameObject goColliderSpr = this.m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Vector3 vPBody = goColliderSpr.transform.localPosition;
		
		this.m_goPlayerSpr.transform.localPosition = new Vector3(vPBody.x, vPBody.y, vPBody.y / Mathf.Pow(m_fCellSize, 2));
	}

	/// <summary>
	/// Builds a static wall from a rect in the flipped frame. The object sits at the rect's
	/// top-left corner, and the box is offset by half the width and minus half the height so it
	/// extends right and down from there. The hit component marks it as a wall.
	/// </summary>
	protected GameObject createWallCollider(WallBounds wallBounds)
	{
		GameObject goColliderSpr = new GameObject("WallCollider");
		goColliderSpr.layer = LayerMask.NameToLayer("WorldWall");
		goColliderSpr.transform.parent = this.m_goColliderScene.transform;
		goColliderSpr.transform.localPosition = new Vector3(wallBounds.m_rcWorldBounds.x, -wallBounds.m_rcWorldBounds.y, 0);
		goColliderSpr.transform.localScale = new Vector3(1, 1, 1);
		
		BoxCollider2D boxCollider = goColliderSpr.AddComponent<BoxCollider2D>();
		boxCollider.center = new Vector2(wallBounds.m_rcWorldBounds.width / 2, -wallBounds.m_rcWorldBounds.height / 2);
		boxCollider.size = new Vector2(wallBounds.m_rcWorldBounds.width, wallBounds.m_rcWorldBounds.height);

		WorldColliderHit worldColliderHit = goColliderSpr.AddComponent<WorldColliderHit>();
		worldColliderHit.m_collType = WorldColliderHit.ColliderType.Wall;

		return goColliderSpr;
	}
}
