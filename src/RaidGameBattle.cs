/*
 * Runs the client side of a cooperative raid battle as a Unity component. Update first waits for
 * the game map. It then runs a handshake with the game server: syncRaid, then chkRaidSync polled
 * every half second, which builds team data for every raid member. Once the player and monster
 * maps are ready, it shows the rule screen, and the battle loop starts when that screen closes.
 * Each running frame advances the battle timer, applies the latest snapshot of the other members,
 * runs the trap, monster and player handlers, and checks the stage rules. About three times a
 * second it pushes local state to the raid cache and polls the cache for the others' state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class RaidGameBattle : MonoBehaviour
{
    /// <summary>
    /// This field has no initializer, and the enum default 0 is SyncState.Init, so the first frame
    /// after the game map is ready sends syncRaid.
    /// </summary>
    public RaidGameBattle.SyncState m_syncState;
    /// <summary>
    /// DataState has no member equal to 0, so the field is set to Init explicitly. It turns Ready
    /// only in the chkRaidSync callback, after initRaidPlayer has filled
    /// AccData.m_listRaidTeamData.
    /// </summary>
    public RaidGameBattle.DataState m_dataState = RaidGameBattle.DataState.Init;
    public RaidGameBattle.State m_state = RaidGameBattle.State.Init;

    /// <summary>
    /// Copied from the game map once all maps are ready. The CLEAR_LAST_ROOM rule reads its monster
    /// count.
    /// </summary>
    private RoomData m_lastRoomData;
    private GameMain m_gameMain;
    private UIMain m_uiMain;
    private RaidMapView m_mapView;
    /// <summary>
    /// Copied from the game map and may be null. The EXIT rule then never passes.
    /// </summary>
    private GameObject m_goExitSpr;
    private RaidMonsterMap m_monsterMap;
    private RaidGameMap m_gameMap;
    private RaidPlayerMap m_playerMap;

    private RaidPlayerHandler m_playerHandler;
    private RaidMonsterHandler m_monsterHandler;
    private RaidTrapHandler m_trapHandler;

    /// <summary>
    /// Starts true and is cleared only by the rule screen's end callback, so no battle frame runs
    /// until that screen closes.
    /// </summary>
    public bool m_bPause = true;

    /// <summary>
    /// Parked off-screen in Start and moved into view when the rule screen closes.
    /// </summary>
    public GameObject m_goRaidUIBattle;

    /// <summary>
    /// Holds the current frame's Time.deltaTime. The sync wait, the battle timer and every handler
    /// call share it.
    /// </summary>
    private float m_fElapseTime;
    /// <summary>
    /// These three accumulators drive the half-second sync poll, the push period and the poll
    /// period. Each one is reset to zero when it fires.
    /// </summary>
    private float m_fSyncElapseTime;
    private float m_fPushElapseTime;
    private float m_fGetElapseTime;

    /// <summary>
    /// Both periods are one third of a second, so pushes and polls each run about three times a
    /// second.
    /// </summary>
    private float m_fPushPeriod = 0.33333334f;
    private float m_fGetPeriod = 0.33333334f;

    private GameObject m_goPlayerSpr;
    private List<GameObject> m_listPlayer;
    private List<GameObject> m_listMonster;

    /// <summary>
    /// Latest decoded snapshot of the other members, keyed by account id as a string. The
    /// getRaidData callback writes it, and Update consumes it and sets it back to null. A newer
    /// reply that arrives before Update runs simply replaces an unread one.
    /// </summary>
    private JSONObject m_jRaidData;

    private void Start()
    {
        // Moves the battle UI far out of view until the rule screen has been dismissed.
        this.m_goRaidUIBattle.GetComponent<Transform>().localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
        AccData.getInstance().m_bKillBoss = false;

        // Caches the sibling map and handler components on this GameObject, plus the main game and
        // UI objects reached through the stage.
        this.m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        this.m_uiMain = this.m_gameMain.m_goUIMain.GetComponent<UIMain>();
        this.m_monsterMap = this.gameObject.GetComponent<RaidMonsterMap>();
        this.m_gameMap = this.gameObject.GetComponent<RaidGameMap>();
        this.m_playerMap = this.gameObject.GetComponent<RaidPlayerMap>();
        this.m_mapView = this.gameObject.GetComponent<RaidMapView>();

        this.m_playerHandler = this.gameObject.GetComponent<RaidPlayerHandler>();
        this.m_monsterHandler = this.gameObject.GetComponent<RaidMonsterHandler>();
        this.m_trapHandler = this.gameObject.GetComponent<RaidTrapHandler>();
    }

    public bool doPageIn(bool bMain)
    {
        return true;
    }

    private void Update()
    {
        // Nothing runs until the game map is ready, not even the server handshake.
        if (this.m_gameMap.m_state != RaidGameMap.State.Ready)
            return;

        if (this.m_dataState != RaidGameBattle.DataState.Ready)
        {
            // The handshake moves Init to Sync when syncRaid is sent. Sync waits 0.5 s and then
            // polls. In ChkSync this block does nothing until the poll's callback moves the state
            // back to Sync, which starts another wait, or on to End.
            if (this.m_syncState == SyncState.Init)
            {
                this.syncRaid();
                this.m_syncState = RaidGameBattle.SyncState.Sync;
            }
            else if (this.m_syncState == RaidGameBattle.SyncState.Sync)
            {
                this.m_fElapseTime = Time.deltaTime;
                this.m_fSyncElapseTime += this.m_fElapseTime;

                if (this.m_fSyncElapseTime >= 0.5)
                {
                    this.m_fSyncElapseTime = 0.0f;
                    this.chkRaidSync();

                    this.m_syncState = RaidGameBattle.SyncState.ChkSync;
                }
            }
        }

        // The data-state block above does not return, so these map checks run even while the
        // handshake is still pending.
        if (this.m_playerMap.m_state != RaidPlayerMap.State.Ready)
            return;

        if (this.m_monsterMap.m_state != RaidMonsterMap.State.Ready)
            return;

        // Runs once. Every reference taken here comes from a map that has just reported ready; the
        // two lists are the same list objects the maps held at that moment.
        if (this.m_state == RaidGameBattle.State.Init)
        {
            this.m_goExitSpr = this.m_gameMap.m_goExitSpr;
            this.m_goPlayerSpr = this.m_playerMap.m_goPlayerSpr;
            this.m_lastRoomData = this.m_gameMap.m_lastRoomData;
            this.m_listPlayer = this.m_playerMap.m_listRaidPlayer;
            this.m_listMonster = this.m_monsterMap.m_listMonster;

            this.m_mapView.doProcess();
            this.showRule();
            // Tells the main UI that the page-in is finished once the map view and rule screen are
            // set up.
            this.m_uiMain.doPageInEnd();
            this.m_state = RaidGameBattle.State.Ready;
        }

        // After the battle ends, every frame stops here until continueGame sets the state back to
        // Ready.
        if (this.m_state != RaidGameBattle.State.Ready || this.m_bPause)
            return;

        this.m_fElapseTime = Time.deltaTime;
        this.calcRuleTime();

        // A pending snapshot is applied before the handlers run, so this frame's processing sees
        // the others' latest state.
        if (this.m_jRaidData != null)
        {
            this.updateRaidData();
            this.m_jRaidData = null;
        }

        // The handlers run in this order: traps, status resets, cross buffs, then the player and
        // monster processing. The end check runs last so it sees this frame's results.
        this.m_trapHandler.doProcess(this.m_fElapseTime);
        this.m_monsterHandler.resetStatus(this.m_fElapseTime);
        this.m_playerHandler.resetStatus(this.m_fElapseTime);
        this.m_monsterHandler.doPlayerBuff(this.m_fElapseTime);
        this.m_playerHandler.doMonsterBuff(this.m_fElapseTime);
        this.m_playerHandler.doProcess(this.m_fElapseTime);
        this.m_monsterHandler.doProcess(this.m_fElapseTime);
        this.chkBattleEnd();

        // The timer is reset to zero rather than reduced by the period, so leftover time is
        // dropped. With a 1/3 s period at 60 fps a push goes out about every 20 to 21 frames. The
        // frame that ends the battle pushes at once: it may hold the killing blow, and no push follows.
        this.m_fPushElapseTime += this.m_fElapseTime;
        if (this.m_fPushElapseTime >= this.m_fPushPeriod || this.m_state == RaidGameBattle.State.End)
        {
            this.m_fPushElapseTime = 0.0f;
            this.pushRaidData();
            // The map view drops dead monsters from the list pushRaidData serialises, so it is
            // refreshed right after a push, once the killing blow has been sent.
            this.m_mapView.doProcess();
        }

        // Polling uses its own timer and ignores the battle-end case. Once the state is End, later
        // frames return earlier and no further poll is sent.
        this.m_fGetElapseTime += this.m_fElapseTime;
        if (this.m_fGetElapseTime >= this.m_fGetPeriod)
        {
            this.m_fGetElapseTime = 0.0f;
            this.getRaidData();
        }
    }

    /// <summary>
    /// Moves the snapshot in m_jRaidData onto the scene objects. For each active remote player it
    /// queues a new RaidPlayerData on that player. For each monster entry in the same record it
    /// queues a RaidMonsterData on the matching local monster. Whatever reads those queues does so
    /// outside this method.
    /// </summary>
    protected void updateRaidData()
    {
        GameObject goMonster = null;
        WorldRaidMonster monsterData = null;
        JSONArray jArrMonster = null;
        JSONObject jPlayer = null;
        GameObject goPlayer = null;
        WorldRaidPlayer playerData = null;
        RaidPlayerData raidPlayer = null;
        RaidMonsterData raidMonster = null;
        int i = 0;
        int j = 0;
        JSONArray jArrData = null;
        int iCount = 0;

        int iLength = this.m_listPlayer.Count;
        for (i = 0; i < iLength; ++i)
        {
            goPlayer = this.m_listPlayer[i];
            // Entries that were destroyed or are inactive in the hierarchy get no update.
            if (goPlayer == null || !goPlayer.activeInHierarchy)
                continue;

            playerData = goPlayer.GetComponent<WorldRaidPlayer>();
            // The local player's own entry is skipped; its state comes only from local play.
            if (playerData.m_iRaidKey == AccData.getInstance().m_iAccId)
                continue;

            // Snapshot keys are account ids, so a player's raid key must equal its account id to
            // be found.
            jPlayer = this.m_jRaidData.optJSONObject(playerData.m_iRaidKey.ToString());
            if (jPlayer == null)
                continue;

            // The "p" array follows the layout written by serialPlayerData. Index 3, the
            // character-specific resource, is read into m_fMp.
            jArrData = jPlayer.optJSONArray("p");
            if (jArrData != null)
            {
                raidPlayer = new RaidPlayerData();
                raidPlayer.m_fPosX = jArrData.optFloat(0);
                raidPlayer.m_fPosY = jArrData.optFloat(1);
                raidPlayer.m_fHp = jArrData.optFloat(2);
                raidPlayer.m_fMp = jArrData.optFloat(3);
                raidPlayer.m_fSpd = jArrData.optFloat(4);
                raidPlayer.m_fAtkSpd = jArrData.optFloat(5);
                raidPlayer.m_bTouchMove = (jArrData.optInt(6) == 1);
                raidPlayer.m_jArrDamage = jArrData.optJSONArray(7);
                raidPlayer.m_listBuffData = this.deserialBuffData(jArrData.optJSONArray(8));
                raidPlayer.m_listAttackData = this.deserialAttackData(jArrData.optJSONArray(9));
                playerData.m_listRaidPlayerData.Add(raidPlayer);

                // At most the two newest entries are kept. With three queued, RemoveRange(0, 1)
                // drops the oldest and leaves the two latest.
                if (playerData.m_listRaidPlayerData.Count > 2)
                    playerData.m_listRaidPlayerData.RemoveRange(0, playerData.m_listRaidPlayerData.Count - 2);
            }

            // Each "m" entry is [monster raid key, hp, damage array, buff array], as written by
            // serialMonsterData.
            jArrMonster = jPlayer.optJSONArray("m");
            if (jArrMonster != null)
            {
                iCount = jArrMonster.Count;
                for (j = 0; j < iCount; ++j)
                {
                    jArrData = jArrMonster.optJSONArray(j);
                    raidMonster = new RaidMonsterData();
                    raidMonster.m_iMonsterKey = jArrData.optInt(0);
                    raidMonster.m_fHp = jArrData.optFloat(1);
                    raidMonster.m_jArrDamage = jArrData.optJSONArray(2);
                    raidMonster.m_listBuffData = this.deserialBuffData(jArrData.optJSONArray(3));

                    // Entries whose key matches no active local monster are dropped. Unlike the
                    // player queue, the monster queue is not trimmed here.
                    goMonster = this.getMonsterByRaidKey(raidMonster.m_iMonsterKey);
                    if (goMonster != null)
                    {
                        monsterData = goMonster.GetComponent<WorldRaidMonster>();
                        monsterData.m_listRaidMonsterData.Add(raidMonster);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear search of the monster list that returns the first active monster whose raid key
    /// matches. It returns null when no monster matches.
    /// </summary>
    protected GameObject getMonsterByRaidKey(int iRaidKey)
    {
        GameObject goMonster = null;
        WorldRaidMonster monsterData = null;
        int i = 0;

        int iLength = this.m_listMonster.Count;
        for (i = 0; i < iLength; ++i)
        {
            goMonster = this.m_listMonster[i];
            if (goMonster == null || !goMonster.activeInHierarchy)
                continue;
            monsterData = goMonster.GetComponent<WorldRaidMonster>();

            if (monsterData.m_iRaidKey == iRaidKey)
                return goMonster;
        }

        return null;
    }

    /// <summary>
    /// Sends this client's share of the raid state. The body is {"p": local player array, "m":
    /// damaged monsters}. It is serialised to bytes and sent as a hex string next to the account id
    /// and token.
    /// </summary>
    protected void pushRaidData()
    {
        JSSerializer jss = new JSSerializer();
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);

        JSONObject jRaid = new JSONObject();
        // Both serialisers clear the damage, buff and attack buffers they read. Each recorded
        // event is therefore sent in exactly one push.
        jRaid.Add("p", this.serialPlayerData());
        jRaid.Add("m", this.serialMonsterData());

        byte[] buffer = jss.serializeData(jRaid);
        jData.Add("data", jss.getHexString(buffer));

        // The push is fire-and-forget: no callback is given, so a failed request loses those
        // events.
        JSRaidGateway.getInstance().addRequest("RaidCache.pushRaidData", jData, null);
    }

    /// <summary>
    /// Builds the "m" array. A monster is included only if it took damage since the last push. Its
    /// buff and damage buffers are reset either way, so buffs on an undamaged monster are
    /// discarded.
    /// </summary>
    protected JSONArray serialMonsterData()
    {
        JSONArray jArr = new JSONArray();
        GameObject goMonster = null;
        WorldRaidMonster monsterData = null;

        int i = 0;
        int iCount = this.m_listMonster.Count;
        for (i = 0; i < iCount; ++i)
        {
            goMonster = this.m_listMonster[i];
            if (goMonster == null)
                continue;
            // Unlike the other loops, this one does not skip inactive entries.
            monsterData = goMonster.GetComponent<WorldRaidMonster>();

            if (monsterData.m_jArrDamage.Count > 0)
            {
                JSONArray jArrMonsterData = new JSONArray();
                jArrMonsterData.Add(monsterData.m_iRaidKey);
                jArrMonsterData.Add(monsterData.m_fHp);
                jArrMonsterData.Add(monsterData.m_jArrDamage);
                jArrMonsterData.Add(this.serialBuffData(monsterData.m_listRaidBuffData));
                jArr.Add(jArrMonsterData);
            }

            monsterData.m_listRaidBuffData = new List<RaidBuffData>();
            monsterData.m_jArrDamage = new JSONArray();
        }

        return jArr;
    }
    
    /// <summary>
    /// Builds the local player's "p" array in the index order updateRaidData reads: 0 x, 1 y, 2 hp,
    /// 3 resource, 4 speed, 5 attack speed, 6 touch-move flag, 7 damage, 8 buffs, 9 attacks.
    /// </summary>
    protected JSONArray serialPlayerData()
    {
        WorldPlayer playerData = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
        WorldRaidPlayer raidPlayerData = this.m_goPlayerSpr.GetComponent<WorldRaidPlayer>();

        TeamData teamBase = playerData.m_baseTeamData;
        TeamData teamCur = teamBase.m_curData;

        Vector3 vPos = this.m_goPlayerSpr.GetComponent<Transform>().localPosition;

        JSONArray jArr = new JSONArray();
        jArr.Add(vPos.x);
        jArr.Add(vPos.y);
        jArr.Add(teamCur.m_fHp);
        // Index 3 holds the resource that matches the character id: SP for 1, TP for 2, MP for 3,
        // RP for 4.
        if (teamCur.m_iCharId == 1)
            jArr.Add(teamCur.m_fSp);
        else if (teamCur.m_iCharId == 2)
            jArr.Add(teamCur.m_fTp);
        else if (teamCur.m_iCharId == 3)
            jArr.Add(teamCur.m_fMp);
        else if (teamCur.m_iCharId == 4)
            jArr.Add(teamCur.m_fRp);
        jArr.Add(teamCur.m_fSpd);
        jArr.Add(teamCur.m_fAtkSpd);
        jArr.Add((playerData.m_bTouchMove ? 1 : 0));
        jArr.Add(raidPlayerData.m_jArrDamage);
        jArr.Add(this.serialBuffData(raidPlayerData.m_listRaidBuffData));
        jArr.Add(serialAttackData(raidPlayerData.m_listAttackData));

        // Fresh buffers start collecting events for the next push.
        raidPlayerData.m_listRaidBuffData = new List<RaidBuffData>();
        raidPlayerData.m_listAttackData = new List<RaidAttackData>();
        raidPlayerData.m_jArrDamage = new JSONArray();

        return jArr;
    }

    /// <summary>
    /// Turns each [skill flag, x, y] entry into a RaidAttackData. A flag of 1 means skill, and the
    /// direction's z is always 0.
    /// </summary>
    protected List<RaidAttackData> deserialAttackData(JSONArray jArrAttackData)
    {
        List<RaidAttackData> listAttackData = new List<RaidAttackData>();
        RaidAttackData attackData = null;
        JSONArray jArr = null;

        int i = 0;
        int iCount = jArrAttackData.Count;
        for (i = 0; i < iCount; ++i)
        {
            jArr = jArrAttackData.optJSONArray(i);
            attackData = new RaidAttackData();
            attackData.m_bSkill = jArr.optInt(0) == 1;
            attackData.m_vDirect = new Vector3(jArr.optFloat(1), jArr.optFloat(2), 0.0f);
            listAttackData.Add(attackData);
        }

        return listAttackData;
    }

    /// <summary>
    /// Inverse of deserialAttackData. Each attack becomes [1 or 0, direction x, direction y], and z
    /// is not sent.
    /// </summary>
    protected JSONArray serialAttackData(List<RaidAttackData> listAttackData)
    {
        JSONArray jArr = new JSONArray();
        JSONArray jArrAttackData = null;
        RaidAttackData attackData = null;

        int i = 0;
        int iCount = listAttackData.Count;
        for (i = 0; i < iCount; ++i)
        {
            attackData = listAttackData[i];
            jArrAttackData = new JSONArray();
            jArrAttackData.Add((attackData.m_bSkill ? 1 : 0));
            jArrAttackData.Add(attackData.m_vDirect.x);
            jArrAttackData.Add(attackData.m_vDirect.y);
            jArr.Add(jArrAttackData);
        }

        return jArr;
    }

    /// <summary>
    /// Reads [buff id, sprite id, type, duration, period] entries. The type is upper-cased, so the
    /// sender's casing does not matter.
    /// </summary>
    protected List<RaidBuffData> deserialBuffData(JSONArray jArrBuffData)
    {
        List<RaidBuffData> listBuffData = new List<RaidBuffData>();
        RaidBuffData buffData = null;
        JSONArray jArrData = null;

        int i = 0;
        int iCount = jArrBuffData.Count;
        for (i = 0; i < iCount; ++i)
        {
            jArrData = jArrBuffData.optJSONArray(i);
            buffData = new RaidBuffData();
            buffData.m_iBuffId = jArrData.optInt(0);
            buffData.m_iSprId = jArrData.optInt(1);
            buffData.m_strType = jArrData.optString(2).ToUpper();
            buffData.m_fDuration = jArrData.optFloat(3);
            buffData.m_fPeriod = jArrData.optFloat(4);
            listBuffData.Add(buffData);
        }

        return listBuffData;
    }

    /// <summary>
    /// Writes the same five-field layout that deserialBuffData reads. The type goes out exactly as
    /// stored.
    /// </summary>
    protected JSONArray serialBuffData(List<RaidBuffData> listBuffData)
    {
        JSONArray jArr = new JSONArray();
        JSONArray jArrData = null;
        RaidBuffData buffData = null;

        int i = 0;
        int iCount = listBuffData.Count;
        for (i = 0; i < iCount; ++i)
        {
            buffData = listBuffData[i];
            jArrData = new JSONArray();
            jArrData.Add(buffData.m_iBuffId);
            jArrData.Add(buffData.m_iSprId);
            jArrData.Add(buffData.m_strType);
            jArrData.Add(buffData.m_fDuration);
            jArrData.Add(buffData.m_fPeriod);
            jArr.Add(jArrData);
        }

        return jArr;
    }

    /// <summary>
    /// Asks the raid cache for every member's latest pushed data. The reply is decoded off the game
    /// loop, and the result is left in m_jRaidData for the next running frame.
    /// </summary>
    protected void getRaidData()
    {
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);

        JSRaidGateway.getInstance().addRequest("RaidCache.getRaidData", jData, (JSONObject jResult) =>
        {
            // If "is_get" is false, m_jRaidData keeps whatever it held.
            if (!jResult.optBoolean("is_get"))
                return;

            JSDeserializer jsd = new JSDeserializer();
            JSONObject jPlayer = null;
            byte[] buffer = null;
            int iAccId = 0;
            string strData = null;
            JSONObject jRaidPlayer = new JSONObject();
            
            JSONArray jArrData = jResult.optJSONArray("raid");
            int i = 0;
            int iCount = jArrData.Count;
            for (i = 0; i < iCount; ++i)
            {
                jPlayer = jArrData.optJSONObject(i);
                iAccId = jPlayer.optInt("acc_id");
                strData = jPlayer.optString("data");
                // An entry whose data is the string "0" gets no key, so updateRaidData skips that
                // member.
                if (strData.Equals("0"))
                    continue;

                // Reverses the push encoding: the hex string becomes bytes, and the bytes become
                // the member's JSONObject.
                buffer = jsd.getByteArray(strData);
                jRaidPlayer.Add(iAccId.ToString(), jsd.deserializeData(buffer));
            }

            this.m_jRaidData = jRaidPlayer;
        });
    }

    /// <summary>
    /// Starts the room sync through the main gateway rather than the raid cache gateway. No reply
    /// is read; the outcome is learned by polling chkRaidSync.
    /// </summary>
    protected void syncRaid()
    {
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);

        JSGateway.getInstance().addRequest("Raid.syncRaid", jData, null);
    }

    /// <summary>
    /// Polls whether the room is synced. On success it builds every member's team data from the
    /// room and equipment lists and marks the data ready. Otherwise it returns to Sync, which waits
    /// another half second before the next poll.
    /// </summary>
    protected void chkRaidSync()
    {
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);

        JSGateway.getInstance().addRequest("Raid.chkRaidSync", jData, (JSONObject jResult) =>
        {
            if (jResult.optBoolean("is_sync"))
            {
                JSONObject jRaidRoom = jResult.optJSONObject("room");
                JSONArray jArrPlayerEquip = jResult.optJSONArray("equip");
                this.initRaidPlayer(jRaidRoom, jArrPlayerEquip);
                this.m_dataState = RaidGameBattle.DataState.Ready;
                this.m_syncState = RaidGameBattle.SyncState.End;
            }
            else
            {
                this.m_syncState = RaidGameBattle.SyncState.Sync;
            }
        });
    }

    /// <summary>
    /// Scans the room slots "player1" to "player4" and returns the first slot whose acc_id matches,
    /// or null if none does. Empty slots are skipped.
    /// </summary>
    protected JSONObject getRaidPlayerData(JSONObject jRaidRoom, int iAccId)
    {
        JSONObject jPlayer = null;
        JSONObject jData = null;
        int i = 0;

        for (i = 1; i <= 4; ++i)
        {
            jPlayer = jRaidRoom.optJSONObject("player" + i);
            if (jPlayer == null)
                continue;

            if (jPlayer.optInt("acc_id") == iAccId)
            {
                jData = jPlayer;
                break;
            }
        }

        return jData;
    }

    /// <summary>
    /// Rebuilds AccData.m_listRaidTeamData from scratch, with one TeamData per entry in the
    /// equipment list. The character id and name come from the matching room slot.
    /// </summary>
    protected void initRaidPlayer(JSONObject jRaidRoom, JSONArray jArrPlayerEquip)
    {
        AccData.getInstance().m_listRaidTeamData = new List<TeamData>();
        TeamData teamData = null;
        TeamData teamFullData = null;
        JSONObject jTeam = null;
        int iAccId = 0;
        JSONObject jPlayer = null;

        int iLength = jArrPlayerEquip.Count;
        for (int i = 0; i < iLength; ++i)
        {
            jTeam = jArrPlayerEquip.optJSONObject(i);
            iAccId = jTeam.optInt("acc_id");
            jPlayer = this.getRaidPlayerData(jRaidRoom, iAccId);

            // getTeamData is called twice so the base and current records are separate objects.
            // The base keeps the calcStatus results, and the current copy starts at full health
            // and mana.
            teamData = this.getTeamData(jTeam);

            teamData.calcStatus();
            teamData.m_iAccId = iAccId;
            // The room's "avatar" value overrides the "char_id" that getTeamData read from the
            // equipment entry.
            teamData.m_iCharId = jPlayer.optInt("avatar");
            teamData.m_strName = jPlayer.optString("name");

            teamFullData = this.getTeamData(jTeam);
            teamFullData.calcStatus();
            teamFullData.m_iAccId = iAccId;
            teamFullData.m_iCharId = jPlayer.optInt("avatar");
            teamFullData.m_strName = jPlayer.optString("name");

            // The current record starts with HP and MP at their maximums and the SP, RP and TP
            // gauges at zero.
            teamFullData.m_fHp = teamFullData.m_fMaxHp;
            teamFullData.m_fMp = teamFullData.m_fMaxMp;
            teamFullData.m_fSp = 0.0f;
            teamFullData.m_fRp = 0.0f;
            teamFullData.m_fTp = 0.0f;
            teamData.m_curData = teamFullData;

            AccData.getInstance().m_listRaidTeamData.Add(teamData);
        }
    }

    /// <summary>
    /// Called only on running, unpaused frames, so the rule time counts neither the handshake, the
    /// rule screen, nor time after the battle ends.
    /// </summary>
    protected void calcRuleTime()
    {
        AccData.getInstance().m_fBattleTime += this.m_fElapseTime;
    }


    /// <summary>
    /// Evaluates one stage rule node. The type attribute is compared case-insensitively, and an
    /// unknown type or an unmet EXIT or CLEAR_LAST_ROOM condition returns false. chkBattleEnd calls
    /// it for three rules every frame, so attributes are parsed every time.
    /// </summary>
    public bool isBattleRule(XmlNode xmlRule)
    {
        string strRuleType = xmlRule.Attributes["type"].Value.ToUpper();

        if (strRuleType.Equals("CLEAR_BOSS"))
            return AccData.getInstance().m_bKillBoss;
        else if (strRuleType.Equals("CLEAR_ENEMY"))
            return AccData.getInstance().m_iMonsterNum <= 0;
        else if (strRuleType.Equals("CLEAR_BOX"))
            return AccData.getInstance().m_iBoxOpen >= AccData.getInstance().m_iBoxNum;
        else if (strRuleType.Equals("ON_TIME"))
            return AccData.getInstance().m_fBattleTime <= float.Parse(xmlRule.Attributes["time"].Value);
        else if (strRuleType.Equals("HP_OVER"))
            return this.isHpOver(xmlRule.Attributes["hp"].Value);
        else if (strRuleType.Equals("NO_HARM_BUFF"))
            return (AccData.getInstance().m_bHarmBuff ? false : true);
        else if (strRuleType.Equals("EXIT"))
        {
            // The EXIT rule is met when the local player is within 50 units of the exit,
            // inclusive. It needs an exit sprite to exist.
            if (this.m_goExitSpr != null)
            {
                Vector3 vPlayer = this.m_goPlayerSpr.GetComponent<Transform>().localPosition;
                // Both y values are negated alike, so the distance is the same as between the raw
                // positions.
                vPlayer = new Vector3(vPlayer.x, -vPlayer.y, 0.0f);
                Vector3 vExit = this.m_goExitSpr.GetComponent<Transform>().localPosition;
                vExit = new Vector3(vExit.x, -vExit.y, 0.0f);
                Vector3 vLen = VectorMath.getInstance().minus(vPlayer, vExit);
                float fLen = VectorMath.getInstance().magnitude(vLen);

                if (fLen <= 50.0)
                    return true;
            }
        }
        else if (strRuleType.Equals("CLEAR_LAST_ROOM"))
        {
            if (this.m_lastRoomData.m_iMonsterNum <= 0)
                return true;
        }

        return false;
    }


    /// <summary>
    /// Returns true only if every raid member's current HP is strictly above the threshold. An
    /// empty team list gives true. A value with "%" is a share of each member's own max HP: with
    /// max HP 1000 and "30%", 300 fails and 301 passes. Without "%", the value is an absolute HP.
    /// </summary>
    protected bool isHpOver(string strHp)
    {
        bool isPer = !(strHp.IndexOf("%") == -1);
        TeamData teamData = null;
        TeamData teamCur = null;

        bool bOver = false;
        int i = 0;
        int iLength = AccData.getInstance().m_listRaidTeamData.Count;
        for (i = 0; i < iLength; ++i)
        {
            teamData = AccData.getInstance().m_listRaidTeamData[i];
            teamCur = teamData.m_curData;

            bOver = teamCur.m_fHp > (!isPer ? float.Parse(strHp) : teamCur.m_fMaxHp * (float.Parse(strHp.Replace("%", string.Empty)) / 100.0f));
            if (!bOver)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Reads rules "0", "1" and "2" from the stage's rule node. Rule 0 decides the win, and rules 1
    /// and 2 are stored as extra clear flags at that moment. Otherwise the battle is lost on local
    /// death or when the rule node's time limit is passed.
    /// </summary>
    protected void chkBattleEnd()
    {
        XmlNode xmlStage = AccData.getInstance().m_xmlStage;
        XmlNode xmlRule = XMLManager.getInstance().getElementById(xmlStage, "rule");
        XmlNode xmlRule1 = XMLManager.getInstance().getElementById(xmlRule, "0");
        XmlNode xmlRule2 = XMLManager.getInstance().getElementById(xmlRule, "1");
        XmlNode xmlRule3 = XMLManager.getInstance().getElementById(xmlRule, "2");

        bool isClear1 = this.isBattleRule(xmlRule1);
        bool isClear2 = this.isBattleRule(xmlRule2);
        bool isClear3 = this.isBattleRule(xmlRule3);
        // A win is checked first, so it takes precedence over a death in the same frame.
        if (isClear1)
        {
            this.m_state = RaidGameBattle.State.End;
            AccData.getInstance().m_bBattleClear1 = isClear1;
            AccData.getInstance().m_bBattleClear2 = isClear2;
            AccData.getInstance().m_bBattleClear3 = isClear3;
            this.showWinEffect();
        }
        else if (this.isPlayerDead())
        {
            this.m_state = RaidGameBattle.State.End;
            this.showLoseEffect();
        }
        else if (xmlRule.Attributes["time"] != null)
        {
            float fTimeLimit = float.Parse(xmlRule.Attributes["time"].Value);
            if (AccData.getInstance().m_fBattleTime > fTimeLimit)
            {
                this.m_state = RaidGameBattle.State.End;
                this.showLoseEffect();
            }
        }
    }

    /// <summary>
    /// Plays the win effect as a UI scene and ends the battle as a win only when the effect reports
    /// it has finished.
    /// </summary>
    protected void showWinEffect()
    {
        Object prefab = Resources.Load<GameObject>("Prefabs/UIEnd/WinEffect");
        GameObject goWinEffect = (GameObject)Object.Instantiate(prefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        this.m_gameMain.addUIScene(goWinEffect);

        WinEffect uiWinEffect = goWinEffect.GetComponent<WinEffect>();
        uiWinEffect.addEndCallback((GameObject gameObject2) =>
        {
            this.m_gameMain.endBattle(true);
        });
    }

    /// <summary>
    /// Plays the lose effect and, when it finishes, opens the revive prompt rather than ending the
    /// battle directly.
    /// </summary>
    protected void showLoseEffect()
    {
        Object prefab = Resources.Load<GameObject>("Prefabs/UIEnd/LoseEffect");
        GameObject goLoseEffect = (GameObject)Object.Instantiate(prefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        this.m_gameMain.addUIScene(goLoseEffect);

        LoseEffect uiLoseEffect = goLoseEffect.GetComponent<LoseEffect>();
        uiLoseEffect.addEndCallback((GameObject gameObject2) =>
        {
            this.showLoseUI();
        });
    }

    protected void showLoseUI()
    {
        // The exact, case-sensitive battle type "RAID" sets the first flag passed to the revive
        // UI.
        bool bFriend = AccData.getInstance().m_strBattleType.Equals("RAID");
        
        // A revive resumes the battle through continueGame. Declining ends it as a loss.
        this.m_gameMain.showRebornUI(bFriend, (GameObject gameObject2, bool bReborn, int iReborn) =>
        {
            if (bReborn)
                this.continueGame();
            else
                this.m_gameMain.endBattle(false);
        });
    }

    /// <summary>
    /// Checks only the local player's current HP; the other raid members do not count. Zero or less
    /// is dead.
    /// </summary>
    protected bool isPlayerDead()
    {
        WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData teamBase = worldPlayer.m_baseTeamData;
        TeamData teamCur = teamBase.m_curData;

        if (teamCur.m_fHp <= 0.0f)
            return true;

        return false;
    }

    /// <summary>
    /// Revives the local player in place. It rebases the current stats on the base record, refills
    /// HP and MP, clears gauges, cooldown, buffs and effects, and sets the sprite back to standing.
    /// Setting State.Ready lets Update resume. The battle timer is not reset, so the time limit
    /// keeps counting from before the death.
    /// </summary>
    protected void continueGame()
    {
        WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData teamBase = worldPlayer.m_baseTeamData;
        TeamData teamCur = teamBase.m_curData;

        // Rebasing comes first so that the refills below use the rebased maximums.
        teamCur.rebaseStatus(teamBase);
        teamCur.m_fHp = teamCur.m_fMaxHp;
        teamCur.m_fMp = teamCur.m_fMaxMp;
        teamCur.m_fSp = 0.0f;
        teamCur.m_fRp = 0.0f;
        teamCur.m_fTp = 0.0f;
        teamCur.m_fCDRemainTime = 0.0f;
        // New empty collections drop every active buff record.
        teamCur.m_dictBuff = new Dictionary<BuffData, GameObject>();
        teamCur.m_listBuff = new List<BuffData>();
        teamCur.m_skillState = TeamData.SkillState.None;

        worldPlayer.m_bDead = false;
        worldPlayer.m_goAttackMonsterSpr = null;
        worldPlayer.m_fRecoverElapseTime = 0.0f;
        worldPlayer.m_iNormalAtk = 0;
        worldPlayer.m_fMpElapseTime = 0.0f;
        worldPlayer.m_fRpElapseTime = 0.0f;
        worldPlayer.m_fSpElapseTime = 0.0f;
        worldPlayer.m_fMoveDistance = 0.0f;
        GeneralManager.getInstance().clearChild(worldPlayer.m_goEffect, typeof(WorldEffect));

        worldPlayer.m_goSpr.SetActive(true);
        GameSprite gameSpr = worldPlayer.m_goSpr.GetComponent<GameSprite>();
        gameSpr.changeAction("stand");

        this.m_state = RaidGameBattle.State.Ready;
    }

    /// <summary>
    /// Wraps one equipment entry in a BagItemData. The item itself is built by ItemManager from the
    /// nested "item" object.
    /// </summary>
    protected BagItemData getBagItemData(JSONObject jItem)
    {
        BagItemData bagItem = new BagItemData();
        bagItem.m_iAccId = jItem.optInt("acc_id");
        bagItem.m_iBagId = jItem.optInt("bag_id");
        bagItem.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));

        return bagItem;
    }

    /// <summary>
    /// Builds a TeamData from one equipment entry. It fills the six gear slots and collects each
    /// item's prefix strings, then sets the active and passive skills. Finally it turns the
    /// collected prefixes into extra passive skills.
    /// </summary>
    protected TeamData getTeamData(JSONObject jTeam)
    {
        TeamData teamData = new TeamData();
        teamData.m_iAccId = jTeam.optInt("acc_id");
        teamData.m_iCharId = jTeam.optInt("char_id");

        JSONObject jBagItem = null;
        List<string> listPrefix = new List<string>();

        jBagItem = jTeam.optJSONObject("weap_data");
        if (jBagItem != null)
        {
            teamData.m_weapData = getBagItemData(jBagItem);
            listPrefix.AddRange(teamData.m_weapData.m_itemData.m_arrPrefix);

        }

        jBagItem = jTeam.optJSONObject("head_data");
        if (jBagItem != null)
        {
            teamData.m_headData = getBagItemData(jBagItem);
            listPrefix.AddRange(teamData.m_headData.m_itemData.m_arrPrefix);
        }

        jBagItem = jTeam.optJSONObject("hand_data");
        if (jBagItem != null)
        {
            teamData.m_handData = getBagItemData(jBagItem);
            listPrefix.AddRange(teamData.m_handData.m_itemData.m_arrPrefix);
        }

        jBagItem = jTeam.optJSONObject("body_data");
        if (jBagItem != null)
        {
            teamData.m_bodyData = getBagItemData(jBagItem);
            listPrefix.AddRange(teamData.m_bodyData.m_itemData.m_arrPrefix);
        }

        jBagItem = jTeam.optJSONObject("leg_data");
        if (jBagItem != null)
        {
            teamData.m_legData = getBagItemData(jBagItem);
            listPrefix.AddRange(teamData.m_legData.m_itemData.m_arrPrefix);
        }

        jBagItem = jTeam.optJSONObject("ornament_data");
        if (jBagItem != null)
        {
            teamData.m_ornamentData = getBagItemData(jBagItem);
            listPrefix.AddRange(teamData.m_ornamentData.m_itemData.m_arrPrefix);
        }

        jBagItem = jTeam.optJSONObject("active_data");
        if (jBagItem != null)
        {
            teamData.m_activeData = getBagItemData(jBagItem);

            // The active skill is flagged with m_bRaid only for other members, not for the local
            // account.
            if(AccData.getInstance().m_iAccId != teamData.m_iAccId)
            {
                // Items in the active and passive slots must be SkillData; any other type makes
                // this cast throw.
                SkillData skillData = (SkillData)teamData.m_activeData.m_itemData;
                skillData.m_bRaid = true;
            }
        }

        jBagItem = jTeam.optJSONObject("passive_data");
        if (jBagItem != null)
        {
            teamData.m_passiveData = getBagItemData(jBagItem);
            SkillData skillData = (SkillData)teamData.m_passiveData.m_itemData;
            teamData.m_listPassiveSkill.Add(skillData);
        }

        // Prefix skills are appended after the passive slot's skill.
        doTeamPrefix(teamData, listPrefix);

        return teamData;
    }

    /// <summary>
    /// Each prefix id is looked up in the "prefix" XML table and turned into a passive skill.
    /// Unknown ids are skipped. A prefix that appears on two items adds two skills.
    /// </summary>
    protected void doTeamPrefix(TeamData teamData, List<string> listPrefix)
    {
        SkillData skillData = null;

        XmlNode xmlPrefix = null;
        int iPrefix = 0;

        int iLength = listPrefix.Count;
        for (int i = 0; i < iLength; ++i)
        {
            // int.Parse throws on any prefix that is not a plain integer.
            iPrefix = int.Parse(listPrefix[i]);
            xmlPrefix = XMLManager.getInstance().getElementById("prefix", iPrefix.ToString());
            if (xmlPrefix == null)
                continue;
            skillData = SkillManager.getInstance().getSkillDataByPrefix(xmlPrefix);
            teamData.m_listPassiveSkill.Add(skillData);
        }
    }


    /// <summary>
    /// Public entry for opening a story scene by id, with the caller's end callback.
    /// </summary>
    public void showStory(int iStoryId, UIStory.doStoryEndCallback callback)
    {
        Object prefab = Resources.Load<GameObject>("Prefabs/UIStory/UIStory");
        GameObject goUIStory = (GameObject)Object.Instantiate(prefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        this.m_gameMain.addUIScene(goUIStory);

        UIStory uiStory = goUIStory.GetComponent<UIStory>();
        uiStory.m_iStoryId = iStoryId;

        uiStory.addEndCallback(callback);
    }

    /// <summary>
    /// Shows the rule screen once the battle is set up. Closing it brings the battle UI into view
    /// and clears m_bPause, which starts the battle loop.
    /// </summary>
    protected void showRule()
    {
        Object prefab = Resources.Load<GameObject>("Prefabs/UIBattle/UIRule");
        GameObject goUIRule = (GameObject)Object.Instantiate(prefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        this.m_gameMain.addUIScene(goUIRule);

        UIRule uiRule = goUIRule.GetComponent<UIRule>();
        uiRule.addEndCallback((GameObject gameObject2) =>
        {
            // Moves the battle UI back from its off-screen position.
            this.m_goRaidUIBattle.GetComponent<Transform>().localPosition = new Vector3(0.0f, 0.0f, -500.0f);
            this.m_bPause = false;
        });
    }

    /// <summary>
    /// Whether team data from the server handshake is available.
    /// </summary>
    public enum DataState
    {
        Init = 1,
        Ready = 2,
    }

    /// <summary>
    /// Battle lifecycle. Init waits for the maps, Ready runs frames, and End stops them until a
    /// revive.
    /// </summary>
    public enum State
    {
        Init = 1,
        Ready = 2,
        End = 3,
    }

    /// <summary>
    /// Handshake progress. ChkSync means a poll is in flight and waits for its reply.
    /// </summary>
    public enum SyncState
    {
        Init = 0,
        Sync = 1,
        ChkSync = 2,
        End = 3,
    }
}
