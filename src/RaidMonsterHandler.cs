/*
 * Drives the monsters of a raid battle: once the attached RaidGameBattle, RaidGameMap,
 * RaidPlayerMap and RaidMonsterMap all report Ready, doProcess copies shared scene objects, lists
 * and XML roots from them, then on each call updates monsters, then monster bullets, then released
 * skill effects. Each monster runs a script of XML action nodes, grouped into states chosen by HP
 * thresholds; doNextAction picks the next node and sets the monster's state, handleMonsterAI sends
 * it to a per-state handler, and doIFAction can branch into IF/ELSE blocks. Handlers move physics
 * colliders by velocity, and the sprites are then moved onto their colliders. Damage, miss rolls,
 * RP gain and hurt or dead effects apply only to the local player (m_goPlayerSpr); other raid
 * players in range only get hit visuals. resetStatus (rebasing monster stats) and doPlayerBuff
 * (ticking buffs on every raid player) are separate public entry points that also wait for Ready.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Expects RaidGameBattle, RaidMonsterMap, RaidGameMap and RaidPlayerMap on the same GameObject;
/// Start fetches them with GetComponent and every later method uses them without null checks.
/// </summary>
public class RaidMonsterHandler : MonoBehaviour {

    #region CONST
    /// <summary>
    /// Init lasts until doProcess sees all four sibling components Ready and copies their
    /// references; resetStatus and doPlayerBuff return early until then because m_listPlayer and
    /// the scene fields are still unset.
    /// </summary>
    public enum State {
        Init = 1,
        Ready = 2
    };
    #endregion

    #region Property
    GameMain m_gameMain;
    RaidGameBattle m_gameBattle;
    RaidMonsterMap m_monsterMap;
    RaidGameMap m_gameMap;
    RaidPlayerMap m_playerMap;
    /// <summary>
    /// Copied from the game map on the first Ready call; updateMonsterPos divides a sprite's y by
    /// its square to get the sprite's depth.
    /// </summary>
    float m_fCellSize;
    /// <summary>
    /// Holds the monster map's own list object, not a copy, so monsters the map adds or removes
    /// appear here; resetStatus reassigns it on each call as well.
    /// </summary>
    List<GameObject> m_listMonster;
    /// <summary>
    /// Live monster bullets; an entry leaves when doBulletChaseAction returns it to ObjectPool.
    /// </summary>
    List<GameObject> m_listBullet;
    /// <summary>
    /// Every raid player from the player map; targeting, area hits and buff ticks walk this list,
    /// while HP loss and damage text apply only to m_goPlayerSpr.
    /// </summary>
    List<GameObject> m_listPlayer;
    /// <summary>
    /// The local player's sprite; damage, RP gain, push and the IF conditions on distance, MP use
    /// and player change all read this one object.
    /// </summary>
    GameObject m_goPlayerSpr;
    /// <summary>
    /// Reference frame for InverseTransformPoint in the arc and flash code, and the parent that
    /// bullets are placed under.
    /// </summary>
    GameObject m_goWorldScene;
    /// <summary>
    /// Parent for effects that stay put in the world (shots, traps, circles, jumps, dashes) as
    /// opposed to ones attached to a monster or player.
    /// </summary>
    GameObject m_goEffectScene;
    /// <summary>
    /// Parent of every collider object built by createEffectCollider and createBulletCollider; the
    /// sprites copy their x and y from these each call.
    /// </summary>
    GameObject m_goColliderScene;
    /// <summary>
    /// The four prefabs are loaded once in Start from Resources and instantiated for damage text,
    /// hurt, death and effect visuals.
    /// </summary>
    GameObject m_goDmgTextPrefab;
    GameObject m_goDefendSprPrefab;
    GameObject m_goDeadSprPrefab;
    GameObject m_goEffectSprPrefab;
    /// <summary>
    /// Released skill effects still being updated; each handler removes its entry when it destroys
    /// the effect.
    /// </summary>
    List<GameObject> m_listEffect;
    /// <summary>
    /// Last elapsed time passed to resetStatus, doPlayerBuff or doProcess; every per-object timer
    /// in this class adds this value once per call.
    /// </summary>
    float m_fElapseTime;
    /// <summary>
    /// XML roots copied from the game map; bullets, buff visuals and skill effects are looked up in
    /// them by id through XMLManager.
    /// </summary>
    XmlNode m_xmlBulletRoot;
    XmlNode m_xmlBuffRoot;
    XmlNode m_xmlEffectRoot;

    float m_fDegToRad = Mathf.PI/180;
    /// <summary>
    /// Starts at 60 and is replaced by resetStatus with 1/elapsed; speeds divided by it give the
    /// distance moved per call, e.g. speed 300 at 60 gives 5.
    /// </summary>
    float m_fFps = 60;
    /// <summary>
    /// Upper bound on the per-call step in the dash and circular movement, e.g. dash speed 3000 at
    /// 60 fps would be 50 and is cut to 30.
    /// </summary>
    float m_fMaxSpeed = 30;
    /// <summary>
    /// Multiplier turning a per-call distance into a Rigidbody2D velocity: a step of 5 becomes a
    /// velocity of 5 * 45 = 225.
    /// </summary>
    float m_fRBodySpd = 30 * 1.5f;

    /// <summary>
    /// Public so other components can read whether the handler has finished its one-time setup.
    /// </summary>
    public State m_state = State.Init;
    #endregion

    #region Unity
    /// <summary>
    /// Caches GameMain from GameConfig's stage, creates the bullet and effect lists and loads the
    /// prefabs; m_listMonster, m_listPlayer and the scene references stay null until doProcess
    /// first reaches Ready.
    /// </summary>
    void Start() {
        this.m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        this.m_listBullet = new List<GameObject>();
        this.m_listEffect = new List<GameObject>();
        this.m_goEffectSprPrefab = (GameObject)Resources.Load("Prefabs/World/EffectSpr");
        this.m_goDmgTextPrefab = (GameObject)Resources.Load("Prefabs/World/DmgText");
        this.m_goDefendSprPrefab = (GameObject)Resources.Load("Prefabs/World/DefendSpr");
        this.m_goDeadSprPrefab = (GameObject)Resources.Load("Prefabs/World/DeadSpr");
        this.m_gameBattle = this.gameObject.GetComponent<RaidGameBattle>();
        this.m_monsterMap = this.gameObject.GetComponent<RaidMonsterMap>();
        this.m_gameMap = this.gameObject.GetComponent<RaidGameMap>();
        this.m_playerMap = this.gameObject.GetComponent<RaidPlayerMap>();
    }

    /// <summary>
    /// Empty: all per-frame work happens only when the public resetStatus, doPlayerBuff and
    /// doProcess are called.
    /// </summary>
    void Update() {
    }
    #endregion

    #region GameObject
    /// <summary>
    /// The frame time and fps are updated before the Ready check, so they change during Init too;
    /// an elapsed time of 0.02 gives m_fFps 50. After Ready, each current monster's m_curData has
    /// rebaseStatus called with the monster's base data, once per call.
    /// </summary>
    public void resetStatus(float fElapseTime) {
        this.m_fElapseTime = fElapseTime;
        this.m_fFps = 1.0f/this.m_fElapseTime;
        if(this.m_state != State.Ready) return;
        // The list is re-read from the monster map every call so its count reflects monsters added
        // or removed since the last call.
        m_listMonster = this.m_monsterMap.m_listCurMonster;
        WorldMonster worldMonster = null;
        MonsterData monsterData = null;
        MonsterData curMonsterData = null;
        int i = 0;
        GameObject o = null;
        int iCount = m_listMonster.Count;
        for(i=0;i<iCount;i++) {
            o = m_listMonster[i];
            worldMonster = o.GetComponent<WorldMonster>();
            monsterData = worldMonster.m_baseMonsterData;
            curMonsterData = monsterData.m_curData;
            curMonsterData.rebaseStatus(monsterData);
        }
    }

    /// <summary>
    /// Ticks buffs on every raid player, not only the local one; the Ready check matters because
    /// m_listPlayer is first set in doProcess.
    /// </summary>
    public void doPlayerBuff(float fElapseTime) {
        this.m_fElapseTime = fElapseTime;
        if(this.m_state != State.Ready) return;
        int i = 0;
        GameObject o = null;
        int iCount = m_listPlayer.Count;
        for(i=0;i<iCount;i++) {
            o = m_listPlayer[i];
            doPlayerBuff(o);
        }
    }

    /// <summary>
    /// The six control flags are cleared at the start of every call and set again only by
    /// doBuffEffect when a buff's period elapses on this call; a buff with period 0 therefore sets
    /// its flag on every call. Buff visuals live in m_dictBuff keyed by the BuffData object.
    /// </summary>
    protected void doPlayerBuff(GameObject goPlayerSpr) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
         worldPlayer.m_bDaze = false;
         worldPlayer.m_bFear = false;
         worldPlayer.m_bFreeze = false;
         worldPlayer.m_bSilence = false;
         worldPlayer.m_bNoConsume = false;
         worldPlayer.m_bInvincible = false;
        TeamData teamData = worldPlayer.m_baseTeamData;
        TeamData curData = teamData.m_curData;
        List<BuffData> listBuff = curData.m_listBuff;
        Dictionary<BuffData, GameObject> dictBuff = curData.m_dictBuff;
        int i = 0;
        BuffData buffData = null;
        // The list shrinks during the loop: on expiry the buff is removed and i is stepped back so
        // the buff that slides into its index is not skipped, and Count is re-read on each pass.
        for(i=0;i<listBuff.Count;i++) {
            buffData = listBuff[i];
            // Any harmful buff on any raid player sets the account-wide flag; nothing in this
            // class clears it.
            if(buffData.m_bHarm) {
                AccData.getInstance().m_bHarmBuff = true;
            }
            // Both timers grow by the same elapsed time: the duration timer ends the buff, the
            // period timer triggers its effect.
            buffData.m_fDurationElapseTime += this.m_fElapseTime;
            buffData.m_fPeriodElapseTime += this.m_fElapseTime;
            // Expiry drops the visual from m_dictBuff as well as the list so no sprite is left
            // orphaned. Example: duration 3 with 0.5 per call removes the buff on the sixth call.
            if(buffData.m_fDurationElapseTime >= buffData.m_fDuration) {
                if(dictBuff.ContainsKey(buffData)) {
                    GameObject.Destroy (dictBuff[buffData]);
                    dictBuff.Remove(buffData);
                }
                listBuff.Remove(buffData);
                i--;
            } else {
                if(dictBuff.ContainsKey(buffData)) {
                    // A visual whose sprites have all finished is destroyed even while the buff
                    // lasts; removing its key lets doBuffEffect create a fresh one on the next
                    // period tick.
                    if(chkEffectEnd(dictBuff[buffData])) {
                        GameObject.Destroy (dictBuff[buffData]);
                        dictBuff.Remove(buffData);
                    }
                }
                // The period timer is reset to 0 rather than reduced by the period, so overshoot
                // is dropped: period 1 with 0.4 per call fires at 1.2 and the extra 0.2 is lost.
                if(buffData.m_fPeriodElapseTime >= buffData.m_fPeriod) {
                    buffData.m_fPeriodElapseTime = 0;
                    doBuffEffect(goPlayerSpr, buffData);
                }
            }
        }
    }

    /// <summary>
    /// Applies one period tick of a buff by its type string; types not listed here only get the
    /// release visual at the end.
    /// </summary>
    protected void doBuffEffect(GameObject goPlayerSpr, BuffData buffData) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData teamData = worldPlayer.m_baseTeamData;
        TeamData curData = teamData.m_curData;
        string strBuffType = buffData.m_strBuffType;
        // Damage over time is a flat value or a percentage of the team's base ats. Raid-flagged
        // buffs, synced with no effect node, skip damage here.
        if(strBuffType.Equals("POISON") || strBuffType.Equals("BURN")) {
            float fAtk = teamData.m_fAts;
            string strAtk = buffData.m_bRaid ? "0" : buffData.m_xmlEffect.Attributes["ats"].Value;
            float fTotalDmg = 0;
            // Example: "50%" with base ats 200 gives 200 * 0.5 = 100 damage; "30" gives 30. A raid
            // buff uses "0", which parses as 0.
            if(strAtk.IndexOf("%") != -1) {
                fTotalDmg = fAtk * (float.Parse(strAtk.Replace("%", string.Empty))/100);
            } else {
                fTotalDmg = float.Parse(strAtk);
            }
            // Raid buffs compute 0 but deal nothing, since doBuffAttackDamage would raise any
            // amount to at least 1.
            if(!buffData.m_bRaid) doBuffAttackDamage(goPlayerSpr, fTotalDmg);
        } else if(strBuffType.Equals ("DAZE")) {
            worldPlayer.m_bDaze = true;
        } else if(strBuffType.Equals ("FEAR")) {
            worldPlayer.m_bFear = true;
        } else if(strBuffType.Equals ("FREEZE")) {
            worldPlayer.m_bFreeze = true;
        } else if(strBuffType.Equals ("SILENCE")) {
            worldPlayer.m_bSilence = true;
        } else if(strBuffType.Equals ("NO_CONSUME")) {
            worldPlayer.m_bNoConsume = true;
        } else if(strBuffType.Equals ("INVINCIBLE")) {
            worldPlayer.m_bInvincible = true;
        } else if(strBuffType.Equals("STATUS")) {
            // STATUS and the two recover types need the effect node; a buff without one does
            // nothing here yet still receives its visual below.
            if(buffData.m_xmlEffect != null) {
                handlePlayerStatusEffect(goPlayerSpr, buffData.m_xmlEffect);
            }
        } else if(strBuffType.Equals("RECOVER_HP")) {
            if(buffData.m_xmlEffect != null) {
                handlePlayerRecoverHpBuff(goPlayerSpr, buffData.m_xmlEffect);
            }
        } else if(strBuffType.Equals("RECOVER_AP")) {
            if(buffData.m_xmlEffect != null) {
                handlePlayerRecoverApBuff(goPlayerSpr, buffData.m_xmlEffect);
            }
        }
        // ContainsKey keeps at most one visual per buff, and sprite id 0 means no visual; the
        // visual is parented to the player's effect layer so it follows the player.
        if(!curData.m_dictBuff.ContainsKey(buffData) && buffData.m_iSprId != 0) {
            GameObject goBuffSpr = getBuffEffectSpr(buffData.m_iSprId, "release", worldPlayer.m_goEffect);
            curData.m_dictBuff[buffData] = goBuffSpr;
        }
    }

    /// <summary>
    /// Adds the hp attribute to current HP as a percentage of current max HP or as a flat amount,
    /// then caps at max HP. Example: "10%" with max 500 and HP 480 gives 480 + 50, capped to 500.
    /// </summary>
    protected void handlePlayerRecoverHpBuff(GameObject goPlayerSpr, XmlNode xmlEffect) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData teamData = worldPlayer.m_baseTeamData;
        TeamData curData = teamData.m_curData;
        string strHp = xmlEffect.Attributes["hp"].Value;
        float fTotalHp = 0;
        // float.Parse throws on a value that is neither a plain number nor a number followed by
        // "%".
        if(strHp.IndexOf("%") != -1) {
            fTotalHp = curData.m_fMaxHp * (float.Parse(strHp.Replace("%", string.Empty))/100);
        } else {
            fTotalHp = float.Parse(strHp);
        }
        curData.m_fHp += fTotalHp;
        curData.m_fHp = Mathf.Min(curData.m_fHp, curData.m_fMaxHp);
    }

    /// <summary>
    /// The resource to refill is chosen by AccData's character id rather than anything on
    /// goPlayerSpr: 1 SP, 2 TP, 3 MP, 4 RP. Any other id leaves fMaxAp at 0 and no branch below
    /// changes a resource.
    /// </summary>
    protected void handlePlayerRecoverApBuff(GameObject goPlayerSpr, XmlNode xmlEffect) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData teamData = worldPlayer.m_baseTeamData;
        TeamData curData = teamData.m_curData;
        float fMaxAp = 0;
        string strAp = xmlEffect.Attributes["ap"].Value;
        if(AccData.getInstance().m_iCharId == 1) {
            fMaxAp = curData.m_fMaxSp;
        } else if(AccData.getInstance().m_iCharId == 2) {
            fMaxAp = curData.m_fMaxTp;
        } else if(AccData.getInstance().m_iCharId == 3) {
            fMaxAp = curData.m_fMaxMp;
        } else if(AccData.getInstance().m_iCharId == 4) {
            fMaxAp = curData.m_fMaxRp;
        }
        float fTotalAp = 0;
        // Example: "20%" with max 150 adds 30; the cap to the maximum is applied after adding.
        if(strAp.IndexOf("%") != -1) {
            fTotalAp = fMaxAp * (float.Parse(strAp.Replace("%", string.Empty))/100);
        } else {
            fTotalAp = float.Parse(strAp);
        }
        if(AccData.getInstance().m_iCharId == 1) {
            curData.m_fSp += fTotalAp;
            curData.m_fSp = Mathf.Min(curData.m_fSp, fMaxAp);
        } else if(AccData.getInstance().m_iCharId == 2){
            curData.m_fTp += fTotalAp;
            curData.m_fTp = Mathf.Min(curData.m_fTp, fMaxAp);
        } else if(AccData.getInstance().m_iCharId == 3){
            curData.m_fMp += fTotalAp;
            curData.m_fMp = Mathf.Min(curData.m_fMp, fMaxAp);
        } else if(AccData.getInstance().m_iCharId == 4){
            curData.m_fRp += fTotalAp;
            curData.m_fRp = Mathf.Min(curData.m_fRp, fMaxAp);
        }
    }

    /// <summary>
    /// Builds a buff visual from the buff XML node with id buffId: instantiates the effect prefab
    /// at the layer's origin and plays the "top_" and "bot_" variants of strAction on the two
    /// halves, hiding a half whose action node is missing. No end callback is added, so
    /// doPlayerBuff removes it through chkEffectEnd or on expiry.
    /// </summary>
    protected GameObject getBuffEffectSpr(int buffId, string strAction, GameObject goEffectLayer) {
        XmlNode xmlEffect = XMLManager.getInstance().getElementById(this.m_xmlBuffRoot, buffId.ToString());
        string strTexName = xmlEffect.Attributes["tex_name"].Value;
        GameObject goEffectSpr = (GameObject)Instantiate(this.m_goEffectSprPrefab, new Vector3(0,0,0), Quaternion.identity);
        // Instantiated at the world origin and then reparented, so local position and scale are
        // reset afterwards to sit exactly at the parent's origin.
        goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
        goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(0,0,0);
        goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        XmlNode actionTopInfo = XMLManager.getInstance().getElementById(xmlEffect, "top_" + strAction);
        XmlNode actionBotInfo = XMLManager.getInstance().getElementById(xmlEffect, "bot_" + strAction);
        GameSprite gameSprite = null;
        if(actionTopInfo == null) {
            worldEffect.m_goTopEffect.SetActive(false);
        } else {
            gameSprite = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();
            gameSprite.m_strAction = "top_" + strAction;
            gameSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
            gameSprite.play();
        }
        if(actionBotInfo == null) {
            worldEffect.m_goBotEffect.SetActive(false);
        } else {
            gameSprite = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();
            gameSprite.m_strAction = "bot_" + strAction;
            gameSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
            gameSprite.play();
        }
        return goEffectSpr;
    }

    /// <summary>
    /// Applies periodic buff damage to goPlayerSpr's HP and damage record, while the number, hurt
    /// and dead visuals are drawn through the helpers that act on m_goPlayerSpr.
    /// </summary>
    protected void doBuffAttackDamage(GameObject goPlayerSpr, float fTotalDmg) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        // Floors, then raises to at least 1: 0.4 becomes 1 and 12.9 becomes 12.
        int iDamage = Mathf.FloorToInt(fTotalDmg);
        iDamage = Mathf.Max(1, iDamage);
        curTeamData.m_fHp -= iDamage;
        WorldRaidPlayer worldRaidPlayer = goPlayerSpr.GetComponent<WorldRaidPlayer>();
        worldRaidPlayer.m_jArrDamage.Add(iDamage);
        showDmgText(iDamage);
        // m_bDead makes the dead effect play once; HP may keep falling below 0 on later ticks.
        if(curTeamData.m_fHp <= 0) {
            if(!worldPlayer.m_bDead) {
                worldPlayer.m_bDead = true;
                showDeadEffect();
            }
        } else {
            showHurtEffect();
        }
    }
    #endregion

    #region Game
    /// <summary>
    /// Does nothing until all four sibling components are Ready. The first Ready call copies their
    /// references and flips m_state; every Ready call then updates monsters, bullets and effects in
    /// that order. Only m_fElapseTime is set here; m_fFps comes from resetStatus.
    /// </summary>
    public void doProcess(float fElapseTime) {
        this.m_fElapseTime = fElapseTime;
        if(m_gameBattle.m_state != RaidGameBattle.State.Ready) return;
        if(m_gameMap.m_state != RaidGameMap.State.Ready) return;
        if(m_playerMap.m_state != RaidPlayerMap.State.Ready) return;
        if(m_monsterMap.m_state != RaidMonsterMap.State.Ready) return;
        // References are copied once; the two lists are the maps' own list objects, so later
        // changes there are seen without copying again.
        if(this.m_state == State.Init) {
            this.m_goPlayerSpr = this.m_playerMap.m_goPlayerSpr;
            this.m_fCellSize = this.m_gameMap.m_fCellSize;
            this.m_listMonster = this.m_monsterMap.m_listCurMonster;
            this.m_goWorldScene = this.m_gameMap.m_goWorldScene;
            this.m_goColliderScene = this.m_gameMap.m_goColliderScene;
            this.m_goEffectScene = this.m_gameMap.m_goEffectScene;
            this.m_xmlBulletRoot = this.m_gameMap.m_xmlBulletRoot;
            this.m_xmlBuffRoot = this.m_gameMap.m_xmlBuffRoot;
            this.m_xmlEffectRoot = this.m_gameMap.m_xmlEffectRoot;
            this.m_listPlayer = this.m_playerMap.m_listRaidPlayer;
            this.m_state = State.Ready;
        }
        // Monsters run first, so effects and bullets they release on this call are already moved
        // and tested by the two handlers that follow.
        if(this.m_state == State.Ready) {
            handleWorldMonster();
            handleWorldBullet();
            handleWorldEffect();
        }
    }

    /// <summary>
    /// Each effect's sprite is first moved onto its collider, then the handler for its skill type
    /// runs; a false return means the handler removed the effect, so i steps back. Count is re-read
    /// each pass. Flash and Cast skills never appear here because doSkillRelease resolves them at
    /// once.
    /// </summary>
    protected void handleWorldEffect() {
        WorldEffect worldEffect = null;
        SkillData skillData = null;
        GameObject o = null;
        int i = 0;
        // LineShot and ArcShot share the straight-line handler; ArcShot differs only in the
        // several angles initArcShotEffect gives its copies.
        for(i=0;i<m_listEffect.Count;i++) {
            o = m_listEffect[i];
            worldEffect = o.GetComponent<WorldEffect>();
            skillData = worldEffect.m_skillData;
            updateEffectPos(o);
            if(skillData.m_effectType == SkillData.EffectType.LineShot || skillData.m_effectType == SkillData.EffectType.ArcShot) {
                if(!doSkillChaseShot(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.ChaseShot) {
                if(!doSkillChaseChaseShot(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.Firework) {
                if(!doSkillChaseFirework(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.Dash) {
                if(!doSkillChaseDash(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.Jump) {
                if(!doSkillChaseJump(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.Circle) {
                if(!doSkillChaseCircle(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.Arc) {
                if(!doSkillChaseArc(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.Trap) {
                if(!doSkillChaseTrap(o)) i--;
            } else if(skillData.m_effectType == SkillData.EffectType.ChaseCircle) {
                if(!doSkillChaseChaseCircle(o)) i--;
            }
        }
    }

    /// <summary>
    /// The rigid body moves the collider object; its local x and y are copied to the effect sprite
    /// while the sprite keeps its own z for draw order.
    /// </summary>
    protected void updateEffectPos(GameObject goEffectSpr) {
        GameObject goCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 vColliderPos = goCollider.GetComponent<Transform>().localPosition;
        Vector3 vEffectPos = goEffectSpr.GetComponent<Transform>().localPosition;
        goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(vColliderPos.x, vColliderPos.y, vEffectPos.z);
    }

    /// <summary>
    /// Moves the effect collider and the owner's collider together at the same velocity. When total
    /// distance is reached or the collider reports a wall, it hits every raid player within
    /// m_fAtkDis/2 of the effect, clears the owner's skill state, destroys effect and collider,
    /// stops the owner and returns false.
    /// </summary>
    protected bool doSkillChaseJump(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        // Example: speed 600 at 60 fps gives a step of 10, so distance 300 is reached on the 30th
        // call; the velocity below is 10 * 45 = 450.
        float fOneFrameDis = worldEffect.m_fSpeed/m_fFps;
        // Direction starts from (0,-1), the same reference getAngle measures from, and is rotated
        // by the stored angle.
        Vector3 vDeltaPos = new Vector3(0,-1,0);
        Vector3 vRotVec = VectorMath.getInstance().rotate(vDeltaPos, worldEffect.m_fRotate);
        vRotVec.Normalize();
        Rigidbody2D rigidBody = null;
        GameObject worldCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = worldCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fOneFrameDis;
        GameObject goOwner = worldEffect.m_goOwner;
        if(worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            GameObject goPlayerSpr = null;
            int i = 0;
            int iCount = m_listPlayer.Count;
            for(i=0;i<iCount;i++) {
                goPlayerSpr = m_listPlayer[i];
                if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                    doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
                }
            }
            WorldMonster worldMonster = worldEffect.m_goOwner.GetComponent<WorldMonster>();
            MonsterData curMonsterData = worldMonster.m_baseMonsterData.m_curData;
            curMonsterData.m_skillState = MonsterData.SkillState.None;
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
            // The owner's rigid body is fetched again so the monster stops where the jump ends
            // instead of keeping the last velocity.
            rigidBody = goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rigidBody.velocity = Vector2.zero;
            return false;
        }
        rigidBody = worldCollider.GetComponent<Rigidbody2D>();
        // The y component is negated because the direction is worked out with y flipped (see
        // getTLLocalPos) while the rigid body moves with y up.
        rigidBody.velocity = new Vector2(vRotVec.x*fOneFrameDis*m_fRBodySpd, -vRotVec.y*fOneFrameDis*m_fRBodySpd);

        rigidBody = goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(vRotVec.x*fOneFrameDis*m_fRBodySpd, -vRotVec.y*fOneFrameDis*m_fRBodySpd);
        return true;
    }

    /// <summary>
    /// Same motion as the jump, but players in range are hit on every call during travel, so a
    /// player who stays in reach takes a hit each call; on the ending call it returns before
    /// testing players.
    /// </summary>
    protected bool doSkillChaseDash(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        float fOneFrameDis = worldEffect.m_fSpeed/m_fFps;
        Vector3 vDeltaPos = new Vector3(0,-1,0);
        Vector3 vRotVec = VectorMath.getInstance().rotate(vDeltaPos, worldEffect.m_fRotate);
        vRotVec.Normalize();
        Rigidbody2D rigidBody = null;
        GameObject worldCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = worldCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fOneFrameDis;
        GameObject goOwner = worldEffect.m_goOwner;
        // On arrival the owner's skill state is cleared here, which is the Dash case that
        // doSkillRelease leaves for this handler.
        if(worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
            WorldMonster worldMonster = worldEffect.m_goOwner.GetComponent<WorldMonster>();
            MonsterData curMonsterData = worldMonster.m_baseMonsterData.m_curData;
            curMonsterData.m_skillState = MonsterData.SkillState.None;

            rigidBody = goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rigidBody.velocity = Vector2.zero;
            return false;
        }
        rigidBody = worldCollider.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(vRotVec.x*fOneFrameDis*m_fRBodySpd, -vRotVec.y*fOneFrameDis*m_fRBodySpd);

        rigidBody = goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(vRotVec.x*fOneFrameDis*m_fRBodySpd, -vRotVec.y*fOneFrameDis*m_fRBodySpd);

        // Hits are tested after the velocity is set but against the sprite position copied from
        // the collider at the start of this call.
        GameObject goPlayerSpr = null;
        int i = 0;
        int iCount = m_listPlayer.Count;
        for(i=0;i<iCount;i++) {
            goPlayerSpr = m_listPlayer[i];
            if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
            }
        }
        return true;
    }

    /// <summary>
    /// A cone attached to the monster's effect layer. Every m_fPeriod it hits only the owner's
    /// current target, when that target lies inside the cone of m_fAngle around m_fRotate and
    /// within m_fAtkDis/2; other raid players are not tested.
    /// </summary>
    protected bool doSkillChaseArc(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        // m_fElapseTime starts at 1 from initReleaseEffect, so with a period of 1 or less the
        // first hit comes on the first call.
        worldEffect.m_fElapseTime += this.m_fElapseTime;
        worldEffect.m_fTotalTime += this.m_fElapseTime;
        GameObject goCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        // Duration is checked before the period, so an effect that ends on this call deals no hit.
        if(worldEffect.m_fTotalTime >= worldEffect.m_fDuration) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(goCollider);
            return false;
        }
        // Reset to 0, not reduced by the period, so overshoot between ticks is dropped.
        if(worldEffect.m_fElapseTime >= worldEffect.m_fPeriod) {
            worldEffect.m_fElapseTime = 0;
            GameObject goOwner = worldEffect.m_goOwner;
            WorldMonster worldMonster = goOwner.GetComponent<WorldMonster>();
            if(worldMonster.m_goTargetPlayerSpr != null && isPlayerInArcView(goEffectSpr, worldMonster.m_goTargetPlayerSpr, worldEffect.m_fRotate, worldEffect.m_fAtkDis, worldEffect.m_fAngle)) {
                doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, worldMonster.m_goTargetPlayerSpr);
            }
        }
        return true;
    }

    /// <summary>
    /// Waits until its duration runs out or a raid player comes within m_fAtkDis/2. On trigger, all
    /// players in range are hit together, the trap and collider are destroyed and a "trap" burst is
    /// spawned at its spot in the effect scene.
    /// </summary>
    protected bool doSkillChaseTrap(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        // Duration here advances by Time.deltaTime instead of the elapsed time passed to
        // doProcess.
        worldEffect.m_fTotalTime += Time.deltaTime;
        GameObject goCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        if(worldEffect.m_fTotalTime >= worldEffect.m_fDuration) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(goCollider);
            return false;
        }
        // bTrigger makes the burst and removal happen once even when several players are caught.
        bool bTrigger = false;
        GameObject goPlayerSpr = null;
        int i = 0;
        int iCount = m_listPlayer.Count;
        for(i=0;i<iCount;i++) {
            goPlayerSpr = m_listPlayer[i];
            if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
                bTrigger = true;
            }
        }
        if(bTrigger) {
            Vector3 vEffectPos = goEffectSpr.GetComponent<Transform>().localPosition;
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(goCollider);
            // The burst passes bEndDestroy true, so it removes itself once its sprites finish.
            getSkillEffect(worldEffect.m_skillData.m_iEffectId, this.m_goEffectScene, "trap", new Vector3(vEffectPos.x, vEffectPos.y, 0), true);
        }
        return true;
    }

    /// <summary>
    /// A fixed area that hits every raid player within m_fAtkDis/2 once per m_fPeriod until
    /// m_fDuration. Example: duration 3, period 1 and 0.5 per call: the initial elapsed of 1 gives
    /// a hit on the first call, then one every two calls, and the area ends on the sixth call.
    /// </summary>
    protected bool doSkillChaseCircle(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_fElapseTime += this.m_fElapseTime;
        worldEffect.m_fTotalTime += this.m_fElapseTime;
        GameObject goCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        if(worldEffect.m_fTotalTime >= worldEffect.m_fDuration) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(goCollider);
            return false;
        }
        // Elapsed is zeroed only when the tick fires, so a tick never fires twice on one call.
        if(worldEffect.m_fElapseTime >= worldEffect.m_fPeriod) {
            worldEffect.m_fElapseTime = 0;
            GameObject goPlayerSpr = null;
            int i = 0;
            int iCount = m_listPlayer.Count;
            for(i=0;i<iCount;i++) {
                goPlayerSpr = m_listPlayer[i];
                if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                    doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Travels straight like the line shot, but on the first call that reaches any player it hits
    /// all players in range, spawns a "trap" burst where it stands, destroys itself and returns
    /// false.
    /// </summary>
    protected bool doSkillChaseFirework(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        float fOneFrameDis = worldEffect.m_fSpeed/m_fFps;
        Vector3 vDeltaPos = new Vector3(0,-1,0);
        Vector3 vRotVec = VectorMath.getInstance().rotate(vDeltaPos, worldEffect.m_fRotate);
        vRotVec.Normalize();
        Rigidbody2D rigidBody = null;
        GameObject worldCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = worldCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fOneFrameDis;
        if(worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
            return false;
        }
        rigidBody = worldCollider.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(vRotVec.x*fOneFrameDis*m_fRBodySpd, -vRotVec.y*fOneFrameDis*m_fRBodySpd);
        GameObject goPlayerSpr = null;
        int i = 0;
        int iCount = m_listPlayer.Count;
        bool bTrigger = false;
        for(i=0;i<iCount;i++) {
            goPlayerSpr = m_listPlayer[i];
            if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
                bTrigger = true;
            }
        }
        // The position is read before the effect is destroyed so the burst appears where the
        // firework stopped.
        if(bTrigger) {
            Vector3 vEffectPos = goEffectSpr.GetComponent<Transform>().localPosition;
            getSkillEffect(worldEffect.m_skillData.m_iEffectId, this.m_goEffectScene, "trap", new Vector3(vEffectPos.x, vEffectPos.y, 0), true);
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Homing shot: its heading is recomputed on every call from getTargetDeltaPos applied to the
    /// effect object, and the sprite is turned to that heading when the skill is directional. It
    /// ends at full distance, at a wall, or on reaching players.
    /// </summary>
    protected bool doSkillChaseChaseShot(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        float fOneFrameDis = worldEffect.m_fSpeed/m_fFps;
        // The heading is normalized again here before the angle is taken; getAngle only needs a
        // direction.
        Vector3 vDeltaPos = getTargetDeltaPos(goEffectSpr);
        vDeltaPos.Normalize();
        float fAngle = getAngle(vDeltaPos);
        Rigidbody2D rigidBody = null;
        GameObject worldCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = worldCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fOneFrameDis;
        if(worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
            return false;
        }
        rigidBody = worldCollider.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(vDeltaPos.x*fOneFrameDis*m_fRBodySpd, -vDeltaPos.y*fOneFrameDis*m_fRBodySpd);
        // The angle is negated here the same way as in initReleaseEffect and createBullet, so
        // every directional sprite is rotated with one convention.
        if(worldEffect.m_skillData.m_bDirect) {
            goEffectSpr.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-fAngle, Vector3.forward);
        }
        GameObject goPlayerSpr = null;
        int i = 0;
        int iCount = m_listPlayer.Count;
        bool bTrigger = false;
        for(i=0;i<iCount;i++) {
            goPlayerSpr = m_listPlayer[i];
            if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
                bTrigger = true;
            }
        }
        if(bTrigger) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
        }
        return true;
    }

    /// <summary>
    /// A circle that snaps to the owner's target each period and strikes after a delay. Three
    /// timers grow each call: on a period tick the delay timer resets and the circle moves onto the
    /// target; on later calls, once the delay has passed, every raid player in range is hit on each
    /// call until the next tick.
    /// </summary>
    protected bool doSkillChaseChaseCircle(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_fElapseTime += this.m_fElapseTime;
        worldEffect.m_fTotalTime += this.m_fElapseTime;
        worldEffect.m_fDelayElapseTime += this.m_fElapseTime;
        GameObject goCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        if(worldEffect.m_fTotalTime >= worldEffect.m_fDuration) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(goCollider);
            return false;
        }
        // The period branch is checked first, so the tick call itself never hits; hits only come
        // on calls between ticks.
        if(worldEffect.m_fElapseTime >= worldEffect.m_fPeriod) {
            worldEffect.m_fDelayElapseTime = 0;
            worldEffect.m_fElapseTime = 0;
            GameObject goOwner = worldEffect.m_goOwner;
            WorldMonster worldMonster = goOwner.GetComponent<WorldMonster>();
            if(worldMonster.m_goTargetPlayerSpr != null) {
                Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().localPosition;
                goEffectSpr.GetComponent<Transform>().localPosition = vPlayerPos;
            }
        } else if(worldEffect.m_fDelayElapseTime >= worldEffect.m_fDelay) {
            GameObject goPlayerSpr = null;
            int i = 0;
            int iCount = m_listPlayer.Count;
            for(i=0;i<iCount;i++) {
                goPlayerSpr = m_listPlayer[i];
                if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                    doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Straight projectile along the angle fixed at release; it hits every raid player in range on
    /// the call it reaches them and removes itself then.
    /// </summary>
    protected bool doSkillChaseShot(GameObject goEffectSpr) {
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        float fOneFrameDis = worldEffect.m_fSpeed/m_fFps;
        Vector3 vDeltaPos = new Vector3(0,-1,0);
        Vector3 vRotVec = VectorMath.getInstance().rotate(vDeltaPos, worldEffect.m_fRotate);
        vRotVec.Normalize();
        Rigidbody2D rigidBody = null;
        GameObject worldCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = worldCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fOneFrameDis;
        if(worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
            return false;
        }
        rigidBody = worldCollider.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(vRotVec.x*fOneFrameDis*m_fRBodySpd, -vRotVec.y*fOneFrameDis*m_fRBodySpd);
        GameObject goPlayerSpr = null;
        int i = 0;
        int iCount = m_listPlayer.Count;
        bool bTrigger = false;
        for(i=0;i<iCount;i++) {
            goPlayerSpr = m_listPlayer[i];
            if(isPlayerInView(goEffectSpr, goPlayerSpr, worldEffect.m_fAtkDis)) {
                doSkillHit(worldEffect.m_skillData, worldEffect.m_goOwner, goPlayerSpr);
                bTrigger = true;
            }
        }
        if(bTrigger) {
            this.m_listEffect.Remove(goEffectSpr);
            GameObject.Destroy(goEffectSpr);
            GameObject.Destroy(worldCollider);
        }
        return true;
    }

    #endregion

    #region Monster
    /// <summary>
    /// Chooses the nearest raid player closer than half the monster's current view distance, or
    /// null if none; it runs every call so the target can switch. Example: view 600 with players
    /// 250 and 320 away picks the first; at 310 and 320 neither is within 300.
    /// </summary>
    protected void setAutoTarget(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
        Vector3 vPlayerPos, v;
        GameObject goPlayerSpr = null;
        GameObject goTargetPlayerSpr = null;
        // Starts far above any expected distance so the first player inside view range always
        // becomes the candidate.
        float fExamDis = 99999;
        float fDis = 0;
        int i = 0;
        int iCount = m_listPlayer.Count;
        for(i=0;i<iCount;i++) {
            goPlayerSpr = m_listPlayer[i];
            vPlayerPos = goPlayerSpr.GetComponent<Transform>().localPosition;
            v = new Vector3(vPlayerPos.x - vMonsterPos.x, vPlayerPos.y - vMonsterPos.y, 0);
            fDis = v.magnitude;
            // The test is strict: a player exactly at half the view distance is not targeted.
            if(fDis < curMonsterData.m_fViewDis/2 && fDis < fExamDis) {
                fExamDis = v.magnitude;
                goTargetPlayerSpr = goPlayerSpr;
            }
        }
        worldMonster.m_goTargetPlayerSpr = goTargetPlayerSpr;
    }

    /// <summary>
    /// Per monster: push first, then the attack timer, then, if not dead, dazed or frozen, retarget
    /// and run the delayed attack and the AI, or stand when no target. After that the sprite
    /// returns to "stand" when a one-shot action ended, the sprite is moved onto its collider, the
    /// HP bar is refreshed, and dazed or frozen monsters are stopped.
    /// </summary>
    protected void handleWorldMonster() {
        GameObject goMonsterSpr = null;
        WorldMonster worldMonster = null;
        GameSprite gameSprite = null;
        int i = 0;
        int iCount = m_listMonster.Count;
        for(i=0;i<iCount;i++) {
            goMonsterSpr = m_listMonster[i];
            handleMonsterPush(goMonsterSpr);
            worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
            // The attack timer keeps running while the monster is dead, dazed or frozen, so its
            // first attack after recovering can fire at once.
            worldMonster.m_fAttackElapseTime += this.m_fElapseTime;
            if(!worldMonster.m_bDead && !worldMonster.m_bDaze && !worldMonster.m_bFreeze) {
                setAutoTarget(goMonsterSpr);
                // The pending delayed hit is resolved before the AI runs, so it lands before the
                // AI can start a new attack.
                if(worldMonster.m_goTargetPlayerSpr != null) {
                    if(worldMonster.m_attackState == WorldMonster.AttackState.Attack) {
                        handleMonsterAttack(goMonsterSpr);
                    }
                    handleMonsterAI(goMonsterSpr);
                } else {
                    handleMonsterStand(goMonsterSpr);
                }
            }
            // When a non-looping action such as "attack" reaches its end, the sprite goes back to
            // the stand action on the same call.
            gameSprite = worldMonster.m_goSpr.GetComponent<GameSprite>();
            if(gameSprite.m_state == GameSprite.State.End) {
                changeAction(goMonsterSpr, "stand");
            }
            updateMonsterPos(goMonsterSpr);
            updateMonsterInfo(goMonsterSpr);
            // Stopping comes last so it also cancels any push velocity set at the top of this
            // iteration.
            if(worldMonster.m_bDaze || worldMonster.m_bFreeze) {
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// With no target in range the monster halts and idles; its script state is left as it was.
    /// </summary>
    protected void handleMonsterStand(GameObject goMonsterSpr) {
        Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        rigidBody.velocity = Vector2.zero;
        changeAction(goMonsterSpr, "stand");
    }

    /// <summary>
    /// Stored pushes of magnitude at least 1 move the collider, capped at 30 per call, and each
    /// call the stored push shrinks by 20% until it reaches 1 or less and is cleared. Example:
    /// (50,0) is capped to (30,0), moves at 30 * 45 = 1350 and is stored as 24; following calls use
    /// 24, 19.2, 15.36 and so on.
    /// </summary>
    protected void handleMonsterPush(GameObject goMonsterSpr) {
        float fPushTrigger = 1.0f; // 推力啟動門檻值
        float fPushDec = 0.2f; // 推力衰減百分比
        float fPushSpeed = 30; // 推力移動速度
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        Vector3 vPush = new Vector3(worldMonster.m_vPush.x, worldMonster.m_vPush.y, 0);
        if(vPush.magnitude >= fPushTrigger) {
            if(vPush.magnitude > fPushSpeed) {
                vPush.Normalize();
                vPush.x = vPush.x * fPushSpeed;
                vPush.y = vPush.y * fPushSpeed;
            }
            Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rigidBody.velocity = Vector2.zero;
            rigidBody.velocity = new Vector2(vPush.x*m_fRBodySpd, vPush.y*m_fRBodySpd);
            Vector3 vNewPush = new Vector3(-vPush.x, -vPush.y, 0);
            vNewPush.x *= fPushDec; vNewPush.y *= fPushDec;
            vPush.x += vNewPush.x; vPush.y += vNewPush.y;
            // Clearing at or below the threshold stops the decay from running on tiny values and
            // halts the monster.
            if(vPush.magnitude <= fPushTrigger) {
                worldMonster.m_vPush = new Vector3(0,0,0);
                rigidBody.velocity = Vector2.zero;
            } else {
                worldMonster.m_vPush = vPush;
            }
        }
    }

    /// <summary>
    /// Count is re-read and i stepped back after a removal so the bullet that slides into the freed
    /// index is still processed this call.
    /// </summary>
    protected void handleWorldBullet() {
        int i = 0;
        GameObject goBulletSpr = null;
        for(i=0;i<m_listBullet.Count;i++) {
            goBulletSpr = m_listBullet[i];
            updateBulletPos(goBulletSpr);
            // A false return means the bullet went back to the pool; it must also leave
            // m_listBullet or it would be updated after reuse.
            if(!doBulletChaseAction(goBulletSpr)) {
                m_listBullet.Remove(goBulletSpr);
                i--;
            }
        }
    }

    /// <summary>
    /// Copies the collider's local x and y to the bullet sprite and keeps the sprite's z, the -20
    /// set in createBullet.
    /// </summary>
    protected void updateBulletPos(GameObject goBulletSpr) {
        GameObject goCollider = goBulletSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 vColliderPos = goCollider.GetComponent<Transform>().localPosition;
        Vector3 vBulletPos = goBulletSpr.GetComponent<Transform>().localPosition;
        goBulletSpr.GetComponent<Transform>().localPosition = new Vector3(vColliderPos.x, vColliderPos.y, vBulletPos.z);
    }

    /// <summary>
    /// Player contact is tested before moving. A bullet within m_fAtkDis/2 of any raid player is
    /// consumed, but damage applies only when that player is the local one. Spent or consumed
    /// bullets lose their WorldCollider component and collider object and return to ObjectPool
    /// under "MBullet" + id.
    /// </summary>
    protected bool doBulletChaseAction(GameObject goBulletSpr) {
        WorldBullet worldBullet = goBulletSpr.GetComponent<WorldBullet>();
        GameObject goCollider = worldBullet.GetComponent<WorldCollider>().m_goColliderSpr;
        GameObject goPlayerSpr = null;
        bool bTrigger = false;
        int i = 0;
        int iCount = m_listPlayer.Count;
        for(i=0;i<iCount;i++) {
            goPlayerSpr = m_listPlayer[i];
            if(isPlayerInView(goBulletSpr, goPlayerSpr, worldBullet.m_fAtkDis)) {
                // Hitting another raid player still consumes the bullet but leaves the damage to
                // whatever handles that player.
                if(goPlayerSpr == m_goPlayerSpr) {
                    doNormalAttackDamage(worldBullet.m_goMonsterSpr);
                }
                bTrigger = true;
            }
        }
        if(bTrigger) {
            // Only the WorldCollider component is destroyed, not the bullet object, because the
            // sprite goes back to the pool and createBullet attaches a fresh one on reuse.
            GameObject.Destroy(goBulletSpr.GetComponent<WorldCollider>());
            GameObject.Destroy(goCollider);
            ObjectPool.getInstance().pushObject("MBullet" + worldBullet.m_iBulletId, goBulletSpr);
            return false;
        }
        // Example: the default speed 640 at 60 fps is about 10.67 per call, so the default range
        // of 2000 is used up after about 188 calls.
        float fOneFrameDis = worldBullet.m_fSpeed/m_fFps;
        Vector3 vDeltaPos = new Vector3(0,-1,0);
        Vector3 vRotVec = VectorMath.getInstance().rotate(vDeltaPos, worldBullet.m_fRotate);
        vRotVec.Normalize();
        Rigidbody2D rigidBody = null;
        WorldColliderHit worldColliderHit = goCollider.GetComponent<WorldColliderHit>();
        worldBullet.m_fDistance += fOneFrameDis;
        if(worldBullet.m_fDistance >= worldBullet.m_fTotalDis || worldColliderHit.m_bHitWall) {
            GameObject.Destroy(goBulletSpr.GetComponent<WorldCollider>());
            GameObject.Destroy(goCollider);
            ObjectPool.getInstance().pushObject("MBullet" + worldBullet.m_iBulletId, goBulletSpr);
            return false;
        }
        rigidBody = goCollider.GetComponent<Rigidbody2D>();
        rigidBody.velocity = new Vector2(vRotVec.x*fOneFrameDis*m_fRBodySpd, -vRotVec.y*fOneFrameDis*m_fRBodySpd);
        return true;
    }

    /// <summary>
    /// Cone test: both positions are taken into the world scene's frame and y-flipped, and the
    /// offset to the player is rotated by -fRotate so the facing lines up with negative y. The
    /// player must pass the angle test below and be within fViewDis/2.
    /// </summary>
    protected bool isPlayerInArcView(GameObject goMonsterSpr, GameObject goPlayerSpr, float fRotate, float fViewDis, float fAngle) {
         Vector3 vPlayerPos = goPlayerSpr.GetComponent<Transform>().position;
        vPlayerPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vPlayerPos);
         Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().position;
        vMonsterPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vMonsterPos);
        // Flipping y matches the space getAngle and the handlers use, so fRotate from
        // setMonsterRotate lines up with this offset.
        Vector3 v = VectorMath.getInstance().minus(new Vector3(vPlayerPos.x, -vPlayerPos.y,0), new Vector3(vMonsterPos.x, -vMonsterPos.y,0));
        Vector3 nv = VectorMath.getInstance().normalize(VectorMath.getInstance().rotate(v, -fRotate));
        
        bool performAction = false;
        // For cones under 180 the offset must point forward (negative y) with |x| below |y| times
        // sin(fAngle/2). Example: fAngle 90 gives sin 45 ≈ 0.707, so a unit offset (0.53, -0.85)
        // passes because 0.53 < 0.85 * 0.707 ≈ 0.60.
        if (fAngle < 180) {
            float alpha = fAngle / 2;
            performAction = (nv.y < 0 && Mathf.Abs(nv.x) < Mathf.Abs (nv.y) * Mathf.Sin (alpha*m_fDegToRad));
        }
        else if(fAngle == 180) performAction = (nv.y < 0);
        else if(fAngle > 180) {
            float beta = (360-fAngle) / 2; // the angle is reverse, so it becomes 360-angle;
            performAction = (nv.y > 0 || (nv.y < 0 && Mathf.Abs(nv.x) > Mathf.Abs(nv.y) * Mathf.Sin (beta*m_fDegToRad)));
        }
        
        Vector3 vDeltaPos = VectorMath.getInstance().minus(vPlayerPos, vMonsterPos);
        float fDis = VectorMath.getInstance().magnitude(vDeltaPos);
        
        // The distance uses unflipped positions; flipping y does not change the length.
        return performAction && fDis <= fViewDis/2;
    }

    /// <summary>
    /// Circle test on local positions with range fViewDis/2, so stored sizes act as diameters: with
    /// fViewDis 100 a player 50 away is in view and one 51 away is not.
    /// </summary>
    protected bool isPlayerInView(GameObject goMonsterSpr, GameObject goPlayerSpr, float fViewDis) {
        Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
        Vector3 vPlayerPos = goPlayerSpr.GetComponent<Transform>().localPosition;
        Vector3 v = VectorMath.getInstance().minus(vPlayerPos, vMonsterPos);
        float fDis = VectorMath.getInstance().magnitude(v);
        return fDis <= fViewDis/2;
    }

    /// <summary>
    /// The info panel is shown once current HP first drops below base HP and is not hidden again
    /// here; scaleBar gets 86 together with current and base HP.
    /// </summary>
    protected void updateMonsterInfo(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        if(curMonsterData.m_fHp < baseMonsterData.m_fHp) {
            worldMonster.m_goInfo.SetActive(true);
            GeneralManager.getInstance().scaleBar(worldMonster.m_goHpBar, 86, curMonsterData.m_fHp, baseMonsterData.m_fHp);
        }
    }

    /// <summary>
    /// Dispatches on the script state; Idle asks doNextAction for a first action, and Flash and
    /// FlashOut share one handler. A Skill state while dazed, feared or silenced is skipped by
    /// advancing to the next action. doIFAction runs after every handler so a condition can
    /// redirect the script on the same call.
    /// </summary>
    protected void handleMonsterAI(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        if(worldMonster.m_state == WorldMonster.State.Idle) {
            doNextAction(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.Circular) {
             handleActionCircular(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.ChaseAttack) {
            handleActionChaseAttack(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.ChaseShoot) {
          handleActionChaseShoot(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.Dash) {
            handleActionDash(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.Delay) {
            handleActionDelay(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.Arc) {
            handleActionArc(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.FlashIn) {
            handleActionFlashIn(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.Flash || worldMonster.m_state == WorldMonster.State.FlashOut) {
            handleActionFlashOut(goMonsterSpr);
        } else if(worldMonster.m_state == WorldMonster.State.Skill) {
            if(!worldMonster.m_bDaze && !worldMonster.m_bFear && !worldMonster.m_bSilence) {
                 handleActionSkill(goMonsterSpr);
            } else {
                doNextAction(goMonsterSpr);
            }
        }
        
        // Runs even when the handler above has just advanced the script, so the IF lookahead uses
        // the newly chosen action index.
        doIFAction(goMonsterSpr);
    }

    /// <summary>
    /// Buckets a direction by its angle from (0,-1): under 45 is "top", over 135 is "bot", and
    /// between the two the sign of x picks "left" or "right".
    /// </summary>
    protected string getMonsterDirect(Vector3 vDeltaPos) {
        vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
        Vector3 vTopPos = new Vector3(0,-1,0);
        float fAngle = VectorMath.getInstance().angle(vTopPos, vDeltaPos);
        string strDirect = null;
        if(fAngle < 45) {
            strDirect = "top";
        } else if(fAngle > 135) {
            strDirect = "bot";
        } else if(vDeltaPos.x < 0) {
            strDirect = "left";
        } else {
            strDirect = "right";
        }
        return strDirect;
    }

    /// <summary>
    /// Stores the unit direction and mirrors the direction node when it points to positive x.
    /// </summary>
    protected void setMonsterDirect(GameObject goMonsterSpr, Vector3 vDeltaPos) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
        worldMonster.m_vDirect = vDeltaPos;
        // Example: (3,4) normalizes to (0.6,0.8), so the node is mirrored with x scale -1.
        if(vDeltaPos.x > 0) {
            worldMonster.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1, 1, 1);
        } else {
            worldMonster.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// For the listed movement and combat actions it plays a direction variant such as "walk_left"
    /// when the sprite has one, else the bare name; other action names pass through unchanged.
    /// fActionTime is handed to GameSprite.changeAction.
    /// </summary>
    protected void changeAction(GameObject goMonsterSpr, string strAction, float fActionTime) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        GameSprite gameSpr = worldMonster.m_goSpr.GetComponent<GameSprite>();
        if(strAction.Equals("dash") || strAction.Equals("delay") || strAction.Equals("flash") || strAction.Equals("stand") ||
            strAction.Equals("skill") || strAction.Equals("walk") || strAction.Equals("attack")) {
            string strDirect = worldMonster.m_strDirect;
            // "right" maps to the left clip; horizontal facing is shown by setMonsterRotate
            // flipping m_goDirect's x scale instead.
            if(strDirect.Equals("right")) strDirect = "left";
            if(gameSpr.hasAction(strAction + "_" + strDirect)) strAction = strAction + "_" + strDirect;
        }
        gameSpr.changeAction(strAction, fActionTime);
    }

    /// <summary>
    /// Shorthand that passes an action time of 0.
    /// </summary>
    protected void changeAction(GameObject goMonsterSpr, string strAction) {
        changeAction(goMonsterSpr, strAction, 0);
    }

    /// <summary>
    /// Two phases: on entry (End) it reads time and action from the current node, plays the action
    /// and switches to Delay; in Delay it adds elapsed time and, once the target time is reached,
    /// resets to End and advances the script. Example: time "1.5" at 0.5 per call finishes on the
    /// third Delay call.
    /// </summary>
    protected void handleActionDelay(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        string strAction = null;
        if(worldMonster.m_delayState == WorldMonster.DelayState.End) {
            worldMonster.m_fDelayElapseTime = 0;
            worldMonster.m_fDelayTargetTime = float.Parse(xmlAction.Attributes["time"].Value);
            worldMonster.m_delayState = WorldMonster.DelayState.Delay;
            strAction = xmlAction.Attributes["action"].Value;
            changeAction(goMonsterSpr, strAction);
        } else if(worldMonster.m_delayState == WorldMonster.DelayState.Delay) {
            worldMonster.m_fDelayElapseTime += this.m_fElapseTime;
            if(worldMonster.m_fDelayElapseTime >= worldMonster.m_fDelayTargetTime) {
                worldMonster.m_delayState = WorldMonster.DelayState.End;
                doNextAction(goMonsterSpr);
            }
        }
    }

    /// <summary>
    /// Same entry and run pattern as the delay, with radius and angle read for the cone. While
    /// running, each call that finds the target inside the cone, with the monster not dazed or
    /// feared, tries an instant normal attack, which still waits for the attack-speed timer.
    /// </summary>
    protected void handleActionArc(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        string strAction = null;
        if(worldMonster.m_arcState == WorldMonster.ArcState.End) {
            worldMonster.m_fArcElapseTime = 0;
            worldMonster.m_fArcTargetTime = float.Parse(xmlAction.Attributes["time"].Value);   
            worldMonster.m_arcState = WorldMonster.ArcState.Arc;
            worldMonster.m_fArcRadius = float.Parse(xmlAction.Attributes["radius"].Value);       
            worldMonster.m_fArcAngle = float.Parse(xmlAction.Attributes["angle"].Value);   
            strAction = xmlAction.Attributes["action"].Value;
            changeAction(goMonsterSpr, strAction);
        } else if(worldMonster.m_arcState == WorldMonster.ArcState.Arc) {
            worldMonster.m_fArcElapseTime += this.m_fElapseTime;
            if(worldMonster.m_fArcElapseTime >= worldMonster.m_fArcTargetTime) {
                worldMonster.m_arcState = WorldMonster.ArcState.End;
                doNextAction(goMonsterSpr);
            } else if(!worldMonster.m_bDaze && !worldMonster.m_bFear && isPlayerInArcView(goMonsterSpr, worldMonster.m_goTargetPlayerSpr, worldMonster.m_fRotate, worldMonster.m_fArcRadius, worldMonster.m_fArcAngle)) {
                doNormalAttack(goMonsterSpr, true);
            }
        }
    }

    /// <summary>
    /// Alternates across calls: the first call releases the skill and marks Skill, the next
    /// advances the script and resets to End, so doSkillRelease runs on one call for each skill
    /// action.
    /// </summary>
    protected void handleActionSkill(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        if(worldMonster.m_skillState == WorldMonster.SkillState.End) {
            doSkillRelease(goMonsterSpr);
            worldMonster.m_skillState = WorldMonster.SkillState.Skill;
        } else if(worldMonster.m_skillState == WorldMonster.SkillState.Skill) {
            doNextAction(goMonsterSpr);
            worldMonster.m_skillState = WorldMonster.SkillState.End;
        }
    }

    /// <summary>
    /// Looks up the skill node by the action's skill_id in the monster's skill dictionary and
    /// builds SkillData through SkillManager. The first block casts once per release, guarded by
    /// the Release state on the monster's current data; the second counts further line shots or
    /// clears the state for other types.
    /// </summary>
    protected void doSkillRelease(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        int iSkillId = int.Parse(xmlAction.Attributes["skill_id"].Value);
        // The Dictionary indexer throws KeyNotFoundException when the monster has no skill with
        // this id.
        XmlNode xmlSkill = curMonsterData.m_dictSkill[iSkillId];
        SkillData skillData = SkillManager.getInstance().getSkillDataByXml(xmlSkill);
        // The cast plays the action node's animation and a "cast" effect on the monster before
        // spawning the type-specific effect.
        if(curMonsterData.m_skillState != MonsterData.SkillState.Release) {
            curMonsterData.m_skillState = MonsterData.SkillState.Release;
            changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
            getSkillEffect(skillData.m_iEffectId, worldMonster.m_goEffect, "cast", new Vector3(0,0,0), true);
            // ChaseShot releases one shot here; only LineShot and Firework get the repeated shots
            // counted below.
            if(skillData.m_effectType == SkillData.EffectType.LineShot || skillData.m_effectType == SkillData.EffectType.Firework || skillData.m_effectType == SkillData.EffectType.ChaseShot) {
                initLineShotEffect(goMonsterSpr, skillData);
                skillData.m_iReleaseNum++;
            } else if(skillData.m_effectType == SkillData.EffectType.ArcShot) {
                initArcShotEffect(goMonsterSpr, skillData);
            } else if(skillData.m_effectType == SkillData.EffectType.Circle) {
                initCircleEffect(goMonsterSpr, skillData);
            } else if(skillData.m_effectType == SkillData.EffectType.Arc) {
                initArcEffect(goMonsterSpr, skillData);
            } else if(skillData.m_effectType == SkillData.EffectType.Dash) {
                initDashEffect(goMonsterSpr, skillData);
            } else if(skillData.m_effectType == SkillData.EffectType.Flash) {
                initFlashEffect(goMonsterSpr, skillData);
            } else if(skillData.m_effectType == SkillData.EffectType.Jump) {
                initJumpEffect(goMonsterSpr, skillData);
            } else if(skillData.m_effectType == SkillData.EffectType.Trap) {
                initTrapEffect(goMonsterSpr, skillData);
            } else if(skillData.m_effectType == SkillData.EffectType.Cast) {
                doSkillHit(skillData, goMonsterSpr, worldMonster.m_goTargetPlayerSpr);
            }
        }
        // Dash keeps the Release state because doSkillChaseDash clears it on arrival; every other
        // type clears it here on the same call.
        if(curMonsterData.m_skillState == MonsterData.SkillState.Release) {
            if(skillData.m_effectType == SkillData.EffectType.LineShot || skillData.m_effectType == SkillData.EffectType.Firework) {
                // Example: cast_num 3 and period 0.2: one shot at release, then one more each time
                // the release timer, fed by Time.deltaTime, passes 0.2, until three are out.
                if(skillData.m_iReleaseNum < skillData.m_iCastNum) {
                    skillData.m_fReleaseTime += Time.deltaTime;
                    if(skillData.m_fReleaseTime >= skillData.m_fPeriod) {
                        skillData.m_fReleaseTime = 0;
                        initLineShotEffect(goMonsterSpr, skillData);
                        skillData.m_iReleaseNum++;
                    }
                } else {
                    curMonsterData.m_skillState = MonsterData.SkillState.None;
                }
            } else if(skillData.m_effectType != SkillData.EffectType.Dash) {
                curMonsterData.m_skillState = MonsterData.SkillState.None;
            }
        }
    }

    /// <summary>
    /// Signed angle between the offset and (0,-1), negative when the offset points to negative x;
    /// with y flipped, (0,-1) is screen up, so 0 means up and values near ±180 mean down.
    /// setMonsterRotate and getMonsterDirect bucket it at 45 and 135.
    /// </summary>
    protected float getAngle(Vector3 vDeltaPos) {
        Vector3 vTopPos = new Vector3(0,-1,0);
        float fAngle = VectorMath.getInstance().angle(vDeltaPos, vTopPos);
        // The magnitude from VectorMath.angle is mirrored for negative x so left and right are
        // told apart.
        if(vDeltaPos.x < 0) fAngle = -fAngle;
        return fAngle;
    }

    /// <summary>
    /// Unit vector from the monster to its target in y-flipped local coordinates; the target must
    /// be set.
    /// </summary>
    protected Vector3 getTargetDeltaPos(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vPlayerPos = getTLLocalPos(worldMonster.m_goTargetPlayerSpr);
        Vector3 vDeltaPos = new Vector3(vPlayerPos.x - vMonsterPos.x, vPlayerPos.y - vMonsterPos.y, 0);
        vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
        return vDeltaPos;
    }

    protected float getTargetRotate(GameObject goMonsterSpr) {
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        float fAngle = getAngle(vDeltaPos);
        return fAngle;
    }

    /// <summary>
    /// Flips y so both the positions and the directions built from them use the frame where (0,-1)
    /// points up; callers flip y back when writing positions or velocities.
    /// </summary>
    protected Vector3 getTLLocalPos(GameObject goMonsterSpr) {
        Vector3 vPos = goMonsterSpr.GetComponent<Transform>().localPosition;
        vPos = new Vector3(vPos.x, -vPos.y, vPos.z);
        return vPos;
    }

    /// <summary>
    /// Stores the angle and picks the direction label by its magnitude: under 45 "top", over 135
    /// "bot", otherwise left or right by sign. Negative angles keep x scale 1 and all others mirror
    /// to -1, top and bot included. Example: -90 gives "left" and scale 1; 100 gives "right" and
    /// scale -1.
    /// </summary>
    protected void setMonsterRotate(GameObject goMonsterSpr, float fAngle) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        if(Mathf.Abs (fAngle) < 45) {
            worldMonster.m_strDirect = "top";
        } else if(Mathf.Abs (fAngle) > 135) {
            worldMonster.m_strDirect = "bot";
        } else {
            worldMonster.m_strDirect = (fAngle < 0 ? "left":"right");
        }
        // The mirror depends only on the sign, so an angle of exactly 0 counts as non-negative and
        // mirrors.
        if(fAngle < 0) {
            worldMonster.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        } else {
            worldMonster.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1, 1, 1);
        }
        worldMonster.m_fRotate = fAngle;
    }

    /// <summary>
    /// Shows the "hit" effect on whichever raid player is passed; damage and skill side effects
    /// apply only when that player is the local one. A null target returns true without doing
    /// anything.
    /// </summary>
    protected bool doSkillHit(SkillData skillData, GameObject goMonsterSpr, GameObject goPlayerSpr) {
        if(goPlayerSpr == null) return true;
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        getSkillEffect(skillData.m_iEffectId, worldPlayer.m_goEffect, "hit", new Vector3(0,0,0), true);
        if(goPlayerSpr == m_goPlayerSpr) {
            return doSkillAttackDamage(skillData, goMonsterSpr);
        }
        return true;
    }

    /// <summary>
    /// True when every GameSprite under the effect has ended, and also when there are none.
    /// GetComponentsInChildren without includeInactive skips inactive objects, so a half hidden
    /// with SetActive(false) does not hold the effect open.
    /// </summary>
    protected bool chkEffectEnd(GameObject goEffectSpr) {
        GameSprite[] gameSprArray = goEffectSpr.GetComponentsInChildren<GameSprite>();
        int i = 0;
        GameSprite gameSpr = null;
        int iCount = gameSprArray.Length;
        for(i=0;i<iCount;i++) {
            gameSpr = gameSprArray[i];
            if(gameSpr.m_state != GameSprite.State.End) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Placeholder when the effect id is 0 or no release art exists: both halves are hidden, but it
    /// still carries WorldEffect state and gets a collider so the skill logic runs.
    /// </summary>
    protected GameObject getSkillDummyEffect(GameObject goEffectLayer, Vector3 vLocalPos) {
        GameObject goEffectSpr = (GameObject)Instantiate(this.m_goEffectSprPrefab, new Vector3(0,0,0), Quaternion.identity);
        goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
        goEffectSpr.GetComponent<Transform>().localPosition = vLocalPos;
        goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_goTopEffect.SetActive(false);
        worldEffect.m_goBotEffect.SetActive(false);
        return goEffectSpr;
    }

    /// <summary>
    /// Returns null when the id is 0 or the effect node has neither a "top_" nor a "bot_" node for
    /// strAction; initReleaseEffect then falls back to a dummy. With bEndDestroy, each playing half
    /// registers a callback that destroys the whole effect once every active sprite under it has
    /// ended, so whichever half ends last removes it.
    /// </summary>
    protected GameObject getSkillEffect(int iEffectId, GameObject goEffectLayer, string strAction, Vector3 vLocalPos, bool bEndDestroy) {
        XmlNode xmlEffect = null;
        GameObject goEffectSpr = null;
        WorldEffect worldEffect = null;
        GameSprite gameSprite = null;
        if(iEffectId != 0) {
            xmlEffect = XMLManager.getInstance().getElementById(this.m_xmlEffectRoot, iEffectId.ToString());
            XmlNode actionTopInfo = XMLManager.getInstance().getElementById(xmlEffect, "top_" + strAction);
            XmlNode actionBotInfo = XMLManager.getInstance().getElementById(xmlEffect, "bot_" + strAction);
            string strTexName = xmlEffect.Attributes["tex_name"].Value;
            if(actionTopInfo != null || actionBotInfo != null) {
                goEffectSpr = (GameObject)Instantiate(this.m_goEffectSprPrefab, new Vector3(0,0,0), Quaternion.identity);
                goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
                goEffectSpr.GetComponent<Transform>().localPosition = vLocalPos;
                goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
                worldEffect = goEffectSpr.GetComponent<WorldEffect>();
                if(actionTopInfo == null) {
                    worldEffect.m_goTopEffect.SetActive(false);
                } else {
                    gameSprite = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();
                    gameSprite.m_strAction = "top_" + strAction;
                    gameSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName)); 
                    gameSprite.play();
                    // The callback closes over goEffectSpr, which is already assigned before
                    // either sprite can finish.
                    if(bEndDestroy) {
                        gameSprite.addEndCallback(delegate(GameObject gameObject2) {
                            if(chkEffectEnd(goEffectSpr)) {
                                GameObject.Destroy(goEffectSpr);
                            }
                        });
                    }
                }
                if(actionBotInfo == null) {
                    worldEffect.m_goBotEffect.SetActive(false);
                } else {
                    gameSprite = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();
                    gameSprite.m_strAction = "bot_" + strAction;
                    gameSprite.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
                    gameSprite.play();
                    if(bEndDestroy) {
                        gameSprite.addEndCallback(delegate(GameObject gameObject2) {
                            if(chkEffectEnd(goEffectSpr)) {
                                GameObject.Destroy(goEffectSpr);
                            }
                        });
                    }
                }
            }
        }
        return goEffectSpr;
    }

    /// <summary>
    /// Sets the jump to cover exactly the distance to the target over the skill's duration, writing
    /// distance and speed into skillData. Example: target 300 away and duration 0.5 give speed 600;
    /// at 60 fps that is 10 per call, so the jump lands after 30 calls.
    /// </summary>
    protected void initJumpEffect(GameObject goMonsterSpr, SkillData skillData) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vDeltaPos;
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        Vector3 vPlayerPos = getTLLocalPos(worldMonster.m_goTargetPlayerSpr);
        vDeltaPos = new Vector3(vPlayerPos.x - vMonsterPos.x, vPlayerPos.y - vMonsterPos.y, 0);
        float fDistance = VectorMath.getInstance().magnitude(vDeltaPos);
        skillData.m_fDistance = fDistance;
        // A duration of 0 would make the speed infinite; skill data is expected to give a positive
        // duration for jumps.
        skillData.m_fSpeed = fDistance/skillData.m_fDuration;
        vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
        // The start point is offset one unit along the unit direction, then y is flipped back when
        // passed on.
        vMonsterPos.x += vDeltaPos.x;
        vMonsterPos.y += vDeltaPos.y;
        initReleaseEffect(goMonsterSpr, skillData, fAngle, this.m_goEffectScene, new Vector3(vMonsterPos.x, -vMonsterPos.y, 0));
    }

    /// <summary>
    /// Instant teleport: faces the target, plays "release" on the monster, sets the monster's rigid
    /// body position to the target's world position and hits the target at once. Nothing is added
    /// to m_listEffect, so no later update follows.
    /// </summary>
    protected void initFlashEffect(GameObject goMonsterSpr, SkillData skillData) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        getSkillEffect(skillData.m_iEffectId, worldMonster.m_goEffect, "release", new Vector3(0,0,0), true);
        Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().position;
        Rigidbody2D monsterSpr = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        // Setting Rigidbody2D.position places the body directly instead of moving it by velocity.
        monsterSpr.position = new Vector2(vPlayerPos.x, vPlayerPos.y);
        doSkillHit(skillData, goMonsterSpr, worldMonster.m_goTargetPlayerSpr);
    }
 
    /// <summary>
    /// Faces the target and creates the dash effect one unit ahead; travel and hits come later from
    /// doSkillChaseDash using the skill's speed and distance.
    /// </summary>
    protected void initDashEffect(GameObject goMonsterSpr, SkillData skillData) {
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        vMonsterPos.x += vDeltaPos.x;
        vMonsterPos.y += vDeltaPos.y;
        initReleaseEffect(goMonsterSpr, skillData, fAngle, this.m_goEffectScene, new Vector3(vMonsterPos.x, -vMonsterPos.y, 0));
    }

    /// <summary>
    /// The cone effect is created at the origin of the monster's own effect layer so it moves with
    /// the monster, and is aimed by the stored rotation.
    /// </summary>
    protected void initArcEffect(GameObject goMonsterSpr, SkillData skillData) {
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        vMonsterPos.x += vDeltaPos.x;
        vMonsterPos.y += vDeltaPos.y;
        initReleaseEffect(goMonsterSpr, skillData, fAngle, worldMonster.m_goEffect, new Vector3(0, 0, 0));
    }

    /// <summary>
    /// Drops the trap the skill distance along the line to the target, with rotation 0. Example:
    /// distance 150 with the target straight to the right places it 150 to the right.
    /// </summary>
    protected void initTrapEffect(GameObject goMonsterSpr, SkillData skillData) {
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        // m_fDistance here is a placement offset, while line shots use the same field as their
        // travel range.
        vMonsterPos.x += vDeltaPos.x * skillData.m_fDistance;
        vMonsterPos.y += vDeltaPos.y * skillData.m_fDistance;
        initReleaseEffect(goMonsterSpr, skillData, 0, this.m_goEffectScene, new Vector3(vMonsterPos.x, -vMonsterPos.y, 0));
    }

    /// <summary>
    /// Places the circle the skill distance toward the target, like the trap; the circle itself
    /// does not turn.
    /// </summary>
    protected void initCircleEffect(GameObject goMonsterSpr, SkillData skillData) {
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        vMonsterPos.x += vDeltaPos.x * skillData.m_fDistance;
        vMonsterPos.y += vDeltaPos.y * skillData.m_fDistance;
        initReleaseEffect(goMonsterSpr, skillData, 0, this.m_goEffectScene, new Vector3(vMonsterPos.x, -vMonsterPos.y, 0));
    }

    /// <summary>
    /// One straight shot aimed at the target, starting one unit from the monster; repeats come from
    /// doSkillRelease.
    /// </summary>
    protected void initLineShotEffect(GameObject goMonsterSpr, SkillData skillData) {
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        vMonsterPos.x += vDeltaPos.x;
        vMonsterPos.y += vDeltaPos.y;
        initReleaseEffect(goMonsterSpr, skillData, fAngle, this.m_goEffectScene, new Vector3(vMonsterPos.x, -vMonsterPos.y, 0));
    }

    /// <summary>
    /// Spreads m_iCastNum shots evenly across m_fAngle centred on the target. Example: angle 60, 4
    /// shots and a target at 90 give spacing 20 and shots at 60, 80, 100 and 120.
    /// </summary>
    protected void initArcShotEffect(GameObject goMonsterSpr, SkillData skillData) {
        float fAngle = getTargetRotate(goMonsterSpr);
        setMonsterRotate(goMonsterSpr, fAngle);
        Vector3 vMonsterPos = getTLLocalPos(goMonsterSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        vMonsterPos.x += vDeltaPos.x;
        vMonsterPos.y += vDeltaPos.y;
        // Spacing divides by one less than the shot count so the first and last shots sit on the
        // spread's edges.
        float fSpace = skillData.m_fAngle/(skillData.m_iCastNum-1f);
        float fStartAngle = fAngle - (skillData.m_fAngle/2);
        int i = 0;
        for(i=0;i<skillData.m_iCastNum;i++) {
            initReleaseEffect(goMonsterSpr, skillData, fStartAngle + (i*fSpace), this.m_goEffectScene, new Vector3(vMonsterPos.x, -vMonsterPos.y, 0));
        }
    }

    /// <summary>
    /// Creates the effect (or a dummy), copies the skill's parameters onto its WorldEffect,
    /// registers it in m_listEffect and attaches a collider. The skill size becomes both the hit
    /// range, halved by isPlayerInView, and the collider diameter.
    /// </summary>
    protected void initReleaseEffect(GameObject goMonsterSpr, SkillData skillData, float fAngle, GameObject goLayerSpr, Vector3 vLocalPos) {
        GameObject goEffectSpr = getSkillEffect(skillData.m_iEffectId, goLayerSpr, "release", vLocalPos, false);
        if(goEffectSpr == null) {
            goEffectSpr = getSkillDummyEffect(goLayerSpr, vLocalPos);
        }
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_fRotate = fAngle;
        if(skillData.m_bDirect) {
            worldEffect.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-worldEffect.m_fRotate, Vector3.forward);
        }
        // Starting at 1 makes periodic effects with a period of 1 or less tick on their first
        // update.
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
        worldEffect.m_fDelay = skillData.m_fDelay;
        worldEffect.m_goOwner = goMonsterSpr;
        this.m_listEffect.Add(goEffectSpr);
        // y is negated here and again inside createEffectCollider, so the collider's local
        // position equals vLocalPos.
        goEffectSpr.AddComponent<WorldCollider>().m_goColliderSpr = createEffectCollider(goEffectSpr, 
            new Vector3(vLocalPos.x, -vLocalPos.y, 0), worldEffect.m_fAtkDis);
    }

    /// <summary>
    /// Builds the physics body an effect rides on: a trigger circle of radius fSize/2 on a
    /// zero-gravity, non-rotating Rigidbody2D under the collider scene. The effect handlers set its
    /// velocity and read m_bHitWall from its WorldColliderHit.
    /// </summary>
    protected GameObject createEffectCollider(GameObject goEffectSpr, Vector3 vEntryPos, float fSize) {
        GameObject goEffectCollider = new GameObject("MEffectCollider");
        goEffectCollider.layer = LayerMask.NameToLayer("WorldMEffect");
        goEffectCollider.GetComponent<Transform>().parent = this.m_goColliderScene.GetComponent<Transform>();
        goEffectCollider.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
        goEffectCollider.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        CircleCollider2D circleCollider = goEffectCollider.AddComponent<CircleCollider2D>();
        circleCollider.center = new Vector2(0, 0);
        circleCollider.radius = fSize/2;
        // A trigger collider reports overlaps without pushing anything, so effects pass through
        // players and monsters.
        circleCollider.isTrigger = true;
        Rigidbody2D rigidBody = goEffectCollider.AddComponent<Rigidbody2D>();
        rigidBody.drag = 0;
        rigidBody.angularDrag = 0;
        rigidBody.fixedAngle = true;
        rigidBody.gravityScale = 0;
        WorldColliderHit worldColliderHit = goEffectCollider.AddComponent<WorldColliderHit>();
        worldColliderHit.m_goParent = goEffectSpr;
        worldColliderHit.m_collType = WorldColliderHit.ColliderType.MEffect;
        return goEffectCollider;
    }

    /// <summary>
    /// Teleports to a random point around the target: casts a ray from the target's world position
    /// in a random direction for up to the radius attribute against the WorldWall layer, and lands
    /// at the wall hit or at full radius. It then faces the target, plays the action and advances
    /// the script on the same call.
    /// </summary>
    protected void handleActionFlashOut(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().position;
        Vector3 vLocalPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().localPosition;
        vLocalPlayerPos = new Vector3(vLocalPlayerPos.x, -vLocalPlayerPos.y, vLocalPlayerPos.z);
        float fRadius = float.Parse(xmlAction.Attributes["radius"].Value);
        float t = UnityEngine.Random.Range(1f, 360f);
        Vector3 vGap;
        float fMagnitude;
        vGap = new Vector3();
        // Example: t = 90 gives (1, 0), straight along positive x; t = 180 gives (0, 1).
        Vector2 vRay = new Vector2( Mathf.Sin( t*m_fDegToRad), -Mathf.Cos(t*m_fDegToRad));
        vRay.Normalize();
        Vector2 v2PlayerPos = new Vector2(vPlayerPos.x, vPlayerPos.y);
        // The layer mask keeps only WorldWall so players and monsters do not shorten the ray.
        RaycastHit2D hit = Physics2D.Raycast(v2PlayerPos, vRay, fRadius, 1<<LayerMask.NameToLayer("WorldWall"));
        fMagnitude = fRadius;
        // Landing exactly on the hit point leaves the monster touching the wall rather than inside
        // it.
        if(hit.collider != null) {
            vGap = new Vector2(hit.point.x - v2PlayerPos.x, hit.point.y - v2PlayerPos.y);
            fMagnitude = vGap.magnitude;
        }
        Vector3 vMonsterPos = new Vector3(v2PlayerPos.x + vRay.x*fMagnitude, v2PlayerPos.y + vRay.y*fMagnitude, 0);
        Rigidbody2D monsterSpr = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        monsterSpr.position = new Vector2(vMonsterPos.x, vMonsterPos.y);
        vMonsterPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vMonsterPos);
        vGap = new Vector3(vLocalPlayerPos.x - vMonsterPos.x, vLocalPlayerPos.y - vMonsterPos.y, 0);
        float fAngle = getAngle(vGap);
        setMonsterRotate(goMonsterSpr, fAngle);
        changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
        doNextAction(goMonsterSpr);
    }

    /// <summary>
    /// Jumps toward the target: the ray runs from the monster toward the target for up to the
    /// radius, stopping at a wall. Example: radius 200 with the target 500 away moves 200; a wall
    /// 120 away stops it at 120.
    /// </summary>
    protected void handleActionFlashIn(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().position;
        Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().position;
        Vector3 vLocalPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().localPosition;
        vLocalPlayerPos = new Vector3(vLocalPlayerPos.x, -vLocalPlayerPos.y, vLocalPlayerPos.z);
        float fRadius = float.Parse(xmlAction.Attributes["radius"].Value);
        Vector3 vGap;
        float fMagnitude;
        vGap = new Vector3();
        // The ray uses world positions, while the facing below uses the target's flipped local
        // position.
        Vector2 vRay = new Vector2(vPlayerPos.x - vMonsterPos.x, vPlayerPos.y - vMonsterPos.y);
        vRay.Normalize();
        Vector2 v2MonsterPos = new Vector2(vMonsterPos.x, vMonsterPos.y);
        RaycastHit2D hit = Physics2D.Raycast(v2MonsterPos, vRay, fRadius, 1<<LayerMask.NameToLayer("WorldWall"));
        fMagnitude = fRadius;
        if(hit.collider != null) {
            vGap = new Vector2(hit.point.x - v2MonsterPos.x, hit.point.y - v2MonsterPos.y);
            fMagnitude = vGap.magnitude;
        }
        Vector3 vRallyPos = new Vector3(v2MonsterPos.x + vRay.x*fMagnitude, v2MonsterPos.y + vRay.y*fMagnitude, 0);
        Rigidbody2D monsterSpr = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        monsterSpr.position = new Vector2(vRallyPos.x, vRallyPos.y);
        vRallyPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vRallyPos);
        vGap = new Vector3(vLocalPlayerPos.x - vRallyPos.x, vLocalPlayerPos.y - vRallyPos.y, 0);
        float fAngle = getAngle(vGap);
        setMonsterRotate(goMonsterSpr, fAngle);
        changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
        doNextAction(goMonsterSpr);
    }

    /// <summary>
    /// Entry (End) faces the target, plays the action, reads dis, atk_dis and spd, and stores a
    /// target point dis along the heading. While in Dash, each call moves one step toward that
    /// point and counts down the remaining distance; once it is less than one step the monster
    /// stops and the script advances.
    /// </summary>
    protected void handleActionDash(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        if(worldMonster.m_dashState == WorldMonster.DashState.End) {
            Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().localPosition;
            vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, vPlayerPos.z);
            Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
            vMonsterPos = new Vector3(vMonsterPos.x, -vMonsterPos.y, vMonsterPos.z);
            Vector3 v = new Vector3(vPlayerPos.x-vMonsterPos.x, vPlayerPos.y-vMonsterPos.y, 0);
            float fAngle = getAngle(v);
            setMonsterRotate(goMonsterSpr, fAngle);
            changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
            // Example: dis 300 and spd 600 at 60 fps give steps of 10: the monster moves 30 times
            // and stops on the next call.
            float fTargetDis = float.Parse(xmlAction.Attributes["dis"].Value);
            float fSize = float.Parse(xmlAction.Attributes["atk_dis"].Value);
            float fSpeed = float.Parse(xmlAction.Attributes["spd"].Value);
            v = VectorMath.getInstance().normalize(v);
            worldMonster.m_vDashTargetPos = new Vector3(vMonsterPos.x + v.x*fTargetDis, vMonsterPos.y + v.y*fTargetDis, 0);
            worldMonster.m_fDashDistance = fTargetDis;
            worldMonster.m_fDashAtkDis = fSize;
            worldMonster.m_fDashSpeed = fSpeed;
            worldMonster.m_dashState = WorldMonster.DashState.Dash;
        } else if(worldMonster.m_dashState == WorldMonster.DashState.Dash) {
            Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
            vMonsterPos = new Vector3(vMonsterPos.x, -vMonsterPos.y, vMonsterPos.z);
            Vector3 vTargetPos = worldMonster.m_vDashTargetPos;
            float fOneFrameDis = worldMonster.m_fDashSpeed/m_fFps;
            // The step is capped at m_fMaxSpeed so a high spd cannot jump the collider far in one
            // call.
            fOneFrameDis = Mathf.Min(fOneFrameDis, m_fMaxSpeed);
            Vector3 vTargetDeltaPos = new Vector3(vTargetPos.x-vMonsterPos.x, vTargetPos.y-vMonsterPos.y, 0);
            vTargetDeltaPos = VectorMath.getInstance().normalize(vTargetDeltaPos);
            // The remaining distance, not the position, decides arrival, so being blocked does not
            // extend the dash.
            if(worldMonster.m_fDashDistance < fOneFrameDis) {
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = Vector2.zero;
                worldMonster.m_dashState = WorldMonster.DashState.End;
                doNextAction(goMonsterSpr);
            } else {
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = new Vector2(vTargetDeltaPos.x*fOneFrameDis*m_fRBodySpd, -vTargetDeltaPos.y*fOneFrameDis*m_fRBodySpd);
                worldMonster.m_fDashDistance -= fOneFrameDis;
            }
        }
    }
    
    /// <summary>
    /// Maps an IF node's upper-cased src to a test; ATK_DIS and P_DIS share the distance test, and
    /// any other source is false, sending doIFAction to an ELSE if there is one.
    /// </summary>
    protected bool isIFCondition(GameObject goMonsterSpr, XmlNode xmlIFAction) {
        string strSrc = xmlIFAction.Attributes["src"].Value.ToUpper();
        if(strSrc.Equals("ATK_DIS") || strSrc.Equals ("P_DIS")) {
            return doPlayerDisCondition(goMonsterSpr, xmlIFAction);
        } else if(strSrc.Equals("TAKE_DMG")) {
            return doTakeDmgCondition(goMonsterSpr, xmlIFAction);
        } else if(strSrc.Equals("M_HP")) {
            return doMonsterHpCondition(goMonsterSpr, xmlIFAction);
        } else if(strSrc.Equals("P_MP_USE")) {
            return doPlayerMpUseCondition(goMonsterSpr, xmlIFAction);
        } else if(strSrc.Equals("CHANGE_CHAR")) {
            return doChangePlayerCondition(goMonsterSpr, xmlIFAction);
        }
        return false;
    }

    /// <summary>
    /// True while the local player's change flag is set; doNextAction clears that flag on the
    /// monster's target.
    /// </summary>
    protected bool doChangePlayerCondition(GameObject goMonsterSpr, XmlNode xmlIFAction) {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        return worldPlayer.m_bChangePlayer;
    }

    /// <summary>
    /// Reads the local player's MP-use counter against the mp attribute; doNextAction zeroes the
    /// counter on the monster's target.
    /// </summary>
    protected bool doPlayerMpUseCondition(GameObject goMonsterSpr, XmlNode xmlIFAction) {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        float fMpUse = float.Parse(xmlIFAction.Attributes["mp"].Value);
        return worldPlayer.m_fMpUse >= fMpUse;
    }

    /// <summary>
    /// Compares current HP with value, which may be a percentage of current max HP. Example: op
    /// LESS, value "30%" and max 1000 are true while HP is below 300.
    /// </summary>
    protected bool doMonsterHpCondition(GameObject goMonsterSpr, XmlNode xmlIFAction) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        float fSrcValue = curMonsterData.m_fHp;
        string strOp = xmlIFAction.Attributes["op"].Value.ToUpper();
        string strValue = xmlIFAction.Attributes["value"].Value;
        float fDesValue = 0;
        if(strValue.IndexOf ("%") != -1) {
            fDesValue = curMonsterData.m_fMaxHp * (float.Parse(strValue.Replace("%", string.Empty))/100);
        } else {
            fDesValue = float.Parse(strValue);
        }
        return chkConditionOp(fSrcValue, strOp, fDesValue);
    }

    /// <summary>
    /// op must already be upper-case, which the callers ensure; an unknown op returns false, and
    /// EQUAL is exact float equality.
    /// </summary>
    protected bool chkConditionOp(float fSrc, string strOp, float fDes) {
        if(strOp.Equals ("GREATER")) {
            return fSrc > fDes;
        } else if(strOp.Equals ("LESS")) {
            return fSrc < fDes;
        } else if(strOp.Equals ("EQUAL")) {
            return fSrc == fDes;
        } else if(strOp.Equals ("GEQUAL")) {
            return fSrc >= fDes;
        } else if(strOp.Equals ("LEQUAL")) {
            return fSrc <= fDes;
        } else if(strOp.Equals ("NEQUAL")) {
            return fSrc != fDes;
        }
        return false;
    }

    /// <summary>
    /// True once the damage the monster took since the last doNextAction reaches the dmg attribute.
    /// </summary>
    protected bool doTakeDmgCondition(GameObject goMonsterSpr, XmlNode xmlIFAction) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        float fDmg = float.Parse(xmlIFAction.Attributes["dmg"].Value);
        return worldMonster.m_fTakeDmg >= fDmg;
    }

    /// <summary>
    /// Measures from the local player whatever the monster's target; flipping both y values does
    /// not change the distance. Example: op LESS with value 200 is true while the player is under
    /// 200 away.
    /// </summary>
    protected bool doPlayerDisCondition(GameObject goMonsterSpr, XmlNode xmlIFAction) {
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0);
        Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
        vMonsterPos = new Vector3(vMonsterPos.x, -vMonsterPos.y, 0);
        Vector3 v = VectorMath.getInstance().minus(vPlayerPos, vMonsterPos);
        float fDis = VectorMath.getInstance().magnitude(v);
        string strOp = xmlIFAction.Attributes["op"].Value.ToUpper();
        float fValue = float.Parse(xmlIFAction.Attributes["value"].Value);
        return chkConditionOp(fDis, strOp, fValue);
    }

    /// <summary>
    /// Scans forward from the current action to the next ENDIF and leaves the index on it. Nesting
    /// is not tracked, so the first ENDIF found ends the scan; with none left it logs and leaves
    /// the index one past the last node, which getNextValueAction wraps to 0.
    /// </summary>
    protected void gotoEndIF(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        string strType = string.Empty;
        XmlNode xmlTempAction = null;
        int iTempAction = curMonsterData.m_iCurAction;
        // Nodes are fetched by an id equal to their index, so a state's action ids must run from 0
        // to child count - 1.
        while(!strType.Equals("ENDIF")) {
            if((++iTempAction) > curMonsterData.m_xmlStateNode.ChildNodes.Count-1) {
                Debug.Log("Missing EndIF");
                break;
            }
            xmlTempAction = XMLManager.getInstance().getElementById(curMonsterData.m_xmlStateNode, iTempAction.ToString());
            strType = xmlTempAction.Attributes["type"].Value.ToUpper();
        }
        curMonsterData.m_iCurAction = iTempAction;
    }

    /// <summary>
    /// Advances to the next runnable action, wrapping to 0 past the end. IF, ELSE and ELSEIF blocks
    /// reached in sequence are skipped whole through gotoEndIF and ENDIF markers are stepped over,
    /// so branch bodies run only when doIFAction jumps into them. Example: 0 walk, 1 IF, 2 skill, 3
    /// ENDIF, 4 delay: from 0 the next is 4.
    /// </summary>
    protected XmlNode getNextValueAction(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        string strType = null;
        XmlNode xmlAction = null;
        while(true) {
            // The increment is applied to the stored index itself, so the monster's place in the
            // script moves even before a runnable node is found.
            if((++curMonsterData.m_iCurAction) > curMonsterData.m_xmlStateNode.ChildNodes.Count-1) {
                curMonsterData.m_iCurAction = 0;
            }
            xmlAction = XMLManager.getInstance().getElementById(curMonsterData.m_xmlStateNode, curMonsterData.m_iCurAction.ToString());
            strType = xmlAction.Attributes["type"].Value.ToUpper();
            // Hitting an ELSE in sequence means the IF body just finished, so the ELSE part is
            // skipped to its ENDIF.
            if(strType.Equals("IF") || strType.Equals("ELSE") || strType.Equals("ELSEIF")) {
                gotoEndIF(goMonsterSpr);
            } else if(strType.Equals("ENDIF")) {
                continue;
            } else {
                break;
            }
        }
        return xmlAction;
    }

    /// <summary>
    /// Looks at the node after the current action. If it is an IF whose condition holds, it jumps
    /// onto the IF and calls doNextAction, so the first node inside the branch starts at once;
    /// otherwise it searches forward for an ELSE to jump onto in the same way, or stops at ENDIF.
    /// Because it runs on every AI call, a condition can cut the current action short.
    /// </summary>
    protected void doIFAction(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        int iNextIndex = curMonsterData.m_iCurAction;
        iNextIndex++;
        if(iNextIndex > curMonsterData.m_xmlStateNode.ChildNodes.Count-1) {
            return;
        }
        XmlNode xmlCurAction = XMLManager.getInstance().getElementById(curMonsterData.m_xmlStateNode, curMonsterData.m_iCurAction.ToString());
        XmlNode xmlNextAction = XMLManager.getInstance().getElementById(curMonsterData.m_xmlStateNode, iNextIndex.ToString());
        string strNextType = xmlNextAction.Attributes["type"].Value.ToUpper();
        // Example: 0 walk, 1 IF (M_HP LESS 50%), 2 skill, 3 ELSE, 4 dash, 5 ENDIF: at 40% HP the
        // index goes to 1 and the skill starts; at 60% it goes to 3 and the dash starts.
        if(strNextType.Equals("IF")) {
            if(isIFCondition(goMonsterSpr,xmlNextAction)) {
                curMonsterData.m_iCurAction = iNextIndex;
                doNextAction(goMonsterSpr);
            } else {
                // When the condition fails, the index is left unchanged if no ELSE is found, so
                // the test repeats on the next call.
                while(true) {
                    iNextIndex++;
                    if(iNextIndex > curMonsterData.m_xmlStateNode.ChildNodes.Count-1) {
                        break;
                    }
                    xmlCurAction = XMLManager.getInstance().getElementById(curMonsterData.m_xmlStateNode, iNextIndex.ToString());
                    strNextType = xmlCurAction.Attributes["type"].Value.ToUpper();
                    if(strNextType.Equals("ENDIF")) {
                        break;
                    } else if(strNextType.Equals("ELSE")) {
                        curMonsterData.m_iCurAction = iNextIndex;
                        doNextAction(goMonsterSpr);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the per-action IF counters, selects the HP state, fetches the next action and sets
    /// the monster's state from its type; types with no branch leave the state unchanged. A target
    /// is required because the player counters are read from it.
    /// </summary>
    protected void doNextAction(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        WorldPlayer worldPlayer = worldMonster.m_goTargetPlayerSpr.GetComponent<WorldPlayer>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        // Damage taken, MP used and the change flag count from the start of each action, which is
        // what the TAKE_DMG, P_MP_USE and CHANGE_CHAR conditions test.
        worldMonster.m_fTakeDmg = 0;
        worldPlayer.m_fMpUse = 0;
        worldPlayer.m_bChangePlayer = false;
        XmlNode xmlState = null;
        int i = 0;
        float fHp = 0;
        int iCount = curMonsterData.m_listState.Count;
        // States are scanned in list order and the first whose hp share is at or below current HP
        // wins; if none qualifies, the last state examined stays chosen. Example: states 70%, 30%
        // and 0% with base HP 1000 and current 500 choose the 30% state.
        for(i=0;i<iCount;i++) {
            xmlState = curMonsterData.m_listState[i];
            fHp = baseMonsterData.m_fHp * int.Parse(xmlState.Attributes["hp"].Value.Replace("%", string.Empty))/100f;
            if(curMonsterData.m_fHp >= fHp) {
                break;
            }
        }
        // Entering a different state resets its index to 0 before getNextValueAction advances it,
        // while staying in a state keeps its place.
        if(curMonsterData.m_xmlStateNode != xmlState) {
            curMonsterData.m_iCurAction = 0;
        }
        curMonsterData.m_xmlStateNode = xmlState;
        XmlNode xmlAction = getNextValueAction(goMonsterSpr);
        string strType = xmlAction.Attributes["type"].Value.ToUpper();
        curMonsterData.m_xmlAction = xmlAction;
        // The node is stored in m_xmlAction before the state changes, because every handler reads
        // its attributes from there.
        if(strType.Equals("DASH")) {
            worldMonster.m_state = WorldMonster.State.Dash;
        } else if(strType.Equals("DELAY")) {
            worldMonster.m_state = WorldMonster.State.Delay;
        } else if(strType.Equals("CHASE_ATTACK")) {
            worldMonster.m_state = WorldMonster.State.ChaseAttack; 
        } else if(strType.Equals("CHASE_SHOOT")) {
            worldMonster.m_state = WorldMonster.State.ChaseShoot;
        } else if(strType.Equals("CIRCULAR")) {
            worldMonster.m_state = WorldMonster.State.Circular;
        } else if(strType.Equals("ARC")) {
            worldMonster.m_state = WorldMonster.State.Arc;
        } else if(strType.Equals("FLASH")) {
            worldMonster.m_state = WorldMonster.State.Flash;
        } else if(strType.Equals("FLASH_IN")) {
            worldMonster.m_state = WorldMonster.State.FlashIn;
        } else if(strType.Equals("FLASH_OUT")) {
            worldMonster.m_state = WorldMonster.State.FlashOut;
        } else if(strType.Equals ("SKILL")) {
            worldMonster.m_state = WorldMonster.State.Skill;
        }
    }
    
    /// <summary>
    /// Entry reads time, atk_dis, spd, escape_dis and escape_spd. While walking: a target within
    /// escape_dis/2 makes the monster back away at escape speed; otherwise one within atk_dis/2
    /// makes it stop, face and shoot; otherwise it walks toward the target. After time seconds it
    /// stops and the script advances.
    /// </summary>
    protected void handleActionChaseShoot(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        if(worldMonster.m_chaseState == WorldMonster.ChaseState.End) {
            float fTargetTime = float.Parse(xmlAction.Attributes["time"].Value);
            float fSize = float.Parse(xmlAction.Attributes["atk_dis"].Value);
            float fSpeed = float.Parse(xmlAction.Attributes["spd"].Value);
            float fEscapeDis = float.Parse(xmlAction.Attributes["escape_dis"].Value);
            float fEscapeSpeed = float.Parse(xmlAction.Attributes["escape_spd"].Value);
            changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
            worldMonster.m_fChaseElapseTime = 0;
            worldMonster.m_fChaseTargetTime = fTargetTime;
            worldMonster.m_fChaseSpeed = fSpeed;
            worldMonster.m_fChaseAtkDis = fSize;
            worldMonster.m_fChaseEscapeDis = fEscapeDis;
            worldMonster.m_fChaseEscapeSpeed = fEscapeSpeed;
            worldMonster.m_chaseState = WorldMonster.ChaseState.Walk;
        } else if(worldMonster.m_chaseState == WorldMonster.ChaseState.Walk) {
            Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().localPosition;
            vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, vPlayerPos.z);
            Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
            vMonsterPos = new Vector3(vMonsterPos.x, -vMonsterPos.y, vMonsterPos.z);
            Vector3 v = new Vector3(vPlayerPos.x-vMonsterPos.x, vPlayerPos.y-vMonsterPos.y, 0);
            float fAngle;
            // Escape is tested first, so a target inside both ranges makes the monster retreat
            // instead of shooting.
            if(isPlayerInView(goMonsterSpr, worldMonster.m_goTargetPlayerSpr, worldMonster.m_fChaseEscapeDis)) {
                v.x = -v.x;
                v.y = -v.y;
                fAngle = getAngle(v);
                setMonsterRotate(goMonsterSpr, fAngle);
                changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
                float fOneFrameDis = worldMonster.m_fChaseEscapeSpeed/m_fFps;
                v.Normalize();
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = new Vector2(v.x*fOneFrameDis*m_fRBodySpd, -v.y*fOneFrameDis*m_fRBodySpd);
            } else if(isPlayerInView(goMonsterSpr, worldMonster.m_goTargetPlayerSpr, worldMonster.m_fChaseAtkDis)) {
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = Vector2.zero;
                fAngle = getAngle(v);
                setMonsterRotate(goMonsterSpr, fAngle);
                doShootAttack(goMonsterSpr);
            } else {
                fAngle = getAngle(v);
                setMonsterRotate(goMonsterSpr, fAngle);
                changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
                float fOneFrameDis = worldMonster.m_fChaseSpeed/m_fFps;
                float fDis = VectorMath.getInstance().magnitude(v);
                v.Normalize();
                // The last step is shortened to the remaining distance so the monster does not
                // overshoot: 3 away with a step of 5 moves 3.
                if(fDis < fOneFrameDis) {
                    fOneFrameDis = fDis;
                }
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = new Vector2(v.x*fOneFrameDis*m_fRBodySpd, -v.y*fOneFrameDis*m_fRBodySpd);
            }
            // The chase timer runs whatever the branch, so retreating and shooting both use up the
            // action's time.
            worldMonster.m_fChaseElapseTime += this.m_fElapseTime;
            if(worldMonster.m_fChaseElapseTime >= worldMonster.m_fChaseTargetTime) {
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = Vector2.zero;
                worldMonster.m_chaseState = WorldMonster.ChaseState.End;
                doNextAction(goMonsterSpr);
            }
        }
    }
    
    /// <summary>
    /// Like ChaseShoot without retreat: within atk_dis/2 and not dazed or feared it stops and makes
    /// an instant normal attack, otherwise it approaches. After time seconds it stops and advances.
    /// </summary>
    protected void handleActionChaseAttack(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        if(worldMonster.m_chaseState == WorldMonster.ChaseState.End) {
            float fTargetTime = float.Parse(xmlAction.Attributes["time"].Value);
            float fSize = float.Parse(xmlAction.Attributes["atk_dis"].Value);
            float fSpeed = float.Parse(xmlAction.Attributes["spd"].Value);
            changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
            worldMonster.m_fChaseElapseTime = 0;
            worldMonster.m_fChaseTargetTime = fTargetTime;
            worldMonster.m_fChaseSpeed = fSpeed;
            worldMonster.m_fChaseAtkDis = fSize;
            worldMonster.m_chaseState = WorldMonster.ChaseState.Walk;
        } else if(worldMonster.m_chaseState == WorldMonster.ChaseState.Walk) {
            Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().localPosition;
            vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, vPlayerPos.z);
            Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
            vMonsterPos = new Vector3(vMonsterPos.x, -vMonsterPos.y, vMonsterPos.z);
            Vector3 v = new Vector3(vPlayerPos.x-vMonsterPos.x, vPlayerPos.y-vMonsterPos.y, 0);
            float fAngle = getAngle(v);
            setMonsterRotate(goMonsterSpr, fAngle);
            changeAction(goMonsterSpr, xmlAction.Attributes["action"].Value);
            // Daze or fear keeps the monster walking toward the target even when in range, because
            // the attack branch is skipped.
            if(!worldMonster.m_bDaze && !worldMonster.m_bFear && isPlayerInView(goMonsterSpr, worldMonster.m_goTargetPlayerSpr, worldMonster.m_fChaseAtkDis)) {
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = Vector2.zero;
                doNormalAttack(goMonsterSpr, true);
            } else {
                float fOneFrameDis = worldMonster.m_fChaseSpeed/m_fFps;
                float fDis = VectorMath.getInstance().magnitude(v);
                v.Normalize();
                if(fDis < fOneFrameDis) {
                    fOneFrameDis = fDis;
                }
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = new Vector2(v.x*fOneFrameDis*m_fRBodySpd, -v.y*fOneFrameDis*m_fRBodySpd);
            }
            worldMonster.m_fChaseElapseTime += this.m_fElapseTime;
            if(worldMonster.m_fChaseElapseTime >= worldMonster.m_fChaseTargetTime) {
                Rigidbody2D rigidBody = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rigidBody.velocity = Vector2.zero;
                worldMonster.m_chaseState = WorldMonster.ChaseState.End;
                doNextAction(goMonsterSpr);
            }
        }
    }

    /// <summary>
    /// Fires when the attack-speed timer has reached atk_spd; the timer resets and the attack
    /// animation plays unless already playing. Example: atk_spd 1 at 0.25 per call fires on every
    /// fourth call while in range.
    /// </summary>
    protected void doShootAttack(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        XmlNode xmlAction = curMonsterData.m_xmlAction;
        if(worldMonster.m_fAttackElapseTime >= curMonsterData.m_fAtkSpd) {
            worldMonster.m_fAttackElapseTime = 0;
            if(!getAction(goMonsterSpr).Equals("attack")) {
                changeAction(goMonsterSpr, "attack");
            }
            // Every bullet of a volley is built from the same position and aim, so bullet_num
            // copies start on top of each other.
            int iBulletNum = int.Parse(xmlAction.Attributes["bullet_num"].Value);
            int iBulletId = int.Parse(xmlAction.Attributes["bullet"].Value);
            int i = 0;
            for(i=0;i<iBulletNum;i++) {
                createBullet(goMonsterSpr, iBulletId, xmlAction);
            }
        }
    }
    
    /// <summary>
    /// Defaults when the attributes are missing: speed 640, size 50, range 2000. The bullet starts
    /// 32 units from the monster toward the target, is parented to the world scene at z -20, faces
    /// its heading, and gets a fresh collider at its start point.
    /// </summary>
    protected void createBullet(GameObject goMonsterSpr, int iBulletId, XmlNode xmlAction) {
        float fBulletSpeed = 640;
        float fBulletSize = 50;
        float fBulletDis = 2000;
        if(xmlAction.Attributes["bullet_speed"] != null) {
            fBulletSpeed = float.Parse(xmlAction.Attributes["bullet_speed"].Value);
        }
        if(xmlAction.Attributes["bullet_size"] != null) {
            fBulletSize = float.Parse(xmlAction.Attributes["bullet_size"].Value);
        }
        if(xmlAction.Attributes["bullet_dis"] != null) {
            fBulletDis = float.Parse(xmlAction.Attributes["bullet_dis"].Value);
        }
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        Vector3 vPlayerPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform>().localPosition;
        vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, vPlayerPos.z);
        Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform>().localPosition;
        vMonsterPos = new Vector3(vMonsterPos.x, -vMonsterPos.y, vMonsterPos.z);
        Vector3 v = new Vector3(vPlayerPos.x-vMonsterPos.x, vPlayerPos.y-vMonsterPos.y, 0);
        v = VectorMath.getInstance().normalize(v);
        vMonsterPos.x += v.x*32;
        vMonsterPos.y += v.y*32;
        // The pool for this bullet id is filled on demand, so the first shot of a new id builds
        // its clone factory.
        if(ObjectPool.getInstance().getObjectNum("MBullet" + iBulletId) <= 0) {
            addBulletPool(iBulletId);
        }
        GameObject goBulletSpr = ObjectPool.getInstance().popObject("MBullet" + iBulletId);
        goBulletSpr.GetComponent<Transform>().parent = this.m_goWorldScene.GetComponent<Transform>();
        // vMonsterPos is in the y-flipped frame, so y is negated back when writing the Transform.
        goBulletSpr.GetComponent<Transform>().localPosition = new Vector3(vMonsterPos.x, -vMonsterPos.y, -20);
        goBulletSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
        WorldBullet worldBullet = goBulletSpr.GetComponent<WorldBullet>();
        worldBullet.m_iBulletId = iBulletId;
        worldBullet.m_goMonsterSpr = goMonsterSpr;
        worldBullet.m_fSpeed = fBulletSpeed;
        worldBullet.m_fAtkDis = fBulletSize;
        worldBullet.m_fDistance = 0;
        worldBullet.m_fTotalDis = fBulletDis;
        worldBullet.m_fRotate = getAngle(v);
        worldBullet.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-worldBullet.m_fRotate, Vector3.forward);
        this.m_listBullet.Add(goBulletSpr);
        goBulletSpr.AddComponent<WorldCollider>().m_goColliderSpr = createBulletCollider(goBulletSpr, 
            new Vector3(vMonsterPos.x, vMonsterPos.y, 0), worldBullet.m_fAtkDis);
    }

    /// <summary>
    /// Same construction as createEffectCollider, but on the WorldMBullet layer and tagged MBullet,
    /// with radius fSize/2.
    /// </summary>
    protected GameObject createBulletCollider(GameObject goBulletSpr, Vector3 vEntryPos, float fSize) {
        GameObject goBulletCollider = new GameObject("MBulletCollider");
        goBulletCollider.layer = LayerMask.NameToLayer("WorldMBullet");
        goBulletCollider.GetComponent<Transform>().parent = this.m_goColliderScene.GetComponent<Transform>();
        goBulletCollider.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
        goBulletCollider.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        CircleCollider2D circleCollider = goBulletCollider.AddComponent<CircleCollider2D>();
        circleCollider.center = new Vector2(0, 0);
        circleCollider.radius = fSize/2;
        circleCollider.isTrigger = true;
        Rigidbody2D rigidBody = goBulletCollider.AddComponent<Rigidbody2D>();
        rigidBody.drag = 0;
        rigidBody.angularDrag = 0;
        rigidBody.fixedAngle = true;
        rigidBody.gravityScale = 0;
        WorldColliderHit worldColliderHit = goBulletCollider.AddComponent<WorldColliderHit>();
        worldColliderHit.m_goParent = goBulletSpr;
        worldColliderHit.m_collType = WorldColliderHit.ColliderType.MBullet;
        return goBulletCollider;
    }

    /// <summary>
    /// Registers a factory with ObjectPool under "MBullet" + id: each clone of the bullet prefab
    /// gets a GameSprite playing "still" with the bullet node's texture. The key is the one
    /// doBulletChaseAction returns bullets under.
    /// </summary>
    protected void addBulletPool(int iBulletId) {
        XmlNode xmlBullet = XMLManager.getInstance().getElementById(this.m_xmlBulletRoot, iBulletId.ToString());
        string strTexName = xmlBullet.Attributes["tex_name"].Value;
        ObjectPool.getInstance().addObject("MBullet" + iBulletId, "Prefabs/World/BulletSpr", delegate(GameObject goClone) {
            WorldBullet worldBullet = goClone.GetComponent<WorldBullet>();
            GameSprite gameSprite = worldBullet.m_goSpr.AddComponent<GameSprite>();
            gameSprite.m_strAction = "still";
            gameSprite.initSprite(xmlBullet, UpdateManager.getInstance().getSpriteAsset(strTexName));
            gameSprite.play();
            return goClone;
        });
    }
    #endregion

    #region Collider
    /// <summary>
    /// Resolves a delayed normal attack 0.2 s after doNormalAttack set Attack: damage lands only if
    /// the target is still the local player and within atk_dis/2, and the attack ends either way.
    /// </summary>
    protected void handleMonsterAttack(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        worldMonster.m_fAttackDelayElapseTime += this.m_fElapseTime;
        // Example: at 0.05 per call the hit resolves on the fourth call after the attack started.
        if(worldMonster.m_fAttackDelayElapseTime >= 0.2f) {
            worldMonster.m_fAttackDelayElapseTime = 0;
            if(worldMonster.m_goTargetPlayerSpr == m_goPlayerSpr && isPlayerInView(goMonsterSpr, worldMonster.m_goTargetPlayerSpr, curMonsterData.m_fAtkDis)) {
                doNormalAttackDamage(goMonsterSpr);
            }
            worldMonster.m_attackState = WorldMonster.AttackState.End;
        }
    }

    /// <summary>
    /// Gated by the attack-speed timer that handleWorldMonster advances. Plays "attack" with a clip
    /// time of atk_spd capped at 0.5; against the local player it deals damage now when bInstant or
    /// arms handleMonsterAttack for 0.2 s later, and against other players only the animation
    /// plays.
    /// </summary>
    protected void doNormalAttack(GameObject goMonsterSpr, bool bInstant) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        if(worldMonster.m_fAttackElapseTime >= curMonsterData.m_fAtkSpd) {
            worldMonster.m_fAttackElapseTime = 0;
            if(!getAction(goMonsterSpr).Equals("attack")) {
                // Example: atk_spd 1.2 gives a clip time of 0.5; atk_spd 0.3 gives 0.3.
                float fActionTime = curMonsterData.m_fAtkSpd;
                fActionTime = Mathf.Min(fActionTime, 0.5f);
                changeAction(goMonsterSpr, "attack", fActionTime);
            }
            if(worldMonster.m_goTargetPlayerSpr == m_goPlayerSpr) {
                if(bInstant) {
                    doNormalAttackDamage(goMonsterSpr);
                } else {
                    worldMonster.m_fAttackDelayElapseTime = 0;
                    worldMonster.m_attackState = WorldMonster.AttackState.Attack;
                }
            }
        }
    }
    
    /// <summary>
    /// Damage from a skill hit on the local player. The local player gains 2 RP up to its max and
    /// its RP timer resets even on a miss, and the skill's effects run before the miss roll, so
    /// buffs and status changes land on a miss too.
    /// </summary>
    protected bool doSkillAttackDamage(SkillData skillData, GameObject goMonsterSpr) {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        WorldRaidPlayer worldRaidPlayer = null;
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        // A new MonsterData is given rebaseStatus with the monster's current data, and the status
        // and transform effects then write to this object, which feeds this hit's miss and damage
        // rolls.
        MonsterData cloneMonsterData = new MonsterData();
        cloneMonsterData.rebaseStatus(curMonsterData);
        curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp + 2, curTeamData.m_fMaxRp);
        worldPlayer.m_fRpElapseTime = 0;
        worldPlayer.m_goAttackMonsterSpr = goMonsterSpr;
        // P_ effects go to the monster's target and M_BUFF to the monster's own data, not to the
        // new object.
        handleSkillEffect(goMonsterSpr, skillData, cloneMonsterData);
        if(isMiss(cloneMonsterData, curTeamData)) {
            showMissText();
            worldRaidPlayer = m_goPlayerSpr.GetComponent<WorldRaidPlayer>();
            worldRaidPlayer.m_jArrDamage.Add(0);
            return true;
        }
        int iTotalDmg = getTotalDmg(cloneMonsterData, curTeamData);
        curTeamData.m_fHp -= iTotalDmg;
        worldRaidPlayer = m_goPlayerSpr.GetComponent<WorldRaidPlayer>();
        worldRaidPlayer.m_jArrDamage.Add(iTotalDmg);
        showDmgText(iTotalDmg);
        if(curTeamData.m_fHp <= 0) {
            if(!worldPlayer.m_bDead) {
                worldPlayer.m_bDead = true;
                showDeadEffect();
            }
        } else {
            showHurtEffect();
            if(skillData.m_fPush != 0) {
                // The roll is rounded to a whole number from 1 to 100 and compared with the push
                // chance as a percentage, so push 25 pushes on roughly a quarter of hits.
                float fGacha = Mathf.RoundToInt(UnityEngine.Random.Range(1f, 100f));
                if(fGacha <= skillData.m_fPush) {
                    pushPlayer(goMonsterSpr, skillData.m_fPushDis);
                }
            }
        }
        return true;
    }
    
    /// <summary>
    /// Hit chance is monster hit minus player agility, floored at 0, read as a percentage. Example:
    /// hit 80 against agi 30 gives 50, so rolls above 50 miss; at 0 every roll misses since the
    /// roll is at least 1.
    /// </summary>
    protected bool isMiss(MonsterData monsterData, TeamData teamData) {
        float fRate = (monsterData.m_fHit - teamData.m_fAgi);
        fRate = Mathf.Max (0, fRate);
        float fGacha = UnityEngine.Random.Range(1f, 100f);
        return !(fGacha <= fRate);
    }

    /// <summary>
    /// Physical damage is atk * atk / max(1, atk + 2 * def): atk 100 against def 50 gives 100 * 100
    /// / 200 = 50, and magic uses ats and adf the same way. Each of four element terms multiplies a
    /// monster element by (1 + player element / 1000) and then by (1 - player element / 1000),
    /// pairing the elements as written.
    /// </summary>
    protected int getTotalDmg(MonsterData monsterData, TeamData teamData) {
        float fAtkDmg = monsterData.m_fAtk * (monsterData.m_fAtk / Mathf.Max(1, monsterData.m_fAtk + teamData.m_fDef * 2));
        float fMagDmg = monsterData.m_fAts * (monsterData.m_fAts / Mathf.Max(1, monsterData.m_fAts + teamData.m_fAdf * 2));
        float fWindDmg = monsterData.m_fFireEle * (1 + teamData.m_fWindEle /1000f);
        float fFireDmg = monsterData.m_fWaterEle * (1 + teamData.m_fFireEle /1000f);
        float fEarthDmg = monsterData.m_fEarthEle * (1 + teamData.m_fWaterEle /1000f);
        float fWaterDmg = monsterData.m_fWindEle * (1 + teamData.m_fEarthEle /1000f);
        // These clamps write back into teamData, so the player's current element values stay
        // capped at 1000 after the call; the multipliers above use the values from before the
        // clamp.
        teamData.m_fFireEle = Mathf.Min(teamData.m_fFireEle, 1000);
        teamData.m_fWaterEle = Mathf.Min(teamData.m_fWaterEle, 1000);
        teamData.m_fEarthEle = Mathf.Min(teamData.m_fEarthEle, 1000);
        teamData.m_fWindEle = Mathf.Min(teamData.m_fWindEle, 1000);
        float fWindPer = 1 - teamData.m_fFireEle /1000f;
        float fFirePer = 1 - teamData.m_fWaterEle /1000f;
        float fEarthPer = 1 - teamData.m_fEarthEle /1000f;
        float fWaterPer = 1 - teamData.m_fWindEle /1000f;
        float fRealTotalWindDmg = fWindDmg * fWindPer;
        float fRealTotalFireDmg = fFireDmg * fFirePer;
        float fRealTotalEarthDmg = fEarthDmg * fEarthPer;
        float fRealTotalWaterDmg = fWaterDmg * fWaterPer;
        fAtkDmg = Mathf.Max(0, fAtkDmg * monsterData.m_fAtkDmgMultiply);
        fMagDmg = Mathf.Max(0, fMagDmg * monsterData.m_fAtsDmgMultiply);
        float fFinalDmg = fAtkDmg + fMagDmg + fRealTotalWindDmg + fRealTotalFireDmg + fRealTotalEarthDmg + fRealTotalWaterDmg;
        // Global multipliers are applied after the parts are summed, and the sum is floored at 0
        // before the crit roll.
        fFinalDmg = Mathf.Max(0, fFinalDmg * monsterData.m_fDmgMultiply * teamData.m_fTakeDmgMultiply);
        float fCriGacha = UnityEngine.Random.Range(1f, 100f);
        bool bCrit = fCriGacha <= monsterData.m_fCri;
        if(bCrit) {
            // A crit multiplies by cri_dmg + 0.5: cri_dmg 1.5 doubles the damage. The result is
            // floored and raised to at least 1.
            fFinalDmg *= monsterData.m_fCriDmg + 0.5f;
        }
        int iDamage = Mathf.FloorToInt(fFinalDmg);
        iDamage = Mathf.Max(1, iDamage);
        return iDamage;
    }

    /// <summary>
    /// Normal-attack damage on the local player, following the same sequence as doSkillAttackDamage
    /// without skill effects; the push chance and distance come from the monster's own data.
    /// </summary>
    protected bool doNormalAttackDamage(GameObject goMonsterSpr) {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        WorldRaidPlayer worldRaidPlayer = null;
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        MonsterData cloneMonsterData = new MonsterData();
        cloneMonsterData.rebaseStatus(curMonsterData);
        curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp + 2, curTeamData.m_fMaxRp);
        worldPlayer.m_fRpElapseTime = 0;
        worldPlayer.m_goAttackMonsterSpr = goMonsterSpr;
        if(isMiss(cloneMonsterData, curTeamData)) {
            showMissText();
            worldRaidPlayer = m_goPlayerSpr.GetComponent<WorldRaidPlayer>();
            worldRaidPlayer.m_jArrDamage.Add(0);
            return true;
        }
        int iTotalDmg = getTotalDmg(cloneMonsterData, curTeamData);
        curTeamData.m_fHp -= iTotalDmg;
        worldRaidPlayer = m_goPlayerSpr.GetComponent<WorldRaidPlayer>();
        worldRaidPlayer.m_jArrDamage.Add(iTotalDmg);
        showDmgText(iTotalDmg);
        if(curTeamData.m_fHp <= 0) {
            if(!worldPlayer.m_bDead) {
                worldPlayer.m_bDead = true;
                showDeadEffect();
            }
        } else {
            showHurtEffect();
            // Push is only rolled when the player survives the hit.
            if(cloneMonsterData.m_fPush != 0) {
                float fGacha = Mathf.RoundToInt(UnityEngine.Random.Range(1f, 100f));
                if(fGacha <= cloneMonsterData.m_fPush) {
                    pushPlayer(goMonsterSpr, cloneMonsterData.m_fPushDis);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs each child of the skill's effect list by id, so ids must run 0..n-1. M_STATUS and
    /// M_TRANSFORM write to the monster data passed in; M_BUFF goes to the monster's own current
    /// data, and P_ effects go to the monster's target, which need not be the local player being
    /// damaged.
    /// </summary>
    protected void handleSkillEffect(GameObject goMonsterSpr, SkillData skillData, MonsterData curMonsterData) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        XmlNode xmlEffectList = skillData.m_xmlEffect;
        int iChildNodes = xmlEffectList.ChildNodes.Count;
        XmlNode xmlEffect = null;
        string strEffectType = null;
        for(int i=0;i<iChildNodes;i++) {
            xmlEffect = XMLManager.getInstance().getElementById(xmlEffectList, i.ToString());
            strEffectType = xmlEffect.Attributes["type"].Value.ToUpper();
            if(strEffectType.Equals("M_STATUS")) {
                handleMonsterStatusEffect(goMonsterSpr, curMonsterData, xmlEffect);
            } else if(strEffectType.Equals("P_STATUS")) {
                handlePlayerStatusEffect(worldMonster.m_goTargetPlayerSpr, xmlEffect);
            } else if(strEffectType.Equals("M_TRANSFORM")) {
                handleMonsterTransformEffect(goMonsterSpr, curMonsterData, xmlEffect);
            } else if(strEffectType.Equals("M_BUFF")) {
                handleMonsterBuffEffect(goMonsterSpr, xmlEffect);
            } else if(strEffectType.Equals("P_BUFF")) {
                handlePlayerBuffEffect(worldMonster.m_goTargetPlayerSpr, xmlEffect);
            }
        }
    }

    /// <summary>
    /// Adds to the des stat either a flat value or a percentage of the base monster's src stat,
    /// with no floor at 0. Example: src ATK, des DEF, value "50%" and base atk 200 raise the
    /// current def by 100.
    /// </summary>
    protected void handleMonsterTransformEffect(GameObject goMonsterSpr, MonsterData curMonsterData, XmlNode xmlEffect) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        string strSrcValue = xmlEffect.Attributes["src"].Value.ToUpper();
        string strDesValue = xmlEffect.Attributes["des"].Value.ToUpper();
        string strValue = xmlEffect.Attributes["value"].Value.ToUpper();
        float fSrcValue = SkillManager.getInstance().getMonsterValue(curMonsterData, strDesValue);
        if(strValue.IndexOf("%") != -1) {
            float fDesValue = SkillManager.getInstance().getMonsterValue(baseMonsterData, strSrcValue);
            fSrcValue += fDesValue * (float.Parse(strValue.Replace("%", string.Empty))/100);
        } else {
            fSrcValue += float.Parse(strValue);
        }
        SkillManager.getInstance().setMonsterValue(curMonsterData, strDesValue, fSrcValue);
    }

    /// <summary>
    /// Merges the buff into the monster's list through addBuff and also appends a RaidBuffData
    /// record to WorldRaidMonster on every call, including when the buff merged into an existing
    /// one.
    /// </summary>
    protected void handleMonsterBuffEffect(GameObject goMonsterSpr, XmlNode xmlEffect) {
        BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        addBuff(curMonsterData.m_listBuff, buffData);
        WorldRaidMonster worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
        RaidBuffData raidBuffData = new RaidBuffData();
        raidBuffData.m_iBuffId = buffData.m_iBuffId;
        raidBuffData.m_iSprId = buffData.m_iSprId;
        raidBuffData.m_strType = buffData.m_strBuffType;
        raidBuffData.m_fDuration = buffData.m_fDuration;
        raidBuffData.m_fPeriod = buffData.m_fPeriod;
        // The record copies only id, sprite, type, duration and period, without the effect node.
        worldRaidMonster.m_listRaidBuffData.Add(raidBuffData);
    }

    /// <summary>
    /// Player counterpart of handleMonsterBuffEffect: merges into the target's buff list and always
    /// records a RaidBuffData on its WorldRaidPlayer.
    /// </summary>
    protected void handlePlayerBuffEffect(GameObject goPlayerSpr, XmlNode xmlEffect) {
        BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        addBuff(curTeamData.m_listBuff, buffData);
        WorldRaidPlayer worldRaidPlayer = goPlayerSpr.GetComponent<WorldRaidPlayer>();
        RaidBuffData raidBuffData = new RaidBuffData();
        raidBuffData.m_iBuffId = buffData.m_iBuffId;
        raidBuffData.m_iSprId = buffData.m_iSprId;
        raidBuffData.m_strType = buffData.m_strBuffType;
        raidBuffData.m_fDuration = buffData.m_fDuration;
        raidBuffData.m_fPeriod = buffData.m_fPeriod;
        worldRaidPlayer.m_listRaidBuffData.Add(raidBuffData);
    }

    /// <summary>
    /// Buffs match when the ids are equal and every effect attribute outside the identity, type,
    /// duration and is_harm keys has the same value in both; a synced buff, with no effect node,
    /// matches none. A match extends the existing buff's duration rather than adding a copy.
    /// </summary>
    protected bool isSameBuff(BuffData buffDataA, BuffData buffDataB) {
        if(buffDataA.m_iBuffId != buffDataB.m_iBuffId || buffDataA.m_xmlEffect == null) return false;
        XmlNode xmlAttr = null;
        string strKey = null;
        string strValue = null;
        int i = 0;
        int iCount = buffDataA.m_xmlEffect.Attributes.Count;
        for(i=0;i<iCount;i++) {
            // Only A's attributes are walked, so an attribute present only on B does not stop a
            // match.
            xmlAttr = buffDataA.m_xmlEffect.Attributes.Item(i);
            strKey = xmlAttr.Name;
            strValue = xmlAttr.Value;
            if(strKey.Equals("spr_id") || strKey.Equals("buff_id") || 
                strKey.Equals("id") || strKey.Equals("name") ||
                strKey.Equals("type") || strKey.Equals("duration") || 
                strKey.Equals("is_harm")) {
                continue;
            }
            if(buffDataB.m_xmlEffect == null || buffDataB.m_xmlEffect.Attributes == null ||
               buffDataB.m_xmlEffect.Attributes[strKey] == null || 
               !buffDataB.m_xmlEffect.Attributes[strKey].Value.Equals(strValue)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// On a match the existing buff's duration grows by the new buff's full duration and its
    /// elapsed time is kept; otherwise the new buff is appended. Example: an existing 5 s buff with
    /// 3 s elapsed plus a new 5 s one becomes 10 s with 7 s left.
    /// </summary>
    protected void addBuff(List<BuffData> listBuff, BuffData buffDataB) {
        BuffData buffDataA = null;
        int i = 0;
        bool bAdd = false;
        int iCount = listBuff.Count;
        for(i=0;i<iCount;i++) {
            buffDataA = listBuff[i];
            if(isSameBuff(buffDataA, buffDataB)) {
                // The existing BuffData object stays, so its entry in m_dictBuff and its visual
                // carry on.
                buffDataA.m_fDuration += buffDataB.m_fDuration;
                bAdd = true;
                break;
            }
        }
        if(!bAdd) {
            listBuff.Add(buffDataB);
        }
    }

    /// <summary>
    /// For each listed stat present as an attribute, adds a flat amount or a percentage of the base
    /// team's value to the current value, floored at 0. Example: atk "-20%" with base 300 and
    /// current 280 gives 280 - 60 = 220. Keys are upper-cased for SkillManager.
    /// </summary>
    protected void handlePlayerStatusEffect(GameObject goPlayerSpr, XmlNode xmlEffect) {
        string[] aPlayerStatus = {
            "atk", "def", "ats", "adf", "agi", "spd",
            "hit", "cri", "cri_dmg", "atk_dis", "atk_spd",
            "fire_ele", "water_ele", "wind_ele", "earth_ele",
            "view_dis", "ele_dmg_multiply",
            "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply", "dmg_multiply",
            "max_hp", "max_mp", "max_sp", "max_tp", "max_rp", "cd"
        };
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        int i = 0;
        float fChgValue = 0;
        float fDesValue = 0;
        string strSrcValue = null;
        string strDesValue = null;
        int iValue = aPlayerStatus.Length;
        for(i=0;i<iValue;i++) {
            strSrcValue = aPlayerStatus[i];
            if(xmlEffect.Attributes[strSrcValue] == null) continue;
            strDesValue = xmlEffect.Attributes[strSrcValue].Value;
            fDesValue = SkillManager.getInstance().getPlayerValue(curTeamData, strSrcValue.ToUpper());
            if(strDesValue.IndexOf ("%") != -1) {
                fChgValue = SkillManager.getInstance().getPlayerValue(baseTeamData, strSrcValue.ToUpper());
                fDesValue += fChgValue * (float.Parse(strDesValue.Replace("%", string.Empty))/100);
            } else {
                fDesValue += float.Parse(strDesValue);
            }
            // The floor at 0 stops stacked reductions from making a stat negative.
            fDesValue = Mathf.Max(0, fDesValue);
            SkillManager.getInstance().setPlayerValue(curTeamData, strSrcValue.ToUpper(), fDesValue);
        }
    }

    /// <summary>
    /// Monster counterpart of handlePlayerStatusEffect over a shorter list ending at max_hp; it
    /// writes to the data passed in, with percentages taken from the monster's base data.
    /// </summary>
    protected void handleMonsterStatusEffect(GameObject goMonsterSpr, MonsterData curMonsterData, XmlNode xmlEffect) {
        string[] aMonsterStatus = {
            "atk", "def", "ats", "adf", "agi", "spd",
            "hit", "cri", "cri_dmg", "atk_dis", "atk_spd",
            "fire_ele", "water_ele", "wind_ele", "earth_ele",
            "view_dis", "ele_dmg_multiply",
            "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply", "dmg_multiply",
            "max_hp"
        };
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        int i = 0;
        float fDesValue = 0;
        float fSrcValue = 0;
        string strSrcValue = null;
        string strDesValue = null;
        int iValue = aMonsterStatus.Length;
        for(i=0;i<iValue;i++) {
            strSrcValue = aMonsterStatus[i];
            if(xmlEffect.Attributes[strSrcValue] == null) continue;
            strDesValue = xmlEffect.Attributes[strSrcValue].Value;
            fSrcValue = SkillManager.getInstance().getMonsterValue(curMonsterData, strSrcValue.ToUpper());
            if(strDesValue.IndexOf ("%") != -1) {
                fDesValue = SkillManager.getInstance().getMonsterValue(baseMonsterData, strSrcValue.ToUpper());
                fSrcValue += fDesValue * (float.Parse(strDesValue.Replace("%", string.Empty))/100);
            } else {
                fSrcValue += float.Parse(strDesValue);
            }
            fSrcValue = Mathf.Max(0, fSrcValue);
            SkillManager.getInstance().setMonsterValue(curMonsterData, strSrcValue.ToUpper(), fSrcValue);
        }
    }

    /// <summary>
    /// Shifts the local player's direction node 10 units against its facing, tints the sprite red
    /// and plays the defend sprite; its end callback removes it and restores the offset and colour.
    /// A sound is also played through GameMain by the name "fx6".
    /// </summary>
    protected void showHurtEffect() {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        Vector3 vDirect = worldPlayer.m_vDirect;
        worldPlayer.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(-vDirect.x*10, -vDirect.y*10, -0.005f);
        GeneralManager.getInstance().setColor(worldPlayer.m_goSpr, 1.0f, 0, 0, 1.0f);
        GameObject goDefendSpr = (GameObject)Instantiate(this.m_goDefendSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        goDefendSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDefendSpr.GetComponent<Transform>().localPosition = new Vector3(0,0,-400);
        goDefendSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
        // Restoring happens only when the defend sprite ends, so overlapping hurts each restore
        // the offset and colour when their own sprite finishes.
        goDefendSpr.GetComponentInChildren<GameSprite>().addEndCallback(delegate(GameObject gameObject2) {
            GameObject.Destroy(goDefendSpr);
            worldPlayer.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(0,0,-0.005f);
            GeneralManager.getInstance().setColor(worldPlayer.m_goSpr, 1.0f, 1.0f, 1.0f, 1.0f);
        });
        m_gameMain.playAudioFx("fx6");
    }

    /// <summary>
    /// Adds to the local player's push along the monster-to-target direction times the push
    /// distance, with y negated back to y-up, and plays a "hurt_" clip for top, left or bot. Sides
    /// share "left" and the direction node's x scale tells them apart.
    /// </summary>
    protected void pushPlayer(GameObject goMonsterSpr, float fPushDis) {
        Vector3 vDeltaPos = getTargetDeltaPos(goMonsterSpr);
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        // Example: direction (1,0) with push distance 40 adds 40 to the player's x push.
        worldPlayer.m_vPush.x += vDeltaPos.x * fPushDis;
        worldPlayer.m_vPush.y -= vDeltaPos.y * fPushDis;
        float fAngle = getAngle(vDeltaPos);
        float fDirectAngle = Mathf.Abs (fAngle);
        string strDirect = "top";
        if(fDirectAngle <= 45) {
            strDirect = "top";
        } else if(fDirectAngle > 45 && fDirectAngle <= 135) {
            strDirect = "left";
            if(fAngle > 0 ) {
                worldPlayer.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1, 1, 1);
            } else {
                worldPlayer.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
            }
        } else {
            strDirect = "bot";
        }
        string strAction = "hurt_" + strDirect;
        GameSprite gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();
        gameSprite.changeAction(strAction, 0, true);
    }

    /// <summary>
    /// Hides the local player's sprite and plays the dead sprite under its effect layer, which
    /// destroys itself when it ends; the player sprite is not shown again here.
    /// </summary>
    protected void showDeadEffect() {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        worldPlayer.m_goSpr.SetActive(false);
        GameObject goDeadSpr = (GameObject)Instantiate(this.m_goDeadSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        goDeadSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDeadSpr.GetComponent<Transform>().localPosition = new Vector3(0,0,-400);
        goDeadSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
        goDeadSpr.GetComponentInChildren<GameSprite>().addEndCallback(delegate(GameObject gameObject2) {
            GameObject.Destroy(goDeadSpr);
        });
    }

    /// <summary>
    /// Shows "MISS" above the local player with character size 5; a TweenNode animates posY for 0.5
    /// s and its end callback destroys the text.
    /// </summary>
    protected void showMissText() {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        GameObject goDmgText = (GameObject)Instantiate(this.m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        goDmgText.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDmgText.GetComponent<Transform>().localPosition = new Vector3(0, 115, -400);
        goDmgText.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        TextMesh textMesh = goDmgText.GetComponentInChildren<TextMesh>();
        textMesh.characterSize = 5;
        textMesh.text = "MISS";
        goDmgText.AddComponent<TweenNode>().addParams("posY", 90, 150).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject2) {
            GameObject.Destroy(goDmgText);
        });
    }

    /// <summary>
    /// Text size and colour grow with damage: from 100000 size 11 and 90 extra rise, from 10000
    /// size 9 and 50, from 1000 size 7 and 10, below that size 5 with the prefab's colour. Example:
    /// 12500 uses size 9 and tweens posY from 115 to 200.
    /// </summary>
    protected void showDmgText(int iTotalDmg) {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        GameObject goDmgText = (GameObject)Instantiate(this.m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        goDmgText.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDmgText.GetComponent<Transform>().localPosition = new Vector3(0, 115, -400);
        goDmgText.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        TextMesh textMesh = goDmgText.GetComponentInChildren<TextMesh>();
        float fY = 0;
        textMesh.characterSize = 5;
        // Tiers are tested from the largest down so each amount takes only its highest tier.
        if(iTotalDmg >= 100000) {
            fY = 90;
            textMesh.characterSize = 11;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1.0f, 0, 1.0f, 1.0f);
        } else if(iTotalDmg >= 10000) {
            fY = 50;
            textMesh.characterSize = 9;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1.0f, 0, 0, 1.0f);
        } else if(iTotalDmg >= 1000) {
            fY = 10;
            textMesh.characterSize = 7;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1.0f, 1.0f, 0, 1.0f);
        }
        textMesh.text = iTotalDmg.ToString();
        goDmgText.AddComponent<TweenNode>().addParams("posY", 115, 150 + fY).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject2) {
            GameObject.Destroy(goDmgText);
        });
    }
    #endregion

    #region World Space Monster
    /// <summary>
    /// Three phases. End: sets a start point 200 from the target at the monster's rotation and
    /// moves to OnPos. OnPos: steps the Transform toward that point until both offsets are under
    /// one step, then Start. Start: each call shifts the rotation by one step and places the
    /// Transform on the 200-unit circle around the target, until the counted rotation is within one
    /// step of 180.
    /// </summary>
    protected void handleActionCircular (GameObject goMonsterSpr)
      {
          WorldMonster worldMonster = goMonsterSpr.GetComponentInChildren<WorldMonster> ();
          if (worldMonster.m_circularState == WorldMonster.CircularState.End) {
              Vector3 vTargetPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform> ().localPosition;
              vTargetPos = new Vector3 (vTargetPos.x, -vTargetPos.y, vTargetPos.z);
              // The 200 radius is fixed in code, not read from the action node.
              float fRadius = 200f;
              float fTop = worldMonster.m_fRotate;
              if (fTop < 0)
                  fTop += 360;
              float fDisTop = 360 - fTop;
              worldMonster.m_vCircularStartPos = new Vector3 (
                              vTargetPos.x + Mathf.Sin (fDisTop * m_fDegToRad) * fRadius,
                              vTargetPos.y + Mathf.Cos (fDisTop * m_fDegToRad) * fRadius, 0);
              worldMonster.m_fCurCircularRotate = 0;
              worldMonster.m_fTargetCircularRotate = 180;
              worldMonster.m_bRotateLeft = false;
              worldMonster.m_vCircularPlayerPos = vTargetPos;
              worldMonster.m_circularState = WorldMonster.CircularState.OnPos;
          }
          if (worldMonster.m_circularState == WorldMonster.CircularState.OnPos) {
              Vector3 vMonsterPos = goMonsterSpr.GetComponent<Transform> ().localPosition;
              vMonsterPos = new Vector3 (vMonsterPos.x, -vMonsterPos.y, vMonsterPos.z);
              Vector3 vTargetPos = worldMonster.m_vCircularStartPos;
              MonsterData curMonsterData = worldMonster.m_baseMonsterData.m_curData;
              float fOneFrameDis = curMonsterData.m_fSpd / m_fFps;
              fOneFrameDis = Mathf.Min (fOneFrameDis, m_fMaxSpeed);
              Vector3 vDeltaPos = new Vector3 (vTargetPos.x - vMonsterPos.x, vTargetPos.y - vMonsterPos.y, 0);
              // Arrival is judged per axis, so the monster may stop up to one step away on each
              // axis.
              if (Mathf.Abs (vDeltaPos.x) < fOneFrameDis && Mathf.Abs (vDeltaPos.y) < fOneFrameDis) {
                  worldMonster.m_circularState = WorldMonster.CircularState.Start;
              } else {
                  // The offset is divided by the step rather than scaled to it: an offset of 100
                  // with a step of 5 moves 20 on that call.
                  vMonsterPos.x += vDeltaPos.x / fOneFrameDis;
                  vMonsterPos.y += vDeltaPos.y / fOneFrameDis;
                  goMonsterSpr.GetComponent<Transform> ().localPosition = new Vector3 (vMonsterPos.x, -vMonsterPos.y, 0);
              }
          }
          if (worldMonster.m_circularState == WorldMonster.CircularState.Start) {
              Vector3 vTargetPos = worldMonster.m_goTargetPlayerSpr.GetComponent<Transform> ().localPosition;
              vTargetPos = new Vector3 (vTargetPos.x, -vTargetPos.y, vTargetPos.z);
              MonsterData curMonsterData = worldMonster.m_baseMonsterData.m_curData;
              float fOneFrameDis = curMonsterData.m_fSpd / m_fFps;
              fOneFrameDis = Mathf.Min (fOneFrameDis, m_fMaxSpeed);
              float fTop = worldMonster.m_fRotate;
              if (fTop < 0)
                  fTop += 360;
              // The same per-call step value is added to the angle, so faster monsters circle
              // faster.
              fTop += worldMonster.m_bCircularLeft ? fOneFrameDis : -fOneFrameDis;
              fTop %= 360;
              float fDisTop = 360 - fTop;
              worldMonster.m_fCurCircularRotate += worldMonster.m_bCircularLeft ? -fOneFrameDis : fOneFrameDis;
              float fRadius = 200f;
              Vector3 vRallyPos;
              // Example: a step of 5 makes the counted rotation reach 180 after 36 calls, and the
              // finishing call leaves the monster where the previous call put it.
              if (Mathf.Abs (worldMonster.m_fTargetCircularRotate - worldMonster.m_fCurCircularRotate) < fOneFrameDis) {
                  worldMonster.m_circularState = WorldMonster.CircularState.End;
              } else {
                  worldMonster.m_fRotate = fTop;
                  vRallyPos = new Vector3 (
                              vTargetPos.x + Mathf.Sin (fDisTop * m_fDegToRad) * fRadius,
                              vTargetPos.y + Mathf.Cos (fDisTop * m_fDegToRad) * fRadius, 0);
                  worldMonster.GetComponent<Transform> ().localPosition = new Vector3 (vRallyPos.x, -vRallyPos.y, 0);
              }
          }
      }

    /// <summary>
    /// Copies the collider's x and y onto the monster sprite and derives depth from y.
    /// </summary>
    protected void updateMonsterPos(GameObject goMonsterSpr) {
        GameObject goCollider = goMonsterSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 vPos = goCollider.GetComponent<Transform>().localPosition;
        // Example: y 640 with cell size 32 gives z = 640 / 1024 = 0.625, so the sprite's depth
        // follows its y position.
        goMonsterSpr.GetComponent<Transform>().localPosition = new Vector3(vPos.x, vPos.y, vPos.y / Mathf.Pow(this.m_fCellSize, 2));
    }

    /// <summary>
    /// Strips a trailing "_" plus lowercase letters: "attack_left" becomes "attack" and "attack"
    /// stays as it is, so the attack checks work with directional clips.
    /// </summary>
    protected string getAction(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        GameSprite gameSprite = worldMonster.m_goSpr.GetComponent<GameSprite>();
        return System.Text.RegularExpressions.Regex.Replace(gameSprite.m_strAction, "_[a-z]+$", "");
    }
    #endregion
}
