/*
 * Drives every enemy on a battle map each frame. A per-monster action script read from XML picks
 * chase, dash, delay, arc, flash, circle or skill behaviours, and these steer physics bodies, fire
 * pooled bullets and spawn skill effects. doProcess is the entry point: it waits until the sibling
 * GameBattle, GameMap, PlayerMap and MonsterMap components report Ready, caches their scene roots
 * and XML tables once, then runs monsters, bullets and effects in that order. Motion is set as
 * Rigidbody2D velocities on separate collider objects, and each visual is then copied to its
 * collider's position. Hits on the player go through one shared damage formula, and doPlayerBuff
 * ticks the player's buffs as a separate public call with the same frame time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

/// <summary>
/// Expects GameBattle, MonsterMap, GameMap and PlayerMap on the same GameObject, because Start
/// finds them there with GetComponent.
/// </summary>
public class MonsterHandler: MonoBehaviour
{
	/// <summary>
	/// Stays Init until doProcess has copied references from the sibling maps. Every public entry
	/// except doProcess returns early unless the state is Ready.
	/// </summary>
	public enum State{
		Init = 1, Ready = 2
	}
	/// <summary>
	/// Sibling components found in Start; their own Ready states gate doProcess.
	/// </summary>
	private GameMain m_gameMain;
	private GameBattle m_gameBattle;
	private MonsterMap m_monsterMap;
	private GameMap m_gameMap;
	private PlayerMap m_playerMap;
	public State m_state = State.Init;
	/// <summary>
	/// Converts degrees to radians for Mathf.Sin and Mathf.Cos, which take radians.
	/// </summary>
	private float m_fDegToRad = (float)Math.PI/180;
	private float m_fCellSize;
	/// <summary>
	/// Divisor that turns a per-second speed from data into a fixed step per call. A speed of 600
	/// gives a step of 10 units each time a mover is processed, whatever the real frame time is.
	/// </summary>
	private float m_fFps = 60;
	/// <summary>
	/// Upper bound on that per-call step for dashes and circling. A dash spd of 2400 would give 40
	/// and is cut to 30.
	/// </summary>
	private float m_fMaxSpeed = 30;
	/// <summary>
	/// Scale from the per-call step to a Rigidbody2D velocity. A step of 10 becomes a velocity of
	/// 450 along the move direction.
	/// </summary>
	private float m_fRBodySpd = 45;
	
	/// <summary>
	/// Same list object as MonsterMap.m_listCurMonster, re-read in doProcess and resetStatus. The
	/// loops cache its Count, so the list must not change while they run.
	/// </summary>
	private List<GameObject> m_listMonster;
	/// <summary>
	/// Live monster bullets. An entry is returned to ObjectPool and removed when it hits, runs out
	/// of range or touches a wall.
	/// </summary>
	private List<GameObject> m_listBullet;
	/// <summary>
	/// Player object and scene roots, copied from PlayerMap and GameMap on the first Ready call of
	/// doProcess.
	/// </summary>
	private GameObject m_goPlayerSpr;
	private GameObject m_goWorldScene;
	private GameObject m_goEffectScene;
	private GameObject m_goColliderScene;
	/// <summary>
	/// Prefabs loaded once in Start and cloned for damage text, hurt, death and effect visuals.
	/// </summary>
	private GameObject m_goDmgTextPrefab;
	private GameObject m_goDefendSprPrefab;
	private GameObject m_goDeadSprPrefab;
	private GameObject m_goEffectSprPrefab;
	
	/// <summary>
	/// Released skill effects that have their own colliders; handleWorldEffect advances them every
	/// frame.
	/// </summary>
	private List<GameObject> m_listEffect;
	/// <summary>
	/// Frame time from the latest doProcess, resetStatus or doPlayerBuff call. Most timers in this
	/// class add this value, so one of those calls must run before the handlers that read it.
	/// </summary>
	private float m_fElapseTime;
	
	/// <summary>
	/// XML tables copied from GameMap on the first Ready frame. Entries are looked up with
	/// XMLManager.getElementById and a numeric id string.
	/// </summary>
	private XmlNode m_xmlBulletRoot;
	private XmlNode m_xmlBuffRoot;
	private XmlNode m_xmlEffectRoot;
	
	/// <summary>
	/// Loads the four world prefabs from Resources and finds the sibling components. Scene roots
	/// and XML tables are not ready yet, so doProcess fetches those later.
	/// </summary>
	void Start(){
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_listBullet = new List<GameObject>();
		m_listEffect = new List<GameObject>();
		m_goEffectSprPrefab = Resources.Load<GameObject>("Prefabs/World/EffectSpr");
		m_goDmgTextPrefab = Resources.Load<GameObject>("Prefabs/World/DmgText");
		m_goDefendSprPrefab = Resources.Load<GameObject>("Prefabs/World/DefendSpr");
		m_goDeadSprPrefab = Resources.Load<GameObject>("Prefabs/World/DeadSpr");
		m_gameBattle = gameObject.GetComponent<GameBattle>();
		m_monsterMap = gameObject.GetComponent<MonsterMap>();
		m_gameMap = gameObject.GetComponent<GameMap>();
		m_playerMap = gameObject.GetComponent<PlayerMap>();
	}
	
	void Update(){

	}
	
	/// <summary>
	/// Rebuilds each monster's current stats from its base data, which drops any status or
	/// transform changes written onto the current copy. When the state is not Ready it only records
	/// the frame time.
	/// </summary>
	public void resetStatus(float fElapseTime){
		m_fElapseTime = fElapseTime;
		if(m_state != State.Ready){return;}
		// Re-read here so the loop uses whatever list MonsterMap holds at this moment.
		m_listMonster = m_monsterMap.m_listCurMonster;
		WorldMonster a_worldMonsterScript = null;
		MonsterData a_baseMonsterData = null;
		MonsterData a_curMonsterData = null;
		int i;
		GameObject goMonsterSpr = null;
		int iMonsterNum = m_listMonster.Count;
		for(i=0;i<iMonsterNum;i++){
			goMonsterSpr = m_listMonster[i];
			a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
			a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
			a_curMonsterData = a_baseMonsterData.m_curData;
			a_curMonsterData.rebaseStatus(a_baseMonsterData);
		}
	}
	
	/// <summary>
	/// Public entry for the player's buff tick; it stores the frame time that the buff timers add.
	/// </summary>
	public void doPlayerBuff(float fElapseTime){
		m_fElapseTime = fElapseTime;
		if(m_state != State.Ready){return;}
		doPlayerBuff(m_goPlayerSpr);
	}
	
	/// <summary>
	/// Clears the six status flags, then walks the player's buff list. Each buff adds the frame
	/// time to its duration timer and its period timer. An expired buff loses its effect sprite and
	/// is removed, and i steps back so the next buff is not skipped. Because the flags are cleared
	/// on every call and only doBuffEffect sets them again, a flag such as m_bFreeze is true only
	/// on calls where that buff's period fires (every call when the period is 0).
	/// </summary>
	protected void doPlayerBuff(GameObject goPlayerSpr){
		WorldPlayer a_worldPlayerScript = goPlayerSpr.GetComponent<WorldPlayer>();
		a_worldPlayerScript.m_bDaze = false;
		a_worldPlayerScript.m_bFear = false;
		a_worldPlayerScript.m_bFreeze = false;
		a_worldPlayerScript.m_bSilence = false;
		a_worldPlayerScript.m_bNoConsume = false;
		a_worldPlayerScript.m_bInvincible = false;
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		List<BuffData> a_listBuff = a_curTeamData.m_listBuff;
		Dictionary<BuffData, GameObject> a_dictBuff = a_curTeamData.m_dictBuff;
		int i;
		BuffData a_buffData = null;
		for(i=0;i<a_listBuff.Count;i++){
			a_buffData = a_listBuff[i];
			// Any harmful buff on this tick raises a global account flag; nothing here lowers it
			// again.
			if(a_buffData.m_bHarm){
				AccData.getInstance().m_bHarmBuff = true;
			}
			a_buffData.m_fDurationElapseTime += m_fElapseTime;
			a_buffData.m_fPeriodElapseTime += m_fElapseTime;
			if(a_buffData.m_fDurationElapseTime >= a_buffData.m_fDuration){
				// The effect sprite is optional: a buff with sprite id 0 never gets one, so the
				// key may be absent.
				if(a_dictBuff.ContainsKey(a_buffData)){
					UnityEngine.Object.Destroy(a_dictBuff[a_buffData]);
					a_dictBuff.Remove(a_buffData);
				}
				a_listBuff.Remove(a_buffData);
				i--;
				continue;
			}else{
				// An effect sprite whose animations have all ended is destroyed and unmapped.
				// doBuffEffect then spawns a fresh one the next time the period fires.
				if(a_dictBuff.ContainsKey(a_buffData) && chkEffectEnd(a_dictBuff[a_buffData])){
					UnityEngine.Object.Destroy(a_dictBuff[a_buffData]);
					a_dictBuff.Remove(a_buffData);
				}
			}
			// The period timer resets to 0 instead of subtracting the period, so leftover time is
			// dropped. With period 1.0, a timer at 1.04 restarts at 0, not 0.04.
			if(a_buffData.m_fPeriodElapseTime >= a_buffData.m_fPeriod){
				a_buffData.m_fPeriodElapseTime = 0;
				doBuffEffect(goPlayerSpr, a_buffData);
			}
		}
	}
	
	/// <summary>
	/// Applies one firing of a buff according to its type string. A type not listed here changes no
	/// stats but can still get a sprite below.
	/// </summary>
	protected void doBuffEffect(GameObject goPlayerSpr, BuffData buffData){
		WorldPlayer a_worldPlayerScript = goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		
		string strBuffType = buffData.m_strBuffType;
		// Damage over time. The ats attribute is a flat amount or a percentage of the base team
		// ats, so "10%" with base ats 500 deals 50 per firing; doBuffAttackDamage floors it and
		// makes it at least 1.
		if(strBuffType.Equals("POISON") || strBuffType.Equals("BURN")){
			float fBaseAts = a_baseTeamData.m_fAts;
			string strAts = buffData.m_xmlEffect.Attributes["ats"].Value;
			float fAts = 0;
			if(strAts.IndexOf("%") != -1){
				fAts = fBaseAts*(float.Parse(strAts.Replace("%",string.Empty))/100);
			}else{
				fAts = float.Parse(strAts);
			}
			doBuffAttackDamage(goPlayerSpr, fAts);
		}else if(strBuffType.Equals("DAZE")){
			a_worldPlayerScript.m_bDaze = true;
		}else if(strBuffType.Equals("FEAR")){
			a_worldPlayerScript.m_bFear = true;
		}else if(strBuffType.Equals("FREEZE")){
			a_worldPlayerScript.m_bFreeze = true;
		}else if(strBuffType.Equals("SILENCE")){
			a_worldPlayerScript.m_bSilence = true;
		}else if(strBuffType.Equals("NO_CONSUME")){
			a_worldPlayerScript.m_bNoConsume = true;
		}else if(strBuffType.Equals("INVINCIBLE")){
			a_worldPlayerScript.m_bInvincible = true;
		}else if(strBuffType.Equals("STATUS")){
			handlePlayerStatusEffect(goPlayerSpr, buffData.m_xmlEffect);
		}else if(strBuffType.Equals("RECOVER_HP")){
			if(buffData.m_xmlEffect != null){
				handlePlayerRecoverHpBuff(goPlayerSpr, buffData.m_xmlEffect);
			}
		}else if(strBuffType.Equals("RECOVER_AP")){
			if(buffData.m_xmlEffect != null){
				handlePlayerRecoverApBuff(goPlayerSpr, buffData.m_xmlEffect);
			}
		}
		// At most one sprite per buff is kept in m_dictBuff. It plays the buff table's release
		// animation on the player's effect layer.
		if(!a_curTeamData.m_dictBuff.ContainsKey(buffData) && buffData.m_iSprId != 0){
			GameObject goBuffEffectSpr = getBuffEffectSpr(buffData.m_iSprId, "release", a_worldPlayerScript.m_goEffect);
			a_curTeamData.m_dictBuff[buffData] = goBuffEffectSpr;
		}
	}
	
	/// <summary>
	/// Heals by the hp attribute, which is flat or a percentage of the current max HP, then clamps
	/// at the max. "20%" with max 1000 and HP 900 adds 200 and ends at 1000.
	/// </summary>
	protected void handlePlayerRecoverHpBuff(GameObject goPlayerSpr, XmlNode xmlEffect){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		string strHp = xmlEffect.Attributes["hp"].Value;
		float fHp = 0;
		if(strHp.IndexOf("%") != -1){					
			fHp = a_curTeamData.m_fMaxHp*(float.Parse(strHp.Replace("%",string.Empty))/100);
		}else{
			fHp = float.Parse(strHp);
		}
		a_curTeamData.m_fHp += fHp;
		a_curTeamData.m_fHp = Mathf.Min(a_curTeamData.m_fHp, a_curTeamData.m_fMaxHp);
	}
	
	/// <summary>
	/// Restores the action-point pool that belongs to the active character: id 1 uses SP, 2 TP, 3
	/// MP and 4 RP. A percentage is taken of that pool's maximum, so "50%" of a max TP of 80 adds
	/// 40. For any other character id no pool changes.
	/// </summary>
	protected void handlePlayerRecoverApBuff(GameObject goPlayerSpr, XmlNode xmlEffect){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		
		float fMaxAp = 0;
		string strAp = xmlEffect.Attributes["ap"].Value;
		if(AccData.getInstance().m_iCharId == 1){
			fMaxAp = a_curTeamData.m_fMaxSp;
		}else if(AccData.getInstance().m_iCharId == 2){
			fMaxAp = a_curTeamData.m_fMaxTp;
		}else if(AccData.getInstance().m_iCharId == 3){
			fMaxAp = a_curTeamData.m_fMaxMp;
		}else if(AccData.getInstance().m_iCharId == 4){
			fMaxAp = a_curTeamData.m_fMaxRp;
		}
		float fAp = 0;
		if(strAp.IndexOf("%") != -1){					
			fAp = fMaxAp*(float.Parse(strAp.Replace("%",string.Empty))/100);
		}else{
			fAp = float.Parse(strAp);
		}
		if(AccData.getInstance().m_iCharId == 1){
			a_curTeamData.m_fSp += fAp;
			a_curTeamData.m_fSp = Mathf.Min(a_curTeamData.m_fSp, fMaxAp);
		}else if(AccData.getInstance().m_iCharId == 2){
			a_curTeamData.m_fTp += fAp;
			a_curTeamData.m_fTp = Mathf.Min(a_curTeamData.m_fTp, fMaxAp);
		}else if(AccData.getInstance().m_iCharId == 3){
			a_curTeamData.m_fMp += fAp;
			a_curTeamData.m_fMp = Mathf.Min(a_curTeamData.m_fMp, fMaxAp);
		}else if(AccData.getInstance().m_iCharId == 4){
			a_curTeamData.m_fRp += fAp;
			a_curTeamData.m_fRp = Mathf.Min(a_curTeamData.m_fRp, fMaxAp);
		}
	}
	
	/// <summary>
	/// Builds a two-layer effect for a buff id from the buff table. The top and bottom sprites play
	/// "top_"+action and "bot_"+action, and a half with no matching node is hidden. Nothing here
	/// registers a destroy callback; doPlayerBuff keeps the object in m_dictBuff and destroys it.
	/// </summary>
	protected GameObject getBuffEffectSpr(int buffId, string strAction, GameObject goEffectLayer){
		XmlNode xmlRoot = XMLManager.getInstance().getElementById(m_xmlBuffRoot, buffId.ToString());
		string strTexName = xmlRoot.Attributes["tex_name"].Value;
		// The prefab is created at the origin and then parented, so the local position and scale
		// set next decide where it shows.
		GameObject goEffectSpr = (GameObject)Instantiate(m_goEffectSprPrefab, new Vector3(0,0,0), Quaternion.identity);
		goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
		goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(0,0,0);
		goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		XmlNode xmlTopNode = XMLManager.getInstance().getElementById(xmlRoot, "top_"+strAction);
		XmlNode xmlBotNode = XMLManager.getInstance().getElementById(xmlRoot, "bot_"+strAction);
		GameSprite a_gameSpriteScript = null;
		if(xmlTopNode == null){
			a_worldEffectScript.m_goTopEffect.SetActive(false);
		}else{
			a_gameSpriteScript = a_worldEffectScript.m_goTopEffectSpr.AddComponent<GameSprite>();
			a_gameSpriteScript.m_strAction = "top_"+strAction;
			a_gameSpriteScript.initSprite(xmlRoot, UpdateManager.getInstance().getSpriteAsset(strTexName));
			a_gameSpriteScript.play();
		}
		if(xmlBotNode == null){
			a_worldEffectScript.m_goBotEffect.SetActive(false);
		}else{
			a_gameSpriteScript = a_worldEffectScript.m_goBotEffectSpr.AddComponent<GameSprite>();
			a_gameSpriteScript.m_strAction = "bot_"+strAction;
			a_gameSpriteScript.initSprite(xmlRoot, UpdateManager.getInstance().getSpriteAsset(strTexName));
			a_gameSpriteScript.play();
		}
		return goEffectSpr;
	}
	
	/// <summary>
	/// Applies buff damage to the player, floored and raised to at least 1, so 0.4 still costs 1
	/// HP. Death is flagged and shown only once; a hit the player survives plays the hurt effect.
	/// Unlike monster hits, this path has no miss roll and no defence.
	/// </summary>
	protected void doBuffAttackDamage(GameObject goPlayerSpr, float fTotalDmg){
		WorldPlayer a_worldPlayerScript = goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		int iTotalDmg = Mathf.FloorToInt(fTotalDmg);
		iTotalDmg = Mathf.Max(1, iTotalDmg);
		a_curTeamData.m_fHp -= iTotalDmg;
		showDmgText(iTotalDmg);
		
		if(a_curTeamData.m_fHp <= 0){
			if(!a_worldPlayerScript.m_bDead){
				a_worldPlayerScript.m_bDead = true;
				showDeadEffect();
			}
		}else{
			showHurtEffect();
		}
	}
	
	/// <summary>
	/// Stops every monster body. Bullets and effects keep their velocities, and the next doProcess
	/// sets monster velocities again.
	/// </summary>
	public void doPause(){
		if(m_state != State.Ready){return;}
		GameObject goMonsterSpr = null;
		int i;
		Rigidbody2D rBody2D = null;
		int iMonsterNum = m_listMonster.Count;
		for(i=0;i<iMonsterNum;i++){
			goMonsterSpr = m_listMonster[i];
			rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
			rBody2D.velocity = Vector2.zero;
		}
	}
	
	/// <summary>
	/// Per-frame entry point. It stores the frame time first, so even a frame that returns early
	/// leaves the latest value for other callers.
	/// </summary>
	public void doProcess(float fElapseTime){
		m_fElapseTime = fElapseTime;
		
		// All four sibling components must be Ready. Until then nothing moves.
		if(m_gameBattle.m_state != GameBattle.State.Ready){return;}
		if(m_gameMap.m_state != GameMap.State.Ready){return;}
		if(m_playerMap.m_state != PlayerMap.State.Ready){return;}
		if(m_monsterMap.m_state != MonsterMap.State.Ready){return;}
		
		// One-time hand-off. The player object, cell size, scene roots and XML tables are copied
		// from the map components, then the state becomes Ready and processing starts in this same
		// call.
		if(m_state == State.Init){
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_fCellSize = m_gameMap.m_fCellSize;
			m_goColliderScene = m_gameMap.m_goColliderScene;
			m_goWorldScene = m_gameMap.m_goWorldScene;
			m_goEffectScene = m_gameMap.m_goEffectScene;
			m_listMonster = m_monsterMap.m_listCurMonster;
			m_xmlBulletRoot = m_gameMap.m_xmlBulletRoot;
			m_xmlBuffRoot = m_gameMap.m_xmlBuffRoot;
			m_xmlEffectRoot = m_gameMap.m_xmlEffectRoot;
			m_state = State.Ready;
		}

		// Monsters run before bullets and effects, so a bullet or effect spawned this frame is
		// already advanced in the same call.
		if(m_state == State.Ready){
			handleWorldMonster();
			handleWorldBullet();
			handleWorldEffect();
		}
	}
	
	/// <summary>
	/// Advances each released effect by its skill's effect type. Each handler returns false after
	/// removing the effect on its expiry path, and the index then steps back so the following entry
	/// is not skipped. LineShot and ArcShot share the straight-flight handler. Flash and Cast have
	/// no branch because their release code never adds a tracked effect.
	/// </summary>
	protected void handleWorldEffect(){
		WorldEffect a_worldEffectScript = null;
		SkillData a_skillData = null;
		
		GameObject goEffectSpr = null;
		int i;
		for(i=0;i<m_listEffect.Count;i++){
			goEffectSpr = m_listEffect[i];
			a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
			a_skillData = a_worldEffectScript.m_skillData;
			// The visual is snapped first to wherever its collider moved during the last physics
			// step.
			updateEffectPos(goEffectSpr);
			if(a_skillData.m_effectType == SkillData.EffectType.LineShot || a_skillData.m_effectType == SkillData.EffectType.ArcShot)
			{
				if(!doSkillChaseShot(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.ChaseShot){
				if(!doSkillChaseChaseShot(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.Firework){
				if(!doSkillChaseFirework(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.Dash){
				if(!doSkillChaseDash(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.Jump){
				if(!doSkillChaseJump(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.Circle){
				if(!doSkillChaseCircle(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.Arc){
				if(!doSkillChaseArc(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.Trap){
				if(!doSkillChaseTrap(goEffectSpr)){i--;}
			}else if(a_skillData.m_effectType == SkillData.EffectType.ChaseCircle){
				if(!doSkillChaseChaseCircle(goEffectSpr)){i--;}
			}
		}
	}
	
	/// <summary>
	/// Copies the collider's x and y onto the effect and keeps the effect's own z.
	/// </summary>
	protected void updateEffectPos(GameObject goEffectSpr){
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Vector3 vColliderPos = goColliderSpr.GetComponent<Transform>().localPosition;
		Vector3 vLocalPos = goEffectSpr.GetComponent<Transform>().localPosition;
		goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(
			vColliderPos.x, vColliderPos.y, vLocalPos.z);
	}
	
	/// <summary>
	/// Carries the owning monster along with the effect: both collider bodies get the same
	/// velocity, so the monster travels the jump path. When the step count reaches the total
	/// distance or the effect touches a wall, the player takes the hit if within half the effect
	/// size, the monster's skill state returns to None, and the monster stops. With a total of 300
	/// and a step of 10 (speed 600), the landing comes on the 30th call.
	/// </summary>
	protected bool doSkillChaseJump(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		float fEntryRatio = a_worldEffectScript.m_fSpeed/m_fFps;
		// The flight direction is (0,-1) turned by the facing angle, the same reference getAngle
		// uses. Directions live in the flipped-y space, so y is negated again when it is set as a
		// velocity.
		Vector3 vEntryDeltaPos = new Vector3(0,-1,0);
		vEntryDeltaPos = VectorMath.getInstance().rotate(vEntryDeltaPos, a_worldEffectScript.m_fRotate);
		vEntryDeltaPos.Normalize();
		Rigidbody2D rBody2D = null;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.GetComponent<WorldColliderHit>();
		
		// Distance counts steps, not measured movement, so a body held back by physics still lands
		// after the same number of calls.
		a_worldEffectScript.m_fDistance += fEntryRatio;
		GameObject goMonsterSpr = a_worldEffectScript.m_goOwner;
		if(a_worldEffectScript.m_fDistance >= a_worldEffectScript.m_fTotalDis ||
		   a_worldColliderHitScript.m_bHitWall){ // collidered another object
			if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
				doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			}
			WorldMonster a_worldMonsterScript = a_worldEffectScript.m_goOwner.GetComponent<WorldMonster>();
			MonsterData a_curMonsterData = a_worldMonsterScript.m_baseMonsterData.m_curData;
			a_curMonsterData.m_skillState = MonsterData.SkillState.None;

			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
			rBody2D.velocity = Vector2.zero;
			return false;			
		}
		
		rBody2D = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
			
		rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
		return true;
	}
	
	/// <summary>
	/// Same carrying motion as a jump, but the player is checked on every moving call, and each
	/// overlap deals a full skill hit with its hit animation. A dash that stays on the player for
	/// five calls hits five times. Ending the dash clears the monster's skill state, which releases
	/// the Dash branch that doSkillRelease leaves in Release.
	/// </summary>
	protected bool doSkillChaseDash(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		float fEntryRatio = a_worldEffectScript.m_fSpeed/m_fFps;
		Vector3 vEntryDeltaPos = new Vector3(0,-1,0);
		vEntryDeltaPos = VectorMath.getInstance().rotate(vEntryDeltaPos, a_worldEffectScript.m_fRotate);
		vEntryDeltaPos.Normalize();
		Rigidbody2D rBody2D = null;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.GetComponent<WorldColliderHit>();
		a_worldEffectScript.m_fDistance += fEntryRatio;
		GameObject goMonsterSpr = a_worldEffectScript.m_goOwner;
		if(a_worldEffectScript.m_fDistance >= a_worldEffectScript.m_fTotalDis ||
		   a_worldColliderHitScript.m_bHitWall){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			WorldMonster a_worldMonsterScript = a_worldEffectScript.m_goOwner.GetComponent<WorldMonster>();
			MonsterData a_curMonsterData = a_worldMonsterScript.m_baseMonsterData.m_curData;
			a_curMonsterData.m_skillState = MonsterData.SkillState.None;
			rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
			rBody2D.velocity = Vector2.zero;
			return false;
		}
		
		rBody2D = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
			
		rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
		
		if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
			doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
		}
		return true;
	}
	
	/// <summary>
	/// A stationary area that hits at most once per period while the player is inside the cone
	/// given by the effect's angle and rotation, within half its size. It is removed after its
	/// duration. initReleaseEffect starts the period timer at 1, so with a period of 0.5 the first
	/// check happens on the first call.
	/// </summary>
	protected bool doSkillChaseArc(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		a_worldEffectScript.m_fElapseTime += m_fElapseTime;
		a_worldEffectScript.m_fTotalTime += m_fElapseTime;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		if(a_worldEffectScript.m_fTotalTime >= a_worldEffectScript.m_fDuration){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		
		if(a_worldEffectScript.m_fElapseTime >= a_worldEffectScript.m_fPeriod){
			a_worldEffectScript.m_fElapseTime = 0;
			if(isPlayerInArcView(goEffectSpr, m_goPlayerSpr, a_worldEffectScript.m_fRotate,
				a_worldEffectScript.m_fAtkDis, a_worldEffectScript.m_fAngle))
			{
				doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Waits in place until the player comes within half its size, then deals the skill hit,
	/// removes itself and plays the skill's trap animation at its spot as a self-destroying effect.
	/// Its lifetime adds Unity's Time.deltaTime instead of the stored frame time.
	/// </summary>
	protected bool doSkillChaseTrap(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		a_worldEffectScript.m_fTotalTime += Time.deltaTime;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		if(a_worldEffectScript.m_fTotalTime >= a_worldEffectScript.m_fDuration){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
			doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			Vector3 vLocalPos = goEffectSpr.GetComponent<Transform>().localPosition;
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			// The trap animation is parented to the shared effect scene, so it outlives the
			// destroyed trap; its z is set to 0.
			getSkillEffect(a_worldEffectScript.m_skillData.m_iEffectId,
				m_goEffectScene, "trap", new Vector3(vLocalPos.x,vLocalPos.y,0), true);
		}
		return true;
	}
	
	/// <summary>
	/// Same periodic check as the arc, but the area is a full circle of half the effect size.
	/// </summary>
	protected bool doSkillChaseCircle(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		a_worldEffectScript.m_fElapseTime += m_fElapseTime;
		a_worldEffectScript.m_fTotalTime += m_fElapseTime;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		
		if(a_worldEffectScript.m_fTotalTime >= a_worldEffectScript.m_fDuration){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		
		if(a_worldEffectScript.m_fElapseTime >= a_worldEffectScript.m_fPeriod){
			a_worldEffectScript.m_fElapseTime = 0;
			if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
				doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Flies straight like a shot. On reaching the player it deals the hit, leaves a trap animation
	/// where it burst, and is removed. Reaching its range or a wall removes it without a hit.
	/// </summary>
	protected bool doSkillChaseFirework(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		float fEntryRatio = a_worldEffectScript.m_fSpeed/m_fFps;
		Vector3 vEntryDeltaPos = new Vector3(0,-1,0);
		vEntryDeltaPos = VectorMath.getInstance().rotate(vEntryDeltaPos, a_worldEffectScript.m_fRotate);
		vEntryDeltaPos.Normalize();
		Rigidbody2D rBody2D = null;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.GetComponent<WorldColliderHit>();
		a_worldEffectScript.m_fDistance += fEntryRatio;
		if(a_worldEffectScript.m_fDistance >= a_worldEffectScript.m_fTotalDis ||
		   a_worldColliderHitScript.m_bHitWall){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		
		rBody2D = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
		
		if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
			doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			Vector3 vLocalPos = goEffectSpr.GetComponent<Transform>().localPosition;
			getSkillEffect(a_worldEffectScript.m_skillData.m_iEffectId,
				m_goEffectScene, "trap", new Vector3(vLocalPos.x,vLocalPos.y,0), true);
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Homing shot. The direction toward the player is recomputed on every call, so the projectile
	/// curves after a moving target. Distance still grows by one step per call, so a total of 1000
	/// at a step of 10 ends it after 100 calls even if it circles.
	/// </summary>
	protected bool doSkillChaseChaseShot(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		float fEntryRatio = a_worldEffectScript.m_fSpeed/m_fFps;
		// The effect itself is passed, so the aim starts from the projectile's current spot, not
		// from the monster.
		Vector3 vEntryDeltaPos = getTargetDeltaPos(goEffectSpr);
		vEntryDeltaPos.Normalize();

		float fRotate = getAngle(vEntryDeltaPos);
		Rigidbody2D rBody2D = null;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.GetComponent<WorldColliderHit>();
		a_worldEffectScript.m_fDistance += fEntryRatio;
		if(a_worldEffectScript.m_fDistance >= a_worldEffectScript.m_fTotalDis ||
			a_worldColliderHitScript.m_bHitWall){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		
		rBody2D = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
		
		// Turns the sprite to the flight angle only for skills flagged as directional. AngleAxis
		// gets the negated angle because the angle was measured in the flipped-y space.
		if(a_worldEffectScript.m_skillData.m_bDirect){
			goEffectSpr.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-fRotate, Vector3.forward);
		}
		
		if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
			doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
		}
		
		return true;
	}
	
	/// <summary>
	/// A circle that follows the player in jumps. Whenever the period elapses it moves onto the
	/// player's current position and restarts its delay. Once the delay has passed within a period,
	/// it hits on every call the player stays inside. With period 3 and delay 1, it lands on the
	/// player, waits one second, then hits on each call for the remaining two seconds.
	/// </summary>
	protected bool doSkillChaseChaseCircle(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		a_worldEffectScript.m_fElapseTime += m_fElapseTime;
		a_worldEffectScript.m_fTotalTime += m_fElapseTime;
		a_worldEffectScript.m_fDelayElapseTime += m_fElapseTime;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		
		if(a_worldEffectScript.m_fTotalTime >= a_worldEffectScript.m_fDuration){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		
		// The period branch takes priority over the damage branch, so a call that relocates the
		// circle never hits.
		if(a_worldEffectScript.m_fElapseTime >= a_worldEffectScript.m_fPeriod){
			a_worldEffectScript.m_fDelayElapseTime = 0;
			a_worldEffectScript.m_fElapseTime = 0;
			Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
			goEffectSpr.GetComponent<Transform>().localPosition = vPlayerPos;
		}else if(a_worldEffectScript.m_fDelayElapseTime >= a_worldEffectScript.m_fDelay){
			if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
				doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Straight projectile along its fixed release angle. It ends on range or wall with a false
	/// return; on touching the player it deals the hit and destroys itself.
	/// </summary>
	protected bool doSkillChaseShot(GameObject goEffectSpr){
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		float fEntryRatio = a_worldEffectScript.m_fSpeed/m_fFps;
		Vector3 vEntryDeltaPos = new Vector3(0,-1,0);
		vEntryDeltaPos = VectorMath.getInstance().rotate(vEntryDeltaPos, a_worldEffectScript.m_fRotate);
		vEntryDeltaPos.Normalize();
		Rigidbody2D rBody2D = null;
		GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.GetComponent<WorldColliderHit>();
		a_worldEffectScript.m_fDistance += fEntryRatio;
		if(a_worldEffectScript.m_fDistance >= a_worldEffectScript.m_fTotalDis ||
		   a_worldColliderHitScript.m_bHitWall){
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
			return false;
		}
		
		rBody2D = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
		
		if(isPlayerInView(goEffectSpr, a_worldEffectScript.m_fAtkDis)){
			doSkillHit(a_worldEffectScript.m_skillData, a_worldEffectScript.m_goOwner);
			m_listEffect.Remove(goEffectSpr);
			Destroy(goEffectSpr);
			Destroy(goColliderSpr);
		}
		return true;
	}
	
	/// <summary>
	/// Runs one frame of every monster: knockback, attack cooldown, script-driven AI or standing,
	/// animation fallback, position and HP bar sync, and finally the daze or freeze stop.
	/// </summary>
	protected void handleWorldMonster(){
		GameObject goMonsterSpr = null;
		WorldMonster a_worldMonsterScript = null;
		MonsterData a_baseMonsterData = null;
		MonsterData a_curMonsterData = null;
		
		int i;
		int iMonsterNum = m_listMonster.Count;
		// The count is taken once, so the loop assumes the monster list does not change during it.
		for(i=0;i<iMonsterNum;i++){
			goMonsterSpr = m_listMonster[i];
			// Knockback runs first and may set a velocity that the AI below replaces in the same
			// call.
			handleMonsterPush(goMonsterSpr);
			a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
			a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
			a_curMonsterData = a_baseMonsterData.m_curData;
			// The attack cooldown keeps counting while the monster is dazed, frozen or out of
			// view, so it may be ready at once when the monster acts again.
			a_worldMonsterScript.m_fAttackElapseTime += m_fElapseTime;
			// Dead, dazed or frozen monsters make no decisions. Monsters that cannot see the
			// player stop and stand.
			if(!a_worldMonsterScript.m_bDead && !a_worldMonsterScript.m_bDaze && !a_worldMonsterScript.m_bFreeze){
				if(isPlayerInView(goMonsterSpr, a_curMonsterData.m_fViewDis)){
					// A melee hit started by doNormalAttack resolves in handleMonsterAttack before
					// the AI decides what to do on this call.
					if(a_worldMonsterScript.m_attackState == WorldMonster.AttackState.Attack){
						handleMonsterAttack( goMonsterSpr);
					}
					handleMonsterAI(goMonsterSpr);
				}else{
					handleMonsterStand(goMonsterSpr);
				}
			}
			
			GameSprite a_gameSpriteScript = a_worldMonsterScript.m_goSpr.GetComponent<GameSprite>();
			// Any one-shot animation that has finished falls back to the directional stand pose.
			if(a_gameSpriteScript.m_state == GameSprite.State.End){
				changeAction(goMonsterSpr, "stand");
			}
			updateMonsterPos(goMonsterSpr);
			updateMonsterInfo(goMonsterSpr);
			// Daze and freeze override every velocity set above, including knockback.
			if(a_worldMonsterScript.m_bDaze || a_worldMonsterScript.m_bFreeze){
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = Vector2.zero;
			}
		}
	}
	
	/// <summary>
	/// Stops the body and plays the directional stand pose; this runs on every call the player is
	/// out of view.
	/// </summary>
	protected void handleMonsterStand(GameObject goMonsterSpr){
		Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = Vector2.zero;
		changeAction(goMonsterSpr, "stand");
	}
	
	/// <summary>
	/// Spends the monster's stored knockback vector. A push shorter than 1 is ignored and one
	/// longer than 30 is cut to 30. Each call applies the push as a velocity (times 45), then
	/// shrinks it by 20%. A push of 10 gives velocity 450 on this call and leaves 8, then 6.4, 5.12
	/// and so on, until it drops to 1 or below and is cleared with the body stopped.
	/// </summary>
	protected void handleMonsterPush(GameObject goMonsterSpr){
		float fMinPushForce = 1;
		float fDragForce = 0.2f;
		float fMaxPushForce = 30;
		
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		Vector3 vPush = new Vector3(a_worldMonsterScript.m_vPush.x, a_worldMonsterScript.m_vPush.y, 0);
		if(vPush.magnitude >= fMinPushForce){
			if(vPush.magnitude > fMaxPushForce){
				vPush.Normalize();
				vPush.x *= fMaxPushForce;
				vPush.y *= fMaxPushForce;
			}
			Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
			rBody2D.velocity = Vector2.zero;
			rBody2D.velocity = new Vector2(vPush.x*m_fRBodySpd, vPush.y*m_fRBodySpd);
			Vector3 vDragVec = new Vector3(-vPush.x, -vPush.y, 0);
			vDragVec.x *= fDragForce;
			vDragVec.y *= fDragForce;
			vPush.x += vDragVec.x;
			vPush.y += vDragVec.y;
			if(vPush.magnitude <= fMinPushForce){
				a_worldMonsterScript.m_vPush = new Vector3(0,0,0);
				rBody2D.velocity = Vector2.zero;
			}else{
				a_worldMonsterScript.m_vPush = vPush;
			}
		}
	}
	
	/// <summary>
	/// Advances every bullet. A false return means the bullet went back to the pool, so it is
	/// removed and the index steps back.
	/// </summary>
	protected void handleWorldBullet(){
		int i;
		GameObject goBulletSpr = null;
		
		for(i=0;i<m_listBullet.Count;i++){
			goBulletSpr = m_listBullet[i];
			updateBulletPos(goBulletSpr);
			if(!doBulletChaseAction(goBulletSpr)){
				m_listBullet.Remove(goBulletSpr);
				i--;
			}
		}
	}
	
	/// <summary>
	/// Copies the collider's x and y onto the bullet sprite and keeps the sprite's z.
	/// </summary>
	protected void updateBulletPos(GameObject goBulletSpr){
		GameObject goColliderSpr = goBulletSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Vector3 vColliderPos = goColliderSpr.GetComponent<Transform>().localPosition;
		Vector3 vLocalPos = goBulletSpr.GetComponent<Transform>().localPosition;
		goBulletSpr.GetComponent<Transform>().localPosition = new Vector3(
			vColliderPos.x, vColliderPos.y, vLocalPos.z);
	}
	
	// bullet action function
	protected bool doBulletChaseAction(GameObject goBulletSpr){
		// Checks for a hit before moving. A bullet within half its size of the player is recycled
		// and deals its owner's normal attack, with the full miss roll and damage formula.
		// Otherwise it moves one step along its angle. It is recycled without damage once the step
		// count reaches its range or it touches a wall.
		WorldBullet a_worldBulletScript = goBulletSpr.GetComponent<WorldBullet>();
		GameObject goColliderSpr = a_worldBulletScript.GetComponent<WorldCollider>().m_goColliderSpr;
		if(isPlayerInView(goBulletSpr, a_worldBulletScript.m_fAtkDis)){
			// The WorldCollider component and the collider object are removed before pooling,
			// because createBullet adds a new WorldCollider and builds a new collider on every
			// reuse.
			Destroy(a_worldBulletScript.GetComponent<WorldCollider>());
			Destroy(goColliderSpr);
			ObjectPool.getInstance().pushObject("MBullet"+a_worldBulletScript.m_iBulletId, goBulletSpr);
			// The owner can be null or already destroyed; then the bullet vanishes without dealing
			// damage.
			if(a_worldBulletScript.m_goMonsterSpr != null){
				doNormalAttackDamage(a_worldBulletScript.m_goMonsterSpr);
			}
			return false;
		}
		
		// A bullet speed of 640 gives a step of about 10.67 per call and a body velocity of 480,
		// so the default range of 2000 is used up on the 188th call.
		float fEntryRatio = a_worldBulletScript.m_fSpeed/m_fFps;
		Vector3 vEntryDeltaPos = new Vector3(0,-1,0);
		vEntryDeltaPos = VectorMath.getInstance().rotate(vEntryDeltaPos, a_worldBulletScript.m_fRotate);
		vEntryDeltaPos.Normalize();
		Rigidbody2D rBody2D = null;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.GetComponent<WorldColliderHit>();
		a_worldBulletScript.m_fDistance += fEntryRatio;
		if(a_worldBulletScript.m_fDistance >= a_worldBulletScript.m_fTotalDis ||
			a_worldColliderHitScript.m_bHitWall)
		{
			Destroy(a_worldBulletScript.GetComponent<WorldCollider>());
			Destroy(goColliderSpr);
			ObjectPool.getInstance().pushObject("MBullet"+a_worldBulletScript.m_iBulletId, goBulletSpr);
			return false;			
		}
		
		rBody2D = goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.velocity = new Vector2(
			vEntryDeltaPos.x*fEntryRatio*m_fRBodySpd,
			-vEntryDeltaPos.y*fEntryRatio*m_fRBodySpd);
		return true;
	}
	
	/// <summary>
	/// Tests whether the player is within half of fViewDis and inside an angular sector. Both
	/// positions are converted into the world scene's local space and y-flipped, and the offset is
	/// turned by -fRotate. Below 180° the turned direction must have negative y and |x| &lt;
	/// |y|·sin(angle/2). At exactly 180° any negative y passes. Above 180° any positive y passes,
	/// and so does a negative y outside the band |x| ≤ |y|·sin((360−angle)/2). For 90°:
	/// (0.5,-0.866) passes since 0.5 &lt; 0.612, and (0.6,-0.8) fails since 0.6 &gt; 0.566.
	/// </summary>
	protected bool isPlayerInArcView(GameObject goMonsterSpr, GameObject goPlayerSpr,
		float fRotate, float fViewDis, float fAngle){
		Vector3 vPlayerPos = goPlayerSpr.GetComponent<Transform>().position;
		vPlayerPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vPlayerPos);
		Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().position;
		vMonsterPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vMonsterPos);
		Vector3 vDeltaPos = VectorMath.getInstance().minus(new Vector3(vPlayerPos.x, -vPlayerPos.y, 0),
			new Vector3(vMonsterPos.x, -vMonsterPos.y, 0));
		Vector3 vNextDeltaPos = VectorMath.getInstance().normalize(VectorMath.getInstance().rotate(vDeltaPos, -fRotate));
		
		bool bInArc = false;
		if(fAngle < 180){
			float fHalfAngle = fAngle/2;
			bInArc = vNextDeltaPos.y < 0 && Mathf.Abs(vNextDeltaPos.x)
					< Mathf.Abs(vNextDeltaPos.y)*Mathf.Sin(fHalfAngle*m_fDegToRad);
		}else if(fAngle == 180){
			bInArc = vNextDeltaPos.y < 0;
		}else if(fAngle > 180){
			float fHalfAngle = (360-fAngle)/2;
			bInArc = vNextDeltaPos.y > 0 || (vNextDeltaPos.y < 0 && Mathf.Abs(vNextDeltaPos.x)
					> Mathf.Abs(vNextDeltaPos.y)*Mathf.Sin(fHalfAngle*m_fDegToRad));
		}
		
		// The distance uses the unflipped positions, which gives the same length.
		Vector3 vDis = VectorMath.getInstance().minus(vPlayerPos, vMonsterPos);
		float dis = VectorMath.getInstance().magnitude(vDis);
		return bInArc && dis <= fViewDis/2;
	}
	
	/// <summary>
	/// Distance test against half of fViewDis, using local positions, so the object and the player
	/// must share a parent. A view distance of 400 means within 200 units. View, attack, escape,
	/// effect and bullet sizes passed here therefore act as diameters.
	/// </summary>
	protected bool isPlayerInView(GameObject goMonsterSpr, float fViewDis){
		Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		Vector3 vDis = VectorMath.getInstance().minus(vPlayerPos, vMonsterPos);
		float dis = VectorMath.getInstance().magnitude(vDis);
		return dis <= fViewDis/2;
	}
	
	/// <summary>
	/// Shows the info panel once current HP falls below base HP and rescales the bar from current
	/// over base HP. Nothing here hides the panel again.
	/// </summary>
	protected void updateMonsterInfo(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		if(a_curMonsterData.m_fHp < a_baseMonsterData.m_fHp){
			a_worldMonsterScript.m_goInfo.SetActive(true);
			GeneralManager.getInstance().scaleBar(a_worldMonsterScript.m_goHpBar, 86, a_curMonsterData.m_fHp, a_baseMonsterData.m_fHp);
		}
	}
	
	/// <summary>
	/// Dispatches on the monster's script state; Idle just loads the next action. The Flash state
	/// uses the same random teleport as FlashOut. A Skill action is dropped in favour of the next
	/// action while the monster is dazed, feared or silenced. doIFAction runs after every dispatch,
	/// so an IF right after the current action can cut that action short on any call.
	/// </summary>
	protected void handleMonsterAI(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		if(a_worldMonsterScript.m_state == WorldMonster.State.Idle){
			doNextAction(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.Circular){
			handleActionCircular(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.ChaseAttack){
			handleActionChaseAttack(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.ChaseShoot){
			handleActionChaseShoot(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.Dash){
			handleActionDash(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.Delay){
			handleActionDelay(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.Arc){
			handleActionArc(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.FlashIn){
			handleActionFlashIn(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.Flash){
			handleActionFlashOut(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.FlashOut){
			handleActionFlashOut(goMonsterSpr);
		}else if(a_worldMonsterScript.m_state == WorldMonster.State.Skill){
			if(!a_worldMonsterScript.m_bDaze && !a_worldMonsterScript.m_bFear
				&& ! a_worldMonsterScript.m_bSilence){
				handleActionSkill(goMonsterSpr);
			}else{
				doNextAction(goMonsterSpr);
			}
		}
		doIFAction(goMonsterSpr);
	}
	
	/// <summary>
	/// Maps a direction to one of four facings by its angle from (0,-1): under 45° is top, over
	/// 135° is bot, otherwise left or right by the sign of x. (0.6,-0.8) is about 37° from the
	/// reference and gives top.
	/// </summary>
	protected string getMonsterDirect(Vector3 vDeltaPos){
		vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
		//get monster direct
		Vector3 vRefDeltaPos = new Vector3(0,-1,0);
		float fDirectAngle = VectorMath.getInstance().angle(vRefDeltaPos, vDeltaPos);
		string strMonsterDirect = null;
		if(fDirectAngle < 45){
			strMonsterDirect = "top";
		}else if(fDirectAngle > 135){
			strMonsterDirect = "bot";
		}else if(vDeltaPos.x <0){
			strMonsterDirect = "left";
		}else{
			strMonsterDirect = "right";
		}
		return strMonsterDirect;
	}
	
	/// <summary>
	/// Stores the unit direction and mirrors the facing node horizontally when x is positive.
	/// </summary>
	protected void setMonsterDirect(GameObject goMonsterSpr, Vector3 vDeltaPos){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
		a_worldMonsterScript.m_vDirect = vDeltaPos;
		if(vDeltaPos.x>0){
			a_worldMonsterScript.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1,1,1);
		}else{
			a_worldMonsterScript.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		}
	}
	
	/// <summary>
	/// Plays an action on the monster's sprite. For the directional base actions, the current
	/// facing is added as a suffix when the sprite has that variant. Right reuses the left
	/// animation, since setMonsterRotate mirrors the facing node, so attack while facing right
	/// plays attack_left. A sprite without attack_top plays plain attack when facing top.
	/// </summary>
	protected void changeAction(GameObject goMonsterSpr, string strAction, float fActionTime){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		GameSprite a_spriteScript = a_worldMonsterScript.m_goSpr.GetComponent<GameSprite>();
		if(strAction.Equals("dash") || strAction.Equals("delay") || strAction.Equals("flash")
			|| strAction.Equals("stand") || strAction.Equals("skill") || strAction.Equals("walk")|| strAction.Equals("attack")){
			string strDirect = a_worldMonsterScript.m_strDirect;
			if(strDirect.Equals("right")){
				strDirect = "left";
			}
			if(a_spriteScript.hasAction(strAction+"_"+strDirect)){
				strAction = strAction+"_"+strDirect;
			}
		}
		a_spriteScript.changeAction(strAction, fActionTime);
	}
	
	protected void changeAction(GameObject goMonsterSpr, string strAction){
		changeAction(goMonsterSpr, strAction, 0);
	}
	
	// action... Delay
	protected void handleActionDelay(GameObject goMonsterSpr){
		// Two-phase wait. The first call reads time and action from the current action node and
		// starts the pose. Later calls add the frame time, and when the total reaches the target
		// they reset the phase and load the next action.
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		
		string strAction = null;
		if(a_worldMonsterScript.m_delayState == WorldMonster.DelayState.End){
			a_worldMonsterScript.m_fDelayElapseTime = 0;
			a_worldMonsterScript.m_fDelayTargetTime = float.Parse(xmlAction.Attributes["time"].Value);
			a_worldMonsterScript.m_delayState = WorldMonster.DelayState.Delay;
			strAction = xmlAction.Attributes["action"].Value;
			changeAction(goMonsterSpr, strAction);
		}else if(a_worldMonsterScript.m_delayState == WorldMonster.DelayState.Delay){
			a_worldMonsterScript.m_fDelayElapseTime += m_fElapseTime;
			if(a_worldMonsterScript.m_fDelayElapseTime >= a_worldMonsterScript.m_fDelayTargetTime){
				a_worldMonsterScript.m_delayState = WorldMonster.DelayState.End;
				doNextAction(goMonsterSpr);
			}
		}
	}
	
	/// <summary>
	/// Works like a delay, but while it runs the monster makes instant normal attacks, limited by
	/// its attack speed, whenever the player is inside the cone set by the action's angle around
	/// the monster's facing. The radius attribute is passed as the view distance, which
	/// isPlayerInArcView halves, so a radius of 200 reaches 100 units.
	/// </summary>
	protected void handleActionArc(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		
		string strAction = null;
		if(a_worldMonsterScript.m_arcState == WorldMonster.ArcState.End){
			a_worldMonsterScript.m_fArcElapseTime = 0;
			a_worldMonsterScript.m_fArcTargetTime = float.Parse(xmlAction.Attributes["time"].Value);
			a_worldMonsterScript.m_arcState = WorldMonster.ArcState.Arc;
			a_worldMonsterScript.m_fArcRadius = float.Parse(xmlAction.Attributes["radius"].Value);
			a_worldMonsterScript.m_fArcAngle = float.Parse(xmlAction.Attributes["angle"].Value);
			strAction = xmlAction.Attributes["action"].Value;
			changeAction(goMonsterSpr, strAction);
		}else if(a_worldMonsterScript.m_arcState == WorldMonster.ArcState.Arc){
			a_worldMonsterScript.m_fArcElapseTime += m_fElapseTime;
			if(a_worldMonsterScript.m_fArcElapseTime >= a_worldMonsterScript.m_fArcTargetTime){
				a_worldMonsterScript.m_arcState = WorldMonster.ArcState.End;
				doNextAction(goMonsterSpr);
			}else if(!a_worldMonsterScript.m_bDaze && !a_worldMonsterScript.m_bFear
				&& isPlayerInArcView(goMonsterSpr, m_goPlayerSpr, a_worldMonsterScript.m_fRotate,
					a_worldMonsterScript.m_fArcRadius, a_worldMonsterScript.m_fArcAngle)
			){
				doNormalAttack(goMonsterSpr, true);
			}
		}
	}
	
	// action Skill
	
	protected void handleActionSkill(GameObject goMonsterSpr){
		// Alternates over two calls: the first releases the skill through doSkillRelease, the
		// second loads the next action. This per-monster SkillState is separate from the
		// MonsterData SkillState that doSkillRelease and the effect handlers use.
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		if(a_worldMonsterScript.m_skillState == WorldMonster.SkillState.End){
			doSkillRelease(goMonsterSpr);
			a_worldMonsterScript.m_skillState = WorldMonster.SkillState.Skill;
		}else if(a_worldMonsterScript.m_skillState == WorldMonster.SkillState.Skill){
			doNextAction(goMonsterSpr);
			a_worldMonsterScript.m_skillState = WorldMonster.SkillState.End;
		}
	}
	
	/// <summary>
	/// Looks up the skill by the action's skill_id in the monster's skill table (a missing key
	/// throws) and builds its SkillData. On entering Release it plays the action pose, shows the
	/// cast animation on the monster and creates the effect for the skill's type; Cast skills hit
	/// at once. The release state persists on MonsterData, so a later call that finds it still in
	/// Release skips this block and only advances repeated shots.
	/// </summary>
	protected void doSkillRelease(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		
		int iSkillId = int.Parse(xmlAction.Attributes["skill_id"].Value);
		XmlNode a_xmlSkill = a_curMonsterData.m_dictSkill[iSkillId];
		SkillData a_skillData = SkillManager.getInstance().getSkillDataByXml(a_xmlSkill);
		if(a_curMonsterData.m_skillState != MonsterData.SkillState.Release){
			a_curMonsterData.m_skillState = MonsterData.SkillState.Release;
			changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
			getSkillEffect(a_skillData.m_iEffectId, a_worldMonsterScript.m_goEffect, "cast", new Vector3(0,0,0), true);
			if(a_skillData.m_effectType == SkillData.EffectType.LineShot
				|| a_skillData.m_effectType == SkillData.EffectType.Firework
				|| a_skillData.m_effectType == SkillData.EffectType.ChaseShot)
			{
				initLineShotEffect(goMonsterSpr, a_skillData);
				// The first LineShot, Firework or ChaseShot counts toward the cast total. ArcShot
				// fires its whole spread at once and is not counted.
				a_skillData.m_iReleaseNum++;
			}else if(a_skillData.m_effectType == SkillData.EffectType.ArcShot){
				initArcShotEffect(goMonsterSpr, a_skillData);
			}else if(a_skillData.m_effectType == SkillData.EffectType.Circle){
				initCircleEffect(goMonsterSpr, a_skillData);
			}else if(a_skillData.m_effectType == SkillData.EffectType.Arc){
				initArcEffect(goMonsterSpr, a_skillData);
			}else if(a_skillData.m_effectType == SkillData.EffectType.Dash){
				initDashEffect(goMonsterSpr, a_skillData);
			}else if(a_skillData.m_effectType == SkillData.EffectType.Flash){
				initFlashEffect(goMonsterSpr, a_skillData);
			}else if(a_skillData.m_effectType == SkillData.EffectType.Jump){
				initJumpEffect(goMonsterSpr, a_skillData);
			}else if(a_skillData.m_effectType == SkillData.EffectType.Trap){
				initTrapEffect(goMonsterSpr, a_skillData);
			}else if(a_skillData.m_effectType == SkillData.EffectType.Cast){
				doSkillHit(a_skillData, goMonsterSpr);
			}
		}
		
		if(a_curMonsterData.m_skillState == MonsterData.SkillState.Release){
			// For LineShot and Firework, each call made while in Release adds Time.deltaTime and
			// fires again once per period, until m_iCastNum shots are out; then the state returns
			// to None. ChaseShot falls through to the last branch and goes back to None after one
			// shot.
			if(a_skillData.m_effectType == SkillData.EffectType.LineShot
				|| a_skillData.m_effectType == SkillData.EffectType.Firework)
			{
				if(a_skillData.m_iReleaseNum < a_skillData.m_iCastNum){
					a_skillData.m_fReleaseTime += Time.deltaTime;
					if(a_skillData.m_fReleaseTime >= a_skillData.m_fPeriod){
						a_skillData.m_fReleaseTime = 0;
						initLineShotEffect(goMonsterSpr, a_skillData);
						a_skillData.m_iReleaseNum++;
					}
				}else{
					a_curMonsterData.m_skillState = MonsterData.SkillState.None;
				}
			}else if(a_skillData.m_effectType == SkillData.EffectType.Dash){
				
			}else{
				a_curMonsterData.m_skillState = MonsterData.SkillState.None;
			}
		}
	}
	
	/// <summary>
	/// Signed angle in degrees from (0,-1) to the vector, negative when x is negative: (1,0) gives
	/// 90, (-1,0) gives -90 and (0,1) gives 180. Callers pass flipped-y vectors, so (0,-1) is the
	/// reference facing for every rotation here.
	/// </summary>
	protected float getAngle(Vector3 vDeltaPos){
		Vector3 vSrcDeltaPos = new Vector3(0,-1,0);
		float fAngle = VectorMath.getInstance().angle(vDeltaPos, vSrcDeltaPos);
		if(vDeltaPos.x < 0){
			fAngle = -fAngle;
		}
		return fAngle;
	}
	
	/// <summary>
	/// Unit vector from the given object to the player, in y-flipped local coordinates.
	/// </summary>
	protected Vector3 getTargetDeltaPos(GameObject goMonsterSpr){
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vEndLocalPos = getTLLocalPos(m_goPlayerSpr);
		Vector3 vDeltaPos = new Vector3(vEndLocalPos.x-vStartLocalPos.x, vEndLocalPos.y-vStartLocalPos.y, 0);
		vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
		return vDeltaPos;
	}
	
	/// <summary>
	/// Facing angle from the object toward the player, using getAngle's reference.
	/// </summary>
	protected float getTargetRotate(GameObject goMonsterSpr){
		Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
		float fRotate = getAngle(vDeltaPos);
		return fRotate;
	}
	
	/// <summary>
	/// Returns the local position with y negated. Aiming math in this class works in this flipped
	/// space and negates y again when writing transforms or velocities.
	/// </summary>
	protected Vector3 getTLLocalPos(GameObject goMonsterSpr){
		Vector3 vLocalPos = goMonsterSpr.GetComponent<Transform>().localPosition;
		vLocalPos = new Vector3(vLocalPos.x, -vLocalPos.y, vLocalPos.z);
		return vLocalPos;
	}
	
	/// <summary>
	/// Stores the facing angle and derives the facing name and mirror from it: |angle| under 45 is
	/// top, over 135 is bot, otherwise left for negative and right for positive angles. Any angle
	/// of 0 or more mirrors the facing node, so 100° gives right with scale (-1,1,1).
	/// </summary>
	protected void setMonsterRotate(GameObject goMonsterSpr, float fAngle){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		if(Mathf.Abs(fAngle)<45){
			a_worldMonsterScript.m_strDirect = "top";
		}else if(Mathf.Abs(fAngle)>135){
			a_worldMonsterScript.m_strDirect = "bot";
		}else{
			a_worldMonsterScript.m_strDirect = fAngle < 0?"left":"right";
		}
		if(fAngle < 0){
			a_worldMonsterScript.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		}else{
			a_worldMonsterScript.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1,1,1);
		}
		a_worldMonsterScript.m_fRotate = fAngle;
	}
	
	/// <summary>
	/// Plays the skill's hit animation on the player, then resolves damage and the skill's side
	/// effects. The result is always true.
	/// </summary>
	protected bool doSkillHit(SkillData skillData, GameObject goMonsterSpr){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		getSkillEffect(skillData.m_iEffectId, a_worldPlayerScript.m_goEffect, "hit", new Vector3(0,0,0), true);
		return doSkillAttackDamage(skillData, goMonsterSpr);
	}
	
	/// <summary>
	/// True when every GameSprite under the object has reached End; an object with no GameSprite
	/// counts as ended.
	/// </summary>
	protected bool chkEffectEnd(GameObject goEffectSpr){
		GameSprite[] gameSpriteScripts = goEffectSpr.GetComponentsInChildren<GameSprite>();
		int i = 0;
		GameSprite gameSpriteScript = null;
		int iGameSpriteNum = gameSpriteScripts.Length;
		for(i=0;i<iGameSpriteNum;i++){
			gameSpriteScript = gameSpriteScripts[i];
			if(gameSpriteScript.m_state != GameSprite.State.End){
				return false;
			}
		}
		return true;
	}
	
	protected GameObject getSkillDummyEffect(GameObject goEffectLayer, Vector3 vLocalPos){
		GameObject goEffectSpr = (GameObject)Instantiate(m_goEffectSprPrefab, new Vector3(0,0,0), Quaternion.identity);
		goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
		goEffectSpr.GetComponent<Transform>().localPosition = vLocalPos;
		goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		a_worldEffectScript.m_goTopEffect.SetActive(false);
		a_worldEffectScript.m_goBotEffect.SetActive(false);
		return goEffectSpr;
	}
	
	/// <summary>
	/// Creates a skill effect from the effect table, with top and bottom halves for the given
	/// action. It returns null when the id is 0 or the table has neither half. With bEndDestroy,
	/// each half's end callback destroys the object only once all its sprites have ended, so a
	/// short top half waits for a longer bottom half. Release effects pass false because the effect
	/// handlers destroy them.
	/// </summary>
	protected GameObject getSkillEffect(int iEffectId, GameObject goEffectLayer
			, string strAction, Vector3 vLocalPos, bool bEndDestroy){
		XmlNode xmlEffectRoot = null;
		GameObject goEffectSpr = null;
		WorldEffect a_worldEffectScript = null;
		GameSprite a_gameSpriteScript = null;

		if(iEffectId != 0){
			xmlEffectRoot = XMLManager.getInstance().getElementById(m_xmlEffectRoot, iEffectId.ToString());
			XmlNode xmlTopNode = XMLManager.getInstance().getElementById(xmlEffectRoot, "top_"+strAction);
			XmlNode xmlBotNode = XMLManager.getInstance().getElementById(xmlEffectRoot, "bot_"+strAction);
			string strTexName = xmlEffectRoot.Attributes["tex_name"].Value;
			if(xmlTopNode != null || xmlBotNode != null){
				goEffectSpr = (GameObject)Instantiate(m_goEffectSprPrefab, new Vector3(0,0,0), Quaternion.identity);
				goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
				goEffectSpr.GetComponent<Transform>().localPosition = vLocalPos;
				goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
				a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
				if(xmlTopNode == null){
					a_worldEffectScript.m_goTopEffect.SetActive(false);
				}else{
					a_gameSpriteScript = a_worldEffectScript.m_goTopEffectSpr.AddComponent<GameSprite>();
					a_gameSpriteScript.m_strAction = "top_"+strAction;
					a_gameSpriteScript.initSprite(xmlEffectRoot, UpdateManager.getInstance().getSpriteAsset(strTexName));
					a_gameSpriteScript.play();
					if(bEndDestroy){
						// The callback captures goEffectSpr, so whichever half finishes checks the
						// whole object rather than only itself.
						a_gameSpriteScript.addEndCallback((GameObject gameObject2)=>{
							if(chkEffectEnd(goEffectSpr)){
								Destroy(goEffectSpr);
							}
						});
					}
				}
				
				if(xmlBotNode == null){
					a_worldEffectScript.m_goBotEffect.SetActive(false);
				}else{
					a_gameSpriteScript = a_worldEffectScript.m_goBotEffectSpr.AddComponent<GameSprite>();
					a_gameSpriteScript.m_strAction = "bot_"+strAction;
					a_gameSpriteScript.initSprite(xmlEffectRoot, UpdateManager.getInstance().getSpriteAsset(strTexName));
					a_gameSpriteScript.play();
					if(bEndDestroy){
						a_gameSpriteScript.addEndCallback((GameObject gameObject2)=>{
							if(chkEffectEnd(goEffectSpr)){
								Destroy(goEffectSpr);
							}
						});
					}
				}
			}
		}
		return goEffectSpr;
	}
	
	/// <summary>
	/// Turns the monster toward the player and sizes the jump to land on the player's current spot:
	/// the distance is the gap, and the speed is the gap over the duration. A gap of 300 with
	/// duration 0.5 gives speed 600, a step of 10 per call, and a landing after 30 calls. The
	/// effect starts one unit toward the player.
	/// </summary>
	protected void initJumpEffect(GameObject goMonsterSpr, SkillData skillData){
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vDeltaPos;
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		
		Vector3 vEndLocalPos = getTLLocalPos(m_goPlayerSpr);
		vDeltaPos = new Vector3(vEndLocalPos.x-vStartLocalPos.x, vEndLocalPos.y-vStartLocalPos.y, 0);
		float fDis = VectorMath.getInstance().magnitude(vDeltaPos);
		// These values are written onto the SkillData, and initReleaseEffect copies them into the
		// effect.
		skillData.m_fDistance = fDis;
		skillData.m_fSpeed = fDis/skillData.m_fDuration;
		vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
		vStartLocalPos.x += vDeltaPos.x;
		vStartLocalPos.y += vDeltaPos.y;
		initReleaseEffect(goMonsterSpr, skillData, fRotate, m_goEffectScene, new Vector3(vStartLocalPos.x, -vStartLocalPos.y,0));
	}
	
	/// <summary>
	/// Instant teleport strike. It plays the release animation on the monster, sets the monster's
	/// body onto the player's world position and resolves the hit at once; no tracked effect is
	/// created.
	/// </summary>
	protected void initFlashEffect(GameObject goMonsterSpr, SkillData skillData){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		getSkillEffect(skillData.m_iEffectId
			, a_worldMonsterScript.m_goEffect, "release", new Vector3(0,0,0), true);
		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().position;
		Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.position = new Vector2(vPlayerPos.x, vPlayerPos.y);
		doSkillHit(skillData,goMonsterSpr);
	}
	
	/// <summary>
	/// Faces the player and starts a tracked dash effect one unit ahead; doSkillChaseDash then
	/// drags the monster along with it.
	/// </summary>
	protected void initDashEffect(GameObject goMonsterSpr, SkillData skillData){
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
		vStartLocalPos.x += vDeltaPos.x;
		vStartLocalPos.y += vDeltaPos.y;
		initReleaseEffect(goMonsterSpr, skillData, fRotate, m_goEffectScene, new Vector3(vStartLocalPos.x, -vStartLocalPos.y,0));		
	}
	
	/// <summary>
	/// Parents the arc area to the monster's own effect layer at its origin, so the area follows
	/// the monster while handleWorldEffect checks it each period.
	/// </summary>
	protected void initArcEffect(GameObject goMonsterSpr, SkillData skillData){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
		vStartLocalPos.x += vDeltaPos.x;
		vStartLocalPos.y += vDeltaPos.y;
		
		initReleaseEffect(goMonsterSpr, skillData, fRotate, a_worldMonsterScript.m_goEffect, new Vector3(0,0,0));
	}
	
	/// <summary>
	/// Places the trap m_fDistance along the aim from the monster toward the player, without
	/// rotation; with a distance of 150 it sits 150 units from the monster in the player's
	/// direction.
	/// </summary>
	protected void initTrapEffect(GameObject goMonsterSpr, SkillData skillData){
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
		vStartLocalPos.x += vDeltaPos.x*skillData.m_fDistance;
		vStartLocalPos.y += vDeltaPos.y*skillData.m_fDistance;
		initReleaseEffect(goMonsterSpr, skillData, 0, m_goEffectScene, new Vector3(vStartLocalPos.x, -vStartLocalPos.y,0));
	}
	
	/// <summary>
	/// Places the circle the same way as a trap, m_fDistance toward the player and unrotated.
	/// </summary>
	protected void initCircleEffect(GameObject goMonsterSpr, SkillData skillData){
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
		vStartLocalPos.x += vDeltaPos.x*skillData.m_fDistance;
		vStartLocalPos.y += vDeltaPos.y*skillData.m_fDistance;
		initReleaseEffect(goMonsterSpr, skillData, 0, m_goEffectScene, new Vector3(vStartLocalPos.x, -vStartLocalPos.y,0));
	}
	
	/// <summary>
	/// Faces the player and launches one shot from a point one unit ahead along the aim.
	/// </summary>
	protected void initLineShotEffect(GameObject goMonsterSpr, SkillData skillData){
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
		vStartLocalPos.x += vDeltaPos.x;
		vStartLocalPos.y += vDeltaPos.y;
		initReleaseEffect(goMonsterSpr, skillData, fRotate, m_goEffectScene, new Vector3(vStartLocalPos.x, -vStartLocalPos.y,0));
	}
	
	/// <summary>
	/// Fires m_iCastNum shots at once, spread evenly across m_fAngle and centred on the aim. An
	/// angle of 60 with 4 shots gives a step of 20, so the shots leave at aim −30, −10, +10 and
	/// +30.
	/// </summary>
	protected void initArcShotEffect(GameObject goMonsterSpr, SkillData skillData){
		float fRotate = getTargetRotate(goMonsterSpr);
		setMonsterRotate(goMonsterSpr, fRotate);
		Vector3 vStartLocalPos = getTLLocalPos(goMonsterSpr);
		Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
		vStartLocalPos.x += vDeltaPos.x;
		vStartLocalPos.y += vDeltaPos.y;
		float angle = skillData.m_fAngle/(skillData.m_iCastNum-1f);
		float srcAngle = fRotate-skillData.m_fAngle/2;
		int i = 0;
		for(i=0;i<skillData.m_iCastNum;i++){
			initReleaseEffect(goMonsterSpr, skillData, srcAngle+i*angle, m_goEffectScene, new Vector3(vStartLocalPos.x, -vStartLocalPos.y,0));
		}
	}
	
	protected void initReleaseEffect(GameObject goMonsterSpr, SkillData skillData
		, float fAngle, GameObject goLayerSpr, Vector3 vLocalPos){
		
		GameObject goEffectSpr = getSkillEffect(skillData.m_iEffectId, goLayerSpr, "release", vLocalPos, false);
		if(goEffectSpr == null){
			goEffectSpr = getSkillDummyEffect(goLayerSpr, vLocalPos);
		}
		WorldEffect a_worldEffectScript = goEffectSpr.GetComponent<WorldEffect>();
		a_worldEffectScript.m_fRotate = fAngle;
		if(skillData.m_bDirect){
			a_worldEffectScript.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-a_worldEffectScript.m_fRotate, Vector3.forward);
		}
		a_worldEffectScript.m_fElapseTime = 1f;
		a_worldEffectScript.m_fAngle = skillData.m_fAngle;
		a_worldEffectScript.m_fAtkDis = skillData.m_fSize;
		a_worldEffectScript.m_fSpeed = skillData.m_fSpeed;
		a_worldEffectScript.m_fTotalDis = skillData.m_fDistance;
		a_worldEffectScript.m_fRadius = skillData.m_fRadius;
		a_worldEffectScript.m_fDuration = skillData.m_fDuration;
		a_worldEffectScript.m_fPeriod = skillData.m_fPeriod;
		a_worldEffectScript.m_fPush = skillData.m_fPush;
		a_worldEffectScript.m_skillData = skillData;
		a_worldEffectScript.m_fDelay = skillData.m_fDelay;
		a_worldEffectScript.m_goOwner = goMonsterSpr;
		m_listEffect.Add(goEffectSpr);
		// vLocalPos is already in scene space; its y is flipped here because createEffectCollider
		// flips it back.
		goEffectSpr.AddComponent<WorldCollider>().m_goColliderSpr = createEffectCollider(goEffectSpr, new Vector3(vLocalPos.x, -vLocalPos.y, 0), a_worldEffectScript.m_fAtkDis);
	}
	
	/// <summary>
	/// Builds the physics body that actually moves: a trigger circle of radius size/2 under the
	/// collider scene on the WorldMEffect layer, with no gravity, no drag and fixed rotation.
	/// WorldColliderHit links it back to the effect, and its m_bHitWall is what the effect handlers
	/// read.
	/// </summary>
	protected GameObject createEffectCollider(GameObject goEffectSpr, Vector3 vEntryPos, float fSize){
		GameObject goColliderSpr = new GameObject("MEffectCollider");
		goColliderSpr.layer = LayerMask.NameToLayer("WorldMEffect");
		goColliderSpr.GetComponent<Transform>().parent = m_goColliderScene.GetComponent<Transform>();
		goColliderSpr.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
		goColliderSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		CircleCollider2D colliderScript = goColliderSpr.AddComponent<CircleCollider2D>();
		colliderScript.center = new Vector2(0f, 0f);
		colliderScript.radius = fSize/2;
		colliderScript.isTrigger = true;
		Rigidbody2D rBody2D = goColliderSpr.AddComponent<Rigidbody2D>();
		rBody2D.drag = 0f;
		rBody2D.angularDrag = 0;
		rBody2D.fixedAngle = true;
		rBody2D.gravityScale = 0f;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.AddComponent<WorldColliderHit>();
		a_worldColliderHitScript.m_goParent = goEffectSpr;
		a_worldColliderHitScript.m_collType = WorldColliderHit.ColliderType.MEffect;
		return goColliderSpr;
	}
	
	// action... FlashOut
	protected void handleActionFlashOut(GameObject goMonsterSpr){
		// Teleports the monster to a random point around the player. The angle is drawn from
		// 1–360°, and a ray of the action's radius is cast from the player along (sin, −cos)
		// against WorldWall; a hit shortens the jump to the wall point. At 90° the ray runs along
		// +x, so with radius 300 and a wall 120 away the monster lands 120 units out. It then
		// faces the player, plays the action and loads the next action in the same call.
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().position;
		Vector3 vPlayerLocalPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		vPlayerLocalPos = new Vector3(vPlayerLocalPos.x, -vPlayerLocalPos.y, vPlayerLocalPos.z);
		float fRadius = float.Parse(xmlAction.Attributes["radius"].Value);
		float randomAngle = UnityEngine.Random.Range(1f, 360f);
		Vector3 vDeltaPos = new Vector3();
		Vector2 rayVec = new Vector2(
			Mathf.Sin(randomAngle*m_fDegToRad),
			-Mathf.Cos(randomAngle*m_fDegToRad));
		rayVec.Normalize();
		Vector2 srcVec = new Vector2(vPlayerPos.x, vPlayerPos.y);
		// The mask holds only the WorldWall layer, so nothing else stops the ray.
		RaycastHit2D hit2D = Physics2D.Raycast(srcVec, rayVec, fRadius, 1 << LayerMask.NameToLayer("WorldWall"));
		float finalRadius = fRadius;
		if(hit2D.collider != null){
			vDeltaPos = new Vector2(hit2D.point.x-srcVec.x, hit2D.point.y-srcVec.y);
			finalRadius = vDeltaPos.magnitude;
		}
		Vector3 vDestPos = new Vector3(srcVec.x+rayVec.x*finalRadius, srcVec.y+rayVec.y*finalRadius, 0);
		Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.position = new Vector2(vDestPos.x, vDestPos.y);
		vDestPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vDestPos);
		vDeltaPos = new Vector3(vPlayerLocalPos.x-vDestPos.x, vPlayerLocalPos.y-vDestPos.y, 0);
		float fRotate = getAngle(vDeltaPos);
		setMonsterRotate(goMonsterSpr, fRotate);
		changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
		doNextAction(goMonsterSpr);
	}
	
	// action... FlashIn
	protected void handleActionFlashIn(GameObject goMonsterSpr){
		// Teleports the monster up to the action's radius straight toward the player, stopping at
		// the first WorldWall hit. When the radius is larger than the gap, the landing point is
		// past the player. The monster then faces the player and loads the next action.
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().position;
		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().position;
		Vector3 vPlayerLocalPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		vPlayerLocalPos = new Vector3(vPlayerLocalPos.x, -vPlayerLocalPos.y, vPlayerLocalPos.z);
		float fRadius = float.Parse(xmlAction.Attributes["radius"].Value);
		Vector3 vDeltaPos = new Vector3();
		Vector2 rayVec = new Vector2(
			vPlayerPos.x-vMonsterPos.x,
			vPlayerPos.y-vMonsterPos.y);
		rayVec.Normalize();
		Vector2 srcVec = new Vector2(vMonsterPos.x, vMonsterPos.y);
		RaycastHit2D hit2D = Physics2D.Raycast(srcVec, rayVec, fRadius, 1 << LayerMask.NameToLayer("WorldWall"));
		float finalRadius = fRadius;
		if(hit2D.collider != null){
			vDeltaPos = new Vector2(hit2D.point.x-srcVec.x, hit2D.point.y-srcVec.y);
			finalRadius = vDeltaPos.magnitude;
		}
		Vector3 vDestPos = new Vector3(srcVec.x+rayVec.x*finalRadius, srcVec.y+rayVec.y*finalRadius, 0);
		Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
		rBody2D.position = new Vector2(vDestPos.x, vDestPos.y);
		vDestPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vDestPos);
		vDeltaPos = new Vector3(vPlayerLocalPos.x-vDestPos.x, vPlayerLocalPos.y-vDestPos.y, 0);
		float fRotate = getAngle(vDeltaPos);
		setMonsterRotate(goMonsterSpr, fRotate);
		changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
		doNextAction(goMonsterSpr);
	}
	
	// action... Dash
	protected void handleActionDash(GameObject goMonsterSpr){
		// The first call fixes a target point dis away toward the player and faces it. Later calls
		// drive the body toward that point at spd/60 per call (at most 30) and subtract the step
		// from the remaining distance. The dash stops once the remainder is below one step: dis
		// 300 and spd 1200 give steps of 20, so the 16th call finds 0 left and loads the next
		// action.
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		if(a_worldMonsterScript.m_dashState == WorldMonster.DashState.End){
			Vector3 vEndPos = m_goPlayerSpr.GetComponent<Transform>().localPosition; // set end target pos
			vEndPos = new Vector3(vEndPos.x,-vEndPos.y,vEndPos.z);
			Vector3 vStartPos = goMonsterSpr.GetComponent<Transform>().localPosition; // calculate monster direction
			vStartPos = new Vector3(vStartPos.x,-vStartPos.y,vStartPos.z);
			Vector3 vDeltaPos = new Vector3(vEndPos.x-vStartPos.x, vEndPos.y-vStartPos.y, 0);
			
			float fRotate = getAngle(vDeltaPos);
			setMonsterRotate(goMonsterSpr, fRotate);
			changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
			float fDis = float.Parse(xmlAction.Attributes["dis"].Value);
			float fAtkDis = float.Parse(xmlAction.Attributes["atk_dis"].Value);
			float fSpeed = float.Parse(xmlAction.Attributes["spd"].Value);
			vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
			a_worldMonsterScript.m_vDashTargetPos = new Vector3(vStartPos.x+vDeltaPos.x*fDis, vStartPos.y+vDeltaPos.y*fDis,0);
			a_worldMonsterScript.m_fDashDistance = fDis;
			a_worldMonsterScript.m_fDashAtkDis = fAtkDis;
			a_worldMonsterScript.m_fDashSpeed = fSpeed;
			a_worldMonsterScript.m_dashState = WorldMonster.DashState.Dash;
		}else if(a_worldMonsterScript.m_dashState == WorldMonster.DashState.Dash){
			Vector3 vLocalPos = goMonsterSpr.GetComponent<Transform>().localPosition;
			vLocalPos = new Vector3(vLocalPos.x,-vLocalPos.y,vLocalPos.z);
			Vector3 vTargetPos = a_worldMonsterScript.m_vDashTargetPos;
			float speed = a_worldMonsterScript.m_fDashSpeed/m_fFps;
			speed = Mathf.Min(speed, m_fMaxSpeed);
			Vector3 vNextDeltaPos = new Vector3(vTargetPos.x-vLocalPos.x, vTargetPos.y-vLocalPos.y, 0);
			vNextDeltaPos = VectorMath.getInstance().normalize(vNextDeltaPos);
			// The stop test uses the remaining count, not the actual position, so a dash blocked
			// by a wall still lasts the same number of calls.
			if(a_worldMonsterScript.m_fDashDistance < speed){
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = Vector2.zero;
				a_worldMonsterScript.m_dashState = WorldMonster.DashState.End;
				doNextAction(goMonsterSpr);
			}else{
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = new Vector2(vNextDeltaPos.x*speed*m_fRBodySpd,-vNextDeltaPos.y*speed*m_fRBodySpd);
				a_worldMonsterScript.m_fDashDistance -= speed;
			}
		}
	}
	
	// ai IF
	protected bool isIFCondition(GameObject goMonsterSpr, XmlNode xmlIFAction){
		// Evaluates an IF node by its src attribute. ATK_DIS and P_DIS share the distance test,
		// and any other src counts as false.
		string srcType = xmlIFAction.Attributes["src"].Value.ToUpper();
		if(srcType.Equals("ATK_DIS") || srcType.Equals("P_DIS")){
			return doPlayerDisCondition(goMonsterSpr, xmlIFAction);
		}else if(srcType.Equals("TAKE_DMG")){
			return doTakeDmgCondition(goMonsterSpr, xmlIFAction);
		}else if(srcType.Equals("M_HP")){
			return doMonsterHpCondition(goMonsterSpr, xmlIFAction);
		}else if(srcType.Equals("P_MP_USE")){
			return doPlayerMpUseCondition(goMonsterSpr, xmlIFAction);
		}else if(srcType.Equals("CHANGE_CHAR")){
			return doChangePlayerCondition(goMonsterSpr, xmlIFAction);
		}else{
			return false;
		}
	}
	
	/// <summary>
	/// True if the player's change flag was set since doNextAction last cleared it.
	/// </summary>
	protected bool doChangePlayerCondition(GameObject goMonsterSpr, XmlNode xmlIFAction){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		return a_worldPlayerScript.m_bChangePlayer;
	}
	
	/// <summary>
	/// Compares the MP spent since doNextAction last zeroed the counter with the mp attribute.
	/// </summary>
	protected bool doPlayerMpUseCondition(GameObject goMonsterSpr, XmlNode xmlIFAction){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		float fSrcMp = a_worldPlayerScript.m_fMpUse;
		float fTargetMp = float.Parse(xmlIFAction.Attributes["mp"].Value);
		return fSrcMp >= fTargetMp;
	}
	
	/// <summary>
	/// A percentage value is taken of the current max HP, so "50%" with a max of 2000 compares
	/// against 1000.
	/// </summary>
	protected bool doMonsterHpCondition(GameObject goMonsterSpr, XmlNode xmlIFAction){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		float fSrcHp = a_curMonsterData.m_fHp;
		string strOp = xmlIFAction.Attributes["op"].Value.ToUpper();
		string strHp = xmlIFAction.Attributes["value"].Value;
		float fTargetHp = 0;
		if(strHp.IndexOf("%") != -1){					
			fTargetHp = a_curMonsterData.m_fMaxHp*(float.Parse(strHp.Replace("%",string.Empty))/100);
		}else{
			fTargetHp = float.Parse(strHp);
		}
		return chkConditionOp(fSrcHp, strOp, fTargetHp);
	}
	
	/// <summary>
	/// An unknown operator name gives false. EQUAL and NEQUAL compare the floats exactly.
	/// </summary>
	protected bool chkConditionOp(float fSrc, string strOp, float fDes){
		if(strOp.Equals("GREATER")){
			return fSrc > fDes;
		}else if(strOp.Equals("LESS")){
			return fSrc < fDes;
		}else if(strOp.Equals("EQUAL")){
			return fSrc == fDes;
		}else if(strOp.Equals("GEQUAL")){
			return fSrc >= fDes;
		}else if(strOp.Equals("LEQUAL")){
			return fSrc <= fDes;
		}else if(strOp.Equals("NEQUAL")){
			return fSrc != fDes;
		}
		return false;
	}
	
	/// <summary>
	/// Damage taken since the current action began, because doNextAction zeroes the counter.
	/// </summary>
	protected bool doTakeDmgCondition(GameObject goMonsterSpr, XmlNode xmlIFAction){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		float fSrcDmg = a_worldMonsterScript.m_fTakeDmg;
		float fTargetDmg = float.Parse(xmlIFAction.Attributes["dmg"].Value);
		return fSrcDmg >= fTargetDmg;
	}
	
	/// <summary>
	/// Distance between monster and player in local coordinates, compared in full rather than
	/// halved as in isPlayerInView.
	/// </summary>
	protected bool doPlayerDisCondition(GameObject goMonsterSpr, XmlNode xmlIFAction){
		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0);
		Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
		vMonsterPos = new Vector3(vMonsterPos.x, -vMonsterPos.y, 0);
		Vector3 vDeltaDis = VectorMath.getInstance().minus(vPlayerPos, vMonsterPos);
		float dis = VectorMath.getInstance().magnitude(vDeltaDis);
		string strOp = xmlIFAction.Attributes["op"].Value.ToUpper();
		float fTargetDis = float.Parse(xmlIFAction.Attributes["value"].Value);
		return chkConditionOp(dis, strOp, fTargetDis);
	}
	
	/// <summary>
	/// Moves the action index forward to the next ENDIF node; the first ENDIF found closes the
	/// block, so blocks cannot nest. If no ENDIF follows, it logs and leaves the index one past the
	/// last child, which getNextValueAction then wraps to 0.
	/// </summary>
	protected void gotoEndIF(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		string strType = string.Empty;
		XmlNode xmlNextAction = null;
		int iNextAction = a_curMonsterData.m_iCurAction;
		while(!strType.Equals("ENDIF")){
			iNextAction = iNextAction+1;
			if(iNextAction > a_curMonsterData.m_xmlStateNode.ChildNodes.Count-1){
				Debug.Log("Missing EndIF");
				break;
			}
			xmlNextAction = XMLManager.getInstance().getElementById(a_curMonsterData.m_xmlStateNode, iNextAction.ToString());
			strType = xmlNextAction.Attributes["type"].Value.ToUpper();
		}
		a_curMonsterData.m_iCurAction = iNextAction;
	}

	
	/// <summary>
	/// Advances the index to the next plain action, wrapping to 0 past the end. An IF, ELSE or
	/// ELSEIF met in normal order jumps to its ENDIF, and ENDIF markers are passed over. This is
	/// how a branch taken by doIFAction ends: after the last action inside an IF, the following
	/// ELSE is met here and the else part is skipped.
	/// </summary>
	protected XmlNode getNextValueAction(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		string strType = null;
		XmlNode xmlNextAction = null;
		while(true){
			a_curMonsterData.m_iCurAction = a_curMonsterData.m_iCurAction+1;
			if(a_curMonsterData.m_iCurAction > a_curMonsterData.m_xmlStateNode.ChildNodes.Count-1){
				a_curMonsterData.m_iCurAction = 0;
			}
			xmlNextAction = XMLManager.getInstance().getElementById(a_curMonsterData.m_xmlStateNode, a_curMonsterData.m_iCurAction.ToString());
			strType = xmlNextAction.Attributes["type"].Value.ToUpper();
			if(strType.Equals("IF") || strType.Equals("ELSE")
				|| strType.Equals("ELSEIF")){
				gotoEndIF(goMonsterSpr);
			}else if(strType.Equals("ENDIF")){
				continue;
			}else{
				break;
			}
		}
		return xmlNextAction;
	}
	
	/// <summary>
	/// Looks at the node right after the current action. If it is an IF whose condition holds, the
	/// index moves to the IF and doNextAction loads the first action inside it. If the condition
	/// fails, the scan moves on to an ELSE, whose first action is loaded, or stops at ENDIF with
	/// nothing changed. Example: 1 CHASE_ATTACK, 2 IF M_HP LESS 50%, 3 SKILL, 4 ELSE, 5 DELAY, 6
	/// ENDIF. While action 1 runs, a monster at 40% HP switches to 3, and one above 50% switches to
	/// 5.
	/// </summary>
	protected void doIFAction(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		int iCurAction = a_curMonsterData.m_iCurAction;
		iCurAction ++;
		if(iCurAction > a_curMonsterData.m_xmlStateNode.ChildNodes.Count-1){
			return;
		}
		XmlNode xmlAction = XMLManager.getInstance().getElementById(a_curMonsterData.m_xmlStateNode, a_curMonsterData.m_iCurAction.ToString());
		XmlNode xmlIFAction = XMLManager.getInstance().getElementById(a_curMonsterData.m_xmlStateNode, iCurAction.ToString());
		string strType = xmlIFAction.Attributes["type"].Value.ToUpper();
		if(strType.Equals("IF")){
			if(isIFCondition(goMonsterSpr, xmlIFAction)){
				a_curMonsterData.m_iCurAction = iCurAction;
				doNextAction(goMonsterSpr);
			}else{
				while(true){
					iCurAction ++;
					if(iCurAction > a_curMonsterData.m_xmlStateNode.ChildNodes.Count-1){
						break;
					}
					xmlAction = XMLManager.getInstance().getElementById(a_curMonsterData.m_xmlStateNode, iCurAction.ToString());
					strType = xmlAction.Attributes["type"].Value.ToUpper();
					if(strType.Equals("ENDIF")){
						break;
					}else if(strType.Equals("ELSE")){
						a_curMonsterData.m_iCurAction = iCurAction;
						doNextAction(goMonsterSpr);
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Loads the monster's next scripted action. It first clears the per-action counters read by IF
	/// conditions, then picks the HP phase: the first state whose hp percentage of base HP is at or
	/// below current HP. With base 1000 and phases 70%, 30% and 0%, a monster at 500 HP uses the
	/// second. If no phase matches, the last one in the list stays selected. A phase change resets
	/// the action index to 0 before getNextValueAction advances it. An unknown action type keeps
	/// the previous script state.
	/// </summary>
	protected void doNextAction(GameObject goMonsterSpr){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		
		a_worldMonsterScript.m_fTakeDmg = 0;
		a_worldPlayerScript.m_fMpUse = 0;
		a_worldPlayerScript.m_bChangePlayer = false;
		
		//get next Action state
		XmlNode xmlStateNode = null;
		int i;
		float fHpPercent = 0;
		int iStateNum = a_curMonsterData.m_listState.Count;
		for(i=0;i<iStateNum;i++){
			xmlStateNode = a_curMonsterData.m_listState[i];
			// The hp attribute is parsed as an integer once the % is stripped, so a fractional
			// percentage throws.
			fHpPercent = a_baseMonsterData.m_fHp*int.Parse(xmlStateNode.Attributes["hp"].Value.Replace("%",string.Empty))/100;
			if(a_curMonsterData.m_fHp >= fHpPercent){
				break;
			}
		}
		// Only a real phase change restarts the script; staying in the same phase continues from
		// the current index.
		if(a_curMonsterData.m_xmlStateNode != xmlStateNode){
			a_curMonsterData.m_iCurAction = 0;
		}
		a_curMonsterData.m_xmlStateNode = xmlStateNode;
		
		XmlNode xmlAction = getNextValueAction(goMonsterSpr);
		string strType = xmlAction.Attributes["type"].Value.ToUpper();
		a_curMonsterData.m_xmlAction = xmlAction;
		
		if(strType.Equals("DASH")){
			a_worldMonsterScript.m_state = WorldMonster.State.Dash;
		}else if(strType.Equals("DELAY")){
			a_worldMonsterScript.m_state = WorldMonster.State.Delay;
		}else if(strType.Equals("CHASE_ATTACK")){
			a_worldMonsterScript.m_state = WorldMonster.State.ChaseAttack;
		}else if(strType.Equals("CHASE_SHOOT")){
			a_worldMonsterScript.m_state = WorldMonster.State.ChaseShoot;
		}else if(strType.Equals("CIRCULAR")){
			a_worldMonsterScript.m_state = WorldMonster.State.Circular;
		}else if(strType.Equals("ARC")){
			a_worldMonsterScript.m_state = WorldMonster.State.Arc;
		}else if(strType.Equals("FLASH")){
			a_worldMonsterScript.m_state = WorldMonster.State.Flash;
		}else if(strType.Equals("FLASH_IN")){
			a_worldMonsterScript.m_state = WorldMonster.State.FlashIn;
		}else if(strType.Equals("FLASH_OUT")){
			a_worldMonsterScript.m_state = WorldMonster.State.FlashOut;
		}else if(strType.Equals("SKILL")){
			a_worldMonsterScript.m_state = WorldMonster.State.Skill;
		}
	}
	
	/// <summary>
	/// Ranged chase. The first call reads time, ranges and speeds. After that, each call flees at
	/// escape_spd while the player is within escape range, stands and shoots while within attack
	/// range, and otherwise walks closer. Escape is tested first, so when escape_dis is at least
	/// atk_dis the monster never shoots. After time seconds it stops and loads the next action.
	/// </summary>
	protected void handleActionChaseShoot(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		
		if(a_worldMonsterScript.m_chaseState == WorldMonster.ChaseState.End){
			float fTime = float.Parse(xmlAction.Attributes["time"].Value);
			float fAtkDis = float.Parse(xmlAction.Attributes["atk_dis"].Value);
			float fSpeed = float.Parse(xmlAction.Attributes["spd"].Value);
			float fEscapeDis = float.Parse(xmlAction.Attributes["escape_dis"].Value);
			float fEscapeSpeed = float.Parse(xmlAction.Attributes["escape_spd"].Value);
			changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
			a_worldMonsterScript.m_fChaseElapseTime = 0;
			a_worldMonsterScript.m_fChaseTargetTime = fTime;
			a_worldMonsterScript.m_fChaseSpeed = fSpeed;
			a_worldMonsterScript.m_fChaseAtkDis = fAtkDis;
			a_worldMonsterScript.m_fChaseEscapeDis = fEscapeDis;
			a_worldMonsterScript.m_fChaseEscapeSpeed = fEscapeSpeed;
			a_worldMonsterScript.m_chaseState = WorldMonster.ChaseState.Walk;
		}else if(a_worldMonsterScript.m_chaseState == WorldMonster.ChaseState.Walk){
			Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
			vPlayerPos = new Vector3(vPlayerPos.x,-vPlayerPos.y,vPlayerPos.z);
			Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
			vMonsterPos = new Vector3(vMonsterPos.x,-vMonsterPos.y,vMonsterPos.z);
			Vector3 vDeltaPos = new Vector3(vPlayerPos.x-vMonsterPos.x, vPlayerPos.y-vMonsterPos.y, 0);
			if(isPlayerInView(goMonsterSpr, a_worldMonsterScript.m_fChaseEscapeDis)){
				vDeltaPos.x = -vDeltaPos.x;
				vDeltaPos.y = -vDeltaPos.y;
				float fRotate = getAngle(vDeltaPos);
				setMonsterRotate(goMonsterSpr, fRotate);
				changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
				float speed = a_worldMonsterScript.m_fChaseEscapeSpeed/m_fFps;
				vDeltaPos.Normalize();
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = new Vector2(vDeltaPos.x*speed*m_fRBodySpd, -vDeltaPos.y*speed*m_fRBodySpd);
			}else if(isPlayerInView(goMonsterSpr, a_worldMonsterScript.m_fChaseAtkDis)){
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = Vector2.zero;
				float fRotate = getAngle(vDeltaPos);
				setMonsterRotate(goMonsterSpr, fRotate);
				doShootAttack(goMonsterSpr);
			}else{
				float fRotate = getAngle(vDeltaPos);
				setMonsterRotate(goMonsterSpr, fRotate);
				changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
				float speed = a_worldMonsterScript.m_fChaseSpeed/m_fFps;
				float dis = VectorMath.getInstance().magnitude(vDeltaPos);
				vDeltaPos.Normalize();
				// The step is cut to the remaining gap, so a monster 6 units away with a step of
				// 10 moves only 6.
				if(dis < speed){
					speed = dis;
				}
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = new Vector2(vDeltaPos.x*speed*m_fRBodySpd, -vDeltaPos.y*speed*m_fRBodySpd);
			}
			// The chase timer runs in all three branches, so time spent fleeing or shooting counts
			// toward the action's length.
			a_worldMonsterScript.m_fChaseElapseTime += m_fElapseTime;
			if(a_worldMonsterScript.m_fChaseElapseTime >= a_worldMonsterScript.m_fChaseTargetTime){
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = Vector2.zero;
				a_worldMonsterScript.m_chaseState = WorldMonster.ChaseState.End;
				doNextAction(goMonsterSpr);
			}
		}
	}

	// action... ChaseAttack
	protected void handleActionChaseAttack(GameObject goMonsterSpr){
		// Melee chase. The monster faces the player on every call. Within atk_dis, unless dazed or
		// feared, it stops and starts an attack; otherwise it walks closer at spd/60 per call,
		// capped at the gap. Starting the attack only arms the delayed hit that
		// handleMonsterAttack resolves.
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		
		if(a_worldMonsterScript.m_chaseState == WorldMonster.ChaseState.End){
			float fTime = float.Parse(xmlAction.Attributes["time"].Value);
			float fAtkDis = float.Parse(xmlAction.Attributes["atk_dis"].Value);
			float fSpeed = float.Parse(xmlAction.Attributes["spd"].Value);
			changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
			a_worldMonsterScript.m_fChaseElapseTime = 0;
			a_worldMonsterScript.m_fChaseTargetTime = fTime;
			a_worldMonsterScript.m_fChaseSpeed = fSpeed;
			a_worldMonsterScript.m_fChaseAtkDis = fAtkDis;
			a_worldMonsterScript.m_chaseState = WorldMonster.ChaseState.Walk;
		}else if(a_worldMonsterScript.m_chaseState == WorldMonster.ChaseState.Walk){
			Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
			vPlayerPos = new Vector3(vPlayerPos.x,-vPlayerPos.y,vPlayerPos.z);
			Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
			vMonsterPos = new Vector3(vMonsterPos.x,-vMonsterPos.y,vMonsterPos.z);
			Vector3 vDeltaPos = new Vector3(vPlayerPos.x-vMonsterPos.x, vPlayerPos.y-vMonsterPos.y, 0);
			float fRotate = getAngle(vDeltaPos);
			setMonsterRotate(goMonsterSpr, fRotate);
			changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
			if(!a_worldMonsterScript.m_bDaze && !a_worldMonsterScript.m_bFear
				&& isPlayerInView(goMonsterSpr, a_worldMonsterScript.m_fChaseAtkDis)){
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = Vector2.zero;
				doNormalAttack(goMonsterSpr, false);
			}else{
				float speed = a_worldMonsterScript.m_fChaseSpeed/m_fFps;
				float dis = VectorMath.getInstance().magnitude(vDeltaPos);
				vDeltaPos.Normalize();
				if(dis < speed){
					speed = dis;
				}
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = new Vector2(vDeltaPos.x*speed*m_fRBodySpd, -vDeltaPos.y*speed*m_fRBodySpd);
			}
			a_worldMonsterScript.m_fChaseElapseTime += m_fElapseTime;
			if(a_worldMonsterScript.m_fChaseElapseTime >= a_worldMonsterScript.m_fChaseTargetTime){
				Rigidbody2D rBody2D = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
				rBody2D.velocity = Vector2.zero;
				a_worldMonsterScript.m_chaseState = WorldMonster.ChaseState.End;
				doNextAction(goMonsterSpr);
			}
		}
	}
	
	/// <summary>
	/// Fires bullet_num bullets once the attack cooldown of atk_spd seconds has passed. All bullets
	/// of one volley get the same spawn point and aim, so they overlap.
	/// </summary>
	protected void doShootAttack(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		XmlNode xmlAction = a_curMonsterData.m_xmlAction;
		if(a_worldMonsterScript.m_fAttackElapseTime >= a_curMonsterData.m_fAtkSpd){
			a_worldMonsterScript.m_fAttackElapseTime = 0;
			if(!getAction(goMonsterSpr).Equals("attack")){
				changeAction(goMonsterSpr, "attack");
			}
			int iBulletNum = int.Parse(xmlAction.Attributes["bullet_num"].Value);
			int iBulletId = int.Parse(xmlAction.Attributes["bullet"].Value);
			int i;
			for(i=0;i<iBulletNum;i++){
				createBullet(goMonsterSpr, iBulletId, xmlAction);
			}
		}
	}
	
	/// <summary>
	/// Takes a bullet from the pool for this bullet id, filling the pool first if it is empty, and
	/// launches it from 32 units in front of the monster toward the player. Speed, size and range
	/// default to 640, 50 and 2000 when the action leaves them out.
	/// </summary>
	protected void createBullet(GameObject goMonsterSpr, int iBulletId, XmlNode xmlAction){
		float fBulletSpeed = 640;
		float fBulletSize = 50;
		float fBulletDis = 2000;
		if(xmlAction.Attributes["bullet_speed"] != null){
			fBulletSpeed = float.Parse(xmlAction.Attributes["bullet_speed"].Value);
		}
		if(xmlAction.Attributes["bullet_size"] != null){
			fBulletSize = float.Parse(xmlAction.Attributes["bullet_size"].Value);
		}
		if(xmlAction.Attributes["bullet_dis"] != null){
			fBulletDis = float.Parse(xmlAction.Attributes["bullet_dis"].Value);
		}
		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		vPlayerPos = new Vector3(vPlayerPos.x,-vPlayerPos.y,vPlayerPos.z);
		Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
		vMonsterPos = new Vector3(vMonsterPos.x,-vMonsterPos.y,vMonsterPos.z);
		Vector3 vDeltaPos = new Vector3(vPlayerPos.x-vMonsterPos.x, vPlayerPos.y-vMonsterPos.y, 0);
		vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
		vMonsterPos.x += vDeltaPos.x*32;  // calculate bullet entry pos by same direction
		vMonsterPos.y += vDeltaPos.y*32;
		if(ObjectPool.getInstance().getObjectNum("MBullet"+iBulletId) <= 0){
			addBulletPool(iBulletId);
		}
		GameObject goBulletSpr = ObjectPool.getInstance().popObject("MBullet"+iBulletId);
		goBulletSpr.GetComponent<Transform>().parent = m_goWorldScene.GetComponent<Transform>();
		// y is flipped back into scene space, and z is set to -20.
		goBulletSpr.GetComponent<Transform>().localPosition = new Vector3(vMonsterPos.x, -vMonsterPos.y, -20);
		goBulletSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		WorldBullet a_worldBulletScript = goBulletSpr.GetComponent<WorldBullet>();
		a_worldBulletScript.m_iBulletId = iBulletId;
		a_worldBulletScript.m_goMonsterSpr = goMonsterSpr;
		a_worldBulletScript.m_fSpeed = fBulletSpeed;
		a_worldBulletScript.m_fAtkDis = fBulletSize;
		a_worldBulletScript.m_fDistance = 0;
		a_worldBulletScript.m_fTotalDis = fBulletDis;
		// The bullet's angle and sprite rotation are fixed at launch; it does not home.
		a_worldBulletScript.m_fRotate = getAngle(vDeltaPos);
		a_worldBulletScript.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-a_worldBulletScript.m_fRotate, Vector3.forward);
		m_listBullet.Add(goBulletSpr);
		// The collider's entry position is given in flipped space and createBulletCollider flips
		// it back, so collider and sprite start at the same point.
		goBulletSpr.AddComponent<WorldCollider>().m_goColliderSpr = createBulletCollider(goBulletSpr, new Vector3(vMonsterPos.x, vMonsterPos.y, 0), a_worldBulletScript.m_fAtkDis);
	}
	
	/// <summary>
	/// Bullet counterpart of createEffectCollider: a trigger circle of radius size/2 on the
	/// WorldMBullet layer, with no gravity, no drag and fixed rotation, tagged MBullet with the
	/// bullet as its parent.
	/// </summary>
	protected GameObject createBulletCollider(GameObject goBulletSpr, Vector3 vEntryPos, float fSize){
		GameObject goColliderSpr = new GameObject("MBulletCollider");
		goColliderSpr.layer = LayerMask.NameToLayer("WorldMBullet");
		goColliderSpr.GetComponent<Transform>().parent = m_goColliderScene.GetComponent<Transform>();
		goColliderSpr.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
		goColliderSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		CircleCollider2D colliderScript = goColliderSpr.AddComponent<CircleCollider2D>();
		colliderScript.center = new Vector2(0f, 0f);
		colliderScript.radius = fSize/2;
		colliderScript.isTrigger = true;
		Rigidbody2D rBody2D = goColliderSpr.AddComponent<Rigidbody2D>();
		rBody2D.drag = 0f;
		rBody2D.angularDrag = 0;
		rBody2D.fixedAngle = true;
		rBody2D.gravityScale = 0f;
		WorldColliderHit a_worldColliderHitScript = goColliderSpr.AddComponent<WorldColliderHit>();
		a_worldColliderHitScript.m_goParent = goBulletSpr;
		a_worldColliderHitScript.m_collType = WorldColliderHit.ColliderType.MBullet;
		return goColliderSpr;
	}
	
	/// <summary>
	/// Registers a pool entry under "MBullet"+id that clones the bullet prefab and gives each clone
	/// a sprite playing the still action from the bullet table. The XML node and texture name are
	/// captured when the entry is registered.
	/// </summary>
	protected void addBulletPool(int iBulletId){
		XmlNode xmlBullet = XMLManager.getInstance().getElementById(m_xmlBulletRoot, iBulletId.ToString());
		string strTexName = xmlBullet.Attributes["tex_name"].Value;
		ObjectPool.getInstance().addObject("MBullet"+iBulletId, "Prefabs/World/BulletSpr", (GameObject goClone)=>{
			WorldBullet a_worldBulletScript = goClone.GetComponent<WorldBullet>();
			GameSprite a_gameSpriteScript =	a_worldBulletScript.m_goSpr.AddComponent<GameSprite>();
			a_gameSpriteScript.m_strAction = "still";
			a_gameSpriteScript.initSprite(xmlBullet, UpdateManager.getInstance().getSpriteAsset(strTexName));
			a_gameSpriteScript.play();
			return goClone;
		});
	}
	
	// action... attack
	protected void handleMonsterAttack(GameObject goMonsterSpr){
		// Resolves an armed melee attack 0.2 s after it started and rechecks the range at that
		// moment, so a player who steps out of atk_dis in time takes no damage. The attack is
		// disarmed either way.
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		a_worldMonsterScript.m_fAttackDelayElapseTime += m_fElapseTime;
		if(a_worldMonsterScript.m_fAttackDelayElapseTime >= 0.2f){
			a_worldMonsterScript.m_fAttackDelayElapseTime = 0;
			if(isPlayerInView(goMonsterSpr, a_curMonsterData.m_fAtkDis)){
				doNormalAttackDamage(goMonsterSpr);
			}
			a_worldMonsterScript.m_attackState = WorldMonster.AttackState.End;
		}
	}
	
	/// <summary>
	/// Starts a normal attack once m_fAttackElapseTime reaches the monster's attack speed, and
	/// restarts the cooldown. The attack animation lasts the attack speed, but no longer than 0.5
	/// s. An instant attack deals damage now; any other arms the 0.2 s delayed hit. An atk_spd of
	/// 1.2 means at most one attack every 1.2 s, with a 0.5 s animation.
	/// </summary>
	protected void doNormalAttack(GameObject goMonsterSpr, bool bInstant){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		if(a_worldMonsterScript.m_fAttackElapseTime >= a_curMonsterData.m_fAtkSpd){
			a_worldMonsterScript.m_fAttackElapseTime = 0;
			if(!getAction(goMonsterSpr).Equals("attack")){
				float fTime = a_curMonsterData.m_fAtkSpd;
				fTime = Mathf.Min(fTime, 0.5f);
				changeAction(goMonsterSpr, "attack", fTime);
			}
			if(bInstant){
				doNormalAttackDamage(goMonsterSpr);
			}else{
				a_worldMonsterScript.m_fAttackDelayElapseTime = 0;
				a_worldMonsterScript.m_attackState = WorldMonster.AttackState.Attack;
			}
		}
	}
	
	/// <summary>
	/// Resolves a skill hit on the player from a copy of the monster's current stats, so M_STATUS
	/// and M_TRANSFORM effects change only this hit, while buffs and P_STATUS write to live data.
	/// Effects apply before the miss roll, so they land even on a miss. The player gains 2 RP per
	/// hit, up to the max.
	/// </summary>
	protected bool doSkillAttackDamage(SkillData skillData, GameObject goMonsterSpr){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		
		MonsterData a_monsterData = new MonsterData();
		a_monsterData.rebaseStatus(a_curMonsterData);
		
		a_curTeamData.m_fRp = Mathf.Min(a_curTeamData.m_fRp+2, a_curTeamData.m_fMaxRp);
		a_worldPlayerScript.m_fRpElapseTime = 0;
		
		a_worldPlayerScript.m_goAttackMonsterSpr = goMonsterSpr;
		handleSkillEffect(goMonsterSpr, skillData, a_monsterData);
		if(isMiss(a_monsterData, a_curTeamData)){
			showMissText();
			return true;
		}
		int iTotalDmg = getTotalDmg(a_monsterData, a_curTeamData);
		a_curTeamData.m_fHp -= iTotalDmg;
		showDmgText(iTotalDmg);
		
		if(a_curTeamData.m_fHp <= 0){
			if(!a_worldPlayerScript.m_bDead){
				a_worldPlayerScript.m_bDead = true;
				showDeadEffect();
			}
		}else{
			showHurtEffect();
			// The push chance is a percentage: a rounded roll of 1–100 at or below m_fPush pushes
			// the player by m_fPushDis, so a push of 30 triggers about 30% of the time.
			if(skillData.m_fPush != 0){
				float fPushNum = Mathf.RoundToInt(UnityEngine.Random.Range(1f,100f));
				if(fPushNum <= skillData.m_fPush){
					pushPlayer(goMonsterSpr,skillData.m_fPushDis);
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Treats the monster's hit minus the player's agility as a hit chance in percent. Hit 95 and
	/// agi 15 give 80, so rolls above 80 miss, about 20% of attacks. A negative difference becomes
	/// 0, and then every roll misses.
	/// </summary>
	protected bool isMiss(MonsterData monsterData, TeamData teamData){
		float fMissRate = monsterData.m_fHit - teamData.m_fAgi;
		fMissRate = Mathf.Max(0, fMissRate);
		float missNum = UnityEngine.Random.Range(1f, 100f);
		return !(missNum <= fMissRate);
	}
	
	/// <summary>
	/// The physical and magical parts each scale attack by attack/(attack+2·defence): atk 100
	/// against def 50 gives 100·100/200 = 50. Each element adds the monster's value, reduced by the
	/// player's per-mille resistance capped at 1000, so fire 80 against resistance 250 adds 60. The
	/// sum goes through both damage multipliers. A crit (roll at or below cri) multiplies by
	/// cri_dmg + 0.5, so 110 with cri_dmg 1.5 becomes 220. The result is floored and at least 1.
	/// </summary>
	protected int getTotalDmg(MonsterData monsterData, TeamData teamData){
		float fBaseMAtk = monsterData.m_fAtk*(monsterData.m_fAtk/Mathf.Max(1,(monsterData.m_fAtk+teamData.m_fDef*2)));
		float fBaseMAts = monsterData.m_fAts*(monsterData.m_fAts/Mathf.Max(1,(monsterData.m_fAts+teamData.m_fAdf*2)));
		float fBaseFireEle = monsterData.m_fFireEle;
		float fBaseWaterEle = monsterData.m_fWaterEle;
		float fBaseEarthEle = monsterData.m_fEarthEle;
		float fBaseWindEle = monsterData.m_fWindEle;
		
		fBaseFireEle = Mathf.Max(0, fBaseFireEle);
		fBaseWaterEle = Mathf.Max(0, fBaseWaterEle);
		fBaseEarthEle = Mathf.Max(0, fBaseEarthEle);
		fBaseWindEle = Mathf.Max(0, fBaseWindEle);
		
		// The player's resistances are clamped in place on the team data passed in, not only for
		// this calculation.
		teamData.m_fFireEle = Mathf.Min(teamData.m_fFireEle, 1000);
		teamData.m_fWaterEle = Mathf.Min(teamData.m_fWaterEle, 1000);
		teamData.m_fEarthEle = Mathf.Min(teamData.m_fEarthEle, 1000);
		teamData.m_fWindEle = Mathf.Min(teamData.m_fWindEle, 1000);
		float fFinalFireEleMul = 1-teamData.m_fFireEle/1000;
		float fFinalWaterEleMul = 1-teamData.m_fWaterEle/1000;
		float fFinalEarthEleMul = 1-teamData.m_fEarthEle/1000;
		float fFinalWindEleMul = 1-teamData.m_fWindEle/1000;
		float fEleFireDmg = fBaseFireEle*fFinalFireEleMul;
		float fEleWaterDmg = fBaseWaterEle*fFinalWaterEleMul;
		float fEleEarthDmg = fBaseEarthEle*fFinalEarthEleMul;
		float fEleWindDmg = fBaseWindEle*fFinalWindEleMul;
		
		fBaseMAtk = Mathf.Max(0, fBaseMAtk*monsterData.m_fAtkDmgMultiply);
		fBaseMAts = Mathf.Max(0, fBaseMAts*monsterData.m_fAtsDmgMultiply);
		float fTotalDmg = fBaseMAtk + fBaseMAts + fEleFireDmg + fEleWaterDmg + fEleEarthDmg + fEleWindDmg;
		fTotalDmg = Mathf.Max(0, fTotalDmg*monsterData.m_fDmgMultiply*teamData.m_fTakeDmgMultiply);
		float chance = UnityEngine.Random.Range(1f, 100f);
		bool bCriDmg = chance <= monsterData.m_fCri;
		if(bCriDmg){
			fTotalDmg = fTotalDmg*(monsterData.m_fCriDmg+0.5f);
		}
		int iTotalDmg = Mathf.FloorToInt(fTotalDmg);
		iTotalDmg = Mathf.Max(1, iTotalDmg);
		return iTotalDmg;
	}
	
	/// <summary>
	/// Same resolution as a skill hit, without skill effects; the push chance and push distance
	/// come from the monster's own stats.
	/// </summary>
	protected bool doNormalAttackDamage(GameObject goMonsterSpr){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		
		MonsterData a_monsterData = new MonsterData();
		a_monsterData.rebaseStatus(a_curMonsterData);
		a_curTeamData.m_fRp = Mathf.Min(a_curTeamData.m_fRp+2, a_curTeamData.m_fMaxRp);
		a_worldPlayerScript.m_fRpElapseTime = 0;
		a_worldPlayerScript.m_goAttackMonsterSpr = goMonsterSpr;
		if(isMiss(a_monsterData, a_curTeamData)){
			showMissText();
			return true;
		}
		int iTotalDmg = getTotalDmg(a_monsterData, a_curTeamData);
		a_curTeamData.m_fHp -= iTotalDmg;
		showDmgText(iTotalDmg);
		
		if(a_curTeamData.m_fHp <= 0){
			if(!a_worldPlayerScript.m_bDead){
				a_worldPlayerScript.m_bDead = true;
				showDeadEffect();
			}
		}else{
			showHurtEffect();
			if(a_monsterData.m_fPush != 0){
				float fPushNum = Mathf.RoundToInt(UnityEngine.Random.Range(1f,100f));
				if(fPushNum <= a_monsterData.m_fPush){
					pushPlayer(goMonsterSpr, a_monsterData.m_fPushDis);
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Applies each effect child of the skill, looked up by the ids "0" to n−1. Monster-side stat
	/// changes go to the per-hit copy passed in; player status and both kinds of buff change live
	/// data.
	/// </summary>
	protected void handleSkillEffect(GameObject goMonsterSpr, SkillData skillData, MonsterData curMonsterData){
		XmlNode xmlEffectsNode = skillData.m_xmlEffect;
		
		int iNodeNum = xmlEffectsNode.ChildNodes.Count;
		
		XmlNode xmlEffectNode = null;
		string strEffectType = null;
		int i = 0;
		for(i=0;i<iNodeNum;i++){
			xmlEffectNode = XMLManager.getInstance().getElementById(xmlEffectsNode, i.ToString());
			strEffectType = xmlEffectNode.Attributes["type"].Value.ToUpper();
			if(strEffectType.Equals("M_STATUS")){
				handleMonsterStatusEffect(goMonsterSpr, curMonsterData, xmlEffectNode);
			}else if(strEffectType.Equals("P_STATUS")){
				handlePlayerStatusEffect(m_goPlayerSpr, xmlEffectNode);
			}else if(strEffectType.Equals("M_TRANSFORM")){
				handleMonsterTransformEffect(goMonsterSpr, curMonsterData, xmlEffectNode);
			}else if(strEffectType.Equals("M_BUFF")){
				handleMonsterBuffEffect(goMonsterSpr, xmlEffectNode);
			}else if(strEffectType.Equals("P_BUFF")){
				handlePlayerBuffEffect(m_goPlayerSpr, xmlEffectNode);
			}
		}
	}
	
	/// <summary>
	/// Adds to one stat (des) either a flat value or a percentage of another base stat (src). With
	/// src ATK, des DEF and value "50%", a base ATK of 200 adds 100 to DEF.
	/// </summary>
	protected void handleMonsterTransformEffect(GameObject goMonsterSpr, MonsterData curMonsterData, XmlNode xmlEffect){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		string strSrcMonsterValName = xmlEffect.Attributes["src"].Value.ToUpper();
		string strDesMonsterValName = xmlEffect.Attributes["des"].Value.ToUpper();
		string strDesMonsterVal = xmlEffect.Attributes["value"].Value.ToUpper();
		float desMonsterBaseVal = SkillManager.getInstance().getMonsterValue(curMonsterData, strDesMonsterValName);
		if(strDesMonsterVal.IndexOf("%") != -1){
			float srcMonsterBaseVal = SkillManager.getInstance().getMonsterValue(a_baseMonsterData, strSrcMonsterValName);
			desMonsterBaseVal += srcMonsterBaseVal*(float.Parse(strDesMonsterVal.Replace("%",string.Empty))/100);
		}else{
			desMonsterBaseVal += float.Parse(strDesMonsterVal);
		}
		SkillManager.getInstance().setMonsterValue(curMonsterData, strDesMonsterValName, desMonsterBaseVal);
	}

	/// <summary>
	/// Builds the buff from the node and merges it into the monster's live current buff list.
	/// </summary>
	protected void handleMonsterBuffEffect(GameObject goMonsterSpr, XmlNode xmlEffect){
		BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		MonsterData a_curMonsterData = a_baseMonsterData.m_curData;
		addBuff(a_curMonsterData.m_listBuff, buffData);
	}
	
	/// <summary>
	/// Builds the buff from the node and merges it into the player's current buff list, which
	/// doPlayerBuff ticks.
	/// </summary>
	protected void handlePlayerBuffEffect(GameObject goPlayerSpr, XmlNode xmlEffect){
		BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
		WorldPlayer a_worldPlayerScript = goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		addBuff(a_curTeamData.m_listBuff, buffData);
	}
	
	/// <summary>
	/// Two buffs match when they share a buff id and every attribute of A, apart from the listed
	/// bookkeeping ones, has the same string value in B. Only A's attributes are checked, so extra
	/// attributes in B do not prevent a match.
	/// </summary>
	protected bool isSameBuff(BuffData buffDataA, BuffData buffDataB){
		if(buffDataA.m_iBuffId != buffDataB.m_iBuffId){
			return false;
		}
		XmlNode xmlAttr = null;
		string strAttrName = null;
		string strAttrValue = null;
		int i = 0;
		int iAttrNum = buffDataA.m_xmlEffect.Attributes.Count;
		for(i=0;i<iAttrNum;i++){
			xmlAttr = buffDataA.m_xmlEffect.Attributes.Item(i);
			strAttrName = xmlAttr.Name;
			strAttrValue = xmlAttr.Value;
			if(strAttrName.Equals("spr_id")
				|| strAttrName.Equals("buff_id")
				|| strAttrName.Equals("id")
				|| strAttrName.Equals("name")
				|| strAttrName.Equals("type")
				|| strAttrName.Equals("duration")
				|| strAttrName.Equals("is_harm")){
				continue;
			}else if(buffDataB.m_xmlEffect == null || buffDataB.m_xmlEffect.Attributes == null
				|| buffDataB.m_xmlEffect.Attributes[strAttrName] == null
				|| !buffDataB.m_xmlEffect.Attributes[strAttrName].Value.Equals(strAttrValue)){
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// A matching buff is merged by adding the new duration to the old one; its elapsed time is
	/// kept, so 5 s plus 5 s lasts 10 s from the first buff's start. Without a match, the new buff
	/// is appended.
	/// </summary>
	protected void addBuff(List<BuffData> listBuff, BuffData buffDataB){
		BuffData buffDataA = null;
		int i = 0;
		bool bExist = false;
		int iBuffNum = listBuff.Count;
		for(i=0;i<iBuffNum;i++){
			buffDataA = listBuff[i];
			if(isSameBuff(buffDataA, buffDataB)){
				buffDataA.m_fDuration += buffDataB.m_fDuration;
				bExist = true;
				break;
			}
		}
		if(!bExist){
			listBuff.Add(buffDataB);
		}
	}
	
	/// <summary>
	/// For each listed stat present in the node, adds a flat value or a percentage of the base team
	/// value to the current value, never going below 0. atk "-20%" with base 500 and current 600
	/// gives 500.
	/// </summary>
	protected void handlePlayerStatusEffect(GameObject goPlayerSpr, XmlNode xmlEffect){
		string[] percentAttributes = {
			"atk", "def", "ats", "adf","agi", "spd",
			"hit", "cri", "cri_dmg",
			"atk_dis", "atk_spd",
			"fire_ele", "water_ele", "wind_ele", "earth_ele",
			"view_dis",
			"ele_dmg_multiply", "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply",
			"dmg_multiply",
			"max_hp", "max_mp", "max_sp", "max_tp", "max_rp",
			"cd"
		};
		
		WorldPlayer a_worldPlayerScript = goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData a_baseTeamData = a_worldPlayerScript.m_baseTeamData;
		TeamData a_curTeamData = a_baseTeamData.m_curData;
		
		int i = 0;
		float baseSrcVal = 0;
		float baseDesVal = 0;
		string pAttr = null;
		string strPlayerVal = null;
		int attrNum = percentAttributes.Length;
		for(i=0;i<attrNum;i++){
			pAttr = percentAttributes[i];
			if(xmlEffect.Attributes[pAttr] == null){continue;}
			strPlayerVal = xmlEffect.Attributes[pAttr].Value;
			baseDesVal = SkillManager.getInstance().getPlayerValue(a_curTeamData, pAttr.ToUpper());
			if(strPlayerVal.IndexOf("%") != -1){
				baseSrcVal = SkillManager.getInstance().getPlayerValue(a_baseTeamData, pAttr.ToUpper());
				baseDesVal += baseSrcVal*(float.Parse(strPlayerVal.Replace("%",string.Empty))/100);
			}else{
				baseDesVal += float.Parse(strPlayerVal);
			}
			baseDesVal = Mathf.Max(0, baseDesVal);
			SkillManager.getInstance().setPlayerValue(a_curTeamData, pAttr.ToUpper(), baseDesVal);
		}
	}
	
	/// <summary>
	/// Monster counterpart, limited to combat stats and max_hp. It writes into the MonsterData
	/// passed in, which for skill hits is the per-hit copy.
	/// </summary>
	protected void handleMonsterStatusEffect(GameObject goMonsterSpr, MonsterData curMonsterData, XmlNode xmlEffect){
		string[] percentAttributes = {
			"atk", "def", "ats", "adf","agi", "spd",
			"hit", "cri", "cri_dmg",
			"atk_dis", "atk_spd",
			"fire_ele", "water_ele", "wind_ele", "earth_ele",
			"view_dis",
			"ele_dmg_multiply", "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply",
			"dmg_multiply",
			"max_hp"
		};
		
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		MonsterData a_baseMonsterData = a_worldMonsterScript.m_baseMonsterData;
		
		int i = 0;
		float baseSrcVal = 0;
		float baseDesVal = 0;
		string mAttr = null;
		string strMonsterVal = null;
		int attrNum = percentAttributes.Length;
		for(i=0;i<attrNum;i++){
			mAttr = percentAttributes[i];
			if(xmlEffect.Attributes[mAttr] == null){continue;}
			strMonsterVal = xmlEffect.Attributes[mAttr].Value;
			baseDesVal = SkillManager.getInstance().getMonsterValue(curMonsterData, mAttr.ToUpper());
			if(strMonsterVal.IndexOf("%") != -1){
				baseSrcVal = SkillManager.getInstance().getMonsterValue(a_baseMonsterData, mAttr.ToUpper());
				baseDesVal += baseSrcVal*(float.Parse(strMonsterVal.Replace("%",string.Empty))/100);
			}else{
				baseDesVal += float.Parse(strMonsterVal);
			}
			baseDesVal = Mathf.Max(0, baseDesVal);
			SkillManager.getInstance().setMonsterValue(curMonsterData, mAttr.ToUpper(), baseDesVal);
		}
	}
		
	/// <summary>
	/// Flinch feedback: shifts the player's facing node 10 units against its facing direction,
	/// tints the sprite red and plays the defend sprite. When that sprite ends, the node and colour
	/// are restored and the sprite is destroyed.
	/// </summary>
	protected void showHurtEffect(){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		Vector3 vDeltaPos = a_worldPlayerScript.m_vDirect;
		a_worldPlayerScript.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(-vDeltaPos.x*10, -vDeltaPos.y*10, -0.005f);
		GeneralManager.getInstance().setColor(a_worldPlayerScript.m_goSpr, 1,0,0,1);
		GameObject goDefendSpr = (GameObject)Instantiate(m_goDefendSprPrefab, new Vector3(0,0,0), Quaternion.identity);
		goDefendSpr.GetComponent<Transform>().parent = a_worldPlayerScript.m_goEffect.GetComponent<Transform>();
		goDefendSpr.GetComponent<Transform>().localPosition = new Vector3(0,0,-400);
		goDefendSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		goDefendSpr.GetComponentInChildren<GameSprite>().addEndCallback((GameObject gameObject2)=>{
			UnityEngine.Object.Destroy(goDefendSpr);
			a_worldPlayerScript.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(0,0,-0.005f);
			GeneralManager.getInstance().setColor(a_worldPlayerScript.m_goSpr, 1,1,1,1);
		});
		m_gameMain.playAudioFx("fx6");
	}
	
	/// <summary>
	/// Adds knockback along the monster-to-player direction, scaled by the push distance, with y
	/// converted back from the flipped space. It then plays a hurt animation chosen by the push
	/// angle: up to 45° is top, over 135° is bot, otherwise left, mirrored for positive angles.
	/// </summary>
	protected void pushPlayer(GameObject goMonsterSpr, float fPushDis){
		Vector3 vPushDeltaPos = getTargetDeltaPos(goMonsterSpr);
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		a_worldPlayerScript.m_vPush.x += vPushDeltaPos.x*fPushDis;
		a_worldPlayerScript.m_vPush.y -= vPushDeltaPos.y*fPushDis;
		
		float fPushAngle = getAngle(vPushDeltaPos);
		float fPushAbsAngle = Mathf.Abs(fPushAngle);
		string strDirect = "top";
		if(fPushAbsAngle <= 45){
			strDirect = "top";
		}else if(fPushAbsAngle>45 && fPushAbsAngle <= 135){
			strDirect = "left";
			if(fPushAngle > 0){
				a_worldPlayerScript.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1,1,1);
			}else{
				a_worldPlayerScript.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1,1,1);
			}
		}else{
			strDirect = "bot";
		}
		string strAction = "hurt_"+strDirect;
		GameSprite a_spriteScript = a_worldPlayerScript.m_goSpr.GetComponent<GameSprite>();
		a_spriteScript.changeAction(strAction, 0, true);
	}
	
	/// <summary>
	/// Hides the player sprite and plays a death sprite that destroys itself when done; nothing
	/// here shows the player sprite again.
	/// </summary>
	protected void showDeadEffect(){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		a_worldPlayerScript.m_goSpr.SetActive(false);
		GameObject goDeadSpr = (GameObject)Instantiate(m_goDeadSprPrefab, new Vector3(0,0,0), Quaternion.identity);
		goDeadSpr.GetComponent<Transform>().parent = a_worldPlayerScript.m_goEffect.GetComponent<Transform>();
		goDeadSpr.GetComponent<Transform>().localPosition = new Vector3(0,0,-400);
		goDeadSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		goDeadSpr.GetComponentInChildren<GameSprite>().addEndCallback((GameObject gameObject2)=>{
			UnityEngine.Object.Destroy(goDeadSpr);
		});
	}
	
	/// <summary>
	/// Floating MISS text that rises from 90 to 150 over 0.5 s and is then destroyed.
	/// </summary>
	protected void showMissText(){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		GameObject goDmgText = (GameObject)Instantiate(m_goDmgTextPrefab, new Vector3(0,0,0), Quaternion.identity);
		goDmgText.GetComponent<Transform>().parent = a_worldPlayerScript.m_goEffect.GetComponent<Transform>();
		goDmgText.GetComponent<Transform>().localPosition = new Vector3(0,115,-400);
		goDmgText.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		TextMesh fontScript = goDmgText.GetComponentInChildren<TextMesh>();
		fontScript.characterSize = 5;
		fontScript.text = "MISS";
		
		goDmgText.AddComponent<TweenNode>().addParams("posY", 90, 150).setDuration(0.5f).addEndCallback((GameObject gameObject2)=>{
			UnityEngine.Object.Destroy(goDmgText);
		});
	}
	
	/// <summary>
	/// Floating damage number, sized and coloured by magnitude. 12345 falls in the 10000 tier, so
	/// it is drawn at size 9 in red and rises from 115 to 200. Values below 1000 keep size 5 and
	/// the prefab's colour.
	/// </summary>
	protected void showDmgText(int iTotalDmg){
		WorldPlayer a_worldPlayerScript = m_goPlayerSpr.GetComponent<WorldPlayer>();
		GameObject goDmgText = (GameObject)Instantiate(m_goDmgTextPrefab, new Vector3(0,0,0), Quaternion.identity);
		goDmgText.GetComponent<Transform>().parent = a_worldPlayerScript.m_goEffect.GetComponent<Transform>();
		goDmgText.GetComponent<Transform>().localPosition = new Vector3(0,115,-400);
		goDmgText.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		TextMesh fontScript = goDmgText.GetComponentInChildren<TextMesh>();
		float offset = 0;
		fontScript.characterSize = 5;
		if(iTotalDmg >= 100000){
			offset = 90;
			fontScript.characterSize = 11;
			GeneralManager.getInstance().setTextColor(fontScript.gameObject, 1,0, 1,	1);
		}else if(iTotalDmg >= 10000){
			offset = 50;
			fontScript.characterSize = 9;
			GeneralManager.getInstance().setTextColor(fontScript.gameObject, 1,0,0,1);
		}else if(iTotalDmg >= 1000){
			offset = 10;
			fontScript.characterSize = 7;
			GeneralManager.getInstance().setTextColor(fontScript.gameObject, 1,1,0,1);
		}
		fontScript.text = iTotalDmg+"";
		
		goDmgText.AddComponent<TweenNode>().addParams("posY", 115, 150+offset).setDuration(0.5f).addEndCallback((GameObject gameObject2)=>{
			UnityEngine.Object.Destroy(goDmgText);
		});
	}
	
	/// <summary>
	/// Point 200 units from the player at angle 360 − rotate, after moving a negative rotation into
	/// 0–360. Rotate −90 becomes 270, which gives (player.x + 200, player.y) in flipped space.
	/// </summary>
	protected Vector3 getCircularStartPos(float fRotate){
		Vector3 vStartPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		vStartPlayerPos = new Vector3(vStartPlayerPos.x, -vStartPlayerPos.y, vStartPlayerPos.z);
		float radius = 200;
		// calculate last monster rotate
		if(fRotate < 0){
			fRotate += 360;
		}
		float circularReverseAngle = 360-fRotate;
		
		Vector3 vCircularStartPos = new Vector3(
			vStartPlayerPos.x+Mathf.Sin(circularReverseAngle*m_fDegToRad)*radius,
			vStartPlayerPos.y+Mathf.Cos(circularReverseAngle*m_fDegToRad)*radius,
			0);
		return vCircularStartPos;
	}
	
	/// <summary>
	/// Runs in three phases. End computes a start point 200 units from the player and clears the
	/// progress counters. OnPos moves the transform toward that point until it is within one step
	/// on both axes. Start turns the facing angle by spd/60 degrees per call around the player's
	/// current position until 180° of progress is made, then returns to End. With m_bCircularLeft
	/// false and spd 120, that is 2° per call, so the half circle ends on the 90th call.
	/// </summary>
	protected void handleActionCircular(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponentInChildren<WorldMonster>();
		
		if(a_worldMonsterScript.m_circularState == WorldMonster.CircularState.End){
			// set start pos
			Vector3 vStartPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
			vStartPlayerPos = new Vector3(vStartPlayerPos.x, -vStartPlayerPos.y, vStartPlayerPos.z);
			float radius = 200;
			// calculate last monster rotate
			float fRotate = a_worldMonsterScript.m_fRotate;
			if(fRotate < 0){
				fRotate += 360;
			}
			float circularReverseAngle = 360-fRotate;
			
			// Same placement as getCircularStartPos, using the monster's last facing angle.
			a_worldMonsterScript.m_vCircularStartPos = new Vector3(
				vStartPlayerPos.x+Mathf.Sin(circularReverseAngle*m_fDegToRad)*radius,
				vStartPlayerPos.y+Mathf.Cos(circularReverseAngle*m_fDegToRad)*radius,
				0);
			
			a_worldMonsterScript.m_fCurCircularRotate = 0;
			a_worldMonsterScript.m_fTargetCircularRotate = 180;
			a_worldMonsterScript.m_bRotateLeft = false;
			a_worldMonsterScript.m_vCircularPlayerPos = vStartPlayerPos;
			a_worldMonsterScript.m_circularState = WorldMonster.CircularState.OnPos;
		}
		if(a_worldMonsterScript.m_circularState == WorldMonster.CircularState.OnPos){
			Vector3 vCurMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
			vCurMonsterPos = new Vector3(vCurMonsterPos.x, -vCurMonsterPos.y, vCurMonsterPos.z);
			Vector3 vCircularStartPos = a_worldMonsterScript.m_vCircularStartPos;
			MonsterData a_curMonsterData = a_worldMonsterScript.m_baseMonsterData.m_curData;
			float speed = a_curMonsterData.m_fSpd/m_fFps;
			speed = Mathf.Min(speed, m_fMaxSpeed);
			
			Vector3 vDeltaPos = new Vector3(vCircularStartPos.x-vCurMonsterPos.x, vCircularStartPos.y-vCurMonsterPos.y, 0);
			if(Mathf.Abs(vDeltaPos.x) < speed && Mathf.Abs(vDeltaPos.y) < speed){
				a_worldMonsterScript.m_circularState = WorldMonster.CircularState.Start;
			}else{
				vCurMonsterPos.x += vDeltaPos.x/speed;
				vCurMonsterPos.y += vDeltaPos.y/speed;
				goMonsterSpr.GetComponent<Transform>().localPosition = new Vector3(vCurMonsterPos.x, -vCurMonsterPos.y, 0);
			}
		}
		if(a_worldMonsterScript.m_circularState == WorldMonster.CircularState.Start){
			Vector3 vCurPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
			vCurPlayerPos = new Vector3(vCurPlayerPos.x, -vCurPlayerPos.y, vCurPlayerPos.z);
			MonsterData a_curMonsterData = a_worldMonsterScript.m_baseMonsterData.m_curData;
			float speed = a_curMonsterData.m_fSpd/m_fFps;
			speed = Mathf.Min(speed, m_fMaxSpeed);
			float fRotate = a_worldMonsterScript.m_fRotate;
			if(fRotate < 0){
				fRotate += 360;
			}
			
			if(a_worldMonsterScript.m_bCircularLeft){
				fRotate += speed;
			}else{
				fRotate -= speed;
			}
			fRotate = fRotate%360;
			
			float circularReverseAngle = 360-fRotate;
			
			if(a_worldMonsterScript.m_bCircularLeft){
				a_worldMonsterScript.m_fCurCircularRotate -= speed;
			}else{
				a_worldMonsterScript.m_fCurCircularRotate += speed;
			}
			float radius = 200;
			Vector3 vDestPos = new Vector3(
				vCurPlayerPos.x+Mathf.Sin(circularReverseAngle*m_fDegToRad)*radius,
				vCurPlayerPos.y+Mathf.Cos(circularReverseAngle*m_fDegToRad)*radius,
				0);
			// Progress is measured separately from the facing angle, so the wrap at 360 does not
			// affect when the half circle ends.
			if(Mathf.Abs(a_worldMonsterScript.m_fTargetCircularRotate - a_worldMonsterScript.m_fCurCircularRotate) < speed){
				a_worldMonsterScript.m_circularState = WorldMonster.CircularState.End;
			}else{
				a_worldMonsterScript.m_fRotate = fRotate;
				a_worldMonsterScript.GetComponent<Transform>().localPosition = new Vector3(vDestPos.x, -vDestPos.y, 0);
			}
		}
	}
	
	/// <summary>
	/// Copies the collider's position onto the monster and derives z from y over the squared cell
	/// size, so depth follows the vertical position. Cell size 64 and y −640 give z −0.15625.
	/// </summary>
	protected void updateMonsterPos(GameObject goMonsterSpr){
		GameObject goColliderSpr = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr;
		Vector3 vColliderPos = goColliderSpr.GetComponent<Transform>().localPosition;
		float fDisZ = vColliderPos.y/Mathf.Pow(m_fCellSize,2);
		goMonsterSpr.GetComponent<Transform>().localPosition = new Vector3(vColliderPos.x, vColliderPos.y, fDisZ);
	}
	
	/// <summary>
	/// Current action name with one trailing lowercase suffix removed, so attack_left gives attack
	/// and direction variants compare equal to their base action.
	/// </summary>
	protected string getAction(GameObject goMonsterSpr){
		WorldMonster a_worldMonsterScript = goMonsterSpr.GetComponent<WorldMonster>();
		GameSprite gameSpriteScript = a_worldMonsterScript.m_goSpr.GetComponent<GameSprite>();
		return System.Text.RegularExpressions.Regex.Replace(gameSpriteScript.m_strAction, "_[a-z]+$", string.Empty);
	}
}
