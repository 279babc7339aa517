/*
 * Builds a scrollable full-screen map from the battle object's game, player and monster map
 * components. Update waits until all three report Ready, then, once, takes their room, monster,
 * player and visited-room lists. It creates marker objects under m_goContain and fits a ScrollView
 * to the rendered bounds of those markers. Room pieces are kept per RoomData in m_dictRoom and
 * monster markers per source sprite in m_dictMonster, so each clear/draw pair can compare the
 * current lists with what was drawn last. Touching the enter button runs the end callbacks and
 * destroys this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaidUIFullMap : MonoBehaviour
{
		/// <summary>
		/// Must carry RaidGameMap, RaidPlayerMap and RaidMonsterMap; Start fetches all three and
		/// Update reads their state without null checks.
		/// </summary>
		public GameObject m_goBattle;
		/// <summary>
		/// Parent of every marker and the content that the ScrollView drags; its rendered bounds
		/// set the scroll size.
		/// </summary>
		public GameObject m_goContain;
		public GameObject m_goView;
		/// <summary>
		/// Stays Init until Update has built the map; after that Update does nothing more.
		/// </summary>
		public RaidUIFullMap.State m_state = RaidUIFullMap.State.Init;
		private GameObject m_goMapPlayer;
		private GameObject m_goBossSpr;
		private GameObject m_goMapBoss;
		private GameObject m_goExitSpr;
		private GameObject m_goMapExit;
		private RaidMonsterMap m_monsterMap;
		private RaidGameMap m_gameMap;
		private RaidPlayerMap m_playerMap;
		private GameObject m_goPlayerSpr;
		/// <summary>
		/// Rooms already drawn. clearOutViewRoom compares it with m_listCurRoom, and drawInViewRoom
		/// appends to it.
		/// </summary>
		private List<RoomData> m_listLastRoom;
		/// <summary>
		/// Keyed by each raid player's world object, except the local player, with that player's
		/// map marker as the value.
		/// </summary>
		private Dictionary<GameObject, GameObject> m_dictMapPlayer;
		private List<GameObject> m_listPlayer;
		/// <summary>
		/// Every object created for a room (tile, walls, obstacles, unvisited overlay), so
		/// clearRoomItem can destroy them together.
		/// </summary>
		private Dictionary<RoomData, List<GameObject>> m_dictRoom;
		private List<RoomData> m_listCurRoom;
		private List<GameObject> m_listCurMonster;
		/// <summary>
		/// Monster sprite to its marker; m_listLastMonster holds the same keys in the order they
		/// were drawn.
		/// </summary>
		private Dictionary<GameObject, GameObject> m_dictMonster;
		private List<GameObject> m_listLastMonster;
		/// <summary>
		/// Box markers are kept apart from m_dictRoom, so clearing a room's items leaves its box
		/// marker alone; updateMapBox removes it once the room's box sprite is gone.
		/// </summary>
		private Dictionary<RoomData, GameObject> m_dictBox;
		private List<RoomData> m_listBox;
		/// <summary>
		/// Room grid units to map units: one cell is 64 units.
		/// </summary>
		private int m_iCellSize = 64;
		private RoomData m_lastRoomData;
		private List<RoomData> m_listVistiedRoom;
		public GameObject m_goEnterBtn;
		/// <summary>
		/// Multicast delegate; each handler added through addEndCallback runs when the enter button
		/// is touched.
		/// </summary>
		public RaidUIFullMap.doMapEndCallback m_callback;
		private GameObject m_goMapRoomPrefab;
		private GameObject m_goMapRoomPrefab2;
		private GameObject m_goMapWallPrefab;
		private GameObject m_goMapObstaclePrefab;
		private GameObject m_goMapPlayerPrefab;
		private GameObject m_goMapRaidPlayerPrefab;
		private GameObject m_goMapMonsterPrefab;
		private GameObject m_goMapBossPrefab;
		private GameObject m_goMapBoxPrefab;
		private GameObject m_goMapExitPrefab;

		public void addEndCallback (RaidUIFullMap.doMapEndCallback callback)
		{
				// Uses += so earlier callbacks are kept and all of them are invoked in order.
				this.m_callback += callback;
		}

		/// <summary>
		/// Loads the marker prefabs and fetches the three battle components that Update polls; both
		/// must be in place before the first Update.
		/// </summary>
		private void Start ()
		{
				this.m_goMapRoomPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapRoom2");
				this.m_goMapRoomPrefab2 = Resources.Load<GameObject> ("Prefabs/UIMap/MapRoom3");
				this.m_goMapExitPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapExit");
				this.m_goMapWallPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapWall");
				this.m_goMapObstaclePrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapObstacle");
				this.m_goMapPlayerPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapPlayer");
				this.m_goMapRaidPlayerPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapRaidPlayer");
				this.m_goMapMonsterPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapMonster");
				this.m_goMapBossPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapBoss");
				this.m_goMapBoxPrefab = Resources.Load<GameObject> ("Prefabs/UIMap/MapBox");
				this.m_gameMap = this.m_goBattle.GetComponent<RaidGameMap> ();
				this.m_playerMap = this.m_goBattle.GetComponent<RaidPlayerMap> ();
				this.m_monsterMap = this.m_goBattle.GetComponent<RaidMonsterMap> ();
		}

		private void Update ()
		{
				// Returns on every frame until all three battle maps are Ready, so nothing is
				// built from partly prepared data.
				if (this.m_gameMap.m_state != RaidGameMap.State.Ready) {
						return;
				}
				if (this.m_playerMap.m_state != RaidPlayerMap.State.Ready) {
						return;
				}
				if (this.m_monsterMap.m_state != RaidMonsterMap.State.Ready) {
						return;
				}
				// The build runs once, because m_state becomes Ready at the end; markers are
				// placed from positions as they are on that frame.
				if (this.m_state == RaidUIFullMap.State.Init) {
						// The collections are created here, so the clear/draw/update helpers must
						// not run before this branch.
						this.m_listLastRoom = new List<RoomData> ();
						this.m_dictMapPlayer = new Dictionary<GameObject, GameObject> ();
						this.m_listLastMonster = new List<GameObject> ();
						this.m_dictBox = new Dictionary<RoomData, GameObject> ();
						this.m_listBox = new List<RoomData> ();
						this.m_dictMonster = new Dictionary<GameObject, GameObject> ();
						this.m_dictRoom = new Dictionary<RoomData, List<GameObject>> ();
						// The player, room, boss, exit, monster and visited-room data come from
						// the battle components as they are at this moment.
						this.m_goPlayerSpr = this.m_playerMap.m_goPlayerSpr;
						this.m_listPlayer = this.m_playerMap.m_listRaidPlayer;
						this.m_listCurRoom = this.m_gameMap.m_listRoom;
						this.m_goBossSpr = this.m_monsterMap.m_goBossSpr;
						this.m_goExitSpr = this.m_gameMap.m_goExitSpr;
						this.m_lastRoomData = this.m_gameMap.m_lastRoomData;
						this.m_listCurMonster = this.m_monsterMap.m_listMonster;
						this.m_listVistiedRoom = this.m_gameMap.m_listVisitedRoom;
						// The init calls create the player, boss and exit markers that the later
						// update calls move, so they must come first.
						this.initMapPlayer ();
						this.initRaidPlayer ();
						this.initMapBoss ();
						this.initMapExit ();
						// Clear runs before draw; on this first pass the "last" lists are empty,
						// so the clear calls remove nothing.
						this.clearOutViewRoom ();
						this.drawInViewRoom ();
						this.clearOutViewMonster ();
						this.drawInViewMonster ();
						this.updateMapExit ();
						this.updateMapBoss ();
						this.updateMapPlayer ();
						this.updateRaidPlayer ();
						this.updateMapBox ();
						float gameW = GameConfig.getInstance ().m_gameW;
						float gameH = GameConfig.getInstance ().m_gameH;
						// Measured only after every marker exists, since the rectangle is the
						// union of all renderers under m_goContain.
						Rect rect2d = this.get2DRenderRect (this.m_goContain);
						ScrollView scrollView = this.m_goView.AddComponent<ScrollView> ();
						scrollView.m_goContain = this.m_goContain;
						scrollView.m_bFixSize = true;
						scrollView.m_rcSize = rect2d;
						scrollView.m_bDragMap = true;
						scrollView.m_rcBounds = new Rect (0f, 0f, gameW, gameH);
						// Inside is chosen only when the map is smaller than the screen on both
						// axes. For example, a 640x480 map on a 960x640 screen gets Inside, while
						// a 1200-wide map gets Outside.
						if (rect2d.width < gameW && rect2d.height < gameH) {
								this.m_goView.GetComponent<ScrollView> ().m_limitType = ScrollView.LimitType.Inside;
						} else {
								this.m_goView.GetComponent<ScrollView> ().m_limitType = ScrollView.LimitType.Outside;
						}
						this.m_goView.GetComponent<ScrollView> ().m_dragType = ScrollView.DragType.Free;
						// Half the spare room on each axis, so the content starts centred; with
						// gameW 960 and a 640-wide map, fOffsetX is 160. A larger map gives a negative
						// offset.
						float fOffsetX = (gameW - rect2d.width) / 2f;
						float fOffsetY = (gameH - rect2d.height) / 2f;
						// Moves the rectangle's left edge and top edge (rect2d.y is the top, as
						// built by get2DRenderRect) to the origin, then shifts by the centring
						// offset; y is negated to match. z -1 moves the content forward.
						this.m_goContain.GetComponent<Transform> ().localPosition = new Vector3 (-rect2d.x + fOffsetX, -(rect2d.y + fOffsetY), -1f);
						// Listens for clicks on this whole object; doTouchCallback filters for the
						// enter button.
						base.gameObject.AddComponent<TouchEventListener> ().setEventType (TouchEvent.EventType.Click).addCallback (new TouchEventListener.doEventCallback (this.doTouchCallback));
						this.m_state = RaidUIFullMap.State.Ready;
				}
		}

		/// <summary>
		/// Destroys markers of monsters that are no longer in the monster map's current list.
		/// </summary>
		protected void clearOutViewMonster ()
		{
				GameObject goSpr = null;
				int i = 0;
				for (int count = this.m_listLastMonster.Count; i < count; i++) {
						goSpr = this.m_listLastMonster [i];
						if (!this.m_listCurMonster.Contains (goSpr)) {
								UnityEngine.Object.Destroy (this.m_dictMonster [goSpr]);
								this.m_listLastMonster.Remove (goSpr);
								this.m_dictMonster.Remove (goSpr);
								// After Remove the next item slides into slot i, so count and i
								// both step back. For example, with [A,B,C] and B gone: at i=1 B
								// is removed, count becomes 2, i goes back to 0 and then 1, which
								// is now C.
								count--;
								i--;
						}
				}
		}

		/// <summary>
		/// Creates the exit marker only when the game map has an exit sprite; updateMapExit checks
		/// the same condition before using m_goMapExit.
		/// </summary>
		protected void initMapExit ()
		{
				if (this.m_goExitSpr != null) {
						GameObject goMapExit = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapExitPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
						goMapExit.layer = 0;
						// Only the root and the first SpriteRenderer found (possibly on the root)
						// are moved to layer 0; any other renderers keep the prefab's layer.
						goMapExit.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
						goMapExit.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
						// Marker depths: room tiles 0, walls -1, obstacles -2, boxes -3, players
						// and monsters -4, boss and exit -5, unvisited overlays -8.
						goMapExit.GetComponent<Transform> ().localPosition = new Vector3 (0f, 0f, -5f);
						goMapExit.GetComponent<Transform> ().localScale = new Vector3 (16f, 16f, 5f);
						this.m_goMapExit = goMapExit;
				}
		}

		protected void updateMapExit ()
		{
				if (this.m_goExitSpr != null) {
						Vector3 localPosition = this.m_goExitSpr.GetComponent<Transform> ().localPosition;
						// Copies the sprite's local x and y unchanged, so battle local space and
						// m_goContain local space are taken to use the same units.
						this.m_goMapExit.GetComponent<Transform> ().localPosition = new Vector3 (localPosition.x, localPosition.y, -5f);
				}
		}

		protected void initMapBoss ()
		{
				if (this.m_goBossSpr != null) {
						GameObject goMapBoss = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapBossPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
						goMapBoss.layer = 0;
						goMapBoss.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
						goMapBoss.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
						goMapBoss.GetComponent<Transform> ().localPosition = new Vector3 (0f, 0f, -5f);
						goMapBoss.GetComponent<Transform> ().localScale = new Vector3 (16f, 16f, 1f);
						this.m_goMapBoss = goMapBoss;
				}
		}

		protected void updateMapBoss ()
		{
				if (this.m_goBossSpr != null) {
						Vector3 localPosition = this.m_goBossSpr.GetComponent<Transform> ().localPosition;
						this.m_goMapBoss.GetComponent<Transform> ().localPosition = new Vector3 (localPosition.x, localPosition.y, -5f);
				}
		}

		/// <summary>
		/// Adds a marker for each monster not yet drawn and moves the markers that already exist to
		/// their sprite's current position.
		/// </summary>
		protected void drawInViewMonster ()
		{
				GameObject goMapMonster = null;
				GameObject goMonsterSpr = null;
				for (int i = 0; i < this.m_listCurMonster.Count; i++) {
						goMonsterSpr = this.m_listCurMonster [i];
						if (!this.m_dictMonster.ContainsKey (goMonsterSpr)) {
								goMapMonster = this.drawMapMonster (goMonsterSpr);
								this.m_dictMonster [goMonsterSpr] = goMapMonster;
								this.m_listLastMonster.Add (goMonsterSpr);
						} else {
								Vector3 localPosition = goMonsterSpr.GetComponent<Transform> ().localPosition;
								goMapMonster = this.m_dictMonster [goMonsterSpr];
								goMapMonster.GetComponent<Transform> ().localPosition = new Vector3 (localPosition.x, localPosition.y, -4f);
						}
				}
		}

		protected GameObject drawMapMonster (GameObject goMonsterSpr)
		{
				GameObject goMapMonster = null;
				WorldMonster worldMonster = goMonsterSpr.GetComponent<WorldMonster> ();
				// When AccData's m_bClearLastRoom is set, monsters belonging to the last room get
				// the boss prefab instead of the monster prefab.
				if (AccData.getInstance ().m_bClearLastRoom && worldMonster.m_roomData == this.m_lastRoomData) {
						goMapMonster = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapBossPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
				} else {
						goMapMonster = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapMonsterPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
				}
				goMapMonster.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
				goMapMonster.layer = 0;
				Vector3 localPosition = goMonsterSpr.GetComponent<Transform> ().localPosition;
				goMapMonster.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
				goMapMonster.GetComponent<Transform> ().localPosition = new Vector3 (localPosition.x, localPosition.y, -4f);
				goMapMonster.GetComponent<Transform> ().localScale = new Vector3 (16f, 16f, 1f);
				return goMapMonster;
		}

		protected void initRaidPlayer ()
		{
				int i = 0;
				GameObject goMapRaidPlayer = null;
				GameObject goRaidPlayer = null;
				for (int count = this.m_listPlayer.Count; i < count; i++) {
						goRaidPlayer = this.m_listPlayer [i];
						// The local player is skipped because initMapPlayer gives it its own
						// marker.
						if (!(goRaidPlayer == this.m_goPlayerSpr)) {
								goMapRaidPlayer = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapRaidPlayerPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
								goMapRaidPlayer.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
								goMapRaidPlayer.GetComponent<Transform> ().localPosition = new Vector3 (0f, 0f, -4f);
								goMapRaidPlayer.GetComponent<Transform> ().localScale = new Vector3 (16f, 16f, 1f);
								// Add throws if the same player object appears twice in the list.
								this.m_dictMapPlayer.Add (goRaidPlayer, goMapRaidPlayer);
						}
				}
		}

		protected void updateRaidPlayer ()
		{
				int i = 0;
				Vector3 localPosition;
				WorldPlayer worldPlayer = null;
				GameObject goMapRaidPlayer = null;
				GameObject goRaidPlayer = null;
				for (int count = this.m_listPlayer.Count; i < count; i++) {
						goRaidPlayer = this.m_listPlayer [i];
						// Uses the same skip rule as initRaidPlayer, so every key read here was
						// added there. A player added to the list later would make the indexer
						// throw.
						if (!(goRaidPlayer == this.m_goPlayerSpr)) {
								goMapRaidPlayer = this.m_dictMapPlayer [goRaidPlayer];
								worldPlayer = goRaidPlayer.GetComponent<WorldPlayer> ();
								localPosition = goRaidPlayer.GetComponent<Transform> ().localPosition;
								// Rotation is the negated m_fRotate about the z axis. For example,
								// m_fRotate 90 gives -90.
								goMapRaidPlayer.GetComponent<Transform> ().localRotation = Quaternion.AngleAxis (-worldPlayer.m_fRotate, Vector3.forward);
								goMapRaidPlayer.GetComponent<Transform> ().localPosition = new Vector3 (localPosition.x, localPosition.y, -4f);
						}
				}
		}

		protected void initMapPlayer ()
		{
				GameObject goMapPlayer = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapPlayerPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
				goMapPlayer.layer = 0;
				goMapPlayer.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
				goMapPlayer.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
				goMapPlayer.GetComponent<Transform> ().localPosition = new Vector3 (0f, 0f, -4f);
				goMapPlayer.GetComponent<Transform> ().localScale = new Vector3 (16f, 16f, 1f);
				this.m_goMapPlayer = goMapPlayer;
		}

		protected void updateMapPlayer ()
		{
				WorldPlayer worldPlayer = this.m_goPlayerSpr.GetComponent<WorldPlayer> ();
				Vector3 localPosition = this.m_goPlayerSpr.GetComponent<Transform> ().localPosition;
				this.m_goMapPlayer.GetComponent<Transform> ().localRotation = Quaternion.AngleAxis (-worldPlayer.m_fRotate, Vector3.forward);
				this.m_goMapPlayer.GetComponent<Transform> ().localPosition = new Vector3 (localPosition.x, localPosition.y, -4f);
		}

		/// <summary>
		/// Destroys box markers whose room no longer has a box sprite; a destroyed Unity object
		/// compares equal to null here.
		/// </summary>
		protected void updateMapBox ()
		{
				RoomData roomData = null;
				int i = 0;
				for (int count = this.m_listBox.Count; i < count; i++) {
						roomData = this.m_listBox [i];
						if (roomData.m_goBoxSpr == null) {
								UnityEngine.Object.Destroy (this.m_dictBox [roomData]);
								this.m_dictBox.Remove (roomData);
								// Removing shifts the list, hence the same count/i step back as in
								// clearOutViewMonster.
								this.m_listBox.Remove (roomData);
								count--;
								i--;
						}
				}
		}

		/// <summary>
		/// Destroys every item of rooms that have dropped out of the game map's room list.
		/// clearRoomItem reads the dictionary entry, so it runs before that entry is removed.
		/// </summary>
		protected void clearOutViewRoom ()
		{
				RoomData roomData = null;
				int i = 0;
				for (int count = this.m_listLastRoom.Count; i < count; i++) {
						roomData = this.m_listLastRoom [i];
						if (!this.m_listCurRoom.Contains (roomData)) {
								this.clearRoomItem (roomData);
								this.m_listLastRoom.Remove (roomData);
								this.m_dictRoom.Remove (roomData);
								count--;
								i--;
						}
				}
		}

		protected void drawInViewRoom ()
		{
				RoomData roomData = null;
				int i = 0;
				for (int count = this.m_listCurRoom.Count; i < count; i++) {
						roomData = this.m_listCurRoom [i];
						if (!this.m_dictRoom.ContainsKey (roomData)) {
								// The entry is created before drawRoomItem because drawRoomItem
								// appends each object it creates to it.
								this.m_dictRoom [roomData] = new List<GameObject> ();
								this.drawRoomItem (roomData);
								this.m_listLastRoom.Add (roomData);
						}
				}
		}

		protected void clearRoomItem (RoomData roomData)
		{
				int i = 0;
				List<GameObject> listItem = this.m_dictRoom [roomData];
				for (int count = listItem.Count; i < count; i++) {
						UnityEngine.Object.Destroy (listItem [i]);
				}
		}

		/// <summary>
		/// Unions the world bounds of every renderer under gameObject and converts the min and max
		/// corners into the parent's local space. It returns x = left, y = top, and the width and
		/// height. With no renderers it returns an all-zero Rect. Needs a parent transform.
		/// </summary>
		protected Rect get2DRenderRect (GameObject gameObject)
		{
				Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer> ();
				int iCount = renderers.Length;
				Rect rcBounds = default(Rect);
				if (iCount > 0) {
						Bounds bounds = renderers [0].bounds;
						int i = 1;
						while (i < iCount) {
								bounds.Encapsulate (renderers [i].bounds);
								i++;
						}
						Transform parent = gameObject.GetComponent<Transform> ().parent;
						Vector3 vMin = new Vector3 (bounds.min.x, bounds.min.y, 0f);
						Vector3 vMax = new Vector3 (bounds.max.x, bounds.max.y, 0f);
						vMin = parent.InverseTransformPoint (vMin);
						vMax = parent.InverseTransformPoint (vMax);
						// y is the top edge (vMax.y). For example, world min (-100,-50) and max
						// (300,150) under an identity parent give Rect(-100,150,400,200).
						rcBounds = new Rect (vMin.x, vMax.y, vMax.x - vMin.x, vMax.y - vMin.y);
				}
				return rcBounds;
		}

		protected void drawRoomItem (RoomData roomData)
		{
				GameObject goMapRoom = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapRoomPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
				goMapRoom.layer = 0;
				goMapRoom.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
				goMapRoom.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
				// Grid to map: room X 2, Y 3 gives (96, -160). y is negated so rows further down
				// the grid appear lower on the map.
				goMapRoom.GetComponent<Transform> ().localPosition = new Vector3 ((roomData.m_iRoomX - 0.5f) * this.m_iCellSize, -(roomData.m_iRoomY - 0.5f) * this.m_iCellSize, 0f);
				// W/4 cells of 64 equals W*16, so a room width of 8 gives a scale of 128.
				goMapRoom.GetComponent<Transform> ().localScale = new Vector3 (roomData.m_iRoomW / 4f * this.m_iCellSize, roomData.m_iRoomH / 4f * this.m_iCellSize, 1f);
				this.m_dictRoom [roomData].Add (goMapRoom);
				int i = 0;
				int count = roomData.m_listWallBounds.Count;
				GameObject goWall = null;
				for (; i < count; i++) {
						WallBounds wallBounds = roomData.m_listWallBounds [i];
						Rect rect;
						// A connecting wall with a dead end is cut to a one-cell-wide strip from
						// the dead end to the wall's far edge. For example, dead end 3 and yMax
						// 3.9 give y 2.5 and height 1.4, which is kept; with yMax 2.9 the height
						// 0.4 rounds to 0 and the wall is skipped.
						if (wallBounds.m_wallType == WallBounds.WallType.TopConnect && roomData.m_iTopDeadend != 0) {
								rect = new Rect (wallBounds.m_rcBounds.xMin, roomData.m_iTopDeadend - 0.5f, 1f, wallBounds.m_rcBounds.yMax - (roomData.m_iTopDeadend - 0.5f));
								if (Mathf.RoundToInt (rect.height) < 1) {
										continue;
								}
								rect = new Rect (rect.xMin * this.m_iCellSize, rect.yMin * this.m_iCellSize, rect.width * this.m_iCellSize, rect.height * this.m_iCellSize);
						} else if (wallBounds.m_wallType == WallBounds.WallType.BotConnect && roomData.m_iBotDeadend != 0) {
								// A bottom connection runs from the wall's yMin down to half a
								// cell past the dead end.
								rect = new Rect (wallBounds.m_rcBounds.xMin, wallBounds.m_rcBounds.yMin, 1f, roomData.m_iBotDeadend + 0.5f - wallBounds.m_rcBounds.yMin);
								if (Mathf.RoundToInt (rect.height) < 1) {
										continue;
								}
								rect = new Rect (rect.xMin * this.m_iCellSize, rect.yMin * this.m_iCellSize, rect.width * this.m_iCellSize, rect.height * this.m_iCellSize);
						} else if (wallBounds.m_wallType == WallBounds.WallType.LeftConnect && roomData.m_iLeftDeadend != 0) {
								rect = new Rect (roomData.m_iLeftDeadend - 0.5f, wallBounds.m_rcBounds.yMin, wallBounds.m_rcBounds.xMax - (roomData.m_iLeftDeadend - 0.5f), 1f);
								if (Mathf.RoundToInt (rect.width) < 1) {
										continue;
								}
								rect = new Rect (rect.xMin * this.m_iCellSize, rect.yMin * this.m_iCellSize, rect.width * this.m_iCellSize, rect.height * this.m_iCellSize);
						} else if (wallBounds.m_wallType == WallBounds.WallType.RightConnect && roomData.m_iRightDeadend != 0) {
								rect = new Rect (wallBounds.m_rcBounds.xMin, wallBounds.m_rcBounds.yMin, roomData.m_iRightDeadend + 0.5f - wallBounds.m_rcBounds.xMin, 1f);
								if (Mathf.RoundToInt (rect.width) < 1) {
										continue;
								}
								rect = new Rect (rect.xMin * this.m_iCellSize, rect.yMin * this.m_iCellSize, rect.width * this.m_iCellSize, rect.height * this.m_iCellSize);
						} else {
								// Walls without a dead-end cut are scaled from grid units to map
								// units as they are.
								rect = new Rect (wallBounds.m_rcBounds.xMin * this.m_iCellSize, wallBounds.m_rcBounds.yMin * this.m_iCellSize, wallBounds.m_rcBounds.width * this.m_iCellSize, wallBounds.m_rcBounds.height * this.m_iCellSize);
						}
						if (wallBounds.m_wallType == WallBounds.WallType.Wall || wallBounds.m_wallType == WallBounds.WallType.TopConnect || wallBounds.m_wallType == WallBounds.WallType.BotConnect || wallBounds.m_wallType == WallBounds.WallType.LeftConnect || wallBounds.m_wallType == WallBounds.WallType.RightConnect) {
								goWall = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapWallPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
						} else if (wallBounds.m_wallType == WallBounds.WallType.Obstacle) {
								goWall = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapObstaclePrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
						}
						goWall.layer = 0;
						goWall.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
						goWall.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
						if (wallBounds.m_wallType == WallBounds.WallType.Obstacle) {
								// y is negated to match the room tile placement. Obstacles sit in
								// front of walls (-2 against -1).
								goWall.GetComponent<Transform> ().localPosition = new Vector3 (rect.xMin, -rect.yMin, -2f);
						} else {
								goWall.GetComponent<Transform> ().localPosition = new Vector3 (rect.xMin, -rect.yMin, -1f);
						}
						// Scale is map units / 32, so a wall one 64-unit cell long gets scale 2.
						goWall.GetComponent<Transform> ().localScale = new Vector3 (rect.width / 32f, rect.height / 32f, 1f);
						this.m_dictRoom [roomData].Add (goWall);
				}
				// A room with a box gets one box marker and is also counted as visited.
				if (roomData.m_goBoxSpr != null) {
						if (!this.m_dictBox.ContainsKey (roomData)) {
								Vector3 localPosition = roomData.m_goBoxSpr.GetComponent<Transform> ().localPosition;
								GameObject goMapBox = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapBoxPrefab, new Vector3 (0f, 0f, 0f), Quaternion.identity);
								goMapBox.layer = 0;
								goMapBox.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
								goMapBox.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
								goMapBox.GetComponent<Transform> ().localPosition = new Vector3 (localPosition.x, localPosition.y, -3f);
								goMapBox.GetComponent<Transform> ().localScale = new Vector3 (16f, 16f, 1f);
								this.m_dictBox [roomData] = goMapBox;
								this.m_listBox.Add (roomData);
						}
						if (!this.m_listVistiedRoom.Contains (roomData)) {
								this.m_listVistiedRoom.Add (roomData);
						}
				}
				// The last room (when m_bClearLastRoom is set), boss rooms and exit rooms are
				// marked visited, so they never get the unvisited overlay.
				if (AccData.getInstance ().m_bClearLastRoom && roomData == this.m_lastRoomData && !this.m_listVistiedRoom.Contains (roomData)) {
						this.m_listVistiedRoom.Add (roomData);
				}
				if (roomData.m_goBossSpr != null && !this.m_listVistiedRoom.Contains (roomData)) {
						this.m_listVistiedRoom.Add (roomData);
				}
				if (roomData.m_goExitSpr != null && !this.m_listVistiedRoom.Contains (roomData)) {
						this.m_listVistiedRoom.Add (roomData);
				}
				// An unvisited room gets a second tile from the MapRoom3 prefab with the same
				// position and scale at z -8. It is stored in m_dictRoom so clearRoomItem destroys
				// it with the room.
				if (!this.m_listVistiedRoom.Contains (roomData)) {
						GameObject goMapRoom2 = (GameObject)UnityEngine.Object.Instantiate (this.m_goMapRoomPrefab2, new Vector3 (0f, 0f, 0f), Quaternion.identity);
						goMapRoom2.layer = 0;
						goMapRoom2.GetComponentInChildren<SpriteRenderer> ().gameObject.layer = 0;
						goMapRoom2.GetComponent<Transform> ().parent = this.m_goContain.GetComponent<Transform> ();
						goMapRoom2.GetComponent<Transform> ().localPosition = new Vector3 ((roomData.m_iRoomX - 0.5f) * this.m_iCellSize, -(roomData.m_iRoomY - 0.5f) * this.m_iCellSize, -8f);
						goMapRoom2.GetComponent<Transform> ().localScale = new Vector3 (roomData.m_iRoomW / 4f * this.m_iCellSize, roomData.m_iRoomH / 4f * this.m_iCellSize, 1f);
						this.m_dictRoom [roomData].Add (goMapRoom2);
				}
		}

		protected void doTouchCallback (GameObject sender, TouchEvent evt)
		{
				// Only touches on the enter button end the map; the callbacks run before Destroy,
				// which Unity carries out at the end of the frame.
				if (evt.Target == this.m_goEnterBtn) {
						if (this.m_callback != null) {
								this.m_callback (base.gameObject);
						}
						UnityEngine.Object.Destroy (base.gameObject);
				}
		}

		public enum State
		{
				Init = 1,
				Ready
		}

		/// <summary>
		/// Receives the full-map GameObject that is about to be destroyed.
		/// </summary>
		public delegate void doMapEndCallback (GameObject gameObject2);
}
