/*
 * Plain data for one room of the map. It holds the grid position and size, bounds in grid and
 * world units, links to parent rooms and connections, and per-room lists of walls, floors, zones,
 * fragile objects and placed sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomData
{
	public int m_iRoomId;
	public int m_iRoomX;
	public int m_iRoomY;
	public int m_iRoomW;
	public int m_iRoomH;
	public int m_iWeight;
	public int[] m_arrDeadendId;
	public int[] m_arrCorridorId;
	public bool m_bDraw;
	public ConnectData m_entryConnect;
	public ConnectData m_exitConnect;
	public Rect m_rcBounds;
	public Rect m_rcWorldBounds;
	
	public RoomData m_parentRoom;
	public List<RoomData> m_listParent;
	public List<WallBounds> m_listWallBounds;
	public Dictionary<string, List<ConnectData>> m_dictConnect;
	public Vector2 m_v2Entry;
	public List<WallRectData> m_listTopWallRect;
	public List<WallRectData> m_listBotWallRect;
	public List<FloorRectData> m_listFloorRect;
	public List<ZoneData> m_listMonsterZone;
	public List<GameObject> m_listFragile;
	public List<LockZoneData> m_listLockZone;
	public List<StoryZoneData> m_listStoryZone;
	public List<QuoteZoneData> m_listQuoteZone;
	public List<DoorZoneData> m_listDoorZone;
	public List<int> m_listCorridor;
	public List<int> m_listDeadend;
	public GameObject m_goBoxSpr;
	public GameObject m_goBossSpr;
	public GameObject m_goExitSpr;
	public int m_iTopDeadend;
	public int m_iBotDeadend;
	public int m_iLeftDeadend;
	public int m_iRightDeadend;
	public int m_iMonsterNum;
	
	/// <summary>
	/// Creates every list and the connection dictionary so callers can add to them right away. The
	/// arrays, connect data, rects and sprite references stay null or zero until assigned.
	/// </summary>
	public RoomData()
	{
		m_listParent = new List<RoomData>();
		m_listCorridor = new List<int>();
		m_listDeadend = new List<int>();
		m_listWallBounds = new List<WallBounds>();
		m_dictConnect = new Dictionary<string, List<ConnectData>>();
		m_listTopWallRect = new List<WallRectData>();
		m_listBotWallRect = new List<WallRectData>();
		m_listFloorRect = new List<FloorRectData>();
		m_listMonsterZone = new List<ZoneData>();
		m_listFragile = new List<GameObject>();
		m_listLockZone = new List<LockZoneData>();
		m_listStoryZone = new List<StoryZoneData>();
		m_listQuoteZone = new List<QuoteZoneData>();
		m_listDoorZone = new List<DoorZoneData>();
	}
	
	/// <summary>
	/// Both add methods append without checking for duplicates or null.
	/// </summary>
	public void addParent(RoomData roomData)
	{
		m_listParent.Add(roomData);
	}
	
	public void addWallBounds(WallBounds wallBounds)
	{
		m_listWallBounds.Add(wallBounds);
	}
}
