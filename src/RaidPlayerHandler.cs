/*
 * Runs the local player and the replayed raid players in a room-based battle map, along with the
 * monsters' buffs, bullets, skill effects, doors and drops. The three public entry points
 * resetStatus, doMonsterBuff and doProcess each take the frame time. doProcess waits until the
 * RaidGameBattle, RaidGameMap, RaidMonsterMap and RaidPlayerMap siblings all report Ready, caches
 * their shared lists and scene roots once, then runs every per-frame handler in a fixed order.
 * Physics lives on separate collider objects with Rigidbody2D bodies, and each frame every visible
 * sprite is snapped to its collider. Positions move between Unity local space and the y-negated
 * form that getTLLocalPos returns, so y changes sign on the way in and again on the way out. Local
 * hits change monster HP directly and queue numbers on WorldRaidMonster and WorldRaidPlayer for
 * syncing, while queued data from other players is replayed here.
 */
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// A MonoBehaviour that shares its GameObject with RaidGameBattle, RaidGameMap, RaidMonsterMap and
/// RaidPlayerMap, which Start fetches with GetComponent, and has a RaidUIBattle somewhere beneath
/// it.
/// </summary>
public class RaidPlayerHandler : MonoBehaviour {

    /// <summary>
    /// Init lasts until doProcess has copied everything it needs from the sibling components, then
    /// becomes Ready. Before Ready, resetStatus and doMonsterBuff only store the frame timing.
    /// </summary>
    public enum State { Init = 1, Ready }
    /// <summary>
    /// Down is set only by a touch that began on the joystick object. While the state is Up, Move
    /// events are ignored.
    /// </summary>
    public enum TouchState { Up = 1, Down }

    public State m_state = State.Init;
    /// <summary>
    /// Read by handlePlayerStand to turn a walking sprite back to stand once the stick is released.
    /// </summary>
    public TouchState m_touchState = TouchState.Up;

    /// <summary>
    /// Sibling components. Their State fields must all be Ready before doProcess does anything.
    /// </summary>
    private RaidGameBattle m_gameBattle;
    private RaidGameMap m_gameMap;
    private RaidMonsterMap m_monsterMap;
    private RaidPlayerMap m_playerMap;
    
    /// <summary>
    /// The local player's root object, taken from RaidPlayerMap on the first Ready frame. Almost
    /// every handler reads it, so nothing past the Init block can run without it.
    /// </summary>
    private GameObject m_goPlayerSpr; //캐릭터

    /// <summary>
    /// Used only by isMonsterInArcView to feed degree values to Mathf.Sin.
    /// </summary>
    private float m_fDegToRad = Mathf.Deg2Rad;
    /// <summary>
    /// Scale that turns a per-frame step (speed / m_fFps) into a Rigidbody2D velocity. Example:
    /// speed 120 at 60 fps is a 2-unit step and a velocity of 90.
    /// </summary>
    private float m_fRBodySpd = 45.0f;
    /// <summary>
    /// Overwritten by resetStatus, doMonsterBuff and doProcess with whatever frame time each is
    /// given.
    /// </summary>
    private float m_fElapseTime; //한프레임에 걸린시간
    /// <summary>
    /// Only resetStatus recomputes this, as 1 / m_fElapseTime. Until it first runs, every speed /
    /// m_fFps step assumes 60.
    /// </summary>
    private float m_fFps = 60.0f;

    /// <summary>
    /// Local position of the last Down event. doPlayerWalk steers by the offset from this point,
    /// and doTouchCallback uses it to tell a tap from a drag.
    /// </summary>
    private Vector3 m_vDown;
    /// <summary>
    /// Time.time at the last Down event. An Up within one second of it can count as a tap.
    /// </summary>
    private float m_fDownTime;

    /// <summary>
    /// Copied from RaidGameMap on the first Ready frame. Used for the player's one-cell bounds
    /// rect, door and quote placement, and the depth z = y / cellSize².
    /// </summary>
    private float m_fCellSize;
    /// <summary>
    /// Distance in units that a chasing drop item moves each frame, not scaled by time. An item
    /// closer than half of this is collected.
    /// </summary>
    private float m_fMaxSpeed = 30.0f;

    /// <summary>
    /// The same List instance as RaidGameMap.m_listRoom, in m_listRoom order. It is scanned by
    /// handlePlayerRoom and getRoomCollision.
    /// </summary>
    private List<RoomData> m_listRoom;
    /// <summary>
    /// Drops that doDropEffect has launched and that have not been collected yet. handleWorldDrop
    /// moves only those in the Chase state.
    /// </summary>
    private List<GameObject> m_listDropItem; //드롭아이템
    /// <summary>
    /// Skill effects that are still moving or ticking. handleWorldEffect dispatches each one on its
    /// SkillData effect type and removes it when its handler returns false.
    /// </summary>
    private List<GameObject> m_listEffect; //이펙트
    /// <summary>
    /// Live bullets, the local player's and replayed ones alike. handleWorldBullet removes each one
    /// when it goes back to the object pool.
    /// </summary>
    private List<GameObject> m_listBullet; //총알

    /// <summary>
    /// RaidPlayerMap's raid player list. handleRaidPlayer replays it and handleSkillAttack drives
    /// skill states for it.
    /// </summary>
    private List<GameObject> m_listPlayer;
    private RaidUIBattle m_uiBattle;

    /// <summary>
    /// Scene roots copied from RaidGameMap. Sprites live under m_goWorldScene, released skill
    /// effects under m_goEffectScene, quotes under m_goFloorScene and every physics collider under
    /// m_goColliderScene.
    /// </summary>
    private GameObject m_goWorldScene;
    private GameObject m_goEffectScene;
    private GameObject m_goFloorScene;
    private GameObject m_goColliderScene;

    /// <summary>
    /// Joystick base and knob from RaidUIBattle. A Down must hit m_goJoystick to start walking, and
    /// m_goStick is moved to show the drag.
    /// </summary>
    private GameObject m_goJoystick;
    private GameObject m_goStick;

    /// <summary>
    /// The same List instance as RaidMonsterMap.m_listCurMonster, fetched again in resetStatus.
    /// Kill paths remove monsters from it, which is why loops over it step their index back after a
    /// kill.
    /// </summary>
    private List<GameObject> m_listMonster; //몬스터리스트

    //프리팹
    private GameObject m_goEffectSprPrefab;
    /// <summary>
    /// Damage and miss text prefab, parented to the hit object's effect layer and tweened upward.
    /// </summary>
    private GameObject m_goDmgTextPrefab;
    private GameObject m_goTargetFlagPrefab;
    private GameObject m_goDefendSprPrefab;
    private GameObject m_goDeadSprPrefab;
    private GameObject m_goItemSprPrefab;
    /// <summary>
    /// Prefabs used only by showDebugSize.
    /// </summary>
    private GameObject m_goDebugArcPrefab;
    private GameObject m_goDebugCirclePrefab;
    private GameObject m_goRewardSprPrefab;
    private GameObject m_goQuoteSprPrefab;
    /// <summary>
    /// The single live target flag. setTargetFlag overwrites it and clearTargetFlag destroys it.
    /// </summary>
    private GameObject m_goTargetFlag; //타겟

    private GameObject m_goWorldCamera;
    /// <summary>
    /// Used here only to play sound effects by key.
    /// </summary>
    private GameMain m_gameMain;

    /// <summary>
    /// Set by a tap in doTouchCallback and cleared by doSkillClick when it consumes the tap on the
    /// next Ready frame.
    /// </summary>
    private bool m_bSkillClick;
    /// <summary>
    /// World-space and local positions of the latest Move or tap. doPlayerWalk and doSkillClick
    /// read them.
    /// </summary>
    private Vector3 m_vTouchPos;
    private Vector3 m_vTouchLocalPos;
    /// <summary>
    /// True only after a Move on an armed joystick, and only until the next touch event of any
    /// kind, because doTouchCallback clears it first on every event.
    /// </summary>
    private bool m_bTouchMove;
    
    //리스트
    private XmlNode m_xmlDoorRoot;
    /// <summary>
    /// XML lookup roots copied from RaidGameMap. getElementById is called on them with numeric ids
    /// for doors, bullets, buffs and skill effects.
    /// </summary>
    private XmlNode m_xmlBulletRoot;
    private XmlNode m_xmlBuffRoot;
    private XmlNode m_xmlEffectRoot;
    /// <summary>
    /// The same List instance as RaidGameMap's visited-room list, so rooms that handlePlayerRoom
    /// adds here are seen by that component.
    /// </summary>
    private List<RoomData> m_listVisitedRoom;

    /// <summary>
    /// Loads the world prefabs by Resources path and grabs the sibling components. Nothing is read
    /// from the siblings yet: their data is copied in doProcess once each one reports Ready.
    /// </summary>
    void Start() {

        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();

        // These three lists are the only ones this component creates. The other lists are borrowed
        // from siblings in doProcess.
        m_listDropItem = new List<GameObject>();
        m_listEffect = new List<GameObject>();
        m_listBullet = new List<GameObject>();

        //타겟이펙트
        m_goEffectSprPrefab = Resources.Load<GameObject>("Prefabs/World/EffectSpr");

        //데미지
        m_goDmgTextPrefab = Resources.Load<GameObject>("Prefabs/World/DmgText");

        //타겟깃발 프리팹
        m_goTargetFlagPrefab = Resources.Load<GameObject>("Prefabs/World/TargetFlag");

        //방어 이펙트
        m_goDefendSprPrefab = Resources.Load<GameObject>("Prefabs/World/DefendSpr");

        //죽는 이펙트
        m_goDeadSprPrefab = Resources.Load<GameObject>("Prefabs/World/DeadSpr");

        //아이템
        m_goItemSprPrefab = Resources.Load<GameObject>("Prefabs/World/ItemSpr");

        //보상카드
        m_goRewardSprPrefab = Resources.Load<GameObject>("Prefabs/World/RewardSpr");

        m_goQuoteSprPrefab = Resources.Load<GameObject>("Prefabs/World/QuoteSpr");

        // Same GameObject. RaidUIBattle alone is found among the children.
        m_gameBattle = gameObject.GetComponent<RaidGameBattle>();
        m_gameMap = gameObject.GetComponent<RaidGameMap>();
        m_monsterMap = gameObject.GetComponent<RaidMonsterMap>();
        m_playerMap = gameObject.GetComponent<RaidPlayerMap>();
        m_uiBattle = gameObject.GetComponentInChildren<RaidUIBattle>();
    }

    //=====================================================.
    // public
    //=====================================================.
    //매 프레임마다 값 초기화하는 함수
    public void resetStatus(float fElapseTime) {
        // Stores the frame time and derives m_fFps. Once Ready, it takes the monster list again,
        // rebases the player's current team data on the base team data, then runs
        // handlePassiveSkill, so passive bonuses are applied to the values rebased this frame.
        m_fElapseTime = fElapseTime;
        // An elapse time of about 0.0167 gives 60. A zero elapse time gives float infinity, and
        // every speed / m_fFps step that frame becomes zero.
        m_fFps = 1 / m_fElapseTime;

        // Before Ready, m_goPlayerSpr and the monster list are not cached yet, so only the timing
        // is kept.
        if (m_state != State.Ready) return;

        //몬스터리스트 가져오기
        m_listMonster = m_monsterMap.m_listCurMonster;

        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData gBaseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = gBaseTeamData.m_curData;
        curTeamData.rebaseStatus(gBaseTeamData);

        handlePassiveSkill();
    }

    //몬스터 버프
    public void doMonsterBuff(float fElapseTime) {
        // Ticks every current monster's buffs for this frame. A poison or burn tick can kill a
        // monster, and doBuffAttackDamage then removes it from m_listMonster, so the index steps
        // back to avoid skipping the monster that slides into its slot.
        m_fElapseTime = fElapseTime;

        if (m_state != State.Ready) return;

        int iMonsterIndex = 0;
        GameObject goMonsterSpr;
        WorldMonster worldMonster;
        

        // 몬스터 버프 처리 
        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
            doMonsterBuff(goMonsterSpr);
            // Example: with monsters A, B and C, if B dies at index 1 the list becomes A, C and
            // the index goes back to 0. The loop's increment then visits index 1, which is C.
            if (worldMonster.m_bDead) iMonsterIndex--;
        }
    }

    //몬스터 버프
    protected void doMonsterBuff(GameObject goMonsterSpr) {
        // Clears every status flag first, then lets each active buff set them again, so DAZE, FEAR
        // and the rest last only while a matching buff exists. Expired buffs are removed together
        // with their visual. Live buffs fire every frame when their period is 0, or each time
        // their period timer passes the period.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        
        worldMonster.m_bDaze = false;
        worldMonster.m_bFear = false;
        worldMonster.m_bFreeze = false;
        worldMonster.m_bSilence = false;
        worldMonster.m_bInvincible = false;
        worldMonster.m_bNoConsume = false;

        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        List<BuffData> listBuff = curMonsterData.m_listBuff;
        Dictionary<BuffData, GameObject> dictBuff = curMonsterData.m_dictBuff;

        int iBuffIndex;
        BuffData buffData;
        
        // Buffs are removed inside the loop, paired with iBuffIndex--, so the next buff, which
        // shifts into this slot, is still visited.
        for (iBuffIndex = 0; iBuffIndex < listBuff.Count; iBuffIndex++) {
            buffData = listBuff[iBuffIndex];
            buffData.m_fDurationElapseTime += m_fElapseTime;
            buffData.m_fPeriodElapseTime += m_fElapseTime;
            // Example: a duration of 3 with 0.5 s frames expires on the sixth tick, when the
            // elapsed sum reaches 3.0.
            if (buffData.m_fDurationElapseTime >= buffData.m_fDuration) {
                //이펙트 제거
                if (dictBuff.ContainsKey(buffData)) {
                    Destroy(dictBuff[buffData]);
                    dictBuff.Remove(buffData);
                }
                listBuff.Remove(buffData);
                iBuffIndex--;
            }
            else {
                // The buff is still active but its visual is destroyed once every sprite in it has
                // ended. The next doBuffEffect call finds no dictionary entry and builds a fresh
                // one, so the animation repeats for as long as the buff lasts.
                if (dictBuff.ContainsKey(buffData) && chkEffectEnd(dictBuff[buffData])) {
                    Destroy(dictBuff[buffData]);
                    dictBuff.Remove(buffData);
                }
                // A negative period matches neither branch, so that buff never applies its effect
                // and only waits to expire.
                if (buffData.m_fPeriod == 0.0f) doBuffEffect(goMonsterSpr, buffData);
                else if (buffData.m_fPeriod > 0) {
                    // Example: period 1.0 with 0.4 s frames fires at elapsed 1.2, and the timer
                    // restarts from 0 rather than from 0.2.
                    if (buffData.m_fPeriodElapseTime >= buffData.m_fPeriod) {
                        buffData.m_fPeriodElapseTime = 0;
                        doBuffEffect(goMonsterSpr, buffData);
                    }
                }
            }
        }
    }

    //=====================================================.
    // protected
    //=====================================================.

    //버프 적용
    protected void doBuffEffect(GameObject goMonsterSpr, BuffData buffData) {

        // Applies one buff tick by its type string. POISON and BURN deal damage. The control types
        // set a flag that doMonsterBuff cleared earlier this frame. STATUS and RECOVER_HP read the
        // buff's XML effect node. Afterwards, the first time a buff with a non-zero sprite id is
        // applied, a release visual is attached for it.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        string strType = buffData.m_strBuffType;

        if (strType.Equals("POISON") || strType.Equals("BURN")) {
            float fAts = baseMonsterData.m_fAts;
            // Synced buffs have no XML node, hence the literal zero. The ats attribute is either
            // flat or a percentage of the monster's base ats: "20%" with base ats 300 gives 60.
            string strAts = buffData.m_bRaid ? "0" : buffData.m_xmlEffect.Attributes["ats"].Value;
            float fBuffDmg = 0;
            if (strAts.IndexOf("%") != -1) {
                fBuffDmg = fAts * (float.Parse(strAts.Replace("%", string.Empty)) / 100);
            }
            else {
                fBuffDmg = float.Parse(strAts);
            }

            // Buffs rebuilt from other players' sync data carry m_bRaid and no effect node, and deal
            // no local damage here. The monster's HP for those comes through doMonsterDamage instead.
            if (!buffData.m_bRaid) doBuffAttackDamage(goMonsterSpr, fBuffDmg);
        }
        else if (strType.Equals("DAZE")) worldMonster.m_bDaze = true;
        else if (strType.Equals("FEAR")) worldMonster.m_bFear = true;
        else if (strType.Equals("FREEZE")) worldMonster.m_bFreeze = true;
        else if (strType.Equals("SILENCE")) worldMonster.m_bSilence = true;
        else if (strType.Equals("NO_CONSUME")) worldMonster.m_bNoConsume = true;
        else if (strType.Equals("INVINCIBLE")) worldMonster.m_bInvincible = true;
        else if (strType.Equals("STATUS")) {
            if (buffData.m_xmlEffect != null) handleMonsterStatusEffect(goMonsterSpr, buffData.m_xmlEffect);
        }
        else if (strType.Equals("RECOVER_HP")) {
            if (buffData.m_xmlEffect != null)  handleMonsterRecoverHpBuff(goMonsterSpr, buffData.m_xmlEffect);
        }

        //버프 이펙트
        if (!curMonsterData.m_dictBuff.ContainsKey(buffData) && buffData.m_iSprId != 0) {
            // Keyed by the BuffData object itself, so each buff instance has at most one visual at
            // a time.
            GameObject goBuffEffectSpr = getBuffEffectSpr(buffData.m_iSprId, "release", worldMonster.m_goEffect);
            curMonsterData.m_dictBuff[buffData] = goBuffEffectSpr;
        }
    }

    //회복
    protected void handleMonsterRecoverHpBuff(GameObject goMonsterSpr, XmlNode xmlEffect) {

        // Heals by a flat hp attribute or a percentage of current max HP, capped at max. Example:
        // max 2000 with "5%" heals 100, and from 1950 HP the result is capped at 2000.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;

        string strHp = xmlEffect.Attributes["hp"].Value;
        float fHp = 0;
        if (strHp.IndexOf("%") != -1) {
            float fMaxHp = curMonsterData.m_fMaxHp;
            fHp = fMaxHp * (float.Parse(strHp.Replace("%", string.Empty)) / 100);
        }
        else {
            fHp = float.Parse(strHp);
        }
        curMonsterData.m_fHp += fHp;
        curMonsterData.m_fHp = Mathf.Min(curMonsterData.m_fHp, curMonsterData.m_fMaxHp);

    }
    
    //버프 이펙트
    protected GameObject getBuffEffectSpr(int buffId, string strAction, GameObject goEffectLayer) {
        
        // Builds a buff visual under the given layer from the buff's XML entry. The top_ and bot_
        // children for the action drive the two halves of the EffectSpr prefab, and a missing half
        // is deactivated. No end callback is set, so the caller destroys it, which doMonsterBuff
        // does.
        XmlNode xmlBuff = XMLManager.getInstance().getElementById(m_xmlBuffRoot, buffId.ToString());
        string strTexName = xmlBuff.Attributes["tex_name"].Value;
        
        //버프 이펙트 추가하기
        GameObject goEffectSpr = Object.Instantiate(m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
        goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
        goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

        //양쪽 이펙트일 때
        XmlNode xmlTopNode = XMLManager.getInstance().getElementById(xmlBuff, "top_" + strAction);
        XmlNode xmlBotNode = XMLManager.getInstance().getElementById(xmlBuff, "bot_" + strAction);
        GameSprite gameSpr = null;
        if (xmlTopNode == null) {
            worldEffect.m_goTopEffect.SetActive(false);
        }
        else {
            gameSpr = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();
            gameSpr.m_strAction = "top_" + strAction;
            gameSpr.initSprite(xmlBuff, UpdateManager.getInstance().getSpriteAsset(strTexName));
            gameSpr.play();
        }
        if (xmlBotNode == null) {
            worldEffect.m_goBotEffect.SetActive(false);
        }
        else {
            gameSpr = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();
            gameSpr.m_strAction = "bot_" + strAction;
            gameSpr.initSprite(xmlBuff, UpdateManager.getInstance().getSpriteAsset(strTexName));
            gameSpr.play();
        }

        return goEffectSpr;
        
    }
    
    //공격효과 처리
    protected void doBuffAttackDamage(GameObject goMonsterSpr, float fTotalDmg) {
        // Buff damage skips the hit roll. The amount is floored with a minimum of 1 (0.4 becomes
        // 1, 57.9 becomes 57), then HP and m_fTakeDmg are updated. On a kill it runs the same
        // bookkeeping as the other kill paths: room count, doors, list removal, account counters,
        // death visual and drops.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;

        //최종데미지 계산
        int iTotalDmg = Mathf.FloorToInt(fTotalDmg);

        iTotalDmg = Mathf.Max(1, iTotalDmg); //데미지 최소치

        curMonsterData.m_fHp -= iTotalDmg; //몬스터 피 감하기
        worldMonster.m_fTakeDmg += iTotalDmg;
        
        //데미지 표시
        showDmgText(goMonsterSpr, iTotalDmg);

        //몬스터 체력이 0일 경우 때리는거 없애고 몬스터 죽이기
        if (curMonsterData.m_fHp <= 0) {
            // The room's remaining monster count drives its doors. When it reaches zero,
            // clearWorldDoor opens every locked door of that room.
            worldMonster.m_roomData.m_iMonsterNum--;
            if (worldMonster.m_roomData.m_iMonsterNum <= 0) clearWorldDoor(worldMonster.m_roomData);
            worldMonster.m_bDead = true;
            // Removing the monster here is what the callers' index step-back relies on.
            m_listMonster.Remove(goMonsterSpr);

            if (curMonsterData.m_bBoss) AccData.getInstance().m_bKillBoss = true;
            AccData.getInstance().m_iMonsterNum--;
            showDeadEffect(goMonsterSpr); //죽는 이펙트 보이기

            //드랍아이템 처리, 인게임 드랍아이템 처리
            if (worldMonster.m_jDropItem != null) doDropReward(goMonsterSpr);
            if (worldMonster.m_listDropItem != null) doDropItem(goMonsterSpr);
        }
        else {
            showHurtEffect(goMonsterSpr); //몬스터를 맞았을 때
        }

        //멀티플레이 업데이트
        WorldRaidMonster gWorldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
        // Current HP and each damage number are handed to WorldRaidMonster for the other players.
        // This runs on the kill path too.
        gWorldRaidMonster.m_fHp = curMonsterData.m_fHp;
        gWorldRaidMonster.m_jArrDamage.Add(iTotalDmg);
    }

    //매 프레임 마다 처리해줘야하는 함수
    public void doProcess(float fElapseTime) {
        
        // The main per-frame update. Nothing runs until all four siblings are Ready. The first
        // frame after that caches their data, registers the touch listeners, fills HP and TP, and
        // switches to Ready. From then on it applies input, snaps sprites to colliders, centres
        // the camera and, while the local player is alive, runs the handlers in a fixed order.
        // Effects keep ticking after death.
        m_fElapseTime = fElapseTime;

        if (m_gameBattle.m_state != RaidGameBattle.State.Ready) return;
        if (m_gameMap.m_state != RaidGameMap.State.Ready) return;
        if (m_monsterMap.m_state != RaidMonsterMap.State.Ready) return;
        if (m_playerMap.m_state != RaidPlayerMap.State.Ready) return;

        // This block runs once, because m_state becomes Ready at its end. That is why the three
        // TouchEventListener components are added only a single time.
        if (m_state == State.Init) {

            //모든통의 준비가 끝났을경우
            m_xmlDoorRoot = m_gameMap.m_xmlDoorRoot;
            m_xmlBulletRoot = m_gameMap.m_xmlBulletRoot;
            m_xmlBuffRoot = m_gameMap.m_xmlBuffRoot;
            m_xmlEffectRoot = m_gameMap.m_xmlEffectRoot;
            
            m_fCellSize = m_gameMap.m_fCellSize;

            m_listRoom = m_gameMap.m_listRoom;
            m_listVisitedRoom = m_gameMap.m_listVisitedRoom;

            m_listMonster = m_monsterMap.m_listCurMonster; //몬스터리스트 가져옴
            
            m_goWorldScene = m_gameMap.m_goWorldScene; //월드씬
            m_goEffectScene = m_gameMap.m_goEffectScene;
            m_goWorldCamera = m_gameMap.m_goWorldCamera;
            m_goFloorScene = m_gameMap.m_goFloorScene;
            m_goColliderScene = m_gameMap.m_goColliderScene;

            // One listener per event type, all routed to doTouchCallback.
            gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(doTouchCallback);
            gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Up).addCallback(doTouchCallback);
            gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(doTouchCallback);

            m_goJoystick = m_uiBattle.m_goJoystick;
            m_goStick = m_uiBattle.m_goStick;

            m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
            m_listPlayer = m_playerMap.m_listRaidPlayer;

            // Needs m_goPlayerSpr and the passive data, so it comes after the caching above.
            doResetPlayerHp();

            m_state = State.Ready; //준비시작
        }

        if (m_state == State.Ready) {
            // Input flags left by doTouchCallback are consumed first. The sprite is then snapped
            // to its collider and the camera follows the sprite.
            if (m_bTouchMove) doPlayerWalk();
            if (m_bSkillClick) doSkillClick();
            updateCharPos(m_goPlayerSpr); //캐릭터 위치 업데이트
            centerOnChar(); //카메라를 캐릭터 중앙으로 위치 시키기

            WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
            // Copied so that other code reading WorldPlayer can see whether the joystick is being
            // dragged.
            worldPlayer.m_bTouchMove = m_bTouchMove;

            if (!worldPlayer.m_bDead) {
                worldPlayer.m_fAttackElapseTime += m_fElapseTime;

                // Must run before the others: setAutoTarget, handleWorldDoor and
                // getTargetFragileSpr all read worldPlayer.m_roomData.
                handlePlayerRoom(); //캐릭터가 어느방 있는지 판단
                setAutoTarget(); //캐릭터 타겟 오토로 지정
                handleSkillCD(); //스킬쿨타임
                handleRecoverMp(); //엠피 회복
                handleRecoverRp(); //알피 회복
                handleRecoverSp(); //에스피 회복
                handleRecoverTp(); //티피 회복
                handleWorldDoor(); //문 충돌처리
                handleWorldQuote(); //대사처리
                handleWorldStory(); //스토리 처리
                handlePlayerPush(); //밀어내기 처리
                handleWorldBullet(); //총알처리
                handleSkillAttack(); //캐릭터 스킬처리
                handlePlayerStand(); //가만히 있기 처리
                handleWorldDrop(); //드랍아이템
                // Replay of other players and of synced monster damage comes after the local
                // player's own attacks for this frame.
                handleRaidPlayer(); //레이드 캐릭터 처리
                handleRaidMonster(); //레이드 몬스터 처리
            }
            // Outside the alive check, so skill effects already released keep moving and hitting
            // after the local player dies.
            handleWorldEffect(); //이펙트 처리
        }
    }

    //캐릭터 HP,SP초기화
    protected void doResetPlayerHp() {

        // Runs passives first so that max HP and max TP already include passive bonuses, then
        // fills HP and TP to those maxima. Example: base max HP 1000 with a passive adding 10%
        // max_hp starts the player at 1100.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData gBaseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = gBaseTeamData.m_curData;

        handlePassiveSkill(); //스킬 Passive 처리하기

        curTeamData.m_fHp = curTeamData.m_fMaxHp;
        curTeamData.m_fTp = curTeamData.m_fMaxTp;

    }
    /// <summary>
    /// Replays each other raid player from its queue of synced snapshots. The head entry is where
    /// the player is and the second is where it goes next, so a queue with fewer than two entries
    /// is skipped. An Init head teleports the collider and then either ends at once or starts
    /// walking. A Walk head steers toward the next point. An End head stops the body. The head's
    /// attacks, buffs and damage replay once, even on the frame it is dequeued.
    /// </summary>
    protected void handleRaidPlayer() {

        Vector3 vDirect = new Vector3(0, 1, 0);
                
        int iPlayerIndex = 0;
        GameObject gPlayerSpr;
        WorldRaidPlayer worldRaidPlayer;
        RaidPlayerData curRaidPlayerData;
        RaidPlayerData nextRaidPlayerData;

        int iPlayerSize = m_listPlayer.Count;
        float fMoveSpd;
        
        Vector3 vCurPos;
        Vector3 vNextPos;
        
        WorldPlayer gWorldPlayer;
        TeamData gBaseTeamData;
        TeamData gCurTeamData;
        
        for(iPlayerIndex = 0; iPlayerIndex < iPlayerSize; iPlayerIndex++){
            gPlayerSpr = m_listPlayer[iPlayerIndex];
            worldRaidPlayer = gPlayerSpr.GetComponent<WorldRaidPlayer>();
            if(worldRaidPlayer.m_listRaidPlayerData.Count < 2) continue;
            
            // The sprite follows its collider before the snapshot logic changes that collider.
            updateCharPos(gPlayerSpr);
            
            curRaidPlayerData = worldRaidPlayer.m_listRaidPlayerData[0];
            nextRaidPlayerData = worldRaidPlayer.m_listRaidPlayerData[1];
            
            gWorldPlayer = gPlayerSpr.GetComponent<WorldPlayer>();
            gBaseTeamData = gWorldPlayer.m_baseTeamData;
            gCurTeamData = gBaseTeamData.m_curData;
            
            // Per-frame step from the remote player's synced speed, for example 180 / 60 = 3
            // units.
            fMoveSpd = gCurTeamData.m_fSpd / m_fFps;
            if(curRaidPlayerData.m_walkState == RaidPlayerData.WalkState.Init){

                // The synced m_fMp field carries the class resource: SP for id 1, TP for 2, MP for
                // 3 and RP for 4.
                if(gCurTeamData.m_iCharId == 1) gCurTeamData.m_fSp = curRaidPlayerData.m_fMp;
                else if(gCurTeamData.m_iCharId == 2) gCurTeamData.m_fTp = curRaidPlayerData.m_fMp;
                else if(gCurTeamData.m_iCharId == 3) gCurTeamData.m_fMp = curRaidPlayerData.m_fMp;
                else if(gCurTeamData.m_iCharId == 4) gCurTeamData.m_fRp = curRaidPlayerData.m_fMp;
                
                // z = y / cellSize², the same depth formula as updateCharPos. With cell size 64, y
                // -640 gives z ≈ -0.156.
                vCurPos = new Vector3(
                    curRaidPlayerData.m_fPosX, 
                    curRaidPlayerData.m_fPosY, 
                    curRaidPlayerData.m_fPosY / Mathf.Pow(m_fCellSize, 2));
                
                // While a skill is running, the collider stays where the skill put it.
                if(gCurTeamData.m_skillState == TeamData.SkillState.None){
                    Vector3 vToPos = m_goWorldScene.GetComponent<Transform>().TransformPoint(vCurPos);
                    Rigidbody2D rBody = gPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                    rBody.position = new Vector2(vToPos.x, vToPos.y); //캐릭터 점프
                }

                // Example: current (100, 200) and next (100.5, 199.4) differ by less than one on
                // both axes, so the head ends and is dequeued without walking.
                if(Mathf.Abs(curRaidPlayerData.m_fPosX - nextRaidPlayerData.m_fPosX) < 1.0f
                && Mathf.Abs(curRaidPlayerData.m_fPosY - nextRaidPlayerData.m_fPosY) < 1.0f
                ){
                    Rigidbody2D rBody = gPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                    rBody.velocity = Vector2.zero;
                    
                    curRaidPlayerData.m_walkState = RaidPlayerData.WalkState.End;
                    worldRaidPlayer.m_listRaidPlayerData.RemoveAt(0);
                }
                else{
                    // Direction from the current to the next snapshot. The angle against (0, 1) is
                    // negated when x < 0, the same convention doPlayerWalk uses.
                    curRaidPlayerData.m_vDirect = new Vector3(
                        nextRaidPlayerData.m_fPosX - curRaidPlayerData.m_fPosX,
                        nextRaidPlayerData.m_fPosY - curRaidPlayerData.m_fPosY,
                        0);
                    curRaidPlayerData.m_vDirect.Normalize();
                    
                    curRaidPlayerData.m_fAngle = VectorMath.getInstance().angle(vDirect, curRaidPlayerData.m_vDirect);
                    if(curRaidPlayerData.m_vDirect.x < 0) curRaidPlayerData.m_fAngle = -curRaidPlayerData.m_fAngle;
                    gWorldPlayer.m_vDirect = curRaidPlayerData.m_vDirect;
  
                    curRaidPlayerData.m_walkState = RaidPlayerData.WalkState.Walk;
                }
            }
            
            
            // Also runs on the frame Init switched to Walk, so motion starts at once.
            if(curRaidPlayerData.m_walkState == RaidPlayerData.WalkState.Walk){

                vCurPos = gPlayerSpr.GetComponent<Transform>().localPosition;
                // The distance left is measured from the sprite's current local position to the
                // next snapshot.
                vNextPos = new Vector3( nextRaidPlayerData.m_fPosX - vCurPos.x, nextRaidPlayerData.m_fPosY - vCurPos.y, 0);
                // The last step is shortened to the exact remainder and the head is dequeued.
                // Example: a step of 3 with 2 units left moves 2 and ends.
                if(vNextPos.magnitude <= fMoveSpd) {
                    fMoveSpd = vNextPos.magnitude;
                    curRaidPlayerData.m_walkState = RaidPlayerData.WalkState.End;
                    worldRaidPlayer.m_listRaidPlayerData.RemoveAt(0);
                }
                
                if(gCurTeamData.m_skillState == TeamData.SkillState.None){
                    Rigidbody2D rBody = gPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                    // Velocity follows the direction fixed in Init, not one re-aimed at the target
                    // point, multiplied by m_fRBodySpd.
                    rBody.velocity = new Vector2(curRaidPlayerData.m_vDirect.x * fMoveSpd * m_fRBodySpd, curRaidPlayerData.m_vDirect.y * fMoveSpd * m_fRBodySpd);
                    
                    // Adds to the same moved-distance counter that handleRecoverTp reads.
                    gWorldPlayer.m_fMoveDistance += fMoveSpd;
                    if(!getAction(gPlayerSpr).Equals("attack")){
                        setPlayerRotate(gPlayerSpr, curRaidPlayerData.m_fAngle);
                        changeAction(gPlayerSpr, "walk", 0.0f);
                    }
                }
            }
            
            // The attack state limits this to once per snapshot, whatever its walk state.
            if(curRaidPlayerData.m_attackState == RaidPlayerData.AttackState.Init){
                showPlayerBuff(gPlayerSpr, curRaidPlayerData.m_listBuffData);
                showPlayerAttack(gPlayerSpr, curRaidPlayerData.m_listAttackData);
                doPlayerDamage(gPlayerSpr, curRaidPlayerData);
                
                curRaidPlayerData.m_attackState = RaidPlayerData.AttackState.Done;
            }
            // Switches the sprite to stand if its animation has ended, or if the snapshot says the
            // remote stick was released while the sprite is still walking. Either way the body is
            // stopped.
            if(curRaidPlayerData.m_walkState == RaidPlayerData.WalkState.End
            && gCurTeamData.m_skillState == TeamData.SkillState.None
            ){
                GameSprite gGameSprite = gWorldPlayer.m_goSpr.GetComponent<GameSprite>();
                if(gGameSprite.m_state == GameSprite.State.End){
                    changeAction(gPlayerSpr, "stand", 0.0f); 
                }
                else if(!curRaidPlayerData.m_bTouchMove && getAction(gPlayerSpr).Equals("walk")){
                    changeAction(gPlayerSpr, "stand", 0.0f); 
                }
                
                Rigidbody2D rBody = gPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
                rBody.velocity = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Copies a remote player's HP, class resource, speed and attack speed from the snapshot and
    /// shows each damage number. Then it acts on the HP edge: HP at or below 0 hides the sprite
    /// with a death visual once, and HP back above 0 on a dead player brings the sprite back to its
    /// origin.
    /// </summary>
    protected void doPlayerDamage(GameObject goPlayerSpr, RaidPlayerData raidPlayerData) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        
        showPlayerDmg(goPlayerSpr, raidPlayerData.m_jArrDamage);
        curTeamData.m_fHp = raidPlayerData.m_fHp;
        if(curTeamData.m_iCharId == 1) curTeamData.m_fSp = raidPlayerData.m_fMp;
        else if(curTeamData.m_iCharId == 2) curTeamData.m_fTp = raidPlayerData.m_fMp;
        else if(curTeamData.m_iCharId == 3) curTeamData.m_fMp = raidPlayerData.m_fMp;
        else if(curTeamData.m_iCharId == 4) curTeamData.m_fRp = raidPlayerData.m_fMp;
        
        curTeamData.m_fSpd = raidPlayerData.m_fSpd;
        curTeamData.m_fAtkSpd = raidPlayerData.m_fAtkSpd;
        
        if(raidPlayerData.m_jArrDamage.Count > 0){
            showPlayerHurtEffect(goPlayerSpr); //캐릭터를 맞았을 때
        }
        if (curTeamData.m_fHp <= 0) {
            if(!worldPlayer.m_bDead){
                worldPlayer.m_bDead = true;
                showPlayerDeadEffect(goPlayerSpr);
            }
        }
        else{
            if(worldPlayer.m_bDead){
                worldPlayer.m_bDead = false;
                // Undoes the off-screen move made by showPlayerDeadEffect.
                worldPlayer.m_goSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
            }
        }
    }
    
    //캐릭터 데미지
    protected void showPlayerHurtEffect(GameObject goPlayerSpr) {

        //방어 이펙트
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        // Knocks the sprite 10 units opposite its facing and tints it red. When the defend
        // animation ends, its callback destroys it and restores the offset and white colour.
        // Example: facing (0, 1) moves the direction node to (0, -10).
        Vector3 vDirect = worldPlayer.m_vDirect;

        worldPlayer.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(-vDirect.x * 10.0f, -vDirect.y * 10.0f, -0.005f);

        GeneralManager.getInstance().setColor(worldPlayer.m_goSpr, 1.0f, 0, 0, 1.0f);

        GameObject goDefendSpr = Object.Instantiate(m_goDefendSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDefendSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDefendSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, -400f);
        goDefendSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        goDefendSpr.GetComponentInChildren<GameSprite>().addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDefendSpr);
            worldPlayer.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(0, 0, -0.005f);
            GeneralManager.getInstance().setColor(worldPlayer.m_goSpr, 1.0f, 1.0f, 1.0f, 1.0f);
        });

        m_gameMain.playAudioFx("fx6");
    }

    //캐릭터 죽을 떄
    protected void showPlayerDeadEffect(GameObject goPlayerSpr) {

        // Moves the sprite to (5000, 5000, 5000) instead of deactivating it. doPlayerDamage puts
        // it back at (0, 0, 0) on revival.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        worldPlayer.m_goSpr.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);

        GameObject goDeadSpr = Object.Instantiate(m_goDeadSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDeadSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDeadSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, -400f);
        goDeadSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        goDeadSpr.GetComponentInChildren<GameSprite>().addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDeadSpr);
        });
    }

    /// <summary>
    /// Applies every synced damage snapshot queued for each monster, then clears the queue. When a
    /// snapshot kills the monster it has already been removed from m_listMonster, so the index
    /// steps back and that monster's remaining snapshots are dropped.
    /// </summary>
    protected void handleRaidMonster() {
        
        int iMonsterIndex = 0;
        int iDamageIndex;

        RaidMonsterData curRaidMonsterData;
        int iRaidMonsterDataSize;
        
        WorldRaidMonster worldRaidMonster;
        GameObject goMonsterSpr;
        
        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
            iRaidMonsterDataSize = worldRaidMonster.m_listRaidMonsterData.Count;
            
            iDamageIndex = 0;
            for (iDamageIndex = 0; iDamageIndex < iRaidMonsterDataSize; iDamageIndex++) {

                curRaidMonsterData = worldRaidMonster.m_listRaidMonsterData[iDamageIndex];
                if(!doMonsterDamage(goMonsterSpr, curRaidMonsterData)){
                    iMonsterIndex--; 
                    break;
                }
            }
            
            // Snapshots are used once. The queue is replaced by a new empty list every frame,
            // including for a monster that just died.
            worldRaidMonster.m_listRaidMonsterData = new List<RaidMonsterData>();
        }
    }

    /// <summary>
    /// Shows the synced numbers and buffs, then takes the sender's HP as given. Death is acted on
    /// only when the snapshot carries at least one damage entry, so an HP-only snapshot at 0 kills
    /// nothing here. Returns false after a kill and true otherwise.
    /// </summary>
    protected bool doMonsterDamage(GameObject goMonsterSpr, RaidMonsterData raidMonsterData) {
        
        showMonsterDmg(goMonsterSpr, raidMonsterData.m_jArrDamage);
        showMonsterBuff(goMonsterSpr, raidMonsterData.m_listBuffData);
        
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;

        curMonsterData.m_fHp = raidMonsterData.m_fHp;
        //몬스터 체력이 0일 경우 때리는거 없애고 몬스터 죽이기
        if(raidMonsterData.m_jArrDamage.Count > 0){
            if (curMonsterData.m_fHp <= 0) {

                worldMonster.m_roomData.m_iMonsterNum--;
                if (worldMonster.m_roomData.m_iMonsterNum <= 0) clearWorldDoor(worldMonster.m_roomData);

                worldMonster.m_bDead = true;
                m_listMonster.Remove(goMonsterSpr);

                if (curMonsterData.m_bBoss) AccData.getInstance().m_bKillBoss = true;
                AccData.getInstance().m_iMonsterNum--;

                showDeadEffect(goMonsterSpr); //죽는 이펙트 보이기

                //드랍아이템 처리, 인게임 드랍아이템 처리
                if (worldMonster.m_jDropItem != null) doDropReward(goMonsterSpr);
                if (worldMonster.m_listDropItem != null) doDropItem(goMonsterSpr);
                return false;
            }

            showHurtEffect(goMonsterSpr); //몬스터 데미지 입을때

        }
        return true;
    }

    /// <summary>
    /// Entries of 0 or less show MISS, matching the 0 that the local damage paths queue on a miss.
    /// </summary>
    protected void showMonsterDmg(GameObject goMonsterSpr, JSONArray jArrDamage) {
        int iTotalDmg = 0;
        int iDamageIndex = 0;
        int iDamageSize = jArrDamage.Count;

        //몬스터 리소스 리스트에 대포 데미지 입혀줌
        for (iDamageIndex = 0; iDamageIndex < iDamageSize; iDamageIndex++) {
            iTotalDmg = jArrDamage.optInt(iDamageIndex);
            if (iTotalDmg <= 0) showMissText(goMonsterSpr);
            else showDmgText(goMonsterSpr, jArrDamage.optInt(iDamageIndex)); //데미지 표시
        }
    }

    /// <summary>
    /// Turns synced buffs into local BuffData marked m_bRaid and appends them directly, without
    /// addBuff's merging. doMonsterBuff then ticks them and shows their sprite, while doBuffEffect
    /// skips their damage.
    /// </summary>
    protected void showMonsterBuff(GameObject goMonsterSpr, List<RaidBuffData> listBuffData) {

        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;

        BuffData buffData;
        RaidBuffData raidBuffData;
        int iBuffIndex;
        int iBuffSize = listBuffData.Count;
        for (iBuffIndex = 0; iBuffIndex < iBuffSize; iBuffIndex++) {
            raidBuffData = listBuffData[iBuffIndex];
            buffData = new BuffData();
            buffData.m_bRaid = true;
            buffData.m_iBuffId = raidBuffData.m_iBuffId;
            buffData.m_iSprId = raidBuffData.m_iSprId;
            buffData.m_strBuffType = raidBuffData.m_strType;
            buffData.m_fDuration = raidBuffData.m_fDuration;
            buffData.m_fPeriod = raidBuffData.m_fPeriod;
            curMonsterData.m_listBuff.Add(buffData);
        }
    }
    
    /// <summary>
    /// The player counterpart of showMonsterBuff: each buff is marked m_bRaid and appended to the
    /// remote player's buff list without merging.
    /// </summary>
    protected void showPlayerBuff(GameObject goPlayerSpr, List<RaidBuffData> listBuffData) {

        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        
        BuffData buffData;
        RaidBuffData raidBuffData;
        int iBuffIndex;
        int iBuffSize = listBuffData.Count;
        for (iBuffIndex = 0; iBuffIndex < iBuffSize; iBuffIndex++) {
            raidBuffData = listBuffData[iBuffIndex];
            buffData = new BuffData();
            buffData.m_bRaid = true;
            buffData.m_iBuffId = raidBuffData.m_iBuffId;
            buffData.m_iSprId = raidBuffData.m_iSprId;
            buffData.m_strBuffType = raidBuffData.m_strType;
            buffData.m_fDuration = raidBuffData.m_fDuration;
            buffData.m_fPeriod = raidBuffData.m_fPeriod;
            curTeamData.m_listBuff.Add(buffData);
        }

    }

    /// <summary>
    /// Replays each synced attack of a remote player, sending skill attacks to doRaidSkillAttack
    /// and plain ones to doRaidNormalAttack.
    /// </summary>
    protected void showPlayerAttack(GameObject goPlayerSpr, List<RaidAttackData> listAttackData) {
        
        RaidAttackData raidAttackData;
        int iAttackIndex = 0;
        int iAttackSize = listAttackData.Count;
        
        for(iAttackIndex = 0; iAttackIndex < iAttackSize; iAttackIndex++){
            raidAttackData = listAttackData[iAttackIndex];
            if(raidAttackData.m_bSkill){ //스킬공격시
                doRaidSkillAttack(goPlayerSpr, raidAttackData); //스킬으로 공격
            }else{
                doRaidNormalAttack(goPlayerSpr, raidAttackData);
            }
        }
    }

    /// <summary>
    /// Replays a remote skill: resets the release timer and count of that player's active skill,
    /// faces the synced direction and starts the cast. handleSkillAttack then drives cast and
    /// release. doSkillHit deals no damage for skill data whose m_bRaid is set.
    /// </summary>
    protected void doRaidSkillAttack(GameObject goPlayerSpr, RaidAttackData attackData) {
        
        //공격데미지
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        
        SkillData gSkillData = (SkillData)curTeamData.m_activeData.m_itemData;
        gSkillData.m_fReleaseTime = 0;
        gSkillData.m_iReleaseNum = 0;

        float angle = getAngle(attackData.m_vDirect);
        setPlayerRotate(goPlayerSpr, angle);
        doSkillCast(goPlayerSpr, gSkillData);
    }

    /// <summary>
    /// Ids 1 and 3 fire a bullet along the synced direction. The other ids only play the attack
    /// animation and sound. The animation length is 1 / attack speed, so attack speed 2 gives 0.5
    /// s.
    /// </summary>
    protected void doRaidNormalAttack(GameObject goPlayerSpr, RaidAttackData attackData) {
        
        //공격데미지
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        float interval = 1.0f / curTeamData.m_fAtkSpd;

        if (curTeamData.m_iCharId == 1 || curTeamData.m_iCharId == 3) { //아이샤 공격 불,윈드
            if (curTeamData.m_skillState == TeamData.SkillState.None) {
                float angle = getAngle(attackData.m_vDirect);
                setPlayerRotate(goPlayerSpr, angle);
                changeAction(goPlayerSpr, "attack", interval);
            }
            
            int iBulletId = curTeamData.m_iCharId == 1 ? 3 : 5; //불: 화염구 3, 윈드; 번개 5
            // Remote bullets get no WorldRaidBullet, so doBulletChaseAction returns them to the
            // pool on contact without dealing damage.
            createRaidBullet(goPlayerSpr, iBulletId, attackData.m_vDirect);
            if(curTeamData.m_iCharId == 1) m_gameMain.playAudioFx("fx3");
            else if(curTeamData.m_iCharId == 2 || curTeamData.m_iCharId == 4) m_gameMain.playAudioFx("fx4");
            else if(curTeamData.m_iCharId == 3) m_gameMain.playAudioFx("fx5");
        }
        else { //물공격
            if (curTeamData.m_skillState == TeamData.SkillState.None) {
                float angle = getAngle(attackData.m_vDirect);
                setPlayerRotate(goPlayerSpr, angle);
                changeAction(goPlayerSpr, "attack", interval);
            }
            if(curTeamData.m_iCharId == 1) m_gameMain.playAudioFx("fx3");
            else if(curTeamData.m_iCharId == 2 || curTeamData.m_iCharId == 4) m_gameMain.playAudioFx("fx4");
            else if(curTeamData.m_iCharId == 3) m_gameMain.playAudioFx("fx5");
        }
    }
    
    /// <summary>
    /// Spawns a pooled bullet 32 units ahead of the remote player along vDirect, with a separate
    /// trigger collider that does the moving. updateBulletPos makes the sprite follow it. Example:
    /// a player at local (100, -200) firing along (1, 0) starts at (132, 200) in y-down form, which
    /// is local (132, -200).
    /// </summary>
    protected void createRaidBullet(GameObject goPlayerSpr, int iBulletId, Vector3 vDirect) {
        
        WorldPlayer baseWorldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = baseWorldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        float fSpeed = curTeamData.m_fBulletSpd;
        float fAtkDis = curTeamData.m_fBulletSize;
        float fTotalDis = curTeamData.m_fBulletDis;
        
        Vector3 vEntryPos = goPlayerSpr.GetComponent<Transform>().localPosition;
        vEntryPos = new Vector3(vEntryPos.x, -vEntryPos.y, vEntryPos.z);
        vEntryPos.x += vDirect.x * 32;
        vEntryPos.y += vDirect.y * 32;
        
        // The pool is filled on demand the first time a bullet id has no free object.
        if (ObjectPool.getInstance().getObjectNum("PBullet" + iBulletId) <= 0) addBulletPool(iBulletId);
        GameObject goBulletSpr = ObjectPool.getInstance().popObject("PBullet" + iBulletId);
        goBulletSpr.GetComponent<Transform>().parent = m_goWorldScene.GetComponent<Transform>();
        goBulletSpr.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, -20);
        goBulletSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        
        WorldBullet worldBullet = goBulletSpr.GetComponent<WorldBullet>();
        worldBullet.m_iBulletId = iBulletId;
        worldBullet.m_goMonsterSpr = null;
        worldBullet.m_fSpeed = fSpeed;
        worldBullet.m_fAtkDis = fAtkDis;
        worldBullet.m_fDistance = 0;
        worldBullet.m_fTotalDis = fTotalDis;
        worldBullet.m_fRotate = getAngle(vDirect);
        worldBullet.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-worldBullet.m_fRotate, Vector3.forward);
        m_listBullet.Add(goBulletSpr);
        
        // A new WorldCollider every time, because doBulletChaseAction destroys the previous one
        // before returning the bullet to the pool.
        goBulletSpr.AddComponent<WorldCollider>().m_goColliderSpr = createBulletCollider(goBulletSpr, new Vector3(vEntryPos.x, vEntryPos.y, 0), worldBullet.m_fAtkDis);

        
    }

    /// <summary>
    /// Same MISS rule as showMonsterDmg, drawn over a player.
    /// </summary>
    protected void showPlayerDmg(GameObject goPlayerSpr, JSONArray jArrDamage) {
        int iTotalDmg = 0;
        int iDamageIndex = 0;
        int iDamageSize = jArrDamage.Count;
        
        for (iDamageIndex = 0; iDamageIndex < iDamageSize; iDamageIndex++) {
            iTotalDmg = jArrDamage.optInt(iDamageIndex);
            if (iTotalDmg <= 0) showPlayerMissText(goPlayerSpr);
            else showPlayerDmgText(goPlayerSpr, jArrDamage.optInt(iDamageIndex)); //데미지 표시
        }
    }
    
    /// <summary>
    /// MISS rises from y 90 to 150 over half a second, then destroys itself.
    /// </summary>
    protected void showPlayerMissText(GameObject goPlayerSpr) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        GameObject goDmgText = Object.Instantiate(m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDmgText.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDmgText.GetComponent<Transform>().localPosition = new Vector3(0, 115, -400);
        goDmgText.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        
        TextMesh textMesh = goDmgText.GetComponentInChildren<TextMesh>();
        textMesh.characterSize = 5;
        textMesh.text = "MISS";
        
        goDmgText.AddComponent<TweenNode>().addParams("posY", 90, 150).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDmgText);
        });
    }
    
    
    //데미지 표시하기
    protected void showPlayerDmgText(GameObject goPlayerSpr, int iTotalDmg) {
        
        // Larger numbers get larger, coloured text that rises higher. Under 1000: size 5, up to
        // 150. From 1000: size 7 yellow, to 160. From 10000: size 9 red, to 200. From 100000: size
        // 11 magenta, to 240. The text starts at 115 and lasts half a second.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        GameObject goDmgText = Object.Instantiate(m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDmgText.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDmgText.GetComponent<Transform>().localPosition = new Vector3(0, 115, -400);
        goDmgText.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        TextMesh textMesh = goDmgText.GetComponentInChildren<TextMesh>();
        float fHeight = 0;
        textMesh.characterSize = 5;
        if (iTotalDmg >= 100000) {
            fHeight = 90;
            textMesh.characterSize = 11;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1, 0, 1, 1);
        }
        else if (iTotalDmg >= 10000) {
            fHeight = 50;
            textMesh.characterSize = 9;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1, 0, 0, 1);
        }
        else if (iTotalDmg >= 1000) {
            fHeight = 10;
            textMesh.characterSize = 7;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1, 1, 0, 1);
        }
        textMesh.text = iTotalDmg.ToString();
        goDmgText.AddComponent<TweenNode>().addParams("posY", 115, 150 + fHeight).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDmgText);
        });

    }

    //화면을 조작할때 실행
    protected void doSkillClick() {

        // Consumes the tap flag, then casts only when the player is alive, not dazed, feared or
        // silenced, off cooldown and able to pay. The player faces the tap direction measured from
        // the stick centre in world-scene space. The synced attack direction comes from
        // getTargetDeltaPos inside doSkillAttack, not from this tap direction.
        m_bSkillClick = false;
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        if (!worldPlayer.m_bDead && !worldPlayer.m_bDaze && !worldPlayer.m_bFear && !worldPlayer.m_bSilence && chkSkillCD() && chkSkillNeed()) {

            Vector3 vTouchPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(m_vTouchPos);
            Vector3 vStickPos = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(m_goStick.GetComponent<Transform>().position);
            // y is negated on both points, so the difference is in the y-down form that getAngle
            // expects.
            Vector3 vDirect = VectorMath.getInstance().minus(new Vector3(vTouchPos.x, -vTouchPos.y, 0), new Vector3(vStickPos.x, -vStickPos.y, 0));

            vDirect = VectorMath.getInstance().normalize(vDirect);

            float angle = getAngle(vDirect);
            setPlayerRotate(m_goPlayerSpr, angle);

            // The cost is paid before doSkillAttack sets the cooldown. chkSkillNeed has already
            // confirmed the resource covers it.
            doSkillNeed(); //스킬 소모
            doSkillAttack(); //스킬 처리
            m_gameMain.playAudioFx("fx7");
        }
    }
    
    //플레이어가 어떤 룸에 있는지 판단
    protected void handlePlayerRoom() {
        
        // Assigns the first room whose world bounds contain the player, with y negated for the
        // rect space, and records it as visited once. If no room contains the player, m_roomData
        // keeps its last value.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        Vector3 vPosition = m_goPlayerSpr.GetComponent<Transform>().localPosition;

        int iEntryIndex = 0;
        RoomData roomData; //룸 데이터
        int iRoomSize = m_listRoom.Count;

        for (iEntryIndex = 0; iEntryIndex < iRoomSize; iEntryIndex++) {
            roomData = m_listRoom[iEntryIndex];
            if (roomData.m_rcWorldBounds.Contains(new Vector2(vPosition.x, -vPosition.y))) { //룸에포함되어있는지 여부

                worldPlayer.m_roomData = roomData;
                if(!m_listVisitedRoom.Contains(roomData)) m_listVisitedRoom.Add(roomData);
                break;
            }
        }
    }
    
    //총알 처리
    protected void handleWorldBullet() {
        // Moves each sprite to its collider, then lets doBulletChaseAction decide. A false result
        // means the bullet went back to the pool, so it is removed and the index steps back.
        int iBulletIndex = 0;
        GameObject goBulletSpr;
        
        for(iBulletIndex = 0; iBulletIndex< m_listBullet.Count; iBulletIndex++){
            goBulletSpr = m_listBullet[iBulletIndex];
            updateBulletPos(goBulletSpr); //총알 위치 업데이트
            if(!doBulletChaseAction(goBulletSpr)){ //총알 체이스 액션 처리
                m_listBullet.Remove(goBulletSpr);
                iBulletIndex--;
            }
        }
    }

    //총알 위치 추적
    protected void updateBulletPos(GameObject goBulletSpr) {
        // Copies x and y from a child of m_goColliderScene onto a child of m_goWorldScene, keeping
        // the bullet's own z of -20. This relies on both scene roots using one local frame.
        GameObject goColliderSpr = goBulletSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 vWorldPosition = goColliderSpr.GetComponent<Transform>().localPosition;
        Vector3 vLayerPosition = goBulletSpr.GetComponent<Transform>().localPosition;
        goBulletSpr.GetComponent<Transform>().localPosition = new Vector3(vWorldPosition.x, vWorldPosition.y, vLayerPosition.z);
    }

    //총알 추적 액션 처리
    protected bool doBulletChaseAction(GameObject goBulletSpr) {

        // Returns false when the bullet is finished. Contact means the first monster within half
        // the bullet size. Its collider parts are destroyed, it returns to the pool, and only a
        // bullet carrying WorldRaidBullet deals damage. Otherwise it travels speed / fps per frame
        // and ends when the travelled sum reaches its total distance or its collider reports a
        // wall.
        WorldBullet worldBullet = goBulletSpr.GetComponent<WorldBullet>();
        GameObject goBulletCollider = worldBullet.GetComponent<WorldCollider>().m_goColliderSpr;

        //몬스터가 시야안에 있는지 체크
        int iMonsterIndex;
        GameObject goMonsterSpr;
        GameObject goTargetMonsterSpr = null;

        //기존 m_gameMap.m_listMonster -> m_monsterMap.m_listCurMonster 변경
        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            if (isMonsterInView(goBulletSpr, goMonsterSpr, worldBullet.m_fAtkDis)) {
                goTargetMonsterSpr = goMonsterSpr;
                break;
            }
        }

        if (goTargetMonsterSpr != null) {
            WorldRaidBullet gWorldRaidBullet = goBulletSpr.GetComponent<WorldRaidBullet>();
            bool bIsOwner = gWorldRaidBullet != null;
            // Destroying the tag and collider before pooling lets createBullet and
            // createRaidBullet attach new ones when the object is reused.
            if(bIsOwner) Destroy(gWorldRaidBullet);
            Destroy(goBulletSpr.GetComponent<WorldCollider>());
            Destroy(goBulletCollider);
            
            ObjectPool.getInstance().pushObject("PBullet" + worldBullet.m_iBulletId, goBulletSpr);
            
            // Damage comes after pooling. It hits the monster found by this scan, not
            // worldBullet.m_goMonsterSpr.
            if(bIsOwner) doNormalAttackDamage(goTargetMonsterSpr);
            return false;
        }

        // Example: speed 600 at 60 fps moves 10 per frame, so a total distance of 300 ends the
        // bullet after 30 frames.
        float fMoveSpd = worldBullet.m_fSpeed / m_fFps;
        Vector3 vDirect = new Vector3(0, -1, 0);
        // (0, -1) rotated by m_fRotate is the heading in y-down form. Its y is negated again for
        // the Rigidbody2D velocity.
        Vector3 vUnitDirect = VectorMath.getInstance().rotate(vDirect, worldBullet.m_fRotate);
        vUnitDirect.Normalize();
        
        Rigidbody2D rBody = null;
        
        WorldColliderHit worldColliderHit = goBulletCollider.GetComponent<WorldColliderHit>();
        worldBullet.m_fDistance += fMoveSpd;
        //거리가 총알 거리보다 멀어지면 없애기
        if (worldBullet.m_fDistance >= worldBullet.m_fTotalDis || worldColliderHit.m_bHitWall) {
            WorldRaidBullet gWorldRaidBullet = goBulletSpr.GetComponent<WorldRaidBullet>();
            if(gWorldRaidBullet != null) Destroy(gWorldRaidBullet);
            Destroy(goBulletSpr.GetComponent<WorldCollider>());
            Destroy(goBulletCollider);

            ObjectPool.getInstance().pushObject("PBullet" + worldBullet.m_iBulletId, goBulletSpr);
            return false;
        }

        rBody = goBulletCollider.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vUnitDirect.x * fMoveSpd * m_fRBodySpd, -vUnitDirect.y * fMoveSpd * m_fRBodySpd);

        return true;
    }
    
    //캐릭터 밀어내기
    protected void handlePlayerPush() {
        
        // Turns the knockback stored in WorldPlayer.m_vPush into velocity, capped at length 30,
        // and decays it by 20% each frame. Once it falls to 1 or less it is zeroed and the body
        // stopped. Example: a push of (10, 0) gives velocity 450, then 360, 288 and so on, and is
        // cleared on the eleventh frame, when 10 × 0.8¹¹ ≈ 0.86.
        float fMinPush = 1.0f;
        float fDecPush = 0.2f;
        float fMaxPush = 30;
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        Vector3 vPush = worldPlayer.m_vPush;

        if (vPush.magnitude >= fMinPush) {
            if (vPush.magnitude > fMaxPush) {
                vPush.Normalize();
                vPush.x *= fMaxPush;
                vPush.y *= fMaxPush;
            }

            Rigidbody2D rBody = m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rBody.velocity = Vector2.zero;
            rBody.velocity = new Vector2(vPush.x * m_fRBodySpd, vPush.y * m_fRBodySpd);

            Vector3 vSubPush = new Vector3(-vPush.x, -vPush.y, 0);
            vSubPush.x *= fDecPush;
            vSubPush.y *= fDecPush;
            vPush.x += vSubPush.x;
            vPush.y += vSubPush.y;
            if (vPush.magnitude <= fMinPush) {
                worldPlayer.m_vPush = new Vector3(0, 0, 0);
                rBody.velocity = Vector2.zero;
            }
            else {
                worldPlayer.m_vPush = vPush;
            }
        }
    }

    //2초 마다 SP 회복
    protected void handleRecoverSp() {
        
        // Every 2 s, adds 10 SP (capped at max) while the player has a monster target, and
        // otherwise drains 5 (floored at 0). The timer runs either way, so gaining or losing a
        // target mid-period keeps the time already gathered.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        worldPlayer.m_fSpElapseTime += m_fElapseTime;
        if (worldPlayer.m_goTargetMonsterSpr != null) {
            if (worldPlayer.m_fSpElapseTime >= 2.0f) {
                worldPlayer.m_fSpElapseTime = 0;
                curTeamData.m_fSp += 10;
                curTeamData.m_fSp = Mathf.Min(curTeamData.m_fSp, curTeamData.m_fMaxSp);
            }
        }
        else {
            if (worldPlayer.m_fSpElapseTime >= 2.0f) {
                worldPlayer.m_fSpElapseTime = 0;
                curTeamData.m_fSp -= 5;
                curTeamData.m_fSp = Mathf.Max(0, curTeamData.m_fSp);
            }
        }
    }

    //3초 마다 RP 감소
    protected void handleRecoverRp() {
        
        // RP drops by 1 every 3 s. doNormalAttackDamage and doSkillAttackDamage add 2 and restart
        // this timer, so steady hitting stops the drain.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        worldPlayer.m_fRpElapseTime += m_fElapseTime;
        if (worldPlayer.m_fRpElapseTime >= 3.0f) {
            worldPlayer.m_fRpElapseTime = 0;
            curTeamData.m_fRp--;
            curTeamData.m_fRp = Mathf.Max(0, curTeamData.m_fRp);
        }
    }

    //TP 회복
    protected void handleRecoverTp() {
        // Adds 5 TP, capped at max, for every 128 units walked. The counter resets to 0 rather
        // than subtracting 128, so the overshoot on that frame is not carried forward.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        //움직인 거리가 플레이어 cell size 2배 이상 경우. soil_tile.png 이미지 64
        if (worldPlayer.m_fMoveDistance >= 128) {
            worldPlayer.m_fMoveDistance = 0;
            curTeamData.m_fTp += 5;
            curTeamData.m_fTp = Mathf.Min(curTeamData.m_fTp, curTeamData.m_fMaxTp);
        }


    }

    //MP 회복
    protected void handleRecoverMp() {
        // +2 MP per whole second, capped at max.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        worldPlayer.m_fMpElapseTime += m_fElapseTime;
        if (worldPlayer.m_fMpElapseTime >= 1.0f) {
            worldPlayer.m_fMpElapseTime = 0;
            curTeamData.m_fMp += 2;
            curTeamData.m_fMp = Mathf.Min(curTeamData.m_fMp, curTeamData.m_fMaxMp);
        }
    }

    //스킬 쿨타임
    protected void handleSkillCD() {
        // Counts the remaining cooldown down by the frame time, clamped at 0. chkSkillCD allows a
        // cast only at 0.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        if (curTeamData.m_fCDRemainTime > 0) {
            curTeamData.m_fCDRemainTime -= m_fElapseTime;
            curTeamData.m_fCDRemainTime = Mathf.Max(0, curTeamData.m_fCDRemainTime);
        }
    }

    //캐릭터 스킬없을때 멍 때리기
    protected void handlePlayerStand() {

        // When no skill is running, returns the sprite to stand if its animation ended, or if the
        // stick is up while it is walking. Daze or freeze also zeroes the body's velocity every
        // frame.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        if (curTeamData.m_skillState == TeamData.SkillState.None) {
            GameSprite gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();
            if (gameSprite.m_state == GameSprite.State.End) {
                changeAction(m_goPlayerSpr, "stand", 0);
            }
            else if (m_touchState == TouchState.Up && getAction(m_goPlayerSpr).Equals("walk")) {
                changeAction(m_goPlayerSpr, "stand", 0);
            }
        }

        if (worldPlayer.m_bDaze || worldPlayer.m_bFreeze) {
            Rigidbody2D rBody = m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rBody.velocity = Vector2.zero;
        }
    }

    //기본 타겟을 자동으로 지정
    protected void setAutoTarget() {
        // Finds the nearest monster and nearest fragile within half the view distance, plus the
        // room's box at any distance, then picks one target. The fragile wins only when strictly
        // nearer than both others, then the box under the same rule, else the monster; a missing
        // candidate counts as 99999. Example: monster 120, fragile 80, box 300 picks the fragile.
        // With the fragile also at 120, the tie falls through to the monster.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;

        //타겟 찾기
        float fPlayerToMonsterDis = 99999;
        float fPlayerToFragileDis = 99999;
        float fPlayerToBoxDis = 99999;

        Vector3 vDirect;
        GameObject goTargetMonsterSpr = getTargetMonsterSpr(curTeamData.m_fViewDis);
        if (goTargetMonsterSpr != null) {
            Vector3 vMonsterPos = goTargetMonsterSpr.GetComponent<Transform>().localPosition;
            vDirect = VectorMath.getInstance().minus(vMonsterPos, vPlayerPos);
            fPlayerToMonsterDis = VectorMath.getInstance().magnitude(vDirect);
        }
        GameObject goTargetFragileSpr = getTargetFragileSpr(curTeamData.m_fViewDis);
        if (goTargetFragileSpr != null) {
            Vector3 vFragilePos = goTargetFragileSpr.GetComponent<Transform>().localPosition;
            vDirect = VectorMath.getInstance().minus(vFragilePos, vPlayerPos);
            fPlayerToFragileDis = VectorMath.getInstance().magnitude(vDirect);
        }
        GameObject goTargetBoxSpr = worldPlayer.m_roomData.m_goBoxSpr;
        if (goTargetBoxSpr != null) {
            Vector3 vBoxPos = goTargetBoxSpr.GetComponent<Transform>().localPosition;
            vDirect = VectorMath.getInstance().minus(vBoxPos, vPlayerPos);
            fPlayerToBoxDis = VectorMath.getInstance().magnitude(vDirect);
        }

        //레어->몬스터->상자 순으로 타겟 선정
        if (fPlayerToFragileDis < fPlayerToBoxDis && fPlayerToFragileDis < fPlayerToMonsterDis) {
            if (goTargetFragileSpr != null) {
                if (goTargetFragileSpr != worldPlayer.m_goTargetFragileSpr) {
                    clearTargetFlag();
                    worldPlayer.m_goTargetMonsterSpr = null;
                    worldPlayer.m_goTargetBoxSpr = null;
                    worldPlayer.m_goTargetFragileSpr = goTargetFragileSpr;
                    setTargetFlag(goTargetFragileSpr);
                }
            }
            else {
                clearTargetFlag();
                worldPlayer.m_goTargetMonsterSpr = null;
                worldPlayer.m_goTargetBoxSpr = goTargetBoxSpr;
                worldPlayer.m_goTargetFragileSpr = null;
            }
        }
        else if (fPlayerToBoxDis < fPlayerToMonsterDis && fPlayerToBoxDis < fPlayerToFragileDis) {
            if (goTargetBoxSpr != null) {
                if (goTargetBoxSpr != worldPlayer.m_goTargetBoxSpr) {
                    clearTargetFlag();
                    worldPlayer.m_goTargetMonsterSpr = null;
                    worldPlayer.m_goTargetBoxSpr = goTargetBoxSpr;
                    worldPlayer.m_goTargetFragileSpr = null;
                    setTargetFlag(goTargetBoxSpr);
                }
            }
            else {
                clearTargetFlag();
                worldPlayer.m_goTargetMonsterSpr = null;
                worldPlayer.m_goTargetBoxSpr = goTargetBoxSpr;
                worldPlayer.m_goTargetFragileSpr = null;
            }
        }
        else if (goTargetMonsterSpr != null) {
            if (goTargetMonsterSpr != worldPlayer.m_goTargetMonsterSpr) {
                clearTargetFlag();
                worldPlayer.m_goTargetMonsterSpr = goTargetMonsterSpr;
                worldPlayer.m_goTargetBoxSpr = null;
                worldPlayer.m_goTargetFragileSpr = null;
                setTargetFlag(goTargetMonsterSpr);
            }
        }
        else {
            // No candidate: the flag is cleared and the box reference is kept, which may be null.
            clearTargetFlag();
            worldPlayer.m_goTargetMonsterSpr = null;
            worldPlayer.m_goTargetBoxSpr = goTargetBoxSpr;
            worldPlayer.m_goTargetFragileSpr = null;
        }

        if (worldPlayer.m_goTargetMonsterSpr != null) {
            WorldMonster worldMonsterSpr = worldPlayer.m_goTargetMonsterSpr.GetComponent<WorldMonster>();
            // The call happens at any distance. doNormalAttack checks attack range itself, and
            // only for ids other than 1 and 3.
            if (!worldPlayer.m_bDead && !worldPlayer.m_bDaze && !worldPlayer.m_bFear && !worldMonsterSpr.m_bDead) {
                doNormalAttack();
            }
        }
        else if (worldPlayer.m_goTargetFragileSpr != null) {
            if (isMonsterInView(m_goPlayerSpr, worldPlayer.m_goTargetFragileSpr, curTeamData.m_fAtkDis)) doFragileBreak();
        }
        else if (worldPlayer.m_goTargetBoxSpr != null) {
            if (isMonsterInView(m_goPlayerSpr, worldPlayer.m_goTargetBoxSpr, curTeamData.m_fAtkDis)) doBoxOpen();
        }

    }

    //레어 파괴
    protected void doFragileBreak() {
        // Gated by the attack interval 1 / attack speed. Each allowed hit plays break and removes
        // the fragile from the room list, so getTargetFragileSpr stops finding it. It also plays
        // or restarts the attack animation.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        float interval = 1.0f / curTeamData.m_fAtkSpd;
        RoomData roomData = worldPlayer.m_roomData;
        if (worldPlayer.m_fAttackElapseTime >= interval) {
            worldPlayer.m_fAttackElapseTime = 0;

            GameObject goTargetSpr = worldPlayer.m_goTargetFragileSpr;
            WorldItem worldItem = goTargetSpr.GetComponent<WorldItem>();
            GameSprite gameSprite = worldItem.m_goSpr.GetComponent<GameSprite>();
            gameSprite.changeAction("break");
            roomData.m_listFragile.Remove(goTargetSpr);

            if (curTeamData.m_skillState == TeamData.SkillState.None) {
                if (!getAction(m_goPlayerSpr).Equals("attack")) {
                    changeAction(m_goPlayerSpr, "attack", interval);
                }
                else {
                    // Already attacking: the current action is restarted rather than changed.
                    worldPlayer.m_goSpr.GetComponent<GameSprite>().initAction();
                    worldPlayer.m_goSpr.GetComponent<GameSprite>().play();
                }

            }
        }
    }

    //상자 열기
    protected void doBoxOpen() {
        // Same interval gate as doFragileBreak. Opening clears the room's box so it stops being a
        // target, and counts the open on the account data.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        float interval = 1.0f / curTeamData.m_fAtkSpd;
        RoomData roomData = worldPlayer.m_roomData;
        if (worldPlayer.m_fAttackElapseTime >= interval) {
            worldPlayer.m_fAttackElapseTime = 0;

            GameObject goTargetSpr = worldPlayer.m_goTargetBoxSpr;
            WorldItem worldItem = goTargetSpr.GetComponent<WorldItem>();
            GameSprite gameSprite = worldItem.m_goSpr.GetComponent<GameSprite>();
            gameSprite.changeAction("open");
            roomData.m_goBoxSpr = null;
            AccData.getInstance().m_iBoxOpen++;

            if (curTeamData.m_skillState == TeamData.SkillState.None) {
                if (!getAction(m_goPlayerSpr).Equals("attack")) {
                    changeAction(m_goPlayerSpr, "attack", interval);
                }
                else {
                    worldPlayer.m_goSpr.GetComponent<GameSprite>().initAction();
                    worldPlayer.m_goSpr.GetComponent<GameSprite>().play();
                }

            }
        }
    }

    //문 열기
    protected void clearWorldDoor(RoomData roomData) {
        // Opens every locked door of a room: its wall collider is destroyed so the player can
        // pass, and its sprite plays lock_out. m_bLock stays true, so handleWorldDoor, which skips
        // locked zones, never closes this zone again, and the WallBounds added in createDoor stay
        // in the room data.
        int iZoneIndex = 0;
        DoorZoneData doorData;
        int iZoneSize = roomData.m_listDoorZone.Count;
        for (iZoneIndex = 0; iZoneIndex < iZoneSize; iZoneIndex++) {
            doorData = roomData.m_listDoorZone[iZoneIndex];
            if (!doorData.m_bLock) continue;
            
            if (doorData.m_goColliderSpr != null) {
                Destroy(doorData.m_goColliderSpr);
                doorData.m_goColliderSpr = null;
            }
            if (doorData.m_goDoorSpr != null) doDoorOut(doorData.m_goDoorSpr);
        }
    }

    //문수리 제자리로
    protected void doDoorOut(GameObject goDoorSpr) {
        // Plays lock_out and destroys the door object from the sprite's end callback.
        WorldItem worldDoor = goDoorSpr.GetComponent<WorldItem>();
        GameSprite gameSprite = worldDoor.m_goSpr.GetComponent<GameSprite>();
        gameSprite.addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDoorSpr);
        });
        gameSprite.changeAction("lock_out");
        m_gameMain.playAudioFx("fx2");
    }

    //월드맵 문처리
    protected void handleWorldDoor() {
        // Closes doors behind the player: a zone is closed when it is unlocked, does not overlap
        // the player's one-cell box, and the player's room still has monsters. Example: cell 64
        // and the player at local (320, -256) give a box spanning x 288 to 352 and y 224 to 288 in
        // the y-down rect space.
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        Rect rcPlayerBounds = new Rect(vPlayerPos.x - (m_fCellSize / 2), -vPlayerPos.y - (m_fCellSize / 2), m_fCellSize, m_fCellSize);

        int iZoneIndex = 0;
        RoomData roomData = worldPlayer.m_roomData;
        DoorZoneData zoneData;
        int iZoneSize = roomData.m_listDoorZone.Count;
        for (iZoneIndex = 0; iZoneIndex < iZoneSize; iZoneIndex++) {

            zoneData = roomData.m_listDoorZone[iZoneIndex];
            if (zoneData.m_bLock) continue;
            if (zoneData.m_rcWorldBounds.Overlaps(rcPlayerBounds)) continue;
            if (roomData.m_iMonsterNum <= 0) continue;

            createDoor(roomData, zoneData); //문 생성
        }
    }

    //문 생성
    protected void createDoor(RoomData roomData, DoorZoneData zoneData) {

        //윈도우룸인경우 게이트처리
        if (zoneData.m_iDoorId > 0) {
            // Door ids above zero get a visible sprite at the zone cell: cell coordinates times
            // cell size, with y negated.
            XmlNode xmlDoor = XMLManager.getInstance().getElementById(m_xmlDoorRoot, zoneData.m_iDoorId.ToString());
            GameObject goDoorSpr = getDoorSpr(xmlDoor, zoneData.m_strDirect);
            goDoorSpr.GetComponent<Transform>().parent = m_goWorldScene.GetComponent<Transform>();
            // Depth z = -posY / cellSize. Example: posY 12 with cell 64 gives y -768 and z
            // -0.1875.
            goDoorSpr.GetComponent<Transform>().localPosition = new Vector3(zoneData.m_iPosX * m_fCellSize, -zoneData.m_iPosY * m_fCellSize, -zoneData.m_iPosY / m_fCellSize);
            goDoorSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
            zoneData.m_goDoorSpr = goDoorSpr;
        }

        // Every closed zone, with or without a sprite, gets WallBounds added to its room and a
        // matching solid collider, and is marked locked.
        WallBounds wallBounds = new WallBounds(zoneData.m_rcBounds, m_fCellSize);
        roomData.addWallBounds(wallBounds);
        zoneData.m_goColliderSpr = createWallCollider(wallBounds);
        zoneData.m_bLock = true;

        m_gameMain.playAudioFx("fx1");
    }

    //문
    protected GameObject getDoorSpr(XmlNode xmlDoor, string strDirect) {

        // "n" keeps the art as drawn, "h" mirrors it left to right, "v" mirrors it top to bottom.
        // Any other value leaves the scale as the prefab had it.
        string strTexName = xmlDoor.Attributes["tex_name"].Value;
        GameObject goDoorSpr = Object.Instantiate(m_goItemSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        WorldItem worldDoor = goDoorSpr.GetComponent<WorldItem>();
        GameSprite gameSpr = worldDoor.m_goSpr.AddComponent<GameSprite>();
        gameSpr.m_strAction = "lock_in";
        gameSpr.initSprite(xmlDoor, UpdateManager.getInstance().getSpriteAsset(strTexName));
        gameSpr.play();
        if (strDirect.Equals("n")) {
            worldDoor.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        }
        else if (strDirect.Equals("h")) {
            worldDoor.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1, 1, 1);
        }
        else if (strDirect.Equals("v")) {
            worldDoor.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1, -1, 1);
        }

        return goDoorSpr;
    }

    //스토리 처리
    protected void handleWorldStory() {

        // Shows each story zone once, the first time the player's one-cell box overlaps it,
        // searching only rooms that overlap the box. The stick is reset and the battle paused, and
        // the showStory callback unpauses. While paused, doTouchCallback ignores touches.
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        Rect rcPlayerBounds = new Rect(vPlayerPos.x - (m_fCellSize / 2), -vPlayerPos.y - (m_fCellSize / 2), m_fCellSize, m_fCellSize);

        List<RoomData> listRoom = getRoomCollision(rcPlayerBounds); //캐릭터 주변의 방정보 가져오기

        int iZoneIndex = 0;
        int iRoomIndex = 0;
        int iRoomSize = 0;
        StoryZoneData zoneData;
        RoomData roomData;

        int iRoomZoneSize = listRoom.Count;
        for (iRoomIndex = 0; iRoomIndex < iRoomZoneSize; iRoomIndex++) {

            roomData = listRoom[iRoomIndex];
            iRoomSize = roomData.m_listStoryZone.Count;
            for (iZoneIndex = 0; iZoneIndex < iRoomSize; iZoneIndex++) {
                zoneData = roomData.m_listStoryZone[iZoneIndex];

                if (zoneData.m_bShow) continue;
                if (!zoneData.m_rcWorldBounds.Overlaps(rcPlayerBounds)) continue;
                zoneData.m_bShow = true;

                resetStick();
                m_gameBattle.m_bPause = true;
                m_gameBattle.showStory(zoneData.m_iStoryId, delegate(GameObject gameObject) {
                    m_gameBattle.m_bPause = false;
                });
            }
        }
    }

    //주변 대사에 충돌 처리하기, 대사 안에 charc_code 캐릭 있어야만 표시
    protected void handleWorldQuote() {
        // Spawns a quote on the floor layer once per zone, at the zone cell relative to its room,
        // offset by half a cell. Example: room (10, 5), zone (2, 3) and cell 64 place it at (736,
        // -480).
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        Rect rcPlayerBounds = new Rect(vPlayerPos.x - (m_fCellSize / 2), -vPlayerPos.y - (m_fCellSize / 2), m_fCellSize, m_fCellSize);

        List<RoomData> listRoom = getRoomCollision(rcPlayerBounds); //캐릭터 주변의 방정보 가져오기

        int iZoneIndex = 0;
        int iRoomIndex = 0;
        int iRoomSize = 0;
        QuoteZoneData quoteZone;
        RoomData roomData;
        GameObject goQuoteSpr;

        int iRoomZoneSize = listRoom.Count;
        for (iRoomIndex = 0; iRoomIndex < iRoomZoneSize; iRoomIndex++) {
            roomData = listRoom[iRoomIndex];
            iRoomSize = roomData.m_listQuoteZone.Count;
            for (iZoneIndex = 0; iZoneIndex < iRoomSize; iZoneIndex++) {
                quoteZone = roomData.m_listQuoteZone[iZoneIndex];

                if (quoteZone.m_bShow) continue;
                if (!quoteZone.m_rcWorldBounds.Overlaps(rcPlayerBounds)) continue;
                quoteZone.m_bShow = true;

                goQuoteSpr = Object.Instantiate(m_goQuoteSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                goQuoteSpr.GetComponent<Transform>().parent = m_goFloorScene.GetComponent<Transform>();
                goQuoteSpr.GetComponent<Transform>().localPosition = new Vector3((roomData.m_iRoomX + quoteZone.m_iPosX - 0.5f) * m_fCellSize, -(roomData.m_iRoomY + quoteZone.m_iPosY - 0.5f) * m_fCellSize, -10);
                goQuoteSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

                goQuoteSpr.GetComponentInChildren<TextMesh>().text = quoteZone.m_strMsg;
            }
        }
    }

    //이펙트 처리
    protected void handleWorldEffect() {

        // Moves each effect sprite to its collider, then runs the handler for its effect type. A
        // handler returns false after removing its effect from m_listEffect, so the index steps
        // back. Flash adds nothing to the list, and a type with no branch here just stays in the
        // list.
        int iEffectIndex = 0;

        WorldEffect worldEffect;
        SkillData skillData;
        GameObject goEffectSpr;

        for (iEffectIndex = 0; iEffectIndex < m_listEffect.Count; iEffectIndex++) {
            goEffectSpr = m_listEffect[iEffectIndex];
            worldEffect = goEffectSpr.GetComponent<WorldEffect>();
            skillData = worldEffect.m_skillData;
            updateEffectPos(goEffectSpr);
            if (skillData.m_effectType == SkillData.EffectType.LineShot || skillData.m_effectType == SkillData.EffectType.ArcShot) {
                //체이스 타입 스킬처리
                if (!doSkillChaseShot(goEffectSpr)) iEffectIndex--;
            }
            else if (skillData.m_effectType == SkillData.EffectType.Firework) {
                //폭죽
                if (!doSkillChaseFirework(goEffectSpr)) iEffectIndex--;
            }
            else if (skillData.m_effectType == SkillData.EffectType.Dash) {
                //대쉬 돌진기
                if (!doSkillChaseDash(goEffectSpr)) iEffectIndex--;
            }
            else if (skillData.m_effectType == SkillData.EffectType.Jump) {
                //점프기
                if (!doSkillChaseJump(goEffectSpr)) iEffectIndex--;
            }
            else if (skillData.m_effectType == SkillData.EffectType.Circle) {
                //서클
                if (!doSkillChaseCircle(goEffectSpr)) iEffectIndex--;
            }
            else if (skillData.m_effectType == SkillData.EffectType.Arc) {
                //부채꼴처럼 필드잡기
                if (!doSkillChaseArc(goEffectSpr)) iEffectIndex--;
            }
            else if (skillData.m_effectType == SkillData.EffectType.Trap) {
                //범위에 몬스터가 들어오면 발동
                if (!doSkillChaseTrap(goEffectSpr)) iEffectIndex--;
            }
        }
    }

    /// <summary>
    /// Same collider-to-sprite copy as updateBulletPos, keeping the effect's own z.
    /// </summary>
    protected void updateEffectPos(GameObject goEffectSpr) {
        GameObject goColliderSpr = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 vWorldPosition = goColliderSpr.GetComponent<Transform>().localPosition;
        Vector3 vLayerPosition = goEffectSpr.GetComponent<Transform>().localPosition;
        goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(vWorldPosition.x, vWorldPosition.y, vLayerPosition.z);
    }

    //점프
    protected bool doSkillChaseJump(GameObject goEffectSpr) {

        // Moves the effect and its owner's body together at speed / fps per frame along the
        // release rotation. When the distance is used up or a wall is hit, every monster within
        // half the attack size of the effect is hit once, the owner returns to SkillState None and
        // stops, and the effect is destroyed. initJumpEffect sets speed to distance / duration, so
        // the jump lasts about the skill duration.
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

        float fMoveSpd = worldEffect.m_fSpeed / m_fFps;
        Vector3 vDirect = new Vector3(0, -1, 0);
        Vector3 vUnitDirect = VectorMath.getInstance().rotate(vDirect, worldEffect.m_fRotate);
        vUnitDirect.Normalize();

        Rigidbody2D rBody = null;

        GameObject goEffectCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = goEffectCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fMoveSpd;
        //거리가 총알 거리보다 멀어지면 없애기
        if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {

            //몬스터 데미지 처리
            int iMonsterIndex = 0;
            GameObject goMonsterSpr;
            for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
                goMonsterSpr = m_listMonster[iMonsterIndex];
                if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis)) {
                    // A kill removes the monster from m_listMonster, so the index steps back.
                    if (!doSkillHit(worldEffect.m_skillData, goMonsterSpr)) iMonsterIndex--;
                }
            }

            WorldPlayer worldPlayer = worldEffect.m_goOwner.GetComponent<WorldPlayer>();
            TeamData curTeamData = worldPlayer.m_baseTeamData.m_curData;
            curTeamData.m_skillState = TeamData.SkillState.None;
            rBody = worldEffect.m_goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rBody.velocity = Vector2.zero;

            m_listEffect.Remove(goEffectSpr);

            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            return false;
        }

        rBody = goEffectCollider.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vUnitDirect.x * fMoveSpd * m_fRBodySpd, -vUnitDirect.y * fMoveSpd * m_fRBodySpd);

        rBody = worldEffect.m_goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vUnitDirect.x * fMoveSpd * m_fRBodySpd, -vUnitDirect.y * fMoveSpd * m_fRBodySpd);

        return true;
    }

    //대쉬기
    protected bool doSkillChaseDash(GameObject goEffectSpr) {

        // Moves like the jump, but hits the monsters under the effect on every frame it moves, so
        // one monster can be hit many times. At the end it only releases the owner, whom
        // doSkillRelease leaves in Release for this type.
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

        float fMoveSpd = worldEffect.m_fSpeed / m_fFps;
        Vector3 vDirect = new Vector3(0, -1, 0);
        Vector3 vUnitDirect = VectorMath.getInstance().rotate(vDirect, worldEffect.m_fRotate);
        vUnitDirect.Normalize();

        Rigidbody2D rBody = null;

        GameObject goEffectCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = goEffectCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fMoveSpd;
        //거리가 총알 거리보다 멀어지면 없애기
        if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            WorldPlayer worldPlayer = worldEffect.m_goOwner.GetComponent<WorldPlayer>();
            TeamData curTeamData = worldPlayer.m_baseTeamData.m_curData;
            curTeamData.m_skillState = TeamData.SkillState.None;
            rBody = worldEffect.m_goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rBody.velocity = Vector2.zero;
            return false;
        }

        rBody = goEffectCollider.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vUnitDirect.x * fMoveSpd * m_fRBodySpd, -vUnitDirect.y * fMoveSpd * m_fRBodySpd);

        rBody = worldEffect.m_goOwner.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vUnitDirect.x * fMoveSpd * m_fRBodySpd, -vUnitDirect.y * fMoveSpd * m_fRBodySpd);

        //몬스터 데미지 처리
        int iMonsterIndex = 0;
        GameObject goMonsterSpr;
        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis)) {
                if (!doSkillHit(worldEffect.m_skillData, goMonsterSpr)) iMonsterIndex--;
            }
        }

        return true;
    }

    //부채꼴처럼 필드잡기
    protected bool doSkillChaseArc(GameObject goEffectSpr) {

        // Stays in place, hits every monster inside the arc each time its period timer passes the
        // period, and is destroyed after its duration. The timer starts at 1.0 in
        // initReleaseEffect, so a period of 1 or less hits on the first frame.
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_fElapseTime += m_fElapseTime;
        worldEffect.m_fTotalTime += m_fElapseTime;

        GameObject goEffectCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        if (worldEffect.m_fTotalTime >= worldEffect.m_fDuration) {
            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            return false;
        }
        if (worldEffect.m_fElapseTime >= worldEffect.m_fPeriod) {
            worldEffect.m_fElapseTime = 0;
            int iMonsterIndex = 0;
            GameObject goMonsterSpr;
            for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
                goMonsterSpr = m_listMonster[iMonsterIndex];
                if (isMonsterInArcView(goEffectSpr, goMonsterSpr, worldEffect.m_fRotate, worldEffect.m_fAtkDis, worldEffect.m_fAngle)) {
                    if (!doSkillHit(worldEffect.m_skillData, goMonsterSpr)) iMonsterIndex--;
                }
            }
        }

        return true;
    }

    //트랩기 처리
    protected bool doSkillChaseTrap(GameObject goEffectSpr) {

        // Counts its lifetime with Time.deltaTime rather than the stored frame time. The first
        // monster within half the attack size triggers it. Every monster within half the radius is
        // then hit, the trap is destroyed, and the skill's trap visual plays at its spot.
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_fTotalTime += Time.deltaTime;

        GameObject goEffectCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        if (worldEffect.m_fTotalTime >= worldEffect.m_fDuration) {
            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            return false;
        }

        //몬스터가 시야안에 있는지 체크
        int iMonsterIndex;
        bool bCheck = false;
        GameObject goMonsterSpr;

        //기존 m_gameMap.m_listMonster -> m_monsterMap.m_listCurMonster 변경
        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis)) {
                bCheck = true;
                break;
            }
        }

        if (bCheck) {

            //몬스터 데미지 처리
            //기존 m_gameMap.m_listMonster -> m_monsterMap.m_listCurMonster 변경
            for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
                goMonsterSpr = m_listMonster[iMonsterIndex];
                if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fRadius)) {
                    if (!doSkillHit(worldEffect.m_skillData, goMonsterSpr)) iMonsterIndex--;
                }
            }

            //기존이펙트 삭제하기
            Vector3 vAnchor = goEffectSpr.GetComponent<Transform>().localPosition;

            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            // Played with end-destroy on, so this visual cleans itself up and never joins
            // m_listEffect.
            getSkillEffect(worldEffect.m_skillData.m_iEffectId, m_goEffectScene, "trap", new Vector3(vAnchor.x, vAnchor.y, 0), true, worldEffect.m_skillData.m_bRaid); //이펙트 처리
            return false;
        }
        return true;
    }

    //서클기 처리
    protected bool doSkillChaseCircle(GameObject goEffectSpr) {

        // Same periodic hitting as the arc, but in a full circle of half the attack size. Example:
        // period 0.5 and duration 3 hit on the first frame and then about every half second,
        // around six times in all.
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_fElapseTime += m_fElapseTime;
        worldEffect.m_fTotalTime += m_fElapseTime;

        GameObject goEffectCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        if (worldEffect.m_fTotalTime >= worldEffect.m_fDuration) {
            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            return false;
        }

        if (worldEffect.m_fElapseTime >= worldEffect.m_fPeriod) {
            worldEffect.m_fElapseTime = 0;
            int iMonsterIndex = 0;
            GameObject goMonsterSpr;
            for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
                goMonsterSpr = m_listMonster[iMonsterIndex];
                if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis)) {
                    if (!doSkillHit(worldEffect.m_skillData, goMonsterSpr)) iMonsterIndex--;
                }
            }
        }
        return true;
    }

    //폭죽 처리
    protected bool doSkillChaseFirework(GameObject goEffectSpr) {

        // Flies like a shot. The first monster within half the attack size makes it burst: every
        // monster within half the radius is hit, the trap visual plays, and the projectile is
        // destroyed. Running out of distance or hitting a wall destroys it without a burst.
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

        float fMoveSpd = worldEffect.m_fSpeed / m_fFps;
        Vector3 vDirect = new Vector3(0, -1, 0);
        Vector3 vUnitDirect = VectorMath.getInstance().rotate(vDirect, worldEffect.m_fRotate);
        vUnitDirect.Normalize();

        Rigidbody2D rBody = null;

        GameObject goEffectCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = goEffectCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fMoveSpd;
        //거리가 총알 거리보다 멀어지면 없애기
        if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            return false;
        }

        rBody = goEffectCollider.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vUnitDirect.x * fMoveSpd * m_fRBodySpd, -vUnitDirect.y * fMoveSpd * m_fRBodySpd);


        //몬스터가 시야안에 있는지 체크
        int iMonsterIndex;
        bool bCheck = false;
        GameObject goMonsterSpr;

        //기존 m_gameMap.m_listMonster -> m_monsterMap.m_listCurMonster 변경
        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis)) {
                bCheck = true;
                break;
            }
        }

        if (bCheck) {
            //몬스터 데미지 처리
            //기존 m_gameMap.m_listMonster -> m_monsterMap.m_listCurMonster 변경
            for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
                goMonsterSpr = m_listMonster[iMonsterIndex];
                if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fRadius)) {
                    if (!doSkillHit(worldEffect.m_skillData, goMonsterSpr)) iMonsterIndex--;
                }
            }

            //기존이펙트 삭제하기
            Vector3 vAnchor = goEffectSpr.GetComponent<Transform>().localPosition;
            getSkillEffect(worldEffect.m_skillData.m_iEffectId, m_goEffectScene, "trap", new Vector3(vAnchor.x, vAnchor.y, 0), true, worldEffect.m_skillData.m_bRaid); //이펙트 처리

            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            return false;
        }
        return true;
    }

    //일직선,부채꼴
    protected bool doSkillChaseShot(GameObject goEffectSpr) {

        // Used for LineShot and ArcShot. Flies until out of distance or into a wall. On the first
        // monster within half the attack size, the effect is destroyed and that single monster is
        // hit.
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

        float fMoveSpd = worldEffect.m_fSpeed / m_fFps;
        Vector3 vDirect = new Vector3(0, -1, 0);
        Vector3 vUnitDirect = VectorMath.getInstance().rotate(vDirect, worldEffect.m_fRotate);
        vUnitDirect.Normalize();

        Rigidbody2D rBody = null;

        GameObject goEffectCollider = goEffectSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        WorldColliderHit worldColliderHit = goEffectCollider.GetComponent<WorldColliderHit>();
        worldEffect.m_fDistance += fMoveSpd;
        //거리가 총알 거리보다 멀어지면 없애기
        if (worldEffect.m_fDistance >= worldEffect.m_fTotalDis || worldColliderHit.m_bHitWall) {
            m_listEffect.Remove(goEffectSpr);
            Destroy(goEffectSpr);
            Destroy(goEffectCollider);
            return false;
        }

        rBody = goEffectCollider.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vUnitDirect.x * fMoveSpd * m_fRBodySpd, -vUnitDirect.y * fMoveSpd * m_fRBodySpd);

        int iMonsterIndex = 0;
        GameObject goMonsterSpr;

        //몬스터에 닿았을 경우
        //기존 m_gameMap.m_listMonster -> m_monsterMap.m_listCurMonster 변경
        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            if (isMonsterInView(goEffectSpr, goMonsterSpr, worldEffect.m_fAtkDis)) {
                m_listEffect.Remove(goEffectSpr);
                Destroy(goEffectSpr);
                Destroy(goEffectCollider);

                if (!doSkillHit(worldEffect.m_skillData, goMonsterSpr)) iMonsterIndex--;
                return false;
            }
        }
        return true;
    }

    //시야에 몬스터가 있는지 체크
    protected bool isMonsterInArcView(GameObject goPlayerSpr, GameObject goMonsterSpr, float fRotate, float fViewDis, float fAngle) {
        // Rotates the y-down offset to the monster by -fRotate so the effect's facing becomes (0,
        // -1), normalises it, then tests the side. Under 180 it needs y < 0 and |x| <
        // |y|·sin(fAngle/2). At exactly 180 it needs only y < 0. Above 180, y > 0 passes, or y < 0
        // with |x| > |y|·sin((360 - fAngle)/2). Example at 90: (0.5, -0.866) passes, since 0.5 <
        // 0.612.
        Vector3 vTarget1 = goPlayerSpr.GetComponent<Transform>().position;
        vTarget1 = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vTarget1);

        Vector3 vTarget2 = goMonsterSpr.GetComponent<Transform>().position;
        vTarget2 = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vTarget2);

        Vector3 vDeltaPos = VectorMath.getInstance().minus(new Vector3(vTarget2.x, -vTarget2.y, 0), new Vector3(vTarget1.x, -vTarget1.y, 0));
        Vector3 vRotate = VectorMath.getInstance().normalize(VectorMath.getInstance().rotate(vDeltaPos, -fRotate));
        bool bIsAngle = false;
        if (fAngle < 180) {
            float fHalfAngle = fAngle / 2;
            bIsAngle = (vRotate.y < 0) && (Mathf.Abs(vRotate.x) < Mathf.Abs(vRotate.y) * Mathf.Sin(fHalfAngle * m_fDegToRad));
        }
        else if (fAngle == 180) {
            bIsAngle = (vRotate.y < 0);
        }
        else if (fAngle > 180) {
            float fHalfAngle = (360 - fAngle) / 2;
            bIsAngle = (vRotate.y > 0) || (vRotate.y < 0) && (Mathf.Abs(vRotate.x) > Mathf.Abs(vRotate.y) * Mathf.Sin(fHalfAngle * m_fDegToRad));
        }
        Vector3 vDirect = VectorMath.getInstance().minus(vTarget2, vTarget1);
        float fDistance = VectorMath.getInstance().magnitude(vDirect);

        return bIsAngle && fDistance <= fViewDis / 2;
    }

    //몬스터가 시야에 있는지 확인
    protected bool isMonsterInView(GameObject goPlayerSpr, GameObject goMonsterSpr, float fViewDis) {

        // Sizes are diameters: the test is distance ≤ fViewDis / 2, measured in m_goWorldScene
        // space, so an attack size of 100 reaches 50 units. Both positions go through world space,
        // so it works for objects under different parents.
        Vector3 vTarget1 = goPlayerSpr.GetComponent<Transform>().position;
        vTarget1 = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vTarget1);

        Vector3 vTarget2 = goMonsterSpr.GetComponent<Transform>().position;
        vTarget2 = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vTarget2);

        Vector3 vDirect = VectorMath.getInstance().minus(new Vector3(vTarget2.x, -vTarget2.y, 0), new Vector3(vTarget1.x, -vTarget1.y, 0));
        float fDistance = VectorMath.getInstance().magnitude(vDirect);

        return fDistance <= fViewDis / 2;
    }

    //타겟 레어 찾기
    protected GameObject getTargetFragileSpr(float fViewDis) {
        // The nearest fragile of the player's current room within half fViewDis. Because the
        // comparison is ≤, the later of two equally near entries wins. Returns null when none is
        // in range.
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();

        RoomData roomData = worldPlayer.m_roomData;
        int iProcessed = 0;
        Vector3 vTargetPos, vDirect;
        float fDistance = 0;
        float fFindDistance = 99999;
        GameObject goTargetSpr = null;

        GameObject goFragileSpr;
        for (iProcessed = 0; iProcessed < roomData.m_listFragile.Count; iProcessed++) {

            goFragileSpr = roomData.m_listFragile[iProcessed];
            vTargetPos = goFragileSpr.GetComponent<Transform>().localPosition;
            vDirect = VectorMath.getInstance().minus(vTargetPos, vPlayerPos);
            fDistance = VectorMath.getInstance().magnitude(vDirect);

            if (fDistance <= fViewDis / 2) {
                if (fDistance <= fFindDistance) {
                    fFindDistance = fDistance;
                    goTargetSpr = goFragileSpr;
                }

            }
        }

        return goTargetSpr;
    }

    //타겟 몬스터 찾기
    protected GameObject getTargetMonsterSpr(float fViewDis) {
        // Same nearest-within-half rule over m_listMonster, comparing local positions directly.
        // Returns null when no monster is in range.
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;

        int iMonsterIndex = 0;
        GameObject goMonsterSpr;
        Vector3 vTargetPos, vDirect;
        float fDistance = 0;
        float fFindDistance = 99999;
        GameObject goTargetMonsterSpr = null;

        for (iMonsterIndex = 0; iMonsterIndex < m_listMonster.Count; iMonsterIndex++) {
            goMonsterSpr = m_listMonster[iMonsterIndex];
            vTargetPos = goMonsterSpr.GetComponent<Transform>().localPosition;
            vDirect = VectorMath.getInstance().minus(vTargetPos, vPlayerPos);
            fDistance = VectorMath.getInstance().magnitude(vDirect);

            if (fDistance <= fViewDis / 2) {
                if (fDistance <= fFindDistance) {
                    fFindDistance = fDistance;
                    goTargetMonsterSpr = goMonsterSpr;
                }

            }
        }

        return goTargetMonsterSpr;
    }

    /// <summary>
    /// Every room whose world bounds overlap rcBounds, in m_listRoom order. A box lying across a
    /// wall between two rooms returns both.
    /// </summary>
    protected List<RoomData> getRoomCollision(Rect rcBounds) {
        List<RoomData> listRoom = new List<RoomData>();
        int iRoomIndex;
        RoomData roomData;
        int iRoomSize = m_listRoom.Count;
        for (iRoomIndex = 0; iRoomIndex < iRoomSize; iRoomIndex++) {
            roomData = m_listRoom[iRoomIndex];
            if (!rcBounds.Overlaps(roomData.m_rcWorldBounds)) continue;
            listRoom.Add(roomData);
        }
        return listRoom;
    }

    //터치처리
    protected void doTouchCallback(GameObject sender, TouchEvent evt) {
        // Handles only the first touch, and nothing while paused. Down stores the position and
        // time, and arms walking only on the joystick. Move stores positions while armed. Up
        // counts as a tap when the Manhattan distance is under 50 and it comes within 1 s of Down,
        // and always resets the stick. Example: Down at (100, 100), Up at (120, 110) after 0.3 s
        // gives 30, so it is a tap.
        if (m_gameBattle.m_bPause || evt.TouchIndex > 0) return;

        m_bTouchMove = false;
        if (evt.Type == TouchEvent.EventType.Down) {
            m_vDown = evt.LocalPos;
            m_fDownTime = Time.time;

            if (evt.Target == m_goJoystick) {
                m_touchState = TouchState.Down;
            }
        }
        else if (evt.Type == TouchEvent.EventType.Move) {

            if (m_touchState == TouchState.Down) {
                m_vTouchPos = evt.Pos;
                m_vTouchLocalPos = evt.LocalPos;
                m_bTouchMove = true;
            }
        }
        else if (evt.Type == TouchEvent.EventType.Up) {

            float fDistance = Mathf.Abs(m_vDown.x - evt.LocalPos.x) + Mathf.Abs(m_vDown.y - evt.LocalPos.y);
            float fElapseTime = Time.time - m_fDownTime;
            if (fDistance < 50.0f && fElapseTime < 1.0f) {
                m_vTouchPos = evt.Pos;
                m_vTouchLocalPos = evt.LocalPos;
                m_bSkillClick = true;
            }
            resetStick();
        }
    }

    //스킬CD 체크
    protected bool chkSkillCD() {

        // Ready only when the remaining cooldown has reached exactly 0, which handleSkillCD clamps
        // to.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        return curTeamData.m_fCDRemainTime <= 0;
    }

    /// <summary>
    /// False when no active skill is equipped or a skill is already running. m_bNoConsume passes
    /// without checking cost. Otherwise the account character id picks the resource (1 SP, 2 TP, 3
    /// MP, 4 RP), and any other id returns false.
    /// </summary>
    protected bool chkSkillNeed() {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;

        TeamData curTeamData = baseTeamData.m_curData;
        if (curTeamData.m_activeData == null || curTeamData.m_activeData.m_itemData == null || curTeamData.m_skillState != TeamData.SkillState.None) return false;
        SkillData activeSkill = (SkillData)curTeamData.m_activeData.m_itemData;

        if (worldPlayer.m_bNoConsume) return true;
        if (AccData.getInstance().m_iCharId == 1)
            return curTeamData.m_fSp >= activeSkill.m_fSp;
        else if (AccData.getInstance().m_iCharId == 2)
            return curTeamData.m_fTp >= activeSkill.m_fTp;
        else if (AccData.getInstance().m_iCharId == 3)
            return curTeamData.m_fMp >= activeSkill.m_fMp;
        else if (AccData.getInstance().m_iCharId == 4)
            return curTeamData.m_fRp >= activeSkill.m_fRp;

        return false;
    }

    /// <summary>
    /// Deducts the cost from the resource picked by the account character id, adds MP spent to
    /// m_fMpUse, then clamps all four resources at 0.
    /// </summary>
    protected void doSkillNeed() {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        SkillData activeSkill = (SkillData)curTeamData.m_activeData.m_itemData;
        if (worldPlayer.m_bNoConsume) return;
        if (AccData.getInstance().m_iCharId == 1) curTeamData.m_fSp -= activeSkill.m_fSp;
        else if (AccData.getInstance().m_iCharId == 2) curTeamData.m_fTp -= activeSkill.m_fTp;
        else if (AccData.getInstance().m_iCharId == 3) {
            curTeamData.m_fMp -= activeSkill.m_fMp;
            worldPlayer.m_fMpUse += activeSkill.m_fMp;
        }
        else if (AccData.getInstance().m_iCharId == 4) curTeamData.m_fRp -= activeSkill.m_fRp;

        curTeamData.m_fMp = Mathf.Max(0, curTeamData.m_fMp);
        curTeamData.m_fSp = Mathf.Max(0, curTeamData.m_fSp);
        curTeamData.m_fTp = Mathf.Max(0, curTeamData.m_fTp);
        curTeamData.m_fRp = Mathf.Max(0, curTeamData.m_fRp);
    }

    //스틱 초기화 작업 done use
    protected void resetStick() {

        // Releases the joystick: state Up, knob back to its centre, walking switched to stand when
        // no skill runs, and the body stopped.
        m_bTouchMove = false;
        m_touchState = TouchState.Up;
        m_goStick.GetComponent<Transform>().localPosition = new Vector3(0, 0, -1);

        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        if (curTeamData.m_skillState == TeamData.SkillState.None && getAction(m_goPlayerSpr).Equals("walk")) {
            changeAction(m_goPlayerSpr, "stand", 0.0f);
        }

        GameObject goCollSpr = m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Rigidbody2D rBody = goCollSpr.GetComponent<Rigidbody2D>();
        rBody.velocity = Vector2.zero;
    }

    //캐릭터 이동처리
    protected void doPlayerWalk() {

        // Drives the body along the normalised drag vector from the Down point to the latest
        // touch, so speed does not depend on drag length. The player faces that way unless casting
        // or attacking. The knob follows the touch but is clamped to radius 50: a touch at (60,
        // 80) from the base clamps to (30, 40).
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        if (worldPlayer.m_bDead || worldPlayer.m_bDaze || worldPlayer.m_bFreeze) return;

        Vector3 vTouchPos = new Vector3(m_vTouchPos.x, m_vTouchPos.y, m_vTouchPos.z);
        Vector3 vTouchLocalPos = new Vector3(m_vTouchLocalPos.x, m_vTouchLocalPos.y, m_vTouchLocalPos.z);
        TeamData baseTeamData = worldPlayer.m_baseTeamData;

        TeamData curTeamData = baseTeamData.m_curData;
        float fMoveSpd = curTeamData.m_fSpd / m_fFps;

        //이동처리
        Vector3 vDirect = new Vector3(0, 1, 0);
        // Example: Down at (0, 0) and touch at (3, 4) give the direction (0.6, 0.8). At speed 120
        // and 60 fps the velocity is (54, 72).
        Vector3 vDeltaPos = new Vector3(vTouchLocalPos.x - m_vDown.x, vTouchLocalPos.y - m_vDown.y, 0);
        vDeltaPos.Normalize();

        GameObject goColliderSpr = m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Rigidbody2D rBody = goColliderSpr.GetComponent<Rigidbody2D>();
        rBody.velocity = new Vector2(vDeltaPos.x * fMoveSpd * m_fRBodySpd, vDeltaPos.y * fMoveSpd * m_fRBodySpd);

        worldPlayer.m_vDirect = vDeltaPos;

        // Angle against (0, 1), made negative for leftward drags, matching the ranges
        // setPlayerRotate splits on.
        float angle = VectorMath.getInstance().angle(vDirect, vDeltaPos);
        if (vDeltaPos.x < 0) angle = -angle;

        if (curTeamData.m_skillState == TeamData.SkillState.None && !getAction(m_goPlayerSpr).Equals("attack")) {
            setPlayerRotate(m_goPlayerSpr, angle);
            changeAction(m_goPlayerSpr, "walk", 0.0f);
        }

        Vector3 vStickPos = m_goStick.GetComponent<Transform>().localPosition;
        Vector3 vStickTouchPos = m_goJoystick.GetComponent<Transform>().InverseTransformPoint(vTouchPos);

        vStickPos.x = vStickTouchPos.x;
        vStickPos.y = vStickTouchPos.y;
        float fRadiusSize = 100;
        float fStickSize = VectorMath.getInstance().magnitude(new Vector3(vStickPos.x, -vStickPos.y, 0));
        if (fStickSize > fRadiusSize / 2) {
            Vector3 vStickDir = VectorMath.getInstance().normalize(new Vector3(vStickPos.x, -vStickPos.y, 0));
            vStickPos.x = vStickDir.x * (fRadiusSize / 2);
            vStickPos.y = -vStickDir.y * (fRadiusSize / 2);
        }
        m_goStick.GetComponent<Transform>().localPosition = vStickPos;

        // The per-frame distance feeds handleRecoverTp's 128-unit counter.
        worldPlayer.m_fMoveDistance += fMoveSpd;
    }

    //타겟 깃발 생성
    protected void setTargetFlag(GameObject goTargetSpr) {

        // Parents the flag to the target, 160 units above it, so it moves with the target. Only
        // one flag is tracked, so the callers clear the old one first.
        GameObject goFlagSpr = Object.Instantiate(m_goTargetFlagPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goFlagSpr.GetComponent<Transform>().parent = goTargetSpr.GetComponent<Transform>();
        goFlagSpr.GetComponent<Transform>().localPosition = new Vector3(0, 160, -10);
        goFlagSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        m_goTargetFlag = goFlagSpr;
        
    }

    /// <summary>
    /// Unity's overloaded == treats a destroyed object as null, so a flag destroyed together with
    /// its target's hierarchy is skipped here.
    /// </summary>
    protected void clearTargetFlag() {
        
        if (m_goTargetFlag != null) {
            Destroy(m_goTargetFlag);
            m_goTargetFlag = null;
        }
    }

    //공격 이펙트 처리
    protected void doNormalAttack() {
        // Ids 1 and 3 shoot: each time the attack timer passes 1 / attack speed, a bullet is fired
        // at the target whatever the distance. Other ids strike in melee only when the target is
        // within half the attack distance, and deal damage at once. In both cases the animation
        // and a synced RaidAttackData are produced only when no skill is running.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldRaidPlayer worldRaidPlayer = m_goPlayerSpr.GetComponent<WorldRaidPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        if (AccData.getInstance().m_iCharId == 1 || AccData.getInstance().m_iCharId == 3) { //불, 윈드
            // Example: attack speed 1.25 gives an interval of 0.8 s, counted by
            // m_fAttackElapseTime, which doProcess advances each frame.
            float interval = 1.0f / curTeamData.m_fAtkSpd;
            if (worldPlayer.m_fAttackElapseTime >= interval) {
                worldPlayer.m_fAttackElapseTime = 0;

                if (curTeamData.m_skillState == TeamData.SkillState.None) {
                    Vector3 vTargetDeltaPos = getTargetDeltaPos(m_goPlayerSpr);

                    float angle = getAngle(vTargetDeltaPos);
                    setPlayerRotate(m_goPlayerSpr, angle);
                    changeAction(m_goPlayerSpr, "attack", interval);
                    
                    RaidAttackData raidAttackData = new RaidAttackData();
                    raidAttackData.m_bSkill = false;
                    raidAttackData.m_vDirect = new Vector3(vTargetDeltaPos.x, vTargetDeltaPos.y, vTargetDeltaPos.z);
                    worldRaidPlayer.m_listAttackData.Add(raidAttackData);
                }

                int iBulletId = AccData.getInstance().m_iCharId == 1 ? 3 : 5; //불: 화염구 3, 윈드; 번개 5
                createBullet(iBulletId);
                if(AccData.getInstance().m_iCharId == 1) m_gameMain.playAudioFx("fx3");
                else if(AccData.getInstance().m_iCharId == 2 || AccData.getInstance().m_iCharId == 4) m_gameMain.playAudioFx("fx4");
                else if(AccData.getInstance().m_iCharId == 3) m_gameMain.playAudioFx("fx5");
            }
        }
        else { //물공격
            if (isMonsterInView(m_goPlayerSpr, worldPlayer.m_goTargetMonsterSpr, curTeamData.m_fAtkDis)) {
                float interval = 1.0f / curTeamData.m_fAtkSpd;
                if (worldPlayer.m_fAttackElapseTime >= interval) {
                    worldPlayer.m_fAttackElapseTime = 0;
                    
                    //몬스터 데미지 처리 www
                    doNormalAttackDamage(worldPlayer.m_goTargetMonsterSpr); //일단 데미지 처리하기
                    if (curTeamData.m_skillState == TeamData.SkillState.None) {
                        Vector3 vTargetDeltaPos = getTargetDeltaPos(m_goPlayerSpr);
                        float angle = getAngle(vTargetDeltaPos);
                        setPlayerRotate(m_goPlayerSpr, angle);
                        changeAction(m_goPlayerSpr, "attack", interval);

                        RaidAttackData raidAttackData = new RaidAttackData();
                        raidAttackData.m_bSkill = false;
                        raidAttackData.m_vDirect = new Vector3(vTargetDeltaPos.x, vTargetDeltaPos.y, vTargetDeltaPos.z);
                        worldRaidPlayer.m_listAttackData.Add(raidAttackData);
                    }
                    if(AccData.getInstance().m_iCharId == 1) m_gameMain.playAudioFx("fx3");
                    else if(AccData.getInstance().m_iCharId == 2 || AccData.getInstance().m_iCharId == 4) m_gameMain.playAudioFx("fx4");
                    else if(AccData.getInstance().m_iCharId == 3) m_gameMain.playAudioFx("fx5");
                }
            }
        }
    }
    
    /// <summary>
    /// Fires from 32 units ahead of the player toward the current target, aimed once at spawn,
    /// after which the bullet flies straight. Needs a non-null m_goTargetMonsterSpr, which
    /// setAutoTarget confirms before calling doNormalAttack.
    /// </summary>
    protected void createBullet(int iBulletId) {

        WorldPlayer baseWorldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = baseWorldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        float fSpeed = curTeamData.m_fBulletSpd;
        float fAtkDis = curTeamData.m_fBulletSize;
        float fTotalDis = curTeamData.m_fBulletDis;

        GameObject goTargetMonsterSpr = baseWorldPlayer.m_goTargetMonsterSpr;
        
        Vector3 vEntryPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        vEntryPos = new Vector3(vEntryPos.x, -vEntryPos.y, vEntryPos.z);

        Vector3 vTargetPos = goTargetMonsterSpr.GetComponent<Transform>().localPosition;
        vTargetPos = new Vector3(vTargetPos.x, -vTargetPos.y, vTargetPos.z);

        Vector3 vDeltaPos = new Vector3(vTargetPos.x - vEntryPos.x, vTargetPos.y - vEntryPos.y, 0);
        vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
        vEntryPos.x += vDeltaPos.x * 32;
        vEntryPos.y += vDeltaPos.y * 32;
        
        if (ObjectPool.getInstance().getObjectNum("PBullet" + iBulletId) <= 0) addBulletPool(iBulletId);
        GameObject goBulletSpr = ObjectPool.getInstance().popObject("PBullet" + iBulletId);
        goBulletSpr.GetComponent<Transform>().parent = m_goWorldScene.GetComponent<Transform>();
        goBulletSpr.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, -20);
        goBulletSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        WorldBullet worldBullet = goBulletSpr.GetComponent<WorldBullet>();
        worldBullet.m_iBulletId = iBulletId;
        worldBullet.m_goMonsterSpr = goTargetMonsterSpr;
        worldBullet.m_fSpeed = fSpeed;
        worldBullet.m_fAtkDis = fAtkDis;
        worldBullet.m_fDistance = 0;
        worldBullet.m_fTotalDis = fTotalDis;
        worldBullet.m_fRotate = getAngle(vDeltaPos);
        worldBullet.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-worldBullet.m_fRotate, Vector3.forward);
        // The player's own bullets carry WorldRaidBullet. On a hit, only bullets carrying it call
        // doNormalAttackDamage (see doBulletChaseAction); bullets replayed from other players do not.
        goBulletSpr.AddComponent<WorldRaidBullet>();
        m_listBullet.Add(goBulletSpr);
        goBulletSpr.AddComponent<WorldCollider>().m_goColliderSpr = createBulletCollider(goBulletSpr, new Vector3(vEntryPos.x, vEntryPos.y, 0), worldBullet.m_fAtkDis);
    }

    //총알 콜라이더 생성하기
    protected GameObject createBulletCollider(GameObject goBulletSpr, Vector3 vEntryPos, float fSize) {
        // The moving physics part of a bullet: a trigger circle of radius size / 2 on the
        // WorldPBullet layer under m_goColliderScene, with a gravity-free Rigidbody2D.
        // WorldColliderHit links back to the bullet and exposes the m_bHitWall that
        // doBulletChaseAction reads. The position arrives in y-down form and y is negated back.
        GameObject goColliderSpr = new GameObject("PBulletCollider");
        goColliderSpr.layer = LayerMask.NameToLayer("WorldPBullet");
        goColliderSpr.GetComponent<Transform>().parent = m_goColliderScene.GetComponent<Transform>();
        goColliderSpr.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
        goColliderSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        CircleCollider2D circleCollider = goColliderSpr.AddComponent<CircleCollider2D>();
        circleCollider.center = new Vector2(0, 0);
        circleCollider.radius = fSize / 2f;
        circleCollider.isTrigger = true;

        Rigidbody2D rBody = goColliderSpr.AddComponent<Rigidbody2D>();
        rBody.drag = 0.0f;
        rBody.angularDrag = 0.0f;
        rBody.fixedAngle = true;
        rBody.gravityScale = 0;

        WorldColliderHit worldColliderHit = goColliderSpr.AddComponent<WorldColliderHit>();

        worldColliderHit.m_goParent = goBulletSpr;
        worldColliderHit.m_collType = WorldColliderHit.ColliderType.PBullet;
        return goColliderSpr;
    }
    
    //총알 콜라이더, 오브젝트 풀 추가하기
    protected void addBulletPool(int iBulletId) {
        // Registers a factory for the pool key "PBullet" plus the id. Each clone gets a GameSprite
        // playing the still action of the bullet's XML entry.
        XmlNode xmlBullet = XMLManager.getInstance().getElementById(m_xmlBulletRoot, iBulletId.ToString());
        string strTexName = xmlBullet.Attributes["tex_name"].Value;
        //1. 총알 오브젝트 풀 넣기
        ObjectPool.getInstance().addObject("PBullet" + iBulletId, "Prefabs/World/BulletSpr", delegate(GameObject goClone) {
            WorldBullet goWorldBullet = goClone.GetComponent<WorldBullet>();
            GameSprite gameSpritet = goWorldBullet.m_goSpr.AddComponent<GameSprite>();
            gameSpritet.m_strAction = "still";
            gameSpritet.initSprite(xmlBullet, UpdateManager.getInstance().getSpriteAsset(strTexName));
            gameSpritet.play();
            return goClone;
        });
    }

    //공격효과 처리
    protected bool doSkillAttackDamage(SkillData skillData, GameObject goMonsterSpr) {
        // Damage for one local skill hit. Stats are copied, and handleSkillEffect applies the
        // skill's effect nodes with the copy against this one monster: P_STATUS and P_TRANSFORM
        // then affect only this hit, while buffs, recoveries and reflect hits still reach the real
        // objects. Then come the miss roll, getTotalDmg and the HP and sync updates, followed by
        // either the kill bookkeeping (returning false) or the hurt visual and a chance of
        // knockback.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        WorldRaidMonster worldRaidMonster = null;
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        TeamData copyTeamData = new TeamData();
        copyTeamData.rebaseStatus(curTeamData);
        
        // Every hit grants 2 RP, capped at max, and restarts the RP drain timer.
        curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp + 2, curTeamData.m_fMaxRp);
        worldPlayer.m_fRpElapseTime = 0;

        //skill 효과
        List<GameObject> listMonster = new List<GameObject>();
        listMonster.Add(goMonsterSpr);
        handleSkillEffect(skillData, copyTeamData, listMonster);
        if (isMiss(copyTeamData, curMonsterData)) {
            showMissText(goMonsterSpr);
            worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
            worldRaidMonster.m_fHp = curMonsterData.m_fHp;
            worldRaidMonster.m_jArrDamage.Add(0);
            return true;
        }

        int iTotalDmg = getTotalDmg(copyTeamData, curMonsterData);

        curMonsterData.m_fHp -= iTotalDmg; //몬스터 피 감하기
        worldMonster.m_fTakeDmg += iTotalDmg;

        //데미지 표시
        showDmgText(goMonsterSpr, iTotalDmg);
        if (curMonsterData.m_fHp <= 0) {
            worldMonster.m_roomData.m_iMonsterNum--;
            if (worldMonster.m_roomData.m_iMonsterNum <= 0) clearWorldDoor(worldMonster.m_roomData);
            worldMonster.m_bDead = true;
            m_listMonster.Remove(goMonsterSpr);

            worldPlayer.m_goTargetMonsterSpr = null;
            if (curMonsterData.m_bBoss) AccData.getInstance().m_bKillBoss = true;

            AccData.getInstance().m_iMonsterNum--;
            showDeadEffect(goMonsterSpr); //죽는 이펙트 보이기

            //XML Data
            if (worldMonster.m_jDropItem != null) doDropReward(goMonsterSpr);
            if (worldMonster.m_listDropItem != null) doDropItem(goMonsterSpr);
            return false;
        }
        else {
            showHurtEffect(goMonsterSpr); //몬스터 데미지 입을때
            // m_fPush is a percentage: 30 pushes when a roll from 1 to 100 comes out at 30 or
            // less.
            if (skillData.m_fPush != 0) {
                float fRandPer = Mathf.RoundToInt(Random.Range(1f, 100f));
                if (fRandPer <= skillData.m_fPush) {
                    pushMonster(goMonsterSpr, skillData.m_fPushDis); //밀어내기 처리
                }
            }
        }

        worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
        worldRaidMonster.m_fHp = curMonsterData.m_fHp;
        worldRaidMonster.m_jArrDamage.Add(iTotalDmg);
        return true;
    }
    
    /// <summary>
    /// Hit chance is hit minus agility, floored at 0, against a roll from 1 to 100. Example: hit 90
    /// and agility 20 give 70, so a roll above 70 misses. A chance of 100 or more never misses, and
    /// 0 always misses.
    /// </summary>
    protected bool isMiss(TeamData teamData, MonsterData monsterData) {
        float fHit = teamData.m_fHit - monsterData.m_fAgi;
        fHit = Mathf.Max(0, fHit);

        float fRand = Random.Range(1f, 100f);
        return !(fRand <= fHit);
    }
    
    /// <summary>
    /// The physical and magic parts shrink with defence as atk² / (atk + 2·def). Each element is
    /// raised by the monster's value in the element paired against it and cut by the monster's own
    /// value of that element, both per mille. Multipliers apply next, then a critical roll, then a
    /// floor with a minimum of 1. The clamped element values are written back into monsterData.
    /// </summary>
    protected int getTotalDmg(TeamData teamData, MonsterData monsterData) {
        // Example: atk 100 and def 50 give 100 × 100 / 200 = 50. The Max(1, …) keeps the divisor
        // from reaching zero when both are 0.
        float fAtk = teamData.m_fAtk * (teamData.m_fAtk / Mathf.Max(1, (teamData.m_fAtk + monsterData.m_fDef * 2)));
        float fAts = teamData.m_fAts * (teamData.m_fAts / Mathf.Max(1, (teamData.m_fAts + monsterData.m_fAdf * 2)));

        // Example: team fire 200 against monster wind 500 and monster fire 250 gives 200 × 1.5 ×
        // 0.75 = 225.
        float fFireEle = teamData.m_fFireEle * (1 + monsterData.m_fWindEle / 1000);
        float fWaterEle = teamData.m_fWaterEle * (1 + monsterData.m_fFireEle / 1000);
        float fEarthEle = teamData.m_fEarthEle * (1 + monsterData.m_fWaterEle / 1000);
        float fWindEle = teamData.m_fWindEle * (1 + monsterData.m_fEarthEle / 1000);

        // The cap comes after the four amplification lines and is stored in monsterData, so a
        // value above 1000 still amplifies fully on this call.
        monsterData.m_fFireEle = Mathf.Min(monsterData.m_fFireEle, 1000);
        monsterData.m_fWaterEle = Mathf.Min(monsterData.m_fWaterEle, 1000);
        monsterData.m_fEarthEle = Mathf.Min(monsterData.m_fEarthEle, 1000);
        monsterData.m_fWindEle = Mathf.Min(monsterData.m_fWindEle, 1000);
        float fFireResist = 1 - monsterData.m_fFireEle / 1000;
        float fWaterResist = 1 - monsterData.m_fWaterEle / 1000;
        float fEarthResist = 1 - monsterData.m_fEarthEle / 1000;
        float fWindResist = 1 - monsterData.m_fWindEle / 1000;

        float fDmg1 = fFireEle * fFireResist;
        float fDmg2 = fWaterEle * fWaterResist;
        float fDmg3 = fEarthEle * fEarthResist;
        float fDmg4 = fWindEle * fWindResist;

        fAtk = Mathf.Max(0, fAtk * teamData.m_fAtkDmgMultiply);
        fAts = Mathf.Max(0, fAts * teamData.m_fAtsDmgMultiply);
        float fTotalDmg = fAtk + fAts + fDmg1 + fDmg2 + fDmg3 + fDmg4;
        fTotalDmg = Mathf.Max(0, fTotalDmg * teamData.m_fDmgMultiply * monsterData.m_fTakeDmgMultiply);

        float fRand = Random.Range(1f, 100f);
        bool isCri = fRand <= teamData.m_fCri;
        if (isCri) {
            // Example: m_fCriDmg 1.0 multiplies by 1.5, so 149.9 becomes 224.85 and floors to 224.
            fTotalDmg = fTotalDmg * (teamData.m_fCriDmg + 0.5f);
        }
        int iTotalDmg = Mathf.FloorToInt(fTotalDmg);

        iTotalDmg = Mathf.Max(1, iTotalDmg); //데미지 최소치
        return iTotalDmg;
    }
    
    /// <summary>
    /// Launches every in-game drop the monster carries, in list order.
    /// </summary>
    protected void doDropItem(GameObject goMonsterSpr) {
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

        int iDropIndex;
        int iDropSize = worldMonster.m_listDropItem.Count;
        GameObject goDropSpr;
        for (iDropIndex = 0; iDropIndex < iDropSize; iDropIndex++) {
            goDropSpr = worldMonster.m_listDropItem[iDropIndex];
            doDropEffect(goMonsterSpr, goDropSpr);
        }
    }
    
    //효과 보이기
    protected void doDropEffect(GameObject goMonsterSpr, GameObject goDropSpr) {

        // Adds the drop to m_listDropItem in the Drop state, then tweens it with a bounce over one
        // second from the monster's spot to a random point 64 to 128 units away. When the tween
        // ends the drop switches to Chase, and handleWorldDrop starts pulling it in.
        Vector3 vStartPos = goMonsterSpr.GetComponent<Transform>().localPosition;
        int iRadian = Mathf.RoundToInt((float)Random.Range(1, 360));
        int iRadius = Mathf.RoundToInt(Random.Range(64f, 128f));

        Vector3 vToPos = new Vector3(vStartPos.x + Mathf.Cos(iRadian) * iRadius, vStartPos.y + Mathf.Sin(iRadian) * iRadius, 0);

        //터지는 이펙트
        WorldDropItem worldDropItem = goDropSpr.GetComponent<WorldDropItem>();
        worldDropItem.m_dropState = WorldDropItem.DropState.Drop;
        m_listDropItem.Add(goDropSpr);

        // Parked far away until the tween below, which starts from the monster position, places
        // it.
        goDropSpr.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, -20);
        goDropSpr.AddComponent<TweenNode>().addParams("posX", vStartPos.x, vToPos.x).addParams("posY", vStartPos.y, vToPos.y).setTransition(TweenEquations.easeOutBounce).setDuration(1.0f).addEndCallback(delegate(GameObject gameObject) {
            worldDropItem.m_dropState = WorldDropItem.DropState.Chase;
        });
    }

    //아이템 따라가기
    protected void handleWorldDrop() {

        // Pulls each drop in the Chase state m_fMaxSpeed units per frame straight at the player,
        // not scaled by frame time. Within 15 units it is applied, removed and destroyed, and the
        // index steps back. Distances are measured in y-down form, and the move flips y back.
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0);

        int iItemIndex;
        Vector3 vTargetPos, vDirect;
        float fDistance = 0;
        float fItemSpeed = m_fMaxSpeed;
        GameObject goDropSpr;

        WorldDropItem worldDropItem;
        for (iItemIndex = 0; iItemIndex < m_listDropItem.Count; iItemIndex++) {
            goDropSpr = m_listDropItem[iItemIndex];
            worldDropItem = goDropSpr.GetComponent<WorldDropItem>();
            if (worldDropItem.m_dropState != WorldDropItem.DropState.Chase) continue;

            vTargetPos = goDropSpr.GetComponent<Transform>().localPosition;
            vTargetPos = new Vector3(vTargetPos.x, -vTargetPos.y, 0);

            vDirect = VectorMath.getInstance().minus(vPlayerPos, vTargetPos);

            fDistance = VectorMath.getInstance().magnitude(vDirect);
            if (fDistance < fItemSpeed / 2) { //밀접했을 경우
                doDropItemEffect(goDropSpr); //아이템 먹엇을 경우
                m_listDropItem.Remove(goDropSpr);
                Destroy(goDropSpr);
                iItemIndex--;
            }
            else {
                vDirect = VectorMath.getInstance().normalize(vDirect);
                vTargetPos = goDropSpr.GetComponent<Transform>().localPosition;
                vTargetPos.x += vDirect.x * fItemSpeed;
                vTargetPos.y -= vDirect.y * fItemSpeed;
                goDropSpr.GetComponent<Transform>().localPosition = vTargetPos;
            }
        }
    }

    //아이템 획득시 처리하는 함수
    protected void doDropItemEffect(GameObject goDropSpr) {
        
        // Money adds to the battle total. Items act by their XML type through the handlers skills
        // use, and any other type does nothing. Recovery gets a new SkillData each time, so no
        // period timer carries over between pickups.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        

        WorldDropItem worldDropItem = goDropSpr.GetComponent<WorldDropItem>();

        if (worldDropItem.m_itemType == WorldDropItem.ItemType.Money) { //돈
            AccData.getInstance().m_iBattleGetMoney += worldDropItem.m_iMoney;
        }
        else if (worldDropItem.m_itemType == WorldDropItem.ItemType.Item) {

            XmlNode xmlDrop = worldDropItem.m_xmlDrop;
            string strType = xmlDrop.Attributes["type"].Value.ToUpper();
            if (strType.Equals("P_STATUS")) {
                handlePlayerStatusEffect(m_goPlayerSpr, curTeamData, xmlDrop);
            }
            else if (strType.Equals("P_BUFF")) {
                handlePlayerBuffEffect(m_goPlayerSpr, xmlDrop);
            }
            else if (strType.Equals("RECOVER_HP")) {
                handlePlayerRecoverHp(m_goPlayerSpr, new SkillData(), xmlDrop);
            }
            else if (strType.Equals("RECOVER_AP")) {
                handlePlayerRecoverAp(m_goPlayerSpr, new SkillData(), xmlDrop);
            }
        }
    }

    //보상 처리
    protected void doDropReward(GameObject goMonsterSpr) {

        // Reward card: spawned at the monster, it spins one full turn after 0.5 s, moves under
        // this object and flies to where (0, 480, 0) maps. It is then destroyed and its tier
        // counted: colour 4 or more is gold, 2 or 3 silver, 1 copper, lower nothing. The drop id
        // is recorded immediately, before the animation.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

        // Computed now, from this object's transform at spawn time.
        Vector3 vCardPos = gameObject.GetComponent<Transform>().InverseTransformPoint(new Vector3(0, 480, 0));
        Vector3 vStartPos = goMonsterSpr.GetComponent<Transform>().localPosition;
        GameObject goRewardSpr = Object.Instantiate(m_goRewardSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goRewardSpr.GetComponent<Transform>().parent = m_goWorldScene.GetComponent<Transform>();
        goRewardSpr.GetComponent<Transform>().localPosition = new Vector3(vStartPos.x, vStartPos.y, -20);
        goRewardSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        WorldReward worldReward = goRewardSpr.GetComponent<WorldReward>();
        JSONObject jDropItem = worldMonster.m_jDropItem;
        int iColor = jDropItem.optInt("color");

        if (iColor >= 4) worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/RaidUIBattle/gold_card");
        else if (iColor >= 2) worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/RaidUIBattle/silver_card");
        else if (iColor >= 1) worldReward.m_goSpr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/RaidUIBattle/copper_card");

        goRewardSpr.AddComponent<TweenNode>().addParams("rotateY", 0, 360).setDelay(0.5f).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject) {
            // Converted to this object's space before re-parenting, so the card does not jump.
            Vector3 vWorldPos = this.gameObject.GetComponent<Transform>().InverseTransformPoint(goRewardSpr.GetComponent<Transform>().position);
            goRewardSpr.GetComponent<Transform>().parent = this.gameObject.GetComponent<Transform>();
            goRewardSpr.GetComponent<Transform>().localPosition = new Vector3(vWorldPos.x, vWorldPos.y, -500);
            goRewardSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
            goRewardSpr.AddComponent<TweenNode>().addParams("posX", vWorldPos.x, vCardPos.x).addParams("posY", vWorldPos.y, vCardPos.y).setDuration(0.2f).addEndCallback(delegate(GameObject gameObject2) {
                Destroy(goRewardSpr);

                if (iColor >= 4) AccData.getInstance().m_iGoldNum++;
                else if (iColor >= 2) AccData.getInstance().m_iSilverNum++;
                else if (iColor >= 1) AccData.getInstance().m_iCopperNum++;
            });

        });

        AccData.getInstance().m_jArrBattleDropId.Add(worldMonster.m_iDropId); //드랍 쥐템 아이디
    }

    //반사 데미지 주기
    protected bool doReflectAttackDamage(GameObject goMonsterSpr, XmlNode xmlEffectNode) {
        
        // Reflect hit: copies the stats, applies the effect node's status values to the copy only,
        // then follows the same miss, damage, kill and knockback flow as a normal hit, without the
        // RP gain.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        WorldRaidMonster worldRaidMonster = null;
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        TeamData copyTeamData = new TeamData();
        copyTeamData.rebaseStatus(curTeamData);

        handlePlayerStatusEffect(m_goPlayerSpr, copyTeamData, xmlEffectNode);
        if (isMiss(copyTeamData, curMonsterData)) {
            showMissText(goMonsterSpr);
            worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
            worldRaidMonster.m_fHp = curMonsterData.m_fHp;
            worldRaidMonster.m_jArrDamage.Add(0);
            return true;
        }
        int iTotalDmg = getTotalDmg(copyTeamData, curMonsterData);

        curMonsterData.m_fHp -= iTotalDmg; //몬스터 피 감하기
        worldMonster.m_fTakeDmg += iTotalDmg;
        
        //데미지 표시
        showDmgText(goMonsterSpr, iTotalDmg);
        
        if (curMonsterData.m_fHp <= 0) {
            worldMonster.m_roomData.m_iMonsterNum--;
            if (worldMonster.m_roomData.m_iMonsterNum <= 0) clearWorldDoor(worldMonster.m_roomData);

            worldMonster.m_bDead = true;
            m_listMonster.Remove(goMonsterSpr);

            worldPlayer.m_goTargetMonsterSpr = null;
            if (curMonsterData.m_bBoss) AccData.getInstance().m_bKillBoss = true;
            
            AccData.getInstance().m_iMonsterNum--;
            showDeadEffect(goMonsterSpr); //죽는 이펙트 보이기

            //XML Data
            if (worldMonster.m_jDropItem != null) doDropReward(goMonsterSpr);
            if (worldMonster.m_listDropItem != null) doDropItem(goMonsterSpr);
            return false;
        }
        else {
            showHurtEffect(goMonsterSpr); //몬스터 데미지 입을때
            if (copyTeamData.m_fPush != 0) {
                float fRandPer = Mathf.RoundToInt(Random.Range(1f, 100f));
                if (fRandPer <= copyTeamData.m_fPush) {
                    pushMonster(goMonsterSpr, copyTeamData.m_fPushDis); //밀어내기 처리
                }
            }
        }

        worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
        worldRaidMonster.m_fHp = curMonsterData.m_fHp;
        worldRaidMonster.m_jArrDamage.Add(iTotalDmg);
        return true;
    }
    
    /// <summary>
    /// Normal hit: +2 RP and a timer restart, the hit counted for NORMAL_ATK passives, then the
    /// miss roll on copied stats, getTotalDmg, the HP and sync updates, and either kill bookkeeping
    /// or hurt and knockback. Returns the damage dealt, or 0 on a miss, and unlike the skill path
    /// still returns the damage on a kill.
    /// </summary>
    protected int doNormalAttackDamage(GameObject goMonsterSpr) {


        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        WorldRaidMonster worldRaidMonster = null;
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        TeamData copyTeamData = new TeamData();
        copyTeamData.rebaseStatus(curTeamData);

        curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp + 2, curTeamData.m_fMaxRp);
        worldPlayer.m_fRpElapseTime = 0;
        // Counted before the miss roll, so misses count too.
        worldPlayer.m_iNormalAtk++;
        
        if (isMiss(copyTeamData, curMonsterData)) {
            showMissText(goMonsterSpr);
            worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
            worldRaidMonster.m_fHp = curMonsterData.m_fHp;
            worldRaidMonster.m_jArrDamage.Add(0);
            return 0;
        }
        int iTotalDmg = getTotalDmg(copyTeamData, curMonsterData);

        curMonsterData.m_fHp -= iTotalDmg; //몬스터 피 감하기
        worldMonster.m_fTakeDmg += iTotalDmg;
        
        //데미지 표시
        showDmgText(goMonsterSpr, iTotalDmg);

        //몬스터 체력이 0일 경우 때리는거 없애고 몬스터 죽이기
        if (curMonsterData.m_fHp <= 0) {

            worldMonster.m_roomData.m_iMonsterNum--;
            if (worldMonster.m_roomData.m_iMonsterNum <= 0) clearWorldDoor(worldMonster.m_roomData);
            
            worldMonster.m_bDead = true;
            m_listMonster.Remove(goMonsterSpr);

            worldPlayer.m_goTargetMonsterSpr = null;
            if (curMonsterData.m_bBoss) AccData.getInstance().m_bKillBoss = true;
            AccData.getInstance().m_iMonsterNum--;
            showDeadEffect(goMonsterSpr); //죽는 이펙트 보이기

            //드랍아이템 처리, 인게임 드랍아이템 처리
            if (worldMonster.m_jDropItem != null) doDropReward(goMonsterSpr);
            if (worldMonster.m_listDropItem != null) doDropItem(goMonsterSpr);
        }
        else {
            showHurtEffect(goMonsterSpr); //몬스터 데미지 입을때
            if (copyTeamData.m_fPush != 0) {
                float fRandPer = Mathf.RoundToInt(Random.Range(1f, 100f));
                if (fRandPer <= copyTeamData.m_fPush) {
                    pushMonster(goMonsterSpr, copyTeamData.m_fPushDis); //밀어내기 처리
                }
            }
        }

        worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
        worldRaidMonster.m_fHp = curMonsterData.m_fHp;
        worldRaidMonster.m_jArrDamage.Add(iTotalDmg);
        return iTotalDmg;
    }

    //Hurt 이펙트
    protected void showHurtEffect(GameObject goMonsterSpr) {
        // Monster version of showPlayerHurtEffect: the direction node shifts 10 units against the
        // facing, the sprite turns red, and both are restored when the defend animation ends.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        //방어 이펙트
        Vector3 vDirect = worldMonster.m_vDirect;

        worldMonster.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(-vDirect.x * 10.0f, -vDirect.y * 10.0f, -0.001f);
        GeneralManager.getInstance().setColor(worldMonster.m_goSpr, 1.0f, 0, 0, 1.0f);

        GameObject goDefendSpr = Object.Instantiate(m_goDefendSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDefendSpr.GetComponent<Transform>().parent = worldMonster.m_goEffect.GetComponent<Transform>();
        goDefendSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, -400f);
        goDefendSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        goDefendSpr.GetComponentInChildren<GameSprite>().addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDefendSpr);
            worldMonster.m_goDirect.GetComponent<Transform>().localPosition = new Vector3(0, 0, -0.001f);
            GeneralManager.getInstance().setColor(worldMonster.m_goSpr, 1.0f, 1.0f, 1.0f, 1.0f);
        });
    }
    
    //밀어내기
    protected void pushMonster(GameObject goMonsterSpr, float fPushDis) {
        // Adds knockback away from the player to the monster's m_vPush, scaled by fPushDis, with
        // the y-down direction's y negated for local space. Example: a monster straight below the
        // player in y-down terms, (0, 1), with distance 20 gets (0, -20).
        Vector3 vDeltaPos = getTargetDeltaPos(m_goPlayerSpr, goMonsterSpr);

        //밀어내기
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        worldMonster.m_vPush.x += vDeltaPos.x * fPushDis;
        worldMonster.m_vPush.y -= vDeltaPos.y * fPushDis;
    }
    
    //죽는 효과
    protected void showDeadEffect(GameObject goMonsterSpr) {
        // Hides the monster sprite at once and destroys the whole monster object when the death
        // animation ends, which is why the kill paths remove it from m_listMonster first.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        worldMonster.m_goSpr.SetActive(false);

        GameObject goDeadSpr = Object.Instantiate(m_goDeadSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDeadSpr.GetComponent<Transform>().parent = worldMonster.m_goEffect.GetComponent<Transform>();
        goDeadSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, -400f);
        goDeadSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        goDeadSpr.GetComponentInChildren<GameSprite>().addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDeadSpr);
            Destroy(goMonsterSpr);
        });
    }

    //데미지 MISS표시
    protected void showMissText(GameObject goMonsterSpr) {
        // Same rising MISS text as showPlayerMissText, on the monster's effect layer.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        GameObject goDmgText = Object.Instantiate(m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDmgText.GetComponent<Transform>().parent = worldMonster.m_goEffect.GetComponent<Transform>();
        goDmgText.GetComponent<Transform>().localPosition = new Vector3(0, 115, -400);
        goDmgText.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        TextMesh textMesh = goDmgText.GetComponentInChildren<TextMesh>();
        textMesh.characterSize = 5;
        textMesh.text = "MISS";
        goDmgText.AddComponent<TweenNode>().addParams("posY", 90, 150).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDmgText);
        });
    }

    //데미지 표시하기
    protected void showDmgText(GameObject goMonsterSpr, int iTotalDmg) {
        // Same size, colour and rise tiers as showPlayerDmgText: under 1000 size 5 to 150, then 7,
        // 9 and 11 at 1000, 10000 and 100000, rising to 160, 200 and 240.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        GameObject goDmgText = Object.Instantiate(m_goDmgTextPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goDmgText.GetComponent<Transform>().parent = worldMonster.m_goEffect.GetComponent<Transform>();
        goDmgText.GetComponent<Transform>().localPosition = new Vector3(0, 115, -400);
        goDmgText.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        TextMesh textMesh = goDmgText.GetComponentInChildren<TextMesh>();
        float fHeight = 0;
        textMesh.characterSize = 5;
        if (iTotalDmg >= 100000) {
            fHeight = 90;
            textMesh.characterSize = 11;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1, 0, 1, 1);
        }
        else if (iTotalDmg >= 10000) {
            fHeight = 50;
            textMesh.characterSize = 9;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1, 0, 0, 1);
        }
        else if (iTotalDmg >= 1000) {
            fHeight = 10;
            textMesh.characterSize = 7;
            GeneralManager.getInstance().setTextColor(textMesh.gameObject, 1, 1, 0, 1);
        }
        textMesh.text = iTotalDmg.ToString();
        goDmgText.AddComponent<TweenNode>().addParams("posY", 115, 150 + fHeight).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject) {
            Destroy(goDmgText);
        });
    }

    //각도 가져오기
    protected float getAngle(Vector3 vDeltaPos) {
        // Signed angle of a y-down direction from (0, -1), negative when x < 0. It becomes
        // m_fRotate for players, bullets and effects.
        Vector3 vStand = new Vector3(0, -1, 0);
        float fAngle = VectorMath.getInstance().angle(vDeltaPos, vStand);
        if (vDeltaPos.x < 0) fAngle = -fAngle;

        return fAngle;
    }


    //캐릭터 회전
    protected void setPlayerRotate(GameObject goPlayerSpr, float fAngle) {
        // A magnitude under 45 is top, over 135 bot, otherwise left for negative and right for
        // positive. Negative angles keep the direction node unflipped and the rest mirror it,
        // which is why changeAction maps right onto left frames. Example: 100 gives right with
        // scale x -1.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        if (Mathf.Abs(fAngle) < 45) worldPlayer.m_strDirect = "top";
        else if (Mathf.Abs(fAngle) > 135) worldPlayer.m_strDirect = "bot";
        else worldPlayer.m_strDirect = fAngle < 0 ? "left" : "right";

        if (fAngle < 0) worldPlayer.m_goDirect.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        else worldPlayer.m_goDirect.GetComponent<Transform>().localScale = new Vector3(-1, 1, 1);

        worldPlayer.m_fRotate = fAngle;
    }

    //캐릭터 액션 알아오기
    protected string getAction(GameObject goPlayerSpr) {
        // Strips a trailing underscore word so callers compare base names: walk_top gives walk,
        // attack_bl gives attack. cast_down is returned whole, since the pattern would otherwise
        // reduce it to cast.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        GameSprite gameSpr = worldPlayer.m_goSpr.GetComponent<GameSprite>();
        if (gameSpr.m_strAction.Equals("cast_down")) return gameSpr.m_strAction;
        else return Regex.Replace(gameSpr.m_strAction, "_[a-z]+$", ""); //뒷단어가 _a 조건으로 대체됨
    }

    //캐릭터 액션바꿔주기
    protected void changeAction(GameObject goPlayerSpr, string strAction, float fActionTime) {
        // Appends the direction suffix the sprite sheet is keyed on, then switches. walk, attack
        // and throw use bands of |m_fRotate|: up to 22.5 _top, to 67.5 _tl, to 112.5 _left, to
        // 157.5 _bl, else _bot. jump, dash and hurt use m_strDirect, with right mapped to left.
        // Any other action, such as stand, is used as given.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        GameSprite gameSpr = worldPlayer.m_goSpr.GetComponent<GameSprite>();
        bool bRotateAction = false;
        bool bChangeAction = false;

        if (strAction.Equals("walk") || strAction.Equals("attack") || strAction.Equals("throw") || strAction.Equals("jump") || strAction.Equals("dash") || strAction.Equals("hurt")) {
            bChangeAction = true;
        }
        if (strAction.Equals("walk") || strAction.Equals("attack") || strAction.Equals("throw")) {
            bRotateAction = true; //회전이 가능한 액션에만 걸리도록 해야함.
        }

        if (bChangeAction) {
            if (bRotateAction) {
                float fRotateAngle = Mathf.Abs(worldPlayer.m_fRotate);
                if (fRotateAngle <= 22.5f) {
                    strAction += "_top";
                }
                else if (fRotateAngle > 22.5 && fRotateAngle <= 67.5) {
                    strAction += "_tl";
                }
                else if (fRotateAngle > 67.5 && fRotateAngle <= 112.5) {
                    strAction += "_left";
                }
                else if (fRotateAngle > 112.5 && fRotateAngle <= 157.5) {
                    strAction += "_bl";
                }
                else {
                    strAction += "_bot";
                }
            }
            else {
                string strDirect = worldPlayer.m_strDirect;
                if (strDirect.Equals("right")) strDirect = "left";
                strAction = strAction + "_" + strDirect;
            }
        }

        // An unfinished hurt animation blocks every change, new attacks included.
        if (gameSpr.m_strAction.IndexOf("hurt") != -1 && gameSpr.m_state != GameSprite.State.End) {
            //아프기전에는 ATK모션으로 못 바꾸게 할 수 있음. 악악음! m_strAction : hurt, move : atk , m_state : end;
            return;
        }

        // The same attack in the same direction restarts instead of switching.
        if (strAction.IndexOf("attack") != -1 && gameSpr.m_strAction.Equals(strAction)) {
            gameSpr.replay();
            return;
        }

        gameSpr.changeAction(strAction, fActionTime, true);
    }

    //스킬 공격
    protected void doSkillAttack() {
        // Starts the local active skill: resets its release timer and count, and sets the cooldown
        // to the skill's own plus the player's extra (for example 8 + 2 = 10 s), recording that as
        // the total. It casts immediately and queues a synced skill attack pointing at the target
        // or the current facing.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldRaidPlayer worldRaidPlayer = m_goPlayerSpr.GetComponent<WorldRaidPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        SkillData activeSkill = (SkillData)curTeamData.m_activeData.m_itemData;
        activeSkill.m_fReleaseTime = 0;
        activeSkill.m_iReleaseNum = 0;
        curTeamData.m_fCDRemainTime = activeSkill.m_fCD + curTeamData.m_fCD;
        curTeamData.m_fTotalCDTime = curTeamData.m_fCDRemainTime;
        doSkillCast(m_goPlayerSpr, activeSkill);
        
        Vector3 vTargetDeltaPos = getTargetDeltaPos(m_goPlayerSpr);
        RaidAttackData raidAttackData = new RaidAttackData();
        raidAttackData.m_bSkill = true;
        raidAttackData.m_vDirect = new Vector3(vTargetDeltaPos.x, vTargetDeltaPos.y, vTargetDeltaPos.z);
        worldRaidPlayer.m_listAttackData.Add(raidAttackData);
    }

    //스킬 패시브 처리하기
    protected void handlePassiveSkill() {

        // Every passive goes through handleSkillStart's chance roll and trigger check. This runs
        // from resetStatus each frame, after the rebase, and once from doResetPlayerHp.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        int iSkillIndex = 0;
        SkillData activeSkill;
        int iSkillSize = curTeamData.m_listPassiveSkill.Count;

        for (iSkillIndex = 0; iSkillIndex < iSkillSize; iSkillIndex++) {
            activeSkill = curTeamData.m_listPassiveSkill[iSkillIndex];
            handleSkillStart(activeSkill);
        }
    }

    /// <summary>
    /// Runs a passive when its percent roll passes and its trigger type matches. TAKE_DMG targets
    /// the monster that last attacked, the range types target every monster within half the radius,
    /// and the other types target the current monster target, if any. The attacker reference is
    /// cleared at the end, but not when the roll fails and the method returns early.
    /// </summary>
    protected void handleSkillStart(SkillData skillData) {
        
        //조건에 따라 스킬 발동
        XmlNode xmlPStart = skillData.m_xmlStart;
        float fPer = float.Parse(xmlPStart.Attributes["percent"].Value.Replace("%", string.Empty));
        float fRand = Random.Range(1f, 100f);
        // Example: "30%" fires when the roll from 1 to 100 is 30 or less.
        if (fRand > fPer) return;
        
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        
        List<GameObject> listMonster = new List<GameObject>();
        if (worldPlayer.m_goTargetMonsterSpr != null) listMonster.Add(worldPlayer.m_goTargetMonsterSpr);
        
        string strType = xmlPStart.Attributes["type"].Value.ToUpper();
        if (strType.Equals("TAKE_DMG")) { //상대 공격에 칠경우
            if (worldPlayer.m_goAttackMonsterSpr != null) {
                listMonster = new List<GameObject>();
                listMonster.Add(worldPlayer.m_goAttackMonsterSpr);
                handleSkillEffect(skillData, curTeamData, listMonster); //몬스터 올바른 위치에 전달해야함.
            }
        }
        else if (strType.Equals("TARGET")) { //캐릭터 타겟으로 할때!
            if (worldPlayer.m_goTargetMonsterSpr != null) {
                handleSkillEffect(skillData, curTeamData, listMonster); //몬스터 올바른 위치에 전달해야함.
            }
        }
        else if (strType.Equals("START")) { //스킬 처음 실행시
            // START fires once per SkillData, tracked by its m_bStart flag.
            if (!skillData.m_bStart){
                skillData.m_bStart = true;
                handleSkillEffect(skillData, curTeamData, listMonster); //몬스터 올바른 위치에 전달해야함.
            }
        }
        else if (strType.Equals("STATIC")) { //계속 실행
            handleSkillEffect(skillData, curTeamData, listMonster); //몬스터 올바른 위치에 전달해야함.
        }
        else if (strType.Equals("HP_LESS")) {
            string strHp = xmlPStart.Attributes["hp"].Value;
            float fCurHp = curTeamData.m_fHp;
            float fTargetHp = 0;
            if (strHp.IndexOf("%") != -1) {
                fTargetHp = curTeamData.m_fMaxHp * (float.Parse(strHp.Replace("%", string.Empty)) / 100);
            }
            else {
                fTargetHp = float.Parse(strHp);
            }
            if (fCurHp < fTargetHp) {
                handleSkillEffect(skillData, curTeamData, listMonster); //몬스터 올바른 위치에 전달해야함.
            }
        }
        else if (strType.Equals("NORMAL_ATK")) { //4번 때리면
            int iAtkNum = int.Parse(xmlPStart.Attributes["num"].Value);
            // Example: num 4 with 6 counted hits wraps to 2. Exactly 4 fires and resets the count
            // to 0.
            if (worldPlayer.m_iNormalAtk > iAtkNum) {
                worldPlayer.m_iNormalAtk = worldPlayer.m_iNormalAtk % iAtkNum;
            }
            
            if (worldPlayer.m_iNormalAtk == iAtkNum) {
                worldPlayer.m_iNormalAtk = 0;
                handleSkillEffect(skillData, curTeamData, listMonster);
            }
        }
        else if (strType.Equals("LOSS_HP")) {
            
            string strHp = xmlPStart.Attributes["hp"].Value;
            float fLossHp = curTeamData.m_fMaxHp - curTeamData.m_fHp;
            float fTargetHp = 0;
            if (strHp.IndexOf("%") != -1) fTargetHp = curTeamData.m_fMaxHp * (float.Parse(strHp.Replace("%", string.Empty)) / 100);
            else fTargetHp = float.Parse(strHp);
            
            fLossHp = Mathf.Max(0, fLossHp);
            
            // Example: max HP 1000, HP 650 and hp "10%" give a step of 100 with 350 lost, so the
            // effects run 3 times.
            int iHpNum = Mathf.FloorToInt(fLossHp / fTargetHp);
            int iIndex = 0;
            for(iIndex = 0; iIndex < iHpNum; iIndex++){
                handleSkillEffect(skillData, curTeamData, listMonster);
            }
        }
        else if (strType.Equals("ALL_RANGE")) { //모든 범위 순회
            float fRadius = float.Parse(xmlPStart.Attributes["radius"].Value);
            listMonster = getMonsterInView(m_goPlayerSpr, fRadius);
            if (listMonster.Count > 0) {
                handleSkillEffect(skillData, curTeamData, listMonster);
            }
        }
        else if (strType.Equals("EACH_RANGE")) { //각 범위 순회
            float fRadius = float.Parse(xmlPStart.Attributes["radius"].Value);
            listMonster = getMonsterInView(m_goPlayerSpr, fRadius);
            
            if (listMonster.Count > 0) {
                int iMaxNum = int.Parse(xmlPStart.Attributes["num"].Value);
                // EACH_RANGE runs the effects min(count, num) times, and every run receives the
                // full list of monsters in range.
                iMaxNum = Mathf.Min(listMonster.Count, iMaxNum);
                
                int iIndex = 0;
                for(iIndex = 0; iIndex < iMaxNum; iIndex++){
                    handleSkillEffect(skillData, curTeamData, listMonster);
                }
            }
        }
        worldPlayer.m_goAttackMonsterSpr = null; //스킬 실행 후 null
    }

    /// <summary>
    /// Monsters within half fRadius of the local player, in m_listMonster order.
    /// </summary>
    protected List<GameObject> getMonsterInView(GameObject goPlayerSpr, float fRadius){
        List<GameObject> listMonster = new List<GameObject>();
        int iIndex = 0;
        GameObject goMonsterSpr;
        for(iIndex = 0; iIndex < m_listMonster.Count; iIndex++){
            goMonsterSpr = m_listMonster[iIndex];
            if(isMonsterInView(m_goPlayerSpr, goMonsterSpr, fRadius)) {
                listMonster.Add(goMonsterSpr);
            }
        }
        return listMonster;
    }

    //스킬 이펙트처리
    protected XmlNode getSkillCharEffect(SkillData skillData) {
        // Picks the skill's effect block by account character id: 1 reads m_xmlFire, 2 m_xmlWater,
        // 3 m_xmlWind and 4 m_xmlEarth. Any other id returns null.
        XmlNode xmlEffect = null;
        if (AccData.getInstance().m_iCharId == 1) {
            xmlEffect = skillData.m_xmlFire;
        }
        else if (AccData.getInstance().m_iCharId == 2) {
            xmlEffect = skillData.m_xmlWater;
        }
        else if (AccData.getInstance().m_iCharId == 3) {
            xmlEffect = skillData.m_xmlWind;
        }
        else if (AccData.getInstance().m_iCharId == 4) {
            xmlEffect = skillData.m_xmlEarth;
        }
        return xmlEffect;
    }

    //스킬 공격 처리
    protected void handleSkillEffect(SkillData skillData, TeamData curTeamData, List<GameObject> listMonster) {

        // Walks the effect children by id, 0 to count-1, and applies each by type. REFLECT,
        // M_STATUS and M_BUFF act on each listed monster, while the P_ types and the recoveries
        // act on the local player. P_STATUS and P_TRANSFORM write into the TeamData passed in,
        // which is a copy when the call comes from doSkillAttackDamage.
        XmlNode xmlEffect = getSkillCharEffect(skillData);
        int iChildCount = xmlEffect.ChildNodes.Count;
        XmlNode xmlEffectNode;
        string strType;
        int iIndex = 0;
        int iMonsterIndex;
        GameObject goMonsterSpr;
        
        // Taken once. REFLECT kills remove monsters from m_listMonster, not from this separate
        // list.
        int iListSize = listMonster.Count;
        for (iIndex = 0; iIndex < iChildCount; iIndex++) {
            xmlEffectNode = XMLManager.getInstance().getElementById(xmlEffect, iIndex.ToString()); //child 가져오기
            strType = xmlEffectNode.Attributes["type"].Value.ToUpper();
            if (strType.Equals("REFLECT")) {
                for (iMonsterIndex = 0; iMonsterIndex < iListSize; iMonsterIndex++) {
                    goMonsterSpr = listMonster[iMonsterIndex];
                    doReflectAttackDamage(goMonsterSpr, xmlEffectNode); //반사 뎀지
                }
            }
            else if (strType.Equals("P_STATUS")) {
                handlePlayerStatusEffect(m_goPlayerSpr, curTeamData, xmlEffectNode);
            }
            else if (strType.Equals("M_STATUS")) {
                for (iMonsterIndex = 0; iMonsterIndex < iListSize; iMonsterIndex++) {
                    goMonsterSpr = listMonster[iMonsterIndex];
                    handleMonsterStatusEffect(goMonsterSpr, xmlEffectNode);
                }
            }
            else if (strType.Equals("P_TRANSFORM")) {
                handlePlayerTransformEffect(m_goPlayerSpr, curTeamData, xmlEffectNode);
            }
            else if (strType.Equals("P_BUFF")) {
                handlePlayerBuffEffect(m_goPlayerSpr, xmlEffectNode);
            }
            else if (strType.Equals("M_BUFF")) {
                for (iMonsterIndex = 0; iMonsterIndex < iListSize; iMonsterIndex++) {
                    goMonsterSpr = listMonster[iMonsterIndex];
                    handleMonsterBuffEffect(goMonsterSpr, xmlEffectNode);
                }
            }
            else if (strType.Equals("RECOVER_HP")) {
                handlePlayerRecoverHp(m_goPlayerSpr, skillData, xmlEffectNode);
            }
            else if (strType.Equals("RECOVER_AP")) {
                handlePlayerRecoverAp(m_goPlayerSpr, skillData, xmlEffectNode);
            }
        }
    }

    //캐릭터 SP회복
    protected void handlePlayerRecoverAp(GameObject goPlayerSpr, SkillData skillData, XmlNode xmlEffect) {
        // Recovers the account character's class resource once per period, timed on the SkillData,
        // by a flat ap value or a percentage of that resource's max. Example: id 3 with max MP 200
        // and ap "10%" restores 20 MP, capped at 200.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        //스킬 주기
        float fPeriod = float.Parse(xmlEffect.Attributes["period"].Value);
        // Called every frame for STATIC passives, so this period timer is what paces the recovery.
        skillData.m_fRecoverElapseTime += m_fElapseTime;
        float fMaxAp = 0;
        if (skillData.m_fRecoverElapseTime >= fPeriod) {
            skillData.m_fRecoverElapseTime = 0;

            //SP회복하기
            string strRecoverAp = xmlEffect.Attributes["ap"].Value;

            if (AccData.getInstance().m_iCharId == 1) {
                fMaxAp = curTeamData.m_fMaxSp;
            }
            else if (AccData.getInstance().m_iCharId == 2) {
                fMaxAp = curTeamData.m_fMaxTp;
            }
            else if (AccData.getInstance().m_iCharId == 3) {
                fMaxAp = curTeamData.m_fMaxMp;
            }
            else if (AccData.getInstance().m_iCharId == 4) {
                fMaxAp = curTeamData.m_fMaxRp;
            }

            float fRecoverAp = 0;
            if (strRecoverAp.IndexOf("%") != -1) {
                fRecoverAp = fMaxAp * (float.Parse(strRecoverAp.Replace("%", string.Empty)) / 100);
            }
            else {
                fRecoverAp = float.Parse(strRecoverAp);
            }

            if (AccData.getInstance().m_iCharId == 1) {
                curTeamData.m_fSp += fRecoverAp;
                curTeamData.m_fSp = Mathf.Min(curTeamData.m_fSp, fMaxAp);
            }
            else if (AccData.getInstance().m_iCharId == 2) {
                curTeamData.m_fTp += fRecoverAp;
                curTeamData.m_fTp = Mathf.Min(curTeamData.m_fTp, fMaxAp);
            }
            else if (AccData.getInstance().m_iCharId == 3) {
                curTeamData.m_fMp += fRecoverAp;
                curTeamData.m_fMp = Mathf.Min(curTeamData.m_fMp, fMaxAp);
            }
            else if (AccData.getInstance().m_iCharId == 4) {
                curTeamData.m_fRp += fRecoverAp;
                curTeamData.m_fRp = Mathf.Min(curTeamData.m_fRp, fMaxAp);
            }

            //이펙트 보여주기
            showRecoverEffect("recover_ap_spr", "release", worldPlayer.m_goEffect);

        }
    }

    //캐릭터 HP회복
    protected void handlePlayerRecoverHp(GameObject goPlayerSpr, SkillData skillData, XmlNode xmlEffect) {
        // Same period pacing for HP: a flat amount or a percentage of max HP, capped at max.
        // Example: max 1000 with "3%" restores 30.
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        //스킬 주기
        float fPeriod = float.Parse(xmlEffect.Attributes["period"].Value);
        skillData.m_fRecoverElapseTime += m_fElapseTime;
        if (skillData.m_fRecoverElapseTime >= fPeriod) {
            skillData.m_fRecoverElapseTime = 0;

            //HP회복하기
            string strRecoverHp = xmlEffect.Attributes["hp"].Value;

            float fRecoverHp = 0;
            if (strRecoverHp.IndexOf("%") != -1) {
                fRecoverHp = curTeamData.m_fMaxHp * (float.Parse(strRecoverHp.Replace("%", string.Empty)) / 100);
            }
            else {
                fRecoverHp = float.Parse(strRecoverHp);
            }

            curTeamData.m_fHp += fRecoverHp;
            curTeamData.m_fHp = Mathf.Min(curTeamData.m_fHp, curTeamData.m_fMaxHp);

            //이펙트 보여주기
            showRecoverEffect("recover_hp_spr", "release", worldPlayer.m_goEffect);

        }
    }

    //회복 이펙트 보여주기
    protected void showRecoverEffect(string strName, string strAction, GameObject goEffectLayer) {
        // Recovery visual looked up by sprite name rather than effect id. Each half destroys the
        // whole object once every half has ended.
        XmlNode xmlEffect = XMLManager.getInstance().getElementById("sprite", strName);
        GameObject goEffectSpr = Object.Instantiate(m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
        goEffectSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
        goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();

        //양쪽 이펙트일 때
        XmlNode xmlTopNode = XMLManager.getInstance().getElementById(xmlEffect, "top_" + strAction);
        XmlNode xmlBotNode = XMLManager.getInstance().getElementById(xmlEffect, "bot_" + strAction);
        GameSprite gameSpr = null;
        if (xmlTopNode == null) {
            worldEffect.m_goTopEffect.SetActive(false);
        }
        else {
            gameSpr = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();
            gameSpr.m_strName = strName;
            gameSpr.m_strAction = "top_" + strAction;
            gameSpr.initSprite();
            gameSpr.play();
            gameSpr.addEndCallback(delegate(GameObject gameObject) {
                if (chkEffectEnd(goEffectSpr)) Destroy(goEffectSpr);
            });
        }
        if (xmlBotNode == null) {
            worldEffect.m_goBotEffect.SetActive(false);
        }
        else {
            gameSpr = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();
            gameSpr.m_strName = strName;
            gameSpr.m_strAction = "bot_" + strAction;
            gameSpr.initSprite();
            gameSpr.play();
            gameSpr.addEndCallback(delegate(GameObject gameObject) {
                if (chkEffectEnd(goEffectSpr)) Destroy(goEffectSpr);
            });
        }
    }

    //몬스터 버프 처리
    protected void handleMonsterBuffEffect(GameObject goMonsterSpr, XmlNode xmlEffect) {
        // Builds a BuffData from the effect node, merges it into the monster's buffs with addBuff,
        // and queues a RaidBuffData copy for the other players. The copy carries the new buff's
        // own duration even when addBuff merged it.
        BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;
        addBuff(curMonsterData.m_listBuff, buffData);

        //멀티플레이어버프 추가
        WorldRaidMonster worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
        RaidBuffData raidBuffData = new RaidBuffData();
        raidBuffData.m_iBuffId = buffData.m_iBuffId;
        raidBuffData.m_iSprId = buffData.m_iSprId;
        raidBuffData.m_strType = buffData.m_strBuffType;
        raidBuffData.m_fDuration = buffData.m_fDuration;
        raidBuffData.m_fPeriod = buffData.m_fPeriod;
        worldRaidMonster.m_listRaidBuffData.Add(raidBuffData);
    }

    //캐릭터 버프 처리
    protected void handlePlayerBuffEffect(GameObject goPlayerSpr, XmlNode xmlEffect) {
        // Player version of handleMonsterBuffEffect, queuing the synced copy on WorldRaidPlayer.
        BuffData buffData = SkillManager.getInstance().getBuffData(xmlEffect);
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        addBuff(curTeamData.m_listBuff, buffData);

        //멀티버프 추가
        WorldRaidPlayer worldRaidPlayer = goPlayerSpr.GetComponent<WorldRaidPlayer>();
        RaidBuffData raidBuffData = new RaidBuffData();
        raidBuffData.m_iBuffId = buffData.m_iBuffId;
        raidBuffData.m_iSprId = buffData.m_iSprId;
        raidBuffData.m_strType = buffData.m_strBuffType;
        raidBuffData.m_fDuration = buffData.m_fDuration;
        raidBuffData.m_fPeriod = buffData.m_fPeriod;
        worldRaidPlayer.m_listRaidBuffData.Add(raidBuffData);

    }

    //버프 2개가 같은지 확인
    protected bool isSameBuff(BuffData buffDataA, BuffData buffDataB) {
        if (buffDataA.m_iBuffId != buffDataB.m_iBuffId || buffDataA.m_xmlEffect == null) return false;
        XmlNode node;
        string strKey;
        string strValue;
        int iIndex;
        // Two buffs are the same when the ids match and every non-identity attribute of A appears
        // with the same value in B. A synced buff, with no effect node, matches none.
        int iSize = buffDataA.m_xmlEffect.Attributes.Count;
        for (iIndex = 0; iIndex < iSize; iIndex++) {
            node = buffDataA.m_xmlEffect.Attributes.Item(iIndex);

            strKey = node.Name;
            strValue = node.Value;

            // Identity attributes and duration are skipped, so two applications that differ only
            // in duration still merge.
            if (strKey.Equals("spr_id") || strKey.Equals("buff_id") || strKey.Equals("id") || strKey.Equals("name") || strKey.Equals("type") || strKey.Equals("duration") || strKey.Equals("is_harm")) continue;
            if (buffDataB.m_xmlEffect == null || buffDataB.m_xmlEffect.Attributes == null || buffDataB.m_xmlEffect.Attributes[strKey] == null || !buffDataB.m_xmlEffect.Attributes[strKey].Value.Equals(strValue)) return false;
        }
        return true;
    }

    //버프 추가
    protected void addBuff(List<BuffData> listBuff, BuffData buffDataB) {
        // A matching buff has its duration extended by the new one rather than being added again,
        // and its elapsed time is kept. Example: a 5 s buff that is 2 s in, plus another 5 s,
        // becomes 10 s with 8 s left.
        BuffData buffDataA;
        int iBuffIndex = 0;
        bool bFlag = false;
        int iBuffSize = listBuff.Count;

        for (iBuffIndex = 0; iBuffIndex < iBuffSize; iBuffIndex++) {
            buffDataA = listBuff[iBuffIndex];
            if (isSameBuff(buffDataA, buffDataB)) {
                buffDataA.m_fDuration += buffDataB.m_fDuration;
                bFlag = true;
                break;
            }
        }

        if (!bFlag) listBuff.Add(buffDataB);
    }

    //캐릭터에 값 증가
    protected void handlePlayerTransformEffect(GameObject goPlayerSpr, TeamData curTeamData, XmlNode xmlEffect) {
        // Adds to stat des of the given TeamData either a flat value or a percentage of stat src
        // read from the base data. Example: base ATK 200, value "10%" and des ATS give +20 ATS.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;

        string strSrc = xmlEffect.Attributes["src"].Value.ToUpper();
        string strDes = xmlEffect.Attributes["des"].Value.ToUpper();
        string strValue = xmlEffect.Attributes["value"].Value.ToUpper();

        float fDesValue = SkillManager.getInstance().getPlayerValue(curTeamData, strDes);
        if (strValue.IndexOf("%") != -1) {
            float fSrcValue = SkillManager.getInstance().getPlayerValue(baseTeamData, strSrc);
            fDesValue += fSrcValue * (float.Parse(strValue.Replace("%", string.Empty)) / 100);
        }
        else {
            fDesValue += float.Parse(strValue);
        }

        SkillManager.getInstance().setPlayerValue(curTeamData, strDes, fDesValue);
    }

    //몬스터 상태변경
    protected void handleMonsterStatusEffect(GameObject goMonsterSpr, XmlNode xmlEffect) {
        // For each listed stat present on the node, adds a flat value or a percentage of the base
        // stat to the current one, clamped at 0. Example: base def 100, current 120 and "-30%"
        // give 90.
        string[] statusKey = { "atk", "def", "ats", "adf", "agi", "spd", "hit", "cri" ,"cri_dmg", "atk_dis", "atk_spd", "fire_ele", "water_ele", "wind_ele", "earth_ele", "view_dis", "ele_dmg_multiply", "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply", "dmg_multiply", "max_hp"};
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
        MonsterData curMonsterData = baseMonsterData.m_curData;

        int iIndex = 0;

        float fBaseValue = 0;
        float fValue = 0;
        string strKey = null;
        string strValue = null;
        int iStatusSize = statusKey.Length;

        for (iIndex = 0; iIndex < iStatusSize; iIndex++) {
            strKey = statusKey[iIndex];
            if (xmlEffect.Attributes[strKey] == null) continue;
            strValue = xmlEffect.Attributes[strKey].Value;
            fValue = SkillManager.getInstance().getMonsterValue(curMonsterData, strKey.ToUpper());
            if (strValue.IndexOf("%") != -1) {
                fBaseValue = SkillManager.getInstance().getMonsterValue(baseMonsterData, strKey.ToUpper());
                fValue += fBaseValue * (float.Parse(strValue.Replace("%", string.Empty)) / 100);
            }
            else {
                fValue += float.Parse(strValue);
            }
            fValue = Mathf.Max(0, fValue);
            SkillManager.getInstance().setMonsterValue(curMonsterData, strKey.ToUpper(), fValue);
        }
    }

    //캐릭터 상태변경
    protected void handlePlayerStatusEffect(GameObject goPlayerSpr, TeamData curTeamData, XmlNode xmlEffect) {
        // Player version with resource maxima and cd added to the list. It writes into the
        // TeamData passed in, which may be a copy. Nothing here lowers current MP or HP when a
        // maximum shrinks.
        string[] statusKey = { "atk", "def", "ats", "adf", "agi", "spd", "hit", "cri" ,"cri_dmg", "atk_dis", "atk_spd", "fire_ele", "water_ele", "wind_ele", "earth_ele", "view_dis", "ele_dmg_multiply", "atk_dmg_multiply", "ats_dmg_multiply", "take_dmg_multiply", "dmg_multiply", "max_hp", "max_mp", "max_sp", "max_tp", "max_rp", "cd" };
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;

        int iIndex = 0;

        float fBaseValue = 0;
        float fValue = 0;
        string strKey = null;
        string strValue = null;
        int iStatusSize = statusKey.Length;

        for (iIndex = 0; iIndex < iStatusSize; iIndex++) {
            strKey = statusKey[iIndex];
            if (xmlEffect.Attributes[strKey] == null) continue;
            strValue = xmlEffect.Attributes[strKey].Value;
            fValue = SkillManager.getInstance().getPlayerValue(curTeamData, strKey.ToUpper());
            if (strValue.IndexOf("%") != -1) {
                fBaseValue = SkillManager.getInstance().getPlayerValue(baseTeamData, strKey.ToUpper());
                fValue += fBaseValue * (float.Parse(strValue.Replace("%", string.Empty)) / 100);
            }
            else {
                fValue += float.Parse(strValue);
            }
            fValue = Mathf.Max(0, fValue);
            SkillManager.getInstance().setPlayerValue(curTeamData, strKey.ToUpper(), fValue);
        }


    }

    /// <summary>
    /// Advances cast or release for every player in m_listPlayer.
    /// </summary>
    protected void handleSkillAttack() {
        int iIndex = 0;
        GameObject goPlayerSpr;
        int iListSize = m_listPlayer.Count;
        for (iIndex = 0; iIndex < iListSize; iIndex++){
            goPlayerSpr = m_listPlayer[iIndex];
            handlePlayerSkillAttack(goPlayerSpr);
        }
    }
    
    //플레이어 스킬 공격 처리
    protected void handlePlayerSkillAttack(GameObject goPlayerSpr) {
        // Only the Cast and Release states do work; a player in None is left alone.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        if (curTeamData.m_activeData == null) return;
        if (curTeamData.m_activeData.m_itemData != null) {
            SkillData activeSkill = (SkillData)curTeamData.m_activeData.m_itemData;
            if (curTeamData.m_skillState == TeamData.SkillState.Cast) {
                doSkillCast(goPlayerSpr, activeSkill);
            }
            else if (curTeamData.m_skillState == TeamData.SkillState.Release) {
                doSkillRelease(goPlayerSpr, activeSkill);
            }
        }
    }
    
    //스킬 Cast 애니메이션 실행
    protected void doSkillCast(GameObject goPlayerSpr, SkillData skillData) {
        
        // The first call switches to Cast and plays the cast action for its time in milliseconds
        // ("500" is 0.5 s) along with the cast visual. Every call then releases when the skill has
        // no cast action, the sprite is on another action, or the cast action has ended. With no
        // cast action, the release happens in the same call.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        
        GameSprite gameSpr = null;
        if (curTeamData.m_skillState != TeamData.SkillState.Cast) { //1프레임에 한번만 실행되도록함.
            curTeamData.m_skillState = TeamData.SkillState.Cast;
            //스킬 애님, 마법참 이펙트
            if (skillData.m_xmlCastAction != null) {
                changeAction(goPlayerSpr, skillData.m_xmlCastAction.Attributes["action"].Value, int.Parse(skillData.m_xmlCastAction.Attributes["time"].Value) / 1000.0f);
            }
            getSkillEffect(skillData.m_iEffectId, worldPlayer.m_goEffect, "cast", new Vector3(0, 0, 0), true, skillData.m_bRaid);
        }
        if (curTeamData.m_skillState == TeamData.SkillState.Cast) { //스킬 실행!
            bool bFinder = true;
            
            if (skillData.m_xmlCastAction != null) {
                if (!getAction(goPlayerSpr).Equals(skillData.m_xmlCastAction.Attributes["action"].Value)) {
                    bFinder = true;
                }
                else {
                    gameSpr = worldPlayer.m_goSpr.GetComponent<GameSprite>();
                    if (gameSpr.m_state != GameSprite.State.End) {
                        bFinder = false;
                    }
                }
            }
            if (bFinder) {
                doSkillRelease(goPlayerSpr, skillData);
            }
        }
    }

    //스킬 Release 이펙트 실행
    protected void doSkillRelease(GameObject goPlayerSpr, SkillData skillData) {
        // Entering Release spawns the skill's effects by type and plays the release action.
        // LineShot and Firework then fire again every m_fPeriod, timed with Time.deltaTime, until
        // m_iCastNum shots, then return to None. Dash stays in Release until doSkillChaseDash ends
        // it, and every other type returns to None in the same call. Example: 3 shots with period
        // 0.2 fire at 0, 0.2 and 0.4 s.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayer.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;
        
        if (curTeamData.m_skillState != TeamData.SkillState.Release) { //1프레임에 한번만 실행되도록하거나 끝나고나서 다시 실행되도록 함.
            curTeamData.m_skillState = TeamData.SkillState.Release;
            if (skillData.m_effectType == SkillData.EffectType.LineShot || skillData.m_effectType == SkillData.EffectType.Firework) {
                initLineShotEffect(goPlayerSpr, skillData);
                skillData.m_iReleaseNum++;
            }
            else if (skillData.m_effectType == SkillData.EffectType.ArcShot) {
                initArcShotEffect(goPlayerSpr, skillData);
            }
            else if (skillData.m_effectType == SkillData.EffectType.Circle) {
                initCircleEffect(goPlayerSpr, skillData);
            }
            else if (skillData.m_effectType == SkillData.EffectType.Arc) {
                initArcEffect(goPlayerSpr, skillData);
            }
            else if (skillData.m_effectType == SkillData.EffectType.Dash) {
                initDashEffect(goPlayerSpr, skillData);
            }
            else if (skillData.m_effectType == SkillData.EffectType.Flash) {
                initFlashEffect(goPlayerSpr, skillData);
            }
            else if (skillData.m_effectType == SkillData.EffectType.Jump) {
                initJumpEffect(goPlayerSpr, skillData);
            }
            else if (skillData.m_effectType == SkillData.EffectType.Trap) {
                initTrapEffect(goPlayerSpr, skillData);
            }

            if (skillData.m_xmlReleaseAction != null) { //릴리즈 액션이 있을 때!
                changeAction(goPlayerSpr, skillData.m_xmlReleaseAction.Attributes["action"].Value, int.Parse(skillData.m_xmlReleaseAction.Attributes["time"].Value) / 1000.0f);
            }
        }

        if (curTeamData.m_skillState == TeamData.SkillState.Release) { //스킬 릴리즈 실행!
            if (skillData.m_effectType == SkillData.EffectType.LineShot || skillData.m_effectType == SkillData.EffectType.Firework) {
                if (skillData.m_iReleaseNum < skillData.m_iCastNum) { //반복주기
                    skillData.m_fReleaseTime += Time.deltaTime;
                    if (skillData.m_fReleaseTime >= skillData.m_fPeriod) {
                        skillData.m_fReleaseTime = 0;
                        initLineShotEffect(goPlayerSpr, skillData);
                        skillData.m_iReleaseNum++;
                    }
                }
                else {
                    curTeamData.m_skillState = TeamData.SkillState.None;
                }
            }else if(skillData.m_effectType == SkillData.EffectType.Dash){
                //dash는무시
            }
            else {
                curTeamData.m_skillState = TeamData.SkillState.None;
            }
        }
    }
    
    //스킬 공격 처리
    protected bool doSkillHit(SkillData skillData, GameObject goMonsterSpr) {
        // For skill data flagged m_bRaid, only the effect's motion is shown: this returns true
        // with no damage and no hit visual. Otherwise it shows the hit visual and returns
        // doSkillAttackDamage's result, which is false when the monster died.
        WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
        if(skillData.m_bRaid) return true;
        
        getSkillEffect(skillData.m_iEffectId, worldMonster.m_goEffect, "hit", new Vector3(0, 0, 0), true, skillData.m_bRaid); //이펙트 처리
        
        return doSkillAttackDamage(skillData, goMonsterSpr);
    }
    /// <summary>
    /// True when every GameSprite under the object has ended. An object with none, such as one from
    /// getSkillDummyEffect, counts as ended.
    /// </summary>
    protected bool chkEffectEnd(GameObject goEffectSpr) { //이펙트 끝났는지 확인하기
        GameSprite[] gameSprs = goEffectSpr.GetComponentsInChildren<GameSprite>();
        int iIndex = 0;
        GameSprite gameSpr;
        int iSize = gameSprs.Length;
        for(iIndex = 0; iIndex < iSize; iIndex++){
            gameSpr = gameSprs[iIndex];
            if (gameSpr.m_state != GameSprite.State.End) return false;
        }
        return true;
    }

    //기본 visibility가 false인 이펙트 생성
    protected GameObject getSkillDummyEffect(GameObject goEffectLayer, Vector3 vLocalPos, bool bRaid){
        // Invisible carrier for skills with no release art, so the chase handlers still get a
        // WorldEffect and a collider to move.
        GameObject goEffectSpr = Object.Instantiate(m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
        goEffectSpr.GetComponent<Transform>().localPosition = vLocalPos;
        goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_goTopEffect.SetActive(false);
        worldEffect.m_goBotEffect.SetActive(false);
        if(bRaid) goEffectSpr.AddComponent<WorldRaidEffect>();
        return goEffectSpr;
    }
    
    //실제로 저장하는 skill 이펙트
    protected GameObject getSkillEffect(int iEffectId, GameObject goEffectLayer, string strAction, Vector3 vLocalPos, bool bEndDestroy, bool bRaid) {
        // Returns null when the id is 0 or the effect has neither a top_ nor a bot_ node for the
        // action. With bEndDestroy, each half destroys the whole object once every half has ended;
        // without it, the caller owns the object, as the chase handlers do. bRaid tags the object
        // with WorldRaidEffect.
        XmlNode xmlEffect = null;
        GameObject goEffectSpr = null;
        WorldEffect worldEffect = null;
        GameSprite gameSpr = null;
        if (iEffectId != 0) {
            xmlEffect = XMLManager.getInstance().getElementById(m_xmlEffectRoot, iEffectId.ToString());
            XmlNode xmlTopNode = XMLManager.getInstance().getElementById(xmlEffect, "top_" + strAction);
            XmlNode xmlBotNode = XMLManager.getInstance().getElementById(xmlEffect, "bot_" + strAction);
            string strTexName = xmlEffect.Attributes["tex_name"].Value;
            if (xmlTopNode != null || xmlBotNode != null) {
                goEffectSpr = Object.Instantiate(m_goEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                goEffectSpr.GetComponent<Transform>().parent = goEffectLayer.GetComponent<Transform>();
                goEffectSpr.GetComponent<Transform>().localPosition = vLocalPos;
                goEffectSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
                
                if(bRaid) goEffectSpr.AddComponent<WorldRaidEffect>();
                
                worldEffect = goEffectSpr.GetComponent<WorldEffect>();
                if (xmlTopNode == null) {
                    worldEffect.m_goTopEffect.SetActive(false);
                }
                else {
                    gameSpr = worldEffect.m_goTopEffectSpr.AddComponent<GameSprite>();
                    gameSpr.m_strAction = "top_" + strAction;
                    gameSpr.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
                    gameSpr.play();
                    if (bEndDestroy) {
                        gameSpr.addEndCallback(delegate(GameObject gameObject) {
                            if (chkEffectEnd(goEffectSpr)) Destroy(goEffectSpr);
                        });
                    }
                }
                
                if (xmlBotNode == null) {
                    worldEffect.m_goBotEffect.SetActive(false);
                }
                else {
                    gameSpr = worldEffect.m_goBotEffectSpr.AddComponent<GameSprite>();
                    gameSpr.m_strAction = "bot_" + strAction;
                    gameSpr.initSprite(xmlEffect, UpdateManager.getInstance().getSpriteAsset(strTexName));
                    gameSpr.play();
                    if (bEndDestroy) {
                        gameSpr.addEndCallback(delegate(GameObject gameObject) {
                            if (chkEffectEnd(goEffectSpr)) Destroy(goEffectSpr);
                        });
                    }
                }
            }
        }
        return goEffectSpr;
    }

    //점프 이펙트
    protected void initJumpEffect(GameObject goPlayerSpr, SkillData skillData) {
        // Runs only with a target. The skill's distance becomes the gap to the target and its
        // speed that gap over the duration (300 units in 0.5 s gives 600 per second). These values
        // are written onto the shared SkillData, and the effect starts one unit toward the target.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        Vector3 vEntryPos = getTLLocalPos(goPlayerSpr);

        if (worldPlayer.m_goTargetMonsterSpr != null) {
            Vector3 vDeltaPos;
            float fRotate = getTargetRotate(goPlayerSpr);
            setPlayerRotate(goPlayerSpr, fRotate);

            Vector3 vTargetPos = getTLLocalPos(worldPlayer.m_goTargetMonsterSpr);

            vDeltaPos = new Vector3(vTargetPos.x - vEntryPos.x, vTargetPos.y - vEntryPos.y, 0);
            float fMagnitude = VectorMath.getInstance().magnitude(vDeltaPos);
            skillData.m_fDistance = fMagnitude;
            skillData.m_fSpeed = fMagnitude / skillData.m_fDuration;

            vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);
            vEntryPos.x += vDeltaPos.x;
            vEntryPos.y += vDeltaPos.y;

            initReleaseEffect(goPlayerSpr, skillData, fRotate, m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
        }
    }

    //플래시 이펙트
    protected void initFlashEffect(GameObject goPlayerSpr, SkillData skillData) {
        // Runs only with a target: plays the release visual on the player, moves m_goPlayerSpr's
        // body to the target's world position, and hits the target once.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        GameObject goTargetSpr = worldPlayer.m_goTargetMonsterSpr;
        if (goTargetSpr != null) {
            float fRotate = getTargetRotate(goPlayerSpr);
            setPlayerRotate(goPlayerSpr, fRotate);

            getSkillEffect(skillData.m_iEffectId, worldPlayer.m_goEffect, "release", new Vector3(0, 0, 0), true, skillData.m_bRaid); //이펙트 처리

            Vector3 vTargetPos = goTargetSpr.GetComponent<Transform>().position;
            Rigidbody2D rBody = m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr.GetComponent<Rigidbody2D>();
            rBody.position = new Vector2(vTargetPos.x, vTargetPos.y); //캐릭터 점프
            doSkillHit(skillData, goTargetSpr);
        }
    }

    //대쉬기
    protected void initDashEffect(GameObject goPlayerSpr, SkillData skillData) {
        // Starts one unit ahead toward the target or along the facing. doSkillChaseDash then
        // carries the owner along with it.
        float fRotate = getTargetRotate(goPlayerSpr);
        setPlayerRotate(goPlayerSpr, fRotate);

        Vector3 vEntryPos = getTLLocalPos(goPlayerSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goPlayerSpr);
        vEntryPos.x += vDeltaPos.x;
        vEntryPos.y += vDeltaPos.y;

        initReleaseEffect(goPlayerSpr, skillData, fRotate, m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
    }

    //부채꼴기
    protected void initArcEffect(GameObject goPlayerSpr, SkillData skillData) {
        // Created at the origin of the player's own effect layer, facing the target or the current
        // direction.
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        float fRotate = getTargetRotate(goPlayerSpr);
        setPlayerRotate(goPlayerSpr, fRotate);

        Vector3 vEntryPos = getTLLocalPos(goPlayerSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goPlayerSpr);
        vEntryPos.x += vDeltaPos.x;
        vEntryPos.y += vDeltaPos.y;

        initReleaseEffect(goPlayerSpr, skillData, fRotate, worldPlayer.m_goEffect, new Vector3(0, 0, 0));
    }

    ///트랩기, 본체는 범위에 몬스터가 들어오면 터짐
    protected void initTrapEffect(GameObject goPlayerSpr, SkillData skillData) {

        // Placed m_fDistance along the target direction with rotation 0. Example: distance 200
        // along (0.6, 0.8) offsets the trap by (120, 160) in y-down form.
        float fRotate = getTargetRotate(goPlayerSpr);
        setPlayerRotate(goPlayerSpr, fRotate);

        Vector3 vEntryPos = getTLLocalPos(goPlayerSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goPlayerSpr);
        vEntryPos.x += vDeltaPos.x * skillData.m_fDistance;
        vEntryPos.y += vDeltaPos.y * skillData.m_fDistance;

        initReleaseEffect(goPlayerSpr, skillData, 0, m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
    }

    //서클기
    protected void initCircleEffect(GameObject goPlayerSpr, SkillData skillData) {

        // Same placement rule as the trap: m_fDistance along the target direction, with no
        // rotation.
        float fRotate = getTargetRotate(goPlayerSpr);
        setPlayerRotate(goPlayerSpr, fRotate);

        Vector3 vEntryPos = getTLLocalPos(goPlayerSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goPlayerSpr);
        vEntryPos.x += vDeltaPos.x * skillData.m_fDistance;
        vEntryPos.y += vDeltaPos.y * skillData.m_fDistance;

        initReleaseEffect(goPlayerSpr, skillData, 0, m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
    }

    //일직선, 폭죽 이펙트
    protected void initLineShotEffect(GameObject goPlayerSpr, SkillData skillData) {
        

        // One projectile from one unit ahead, aimed at the target or along the facing.
        // doSkillRelease calls this again for each repeat, re-aiming every time.
        float fRotate = getTargetRotate(goPlayerSpr);
        setPlayerRotate(goPlayerSpr, fRotate);

        Vector3 vEntryPos = getTLLocalPos(goPlayerSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goPlayerSpr);
        vEntryPos.x += vDeltaPos.x;
        vEntryPos.y += vDeltaPos.y;
        
        initReleaseEffect(goPlayerSpr, skillData, fRotate, m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
    }

    //부채꼴 이펙트
    protected void initArcShotEffect(GameObject goPlayerSpr, SkillData skillData) {

        // Spreads m_iCastNum projectiles evenly across m_fAngle, centred on the target direction.
        // Example: angle 60, 3 shots and rotation 10 give -20, 10 and 40.
        float fRotate = getTargetRotate(goPlayerSpr);
        setPlayerRotate(goPlayerSpr, fRotate);

        Vector3 vEntryPos = getTLLocalPos(goPlayerSpr);
        Vector3 vDeltaPos = getTargetDeltaPos(goPlayerSpr);
        vEntryPos.x += vDeltaPos.x;
        vEntryPos.y += vDeltaPos.y;

        float fPerAngle = skillData.m_fAngle / (skillData.m_iCastNum - 1);
        float fStartAngle = fRotate - skillData.m_fAngle / 2;

        int iIndex = 0;
        for (iIndex = 0; iIndex < skillData.m_iCastNum; iIndex++) {
            initReleaseEffect(goPlayerSpr, skillData, fStartAngle + (iIndex * fPerAngle), m_goEffectScene, new Vector3(vEntryPos.x, -vEntryPos.y, 0));
        }
    }

    //계속가는 타입 이펙트
    protected void initReleaseEffect(GameObject goPlayerSpr, SkillData skillData, float fAngle, GameObject goLayerSpr, Vector3 vLocalPos) {
        // Creates the effect, or an invisible carrier when there is no release art, copies the
        // skill's numbers onto its WorldEffect, and adds it to m_listEffect. It then attaches the
        // trigger collider the chase handlers move. vLocalPos is a local position; y is negated
        // for createEffectCollider, which negates it back, so both end at the same point.
        GameObject goEffectSpr = getSkillEffect(skillData.m_iEffectId, goLayerSpr, "release", vLocalPos, false, skillData.m_bRaid); //이펙트 처리
        if(goEffectSpr == null) goEffectSpr = getSkillDummyEffect(goLayerSpr, vLocalPos, skillData.m_bRaid);
        
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        worldEffect.m_fRotate = fAngle;
        worldEffect.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-worldEffect.m_fRotate, Vector3.forward);
        // Starts at 1.0 so that periodic Arc and Circle effects with a period of 1 or less hit on
        // their first frame.
        worldEffect.m_fElapseTime = 1.0f;
        worldEffect.m_fAngle = skillData.m_fAngle;
        worldEffect.m_fAtkDis = skillData.m_fSize;
        worldEffect.m_fSpeed = skillData.m_fSpeed;
        worldEffect.m_fTotalDis = skillData.m_fDistance;
        worldEffect.m_fRadius = skillData.m_fRadius;
        worldEffect.m_fDuration = skillData.m_fDuration;
        worldEffect.m_fPeriod = skillData.m_fPeriod;
        worldEffect.m_fPush = skillData.m_fPush;
        worldEffect.m_skillData = skillData;
        worldEffect.m_goOwner = goPlayerSpr;
        m_listEffect.Add(goEffectSpr);

        goEffectSpr.AddComponent<WorldCollider>().m_goColliderSpr = createEffectCollider(goEffectSpr, new Vector3(vLocalPos.x, -vLocalPos.y, 0), worldEffect.m_fAtkDis);
    }

    //이펙트 콜라이더 생성하기
    protected GameObject createEffectCollider(GameObject goEffectSpr, Vector3 vEntryPos, float fSize) {
        // Same layout as createBulletCollider, on the WorldPEffect layer with the PEffect collider
        // type.
        GameObject goColliderSpr = new GameObject("PEffectCollider");
        goColliderSpr.layer = LayerMask.NameToLayer("WorldPEffect");
        goColliderSpr.GetComponent<Transform>().parent = m_goColliderScene.GetComponent<Transform>();
        goColliderSpr.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
        goColliderSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        CircleCollider2D circleCollider = goColliderSpr.AddComponent<CircleCollider2D>();
        circleCollider.center = new Vector2(0, 0);
        circleCollider.radius = fSize / 2f;
        circleCollider.isTrigger = true;

        Rigidbody2D rBody = goColliderSpr.AddComponent<Rigidbody2D>();
        rBody.drag = 0.0f;
        rBody.angularDrag = 0.0f;
        rBody.fixedAngle = true;
        rBody.gravityScale = 0;

        WorldColliderHit worldColliderHit = goColliderSpr.AddComponent<WorldColliderHit>();

        worldColliderHit.m_goParent = goEffectSpr;
        worldColliderHit.m_collType = WorldColliderHit.ColliderType.PEffect;
        return goColliderSpr;
    }
    
    /// <summary>
    /// Draws the hit area for inspection. An Arc gets one sprite per whole degree, rotated from
    /// +half the angle downward and scaled by size / 1000. Other types get one circle at that
    /// scale.
    /// </summary>
    protected void showDebugSize(GameObject goEffectSpr, SkillData skillData){
        WorldEffect worldEffect = goEffectSpr.GetComponent<WorldEffect>();
        if (skillData.m_effectType == SkillData.EffectType.Arc) {
            if (skillData.m_fAngle > 0) {
                int iAngle = Mathf.FloorToInt(skillData.m_fAngle);
                int iHalfAngle = Mathf.FloorToInt(skillData.m_fAngle / 2);
                float fScale = skillData.m_fSize / 1000;
                GameObject goSizeSpr;
                int iCnt;
                for (iCnt = 0; iCnt < iAngle; iCnt++) {
                    goSizeSpr = Object.Instantiate(m_goDebugArcPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                    goSizeSpr.GetComponent<Transform>().parent = worldEffect.m_goDebug.GetComponent<Transform>();
                    goSizeSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
                    goSizeSpr.GetComponent<Transform>().localScale = new Vector3(fScale, fScale, 1);
                    goSizeSpr.GetComponent<Transform>().localRotation = Quaternion.AngleAxis(-iCnt + iHalfAngle, Vector3.forward);
                }
            }
        }
        else {
            if (skillData.m_fSize > 0) {
                float fScale = skillData.m_fSize / 1000;
                GameObject goSizeSpr = Object.Instantiate(m_goDebugCirclePrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                goSizeSpr.GetComponent<Transform>().parent = worldEffect.m_goDebug.GetComponent<Transform>();
                goSizeSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
                goSizeSpr.GetComponent<Transform>().localScale = new Vector3(fScale, fScale, 1);
            }
        }
    }

    //캐릭터 좌표
    protected Vector3 getTLLocalPos(GameObject goPlayerSpr) {
        // Local position with y negated: the y-down form most of the direction maths in this class
        // uses.
        Vector3 vPlayerPos = goPlayerSpr.GetComponent<Transform>().localPosition;
        vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, vPlayerPos.z);
        return vPlayerPos;
    }

    //타겟의 이동방향 가져오기
    protected Vector3 getTargetDeltaPos(GameObject goPlayerSpr, GameObject goMonsterSpr) {

        // Unit direction from player to monster in y-down form.
        Vector3 vPlayerPos = getTLLocalPos(goPlayerSpr);

        Vector3 vTargetPos = getTLLocalPos(goMonsterSpr);

        Vector3 vDeltaPos = new Vector3(vTargetPos.x - vPlayerPos.x, vTargetPos.y - vPlayerPos.y, 0);
        vDeltaPos = VectorMath.getInstance().normalize(vDeltaPos);

        return vDeltaPos;
    }

    /// <summary>
    /// Toward the target when there is one; otherwise (0, -1) rotated by the player's m_fRotate,
    /// which is the current facing.
    /// </summary>
    protected Vector3 getTargetDeltaPos(GameObject goPlayerSpr) {
        WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
        Vector3 vDeltaPos;
        if (worldPlayer.m_goTargetMonsterSpr != null) {
            vDeltaPos = getTargetDeltaPos(goPlayerSpr, worldPlayer.m_goTargetMonsterSpr);
        }
        else {
            Vector3 vDirect = new Vector3(0, -1, 0);
            vDeltaPos = VectorMath.getInstance().rotate(vDirect, worldPlayer.m_fRotate);
        }
        return vDeltaPos;
    }

    //타겟의 회전값 가져오기
    protected float getTargetRotate(GameObject goPlayerSpr) {
        // The getAngle of getTargetDeltaPos: the rotation that aims at the target, or keeps the
        // current facing when there is none.
        Vector3 vDeltaPos = getTargetDeltaPos(goPlayerSpr);
        float fAngle = getAngle(vDeltaPos);

        return fAngle;
    }
    
    //카메라를 캐릭터 위치로 중심점 맞추기 -> 캐릭터 중심점에 항상 포지션이 고정되기 위해서.
    protected void centerOnChar() {
        // Places the world camera on the player's position, expressed in this object's space, at z
        // -999.
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().position;
        Vector3 vLocalPos = gameObject.GetComponent<Transform>().InverseTransformPoint(vPlayerPos);
        
        //월드카메라를 캐릭터의 위치로 맞추기
        m_goWorldCamera.GetComponent<Transform>().localPosition = new Vector3(vLocalPos.x, vLocalPos.y, -999);
    }
    
    /// <summary>
    /// Snaps the sprite to its collider and sets its depth to z = y / cellSize². Example: cell 64
    /// and y -1280 give z -0.3125.
    /// </summary>
    protected void updateCharPos(GameObject goPlayerSpr) {
        GameObject goColliderSpr  = goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 vWorldPosition = goColliderSpr.GetComponent<Transform>().localPosition;
        goPlayerSpr.GetComponent<Transform>().localPosition = new Vector3(vWorldPosition.x, vWorldPosition.y, vWorldPosition.y / Mathf.Pow(m_fCellSize, 2));
    }

    /// <summary>
    /// A solid box on the WorldWall layer. The object sits at the rect's corner with y negated, and
    /// the box is offset by (w/2, -h/2), so it spans right and down from that corner. Example: rect
    /// (128, 64, 192, 64) puts the object at (128, -64) with a centre offset of (96, -32).
    /// </summary>
    protected GameObject createWallCollider(WallBounds wallBounds) {
        GameObject goColliderSpr = new GameObject("WallCollider");
        goColliderSpr.layer = LayerMask.NameToLayer("WorldWall");
        goColliderSpr.GetComponent<Transform>().parent = m_goColliderScene.GetComponent<Transform>();
        goColliderSpr.GetComponent<Transform>().localPosition = new Vector3(wallBounds.m_rcWorldBounds.x, -wallBounds.m_rcWorldBounds.y, 0);
        goColliderSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);

        BoxCollider2D boxCollider = goColliderSpr.AddComponent<BoxCollider2D>();
        boxCollider.center = new Vector2(wallBounds.m_rcWorldBounds.width / 2, -wallBounds.m_rcWorldBounds.height / 2);
        boxCollider.size = new Vector2(wallBounds.m_rcWorldBounds.width, wallBounds.m_rcWorldBounds.height);

        WorldColliderHit worldColliderHit = goColliderSpr.AddComponent<WorldColliderHit>();
        worldColliderHit.m_collType = WorldColliderHit.ColliderType.Wall;
        return goColliderSpr;
    }
}
