/*
 * Runs the raid map's traps once per tick and applies their damage to the player. doProcess does
 * nothing while the battle is paused or while the battle, map, monster map and player map
 * components on the same GameObject are not all Ready. On the first tick when all are Ready, it
 * copies the shared map data, then sends each current trap to a handler chosen by its type string.
 * Each handler moves or animates its trap and tests the player's position against a shape. Any hit
 * goes through doTrapHit, which applies a per-trap cooldown before damage, buffs, effects and
 * push.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.Linq;
using System.Globalization;
using UnityEngine;

public class RaidTrapHandler : MonoBehaviour 
{
    /// <summary>
    /// Re-read from m_gameMap.m_listCurTrap on every Ready tick, so it follows whichever list the
    /// map currently holds.
    /// </summary>
    private List<GameObject> m_listTrap;
    /// <summary>
    /// Moving traps step speed / 60 per call and ignore the frame's elapsed time; for example, a
    /// speed of 120 moves 2 units each call.
    /// </summary>
    private float m_fFps = 60.0f;
    private RaidGameBattle m_gameBattle;
    private RaidGameMap m_gameMap;
    private RaidMonsterMap m_monsterMap;
    private RaidPlayerMap m_playerMap;
    private GameObject m_goPlayerSpr = null;
    /// <summary>
    /// Set by doProcess before any gate and read by every handler in the same tick for period,
    /// delay and attack timers.
    /// </summary>
    private float m_fElapseTime;
    /// <summary>
    /// Grid cell (x, y) sits at local (x * size, -y * size), so the handlers flip y to work in a
    /// grid-aligned space where y grows downward by row.
    /// </summary>
    private float m_fCellSize;
    private List<RoomData> m_listRoom;
    private GameObject m_goWorldScene;
    /// <summary>
    /// Trap sprite definitions; getTrapEffectSpr looks up nodes here by numeric id.
    /// </summary>
    private XmlNode m_xmlTrapRoot = null;

    /// <summary>
    /// Stays Init until the first tick where every dependency is Ready, then becomes Ready for
    /// good.
    /// </summary>
    public State m_state = State.Init;
    public enum State 
    {
        Init, Ready, 
    };
    /// <summary>
    /// Prefabs stay null until Start runs; the show* methods and getTrapEffectSpr instantiate them.
    /// </summary>
    private GameObject m_goDmgTextPrefab = null;
    private GameObject m_goDefendSprPrefab = null;
    private GameObject m_goDeadSprPrefab = null;
    private GameObject m_goTrapEffectSprPrefab = null;
    // Use this for initialization
    void Start() 
    {
        m_goTrapEffectSprPrefab = Resources.Load<GameObject>("Prefabs/World/TrapEffectSpr");
        m_goDmgTextPrefab = Resources.Load<GameObject>("Prefabs/World/DmgText");
        m_goDefendSprPrefab = Resources.Load<GameObject>("Prefabs/World/DefendSpr");
        m_goDeadSprPrefab = Resources.Load<GameObject>("Prefabs/World/DeadSpr");
        // doProcess reads all four of these components on every call, so they must be on this same
        // GameObject.
        m_gameBattle = gameObject.GetComponent<RaidGameBattle>();
        m_gameMap = gameObject.GetComponent<RaidGameMap>();
        m_monsterMap = gameObject.GetComponent<RaidMonsterMap>();
        m_playerMap = gameObject.GetComponent<RaidPlayerMap>();
    }

    public void doProcess(float fElapseTime)
    {
        m_fElapseTime = fElapseTime;

        // Each gate returns before any trap timer advances, so period, delay and attack timers
        // freeze while paused or while a dependency is not Ready.
        if(m_gameBattle.m_bPause == true)
        {
            return;
        }

        if(m_gameBattle.m_state != RaidGameBattle.State.Ready)
        {
            return;
        }

        if(m_gameMap.m_state != RaidGameMap.State.Ready)
        {
            return;
        }

        if(m_monsterMap.m_state != RaidMonsterMap.State.Ready)
        {
            return;
        }

        if(m_playerMap.m_state != RaidPlayerMap.State.Ready)
        {
            return;
        }

        switch(m_state)
        {
        case State.Init:
            // These references are captured only once. Of all of them, only the trap list is
            // refreshed later.
            m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
            m_listTrap = m_gameMap.m_listCurTrap;
            m_fCellSize = m_gameMap.m_fCellSize;
            m_listRoom = m_gameMap.m_listRoom;
            m_goWorldScene = m_gameMap.m_goWorldScene;
            m_xmlTrapRoot = m_gameMap.m_xmlTrapRoot;

            // There is no return here, so the Ready block below runs in this same call and traps
            // start on the tick the cache is filled.
            m_state = State.Ready;
            break;
        }

        if(m_state == State.Ready)
        {
            m_listTrap = m_gameMap.m_listCurTrap; 
            handleWorldTrap();
        }
    }

    protected void handleWorldTrap()
    {
        int i;
        // Handles each trap in the list with one dispatch per tick.
        int nCount = m_listTrap.Count;
        GameObject goTrapSpr = null;
        WorldTrap worldTrap = null;

        for(i = 0; i < nCount; i++)
        {
            goTrapSpr = m_listTrap[i];
            worldTrap = goTrapSpr.GetComponent<WorldTrap>();
            // Attack time grows for every trap on every tick, whatever its type or state, so the
            // doTrapHit cooldown keeps running even while a trap is idle.
            worldTrap.m_fAttackElapseTime += m_fElapseTime;

            // The type is matched by substring, and the first match wins in this order. A type
            // holding two keywords goes to the earlier branch, and a type with none only builds up
            // attack time.
            if(worldTrap.m_strType.IndexOf("BLADE") != -1)
            {
                doBladeAction(goTrapSpr);
            }
            else if(worldTrap.m_strType.IndexOf("SHOT") != -1)
            {
                doShotAction(goTrapSpr);
            }
            else if(worldTrap.m_strType.IndexOf("NAIL") != -1)
            {
                doNailAction(goTrapSpr);
            }
            else if(worldTrap.m_strType.IndexOf("POOL") != -1)
            {
               
                doPoolAction(goTrapSpr);
            }
            else if(worldTrap.m_strType.IndexOf("ROCK") != -1 || worldTrap.m_strType.IndexOf("TREE") != -1)
            {
                doRockAction(goTrapSpr);
            }
            else if(worldTrap.m_strType.IndexOf("CANNON") != -1)
            {
                doCannonAction(goTrapSpr);
            }
            else if(worldTrap.m_strType.IndexOf("SAW") != -1)
            {
                doSawAction(goTrapSpr);
            }
        }
    }

    /// <summary>
    /// A saw moves m_goBladeTrap back and forth along its direction. While idle (End), it builds up
    /// period time. When that reaches m_fPeriod, it flips m_bReverse and starts a trip (Trap). The
    /// blade then moves speed / 60 per tick until m_fDistance is covered, and the saw returns to
    /// End. Only "right" and "bot" set an angle; any other direction keeps 0.
    /// </summary>
    protected void doSawAction(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();

        if(worldTrap.m_trapState == WorldTrap.TrapState.End)
        {//idle state
            worldTrap.m_fPeriodElapseTime += m_fElapseTime;

            if(worldTrap.m_fPeriodElapseTime >= worldTrap.m_fPeriod)
            {
                worldTrap.m_fPeriodElapseTime = 0.0f;
                worldTrap.m_bReverse = !worldTrap.m_bReverse;
                worldTrap.m_trapState = WorldTrap.TrapState.Trap;
            }
        }
        else if(worldTrap.m_trapState == WorldTrap.TrapState.Trap)
        {
            string strDirect = worldTrap.m_strDirect;
            float fRotate = 0.0f;

            if(strDirect.Equals("right"))
            {
                // The attack direction is the down vector rotated by this angle. Reversing swaps
                // the angle for the opposite one, so the return trip heads back along the same
                // line.
                fRotate = worldTrap.m_bReverse == false ? 90.0f : -90.0f;
            }
            else if(strDirect.Equals("bot"))
            {
                fRotate = worldTrap.m_bReverse == false ? 180.0f : 0.0f;
            }

            Vector3 vDownDir = new Vector3(0.0f, -1.0f, 0.0f);
            Vector3 vAtkDir = VectorMath.getInstance().rotate(vDownDir, fRotate);
            vAtkDir = VectorMath.getInstance().normalize(vAtkDir);
            float fDistance = worldTrap.m_fSpeed / m_fFps;

            // Example: distance 100 and speed 600 give a step of 10. After ten moving ticks the
            // elapsed distance is 100, and on the next tick 10 > 0, so the blade snaps and the saw
            // ends.
            if(fDistance > (worldTrap.m_fDistance - worldTrap.m_fElapseDistance))
            {
                worldTrap.m_fElapseDistance = 0.0f;

                Vector3 vTrapLocalPos = worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition;
                // The snap sets an exact endpoint instead of adding a step. An outbound trip stops
                // at direction * distance, with y negated as in the moving branch, and a return
                // trip stops at the parent's origin, so rounding cannot drift the blade.
                vTrapLocalPos.x = worldTrap.m_bReverse == false ? vAtkDir.x * worldTrap.m_fDistance : 0.0f;
                vTrapLocalPos.y = worldTrap.m_bReverse == false ? -vAtkDir.y * worldTrap.m_fDistance : 0.0f;
                worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition = vTrapLocalPos;

                worldTrap.m_trapState = WorldTrap.TrapState.End;
            }
            else
            {
                worldTrap.m_fElapseDistance += fDistance;
                Vector3 vTrapLocalPos = worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition;
                vTrapLocalPos.x += vAtkDir.x * fDistance;
                vTrapLocalPos.y -= vAtkDir.y * fDistance;
                worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition = vTrapLocalPos;
            }

            // The blade's world position is brought into m_goWorldScene's local space and
            // y-flipped. It is then compared with the player's localPosition, so the player is
            // treated as being in that same space.
            Vector3 vTrapWorldPos = worldTrap.m_goBladeTrap.GetComponent<Transform>().position;
            Vector3 vTrapLocalPos2 = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vTrapWorldPos);
            vTrapLocalPos2 = new Vector3(vTrapLocalPos2.x, -vTrapLocalPos2.y, 0.0f);

            // Shifts the blade point half a cell along the axis the hit box is measured on, before
            // the distance test.
            if(strDirect.Equals("right"))
            {
                vTrapLocalPos2.x += m_fCellSize / 2.0f;
            }
            else if(strDirect.Equals("bot"))
            {
                vTrapLocalPos2.y += m_fCellSize / 2.0f;
            }

            Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
            vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0.0f);

            Vector3 vDeltaPos = VectorMath.getInstance().minus(vPlayerPos, vTrapLocalPos2);

            // For "right", the hit box is m_fSize wide in x and one cell tall. For "bot", it is
            // one cell wide and m_fSize tall. Other directions never hit.
            if(strDirect.Equals("right"))
            {
                if(Mathf.Abs(vDeltaPos.x) <= worldTrap.m_fSize / 2.0f && Mathf.Abs(vDeltaPos.y) <= m_fCellSize / 2.0f)
                {
                    doTrapHit(goTrapSpr);
                }
            }
            else if(strDirect.Equals("bot"))
            {
                if(Mathf.Abs(vDeltaPos.x) <= m_fCellSize / 2.0f && Mathf.Abs(vDeltaPos.y) <= worldTrap.m_fSize / 2.0f)
                {
                    doTrapHit(goTrapSpr);
                }
            }
        }
    }

    /// <summary>
    /// Finds the sprite node whose id matches iSprId and reads its texture name. It creates an
    /// effect under goParent at local origin and unit scale, adds a fresh GameSprite to its
    /// m_goSpr, and starts strAction playing. The effect is returned to the caller.
    /// </summary>
    protected GameObject getTrapEffectSpr(int iSprId, GameObject goParent, string strAction)
    {
        XmlNode node = XMLManager.getInstance().getElementById(m_xmlTrapRoot, iSprId.ToString());
        string strTexName = node.Attributes["tex_name"].Value;

        GameObject goTrapEffect = Instantiate(m_goTrapEffectSprPrefab, 
                                              new Vector3(0.0f, 0.0f, 0.0f), 
                                              Quaternion.identity);

        goTrapEffect.GetComponent<Transform>().parent = goParent.GetComponent<Transform>();
        goTrapEffect.GetComponent<Transform>().localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        goTrapEffect.GetComponent<Transform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);

        WorldTrapEffect worldTrapEffect = goTrapEffect.GetComponent<WorldTrapEffect>();
        GameSprite sprite = worldTrapEffect.m_goSpr.AddComponent<GameSprite>();
        sprite.m_strAction = strAction;
        sprite.initSprite(node, UpdateManager.getInstance().getSpriteAsset(strTexName));
        sprite.play();

        return goTrapEffect;
    }

    /// <summary>
    /// A cannon builds up period time only while in End. When the period passes, it enters Trap,
    /// clears m_iHitNum and schedules m_iReleaseNum shots, each on its own TweenNode with a random
    /// 0 to 1 second delay. There is no Trap branch here; the trap goes back to End only when
    /// initCannonRelease has counted every shot.
    /// </summary>
    protected void doCannonAction(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();

        if(worldTrap.m_trapState == WorldTrap.TrapState.End)
        {//idle state
            worldTrap.m_fPeriodElapseTime += m_fElapseTime;

            if(worldTrap.m_fPeriodElapseTime >= worldTrap.m_fPeriod)
            {
                worldTrap.m_fPeriodElapseTime = 0.0f;
                worldTrap.m_trapState = WorldTrap.TrapState.Trap;
                worldTrap.m_iHitNum = 0;

                RoomData roomData = worldTrap.m_roomData;
                int iPosX = 0;
                int iPosY = 0;
                int i = 0;
                // All the callbacks below share this one captured variable. Each takes the current
                // value and then adds one, so release slots 0, 1, 2 ... are used in the order the
                // delays run out. m_listRelease must hold at least m_iReleaseNum objects.
                int iReleaseNum = 0;
                float fTime = 0.0f;

                for(i = 0; i < worldTrap.m_iReleaseNum; i++)
                {
                    fTime = UnityEngine.Random.Range(0.0f, 1.0f);
                    goTrapSpr.AddComponent<TweenNode>().setDelay(fTime).addEndCallback((gameObject2) =>
                    {
                        // Unity's integer Random.Range excludes its maximum, so the offset runs
                        // from 0 to W-2. For example, a room at x 10 with width 5 gives cells 10
                        // to 13.
                        iPosX = roomData.m_iRoomX + UnityEngine.Random.Range(0, roomData.m_iRoomW - 1);
                        iPosY = roomData.m_iRoomY + UnityEngine.Random.Range(0, roomData.m_iRoomH - 1);
                        initCannonRelease(goTrapSpr, iReleaseNum, iPosX, iPosY);

                        iReleaseNum++;
                    });
                }
            }
        }
    }

    /// <summary>
    /// Runs one cannon shot in stages. The shot becomes active in its "delay" action, is placed on
    /// its cell, and its direction marker is raised to z -5. After m_fDelay the marker drops to z
    /// -400 and the "release" action plays. When release ends, the shot tests for a hit and counts
    /// itself. The "hit" action then plays, and when that ends the shot is parked and deactivated.
    /// </summary>
    protected void initCannonRelease(GameObject goTrapSpr, int iReleaseNum, int iPosX, int iPosY)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
        GameObject goReleaseSpr = worldTrap.m_listRelease[iReleaseNum];
        goReleaseSpr.SetActive(true);

        WorldTrapEffect worldTrapEffect = goReleaseSpr.GetComponent<WorldTrapEffect>();
        GameSprite gameSprite = worldTrapEffect.m_goSpr.GetComponent<GameSprite>();
        gameSprite.changeAction("delay");
        gameSprite.play();

        // z = -row / cellSize orders depth by row. For example, row 3 with cell size 64 gives z =
        // -0.046875.
        goReleaseSpr.GetComponent<Transform>().localPosition = new Vector3(iPosX * m_fCellSize, -iPosY * m_fCellSize, -iPosY / m_fCellSize);

        Vector3 vDirectPos = worldTrapEffect.m_goDirect.GetComponent<Transform>().localPosition;
        vDirectPos.z = -5.0f;
        worldTrapEffect.m_goDirect.GetComponent<Transform>().localPosition = vDirectPos;

        goReleaseSpr.AddComponent<TweenNode>().setDelay(worldTrap.m_fDelay).addEndCallback((gameObject2) =>
        {
            vDirectPos = worldTrapEffect.m_goDirect.GetComponent<Transform>().localPosition;
            vDirectPos.z = -400.0f;
            worldTrapEffect.m_goDirect.GetComponent<Transform>().localPosition = vDirectPos;

            // Registered before the release action starts, so this hit test runs once that
            // animation finishes.
            gameSprite.addEndCallback((gameObject3) => 
            {
                Vector3 vDeltaPos = getTargetDeltaPos(goReleaseSpr);
                float fDeltaDist = VectorMath.getInstance().magnitude(vDeltaPos);

                // A shot hits when the player is within a circle of radius m_fSize / 2 around the
                // shot's cell position.
                if(fDeltaDist <= (worldTrap.m_fSize / 2.0f))
                {
                    doTrapHit(goTrapSpr);
                }

                // Every finished shot is counted, hit or miss. After the last one, the cannon goes
                // back to End and its period timer starts again.
                if(++worldTrap.m_iHitNum >= worldTrap.m_iReleaseNum)
                {
                    worldTrap.m_trapState = WorldTrap.TrapState.End;
                }

                gameSprite.addEndCallback((gameObject4) =>
                {
                    // The shot is moved far off and disabled so a later volley can reuse its slot
                    // through SetActive(true).
                    goReleaseSpr.GetComponent<Transform>().localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
                    gameSprite.changeAction("delay");
                    goReleaseSpr.SetActive(false);
                });
                
                gameSprite.changeAction("hit");
            });

            changeAction(goReleaseSpr, "release", worldTrap.m_fSprSpeed);
        });
    }

    /// <summary>
    /// A rock or tree rolls across from its start cell. When its period passes, the trap object is
    /// put back on its grid cell and enters Trap. Each tick it moves speed / 60 along its direction
    /// and tests for a hit. When the remaining distance is less than one step, that last partial
    /// step is dropped, and the trap is pushed to z 5000 and returns to End.
    /// </summary>
    protected void doRockAction(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();

        if(worldTrap.m_trapState == WorldTrap.TrapState.End)
        {//idle state
            worldTrap.m_fPeriodElapseTime += m_fElapseTime;

            if(worldTrap.m_fPeriodElapseTime >= worldTrap.m_fPeriod)
            {
                worldTrap.m_fPeriodElapseTime = 0.0f;
                // The trap object itself moves during a roll, so each period starts by putting it
                // back on its cell, with the same row-based depth as the cannon shots.
                goTrapSpr.GetComponent<Transform>().localPosition = new Vector3(worldTrap.m_iPosX * m_fCellSize, -worldTrap.m_iPosY * m_fCellSize, -worldTrap.m_iPosY / m_fCellSize);
                worldTrap.m_trapState = WorldTrap.TrapState.Trap;
            }
        }
        else if(worldTrap.m_trapState == WorldTrap.TrapState.Trap)
        {
            float fDistance = worldTrap.m_fSpeed / m_fFps;
            if(fDistance > (worldTrap.m_fDistance - worldTrap.m_fElapseDistance))
            {
                worldTrap.m_fElapseDistance = 0.0f;
                Vector3 vLocalPos = goTrapSpr.GetComponent<Transform>().localPosition;
                // Only depth changes. x and y stay at the end point until the next period resets
                // them.
                vLocalPos.z = 5000.0f;
                goTrapSpr.GetComponent<Transform>().localPosition = vLocalPos;
                worldTrap.m_trapState = WorldTrap.TrapState.End;
            }
            else
            {
                worldTrap.m_fElapseDistance += fDistance;
                Vector3 vDownDir = new Vector3(0.0f, -1.0f, 0.0f);
                string strDirect = worldTrap.m_strDirect;
                float fRotate = 0.0f;

                // Any other direction, including one not listed, keeps 0 and rolls along the plain
                // down vector.
                if(strDirect.Equals("right"))
                {
                    fRotate = 90.0f;
                }
                else if(strDirect.Equals("bot"))
                {
                    fRotate = 180.0f;
                }
                else if(strDirect.Equals("left"))
                {
                    fRotate = -90.0f;
                }

                Vector3 vAtkDir = VectorMath.getInstance().rotate(vDownDir, fRotate);
                vAtkDir = VectorMath.getInstance().normalize(vAtkDir);
                Vector3 vLocalPos = goTrapSpr.GetComponent<Transform>().localPosition;
                vLocalPos.x += vAtkDir.x * fDistance;
                vLocalPos.y -= vAtkDir.y * fDistance;
                goTrapSpr.GetComponent<Transform>().localPosition = vLocalPos;

                Vector3 vDeltaPos = getTargetDeltaPos(goTrapSpr);

                // A ROCK hits within a circle of radius m_fSize / 2. A TREE hits within a box
                // m_fSize wide in x and one cell tall. A type holding both names is tested as
                // ROCK.
                if(worldTrap.m_strType.IndexOf("ROCK") != -1)
                {
                    float fDeltaDist = VectorMath.getInstance().magnitude(vDeltaPos);

                    if(fDeltaDist <= (worldTrap.m_fSize / 2.0f))
                    {
                        doTrapHit(goTrapSpr);
                    }
                }
                else if(worldTrap.m_strType.IndexOf("TREE") != -1)
                {
                    if(Mathf.Abs(vDeltaPos.x) <= worldTrap.m_fSize / 2.0f && Mathf.Abs(vDeltaPos.y) <= m_fCellSize / 2.0f)
                    {
                        doTrapHit(goTrapSpr);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A blade spins every tick by speed / 60 degrees. It has no period or state. When the player
    /// is within m_fDistance of the trap's center, the offset is rotated into each of four frames
    /// 90 degrees apart. It counts as a hit if any frame puts the player within m_fSize / 2 of that
    /// arm's axis. The loop stops after the first hit, so the trap hits at most once per tick.
    /// </summary>
    protected void doBladeAction(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
        float fRotate = worldTrap.m_fSpeed / m_fFps;
        worldTrap.m_fRotate += fRotate;
        // C#'s % keeps the angle in [0, 360) for a positive speed. A negative speed gives negative
        // remainders.
        worldTrap.m_fRotate %= 360.0f;
        // The angle is negated here, as fDegree is in the hit test below, so the drawn blade and
        // the tested arms turn together.
        worldTrap.m_goBladeTrap.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-worldTrap.m_fRotate, Vector3.forward);

        Vector3 vDeltaPos = getTargetDeltaPos(goTrapSpr);
        float fDeltaDist = VectorMath.getInstance().magnitude(vDeltaPos);

        if(fDeltaDist <= worldTrap.m_fDistance)
        {
            Vector3 vNewDeltaPos = new Vector3();
            int i = 0;
            float fDegree = 0.0f;
            
            for(i = 0; i < 4; i++)
            {
                fDegree = worldTrap.m_fRotate + (i * 90.0f);
                vNewDeltaPos = VectorMath.getInstance().rotate(vDeltaPos, -fDegree);

                if(Mathf.Abs(vNewDeltaPos.x) <= worldTrap.m_fSize / 2.0f) 
                {
                    doTrapHit(goTrapSpr);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Expects goTrapSpr to carry a WorldTrapEffect whose m_goSpr already has a GameSprite. It
    /// switches that sprite to strAction at fSpeed and starts it playing.
    /// </summary>
    protected void changeAction(GameObject goTrapSpr, string strAction, float fSpeed)
    {
        WorldTrapEffect worldTrapEffect = goTrapSpr.GetComponent<WorldTrapEffect>();
        GameSprite gameSprite = worldTrapEffect.m_goSpr.GetComponent<GameSprite>();
        gameSprite.changeAction(strAction, fSpeed);
        gameSprite.play();
    }

    /// <summary>
    /// A shot trap waits its period while in End, then enters Trap, clears its delay timer and
    /// plays "release" on the child effect. An end callback resets the sprite and returns the trap
    /// to End. While in Trap, hits are tested only once m_fDelay has passed, so the damage window
    /// runs from the delay until the animation ends.
    /// </summary>
    protected void doShotAction(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
        if(worldTrap.m_trapState == WorldTrap.TrapState.End)
        {//idle state
            worldTrap.m_fPeriodElapseTime += m_fElapseTime;

            if(worldTrap.m_fPeriodElapseTime >= worldTrap.m_fPeriod)
            {
                worldTrap.m_fPeriodElapseTime = 0.0f;
                worldTrap.m_fDelayElapseTime = 0.0f;
                worldTrap.m_trapState = WorldTrap.TrapState.Trap;

                WorldTrapEffect worldTrapEffect = worldTrap.m_goReleaseTrap.GetComponentInChildren<WorldTrapEffect>();
                GameObject goTrapEffect = worldTrapEffect.gameObject;
                GameSprite gameSprite = worldTrapEffect.m_goSpr.GetComponent<GameSprite>();

                gameSprite.addEndCallback((gameObject2) => 
                {
                    gameSprite.reset();
                    worldTrap.m_trapState = WorldTrap.TrapState.End;
                });

                changeAction(goTrapEffect, "release", worldTrap.m_fSprSpeed);
            }
        }
        else if(worldTrap.m_trapState == WorldTrap.TrapState.Trap)
        {
            worldTrap.m_fDelayElapseTime += m_fElapseTime;

            if(worldTrap.m_fDelayElapseTime >= worldTrap.m_fDelay)
            {
                Vector3 vDeltaPos = getTargetDeltaPos(goTrapSpr);
                float fDeltaDist = VectorMath.getInstance().magnitude(vDeltaPos);

                string strDirect = worldTrap.m_strDirect;
                float fRotate = 0.0f;

                if(strDirect.Equals("right"))
                {
                    fRotate = 90.0f;
                }
                else if(strDirect.Equals("bot"))
                {
                    fRotate = 180.0f;
                }
                else if(strDirect.Equals("left"))
                {
                    fRotate = -90.0f;
                }

                // Rotating by the negative of the direction angle brings the offset into the frame
                // of an unrotated trap.
                Vector3 vNewDeltaPos = VectorMath.getInstance().rotate(vDeltaPos, -fRotate);

                // The player must be within range, and y must be below 0 in that frame, so a
                // player on the other side of the trap is never hit. Within that half, the lane is
                // m_fSize wide.
                if(fDeltaDist <= worldTrap.m_fDistance && vNewDeltaPos.y < 0.0f)
                {
                    if(Mathf.Abs(vNewDeltaPos.x) <= worldTrap.m_fSize / 2.0f)
                    {
                        doTrapHit(goTrapSpr);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A pool is always active. Its area is a fixed two-by-two-cell rectangle that starts half a
    /// cell before the trap's cell. For example, cell (3, 4) with size 64 covers x 160 to 288 and y
    /// 224 to 352. A player at local (200, -300) flips to (200, 300), which is inside. Only the
    /// doTrapHit cooldown limits repeat damage.
    /// </summary>
    protected void doPoolAction(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
        Rect rc = new Rect(worldTrap.m_iPosX - 0.5f, worldTrap.m_iPosY - 0.5f, 2, 2);
        rc = new Rect(rc.xMin * m_fCellSize, rc.yMin * m_fCellSize, rc.width * m_fCellSize, rc.height * m_fCellSize);
        Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0.0f);

        if(rc.Contains(vPlayerPos) == true)
        {
            doTrapHit(goTrapSpr);
        }
    }

    /// <summary>
    /// A nail uses the same timing as a shot trap: a period wait, then "release", then a return to
    /// End when the animation ends. Its area is the same two-by-two-cell rectangle as a pool, but
    /// it can hit only after m_fDelay inside each release.
    /// </summary>
    protected void doNailAction(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();

        if(worldTrap.m_trapState == WorldTrap.TrapState.End)
        {//idle state
            worldTrap.m_fPeriodElapseTime += m_fElapseTime;

            if(worldTrap.m_fPeriodElapseTime >= worldTrap.m_fPeriod)
            {
                worldTrap.m_fPeriodElapseTime = 0.0f;
                worldTrap.m_fDelayElapseTime = 0.0f;
                worldTrap.m_trapState = WorldTrap.TrapState.Trap;

                WorldTrapEffect worldTrapEffect = worldTrap.m_goReleaseTrap.GetComponentInChildren<WorldTrapEffect>();
                GameObject goTrapEffect = worldTrapEffect.gameObject;
                GameSprite gameSprite = worldTrapEffect.m_goSpr.GetComponent<GameSprite>();

                gameSprite.addEndCallback((gameObject2) => 
                {
                    gameSprite.reset();
                    worldTrap.m_trapState = WorldTrap.TrapState.End;
                });

                changeAction(goTrapEffect, "release", worldTrap.m_fSprSpeed);
            }
        }
        else if(worldTrap.m_trapState == WorldTrap.TrapState.Trap)
        {
            worldTrap.m_fDelayElapseTime += m_fElapseTime;

            if(worldTrap.m_fDelayElapseTime >= worldTrap.m_fDelay)
            {
                Rect rc = new Rect(worldTrap.m_iPosX - 0.5f, worldTrap.m_iPosY - 0.5f, 2, 2);
                rc = new Rect(rc.xMin * m_fCellSize, rc.yMin * m_fCellSize, rc.width * m_fCellSize, rc.height * m_fCellSize);
                Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
                vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0.0f);

                if(rc.Contains(vPlayerPos) == true)
                {
                    doTrapHit(goTrapSpr);
                }
            }
        }
    }

    /// <summary>
    /// Returns player minus trap, using both localPositions with y flipped into row-down space. A
    /// positive y means the player is on a lower row than the trap. Both objects must be positioned
    /// in the same parent space for the result to hold.
    /// </summary>
    protected Vector3 getTargetDeltaPos(GameObject goTrapSpr)
    {
        Vector3 vTargetPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
        vTargetPos = new Vector3(vTargetPos.x, -vTargetPos.y, 0.0f);
        Vector3 vTrapPos = goTrapSpr.GetComponent<Transform>().localPosition;
        vTrapPos = new Vector3(vTrapPos.x, -vTrapPos.y, 0.0f);
        Vector3 vDeltaPos = VectorMath.getInstance().minus(vTargetPos, vTrapPos);

        return vDeltaPos;
    }

    /// <summary>
    /// This is the single entry point for every trap's hit, and it acts at most once per m_fAtkSpd
    /// seconds per trap. For example, with 0.5, a player standing in a pool takes damage on the
    /// first tick after each 0.5 s builds up. Attack time keeps building even while the trap is
    /// idle, so first contact can hit at once.
    /// </summary>
    protected void doTrapHit(GameObject goTrapSpr)
    {
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();

        if(worldTrap.m_fAttackElapseTime >= worldTrap.m_fAtkSpd)
        {
            worldTrap.m_fAttackElapseTime = 0.0f;
            doTrapDamage(goTrapSpr);

            // The buff goes on the player's current team data only if no buff with the same id is
            // there. It is skipped along with the damage while the trap is cooling down.
            if(worldTrap.m_xmlBuff != null)
            {
                BuffData buffData = SkillManager.getInstance().getBuffData(worldTrap.m_xmlBuff);
                WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
                TeamData teamData = worldPlayer.m_baseTeamData;
                TeamData teamCur = teamData.m_curData;

                if(isBuffData(teamCur, buffData) == false)
                {
                    teamCur.m_listBuff.Add(buffData);
                }
            }
        }
    }

    /// <summary>
    /// Does a linear search that compares only m_iBuffId.
    /// </summary>
    protected bool isBuffData(TeamData teamData, BuffData buffDataB)
    {
        int i;
        int nCount = teamData.m_listBuff.Count;
        BuffData buffData = null;

        for(i = 0; i < nCount; i++)
        {
            buffData = teamData.m_listBuff[i];

            if(buffData.m_iBuffId == buffDataB.m_iBuffId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// m_strHp is either a percentage of max HP or a flat amount. For example, "15%" with max HP
    /// 800 gives 120, and "37.9" gives 37 after flooring. Any hit does at least 1 damage.
    /// </summary>
    protected void doTrapDamage(GameObject goTrapSpr)
    {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData teamData = worldPlayer.m_baseTeamData;
        TeamData teamCur = teamData.m_curData;
        float fRandNum = 0.0f; 

        float fTotalDmg = 0.0f;
        WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();

        if(worldTrap.m_strHp.IndexOf("%") != -1)
        {
            // The invariant culture makes "." the decimal point whatever the device locale.
            fTotalDmg = teamCur.m_fMaxHp * float.Parse(worldTrap.m_strHp.Replace("%", string.Empty), CultureInfo.InvariantCulture) / 100.0f;
        }
        else
        {
            fTotalDmg = float.Parse(worldTrap.m_strHp, CultureInfo.InvariantCulture);
        }
        
        int iTotalDmg = Mathf.FloorToInt(fTotalDmg);
		iTotalDmg = Mathf.Max(1, iTotalDmg);

        // HP and damage text are still updated after death. The death effect runs only once,
        // guarded by m_bDead.
        teamCur.m_fHp -= iTotalDmg;
        showDmgText(iTotalDmg);

        if(teamCur.m_fHp <= 0)
        {
            if(worldPlayer.m_bDead == false)
            {
                worldPlayer.m_bDead = true;
                showDeadEffect();
            }
        }
        else
        {
            showHurtEffect();

            if(worldTrap.m_fPush != 0) 
            {
                // The roll rounds to a whole number from 1 to 100, so a push value of 30 pushes on
                // about 30 percent of surviving hits.
                fRandNum = Mathf.RoundToInt(UnityEngine.Random.Range(1.0f, 100.0f));

                if(fRandNum <= worldTrap.m_fPush)
                {
                    pushPlayer(goTrapSpr, worldTrap.m_fPushDis);
                }
            }
        }
    }

    /// <summary>
    /// Tints the player sprite red and adds a defend effect on m_goEffect at z -400. When its
    /// animation ends, the effect is destroyed and the tint returns to white.
    /// </summary>
    protected void showHurtEffect()
    {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        GeneralManager.getInstance().setColor(worldPlayer.m_goSpr, 1.0f, 0.0f, 0.0f, 1.0f);

        GameObject goDefendSpr = Instantiate(m_goDefendSprPrefab, 
                                              new Vector3(0.0f, 0.0f, 0.0f), 
                                              Quaternion.identity);

        goDefendSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDefendSpr.GetComponent<Transform>().localPosition = new Vector3(0.0f, 0.0f, -400.0f);
        goDefendSpr.GetComponent<Transform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);

        GameSprite sprite = goDefendSpr.GetComponentInChildren<GameSprite>();
        sprite.addEndCallback((gameObject2) => 
        {
            Destroy(goDefendSpr);
            GeneralManager.getInstance().setColor(worldPlayer.m_goSpr, 1.0f, 1.0f, 1.0f, 1.0f);
        });
    }

    /// <summary>
    /// The offset from trap to player is not normalized, so a player farther from the trap center
    /// is pushed harder. For example, an offset of (32, -10) with fPushDis 0.5 adds x +16 and y +5,
    /// with y flipped back to local space.
    /// </summary>
    protected void pushPlayer(GameObject goTrapSpr, float fPushDis)
    {
        Vector3 vDeltaPos = getTargetDeltaPos(goTrapSpr);
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        worldPlayer.m_vPush.x += vDeltaPos.x * fPushDis;
        worldPlayer.m_vPush.y -= vDeltaPos.y * fPushDis;
    }

    /// <summary>
    /// Collects every wall, across all cached rooms, whose world rectangle overlaps rcBounds. Walls
    /// are returned in room order.
    /// </summary>
    protected List<WallBounds> getWallCollision(Rect rcBounds)
    {
        List<WallBounds> listCollision = new List<WallBounds>();
        int i,j;
        RoomData roomData = null;
        WallBounds wallBounds = null;
        int nRoomCount = m_listRoom.Count;
        int nCount = 0;

        for(i = 0; i < nRoomCount; i++)
        {
            roomData = m_listRoom[i];
            nCount = roomData.m_listWallBounds.Count;

            for(j = 0; j < nCount; j++)
            {
                wallBounds = roomData.m_listWallBounds[j];

                if(wallBounds.m_rcWorldBounds.Overlaps(rcBounds) == true)
                {
                    listCollision.Add(wallBounds);
                }
            }
        }

        return listCollision;
    }

    /// <summary>
    /// Builds a one-cell box centered on the position in row-down space and pushes it out of each
    /// overlapping wall. Which edge midpoint lies inside the wall decides the direction, tested
    /// top, right, bottom, left, with one push per wall. The walls are found once against the
    /// starting box. Example: cell 64 at (100, -200) gives y 168 to 232. A wall whose yMax is 180
    /// pushes it 13, so the result is (100, -213, z).
    /// </summary>
    protected Vector3 getLimitPos(Vector3 vLocalPos)
    {
        Rect rcBounds = new Rect(vLocalPos.x - m_fCellSize / 2.0f,
                                 -vLocalPos.y - m_fCellSize / 2.0f,
                                 m_fCellSize,
                                 m_fCellSize);

        List<WallBounds> listCollision = getWallCollision(rcBounds);
        int i;
        float fPushAmount = 0.0f;
        WallBounds wallBounds = null;
        int nCount = listCollision.Count;

        for(i = 0; i < nCount; i++)
        {
            wallBounds = listCollision[i];

            if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcBounds.center.x, rcBounds.yMin)) == true)
            {
                // The +1 leaves the box one unit clear of the wall rather than touching its edge.
                fPushAmount = wallBounds.m_rcWorldBounds.yMax - rcBounds.yMin + 1;
                rcBounds.y += fPushAmount;
            }
            else if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcBounds.xMax, rcBounds.center.y)) == true)
            {
                fPushAmount = rcBounds.xMax - wallBounds.m_rcWorldBounds.xMin + 1;
                rcBounds.x -= fPushAmount;
            }
            else if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcBounds.center.x, rcBounds.yMax)) == true)
            {
                fPushAmount = rcBounds.yMax - wallBounds.m_rcWorldBounds.yMin + 1;
                rcBounds.y -= fPushAmount;
            }
            else if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcBounds.xMin, rcBounds.center.y)) == true)
            {
                fPushAmount = wallBounds.m_rcWorldBounds.xMax - rcBounds.xMin + 1;
                rcBounds.x += fPushAmount;
            }
        }

        return new Vector3(rcBounds.center.x, -rcBounds.center.y, vLocalPos.z);
    }

    /// <summary>
    /// Hides the player sprite and plays a death effect on m_goEffect, which is destroyed when its
    /// animation ends. The sprite stays hidden.
    /// </summary>
    protected void showDeadEffect()
    {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
        worldPlayer.m_goSpr.SetActive(false);

        GameObject goDeadSpr = Instantiate(m_goDeadSprPrefab, 
                                              new Vector3(0.0f, 0.0f, 0.0f), 
                                              Quaternion.identity);

        goDeadSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDeadSpr.GetComponent<Transform>().localPosition = new Vector3(0.0f, 0.0f, -400.0f);
        goDeadSpr.GetComponent<Transform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);

        GameSprite deadSpr = goDeadSpr.GetComponentInChildren<GameSprite>();

        deadSpr.addEndCallback((gameObject2) => 
        {
            Destroy(goDeadSpr);
        });
    }

    /// <summary>
    /// Spawns floating damage text above the player's effect node. Damage under 1000 keeps the
    /// prefab color at size 5, 1000 or more turns yellow at size 7, and 10000 or more turns red at
    /// size 9. The text then tweens posY between 90 and 150 over half a second and is destroyed.
    /// </summary>
    protected void showDmgText(int iTotalDmg)
    {
        WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();

        GameObject goDmgText = Instantiate(m_goDmgTextPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
        goDmgText.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
        goDmgText.GetComponent<Transform>().localPosition = new Vector3(0.0f, 115.0f, -400.0f);
        goDmgText.GetComponent<Transform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);

        TextMesh sText = goDmgText.GetComponentInChildren<TextMesh>();
        sText.characterSize = 5.0f;

        if(iTotalDmg >= 10000)
        {
            sText.characterSize = 9;
            GeneralManager.getInstance().setColor(sText.gameObject, 1.0f, 0.0f, 0.0f, 1.0f);
        }
        else if(iTotalDmg >= 1000)
        {
            sText.characterSize = 7.0f;
            GeneralManager.getInstance().setColor(sText.gameObject, 1.0f, 1.0f, 0.0f, 1.0f);
        }

        sText.text = iTotalDmg.ToString();

        goDmgText.AddComponent<TweenNode>().addParams("posY", 90.0f, 150.0f).setDuration(0.5f).addEndCallback((gameObject2) => 
        {
            Destroy(goDmgText);
        });
    }
}
