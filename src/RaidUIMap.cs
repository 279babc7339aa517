/*
 * Builds a minimap under m_goContain that mirrors the battle held by m_goBattle: rooms with their
 * walls and obstacles, boxes, the local player, other raid players, monsters, the boss and the
 * exit. Start loads the marker prefabs and finds the game, player and monster map components.
 * Update waits until all three report Ready and then builds the markers once from their shared
 * lists. After that, each frame it copies world sprite positions onto the markers, adds and
 * removes monster and box markers, and slides the container so the local player marker stays
 * centred.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RaidUIMap : MonoBehaviour {

	/// <summary>
	/// Init means the markers are not built yet; Update builds them on the first frame that all
	/// three battle components are Ready, then switches to Ready and stays there.
	/// </summary>
	public enum State
	{
		Init = 1,
		Ready = 2
	};
	public State m_state = State.Init;


	// local
	protected int m_iCellSize = 64;

	/// <summary>
	/// Must be assigned before Start runs, which reads the game, player and monster map components
	/// from it.
	/// </summary>
	public GameObject m_goBattle;
	/// <summary>
	/// Parent of every marker; centerOnPlayer moves it, so all markers scroll together.
	/// </summary>
	public GameObject m_goContain;

	protected GameObject m_goMapPlayer;
	protected GameObject m_goBossSpr;

	protected GameObject m_goMapBoss;

	protected GameObject m_goExitSpr;
	protected GameObject m_goMapExit;

	protected RaidMonsterMap m_monsterMap;
	protected RaidGameMap m_gameMap;
	protected RaidPlayerMap m_playerMap;

	protected GameObject m_goPlayerSpr;

	protected List <RoomData> m_listRoom;
	
	/// <summary>
	/// Maps each other raid player's world object to its marker; filled once by initRaidPlayer.
	/// </summary>
	protected Dictionary <GameObject, GameObject> m_dictMapPlayer;
	protected List <GameObject> m_listPlayer;

	protected List <GameObject> m_listCurMonster;
	/// <summary>
	/// Maps a world monster sprite to its marker. Its keys always match m_listLastMonster, which
	/// holds the same sprites as a list so clearOutViewMonster can walk them.
	/// </summary>
	protected Dictionary <GameObject, GameObject> m_dictMonster;
	protected List <GameObject> m_listLastMonster;

	/// <summary>
	/// m_dictBox and m_listBox hold the same rooms: a room is added to both when its box marker is
	/// drawn and removed from both when its box sprite is gone.
	/// </summary>
	protected Dictionary <RoomData, GameObject> m_dictBox;
	protected List <RoomData> m_listBox;

	protected RoomData m_lastRoomData;

	protected GameObject m_goMapRoomPrefab;
	protected GameObject m_goMapWallPrefab;
	protected GameObject m_goMapObstaclePrefab;
	protected GameObject m_goMapPlayerPrefab;
	protected GameObject m_goMapMonsterPrefab;
	protected GameObject m_goMapBossPrefab;
	protected GameObject m_goMapBoxPrefab;
	protected GameObject m_goMapExitPrefab;
	protected GameObject m_goMapRaidPlayerPrefab;

	// Use this for initialization
	void Start ()
	{
		// Resources.Load returns null for a missing path, and the init and draw methods would then
		// fail when they instantiate that prefab, so each path must match an asset under a
		// Resources folder.
		m_goMapRoomPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapRoom2");
		m_goMapExitPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapExit");
		m_goMapWallPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapWall");
		m_goMapObstaclePrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapObstacle");
		m_goMapPlayerPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapPlayer");
		m_goMapRaidPlayerPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapRaidPlayer");
		m_goMapMonsterPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapMonster");
		m_goMapBossPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapBoss");
		m_goMapBoxPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapBox");

		// These components supply the lists and sprites that Update copies during the one-time
		// build.
		m_gameMap = m_goBattle.GetComponent<RaidGameMap> ();
		m_playerMap = m_goBattle.GetComponent<RaidPlayerMap> ();
		m_monsterMap = m_goBattle.GetComponent<RaidMonsterMap> ();

	}
	
	// Update is called once per frame
	void Update ()
	{
		// All three battle components must be Ready before any shared list or sprite is read;
		// until then the minimap does nothing.
		if (m_gameMap.m_state != RaidGameMap.State.Ready) {
			return;
		}
		if (m_playerMap.m_state != RaidPlayerMap.State.Ready) {
			return;
		}
		if (m_monsterMap.m_state != RaidMonsterMap.State.Ready) {
			return;
		}

		// One-time build. Collections are created first because the init and draw methods fill
		// them, and markers are created before the update methods move them.
		if ( m_state == State.Init ){
			m_listLastMonster = new List<GameObject> ();
			m_dictMapPlayer = new Dictionary<GameObject, GameObject> ();

			m_dictBox = new Dictionary<RoomData, GameObject> ();
			m_listBox = new List<RoomData> ();

			m_dictMonster = new  Dictionary<GameObject, GameObject> ();

			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			// These are references to the battle components' own lists, so later changes are seen
			// here; rooms, though, are drawn only once by initMapRoom.
			m_listPlayer = m_playerMap.m_listRaidPlayer;
			m_listRoom = m_gameMap.m_listRoom;
			m_goBossSpr = m_monsterMap.m_goBossSpr;
			m_goExitSpr = m_gameMap.m_goExitSpr;
			// drawMapMonster compares each monster's room with this to decide whether to show it
			// with the boss prefab.
			m_lastRoomData = m_gameMap.m_lastRoomData;
			initMapPlayer ();
			initRaidPlayer ();
			initMapBoss ();
			initMapExit ();
			initMapRoom ();

			updateMapPlayer ();
			updateMapBoss ();
			// updateMapExit is called only here, so the exit marker is placed once and not tracked
			// afterward.
			updateMapExit ();
			updateMapBox ();
			m_state = State.Ready;
		}

		if (m_state == State.Ready) {
			// Re-read every frame so the monster comparison uses whatever list the monster map
			// holds now.
			m_listCurMonster = m_monsterMap.m_listCurMonster;
			clearOutViewMonster();
			updateMapBox ();
			drawInViewMonster ();
			updateMapBoss ();
			updateMapPlayer ();
			updateRaidPlayer ();
			// Centring runs last so it uses the player marker position set this frame.
			centerOnPlayer ();
		}
	}



	/// <summary>
	/// Removes markers for monsters no longer in m_listCurMonster. After a removal, the next item
	/// slides into index i, so i-- checks that slot again. With last [A,B,C] and current [C], A is
	/// removed at i=0, i returns to 0, B is removed, and C stays.
	/// </summary>
	protected void clearOutViewMonster(){
		GameObject goMonsterSpr = null;
		for ( int i = 0; i < m_listLastMonster.Count; i ++  ){
			goMonsterSpr = m_listLastMonster[i];
			if ( !m_listCurMonster.Contains( goMonsterSpr ) ){
				GameObject.Destroy ( m_dictMonster[goMonsterSpr] ) ;
				m_listLastMonster.Remove( goMonsterSpr );
				m_dictMonster.Remove( goMonsterSpr );
				i--;
			}
		}
	}
	/// <summary>
	/// The exit marker exists only when the game map provides an exit sprite; updateMapExit checks
	/// the same condition before touching m_goMapExit.
	/// </summary>
	protected void initMapExit(){
		if ( m_goExitSpr != null ){
			GameObject goMapSpr = (GameObject)GameObject.Instantiate (m_goMapExitPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
			goMapSpr.transform.parent = m_goContain.transform;
			goMapSpr.transform.localPosition = new Vector3( 0f, 0f, -5f);
			goMapSpr.transform.localScale = new Vector3( 16f, 16f, 5f);
			m_goMapExit = goMapSpr;
		}
	}
	protected void updateMapExit(){
		if ( m_goExitSpr != null ){
			Vector3 vNow = m_goExitSpr.transform.localPosition;
			m_goMapExit.transform.localPosition = new Vector3( vNow.x, vNow.y, -5);
		}
	}
	protected void initMapBoss(){
		if ( m_goBossSpr != null ){
			GameObject goMapSpr = (GameObject)GameObject.Instantiate (m_goMapBossPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
			goMapSpr.transform.parent = m_goContain.transform;
			goMapSpr.transform.localPosition = new Vector3( 0f, 0f, -5f);
			goMapSpr.transform.localScale = new Vector3( 16f, 16f, 1f);
			m_goMapBoss = goMapSpr;
		}
	}
	protected void updateMapBoss(){
		// A destroyed Unity object compares equal to null, so once the boss sprite is destroyed
		// its marker stays at its last position.
		if ( m_goBossSpr != null ){
			Vector3 vNow = m_goBossSpr.transform.localPosition;
			m_goMapBoss.transform.localPosition = new Vector3( vNow.x, vNow.y, -5);
		}
	}
	/// <summary>
	/// Adds a marker for each current monster not yet mapped and records the monster in both
	/// m_dictMonster and m_listLastMonster. A monster that is already mapped just has its marker
	/// moved to the sprite's x and y at depth -4.
	/// </summary>
	protected void drawInViewMonster(){
		GameObject goMapSpr = null;
		GameObject goMonsterSpr = null;

		for ( int i = 0; i < m_listCurMonster.Count; i ++  ){
			goMonsterSpr = m_listCurMonster[i];
			if ( !m_dictMonster.ContainsKey(goMonsterSpr) ){
				goMapSpr = drawMapMonster( goMonsterSpr );
				m_dictMonster[goMonsterSpr] = goMapSpr;
				m_listLastMonster.Add(goMonsterSpr);
			}else{
				// update
				Vector3 vPos = goMonsterSpr.transform.localPosition;
				goMapSpr = m_dictMonster[goMonsterSpr];
				goMapSpr.transform.localPosition = new Vector3(vPos.x, vPos.y, -4f );
			}
		}
	}


	/// <summary>
	/// Picks the boss prefab for a monster whose room is the last room while AccData's
	/// m_bClearLastRoom is set, and the normal monster prefab otherwise. The marker copies the
	/// sprite's local x and y.
	/// </summary>
	protected GameObject drawMapMonster( GameObject goMonsterSpr){
		GameObject goMapSpr = null;
		WorldMonster monster = goMonsterSpr.GetComponent<WorldMonster>();
		if(AccData.getInstance().m_bClearLastRoom && monster.m_roomData == m_lastRoomData){
			goMapSpr = (GameObject)GameObject.Instantiate (m_goMapBossPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
		}else{
			goMapSpr = (GameObject)GameObject.Instantiate (m_goMapMonsterPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
		}
		Vector3 vPos = goMonsterSpr.transform.localPosition;
		goMapSpr.transform.parent = m_goContain.transform;
		goMapSpr.transform.localPosition = new Vector3( vPos.x, vPos.y, -4f);
		goMapSpr.transform.localScale = new Vector3( 16f, 16f, 1f);

		return goMapSpr;
	}
	/// <summary>
	/// Creates a marker for every raid player except the local one, which has its own marker from
	/// initMapPlayer; Dictionary.Add throws if the same object appears twice in the list.
	/// </summary>
	protected void initRaidPlayer(){
		GameObject goPlayer = null;
		GameObject goMapSpr = null;

		for ( int i = 0; i < m_listPlayer.Count; i ++  ){
			goPlayer = m_listPlayer[i];
			if ( goPlayer == m_goPlayerSpr ){
				continue;
			}
			goMapSpr = (GameObject)GameObject.Instantiate (m_goMapRaidPlayerPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
			goMapSpr.transform.parent = m_goContain.transform;
			goMapSpr.transform.localPosition = new Vector3( 0f, 0f, -4f);
			goMapSpr.transform.localScale = new Vector3( 16f, 16f, 1f);
			m_dictMapPlayer.Add ( goPlayer, goMapSpr );
		}
	}
	/// <summary>
	/// Each non-local player in m_listPlayer must already have a marker from initRaidPlayer,
	/// because the dictionary indexer throws for a missing key.
	/// </summary>
	protected void updateRaidPlayer(){
		GameObject goPlayer = null;
		WorldPlayer wPlayer = null;
		GameObject goMapSpr = null;

		for ( int i = 0; i < m_listPlayer.Count; i ++  ){
			goPlayer = m_listPlayer[i];
			if ( goPlayer == m_goPlayerSpr){
				continue;
			}
			goMapSpr = m_dictMapPlayer[goPlayer];

			wPlayer = goPlayer.GetComponent<WorldPlayer>();
			Vector3 vecNow = goPlayer.transform.localPosition;
			
			// The marker turns by the negated m_fRotate about the z axis, so an m_fRotate of 90
			// gives a rotation of -90 degrees.
			goMapSpr.transform.localRotation = Quaternion.AngleAxis ( - wPlayer.m_fRotate, new Vector3(0, 0, 1));
			goMapSpr.transform.localPosition = new Vector3( vecNow.x, vecNow.y, -4f );
		}
	}
	protected void initMapPlayer(){
		GameObject goMapSpr = (GameObject)GameObject.Instantiate (m_goMapPlayerPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
		goMapSpr.transform.parent = m_goContain.transform;
		goMapSpr.transform.localPosition = new Vector3( 0f, 0f, -4f);
		goMapSpr.transform.localScale = new Vector3( 16f, 16f, 1f);
		m_goMapPlayer = goMapSpr;
	}
	protected void updateMapPlayer(){
		WorldPlayer wPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		Vector3 vecNow = m_goPlayerSpr.transform.localPosition;

		m_goMapPlayer.transform.localRotation = Quaternion.AngleAxis ( - wPlayer.m_fRotate, new Vector3(0, 0, 1));
		m_goMapPlayer.transform.localPosition = new Vector3( vecNow.x, vecNow.y, -4f );
	}
	/// <summary>
	/// Drops box markers whose world box sprite now compares equal to null; i-- rechecks the slot
	/// that the next room slides into after a removal.
	/// </summary>
	protected void updateMapBox(){
			RoomData boxData = null;
			for ( int i = 0; i < m_listBox.Count; i ++  ){
				boxData = m_listBox[i];
				if ( boxData.m_goBoxSpr == null ){
					GameObject.Destroy ( m_dictBox[boxData] ) ;
					m_dictBox.Remove( boxData );
					m_listBox.Remove( boxData );
					i--;
				}
			}


	}
	protected void initMapRoom(){
		RoomData roomData = null;

		for ( int i = 0; i < m_listRoom.Count; i ++  ){
			roomData = m_listRoom[i];
			drawRoomItem( roomData );
		}
	}
	/// <summary>
	/// Converts the player marker's world position into this object's local space and shifts the
	/// container by the opposite offset, so the marker lands at this object's local origin. A
	/// marker at local (30, -20) with the container at (100, 50) moves the container to (70, 70); z
	/// is forced to -1.
	/// </summary>
	protected void centerOnPlayer(){
		UnityEngine.Vector3 vWorldPos = m_goMapPlayer.transform.position;
		UnityEngine.Vector3 vLocalPos = gameObject.transform.InverseTransformPoint ( vWorldPos );
		Vector3 localOldPos = m_goContain.transform.localPosition;
		m_goContain.transform.localPosition = new Vector3( localOldPos.x - vLocalPos.x, localOldPos.y - vLocalPos.y, -1 );
	}

	/// <summary>
	/// Draws one room, its walls and obstacles and, if present, its box. Grid coordinates are
	/// shifted by half a cell, scaled by m_iCellSize and have y negated, so a room at (3, 2) lands
	/// at (160, -96). Scale is width and height times 16, so a width of 8 gives 128.
	/// </summary>
	protected void drawRoomItem( RoomData roomData ){
		GameObject goMapSpr = (GameObject)GameObject.Instantiate (m_goMapRoomPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
		goMapSpr.transform.parent = m_goContain.transform;
		goMapSpr.transform.localPosition = new Vector3( ( roomData.m_iRoomX -0.5f ) * m_iCellSize,  -( roomData.m_iRoomY - 0.5f) * m_iCellSize, 0);
		goMapSpr.transform.localScale = new Vector3( roomData.m_iRoomW/4f * m_iCellSize, roomData.m_iRoomH/4f * m_iCellSize, 1 );

		int i = 0;
		int iLen = roomData.m_listWallBounds.Count;
		WallBounds wBound = null;
		Rect rect;
		GameObject goObstacle = null;
		for ( i = 0; i < iLen; i ++ ){
			wBound = roomData.m_listWallBounds[i];

			// A top connection with a dead end is clipped to a one-cell-wide wall from row deadend
			// - 0.5 to the bound's yMax. Dead end 3 and yMax 6 give yMin 2.5 and height 3.5; with
			// yMax 3 the height is 0.5, which RoundToInt makes 0, so nothing is drawn.
			if ( wBound.m_wallType == WallBounds.WallType.TopConnect && roomData.m_iTopDeadend != 0 ) {
				rect = new Rect( wBound.m_rcBounds.xMin,roomData.m_iTopDeadend - 0.5f,1 , wBound.m_rcBounds.yMax - ( roomData.m_iTopDeadend- 0.5f ));

				if ( Mathf.RoundToInt( rect.height ) < 1 ){
					continue;
				}	
				rect = new Rect(rect.xMin * m_iCellSize,rect.yMin * m_iCellSize, rect.width * m_iCellSize, rect.height * m_iCellSize);
			}else if ( wBound.m_wallType == WallBounds.WallType.BotConnect && roomData.m_iBotDeadend != 0) {
				// Bottom counterpart: the wall runs from the bound's yMin to half a cell past the
				// dead end row, and is skipped when that length rounds below 1.
				rect = new Rect( wBound.m_rcBounds.xMin, wBound.m_rcBounds.yMin,1 , roomData.m_iBotDeadend + 0.5f - ( wBound.m_rcBounds.yMin ));
				
				if ( Mathf.RoundToInt( rect.height ) < 1 ){
					continue;
				}	
				rect = new Rect(rect.xMin * m_iCellSize,rect.yMin * m_iCellSize, rect.width * m_iCellSize, rect.height * m_iCellSize);
			}else if ( wBound.m_wallType == WallBounds.WallType.LeftConnect && roomData.m_iLeftDeadend != 0) {
				// Left and right dead ends clip the same way along x, giving a wall one cell high.
				rect = new Rect( roomData.m_iLeftDeadend - 0.5f, wBound.m_rcBounds.yMin, wBound.m_rcBounds.xMax - ( roomData.m_iLeftDeadend - 0.5f ), 1);
				
				if ( Mathf.RoundToInt( rect.width ) < 1 ){
					continue;
				}	
				rect = new Rect(rect.xMin * m_iCellSize,rect.yMin * m_iCellSize, rect.width * m_iCellSize, rect.height * m_iCellSize);
			}else if ( wBound.m_wallType == WallBounds.WallType.RightConnect && roomData.m_iRightDeadend != 0) {
				rect = new Rect( wBound.m_rcBounds.xMin, wBound.m_rcBounds.yMin, roomData.m_iRightDeadend + 0.5f - ( wBound.m_rcBounds.xMin ), 1);
				if ( Mathf.RoundToInt( rect.width ) < 1 ){
					continue;
				}	
				rect = new Rect(rect.xMin * m_iCellSize,rect.yMin * m_iCellSize, rect.width * m_iCellSize, rect.height * m_iCellSize);
			}else{
				// A connection with no dead end (value 0), and every other wall type, uses its
				// full bounds scaled to map units.
				rect = new Rect( wBound.m_rcBounds.xMin * m_iCellSize, wBound.m_rcBounds.yMin * m_iCellSize , wBound.m_rcBounds.width * m_iCellSize, 
				                wBound.m_rcBounds.height * m_iCellSize);
			}

			// Every connection type is drawn with the wall prefab; only Obstacle uses the obstacle
			// prefab.
			if ( wBound.m_wallType == WallBounds.WallType.Wall || wBound.m_wallType == WallBounds.WallType.TopConnect || wBound.m_wallType == WallBounds.WallType.BotConnect 
			    || wBound.m_wallType == WallBounds.WallType.LeftConnect || wBound.m_wallType == WallBounds.WallType.RightConnect ) {
				goObstacle = (GameObject)GameObject.Instantiate (m_goMapWallPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
			}else if ( wBound.m_wallType == WallBounds.WallType.Obstacle) {
				goObstacle = (GameObject)GameObject.Instantiate (m_goMapObstaclePrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) ;
			}

			goObstacle.transform.parent = m_goContain.transform;
			// Obstacles get depth -2 and walls -1, separating them along z from rooms at 0.
			if ( wBound.m_wallType == WallBounds.WallType.Obstacle) {
				// The piece is placed by its rect's xMin and negated yMin, matching the y flip
				// used for rooms.
				goObstacle.transform.localPosition = new Vector3( rect.xMin, -rect.yMin, -2f);
			}else{
				goObstacle.transform.localPosition = new Vector3( rect.xMin, -rect.yMin, -1f);
			}
			// Scale is the map size divided by 32, so a one-cell wall 64 units long gets scale 2.
			goObstacle.transform.localScale = new Vector3( rect.width/32, rect.height/32, 1 );
		}



		// draw box
		if ( roomData.m_goBoxSpr != null && !m_dictBox.ContainsKey( roomData ) ) {
			
			// The box marker is made at most once per room; the room is then tracked in m_dictBox
			// and m_listBox so that updateMapBox can remove it.
			Vector3 vPos = roomData.m_goBoxSpr.transform.localPosition;
			
			GameObject goBoxSpr = (GameObject)GameObject.Instantiate (m_goMapBoxPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
			goBoxSpr.transform.parent = m_goContain.transform;
			goBoxSpr.transform.localPosition = new Vector3( vPos.x, vPos.y, -3f);
			goBoxSpr.transform.localScale = new Vector3( 16f, 16f, 1f);
			m_dictBox[roomData] = goBoxSpr;
			m_listBox.Add ( roomData );

			
		}
	}


	
}
