/*
 * Places the player character into the generated map once both the battle data and the map report
 * they are ready. Update does nothing until GameBattle and GameMap are both Ready. Then, in one
 * pass, it copies shared scene objects and XML roots from GameMap, builds the player sprite and
 * its separate physics collider, and moves the sprite onto the collider. It then centers the world
 * camera on the player and fills two bullet pools. After that m_state is Ready and the one-time
 * setup never runs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerMap : MonoBehaviour
{
	public enum State
	{
		Init = 1,
		Ready,
	}	
	/// <summary>
	/// Init until the first Update that finds both battle data and map ready, then Ready, which
	/// keeps the setup from running a second time.
	/// </summary>
	public State m_state = State.Init;
	/// <summary>
	/// Both are fetched from this same GameObject in Start.
	/// </summary>
	GameMap m_gameMap;
	GameBattle m_gameBattle;
	/// <summary>
	/// The cell size, scene roots, first room, XML roots and camera are copied from GameMap in the
	/// one-time setup and stay unset until then.
	/// </summary>
	float m_fCellSize;
	GameObject m_goWorldScene;
	GameObject m_goColliderScene;
	RoomData m_firstRoomData;
	/// <summary>
	/// Player sprite prefab loaded in Start, which getCharSpr clones.
	/// </summary>
	GameObject m_goCharSpr;
	/// <summary>
	/// Set by drawChar, and later setup steps read it, so drawChar must run first.
	/// </summary>
	public GameObject m_goPlayerSpr;
	public GameObject m_goView;
	System.Xml.XmlNode m_xmlCharRoot;
	System.Xml.XmlNode m_xmlBulletRoot;
	GameObject m_goWorldCamera;
	
	// Use this for initialization
	void Start()
	{
		m_gameBattle = gameObject.GetComponent<GameBattle>();
		m_gameMap = gameObject.GetComponent<GameMap>();
		m_goCharSpr = Resources.Load<GameObject>(@"Prefabs/World/PlayerSpr");
	}
	
	/// <summary>
	/// Finds the character's XML node by id and reads its tex_name attribute to fetch the sprite
	/// asset. It then clones the prefab at the origin and starts its stand action. It needs Start
	/// to have loaded the prefab and the setup to have copied m_xmlCharRoot.
	/// </summary>
	protected GameObject getCharSpr(int iCharId)
	{
		System.Xml.XmlNode xmlchar = XMLManager.getInstance().getElementById(m_xmlCharRoot, iCharId.ToString());
		string strTexName = xmlchar.Attributes["tex_name"].Value;
		GameObject goClone = (GameObject)Instantiate(m_goCharSpr, new Vector3(0,0,0), Quaternion.identity); 		
		WorldPlayer worldPlayer = goClone.GetComponent<WorldPlayer>();
		GameSprite gameSprite = worldPlayer.m_goSpr.GetComponent<GameSprite>();
		gameSprite.m_strAction = "stand";
		gameSprite.initSprite(xmlchar, UpdateManager.getInstance().getSpriteAsset(strTexName));
		gameSprite.play();
		return goClone;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Returns early frame after frame until the battle data and the map are both Ready.
		if (m_gameBattle.m_dataState != GameBattle.DataState.Ready)
		{
			return;
		}
		if (m_gameMap.m_state != GameMap.State.Ready)
		{
			return;
		}
		if (m_state == State.Init)
		{
			// These copies must come before drawChar and createBulletPool, which read the cell
			// size, scenes, first room and XML roots.
			m_goWorldCamera = m_gameMap.m_goWorldCamera;
            m_fCellSize = m_gameMap.m_fCellSize;
            m_goWorldScene = m_gameMap.m_goWorldScene;
            m_goColliderScene = m_gameMap.m_goColliderScene;
			m_firstRoomData = m_gameMap.m_firstRoomData;
			m_xmlCharRoot = m_gameMap.m_xmlCharRoot;
			m_xmlBulletRoot = m_gameMap.m_xmlBulletRoot;
			// drawChar sets m_goPlayerSpr and its collider, which updateCharPos and centerOnChar
			// then read.
			drawChar();
			updateCharPos();
			centerOnChar();
			createBulletPool();
			m_state = State.Ready;
		}
	}
	
	
	/// <summary>
	/// Fills a pool of 20 bullets for each of the bullet ids 3 and 5.
	/// </summary>
	protected void createBulletPool()
	{
		List<int> listBulletId = new List<int>();
		//バレットID格納
		listBulletId.Add(3);
		listBulletId.Add(5);
		int i = 0;
		int iBulletId = 0;
		int iLen = listBulletId.Count;
		for (i = 0; i < iLen; i++)
		{
			iBulletId = listBulletId[i];
			initBulletPool(iBulletId, 20);
		}
	}
	
	/// <summary>
	/// Looks up the bullet XML once, and the delegate captures that node and texture name. When the
	/// pool calls the delegate on a clone, it adds a GameSprite playing the still action. The pool
	/// key is PBullet plus the id, for example PBullet3.
	/// </summary>
	protected void initBulletPool(int iBulletId, int iNum)
	{
		System.Xml.XmlNode xmlBullet = XMLManager.getInstance().getElementById(m_xmlBulletRoot, iBulletId.ToString());	
		string strTexName = xmlBullet.Attributes["tex_name"].Value;
		ObjectPool.getInstance().initPool("PBullet"+iBulletId, "Prefabs/World/BulletSpr", iNum,
			 delegate(GameObject goClone)
			 {
			 	WorldBullet worldBullet = goClone.GetComponent<WorldBullet>();
			 	GameSprite gameSprite = worldBullet.m_goSpr.AddComponent<GameSprite>();
			 	gameSprite.m_strAction = "still";
			 	gameSprite.initSprite(xmlBullet, UpdateManager.getInstance().getSpriteAsset(strTexName));
			 	gameSprite.play();
			 	return goClone;
			 }
		);
	}
    
	
	protected void drawChar()
	{
        GameObject goPlayerSpr = getCharSpr(AccData.getInstance().m_iCharId);
        goPlayerSpr.GetComponent<Transform>().parent = m_goWorldScene.GetComponent<Transform>();
        goPlayerSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
        goPlayerSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
		WorldPlayer worldPlayer = goPlayerSpr.GetComponent<WorldPlayer>();
		// The char id also picks the team data at index id minus one, so id 1 uses
		// m_listTeamData[0].
		worldPlayer.m_baseTeamData = AccData.getInstance().m_listTeamData[AccData.getInstance().m_iCharId-1];
		// The entry cell is scaled by the cell size: entry (3,4) with cell size 32 gives
		// (96,128,0), and createPlayerCollider then flips y to -128.
		Vector3 v3ColliderPos = new Vector3(m_firstRoomData.m_v2Entry.x * m_fCellSize, m_firstRoomData.m_v2Entry.y * m_fCellSize, 0);
        GameObject goCharCollider = createPlayerCollider(goPlayerSpr, v3ColliderPos);
        WorldCollider worldCollider = goPlayerSpr.AddComponent<WorldCollider>();
        worldCollider.m_goColliderSpr = goCharCollider;
        Vector3 v3Collider = goCharCollider.GetComponent<Transform>().localPosition;
        // The sprite takes the collider's x and y, with z set to y over the cell size squared: y
        // -128 and cell size 32 give z -0.125, so depth follows vertical position.
        goPlayerSpr.GetComponent<Transform>().localPosition = new Vector3(v3Collider.x, v3Collider.y, v3Collider.y / Mathf.Pow(m_fCellSize, 2));
		m_goPlayerSpr = goPlayerSpr;
	}
	
	protected GameObject createPlayerCollider(GameObject goPlayerSpr, Vector3 vEntryPos)
    {
        GameObject goPlayerCollider = new GameObject("PlayerCollider");
        goPlayerCollider.layer = LayerMask.NameToLayer("WorldPlayer");
        goPlayerCollider.GetComponent<Transform>().parent = m_goColliderScene.GetComponent<Transform>();
        goPlayerCollider.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0);
        goPlayerCollider.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        CircleCollider2D circleCollider = goPlayerCollider.AddComponent<CircleCollider2D>();
        circleCollider.center = new Vector2(0, 0);
		// The circle sits 2 units inside half a cell, so cell size 32 gives radius 14.
		circleCollider.radius = (m_fCellSize / 2) - 2;
        // No gravity, no drag and a fixed angle, so the body neither falls, slows on its own nor
        // turns.
        Rigidbody2D rigidbody = goPlayerCollider.AddComponent<Rigidbody2D>();
        rigidbody.drag = 0;
        rigidbody.angularDrag = 0;
        rigidbody.fixedAngle = true;
        rigidbody.gravityScale = 0;
        // The hit component points back to the sprite and tags this collider as Player.
        WorldColliderHit worldColliderHit = goPlayerCollider.AddComponent<WorldColliderHit>();
        worldColliderHit.m_goParent = goPlayerSpr;   
        worldColliderHit.m_collType = WorldColliderHit.ColliderType.Player;
        return goPlayerCollider;
    }
	
	protected void centerOnChar()
	{
		// Converts the sprite's world position into this object's local space and puts the
		// camera's local x and y there, at z -999.
		Vector3 v3WorldChar = m_goPlayerSpr.GetComponent<Transform>().position;
		Vector3 v3LocalChar = gameObject.GetComponent<Transform>().InverseTransformPoint(v3WorldChar);
    	m_goWorldCamera.GetComponent<Transform>().localPosition = new Vector3(v3LocalChar.x, v3LocalChar.y, -999);
	}
    
	/// <summary>
	/// Copies the collider's local position onto the sprite with the same depth rule as drawChar,
	/// although the collider sits under the collider scene and the sprite under the world scene.
	/// </summary>
	protected void updateCharPos()
	{
		GameObject goPlayerCollider = m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 v3WorldCollider = goPlayerCollider.GetComponent<Transform>().localPosition;
        m_goPlayerSpr.GetComponent<Transform>().localPosition = new Vector3(v3WorldCollider.x, v3WorldCollider.y, v3WorldCollider.y / Mathf.Pow(m_fCellSize, 2));
	}
}
