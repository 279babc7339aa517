/*
 * Draws a minimap of the whole level inside m_goContain once the battle object's GameMap,
 * PlayerMap and MonsterMap components all report Ready. On the first ready frame it builds markers
 * for every room with its walls, obstacles and boxes, plus player, boss and exit markers. Every
 * later frame it syncs the markers to the sprites they track. Monster markers are created and
 * destroyed as MonsterMap's current monster list changes, and box markers are destroyed once their
 * box sprite is gone. The container is then shifted so the player marker stays at this object's
 * origin.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UIMap : MonoBehaviour
{
	public enum State
	{
		Init = 1,
		Ready,
	};
	
	public GameObject m_goBattle;
	public GameObject m_goContain;

	private GameObject m_goMapPlayer;
	private GameObject m_goBossSpr;
	private GameObject m_goMapBoss;

	private GameObject m_goExitSpr;
	private GameObject m_goMapExit;
	
	private MonsterMap m_monsterMap;
	private GameMap m_gameMap;
	private PlayerMap m_playerMap;
	
	private GameObject m_goPlayerSpr;
	
	private List<RoomData> m_listRoom;
	/// <summary>
	/// Copy of MonsterMap's current monster list, read again on every Ready frame; monsters missing
	/// from it lose their markers.
	/// </summary>
	private List<GameObject> m_listCurMonster;

	/// <summary>
	/// Maps each tracked monster sprite to its marker; its keys are the same set as
	/// m_listLastMonster, which gives clearOutViewMonster a list it can walk while removing.
	/// </summary>
	private Dictionary<GameObject, GameObject> m_dictMonster;
	private List<GameObject> m_listLastMonster;

	/// <summary>
	/// Box marker per room; m_listBox holds the same rooms so updateMapBox can iterate by index
	/// while removing entries.
	/// </summary>
	private Dictionary<RoomData, GameObject> m_dictBox;
	private List<RoomData> m_listBox;
	
	/// <summary>
	/// Room compared against in drawMapMonster to choose the boss prefab for that room's monsters.
	/// </summary>
	private RoomData       m_lastRoomData;

	private GameObject m_goMapRoomPrefab;
	private GameObject m_goMapWallPrefab;
	private GameObject m_goMapObstaclePrefab;
	private GameObject m_goMapPlayerPrefab;
	private GameObject m_goMapMonsterPrefab;
	private GameObject m_goMapBossPrefab;
	private GameObject m_goMapBoxPrefab;
	private GameObject m_goMapExitPrefab;
	/// <summary>
	/// Map units per grid cell; room, wall and obstacle rectangles are given in cells and
	/// multiplied by this.
	/// </summary>
	private int m_iCellSize = 64;
	
	/// <summary>
	/// Stays Init until the one-time build in Update runs, then stays Ready.
	/// </summary>
	public State m_state = State.Init;
	
	// Use this for initialization
	private void Start()
	{
		// Prefabs are loaded only here and instantiated later by the init and draw methods, so
		// Start must run before the first ready Update.
		m_goMapRoomPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapRoom2");
		m_goMapExitPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapExit");
		m_goMapWallPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapWall");
		m_goMapObstaclePrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapObstacle");
		m_goMapPlayerPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapPlayer");
		m_goMapMonsterPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapMonster");
		m_goMapBossPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapBoss");
		m_goMapBoxPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapBox");
		
		// All three components must sit on m_goBattle; Update checks their m_state every frame
		// before touching anything else.
		m_gameMap = m_goBattle.GetComponent<GameMap>();
		m_playerMap = m_goBattle.GetComponent<PlayerMap>();
		m_monsterMap = m_goBattle.GetComponent<MonsterMap>();
	}
	
	// Update is called once per frame
	private void Update()
	{	
		// Nothing is built or updated until all three sources are Ready, since the lists and
		// sprites copied below come from them.
		if (m_gameMap.m_state != GameMap.State.Ready)
		{
			return;
		}
		
		if (m_playerMap.m_state != PlayerMap.State.Ready)
		{
			return;
		}
		
		if (m_monsterMap.m_state != MonsterMap.State.Ready)
		{
			return;
		}
			
		if (m_state == State.Init)
		{
			// Runs once. The collections are created here rather than in Start, so the helpers
			// that read them must not run before this block.
			m_listLastMonster = new List<GameObject>();
			m_dictBox = new Dictionary<RoomData, GameObject>();
			m_listBox = new List<RoomData>();
			m_dictMonster = new Dictionary<GameObject, GameObject>();
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_listRoom      = m_gameMap.m_listRoom;
			m_goBossSpr = m_monsterMap.m_goBossSpr;
			m_goExitSpr = m_gameMap.m_goExitSpr;
			m_lastRoomData = m_gameMap.m_lastRoomData;
			// Markers must exist before the update calls position them; initMapRoom also creates
			// the box markers that updateMapBox prunes.
			initMapPlayer();
			initMapBoss();
			initMapExit();
			initMapRoom();
			updateMapPlayer();
			updateMapBoss();
			updateMapExit();
			updateMapBox();
			m_state = State.Ready;
		}
		
		if (m_state == State.Ready)
		{
			// Order matters: stale markers are removed before new ones are drawn, and the player
			// marker is moved before centerOnPlayer reads its position.
			m_listCurMonster = m_monsterMap.m_listCurMonster;
			clearOutViewMonster();
			updateMapBox();
			drawInViewMonster();
			updateMapBoss();
			updateMapPlayer();
			centerOnPlayer();
		}
	}
	
	/// <summary>
	/// Destroys the marker of every tracked monster that is no longer in m_listCurMonster and drops
	/// it from both collections.
	/// </summary>
	protected void clearOutViewMonster()
	{
		GameObject goMonsterSpr = null;
		
		for (int i = 0; i < m_listLastMonster.Count; ++i)
		{
			goMonsterSpr = m_listLastMonster[i];
			if (!m_listCurMonster.Contains(goMonsterSpr))
			{
				GameObject.Destroy(m_dictMonster[goMonsterSpr]);
				m_listLastMonster.Remove(goMonsterSpr);
				m_dictMonster.Remove(goMonsterSpr);
				// Removal shifts the next element into slot i, so i steps back to avoid skipping
				// it; e.g. with [A, B, C] and A gone, B moves to index 0 and is checked next.
				--i;
			}
		}
	}
	
	protected void initMapExit()
	{
		// Exit and boss markers are only made when the level has those sprites; the update methods
		// repeat the null check, so m_goMapExit and m_goMapBoss are only read when they were
		// created.
		if (m_goExitSpr != null)
		{
			GameObject goMapExit = (GameObject)Instantiate(m_goMapExitPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			goMapExit.transform.parent = m_goContain.transform;
			// z layers: rooms 0, walls -1, obstacles -2, box -3, monsters and player -4, boss and
			// exit -5.
			goMapExit.transform.localPosition = new Vector3(0, 0, -5);
			goMapExit.transform.localScale = new Vector3(16, 16, 5);
			m_goMapExit = goMapExit;
		}
	}
	
	protected void updateMapExit()
	{
		if (m_goExitSpr != null)
		{
			Vector3 pos = m_goExitSpr.transform.localPosition;
			m_goMapExit.transform.localPosition = new Vector3(pos.x, pos.y, -5);
		}
	}

	protected void initMapBoss()
	{
		if (m_goBossSpr != null)
		{
			GameObject goMapBoss = (GameObject)Instantiate(m_goMapBossPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			goMapBoss.transform.parent = m_goContain.transform;
			goMapBoss.transform.localPosition = new Vector3(0, 0, -5);
			goMapBoss.transform.localScale = new Vector3(16, 16, 1);
			m_goMapBoss = goMapBoss;
		}
	}
	
	protected void updateMapBoss()
	{
		if (m_goBossSpr != null)
		{
			Vector3 pos = m_goBossSpr.transform.localPosition;
			m_goMapBoss.transform.localPosition = new Vector3(pos.x, pos.y, -5);
		}
	}

	/// <summary>
	/// Adds a marker for each monster seen for the first time and moves existing markers to their
	/// monster's current local x and y. Each new monster is also appended to m_listLastMonster so
	/// that the next clearOutViewMonster can find it.
	/// </summary>
	protected void drawInViewMonster()
	{
		GameObject goMapMonster = null;
		GameObject goMonsterSpr = null;

		for (int i = 0, size = m_listCurMonster.Count; i < size; ++i)
		{
			goMonsterSpr = m_listCurMonster[i];
			if (!m_dictMonster.ContainsKey(goMonsterSpr))
			{
				goMapMonster = drawMapMonster(goMonsterSpr);
				m_dictMonster[goMonsterSpr] = goMapMonster;
				m_listLastMonster.Add(goMonsterSpr);
			}
			else
			{
				Vector3 pos = goMonsterSpr.transform.localPosition;
				goMapMonster = m_dictMonster[goMonsterSpr];
				goMapMonster.transform.localPosition = new Vector3(pos.x, pos.y, -4);
			}
		}
	}
	
	protected GameObject drawMapMonster(GameObject goMonsterSpr)
	{
		GameObject goMapMonster = null;
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
		// When AccData reports the last room cleared, monsters belonging to m_lastRoomData get the
		// boss prefab instead of the regular monster one.
		if (AccData.getInstance().m_bClearLastRoom && worldMonster.m_roomData == m_lastRoomData)
		{
			goMapMonster = (GameObject)(Instantiate(m_goMapBossPrefab, new Vector3(0, 0, 0), Quaternion.identity));
		}
		else
		{
		    goMapMonster = (GameObject)(Instantiate(m_goMapMonsterPrefab, new Vector3(0, 0, 0), Quaternion.identity));
		}

		Vector3 pos = goMonsterSpr.transform.localPosition;
		goMapMonster.transform.parent = m_goContain.transform;
		goMapMonster.transform.localPosition = new Vector3(pos.x, pos.y, -4);
		goMapMonster.transform.localScale = new Vector3(16, 16, 1);

		return goMapMonster;
	}

	protected void initMapPlayer()
	{
		GameObject goMapPlayer = (GameObject)(Instantiate(m_goMapPlayerPrefab, new Vector3(0, 0, 0), Quaternion.identity));
		goMapPlayer.transform.parent = m_goContain.transform;
		goMapPlayer.transform.localPosition = new Vector3(0, 0, -4);
		goMapPlayer.transform.localScale = new Vector3(16, 16, 1);
		m_goMapPlayer = goMapPlayer;
	}
	
	protected void updateMapPlayer()
	{
		// The marker turns by the player's m_fRotate negated about the z axis, e.g. 90 becomes -90
		// degrees; its position copies x and y with z at -4.
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		Vector3 pos = m_goPlayerSpr.transform.localPosition;
		m_goMapPlayer.transform.localRotation = Quaternion.AngleAxis(-worldPlayer.m_fRotate, Vector3.forward);
		m_goMapPlayer.transform.localPosition = new Vector3(pos.x, pos.y, -4);	
	}

	/// <summary>
	/// Only removes box markers: a room whose m_goBoxSpr now compares equal to null (Unity reports
	/// destroyed objects as null) loses its marker. Markers are created only in drawRoomItem during
	/// init.
	/// </summary>
	protected void updateMapBox()
	{
		RoomData roomData = null;
		for (int i = 0; i < m_listBox.Count; ++i)
		{
			roomData = m_listBox[i];
			if (roomData.m_goBoxSpr == null)
			{
				GameObject.Destroy(m_dictBox[roomData]);
				m_dictBox.Remove(roomData);
				m_listBox.Remove(roomData);
				// Steps back after removal for the same reason as in clearOutViewMonster.
				--i;
			}
		}
	}
	
	protected void initMapRoom()
	{
		RoomData roomData = null;
		
		for (int i = 0, size = m_listRoom.Count; i < size; ++i)
		{
			roomData = m_listRoom[i];
			drawRoomItem(roomData);
		}
	}

	/// <summary>
	/// Converts the player marker's world position into this object's local space and shifts
	/// m_goContain by the opposite x and y, so the marker lands at this object's origin; e.g. a
	/// marker at local (30, -20) moves the container by (-30, 20). The container's z is reset to
	/// -1.
	/// </summary>
	protected void centerOnPlayer()
	{
		Vector3 posWorld = m_goMapPlayer.transform.position;
		Vector3 posLocal = gameObject.transform.InverseTransformPoint(posWorld);
		
		Vector3 pos = m_goContain.transform.localPosition;
		m_goContain.transform.localPosition = new Vector3(pos.x - posLocal.x, pos.y - posLocal.y, -1);
	}

	/// <summary>
	/// Draws one room: its floor, then a marker for each wall bound, then its box if it has one
	/// that is not drawn yet.
	/// </summary>
	protected void drawRoomItem(RoomData roomData)
	{
		GameObject goMapRoom = (GameObject)(Instantiate(m_goMapRoomPrefab, new Vector3(0, 0, 0), Quaternion.identity));
		goMapRoom.transform.parent = m_goContain.transform;
		// Grid coordinates become map units with y negated, so rows grow downward; e.g. m_iRoomX 3
		// and m_iRoomY 2 with 64-unit cells give (160, -96).
		goMapRoom.transform.localPosition = new Vector3((roomData.m_iRoomX - 0.5f) * m_iCellSize, -(roomData.m_iRoomY - 0.5f) * m_iCellSize, 0);
		// Scale is the room's cell count divided by 4 times the cell size, e.g. m_iRoomW 8 gives
		// 128.
		goMapRoom.transform.localScale = new Vector3(roomData.m_iRoomW / 4.0f * m_iCellSize, roomData.m_iRoomH / 4.0f * m_iCellSize, 1);

		int i = 0;
		int size = roomData.m_listWallBounds.Count;
		WallBounds wallBounds = null;
		Rect rcBounds;
		GameObject goMapWall = null;
		
		for (i = 0; i < size; ++i)
		{
			wallBounds = roomData.m_listWallBounds[i];
			// A connecting wall facing a nonzero dead end is cut to a one-cell-wide strip that
			// reaches only to the dead end, offset by half a cell. E.g. m_iTopDeadend 3 with yMax
			// 5 gives yMin 2.5 and height 2.5, which is kept after rounding and scales to
			// (xMin*64, 160, 64, 160).
			if (wallBounds.m_wallType == WallBounds.WallType.TopConnect && roomData.m_iTopDeadend != 0)
			{
				rcBounds = new Rect(wallBounds.m_rcBounds.xMin, roomData.m_iTopDeadend - 0.5f, 1, wallBounds.m_rcBounds.yMax - (roomData.m_iTopDeadend - 0.5f));
				// A strip that rounds to less than one cell is not drawn at all.
				if (Mathf.RoundToInt(rcBounds.height) < 1)
				{
					continue;
				}
				rcBounds = new Rect(rcBounds.xMin * m_iCellSize, rcBounds.yMin * m_iCellSize, rcBounds.width * m_iCellSize, rcBounds.height * m_iCellSize);
			}
			else if (wallBounds.m_wallType == WallBounds.WallType.BotConnect && roomData.m_iBotDeadend != 0)
			{
				// The bottom strip runs from the wall's top edge down to half a cell past the dead
				// end row.
				rcBounds = new Rect(wallBounds.m_rcBounds.xMin, wallBounds.m_rcBounds.yMin, 1, roomData.m_iBotDeadend + 0.5f - wallBounds.m_rcBounds.yMin);
				if (Mathf.RoundToInt(rcBounds.height) < 1)
				{
					continue;
				}
				rcBounds = new Rect(rcBounds.xMin * m_iCellSize, rcBounds.yMin * m_iCellSize, rcBounds.width * m_iCellSize, rcBounds.height * m_iCellSize);
			}
			else if (wallBounds.m_wallType == WallBounds.WallType.LeftConnect && roomData.m_iLeftDeadend != 0)
			{
				// Left and right mirror top and bottom on the x axis, with the height fixed to one
				// cell.
				rcBounds = new Rect(roomData.m_iLeftDeadend - 0.5f, wallBounds.m_rcBounds.yMin, wallBounds.m_rcBounds.xMax - (roomData.m_iLeftDeadend - 0.5f), 1);
				if (Mathf.RoundToInt(rcBounds.width) < 1)
				{
					continue;
				}
				rcBounds = new Rect(rcBounds.xMin * m_iCellSize, rcBounds.yMin * m_iCellSize, rcBounds.width * m_iCellSize, rcBounds.height * m_iCellSize);
			}
			else if (wallBounds.m_wallType == WallBounds.WallType.RightConnect && roomData.m_iRightDeadend != 0)
			{
				rcBounds = new Rect(wallBounds.m_rcBounds.xMin, wallBounds.m_rcBounds.yMin, roomData.m_iRightDeadend + 0.5f - wallBounds.m_rcBounds.xMin, 1);
				if (Mathf.RoundToInt(rcBounds.width) < 1)
				{
					continue;
				}
				rcBounds = new Rect(rcBounds.xMin * m_iCellSize, rcBounds.yMin * m_iCellSize, rcBounds.width * m_iCellSize, rcBounds.height * m_iCellSize);
			}
			else
			{
				// Any other bound keeps its rectangle, only scaled from cells to map units.
				rcBounds = new Rect(wallBounds.m_rcBounds.xMin * m_iCellSize, wallBounds.m_rcBounds.yMin * m_iCellSize, wallBounds.m_rcBounds.width * m_iCellSize, wallBounds.m_rcBounds.height * m_iCellSize);
			}
			
			// All wall and connector types share the wall prefab, while obstacles get their own.
			if (wallBounds.m_wallType == WallBounds.WallType.Wall 
				|| wallBounds.m_wallType == WallBounds.WallType.TopConnect 
				|| wallBounds.m_wallType == WallBounds.WallType.BotConnect
				|| wallBounds.m_wallType == WallBounds.WallType.LeftConnect
				|| wallBounds.m_wallType == WallBounds.WallType.RightConnect)
			{
				goMapWall = (GameObject)(Instantiate(m_goMapWallPrefab, new Vector3(0, 0, 0), Quaternion.identity));
			}
			else if (wallBounds.m_wallType == WallBounds.WallType.Obstacle)
			{
				goMapWall = (GameObject)(Instantiate(m_goMapObstaclePrefab, new Vector3(0, 0, 0), Quaternion.identity));
			}
			goMapWall.transform.parent = m_goContain.transform;
			
			// Obstacles use z -2 and walls -1, keeping each kind on its own layer.
			if (wallBounds.m_wallType == WallBounds.WallType.Obstacle)
			{
				goMapWall.transform.localPosition = new Vector3(rcBounds.xMin, -rcBounds.yMin, -2);			
			}
			else
			{
				goMapWall.transform.localPosition = new Vector3(rcBounds.xMin, -rcBounds.yMin, -1);
			}
			// Scale divides the map size by 32, e.g. a one-cell wall 64 units wide gets scale 2.
			goMapWall.transform.localScale = new Vector3(rcBounds.width / 32.0f, rcBounds.height / 32.0f, 1);
		}
		
		Vector3 pos;
		GameObject goMapBox = null;
		// The dictionary check keeps a room from getting a second box marker. The room goes into
		// both m_dictBox and m_listBox so updateMapBox can later remove it.
		if (roomData.m_goBoxSpr != null && !m_dictBox.ContainsKey(roomData))
		{
			pos = roomData.m_goBoxSpr.transform.localPosition;
			goMapBox = (GameObject)(Instantiate(m_goMapBoxPrefab, new Vector3(0, 0, 0), Quaternion.identity));
			goMapBox.transform.parent = m_goContain.transform;
			goMapBox.transform.localPosition = new Vector3(pos.x, pos.y, -3);
			goMapBox.transform.localScale = new Vector3(16, 16, 1);
			m_dictBox[roomData] = goMapBox;
			m_listBox.Add(roomData);
		}
	}
}
