/*
 * Builds a minimap that reveals rooms one at a time as the player enters them, laid out on its own
 * grid rather than from the level's room coordinates. Once GameMap, PlayerMap and MonsterMap are
 * Ready, each frame reads the player's current room. A new room is placed two grid steps from the
 * previous room's marker, in the direction the room coordinates changed, with a corridor marker on
 * the step between, and the container is shifted to center it. A room already in m_dictRoomMap
 * only moves the character marker back onto it, and m_lastRoomData carries the previous room
 * between frames.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIMap2 : MonoBehaviour
{
	public enum State
	{
		Init = 1,
		Ready,
	};

	public GameObject m_goBattle;
	public GameObject m_goContain;
	
	private GameObject m_goMapRoomPrefab;
	private GameObject m_goMapCharPrefab;
	private GameObject m_goMapCorridorTopPrefab;
	private GameObject m_goMapCorridorBotPrefab;
	private GameObject m_goMapCorridorLeftPrefab;
	private GameObject m_goMapCorridorRightPrefab;

	private MonsterMap m_monsterMap;
	private GameMap m_gameMap;
	private PlayerMap m_playerMap;
	
	private GameObject m_goPlayerSpr;
	/// <summary>
	/// Room the player was in on the last processed frame; while it is null, the next room is drawn
	/// at the origin.
	/// </summary>
	private RoomData m_lastRoomData;
	private GameObject m_goMapChar;
	/// <summary>
	/// Union of the visited grid cells, grown by expandsBounds; it starts as the zero rect at the
	/// origin.
	/// </summary>
	private Rect m_rcSize;
	/// <summary>
	/// Marker for each visited room; its MapRoom component stores the grid coordinates that later
	/// steps are measured from.
	/// </summary>
	private Dictionary<RoomData, GameObject> m_dictRoomMap;
	private int m_iCellSize = 48;
	
	public State m_state = State.Init;
	
	// Use this for initialization
	private void Start()
	{
		m_goMapRoomPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapRoom");
		m_goMapCharPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapChar");
		m_goMapCorridorTopPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapCorridorTop");
		m_goMapCorridorBotPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapCorridorBot");
		m_goMapCorridorLeftPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapCorridorLeft");
		m_goMapCorridorRightPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapCorridorRight");
		
		m_gameMap = m_goBattle.GetComponent<GameMap>();
		m_playerMap = m_goBattle.GetComponent<PlayerMap>();
		m_monsterMap = m_goBattle.GetComponent<MonsterMap>();
		m_dictRoomMap = new Dictionary<RoomData, GameObject>();
		m_rcSize = new Rect();
	}
	
	// Update is called once per frame
	private void Update()
	{	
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
			
		// Init only captures the player sprite. Rooms are drawn lazily in the Ready branch below,
		// which also runs on this same frame.
		if (m_state == State.Init)
		{
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_state = State.Ready;
		}
		
		if (m_state == State.Ready)
		{
			WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
			
			// Frames where the player is in no room change nothing, including m_lastRoomData.
			if (worldPlayer.m_roomData == null)
			{
				return;
			}
			
			if (!m_dictRoomMap.ContainsKey(worldPlayer.m_roomData))
			{
				GameObject goMapRoom = null;
				
				// The first room seen is drawn at grid (0, 0) and the character marker is created
				// with it; the other branches move that marker, so they rely on this running
				// first.
				if (m_lastRoomData == null)
				{
					goMapRoom = drawMapRoom(0, 0);
					m_dictRoomMap.Add(worldPlayer.m_roomData, goMapRoom);
					m_rcSize = expandsBounds(m_rcSize, new Rect(0, 0, 1, 1));
					
					m_goMapChar = (GameObject)(Instantiate(m_goMapCharPrefab, new Vector3(0, 0, 0), Quaternion.identity));
					m_goMapChar.transform.parent = m_goContain.transform;
					m_goMapChar.transform.localPosition = new Vector3(0, 0, -2);
					m_goMapChar.transform.localScale = new Vector3(1, 1, 1);
				}
				else
				{
					GameObject goLastRoom = m_dictRoomMap[m_lastRoomData];
					MapRoom mapRoom = goLastRoom.GetComponent<MapRoom>();
					Vector2 posLast          = new Vector2();
					Vector2 posCur           = new Vector2();
					GameObject goMapCorridor = null;
					GameObject goMapCorridorPrefab = null;
					
					// A vertical change is tested before a horizontal one. E.g. from (0, 0) to a
					// room with a smaller m_iRoomY, the corridor goes to (0, -1) and the room to
					// (0, -2), displayed at y 48 and 96 with 48-unit cells.
					if (worldPlayer.m_roomData.m_iRoomY < m_lastRoomData.m_iRoomY)
					{
						posLast = new Vector2(mapRoom.m_iCoordX, mapRoom.m_iCoordY - 1);
						posCur  = new Vector2(mapRoom.m_iCoordX, mapRoom.m_iCoordY - 2);
						goMapCorridorPrefab = m_goMapCorridorTopPrefab;
					}
					else if (worldPlayer.m_roomData.m_iRoomY > m_lastRoomData.m_iRoomY)
					{
						posLast = new Vector2(mapRoom.m_iCoordX, mapRoom.m_iCoordY + 1);
						posCur  = new Vector2(mapRoom.m_iCoordX, mapRoom.m_iCoordY + 2);
						goMapCorridorPrefab = m_goMapCorridorBotPrefab;
					}
					else if (worldPlayer.m_roomData.m_iRoomX < m_lastRoomData.m_iRoomX)
					{
						posLast = new Vector2(mapRoom.m_iCoordX - 1, mapRoom.m_iCoordY);
						posCur  = new Vector2(mapRoom.m_iCoordX - 2, mapRoom.m_iCoordY);
						goMapCorridorPrefab = m_goMapCorridorLeftPrefab;
					}
					else if (worldPlayer.m_roomData.m_iRoomX > m_lastRoomData.m_iRoomX)
					{
						posLast = new Vector2(mapRoom.m_iCoordX + 1, mapRoom.m_iCoordY);
						posCur  = new Vector2(mapRoom.m_iCoordX + 2, mapRoom.m_iCoordY);
						goMapCorridorPrefab = m_goMapCorridorRightPrefab;
					}

					goMapCorridor = (GameObject)(Instantiate(goMapCorridorPrefab, new Vector3(0, 0, 0), Quaternion.identity));
					goMapCorridor.transform.parent = m_goContain.transform;
					// Grid y is negated for display, as in drawMapRoom.
					goMapCorridor.transform.localPosition = new Vector3(posLast.x * m_iCellSize, -posLast.y * m_iCellSize, -1);
					goMapCorridor.transform.localScale = new Vector3(1, 1, 1);

					goMapRoom = drawMapRoom((int)posCur.x, (int)posCur.y);
					m_dictRoomMap.Add(worldPlayer.m_roomData, goMapRoom);
					m_goMapChar.transform.localPosition = new Vector3(posCur.x * m_iCellSize, -posCur.y * m_iCellSize, -2);
					
					// Takes the new room's position through world space into this object's local
					// space and subtracts it from the container's position, so the new room ends
					// up at this object's origin; revisits do not recenter.
					Vector3 posWorld = m_goContain.transform.TransformPoint(new Vector3(posCur.x * m_iCellSize, -posCur.y * m_iCellSize, 0));
					Vector3 posLocal = gameObject.transform.InverseTransformPoint(posWorld);
					
					Vector3 posDisplay = m_goContain.transform.localPosition;
					posDisplay.x -= posLocal.x;
					posDisplay.y -= posLocal.y;
					
					m_goContain.transform.localPosition = posDisplay;
					
					m_rcSize = expandsBounds(m_rcSize, new Rect(posCur.x, posCur.y, 1, 1));
				}
				m_lastRoomData = worldPlayer.m_roomData;
			}
			else
			{
				// A revisited room keeps its original marker, and only the character marker moves.
				GameObject goMapRoom = m_dictRoomMap[worldPlayer.m_roomData];
				MapRoom mapRoom = goMapRoom.GetComponent<MapRoom>();
				Vector2 posCur  = new Vector2(mapRoom.m_iCoordX, mapRoom.m_iCoordY);
				m_goMapChar.transform.localPosition = new Vector3(posCur.x * m_iCellSize, -posCur.y * m_iCellSize, -2);
				m_lastRoomData = worldPlayer.m_roomData;
			}
		}
	}
	
	/// <summary>
	/// Returns the smallest rect holding both inputs; Rect is a struct, so rcBoundsA is a copy.
	/// E.g. (0,0,1,1) and (-2,0,1,1) give xMin -2, xMax 1 and width 3.
	/// </summary>
	protected Rect expandsBounds(Rect rcBoundsA, Rect rcBoundsB)
	{
		rcBoundsA.xMin = Mathf.Min(rcBoundsA.xMin, rcBoundsB.xMin);
		rcBoundsA.yMin = Mathf.Min(rcBoundsA.yMin, rcBoundsB.yMin);
		rcBoundsA.xMax = Mathf.Max(rcBoundsA.xMax, rcBoundsB.xMax);
		rcBoundsA.yMax = Mathf.Max(rcBoundsA.yMax, rcBoundsB.yMax);
		
		return rcBoundsA;
	}

	/// <summary>
	/// Places a room marker at the grid coordinates times m_iCellSize with y negated, and records
	/// those coordinates on its MapRoom for the next step's offset; e.g. (2, -1) lands at (96, 48).
	/// </summary>
	protected GameObject drawMapRoom(int iCoordX, int iCoordY)
	{
		GameObject goMapRoom = (GameObject)(Instantiate(m_goMapRoomPrefab, new Vector3(0, 0, 0), Quaternion.identity));
		goMapRoom.transform.parent = m_goContain.transform;
		goMapRoom.transform.localPosition = new Vector3(iCoordX * m_iCellSize, -iCoordY * m_iCellSize, 0);
		goMapRoom.transform.localScale = new Vector3(1, 1, 1);
		
		MapRoom mapRoom = goMapRoom.GetComponent<MapRoom>();
		mapRoom.m_iCoordX = iCoordX;
		mapRoom.m_iCoordY = iCoordY;
		
		return goMapRoom;
	}
}
