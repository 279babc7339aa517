/*
 * Runs the world-map traps every frame and applies their hits to the player. A host calls
 * doProcess with the frame time. Once the battle, map, monster and player components on the same
 * GameObject report Ready, it copies shared map data and then walks the map's current trap list
 * each call, sending each trap to a per-kind routine chosen by substrings of its type string. Most
 * kinds cycle between End and Trap states stored on WorldTrap, counting period and delay time, and
 * test the player's position against a shape. Every hit goes through doTrapHit, which applies a
 * per-trap cooldown, damage, an optional buff and visual feedback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;

public class TrapHandler : MonoBehaviour {
	/// <summary>
	/// Init until doProcess first finds every dependency Ready, then Ready; nothing sets it back to
	/// Init.
	/// </summary>
	public enum State{
		Init,
		Ready
	}
	/// <summary>
	/// Holds the map's current trap list; it is read again from GameMap on every Ready frame, so a
	/// list that GameMap replaces is picked up at once.
	/// </summary>
	protected List<GameObject> m_listTrap;

	protected GameBattle m_gameBattle;
	protected GameMap m_gameMap;
	protected MonsterMap m_monsterMap;
	protected PlayerMap m_playerMap;

	/// <summary>
	/// Frame time from the latest doProcess call. It is stored even while paused, but trap timers
	/// only advance when processing goes on past the checks.
	/// </summary>
	protected float m_fElapseTime;
	protected float m_fCellSize;
	protected GameObject m_goPlayerSpr;
	/// <summary>
	/// Movement and rotation speeds are divided by this, so each processed frame moves a trap
	/// speed/60 units no matter how long the frame took; speed 120 gives 2 units per frame.
	/// </summary>
	protected float m_fFps = 60;
	protected List<RoomData> m_listRoom;
	protected GameObject m_goWorldScene;
	protected XmlNode m_xmlTrapRoot;

	public State m_state = State.Init;
	protected GameObject m_goDmgTextPrefab;
	protected GameObject m_goDefendSprPrefab;
	protected GameObject m_goDeadSprPrefab;
	protected GameObject m_goTrapEffectSprPrefab;
	/// <summary>
	/// The sibling components must sit on this same GameObject, or doProcess fails on its first
	/// checks.
	/// </summary>
	protected void Start () {
		m_goTrapEffectSprPrefab = Resources.Load<GameObject>("Prefabs/World/TrapEffectSpr");
		m_goDmgTextPrefab = Resources.Load<GameObject>("Prefabs/World/DmgText");
		m_goDefendSprPrefab = Resources.Load<GameObject>("Prefabs/World/DefendSpr");
		m_goDeadSprPrefab = Resources.Load<GameObject>("Prefabs/World/DeadSpr");
		m_gameBattle = this.gameObject.GetComponent<GameBattle>();
		m_gameMap = this.gameObject.GetComponent<GameMap>();
		m_monsterMap = this.gameObject.GetComponent<MonsterMap>();
		m_playerMap = this.gameObject.GetComponent<PlayerMap>();
	}
	public void doProcess(float fElapseTime){
		m_fElapseTime = fElapseTime;

		// These checks return before the Init branch, so map data is cached only once all four
		// components are Ready.
		if(m_gameBattle.m_bPause){
			return;
		}
		if(m_gameBattle.m_state!=GameBattle.State.Ready){
			return;
		}
		if(m_gameMap.m_state!=GameMap.State.Ready){
			return;
		}
		if(m_monsterMap.m_state!=MonsterMap.State.Ready){
			return;
		}
		if(m_playerMap.m_state!=PlayerMap.State.Ready){
			return;
		}
		// Caches the player sprite, cell size, rooms, world scene and trap XML from the map and
		// player once.
		if(m_state==State.Init){
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_listTrap = m_gameMap.m_listCurTrap;
			m_fCellSize = m_gameMap.m_fCellSize;
			m_listRoom = m_gameMap.m_listRoom;
			m_goWorldScene = m_gameMap.m_goWorldScene;
			m_xmlTrapRoot = m_gameMap.m_xmlTrapRoot;
			m_state = State.Ready;
		}
		if(m_state==State.Ready){

			// Reads the list again every frame; only this field is refreshed, the other cached
			// values stay as first read.
			m_listTrap = m_gameMap.m_listCurTrap;
			handleWorldTrap();
		}
	}
	protected void handleWorldTrap(){
		// Every trap's attack timer advances each frame whatever its kind, so doTrapHit's cooldown
		// keeps running while a trap is idle. Matching is by substring in this order, so a type
		// holding both BLADE and SAW is run as a blade. A type matching none only has its attack
		// timer advanced.
		int i = 0;
		int iListLen = m_listTrap.Count;
		GameObject goTrapSpr=null;
		WorldTrap worldTrap = null;
		for(i=0;i<iListLen;i++){

			goTrapSpr = m_listTrap[i];
			worldTrap = goTrapSpr.GetComponent<WorldTrap>();
			worldTrap.m_fAttackElapseTime+=m_fElapseTime;
			if(worldTrap.m_strType.IndexOf("BLADE")!=-1){
				doBladeAction(goTrapSpr);
			} else if(worldTrap.m_strType.IndexOf("SHOT")!=-1){
				doShotAction(goTrapSpr);
			} else if(worldTrap.m_strType.IndexOf("NAIL")!=-1){
				doNailAction(goTrapSpr);
			} else if(worldTrap.m_strType.IndexOf("POOL")!=-1){
				doPoolAction(goTrapSpr);
			} else if(worldTrap.m_strType.IndexOf("ROCK")!=-1 || worldTrap.m_strType.IndexOf("TREE")!=-1){
				doRockAction(goTrapSpr);
			} else if(worldTrap.m_strType.IndexOf("CANNON")!=-1){
				doCannonAction(goTrapSpr);
			} else if(worldTrap.m_strType.IndexOf("SAW")!=-1){
				doSawAction(goTrapSpr);
			}
		}
	}
	/// <summary>
	/// In End the saw waits m_fPeriod, flips m_bReverse and starts a sweep; in Trap it moves the
	/// blade child by speed/60 per frame along a direction from VectorMath rotating (0,-1,0). For
	/// "right" the angle is 90 outward and -90 back, for "bot" 180 outward and 0 back, and any
	/// other direction keeps 0.
	/// </summary>
	protected void doSawAction(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		if(worldTrap.m_trapState==WorldTrap.TrapState.End){
			worldTrap.m_fPeriodElapseTime+=m_fElapseTime;
			if(worldTrap.m_fPeriodElapseTime>=worldTrap.m_fPeriod){
				worldTrap.m_fPeriodElapseTime = 0;
				worldTrap.m_bReverse = !worldTrap.m_bReverse;
				worldTrap.m_trapState = WorldTrap.TrapState.Trap;
			}
		} else if(worldTrap.m_trapState==WorldTrap.TrapState.Trap){
			
			string strDirect = worldTrap.m_strDirect;
			float fRotate = 0;
			if(strDirect.Equals("right")){
				fRotate = worldTrap.m_bReverse?-90:90;
			} else if(strDirect.Equals("bot")){
				fRotate = worldTrap.m_bReverse?0:180;
			}
			Vector3 v = new Vector3(0,-1,0);
			Vector3 vDirect = VectorMath.getInstance().rotate(v,fRotate);
			vDirect = VectorMath.getInstance().normalize(vDirect);
			float fSpeed = worldTrap.m_fSpeed/m_fFps;
			// Ends the sweep when less than one step remains. With speed 300 and distance 100 the
			// step is 5: twenty frames reach 100, and the next frame finds 5 > 0 and snaps the
			// blade to local (0,0) on a reverse sweep or to the full offset outward. y is negated
			// to match the row-down convention used in the hit tests.
			if(fSpeed>worldTrap.m_fDistance-worldTrap.m_fElapseDistance){
				worldTrap.m_fElapseDistance = 0;
				Vector3 vTrap = worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition;
				vTrap.x = worldTrap.m_bReverse?0:vDirect.x*worldTrap.m_fDistance;
				vTrap.y = worldTrap.m_bReverse?0:-vDirect.y*worldTrap.m_fDistance;
				worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition = vTrap;
				worldTrap.m_trapState = WorldTrap.TrapState.End;
			} else {
				worldTrap.m_fElapseDistance+= fSpeed;
				Vector3 vTrap = worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition;
				vTrap.x+=vDirect.x*fSpeed;
				vTrap.y-=vDirect.y*fSpeed;
				worldTrap.m_goBladeTrap.GetComponent<Transform>().localPosition = vTrap;
			}
			// The blade's world position is brought into the world scene's local space, y is
			// negated, and it is moved half a cell along the sweep axis. The hit box is m_fSize
			// long on the sweep axis and one cell wide across it.
			Vector3 vWorld = worldTrap.m_goBladeTrap.GetComponent<Transform>().position;
			Vector3 vLocalTrap = m_goWorldScene.GetComponent<Transform>().InverseTransformPoint(vWorld);
			vLocalTrap = new Vector3(vLocalTrap.x,-vLocalTrap.y,0);
			if(strDirect.Equals("right")){
				vLocalTrap.x+=m_fCellSize/2;
			} else if(strDirect.Equals("bot")){
				vLocalTrap.y+=m_fCellSize/2;
			}
			Vector3 vLocalPlayer = m_goPlayerSpr.GetComponent<Transform>().localPosition;
			vLocalPlayer = new Vector3(vLocalPlayer.x,-vLocalPlayer.y,0);
			Vector3 vpt = VectorMath.getInstance().minus(vLocalPlayer, vLocalTrap);
			if(strDirect.Equals("right")){
				if(Mathf.Abs(vpt.x)<=worldTrap.m_fSize/2 && 
				   Mathf.Abs(vpt.y)<=m_fCellSize/2){
					doTrapHit(goTrapSpr);
				}
			} else if(strDirect.Equals("bot")){
				if(Mathf.Abs(vpt.x)<=m_fCellSize/2 && 
				   Mathf.Abs(vpt.y)<=worldTrap.m_fSize/2){
					doTrapHit(goTrapSpr);
				}
			}

		}
	}
	/// <summary>
	/// Finds the sprite definition by id in the trap XML and creates an effect under goParent at
	/// zero offset and unit scale. It then adds a new GameSprite to the effect's sprite child, sets
	/// strAction before initSprite, and plays it.
	/// </summary>
	protected GameObject getTrapEffectSpr(int iSprId, GameObject goParent, string strAction){

		XmlNode xmlSpr = XMLManager.getInstance().getElementById(m_xmlTrapRoot,iSprId+"");
		string strTexName = xmlSpr.Attributes["tex_name"].Value;
		GameObject goSpr = (GameObject)Instantiate(
			m_goTrapEffectSprPrefab,
			new Vector3(0,0,0),
			Quaternion.identity);
		goSpr.GetComponent<Transform>().parent = goParent.GetComponent<Transform>();
		goSpr.GetComponent<Transform>().localPosition = new Vector3(0,0,0);
		goSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		WorldTrapEffect trapEffect = goSpr.GetComponent<WorldTrapEffect>();
		GameSprite gameSpr = trapEffect.m_goSpr.AddComponent<GameSprite>();
		gameSpr.m_strAction = strAction;
		gameSpr.initSprite(xmlSpr,UpdateManager.getInstance().getSpriteAsset(strTexName));
		gameSpr.play();
		return goSpr;
	}
	/// <summary>
	/// Only End is handled here. When the period elapses the trap enters Trap, its hit count is
	/// reset, and m_iReleaseNum releases are scheduled, each on its own TweenNode with a random
	/// delay from 0 to 1 second. The return to End happens in initCannonRelease.
	/// </summary>
	protected void doCannonAction(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		if(worldTrap.m_trapState==WorldTrap.TrapState.End){
			worldTrap.m_fPeriodElapseTime+=m_fElapseTime;
			if(worldTrap.m_fPeriodElapseTime>=worldTrap.m_fPeriod){
				worldTrap.m_fPeriodElapseTime = 0;
				worldTrap.m_trapState = WorldTrap.TrapState.Trap;
				worldTrap.m_iHitNum = 0;
				RoomData roomData = worldTrap.m_roomData;
				int iPosX = 0;
				int iPosY = 0;
				int i = 0; 
				int iReleaseNum = 0;
				float fStart = 0;
				// The callbacks share the captured iPosX, iPosY and iReleaseNum locals.
				// iReleaseNum grows in firing order, so slots 0, 1, 2 of m_listRelease are used in
				// the order the random delays end. Random.Range with ints leaves out the maximum,
				// so a room 5 wide gives x offsets 0 to 3.
				for(i=0;i<worldTrap.m_iReleaseNum;i++){
					fStart = UnityEngine.Random.Range(0f,1f);
					goTrapSpr.AddComponent<TweenNode>().setDelay(fStart).addEndCallback((
						GameObject gameObject2)=>{
							iPosX = roomData.m_iRoomX + UnityEngine.Random.Range(0,roomData.m_iRoomW-1);
							iPosY = roomData.m_iRoomY + UnityEngine.Random.Range(0,roomData.m_iRoomH-1);
							initCannonRelease(goTrapSpr,iReleaseNum,iPosX,iPosY);
							iReleaseNum++;
						}
					);
				}			
			}
		}
	}
	/// <summary>
	/// Shows release slot iReleaseNum at the target cell in "delay" with its direction marker at z
	/// -5. After m_fDelay it moves the marker to z -400 and plays "release". When that animation
	/// ends, the player is tested within m_fSize/2 of the release, the slot is counted, "hit"
	/// plays, and then the slot is hidden. m_listRelease needs at least m_iReleaseNum entries.
	/// </summary>
	protected void initCannonRelease(GameObject goTrapSpr,int iReleaseNum,int iPosX,int iPosY){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		GameObject goReleaseSpr = worldTrap.m_listRelease[iReleaseNum];
		goReleaseSpr.SetActive(true);
		WorldTrapEffect trapEffect = goReleaseSpr.GetComponent<WorldTrapEffect>();
		GameSprite gameSpr = trapEffect.m_goSpr.GetComponent<GameSprite>();
		gameSpr.changeAction("delay");
		gameSpr.play();
		// z is -row/cellSize, so lower rows sit nearer in z; row 4 with cell 64 gives z -0.0625.
		goReleaseSpr.GetComponent<Transform>().localPosition = new Vector3(
			iPosX*m_fCellSize,
			-iPosY*m_fCellSize,
			-iPosY/m_fCellSize);
		Vector3 vDirectPos = trapEffect.m_goDirect.GetComponent<Transform>().localPosition;
		vDirectPos.z = -5;
		trapEffect.m_goDirect.GetComponent<Transform>().localPosition = vDirectPos;
		goReleaseSpr.AddComponent<TweenNode>().setDelay(worldTrap.m_fDelay).addEndCallback((
			GameObject gameObject2)=>{
				vDirectPos = trapEffect.m_goDirect.GetComponent<Transform>().localPosition;
				vDirectPos.z = -400;
				trapEffect.m_goDirect.GetComponent<Transform>().localPosition = vDirectPos;
				// This end callback is added before changeAction starts "release", so it runs when
				// the release animation finishes.
				gameSpr.addEndCallback((GameObject gameObject3)=>{
					Vector3 v = getTargetDeltaPos(goReleaseSpr);
					float fMag = VectorMath.getInstance().magnitude(v);
					if(fMag<=worldTrap.m_fSize/2){
						doTrapHit(goTrapSpr);
					}
					// Counts finished releases, not hits, so the cannon goes back to End only
					// after every scheduled release has resolved, whether or not the player was
					// struck.
					worldTrap.m_iHitNum++;
					if(worldTrap.m_iHitNum>=worldTrap.m_iReleaseNum){
						worldTrap.m_trapState = WorldTrap.TrapState.End;
					}
					gameSpr.addEndCallback((GameObject gameObject4)=>{
						// The slot is sent far away and set back to "delay" before it is
						// deactivated, so the next cycle can use it again.
						goReleaseSpr.GetComponent<Transform>().localPosition = new Vector3(5000,5000,5000);
						gameSpr.changeAction("delay");
						goReleaseSpr.SetActive(false);
					});
					gameSpr.changeAction("hit");

				});
				changeAction(goReleaseSpr,"release",worldTrap.m_fSprSpeed);
			});							
	}
	/// <summary>
	/// When the period elapses the object snaps back to its start cell (m_iPosX, m_iPosY) and rolls
	/// along m_strDirect by speed/60 per frame until m_fDistance is covered. ROCK hits within a
	/// radius of m_fSize/2. TREE uses an axis-aligned box m_fSize wide in x and one cell tall, and
	/// the box does not turn with the direction.
	/// </summary>
	protected void doRockAction(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		if(worldTrap.m_trapState==WorldTrap.TrapState.End){
			worldTrap.m_fPeriodElapseTime+=m_fElapseTime;
			if(worldTrap.m_fPeriodElapseTime>=worldTrap.m_fPeriod){
				worldTrap.m_fPeriodElapseTime = 0;
				goTrapSpr.GetComponent<Transform>().localPosition = new Vector3(
					worldTrap.m_iPosX*m_fCellSize,
					-worldTrap.m_iPosY*m_fCellSize,
					-worldTrap.m_iPosY/m_fCellSize);
				worldTrap.m_trapState = WorldTrap.TrapState.Trap;
			}
		} else if(worldTrap.m_trapState==WorldTrap.TrapState.Trap){
			float fSpeed = worldTrap.m_fSpeed/m_fFps;
			if(fSpeed>worldTrap.m_fDistance-worldTrap.m_fElapseDistance){
				worldTrap.m_fElapseDistance = 0;
				Vector3 vPos = goTrapSpr.GetComponent<Transform>().localPosition;
				// Only z changes here; x and y stay where the roll ended until the next period
				// puts the object back at its start.
				vPos.z = 5000;
				goTrapSpr.GetComponent<Transform>().localPosition = vPos;
				worldTrap.m_trapState = WorldTrap.TrapState.End;
			} else {
				worldTrap.m_fElapseDistance+=fSpeed;
				Vector3 vPos = new Vector3(0,-1,0);
				string strDirect = worldTrap.m_strDirect;
				float fRotate = 0;
				if(strDirect.Equals("right")){
					fRotate = 90;
				} else if(strDirect.Equals("bot")){
					fRotate = 180;
				}else if(strDirect.Equals("left")){
					fRotate = -90;
				}
				vPos = VectorMath.getInstance().rotate(vPos,fRotate);
				vPos = VectorMath.getInstance().normalize(vPos);
				Vector3 v = goTrapSpr.GetComponent<Transform>().localPosition;
				v.x+=vPos.x*fSpeed;
				v.y-=vPos.y*fSpeed;
				goTrapSpr.GetComponent<Transform>().localPosition = v;
				v = getTargetDeltaPos(goTrapSpr);
				if(worldTrap.m_strType.IndexOf("ROCK")!=-1){
					float fMag = VectorMath.getInstance().magnitude(v);
					if(fMag<=worldTrap.m_fSize/2){
						doTrapHit(goTrapSpr);
					}
				} else if(worldTrap.m_strType.IndexOf("TREE")!=-1){
					if(Mathf.Abs(v.x)<=worldTrap.m_fSize/2 && 
					   Mathf.Abs(v.y)<=m_fCellSize/2){
						doTrapHit(goTrapSpr);
					}
				}
			}
		}
	}
	/// <summary>
	/// Turns the blade child by speed/60 degrees every frame, wrapping at 360, and passes the angle
	/// negated to AngleAxis. A hit needs the player within m_fDistance of the centre, with the
	/// offset, rotated into one of four frames 90 degrees apart, within m_fSize/2 of that frame's y
	/// axis. The break keeps it to one doTrapHit per frame.
	/// </summary>
	protected void doBladeAction(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		float fSpeed = worldTrap.m_fSpeed/m_fFps;
		worldTrap.m_fRotate += fSpeed;
		worldTrap.m_fRotate%=360;
		worldTrap.m_goBladeTrap.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-worldTrap.m_fRotate, Vector3.forward);
		Vector3 v = getTargetDeltaPos(goTrapSpr);
		float fMag = VectorMath.getInstance().magnitude(v);
		if(fMag<=worldTrap.m_fDistance){
			int i = 0;
			Vector3 vRotate;
			float fRot = 0;
			for(i=0;i<4;i++){
				fRot = worldTrap.m_fRotate + i*90;
				vRotate = VectorMath.getInstance().rotate(v,-fRot);			
				if(Mathf.Abs(vRotate.x)<=worldTrap.m_fSize/2){
					doTrapHit(goTrapSpr);
					break;
				}
			}
		}
	}
	/// <summary>
	/// Switches the effect's sprite child to strAction at fSpeed and plays it. The effect object
	/// must carry WorldTrapEffect.
	/// </summary>
	protected void changeAction(GameObject goTrapSpr,string strAction,float fSpeed){
		WorldTrapEffect trapEffect = goTrapSpr.GetComponent<WorldTrapEffect>();
		GameSprite gameSpr =trapEffect.m_goSpr.GetComponent<GameSprite>();
		gameSpr.changeAction(strAction,fSpeed);
		gameSpr.play();
	}
	/// <summary>
	/// When the period elapses the trap enters Trap and plays "release" on the effect under
	/// m_goReleaseTrap. That animation's end callback resets the sprite and returns the trap to
	/// End, so Trap lasts as long as the animation.
	/// </summary>
	protected void doShotAction(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		if(worldTrap.m_trapState==WorldTrap.TrapState.End){
			worldTrap.m_fPeriodElapseTime+=m_fElapseTime;
			if(worldTrap.m_fPeriodElapseTime>=worldTrap.m_fPeriod){
				worldTrap.m_fPeriodElapseTime = 0;
				worldTrap.m_fDelayElapseTime = 0;
				worldTrap.m_trapState = WorldTrap.TrapState.Trap;
				WorldTrapEffect worldTrapEffect = worldTrap.m_goReleaseTrap.GetComponentInChildren<WorldTrapEffect>();
				GameObject goTrapEffect = worldTrapEffect.gameObject;
				GameSprite gameSpr = worldTrapEffect.m_goSpr.GetComponent<GameSprite>();
				gameSpr.addEndCallback((GameObject gameObject2)=>{
					gameSpr.reset();
					worldTrap.m_trapState = WorldTrap.TrapState.End;
				});
				changeAction(goTrapEffect,"release",worldTrap.m_fSprSpeed);		

			}
		} else if(worldTrap.m_trapState==WorldTrap.TrapState.Trap){
			// Hits count only after m_fDelay into Trap. The player must be within m_fDistance, and
			// after the offset is turned by -fRotate, must lie on its negative-y side within
			// m_fSize/2 across it, a beam along the direction.
			worldTrap.m_fDelayElapseTime+=m_fElapseTime;
			if(worldTrap.m_fDelayElapseTime>=worldTrap.m_fDelay){
				Vector3 vp = getTargetDeltaPos(goTrapSpr);
				float fMag = VectorMath.getInstance().magnitude(vp);
				
				string strDirect = worldTrap.m_strDirect;
				float fRotate = 0;
				if(strDirect.Equals("right")){
					fRotate = 90;
				} else if(strDirect.Equals("bot")){
					fRotate = 180;
				}else if(strDirect.Equals("left")){
					fRotate = -90;
				}
				Vector3 vr = VectorMath.getInstance().rotate(vp,-fRotate);			
				if(fMag<=worldTrap.m_fDistance && vr.y<0 && Mathf.Abs(vr.x)<=worldTrap.m_fSize/2){
					doTrapHit(goTrapSpr);
				}
			}
		}	
	}
	/// <summary>
	/// Has no state and is tested every frame; only the doTrapHit cooldown spaces out hits. The
	/// area is 2x2 cells starting half a cell before the trap's cell. Position (3,4) with cell 64
	/// gives x 160 to 288 and y 224 to 352, checked against the player with y negated.
	/// </summary>
	protected void doPoolAction(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		Rect rc = new Rect(worldTrap.m_iPosX-0.5f,worldTrap.m_iPosY-0.5f,2,2);		
		rc = new Rect(rc.xMin*m_fCellSize,rc.yMin*m_fCellSize,
		              rc.width*m_fCellSize,rc.height*m_fCellSize);
		Vector3 v = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		v = new Vector3(v.x,-v.y,0);
		if(rc.Contains(v)){
			doTrapHit(goTrapSpr);
		} 
	}
	/// <summary>
	/// Follows the shot cycle: the period opens Trap, and the end of the "release" animation resets
	/// the sprite and returns to End. The hit area is the pool's 2x2-cell rectangle, and it is
	/// checked only after m_fDelay into Trap.
	/// </summary>
	protected void doNailAction(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		if(worldTrap.m_trapState==WorldTrap.TrapState.End){
			worldTrap.m_fPeriodElapseTime+=m_fElapseTime;
			if(worldTrap.m_fPeriodElapseTime>=worldTrap.m_fPeriod){
				worldTrap.m_fPeriodElapseTime = 0;
				worldTrap.m_fDelayElapseTime = 0;
				worldTrap.m_trapState = WorldTrap.TrapState.Trap;
				WorldTrapEffect worldTrapEffect = worldTrap.m_goReleaseTrap.GetComponentInChildren<WorldTrapEffect>();
				GameObject goTrapEffect = worldTrapEffect.gameObject;
				GameSprite gameSpr = worldTrapEffect.m_goSpr.GetComponent<GameSprite>();
				gameSpr.addEndCallback((GameObject gameObject2)=>{
					gameSpr.reset();
					worldTrap.m_trapState = WorldTrap.TrapState.End;
				});
				changeAction(goTrapEffect,"release",worldTrap.m_fSprSpeed);		

			}
		} else if(worldTrap.m_trapState==WorldTrap.TrapState.Trap){
			worldTrap.m_fDelayElapseTime+=m_fElapseTime;
			if(worldTrap.m_fDelayElapseTime>=worldTrap.m_fDelay){
				Rect rc = new Rect(worldTrap.m_iPosX-0.5f,worldTrap.m_iPosY-0.5f,2,2);		
				rc = new Rect(rc.xMin*m_fCellSize,
				              rc.yMin*m_fCellSize,
				              rc.width*m_fCellSize,
				              rc.height*m_fCellSize);
				Vector3 v = m_goPlayerSpr.GetComponent<Transform>().localPosition;
				v = new Vector3(v.x,-v.y,0);
				if(rc.Contains(v)){
					doTrapHit(goTrapSpr);
				} 
			}
			
		}
	}
	/// <summary>
	/// Returns the player minus the trap, both from localPosition with y negated. It compares the
	/// two local positions directly as one space.
	/// </summary>
	protected Vector3 getTargetDeltaPos(GameObject goTrapSpr){
		Vector3 vLocalPlayer = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		vLocalPlayer = new Vector3(vLocalPlayer.x,-vLocalPlayer.y,0);
		Vector3 vLocalTrap = goTrapSpr.GetComponent<Transform>().localPosition;
		vLocalTrap = new Vector3(vLocalTrap.x,-vLocalTrap.y,0);
		Vector3 v = VectorMath.getInstance().minus(vLocalPlayer, vLocalTrap);
		return v;
	}
	/// <summary>
	/// m_fAttackElapseTime advances every frame in handleWorldTrap and has to reach m_fAtkSpd
	/// before damage applies, and then it is reset. The buff is added only when no buff with the
	/// same id is on the current team data, so repeated hits neither stack nor renew it.
	/// </summary>
	protected void doTrapHit(GameObject goTrapSpr){
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		if(worldTrap.m_fAttackElapseTime>=worldTrap.m_fAtkSpd){
			worldTrap.m_fAttackElapseTime = 0;
			doTrapDamage(goTrapSpr);
			if(worldTrap.m_xmlBuff!=null){
				BuffData buffData = SkillManager.getInstance().getBuffData(worldTrap.m_xmlBuff);
				WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
				TeamData teamData = worldPlayer.m_baseTeamData;
				TeamData teamCur = teamData.m_curData;
				if(!isBuffData(teamCur,buffData)){
					teamCur.m_listBuff.Add(buffData);
				}
			}
		}
	}
	protected bool isBuffData(TeamData teamData,BuffData buffDataB){
		int i = 0;
		BuffData buffData = null;
		int iListLen = teamData.m_listBuff.Count;
		for(i=0;i<iListLen;i++){
			buffData = teamData.m_listBuff[i];
			if(buffData.m_iBuffId==buffDataB.m_iBuffId){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// m_strHp is either a share of max HP or a flat amount, parsed with the invariant culture.
	/// "15%" with max HP 200 deals 30. "2.5" floors to 2. Anything that floors below 1 still deals
	/// 1. Text that does not parse makes float.Parse throw.
	/// </summary>
	protected void doTrapDamage(GameObject goTrapSpr){
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData teamData = worldPlayer.m_baseTeamData;
		TeamData teamCur = teamData.m_curData;
		
		float fTotalDmg = 0;
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		if(worldTrap.m_strHp.IndexOf("%")!=-1){
			fTotalDmg = (teamCur.m_fMaxHp*float.Parse(worldTrap.m_strHp.Replace("%",string.Empty),CultureInfo.InvariantCulture)/100);
		} else {
			fTotalDmg = float.Parse(worldTrap.m_strHp,CultureInfo.InvariantCulture);
		}
		int iTotalDmg = Mathf.FloorToInt(fTotalDmg);
		iTotalDmg = Mathf.Max(1,iTotalDmg);
		teamCur.m_fHp-=iTotalDmg;
		showDmgText(iTotalDmg);
		// The dead effect plays only on the first drop to zero or below; later hits still lower HP
		// and show damage text.
		if(teamCur.m_fHp<=0){
			if(!worldPlayer.m_bDead){
				worldPlayer.m_bDead = true;
				showDeadEffect();
			}
		} else {
			showHurtEffect();
			if(worldTrap.m_fPush!=0){
				// The roll is rounded into 1 to 100, and a push happens when it is at most
				// m_fPush, so m_fPush 25 pushes about a quarter of the time.
				float fPos = Mathf.RoundToInt(UnityEngine.Random.Range(1f,100f));
				if(fPos<=worldTrap.m_fPush){
					pushPlayer(goTrapSpr,worldTrap.m_fPushDis);
				}
			}
		}
	}
	/// <summary>
	/// Tints the player red and spawns the defend animation under the effect node. Its end callback
	/// destroys it and sets the tint back to white, so with overlapping hits the first to finish
	/// clears the red.
	/// </summary>
	protected void showHurtEffect(){
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		GeneralManager.getInstance().setColor(worldPlayer.m_goSpr,1,0,0,1);
		GameObject goDefendSpr = (GameObject)Instantiate(
			m_goDefendSprPrefab,
			new Vector3(0,0,0),
			Quaternion.identity);
		goDefendSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
		goDefendSpr.GetComponent<Transform>().localPosition= new Vector3(0,0,-400);
		goDefendSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		goDefendSpr.GetComponentInChildren<GameSprite>().addEndCallback((GameObject gameObject2)=>{
			Destroy(goDefendSpr);
			GeneralManager.getInstance().setColor(worldPlayer.m_goSpr,1,1,1,1);
		});			
	}
	/// <summary>
	/// The push follows the raw player-minus-trap offset scaled by fPushDis, without normalising,
	/// and y is flipped back to local. An offset of (10,0) with distance 2 adds 20 to m_vPush.x.
	/// </summary>
	protected void pushPlayer(GameObject goTrapSpr,float fPushDis){
		Vector3 v = getTargetDeltaPos(goTrapSpr);
		
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		worldPlayer.m_vPush.x += v.x*fPushDis;
		worldPlayer.m_vPush.y -= v.y*fPushDis;			
	}
	/// <summary>
	/// Returns a new list of the wall bounds, from every room, that overlap rcBounds; it is empty
	/// when none overlap.
	/// </summary>
	protected List<WallBounds> getWallCollision(Rect rcBounds){
		List<WallBounds> listWallBounds = new List<WallBounds>();
		int i = 0;
		int j = 0;
		RoomData roomData = null;
		WallBounds wallBounds = null;
		int iRoomLen = m_listRoom.Count;
		int iListLen = 0;
		for(i=0;i<iRoomLen;i++){
			roomData = m_listRoom[i];
			iListLen = roomData.m_listWallBounds.Count;
			for(j=0;j<iListLen;j++){
				wallBounds = roomData.m_listWallBounds[j];
				if(wallBounds.m_rcWorldBounds.Overlaps(rcBounds)){
					listWallBounds.Add(wallBounds);
				}
			}
		}
		return listWallBounds;
	}
	/// <summary>
	/// Builds a one-cell box centred on the position with y negated. For each overlapping wall it
	/// checks the box's edge midpoints in the order top, right, bottom, left and moves the box out
	/// through the first one inside, by the overlap plus 1. Centre y 100 with cell 64 gives yMin
	/// 68; a wall ending at 80 moves it by 13. The wall list is gathered once, before any move.
	/// </summary>
	protected Vector3 getLimitPos(Vector3 vLocalPos){
		Rect rcPlayer = new Rect(vLocalPos.x-m_fCellSize/2,-vLocalPos.y-m_fCellSize/2,m_fCellSize,m_fCellSize);
		List<WallBounds> listWallBounds = getWallCollision(rcPlayer);
		
		int j = 0;
		float fMove = 0;
		WallBounds wallBounds = null;
		int iListLen = listWallBounds.Count;
		for(j=0;j<iListLen;j++){
			wallBounds = listWallBounds[j];
			if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcPlayer.center.x,rcPlayer.yMin))){
				fMove = wallBounds.m_rcWorldBounds.yMax-rcPlayer.yMin+1f;
				rcPlayer.y+=fMove;
			} else if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcPlayer.xMax,rcPlayer.center.y))){
				fMove = rcPlayer.xMax-wallBounds.m_rcWorldBounds.xMin+1f;
				rcPlayer.x-=fMove;
			}else if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcPlayer.center.x,rcPlayer.yMax))){
				fMove = rcPlayer.yMax-wallBounds.m_rcWorldBounds.yMin+1f;
				rcPlayer.y-=fMove;
			} else if(wallBounds.m_rcWorldBounds.Contains(new Vector2(rcPlayer.xMin,rcPlayer.center.y))){
				fMove = wallBounds.m_rcWorldBounds.xMax-rcPlayer.xMin+1f;
				rcPlayer.x+=fMove;
			}
		}
		return new Vector3(rcPlayer.center.x,-rcPlayer.center.y,vLocalPos.z);
	}
	/// <summary>
	/// Hides the player sprite and plays the dead animation under the effect node, destroyed when
	/// it ends; this method does not show the sprite again.
	/// </summary>
	protected void showDeadEffect(){
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		worldPlayer.m_goSpr.SetActive(false);
		GameObject goDeadSpr = (GameObject)Instantiate(
			m_goDeadSprPrefab,
			new Vector3(0,0,0),
			Quaternion.identity);
		goDeadSpr.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
		goDeadSpr.GetComponent<Transform>().localPosition= new Vector3(0,0,-400);
		goDeadSpr.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		goDeadSpr.GetComponentInChildren<GameSprite>().addEndCallback((GameObject gameObject2)=>{
			Destroy(goDeadSpr);
		});	
	}
	/// <summary>
	/// Damage text starts at size 5, becomes yellow at size 7 from 1000, and red at size 9 from
	/// 10000. It is placed 115 above the effect node and tweened on posY with 90 and 150 over half
	/// a second, then destroyed.
	/// </summary>
	protected void showDmgText(int iTotalDmg){
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		GameObject goDmgText = (GameObject)Instantiate(
			m_goDmgTextPrefab,
			new Vector3(0,0,0),
			Quaternion.identity);
		goDmgText.GetComponent<Transform>().parent = worldPlayer.m_goEffect.GetComponent<Transform>();
		goDmgText.GetComponent<Transform>().localPosition= new Vector3(0,115,-400);
		goDmgText.GetComponent<Transform>().localScale = new Vector3(1,1,1);
		TextMesh textMesh = goDmgText.GetComponentInChildren<TextMesh>();
		textMesh.characterSize = 5;
		if(iTotalDmg>=10000){
			textMesh.characterSize = 9;
			GeneralManager.getInstance().setColor(textMesh.gameObject,1,0,0,1);
		} else if(iTotalDmg>=1000){
			textMesh.characterSize = 7;
			GeneralManager.getInstance().setColor(textMesh.gameObject,1,1,0,1);
		}
		textMesh.text = iTotalDmg.ToString();
		goDmgText.AddComponent<TweenNode>().addParams("posY",90,150).setDuration(0.5f)
			.addEndCallback((GameObject gameObject2)=>{
				Destroy(goDmgText);
			});	
	}
}
