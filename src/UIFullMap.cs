/*
 * Builds a mini-map of the battle level once the GameMap, PlayerMap and MonsterMap components on
 * m_goBattle all report Ready. Update then copies their rooms, monsters, visited rooms and player,
 * boss and exit sprites. It creates marker prefabs under m_goContain at those sprites' local
 * positions, plus each room's floor, walls, obstacles, box and a cover for unvisited rooms. Map
 * objects are tracked in collections keyed by their source RoomData or monster sprite, so each
 * clear/draw pair can compare current against drawn items. Finally it centres a ScrollView over
 * the content and closes when the enter button is clicked.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIFullMap : MonoBehaviour {
	/// <summary>
	/// Must be assigned before Start; it has to carry the GameMap, PlayerMap and MonsterMap
	/// components that Start reads and Update polls.
	/// </summary>
	public GameObject m_goBattle = null;

	/// <summary>
	/// Parent of every map object created here; Update moves it to centre the content and hands it
	/// to the ScrollView as the scrolled content.
	/// </summary>
	public GameObject m_goContain = null;
	public GameObject m_goView = null;

	private GameObject m_goMapPlayer = null;
	private GameObject m_goBossSpr = null;
	private GameObject m_goMapBoss = null;
	private GameObject m_goExitSpr = null;
	private GameObject m_goMapExit = null;

	private MonsterMap m_monsterMap = null;
	private GameMap m_gameMap = null;
	private PlayerMap m_playerMap = null;
	private GameObject m_goPlayerSpr = null;

	/// <summary>
	/// Rooms already drawn, in draw order; m_dictRoom maps each to every map object created for it,
	/// so clearRoomItem can destroy them all.
	/// </summary>
	private List<RoomData> m_listLastRoom = null;
	private Dictionary<RoomData, List<GameObject>> m_dictRoom = null;
	/// <summary>
	/// Holds the same List instance as GameMap.m_listRoom, so changes made to that list are seen
	/// here.
	/// </summary>
	private List<RoomData> m_listCurRoom = null;

	/// <summary>
	/// Holds the same List instance as MonsterMap.m_listMonster; m_dictMonster maps each drawn
	/// sprite to its marker and m_listLastMonster keeps the drawn ones in order.
	/// </summary>
	private List<GameObject> m_listCurMonster = null;
	private Dictionary<GameObject, GameObject> m_dictMonster = null;
	private List<GameObject> m_listLastMonster = null;

	/// <summary>
	/// Box markers by room; m_listBox holds the same rooms so updateMapBox can walk them and drop
	/// markers whose box sprite is gone.
	/// </summary>
	private Dictionary<RoomData, GameObject> m_dictBox = null;
	private List<RoomData> m_listBox = null;
	private RoomData m_lastRoomData = null;

	/// <summary>
	/// Holds the same List instance as GameMap.m_listVisitedRoom, so rooms drawRoomItem marks as
	/// visited are added to GameMap's list too.
	/// </summary>
	private List<RoomData> m_listVistiedRoom = null;

	/// <summary>
	/// A click on this object fires the end callbacks and closes the map (see doTouchCallback).
	/// </summary>
	public GameObject m_goEnterBtn = null;

	private GameObject m_goMapRoomPrefab = null;
	private GameObject m_goMapRoomPrefab2 = null;
	private GameObject m_goMapWallPrefab = null;
	private GameObject m_goMapObstaclePrefab = null;
	private GameObject m_goMapPlayerPrefab = null;
	private GameObject m_goMapMonsterPrefab = null;
	private GameObject m_goMapBossPrefab = null;
	private GameObject m_goMapBoxPrefab = null;
	private GameObject m_goMapExitPrefab = null;

	/// <summary>
	/// Map units per grid cell: RoomData and wall coordinates are multiplied by this, e.g. cell 3
	/// becomes 192.
	/// </summary>
	private int m_iCellSize = 64;

	public enum State {Init = 1, Ready = 2}
	/// <summary>
	/// Init until Update has built the map; Ready keeps Update from building it again.
	/// </summary>
	public State m_state = State.Init;

	public delegate void doMapEndCallback(GameObject gameObject2);
	public doMapEndCallback m_callback = null;
	/// <summary>
	/// Callbacks are combined with +=, so adding the same one twice makes it run twice on close.
	/// </summary>
	public void addEndCallback(doMapEndCallback callback) { //加入的回调函数
		m_callback += callback;
	}

	// Use this for initialization
	void Start () {
		// MapRoom2 draws a room floor; MapRoom3 is the cover drawn over rooms not yet visited.
		m_goMapRoomPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapRoom2");
		m_goMapRoomPrefab2 = Resources.Load<GameObject>("Prefabs/UIMap/MapRoom3");
		m_goMapExitPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapExit");
		m_goMapWallPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapWall");
		m_goMapObstaclePrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapObstacle");
		m_goMapPlayerPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapPlayer");
		m_goMapMonsterPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapMonster");
		m_goMapBossPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapBoss");
		m_goMapBoxPrefab = Resources.Load<GameObject>("Prefabs/UIMap/MapBox");

		m_gameMap = m_goBattle.GetComponent<GameMap>();
		m_playerMap = m_goBattle.GetComponent<PlayerMap>();
		m_monsterMap = m_goBattle.GetComponent<MonsterMap>();
	}
	
	// Update is called once per frame
	void Update () {
		// Returns early each frame until all three sources are Ready; after that the Init branch
		// runs once.
		if (m_gameMap.m_state != GameMap.State.Ready) {
			return;
		}

		if (m_playerMap.m_state != PlayerMap.State.Ready) {
			return;
		}

		if (m_monsterMap.m_state != MonsterMap.State.Ready) {
			return;
		}

		if (m_state == State.Init) {

			// Tracking collections start empty, so the clear passes below remove nothing on this
			// build and the draw passes create every marker.
			m_listLastRoom = new List<RoomData>();
			m_listLastMonster = new List<GameObject>();
			m_dictBox = new Dictionary<RoomData,GameObject>();
			m_listBox = new List<RoomData>();
			m_dictMonster = new Dictionary<GameObject, GameObject>();
			m_dictRoom = new Dictionary<RoomData, List<GameObject>>();

			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_listCurRoom = m_gameMap.m_listRoom;

			m_goBossSpr = m_monsterMap.m_goBossSpr;
			m_goExitSpr = m_gameMap.m_goExitSpr;
			m_lastRoomData = m_gameMap.m_lastRoomData;
			m_listCurMonster = m_monsterMap.m_listMonster;
			m_listVistiedRoom = m_gameMap.m_listVisitedRoom;
			
			// The player marker must exist before updateMapPlayer; boss and exit markers are
			// created only when those sprites exist, and their update calls check the same null.
			initMapPlayer();
			initMapBoss();
			initMapExit();

			// Each clear/draw pair compares the current list with what was drawn: stale items are
			// destroyed, new ones created.
			clearOutViewRoom();
			drawInViewRoom();

			clearOutViewMonster();
			drawInViewMonster();

			updateMapExit();
			updateMapBoss();
			updateMapPlayer();
			updateMapBox();

			float bgWidth = GameConfig.getInstance().m_gameW;
			float bgHeigth = GameConfig.getInstance().m_gameH;

			// Measured after everything is drawn and before the container moves, in the container
			// parent's space, with y at the top edge.
			Rect rcSrc = get2DRenderRect(m_goContain);

			ScrollView sv = m_goView.AddComponent<ScrollView>();

			sv.m_goContain = m_goContain;

			sv.m_bFixSize = true;
			sv.m_rcSize = rcSrc;

			sv.m_bDragMap = true;
			sv.m_rcBounds = new Rect(0, 0, bgWidth, bgHeigth);

			// Inside is used only when the drawn map is smaller than the screen in both width and
			// height; otherwise Outside.
			if (rcSrc.width < bgWidth && rcSrc.height < bgHeigth) {
				m_goView.GetComponent<ScrollView>().m_limitType = ScrollView.LimitType.Inside;
			} else {
				m_goView.GetComponent<ScrollView>().m_limitType = ScrollView.LimitType.Outside;
			}

			m_goView.GetComponent<ScrollView>().m_dragType = ScrollView.DragType.Free;

			// Example: screen 960x640 and content rect x=-100, top y=50, 640x320 give offsets 160
			// and 160, so the container moves to (260, -210); its left edge lands at 160 and its
			// top at -160.
			float fOffsetX = (bgWidth - rcSrc.width)/2.0f;
			float fOffsetY = (bgHeigth - rcSrc.height)/2.0f;

			m_goContain.transform.localPosition = new Vector3(-rcSrc.x + fOffsetX, -(rcSrc.y + fOffsetY), -1.0f);

			// The click listener is registered only here, after the map is built.
			gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);

			m_state = State.Ready;
		}
	}

	/// <summary>
	/// Destroys markers for monsters no longer in the current list; after each Remove the index
	/// steps back so the element shifted into slot i is not skipped.
	/// </summary>
	protected void clearOutViewMonster() {
		GameObject goSpr = null;
		for (int i = 0; i < m_listLastMonster.Count; i++) {
			goSpr = m_listLastMonster[i];

			if (!m_listCurMonster.Contains(goSpr)) {
				Destroy(m_dictMonster[goSpr]);

				m_listLastMonster.Remove(goSpr);
				m_dictMonster.Remove(goSpr);
				i--;
			}
		}
	}

	/// <summary>
	/// The exit marker starts at the container origin with z -5; updateMapExit moves it onto the
	/// exit sprite.
	/// </summary>
	protected void initMapExit() {
		if (m_goExitSpr != null) {
			GameObject goMapExit = (GameObject)Instantiate(m_goMapExitPrefab, Vector3.zero, Quaternion.identity);
			goMapExit.layer = 0;
			goMapExit.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;

			goMapExit.transform.parent = m_goContain.transform;
			goMapExit.transform.localPosition = new Vector3(0, 0, -5f);
			goMapExit.transform.localScale = new Vector3(16f, 16f, 5f);

			m_goMapExit = goMapExit;
		}
	}
	
	/// <summary>
	/// Copies only x and y, keeping z at -5; depths used here are rooms 0, walls -1, obstacles -2,
	/// boxes -3, monsters and player -4, boss and exit -5, covers -8.
	/// </summary>
	protected void updateMapExit() {
		if (m_goExitSpr != null) {
			Vector3 vPos = m_goExitSpr.transform.localPosition;
			m_goMapExit.transform.localPosition = new Vector3(vPos.x, vPos.y, -5f);
		}
	}

	/// <summary>
	/// Same pattern as initMapExit for the boss sprite; m_goMapBoss stays null when there is no
	/// boss.
	/// </summary>
	protected void initMapBoss() {
		if (m_goBossSpr != null) {
			GameObject goMapBoss = (GameObject)Instantiate(m_goMapBossPrefab, Vector3.zero, Quaternion.identity);
			goMapBoss.layer = 0;
			goMapBoss.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;

			goMapBoss.transform.parent = m_goContain.transform;
			goMapBoss.transform.localPosition = new Vector3(0, 0, -5f);
			goMapBoss.transform.localScale = new Vector3(16f, 16f, 1f);

			m_goMapBoss = goMapBoss;
		}
	}

	protected void updateMapBoss() {
		if (m_goBossSpr != null) {
			Vector3 vPos = m_goBossSpr.transform.localPosition;
			m_goMapBoss.transform.localPosition = new Vector3(vPos.x, vPos.y, -5f);
		}
	}

	/// <summary>
	/// Unmapped monsters get a new marker recorded in both m_dictMonster and m_listLastMonster;
	/// mapped ones just have their marker moved to the sprite's current x and y.
	/// </summary>
	protected void drawInViewMonster() {
		GameObject goMapMonster = null;
		GameObject goMonsterSpr = null;
		Vector3 vPos;

		int iCount = m_listCurMonster.Count;
		for (int i = 0; i < iCount; i++) {
			goMonsterSpr = m_listCurMonster[i];
			if (!m_dictMonster.ContainsKey(goMonsterSpr)) {
				
				goMapMonster = drawMapMonster(goMonsterSpr);

				m_dictMonster[goMonsterSpr] = goMapMonster;
				m_listLastMonster.Add(goMonsterSpr);
			} else {
				vPos = goMonsterSpr.transform.localPosition;
				goMapMonster = m_dictMonster[goMonsterSpr];
				goMapMonster.transform.localPosition = new Vector3(vPos.x, vPos.y, -4f);
			}
		}
	}

	/// <summary>
	/// Monsters in the last room use the boss prefab when AccData's m_bClearLastRoom is set; all
	/// others use the monster prefab. The sprite must carry a WorldMonster component.
	/// </summary>
	protected GameObject drawMapMonster(GameObject goMonsterSpr) {
		GameObject goMapMonster = null;
		WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster>();

		if (AccData.getInstance().m_bClearLastRoom && worldMonster.m_roomData == m_lastRoomData) {
			goMapMonster = (GameObject)Instantiate(m_goMapBossPrefab, Vector3.zero, Quaternion.identity);
		} else {
			goMapMonster = (GameObject)Instantiate(m_goMapMonsterPrefab, Vector3.zero, Quaternion.identity);
		}
		
		goMapMonster.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;
		goMapMonster.layer = 0;

		Vector3 vMonsterPos = goMonsterSpr.transform.localPosition;

		goMapMonster.transform.parent = m_goContain.transform;
		goMapMonster.transform.localPosition = new Vector3(vMonsterPos.x, vMonsterPos.y, -4f);
		goMapMonster.transform.localScale = new Vector3(16f, 16f, 1f);

		return goMapMonster;
	}

	protected void initMapPlayer() {
		GameObject goMapPlayer = (GameObject)Instantiate(m_goMapPlayerPrefab, Vector3.zero, Quaternion.identity);
		goMapPlayer.layer = 0;
		goMapPlayer.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;

		goMapPlayer.transform.parent = m_goContain.transform;
		goMapPlayer.transform.localPosition = new Vector3(0, 0, -4f);
		goMapPlayer.transform.localScale = new Vector3(16f, 16f, 1f);

		m_goMapPlayer = goMapPlayer;
	}

	/// <summary>
	/// Rotation is m_fRotate negated around the z axis, e.g. 90 gives -90 degrees.
	/// </summary>
	protected void updateMapPlayer() {
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();

		Vector3 vPos = m_goPlayerSpr.transform.localPosition;

		m_goMapPlayer.transform.localRotation = Quaternion.AngleAxis(-worldPlayer.m_fRotate, Vector3.forward);
		m_goMapPlayer.transform.localPosition = new Vector3(vPos.x, vPos.y, -4f);
	}

	/// <summary>
	/// Drops box markers whose room's m_goBoxSpr is now null (a destroyed Unity object also
	/// compares equal to null), stepping i back after each removal.
	/// </summary>
	protected void updateMapBox() {

		RoomData key = null;
		for (int i = 0; i < m_listBox.Count; i++) {
			key = m_listBox[i];
			if (key.m_goBoxSpr == null) {
				Destroy(m_dictBox[key]);
				m_dictBox.Remove(key);
				m_listBox.Remove(key);
				i--;
			}
		}
	}

	/// <summary>
	/// Rooms missing from the current list have their map objects destroyed through clearRoomItem,
	/// then are removed from both collections.
	/// </summary>
	protected void clearOutViewRoom() {
		RoomData key = null;
		for (int i = 0; i < m_listLastRoom.Count; i++) {
			key = m_listLastRoom[i];
			if (!m_listCurRoom.Contains(key)) {
				clearRoomItem(key);
				m_listLastRoom.Remove(key);
				m_dictRoom.Remove(key);
				i--;
			}
		}
	}
	
	/// <summary>
	/// The object list is created before drawRoomItem because drawRoomItem appends every object it
	/// makes to it.
	/// </summary>
	protected void drawInViewRoom() {
		RoomData key = null;
		int iCount = m_listCurRoom.Count;
		for (int i = 0; i < iCount; i++) {
			key = m_listCurRoom[i];
			if (!m_dictRoom.ContainsKey(key)) {
				m_dictRoom[key] = new List<GameObject>();
				drawRoomItem(key);
				m_listLastRoom.Add(key);
			}
		}
	}

	/// <summary>
	/// Destroys the objects but leaves the entry in m_dictRoom; the caller removes it.
	/// </summary>
	protected void clearRoomItem(RoomData roomData) {
		List<GameObject> listItem = m_dictRoom[roomData];
		int iCount = listItem.Count;
		for (int i = 0; i < iCount; i++) {
			Destroy(listItem[i]);
		}
	}

	/// <summary>
	/// Returns an empty Rect when there are no renderers; otherwise the union of all child renderer
	/// bounds is converted into the parent's space, giving x = left, y = top (max y) and positive
	/// width and height.
	/// </summary>
	protected Rect get2DRenderRect(GameObject gameObject) {
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		int iCount = renderers.Length;

		Rect rcBounds = new Rect();

		if (iCount > 0) {
			Bounds bounds = renderers[0].bounds;
			for (int i = 1; i < iCount; i++) {
				bounds.Encapsulate(renderers[i].bounds);
			}

			Transform transParent = gameObject.transform.parent;

			Vector3 vMin = new Vector3(bounds.min.x, bounds.min.y, 0);
			Vector3 vMax = new Vector3(bounds.max.x, bounds.max.y, 0);

			// Requires the object to have a parent transform.
			vMin = transParent.InverseTransformPoint(vMin);
			vMax = transParent.InverseTransformPoint(vMax);

			rcBounds = new Rect(vMin.x, vMax.y, vMax.x - vMin.x, vMax.y - vMin.y);
		}

		return rcBounds;
	}

	/// <summary>
	/// Grid y grows downward, so every y is negated when placed. After the floor, walls and box,
	/// the room is checked for visited status and covered if not.
	/// </summary>
	protected void drawRoomItem(RoomData roomData) {
		GameObject goMapRoom = (GameObject)Instantiate(m_goMapRoomPrefab, Vector3.zero, Quaternion.identity);
		goMapRoom.layer = 0;
		goMapRoom.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;

		goMapRoom.transform.parent = m_goContain.transform;
		// Half-cell offset: X=3, Y=2 places the floor at (160, -96); a width of 8 cells scales to
		// 8/4*64 = 128.
		goMapRoom.transform.localPosition = new Vector3((roomData.m_iRoomX - 0.5f) * m_iCellSize, -(roomData.m_iRoomY - 0.5f) * m_iCellSize, 0f);
		goMapRoom.transform.localScale = new Vector3(roomData.m_iRoomW/4f * m_iCellSize, roomData.m_iRoomH/4f * m_iCellSize, 1f);
		m_dictRoom[roomData].Add(goMapRoom);

		int i = 0;
		int iCount = roomData.m_listWallBounds.Count;
		WallBounds wall = null;
		Rect rcWall;
		GameObject goWall = null;
		for (i = 0; i < iCount; i++) {
			wall = roomData.m_listWallBounds[i];
			// A connecting wall on a side with a nonzero deadend is rebuilt as a one-cell strip
			// between the deadend (offset half a cell) and the wall's far edge; strips that round
			// to under one cell are skipped.
			if (wall.m_wallType == WallBounds.WallType.TopConnect && roomData.m_iTopDeadend != 0) {
				rcWall = new Rect(wall.m_rcBounds.xMin, roomData.m_iTopDeadend - 0.5f, 1, wall.m_rcBounds.yMax - (roomData.m_iTopDeadend - 0.5f));
				if (Mathf.RoundToInt(rcWall.height) < 1) {
					continue;
				}
				rcWall = new Rect(rcWall.xMin * m_iCellSize, rcWall.yMin * m_iCellSize, rcWall.width * m_iCellSize, rcWall.height * m_iCellSize);
			} else if (wall.m_wallType == WallBounds.WallType.BotConnect && roomData.m_iBotDeadend != 0) {
				// Example: yMin 6 and BotDeadend 6 give height 6.5 - 6 = 0.5, which RoundToInt
				// makes 0, so no wall is drawn.
				rcWall = new Rect(wall.m_rcBounds.xMin, wall.m_rcBounds.yMin, 1, roomData.m_iBotDeadend + 0.5f- wall.m_rcBounds.yMin);
				if (Mathf.RoundToInt(rcWall.height) < 1) {
					continue;
				}
				rcWall = new Rect(rcWall.xMin * m_iCellSize, rcWall.yMin * m_iCellSize, rcWall.width * m_iCellSize, rcWall.height * m_iCellSize);
			} else if (wall.m_wallType == WallBounds.WallType.LeftConnect && roomData.m_iLeftDeadend != 0) {
				// Left and right mirror top and bottom on the x axis, with height fixed at one
				// cell instead of width.
				rcWall = new Rect(roomData.m_iLeftDeadend - 0.5f, wall.m_rcBounds.yMin, wall.m_rcBounds.xMax - (roomData.m_iLeftDeadend - 0.5f), 1);
				if (Mathf.RoundToInt(rcWall.width) < 1) {
					continue;
				}
				rcWall = new Rect(rcWall.xMin * m_iCellSize, rcWall.yMin * m_iCellSize, rcWall.width * m_iCellSize, rcWall.height * m_iCellSize);
			} else if (wall.m_wallType == WallBounds.WallType.RightConnect && roomData.m_iRightDeadend != 0) {
				rcWall = new Rect(wall.m_rcBounds.xMin, wall.m_rcBounds.yMin, roomData.m_iRightDeadend + 0.5f - wall.m_rcBounds.xMin, 1);
				if (Mathf.RoundToInt(rcWall.width) < 1) {
					continue;
				}
				rcWall = new Rect(rcWall.xMin * m_iCellSize, rcWall.yMin * m_iCellSize, rcWall.width * m_iCellSize, rcWall.height * m_iCellSize);
			} else {
				// Other walls keep their stored bounds, scaled from cells to map units.
				rcWall = new Rect(wall.m_rcBounds.xMin * m_iCellSize, wall.m_rcBounds.yMin * m_iCellSize, wall.m_rcBounds.width * m_iCellSize, wall.m_rcBounds.height * m_iCellSize);
			}

			// Connecting walls share the plain wall prefab; obstacles have their own prefab and z
			// -2 instead of -1.
			if (wall.m_wallType == WallBounds.WallType.Wall || wall.m_wallType == WallBounds.WallType.TopConnect ||
				wall.m_wallType == WallBounds.WallType.BotConnect || wall.m_wallType == WallBounds.WallType.LeftConnect || wall.m_wallType == WallBounds.WallType.RightConnect) {
				goWall = (GameObject)Instantiate(m_goMapWallPrefab, Vector3.zero, Quaternion.identity);
			} else if (wall.m_wallType == WallBounds.WallType.Obstacle) {
				goWall = (GameObject)Instantiate(m_goMapObstaclePrefab, Vector3.zero, Quaternion.identity);
			}

			goWall.layer = 0;
			goWall.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;

			goWall.transform.parent = m_goContain.transform;
			if (wall.m_wallType == WallBounds.WallType.Obstacle) {
				goWall.transform.localPosition = new Vector3(rcWall.xMin, -rcWall.yMin, -2f);
			} else {
				goWall.transform.localPosition = new Vector3(rcWall.xMin, -rcWall.yMin, -1f);
			}

			// Scale is map units over 32, so one 64-unit cell gives scale 2.
			goWall.transform.localScale = new Vector3(rcWall.width/32.0f, rcWall.height/32.0f, 1f);
			m_dictRoom[roomData].Add(goWall);
		}

		Vector3 vBoxPos;
		GameObject goMapBox = null;
		// A room with a box gets one marker, tracked in m_dictBox and m_listBox, and is marked
		// visited.
		if (roomData.m_goBoxSpr != null) {
			if (!m_dictBox.ContainsKey(roomData)) {
				vBoxPos = roomData.m_goBoxSpr.transform.localPosition;
				goMapBox = (GameObject)Instantiate(m_goMapBoxPrefab, Vector3.zero, Quaternion.identity);
				goMapBox.layer = 0;
				goMapBox.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;

				goMapBox.transform.parent = m_goContain.transform;
				goMapBox.transform.localPosition = new Vector3(vBoxPos.x, vBoxPos.y, -3f);
				goMapBox.transform.localScale = new Vector3(16f, 16f, 1f);

				m_dictBox[roomData] = goMapBox;
				m_listBox.Add(roomData);
			}

			if (!m_listVistiedRoom.Contains(roomData)) {
				m_listVistiedRoom.Add(roomData);
			}
		} 

		// The last room (when m_bClearLastRoom is set), the boss room and the exit room are also
		// marked visited; Contains checks keep the list free of duplicates.
		if (AccData.getInstance().m_bClearLastRoom && roomData == m_lastRoomData && !m_listVistiedRoom.Contains(roomData)) {
			m_listVistiedRoom.Add(roomData);
		}

		if (roomData.m_goBossSpr != null && !m_listVistiedRoom.Contains(roomData)) {
			m_listVistiedRoom.Add(roomData);
		}

		if (roomData.m_goExitSpr != null && !m_listVistiedRoom.Contains(roomData)) {
			m_listVistiedRoom.Add(roomData);
		}

		// A room still not visited gets a MapRoom3 cover at the floor's position and size, stored
		// in m_dictRoom so clearRoomItem removes it too.
		if (!m_listVistiedRoom.Contains(roomData)) {
			GameObject goMapRoom2 = (GameObject)Instantiate(m_goMapRoomPrefab2, Vector3.zero, Quaternion.identity);
			goMapRoom2.layer = 0;
			goMapRoom2.GetComponentInChildren<SpriteRenderer>().gameObject.layer = 0;

			goMapRoom2.transform.parent = m_goContain.transform;
			goMapRoom2.transform.localPosition = new Vector3((roomData.m_iRoomX - 0.5f) * m_iCellSize, -(roomData.m_iRoomY - 0.5f) * m_iCellSize, -8);
			goMapRoom2.transform.localScale = new Vector3(roomData.m_iRoomW/4f * m_iCellSize, roomData.m_iRoomH/4f * m_iCellSize, 1f);
			m_dictRoom[roomData].Add(goMapRoom2);
		}
	}

	/// <summary>
	/// Only a click on m_goEnterBtn reacts: each registered callback receives this map's game
	/// object, then the map destroys itself.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt) {
		if (evt.Target == m_goEnterBtn) {
			if (m_callback != null) {
				m_callback(this.gameObject);
			}
			Destroy(this.gameObject);
		}
	}
}
