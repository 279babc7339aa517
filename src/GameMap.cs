using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Map of a dungeon battle, on the battle prefab.
/// Start loads the bundles of the map named by AccData.m_iMapId and of the battle sprites; once
/// UpdateManager is Done, Update reads the map ("World/map" + id) and the sprite tables, builds
/// the rooms with their walls, zones, box, fragiles, exit and traps, and reports Ready.
/// The handlers and map views on the same object wait for m_state == Ready, then copy what they
/// need from here.
/// </summary>
public class GameMap : MonoBehaviour
{
	public enum State
	{
		Init,
		Asset,
		Ready
	}

	public State m_state = State.Init;

	// 1マスのサイズ (プレハブで設定)
	public float m_fCellSize;

	public GameObject m_goWorldScene;
	public GameObject m_goColliderScene;
	public GameObject m_goEffectScene;
	public GameObject m_goFloorScene;
	// Set by UIMain when the battle page is created.
	public GameObject m_goWorldCamera;
	public GameObject m_goExitSpr;

	public XmlNode m_xmlMap;
	public XmlNode m_xmlBulletRoot;
	public XmlNode m_xmlDropRoot;
	public XmlNode m_xmlCharRoot;
	public XmlNode m_xmlBuffRoot;
	public XmlNode m_xmlDoorRoot;
	public XmlNode m_xmlEffectRoot;
	public XmlNode m_xmlTrapRoot;

	public List<RoomData> m_listRoom;
	// Rooms and traps near the player, refreshed by the map view.
	public List<RoomData> m_listCurRoom;
	public List<RoomData> m_listVisitedRoom;
	public List<GameObject> m_listTrap;
	public List<GameObject> m_listCurTrap;
	// Rooms by monster weight.
	public Dictionary<int, List<RoomData>> m_dictWeightRoom;

	public RoomData m_firstRoomData;
	public RoomData m_lastRoomData;

	// The map table and its bundle: "World/map" + id, "Map" + id + "Asset" (RaidGameMap has its own).
	protected string m_strMapXml = "World/map";
	protected string m_strMapAsset = "Map";

	// Story shown before and after the stage; 0 = none.
	public int m_iStartStoryId;
	public int m_iEndStoryId;

	// Asset bundles of this map, unloaded by GameMain.clearBattle.
	public string[] m_arrAsset;

	private XmlNode m_xmlBoxRoot;
	private XmlNode m_xmlFragileRoot;
	private GameObject m_goItemSprPrefab;
	private GameObject m_goTrapSprPrefab;
	private GameObject m_goTrapEffectSprPrefab;
	// 配置した宝箱の数
	private int m_iBoxNum;

	void Start()
	{
		m_goItemSprPrefab = Resources.Load<GameObject>("Prefabs/World/ItemSpr");
		m_goTrapSprPrefab = Resources.Load<GameObject>("Prefabs/World/TrapSpr");
		m_goTrapEffectSprPrefab = Resources.Load<GameObject>("Prefabs/World/TrapEffectSpr");

		m_listRoom = new List<RoomData>();
		m_listCurRoom = new List<RoomData>();
		m_listVisitedRoom = new List<RoomData>();
		m_listTrap = new List<GameObject>();
		m_listCurTrap = new List<GameObject>();
		m_dictWeightRoom = new Dictionary<int, List<RoomData>>();

		//マップとバトル素材のバンドル
		m_arrAsset = new string[] {
			m_strMapAsset + AccData.getInstance().m_iMapId + "Asset",
			"CharAsset",
			"BulletAsset",
			"EffectAsset",
			"DropAsset",
			"BuffAsset",
			"FragileAsset",
			"BoxAsset",
			"DoorAsset",
			"TrapAsset"
		};
		UpdateManager.getInstance().loadAssetBundle(m_arrAsset);
		m_state = State.Asset;
	}

	void Update()
	{
		// Builds once, when the bundles are in.
		if (m_state != State.Asset || UpdateManager.getInstance().m_updateState != UpdateManager.UpdateState.Done)
		{
			return;
		}

		//マップデータ
		m_xmlMap = getXml(m_strMapXml + AccData.getInstance().m_iMapId);
		//スプライトデータ
		m_xmlCharRoot = getXml("World/char");
		m_xmlBulletRoot = getXml("World/bullet");
		m_xmlEffectRoot = getXml("World/effect");
		m_xmlDropRoot = getXml("World/drop");
		m_xmlBuffRoot = getXml("World/buff");
		m_xmlDoorRoot = getXml("World/door");
		m_xmlTrapRoot = getXml("World/trap");
		m_xmlBoxRoot = getXml("World/box");
		m_xmlFragileRoot = getXml("World/fragile");

		m_iStartStoryId = getInt(m_xmlMap, "start_story", 0);
		m_iEndStoryId = getInt(m_xmlMap, "end_story", 0);

		//部屋を作成
		XmlNode xmlRoomRoot = XMLManager.getInstance().getElementById(m_xmlMap, "room");
		foreach (XmlNode xmlRoom in xmlRoomRoot.SelectNodes("room"))
		{
			createRoom(xmlRoom);
		}
		// The first room listed is the start, the last one the end.
		m_firstRoomData = m_listRoom[0];
		m_lastRoomData = m_listRoom[m_listRoom.Count - 1];

		m_state = State.Ready;
	}

	protected XmlNode getXml(string strName)
	{
		return XMLManager.getInstance().loadAndGetElement(UpdateManager.getInstance().getAsset<TextAsset>(strName));
	}

	protected int getInt(XmlNode xmlNode, string strAttr, int iDefault)
	{
		return (xmlNode.Attributes[strAttr] != null) ? int.Parse(xmlNode.Attributes[strAttr].Value) : iDefault;
	}

	protected float getFloat(XmlNode xmlNode, string strAttr, float fDefault)
	{
		return (xmlNode.Attributes[strAttr] != null) ? float.Parse(xmlNode.Attributes[strAttr].Value, System.Globalization.CultureInfo.InvariantCulture) : fDefault;
	}

	protected string getString(XmlNode xmlNode, string strAttr, string strDefault)
	{
		return (xmlNode.Attributes[strAttr] != null) ? xmlNode.Attributes[strAttr].Value : strDefault;
	}

	/// <summary>
	/// A cell rectangle relative to the room, made absolute. Integer cells are cell centres, so a
	/// rectangle starts half a cell before its first cell.
	/// </summary>
	protected Rect getCellRect(RoomData roomData, XmlNode xmlNode)
	{
		return new Rect(roomData.m_iRoomX + getInt(xmlNode, "x", 0) - 0.5f, roomData.m_iRoomY + getInt(xmlNode, "y", 0) - 0.5f,
			getInt(xmlNode, "w", 1), getInt(xmlNode, "h", 1));
	}

	/// <summary>
	/// A sprite placed at an absolute cell in the world scene, in front of what is above it.
	/// </summary>
	protected void setCellPos(GameObject goSpr, int iPosX, int iPosY)
	{
		goSpr.transform.parent = m_goWorldScene.transform;
		goSpr.transform.localPosition = new Vector3(iPosX * m_fCellSize, -iPosY * m_fCellSize, -iPosY / m_fCellSize);
		goSpr.transform.localScale = new Vector3(1, 1, 1);
	}

	protected void createRoom(XmlNode xmlRoom)
	{
		RoomData roomData = new RoomData();
		roomData.m_iRoomId = getInt(xmlRoom, "id", 0);
		roomData.m_iRoomX = getInt(xmlRoom, "x", 0);
		roomData.m_iRoomY = getInt(xmlRoom, "y", 0);
		roomData.m_iRoomW = getInt(xmlRoom, "w", 1);
		roomData.m_iRoomH = getInt(xmlRoom, "h", 1);
		roomData.m_iWeight = getInt(xmlRoom, "weight", 0);
		roomData.m_rcBounds = new Rect(roomData.m_iRoomX - 0.5f, roomData.m_iRoomY - 0.5f, roomData.m_iRoomW, roomData.m_iRoomH);
		roomData.m_rcWorldBounds = new Rect(roomData.m_rcBounds.x * m_fCellSize, roomData.m_rcBounds.y * m_fCellSize,
			roomData.m_rcBounds.width * m_fCellSize, roomData.m_rcBounds.height * m_fCellSize);
		// 入口 (部屋からの相対位置)
		roomData.m_v2Entry = new Vector2(roomData.m_iRoomX + getInt(xmlRoom, "entry_x", roomData.m_iRoomW / 2),
			roomData.m_iRoomY + getInt(xmlRoom, "entry_y", roomData.m_iRoomH / 2));

		m_listRoom.Add(roomData);
		if (!m_dictWeightRoom.ContainsKey(roomData.m_iWeight))
		{
			m_dictWeightRoom.Add(roomData.m_iWeight, new List<RoomData>());
		}
		m_dictWeightRoom[roomData.m_iWeight].Add(roomData);

		//床
		GameObject goFloor = new GameObject("Floor" + roomData.m_iRoomId);
		goFloor.AddComponent<SpriteRenderer>();
		goFloor.transform.parent = m_goFloorScene.transform;
		goFloor.transform.localPosition = new Vector3(roomData.m_rcWorldBounds.x, -roomData.m_rcWorldBounds.y, 0);
		goFloor.transform.localScale = new Vector3(1, 1, 1);

		createRoomWall(roomData, xmlRoom);

		foreach (XmlNode xmlObstacle in xmlRoom.SelectNodes("obstacle"))
		{
			addWall(roomData, getCellRect(roomData, xmlObstacle), WallBounds.WallType.Obstacle);
		}
		foreach (XmlNode xmlZone in xmlRoom.SelectNodes("zone"))
		{
			createZone(roomData, xmlZone);
		}
		foreach (XmlNode xmlBox in xmlRoom.SelectNodes("box"))
		{
			createBox(roomData, xmlBox);
		}
		foreach (XmlNode xmlFragile in xmlRoom.SelectNodes("fragile"))
		{
			roomData.m_listFragile.Add(createItem(roomData, xmlFragile, m_xmlFragileRoot, "still"));
		}
		foreach (XmlNode xmlTrap in xmlRoom.SelectNodes("trap"))
		{
			createTrap(roomData, xmlTrap);
		}
		// The exit is placed only when a rule of the stage asks for it.
		XmlNode xmlExit = xmlRoom.SelectSingleNode("exit");
		if (xmlExit != null && AccData.getInstance().m_bExit)
		{
			GameObject goExitSpr = new GameObject("ExitSpr");
			goExitSpr.AddComponent<SpriteRenderer>();
			setCellPos(goExitSpr, roomData.m_iRoomX + getInt(xmlExit, "x", 0), roomData.m_iRoomY + getInt(xmlExit, "y", 0));
			roomData.m_goExitSpr = goExitSpr;
			m_goExitSpr = goExitSpr;
		}
	}

	/// <summary>
	/// The outer ring of cells is wall, except where a gap opens a side. Top and bottom walls run
	/// the full width; left and right ones run between them.
	/// </summary>
	protected void createRoomWall(RoomData roomData, XmlNode xmlRoom)
	{
		int iLeft = roomData.m_iRoomX;
		int iTop = roomData.m_iRoomY;
		int iRight = roomData.m_iRoomX + roomData.m_iRoomW - 1;
		int iBot = roomData.m_iRoomY + roomData.m_iRoomH - 1;

		createSideWall(roomData, xmlRoom, "top", iLeft, iTop, roomData.m_iRoomW, true);
		createSideWall(roomData, xmlRoom, "bot", iLeft, iBot, roomData.m_iRoomW, true);
		createSideWall(roomData, xmlRoom, "left", iLeft, iTop + 1, roomData.m_iRoomH - 2, false);
		createSideWall(roomData, xmlRoom, "right", iRight, iTop + 1, roomData.m_iRoomH - 2, false);
	}

	protected void createSideWall(RoomData roomData, XmlNode xmlRoom, string strSide, int iX, int iY, int iLen, bool bHorizontal)
	{
		// 開口部のマス (辺の始点からの位置)
		bool[] arrOpen = new bool[iLen];
		foreach (XmlNode xmlGap in xmlRoom.SelectNodes("gap"))
		{
			if (!getString(xmlGap, "side", string.Empty).Equals(strSide))
			{
				continue;
			}
			int iFrom = getInt(xmlGap, "from", 0) - (bHorizontal ? 0 : 1);
			int iGapLen = getInt(xmlGap, "len", 1);
			for (int i = Mathf.Max(0, iFrom); i < Mathf.Min(iLen, iFrom + iGapLen); i++)
			{
				arrOpen[i] = true;
			}
		}

		int iStart = 0;
		for (int i = 0; i <= iLen; i++)
		{
			if (i < iLen && !arrOpen[i])
			{
				continue;
			}
			if (i > iStart)
			{
				Rect rcWall = bHorizontal ? new Rect(iX + iStart - 0.5f, iY - 0.5f, i - iStart, 1) : new Rect(iX - 0.5f, iY + iStart - 0.5f, 1, i - iStart);
				addWall(roomData, rcWall, WallBounds.WallType.Wall);
			}
			iStart = i + 1;
		}
	}

	/// <summary>
	/// A wall for the minimaps and its collider on the "WorldWall" layer, made the way
	/// PlayerHandler makes the wall of a locked door.
	/// </summary>
	protected void addWall(RoomData roomData, Rect rcBounds, WallBounds.WallType wallType)
	{
		WallBounds wallBounds = new WallBounds(rcBounds, m_fCellSize);
		wallBounds.m_wallType = wallType;
		roomData.addWallBounds(wallBounds);

		GameObject goColliderSpr = new GameObject("WallCollider");
		goColliderSpr.layer = LayerMask.NameToLayer("WorldWall");
		goColliderSpr.transform.parent = m_goColliderScene.transform;
		goColliderSpr.transform.localPosition = new Vector3(wallBounds.m_rcWorldBounds.x, -wallBounds.m_rcWorldBounds.y, 0);
		goColliderSpr.transform.localScale = new Vector3(1, 1, 1);

		BoxCollider2D boxCollider = goColliderSpr.AddComponent<BoxCollider2D>();
		boxCollider.center = new Vector2(wallBounds.m_rcWorldBounds.width / 2, -wallBounds.m_rcWorldBounds.height / 2);
		boxCollider.size = new Vector2(wallBounds.m_rcWorldBounds.width, wallBounds.m_rcWorldBounds.height);

		WorldColliderHit worldColliderHit = goColliderSpr.AddComponent<WorldColliderHit>();
		worldColliderHit.m_collType = WorldColliderHit.ColliderType.Wall;
	}

	/// <summary>
	/// Zones by type: monster (spawn area), door (locks behind the player while monsters remain),
	/// story (a story once), quote (a floor message once), lock.
	/// </summary>
	protected void createZone(RoomData roomData, XmlNode xmlZone)
	{
		string strType = getString(xmlZone, "type", string.Empty).ToUpper();
		Rect rcBounds = getCellRect(roomData, xmlZone);
		ZoneData zoneData = null;

		if (strType.Equals("MONSTER"))
		{
			zoneData = new ZoneData();
			roomData.m_listMonsterZone.Add(zoneData);
		}
		else if (strType.Equals("DOOR"))
		{
			DoorZoneData doorZoneData = new DoorZoneData();
			doorZoneData.m_iDoorId = getInt(xmlZone, "door_id", 0);
			// 扉の位置は絶対座標
			doorZoneData.m_iPosX = roomData.m_iRoomX + getInt(xmlZone, "pos_x", getInt(xmlZone, "x", 0));
			doorZoneData.m_iPosY = roomData.m_iRoomY + getInt(xmlZone, "pos_y", getInt(xmlZone, "y", 0));
			doorZoneData.m_strDirect = getString(xmlZone, "direct", "n");
			roomData.m_listDoorZone.Add(doorZoneData);
			zoneData = doorZoneData;
		}
		else if (strType.Equals("STORY"))
		{
			StoryZoneData storyZoneData = new StoryZoneData();
			storyZoneData.m_iStoryId = getInt(xmlZone, "story_id", 0);
			roomData.m_listStoryZone.Add(storyZoneData);
			zoneData = storyZoneData;
		}
		else if (strType.Equals("QUOTE"))
		{
			QuoteZoneData quoteZoneData = new QuoteZoneData();
			quoteZoneData.m_iQuoteId = getInt(xmlZone, "id", 0);
			// 台詞の位置は部屋からの相対座標
			quoteZoneData.m_iPosX = getInt(xmlZone, "pos_x", getInt(xmlZone, "x", 0));
			quoteZoneData.m_iPosY = getInt(xmlZone, "pos_y", getInt(xmlZone, "y", 0));
			quoteZoneData.m_strMsg = getString(xmlZone, "msg", string.Empty).Replace("\\n", "\n");
			roomData.m_listQuoteZone.Add(quoteZoneData);
			zoneData = quoteZoneData;
		}
		else if (strType.Equals("LOCK"))
		{
			LockZoneData lockZoneData = new LockZoneData();
			lockZoneData.m_iLockId = getInt(xmlZone, "id", 0);
			roomData.m_listLockZone.Add(lockZoneData);
			zoneData = lockZoneData;
		}

		if (zoneData != null)
		{
			zoneData.addBounds(rcBounds, m_fCellSize);
		}
	}

	/// <summary>
	/// A WorldItem (box, fragile) at its cell, its sprite from the given table.
	/// </summary>
	protected GameObject createItem(RoomData roomData, XmlNode xmlItem, XmlNode xmlSprRoot, string strAction)
	{
		XmlNode xmlSpr = XMLManager.getInstance().getElementById(xmlSprRoot, getString(xmlItem, "spr_id", "1"));
		GameObject goItemSpr = (GameObject)Instantiate(m_goItemSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
		setCellPos(goItemSpr, roomData.m_iRoomX + getInt(xmlItem, "x", 0), roomData.m_iRoomY + getInt(xmlItem, "y", 0));

		addSprite(goItemSpr.GetComponent<WorldItem>().m_goSpr, xmlSpr, strAction);
		return goItemSpr;
	}

	/// <summary>
	/// A GameSprite of the table entry on the object, playing the action.
	/// </summary>
	protected void addSprite(GameObject goSpr, XmlNode xmlSpr, string strAction)
	{
		GameSprite gameSprite = goSpr.AddComponent<GameSprite>();
		gameSprite.m_strAction = strAction;
		gameSprite.initSprite(xmlSpr, UpdateManager.getInstance().getSpriteAsset(xmlSpr.Attributes["tex_name"].Value));
		gameSprite.play();
	}

	/// <summary>
	/// One box a room at most, and only as many as the stage's CLEAR_BOX rule counts (total).
	/// </summary>
	protected void createBox(RoomData roomData, XmlNode xmlBox)
	{
		if (roomData.m_goBoxSpr != null || m_iBoxNum >= AccData.getInstance().m_iTotalBoxNum)
		{
			return;
		}
		roomData.m_goBoxSpr = createItem(roomData, xmlBox, m_xmlBoxRoot, "close");
		m_iBoxNum++;
	}

	/// <summary>
	/// A WorldTrap with its parameters; TrapHandler runs it by type (BLADE, SHOT, NAIL, POOL,
	/// ROCK, TREE, CANNON, SAW).
	/// </summary>
	protected void createTrap(RoomData roomData, XmlNode xmlTrap)
	{
		GameObject goTrapSpr = (GameObject)Instantiate(m_goTrapSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
		WorldTrap worldTrap = goTrapSpr.GetComponent<WorldTrap>();
		worldTrap.m_xmlTrap = xmlTrap;
		worldTrap.m_roomData = roomData;
		worldTrap.m_strType = getString(xmlTrap, "type", "POOL").ToUpper();
		worldTrap.m_iPosX = roomData.m_iRoomX + getInt(xmlTrap, "x", 0);
		worldTrap.m_iPosY = roomData.m_iRoomY + getInt(xmlTrap, "y", 0);
		worldTrap.m_strBaseDirect = getString(xmlTrap, "direct", "top");
		worldTrap.m_strDirect = worldTrap.m_strBaseDirect;
		worldTrap.m_fPeriod = getFloat(xmlTrap, "period", 0);
		worldTrap.m_fDistance = getFloat(xmlTrap, "distance", 0);
		worldTrap.m_fSpeed = getFloat(xmlTrap, "speed", 0);
		worldTrap.m_fSprSpeed = getFloat(xmlTrap, "spr_speed", 0);
		worldTrap.m_fSize = getFloat(xmlTrap, "size", m_fCellSize);
		worldTrap.m_fDelay = getFloat(xmlTrap, "delay", 0);
		worldTrap.m_fPush = getFloat(xmlTrap, "push", 0);
		worldTrap.m_fPushDis = getFloat(xmlTrap, "push_dis", 0);
		worldTrap.m_fAtkSpd = getFloat(xmlTrap, "atk_spd", worldTrap.m_fAtkSpd);
		worldTrap.m_strHp = getString(xmlTrap, "hp", worldTrap.m_strHp);
		worldTrap.m_iReleaseNum = getInt(xmlTrap, "release_num", 0);
		// 罠のバフ (buff_id がある時)
		if (xmlTrap.Attributes["buff_id"] != null)
		{
			worldTrap.m_xmlBuff = xmlTrap;
		}
		setCellPos(goTrapSpr, worldTrap.m_iPosX, worldTrap.m_iPosY);

		// 罠のスプライト: 刃 (BLADE, SAW) は回る・動く部分に、発射 (SHOT, NAIL) は m_goReleaseTrap の下の効果に
		// (TrapHandler がその release を再生する)、他は罠そのものに
		XmlNode xmlSpr = XMLManager.getInstance().getElementById(m_xmlTrapRoot, getString(xmlTrap, "spr_id", "1"));
		string strType = worldTrap.m_strType;
		if (strType.Contains("SHOT") || strType.Contains("NAIL"))
		{
			createTrapEffect(xmlSpr, worldTrap.m_goReleaseTrap, "still");
		}
		else
		{
			addSprite(strType.Contains("BLADE") || strType.Contains("SAW") ? worldTrap.m_goBladeTrap : worldTrap.m_goBotTrap, xmlSpr, "still");
		}
		// 大砲の弾 (CANNON): ワールドに隠しておき、TrapHandler が落ちるマスに出して delay, release, hit を再生する
		worldTrap.m_listRelease = new List<GameObject>();
		for (int i = 0; i < worldTrap.m_iReleaseNum; i++)
		{
			GameObject goReleaseSpr = createTrapEffect(xmlSpr, m_goWorldScene, "delay");
			goReleaseSpr.SetActive(false);
			worldTrap.m_listRelease.Add(goReleaseSpr);
		}

		m_listTrap.Add(goTrapSpr);
	}

	/// <summary>
	/// A TrapEffectSpr (WorldTrapEffect) at the origin of the parent, its sprite from the trap table.
	/// The map builds these before the trap handlers run, so it does not use their getTrapEffectSpr.
	/// </summary>
	protected GameObject createTrapEffect(XmlNode xmlSpr, GameObject goParent, string strAction)
	{
		GameObject goEffectSpr = (GameObject)Instantiate(m_goTrapEffectSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
		goEffectSpr.transform.parent = goParent.transform;
		goEffectSpr.transform.localPosition = new Vector3(0, 0, 0);
		goEffectSpr.transform.localScale = new Vector3(1, 1, 1);
		addSprite(goEffectSpr.GetComponent<WorldTrapEffect>().m_goSpr, xmlSpr, strAction);
		return goEffectSpr;
	}
}
