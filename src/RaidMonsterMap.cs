/*
 * Fills a raid map with monsters, their physics colliders, loot and bullet pools once the battle
 * data and the map are ready. Update runs a forward-only state machine: in Init it copies map
 * settings, turns static_monster entries into one spawn record per matching room and requests the
 * sprite bundles those records need; in Asset it waits until the update manager reports Done, then
 * builds the monsters, assigns drops and creates bullet pools before switching to Ready. Start
 * must run first, since it loads the prefabs and creates the lists Update fills. Weighted picks
 * here repeat an entry once per percent point.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml;

public class RaidMonsterMap : MonoBehaviour
{
	/// <summary>
	/// Progress of Update: Init before any setup, Asset while bundles load, Ready once everything
	/// is built; the code only ever moves it forward.
	/// </summary>
	public enum State : int
	{
		Init = 0		,
		Asset				,
		Ready
	}

	private RaidGameBattle m_gameBattle	;
	private RaidGameMap m_gameMap		;

	private XmlNode m_xmlMap			;

	private GameObject m_goMonsterSprPrefab	;
	private GameObject m_goDropItemSprPrefab;
	private GameObject m_goSBossSprPrefab	;
	private GameObject m_goDropMoneySprPrefab;

	private GameObject m_goWorldScene	;
	private GameObject m_goColliderScene;

	private float m_fCellSize			;

	/// <summary>
	/// Pre-incremented for each spawned monster, so keys handed out by this component run 1, 2, 3
	/// and so on.
	/// </summary>
	private int m_iRaidKey				;

	/// <summary>
	/// Spawn records built by parseStaticMonster, read by getMonsterAssetBundle and
	/// createRandMonster, then cleared.
	/// </summary>
	public List<RandMonsterData> m_listRandMonster;

	/// <summary>
	/// Filled in the same loop iteration as m_listMonster, so a collider and its monster share an
	/// index.
	/// </summary>
	public List<GameObject> m_listMonsterCollider;
	public List<GameObject> m_listMonster;
	public List<GameObject> m_listCurMonster;

	private XmlNode m_xmlBulletRoot		;
	private XmlNode m_xmlDropRoot		;

	public string[] m_arrAsset			;

	/// <summary>
	/// Last spawned monster flagged is_boss; a later boss overwrites an earlier one.
	/// </summary>
	public GameObject m_goBossSpr		;

	public State m_state				;

	// Use this for initialization
	void Start () 
	{
		// Update instantiates these prefabs later, so they must be loaded before its Asset step.
		m_goSBossSprPrefab = Resources.Load<GameObject>( "Prefabs/World/SBossSpr" );
		m_goMonsterSprPrefab = Resources.Load<GameObject>( "Prefabs/World/MonsterSpr" );
		m_goDropItemSprPrefab = Resources.Load<GameObject>( "Prefabs/World/DropItemSpr" );
		m_goDropMoneySprPrefab = Resources.Load<GameObject>( "Prefabs/World/DropMoneySpr" );

		m_listMonster = new List<GameObject>();

		m_listRandMonster = new List<RandMonsterData>();

		m_gameBattle = gameObject.GetComponent<RaidGameBattle>();
		m_gameMap = gameObject.GetComponent<RaidGameMap>();

		m_listMonsterCollider = new List<GameObject>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Init reads the map's cell size, scenes and XML roots, so nothing runs until both the
		// battle data and the map report Ready.
		if( m_gameBattle.m_dataState != RaidGameBattle.DataState.Ready )
			return;

		if( m_gameMap.m_state != RaidGameMap.State.Ready )
			return;

		if( m_state == State.Init )
		{
			m_fCellSize = m_gameMap.m_fCellSize;

			m_goWorldScene = m_gameMap.m_goWorldScene;
			m_goColliderScene = m_gameMap.m_goColliderScene;

			m_xmlMap = m_gameMap.m_xmlMap;

			// Must run before getMonsterAssetBundle, because the bundle list is derived from the
			// records this fills.
			parseStaticMonster( m_xmlMap );

			m_arrAsset = getMonsterAssetBundle( m_listRandMonster );

			UpdateManager.getInstance().loadAssetBundle( m_arrAsset );
			
			// Setting Asset here lets the same frame fall through to the check below.
			m_state = State.Asset;

			// Read before the Asset step, where createBulletPool and createDropItem look bullets
			// and drops up under these roots.
			m_xmlBulletRoot = m_gameMap.m_xmlBulletRoot;
			m_xmlDropRoot = m_gameMap.m_xmlDropRoot;
		}

		if( m_state == State.Asset )
		{
			if( UpdateManager.getInstance().m_updateState == UpdateManager.UpdateState.Done )
			{
				// createRandMonster fills m_listMonster, which the three calls after it read, so
				// it has to come first.
				createRandMonster( m_listRandMonster );
				m_listRandMonster.Clear();

				createMonsterDrop();
				createDropItem();
				createBulletPool();
				
				m_state = State.Ready;
			}
		}
	}

	/// <summary>
	/// Resolves each record's base_id in the global monster table to its spr_id and returns the
	/// distinct bundle names in first-seen order; records with sprites 4, 4, 7 give MonsterSpr4 and
	/// MonsterSpr7. An empty list gives an empty array.
	/// </summary>
	protected string[] getMonsterAssetBundle( List<RandMonsterData> listRandMonster )
	{
		List<string> listString = new List<string>();

		RandMonsterData randMonsterData = null;
		XmlNode xmlMonsterNode = null;

		int iMonsterId = 0;
		int iMonsterSprId = 0;

		for( int i = 0 ; i < listRandMonster.Count ; ++i )
		{
			randMonsterData = listRandMonster[ i ];

			iMonsterId = int.Parse( randMonsterData.m_xmlMonsterNode.Attributes[ "base_id" ].Value );
			xmlMonsterNode = XMLManager.getInstance().getElementById( "monster", iMonsterId.ToString() );

			iMonsterSprId = int.Parse( xmlMonsterNode.Attributes[ "spr_id" ].Value );
			if( !listString.Contains( "MonsterSpr" + iMonsterSprId ) )
			{
				listString.Add( "MonsterSpr" + iMonsterSprId );
			}
		}

		return listString.ToArray();
	}

	/// <summary>
	/// Picks one child of a cluster under the map's monster element, with children looked up by ids
	/// "0" to n-1 and weighted by percent; children with percents 30 and 70 build a 100-slot list
	/// of thirty 0s and seventy 1s, so child 1 wins about 70% of the time.
	/// </summary>
	protected XmlNode getMonsterClusterById( XmlNode xmlMap, int iClusterId )
	{
		XmlNode xmlMonsterRoot = XMLManager.getInstance().getElementById( xmlMap, "monster" );

		XmlNode xmlMonsterCluster = XMLManager.getInstance().getElementById( xmlMonsterRoot, iClusterId.ToString() );
		XmlNode xmlMonsterNode = null;

		List<int> listRate = new List<int>();

		int i = 0;
		int j = 0;

		int n = xmlMonsterCluster.ChildNodes.Count;
		int k = 0;
		for( i = 0 ; i < n ; ++i )
		{
			xmlMonsterNode = XMLManager.getInstance().getElementById( xmlMonsterCluster, i.ToString() );

			k = int.Parse( xmlMonsterNode.Attributes[ "percent" ].Value );
			for( j = 0 ; j < k ; ++j )
			{
				listRate.Add( i );
			}
		}

		int iMax = listRate.Count;
		int[] arrIntRate = listRate.ToArray();

		GeneralManager.getInstance().ArrayShuffle<int>( new System.Random(), arrIntRate );

		// Rounding a float drawn from 0 to iMax-1 keeps the index inside the array, and the
		// shuffle just before means the slot read does not favour any entry.
		int iRandRateIndex = Mathf.RoundToInt( UnityEngine.Random.Range( 0f, iMax - 1f ) );
		int n_iDefaultRate = arrIntRate[ iRandRateIndex ];

		xmlMonsterNode = XMLManager.getInstance().getElementById( xmlMonsterCluster, n_iDefaultRate.ToString() );

		return xmlMonsterNode;
	}

	/// <summary>
	/// Same weighted pick as getMonsterClusterById, but the slots hold monster_id values, so the
	/// chosen id is returned directly instead of a node.
	/// </summary>
	protected int getMonsterClusterId( XmlNode xmlCluster )
	{
		XmlNode xmlMonsterNode = null;

		List<int> listRate = new List<int>();

		int i = 0;
		int j = 0;

		int iPercent = 0;

		int m_iMonsterId = 0;

		int n = xmlCluster.ChildNodes.Count;
		for( i = 0 ; i < n ; ++i )
		{
			xmlMonsterNode = XMLManager.getInstance().getElementById( xmlCluster, i.ToString() );

			m_iMonsterId = int.Parse( xmlMonsterNode.Attributes[ "monster_id" ].Value );
			iPercent = int.Parse( xmlMonsterNode.Attributes[ "percent" ].Value );

			for( j = 0 ; j < iPercent ; ++j )
			{
				listRate.Add( m_iMonsterId );
			}
		}

		int iMax = listRate.Count;
		int[] arrIntRate = listRate.ToArray();

		GeneralManager.getInstance().ArrayShuffle<int>( new System.Random(), arrIntRate );

		int iRandRateIndex = Mathf.RoundToInt( UnityEngine.Random.Range( 0f, iMax - 1f ) );
		m_iMonsterId = arrIntRate[ iRandRateIndex ];

		return m_iMonsterId;
	}

	/// <summary>
	/// Merges a map entry node (base_id, optional lv defaulting to 1) with the global monster
	/// definition. Core stats scale as base × (1 + (lv − 1) × rate), with rate 0.2 for hp, 0.25 for
	/// atk and ats, and 0.1 for def and adf; hp 100 at lv 6 gives 100 × 2 = 200, and level 1 keeps
	/// base values.
	/// </summary>
	protected MonsterData getMonsterDataByNode( XmlNode xmlMonsterNode )
	{
		int iMonsterId = int.Parse( xmlMonsterNode.Attributes[ "base_id" ].Value );
		int iLv = ( xmlMonsterNode.Attributes[ "lv" ] != null ) ? int.Parse( xmlMonsterNode.Attributes[ "lv" ].Value ) : 1;

		XmlNode xmlMonster = XMLManager.getInstance().getElementById( "monster", iMonsterId.ToString() );

		MonsterData monsterData = new MonsterData();
		monsterData.m_iId = iMonsterId;
		monsterData.m_iLv = iLv;

		monsterData.m_iSprId = int.Parse( xmlMonster.Attributes[ "spr_id" ].Value );
		monsterData.m_strName = xmlMonster.Attributes[ "name" ].Value;

		monsterData.m_fHp = float.Parse( xmlMonster.Attributes[ "hp" ].Value ) * ( 1 + ( monsterData.m_iLv * 0.2f ) - 0.2f );
		monsterData.m_fAtk = float.Parse( xmlMonster.Attributes[ "atk" ].Value ) * ( 1 + ( monsterData.m_iLv * 0.25f ) - 0.25f );
		monsterData.m_fAts = float.Parse( xmlMonster.Attributes[ "ats" ].Value ) * ( 1 + ( monsterData.m_iLv * 0.25f ) - 0.25f );
		monsterData.m_fDef = float.Parse( xmlMonster.Attributes[ "def" ].Value ) * ( 1 + ( monsterData.m_iLv * 0.1f ) - 0.1f );
		monsterData.m_fAdf = float.Parse( xmlMonster.Attributes[ "adf" ].Value ) * ( 1 + ( monsterData.m_iLv * 0.1f ) - 0.1f );

		// Speed, range, attack speed, elements, hit and view values are not scaled by level.
		monsterData.m_fSpd = float.Parse( xmlMonster.Attributes[ "spd" ].Value );
		monsterData.m_fAtkDis = float.Parse( xmlMonster.Attributes[ "atk_dis" ].Value );
		monsterData.m_fAtkSpd = float.Parse( xmlMonster.Attributes[ "atk_spd" ].Value );

		monsterData.m_fFireEle = float.Parse( xmlMonster.Attributes[ "fire_ele" ].Value );
		monsterData.m_fWaterEle = float.Parse( xmlMonster.Attributes[ "water_ele" ].Value );
		monsterData.m_fWindEle = float.Parse( xmlMonster.Attributes[ "wind_ele" ].Value );
		monsterData.m_fEarthEle = float.Parse( xmlMonster.Attributes[ "earth_ele" ].Value );

		// Agility gains one point per full five levels: lv 4 adds 0, lv 10 adds 2.
		monsterData.m_fAgi = float.Parse( xmlMonster.Attributes[ "agi" ].Value ) + Mathf.FloorToInt( monsterData.m_iLv / 5f );
		monsterData.m_fHit = float.Parse( xmlMonster.Attributes[ "hit" ].Value );

		monsterData.m_fViewAngle = float.Parse( xmlMonster.Attributes[ "view_angle" ].Value );
		monsterData.m_fViewDis = float.Parse( xmlMonster.Attributes[ "view_dis" ].Value );

		// push and push_dis are optional in the definition; when absent they keep MonsterData's
		// own values.
		if( xmlMonster.Attributes[ "push" ] != null )
			monsterData.m_fPush = float.Parse( xmlMonster.Attributes[ "push" ].Value );

		if( xmlMonster.Attributes[ "push_dis" ] != null )
			monsterData.m_fPushDis = float.Parse( xmlMonster.Attributes[ "push_dis" ].Value );

		// Boss flags come only from the map entry; any value other than 1 means false.
		if( xmlMonsterNode.Attributes[ "is_boss" ] != null )
		{
			monsterData.m_bBoss = int.Parse( xmlMonsterNode.Attributes[ "is_boss" ].Value ) == 1 ? true : false;
		}

		if( xmlMonsterNode.Attributes[ "is_sboss" ] != null )
		{
			monsterData.m_bSBoss = int.Parse( xmlMonsterNode.Attributes[ "is_sboss" ].Value ) == 1 ? true : false;
		}

		// Map-entry stats are applied after level scaling and replace the scaled value outright,
		// so an explicit hp of 500 stays 500 at any level.
		if( xmlMonsterNode.Attributes[ "hp" ] != null )
			monsterData.m_fHp = float.Parse( xmlMonsterNode.Attributes[ "hp" ].Value );

		if( xmlMonsterNode.Attributes[ "atk" ] != null )
			monsterData.m_fAtk = float.Parse( xmlMonsterNode.Attributes[ "atk" ].Value );

		if( xmlMonsterNode.Attributes[ "def" ] != null )
			monsterData.m_fDef = float.Parse( xmlMonsterNode.Attributes[ "def" ].Value );

		if( xmlMonsterNode.Attributes[ "ats" ] != null )
			monsterData.m_fAts = float.Parse( xmlMonsterNode.Attributes[ "ats" ].Value );

		if( xmlMonsterNode.Attributes[ "adf" ] != null )
			monsterData.m_fAdf = float.Parse( xmlMonsterNode.Attributes[ "adf" ].Value );

		if( xmlMonsterNode.Attributes[ "spd" ] != null )
			monsterData.m_fSpd = float.Parse( xmlMonsterNode.Attributes[ "spd" ].Value );

		if( xmlMonsterNode.Attributes[ "atk_dis" ] != null )
			monsterData.m_fAtkDis = float.Parse( xmlMonsterNode.Attributes[ "atk_dis" ].Value );

		if( xmlMonsterNode.Attributes[ "atk_spd" ] != null )
			monsterData.m_fAtkSpd = float.Parse( xmlMonsterNode.Attributes[ "atk_spd" ].Value );

		if( xmlMonsterNode.Attributes[ "fire_ele" ] != null )
			monsterData.m_fFireEle = float.Parse( xmlMonsterNode.Attributes[ "fire_ele" ].Value );

		if( xmlMonsterNode.Attributes[ "water_ele" ] != null )
			monsterData.m_fWaterEle = float.Parse( xmlMonsterNode.Attributes[ "water_ele" ].Value );

		if( xmlMonsterNode.Attributes[ "wind_ele" ] != null )
			monsterData.m_fWindEle = float.Parse( xmlMonsterNode.Attributes[ "wind_ele" ].Value );

		if( xmlMonsterNode.Attributes[ "earth_ele" ] != null )
			monsterData.m_fEarthEle = float.Parse( xmlMonsterNode.Attributes[ "earth_ele" ].Value );

		if( xmlMonsterNode.Attributes[ "agi" ] != null )
			monsterData.m_fAgi = float.Parse( xmlMonsterNode.Attributes[ "agi" ].Value );

		if( xmlMonsterNode.Attributes[ "hit" ] != null )
			monsterData.m_fHit = float.Parse( xmlMonsterNode.Attributes[ "hit" ].Value );

		if( xmlMonsterNode.Attributes[ "view_angle" ] != null )
			monsterData.m_fViewAngle = float.Parse( xmlMonsterNode.Attributes[ "view_angle" ].Value );

		if( xmlMonsterNode.Attributes[ "view_dis" ] != null )
			monsterData.m_fViewDis = float.Parse( xmlMonsterNode.Attributes[ "view_dis" ].Value );

		if( xmlMonsterNode.Attributes[ "push" ] != null )
			monsterData.m_fPush = float.Parse( xmlMonsterNode.Attributes[ "push" ].Value );

		if( xmlMonsterNode.Attributes[ "push_dis" ] != null )
			monsterData.m_fPushDis = float.Parse( xmlMonsterNode.Attributes[ "push_dis" ].Value );

		// Taken after the overrides so the maximum matches the final hp.
		monsterData.m_fMaxHp = monsterData.m_fHp;

		XmlNode xmlState = XMLManager.getInstance().getElementById( xmlMonster, "state" );
		XmlNode xmlSkill = XMLManager.getInstance().getElementById( xmlMonster, "skill" );

		// State and skill children are looked up by ids "1" to n, unlike the 0-based loops
		// elsewhere, and each skill is keyed by that same number.
		int i = 0;
		XmlNode xmlStateNode = null;
		int n = xmlState.ChildNodes.Count;
		for( i = 1 ; i <= n ; ++i )
		{
			xmlStateNode = XMLManager.getInstance().getElementById( xmlState, i.ToString() );
			monsterData.m_listState.Add( xmlStateNode );
		}

		XmlNode xmlSkillNode = null;
		int j = xmlSkill.ChildNodes.Count;
		for( i = 1 ; i <= j ; ++i )
		{
			xmlSkillNode = XMLManager.getInstance().getElementById( xmlSkill, i.ToString() );
			monsterData.m_dictSkill.Add( i, xmlSkillNode );
		}

		return monsterData;
	}

	/// <summary>
	/// For every spawned monster, walks the children of each state node in its current data (ids
	/// "0" to n-1), collects the distinct bullet ids of CHASE_SHOOT entries and creates a 20-object
	/// pool for each.
	/// </summary>
	protected void createBulletPool()
	{
		int i = 0;
		int j = 0;

		int n = 0;

		GameObject goMonster = null;
		WorldMonster worldMonster = null;
		MonsterData monsterData = null;
		MonsterData curData = null;

		XmlNode xmlState = null;
		XmlNode xmlStateNode = null;

		int m_iMax = 0;

		List<int> listBulletId = new List<int>();

		int m_iBulletId = 0;
		int l = 0;
		int k = m_listMonster.Count;
		for( i = 0 ; i < k ; ++i )
		{
			goMonster = m_listMonster[ i ];
			worldMonster = goMonster.GetComponent<WorldMonster>();

			monsterData = worldMonster.m_baseMonsterData;
			curData = monsterData.m_curData;

			l = curData.m_listState.Count;
			for( j = 0 ; j < l ; ++j )
			{
				xmlState = curData.m_listState[ j ];

				n = xmlState.ChildNodes.Count;
				for( m_iMax = 0 ; m_iMax < n ; ++m_iMax )
				{
					xmlStateNode = XMLManager.getInstance().getElementById( xmlState, m_iMax.ToString() );

					// Upper-casing first means chase_shoot in any letter case matches.
					if( xmlStateNode.Attributes[ "type" ].Value.ToUpper().Equals( "CHASE_SHOOT" ) )
					{
						m_iBulletId = int.Parse( xmlStateNode.Attributes[ "bullet" ].Value );

						if( !listBulletId.Contains( m_iBulletId ) )
						{
							listBulletId.Add( m_iBulletId );
						}
					}
				}
			}
		}

		int iMax = listBulletId.Count;
		for( i = 0 ; i < iMax ; ++i )
		{
			m_iBulletId = listBulletId[ i ];

			initBulletPool( m_iBulletId, 20 );
		}
	}

	/// <summary>
	/// Registers pool "MBullet" plus the id on the BulletSpr prefab; the delegate adds a GameSprite
	/// to each clone's sprite child and starts it on the "still" action, using the bullet XML and
	/// texture name captured from this call.
	/// </summary>
	protected void initBulletPool( int iBulletId, int iNum )
	{
		XmlNode xmlBullet = XMLManager.getInstance().getElementById( m_xmlBulletRoot, iBulletId.ToString() );

		string strTexName = xmlBullet.Attributes[ "tex_name" ].Value;
		ObjectPool.getInstance().initPool( "MBullet" + iBulletId, "Prefabs/World/BulletSpr", iNum, 
			delegate( GameObject goClone ){

				WorldBullet worldBullet = goClone.GetComponent<WorldBullet>();

				GameSprite worldBulletSpr = worldBullet.m_goSpr.AddComponent<GameSprite>();
				worldBulletSpr.m_strAction = "still";
				
				worldBulletSpr.initSprite( xmlBullet, UpdateManager.getInstance().getSpriteAsset( strTexName ) );
				
				worldBulletSpr.play();
				
				return goClone;
			});
	}

	/// <summary>
	/// The argument is a sprite id, as passed from createRandMonster. Reads the monster_spr text
	/// asset from the loaded bundles, uses its child "1" as the sprite definition, and returns a
	/// new monster instance playing "stand", so it can only work after the Asset step finishes
	/// loading.
	/// </summary>
	protected GameObject getMonsterSpr( int iMonsterId )
	{
		XmlNode xmlMonster = XMLManager.getInstance().loadAndGetElement( UpdateManager.getInstance().getAsset<TextAsset>( "World/monster_spr" + iMonsterId ) );
		XmlNode xmlMonsterNode = XMLManager.getInstance().getElementById( xmlMonster, "1" );

		string strTexName = xmlMonsterNode.Attributes[ "tex_name" ].Value;

		GameObject goClone = Instantiate( m_goMonsterSprPrefab, new Vector3( 0, 0, 0 ), Quaternion.identity ) as GameObject;
		WorldMonster worldMonster = goClone.GetComponent<WorldMonster>();

		GameSprite worldMonsterSpr = worldMonster.m_goSpr.GetComponent<GameSprite>();
		worldMonsterSpr.m_strAction = "stand";
		
		worldMonsterSpr.initSprite( xmlMonsterNode, UpdateManager.getInstance().getSpriteAsset( strTexName ) );
		
		worldMonsterSpr.play();

		return goClone;
	}

	/// <summary>
	/// Returns with no records when the map has no static_monster element. Each entry names a room
	/// weight; entries whose weight has no room group are skipped, and otherwise one record is made
	/// per room in that group. Room (10,4) with entry offset (2,3) and cell size 32 gives entry
	/// position (384, 224).
	/// </summary>
	protected void parseStaticMonster( XmlNode xmlMap )
	{
		XmlNode xmlMonsterRoot = XMLManager.getInstance().getElementById( xmlMap, "static_monster" );

		if( xmlMonsterRoot == null )
		{
			return;
		}

		int i = 0;
		int j = 0;

		int iWeight = 0;

		RoomData roomData = null;
		List<RoomData> listListRoom = null;

		XmlNode xmlMonsterNode = null;
		RandMonsterData randMonsterData = null;

		int n = xmlMonsterRoot.ChildNodes.Count;
		for( i = 0 ; i < n ; ++i )
		{
			xmlMonsterNode = XMLManager.getInstance().getElementById( xmlMonsterRoot, i.ToString() );

			iWeight = int.Parse( xmlMonsterNode.Attributes[ "weight" ].Value );

			if( !m_gameMap.m_dictWeightRoom.ContainsKey( iWeight ) )
				continue;

			listListRoom = m_gameMap.m_dictWeightRoom[ iWeight ];

			int k = listListRoom.Count;
			for( j = 0 ; j < k ; ++j )
			{
				roomData = listListRoom[ j ];

				randMonsterData = new RandMonsterData();

				randMonsterData.m_xmlMonsterNode = xmlMonsterNode;
				randMonsterData.m_roomData = roomData;

				randMonsterData.m_v2EntryPos = new Vector2( ( roomData.m_iRoomX + int.Parse( xmlMonsterNode.Attributes[ "x" ].Value ) ) * m_fCellSize, 
					( roomData.m_iRoomY + int.Parse( xmlMonsterNode.Attributes[ "y" ].Value ) ) * m_fCellSize );

				m_listRandMonster.Add( randMonsterData );
			}
		}
	}

	/// <summary>
	/// Builds two separate MonsterData objects from the same node for each record, one as base data
	/// and one as its m_curData, then places the sprite under the world scene and a collider under
	/// the collider scene and links them.
	/// </summary>
	protected void createRandMonster( List<RandMonsterData> listRandMonster )
	{
		MonsterData monsterData = null;

		GameObject goMonsterSpr = null;
		GameObject goColliderSpr = null;
		WorldCollider worldCollider = null;

		WorldMonster worldMonster = null;
		WorldRaidMonster worldRaidMonster = null;

		GameObject goCopy = null;

		Vector3 v3LocalPos = new Vector3();
		RandMonsterData randMonsterData = null;

		int i = 0;

		int n = listRandMonster.Count;
		for( i = 0 ; i < n ; ++i )
		{
			randMonsterData = listRandMonster[ i ];

			monsterData = getMonsterDataByNode( randMonsterData.m_xmlMonsterNode );
			goMonsterSpr = getMonsterSpr( monsterData.m_iSprId );

			goMonsterSpr.transform.parent = m_goWorldScene.transform;	
			goMonsterSpr.transform.localPosition = new Vector3( 0, 0, 0 );
			goMonsterSpr.transform.localScale = new Vector3( 1, 1, 1 );

			goColliderSpr = createMonsterCollider( goMonsterSpr, randMonsterData.m_v2EntryPos );
			m_listMonsterCollider.Add( goColliderSpr );

			worldCollider = goMonsterSpr.AddComponent<WorldCollider>();
			worldCollider.m_goColliderSpr = goColliderSpr;

			v3LocalPos = goColliderSpr.transform.localPosition;
			// z follows the collider's y divided by the cell size squared; y −224 with cell size
			// 32 gives z −0.21875, so sprite depth tracks vertical position.
			goMonsterSpr.transform.localPosition = new Vector3( v3LocalPos.x, v3LocalPos.y, v3LocalPos.y / Mathf.Pow( m_fCellSize, 2 ) );

			worldMonster = goMonsterSpr.GetComponent<WorldMonster>();
			worldMonster.m_baseMonsterData = monsterData;
			worldMonster.m_baseMonsterData.m_curData = getMonsterDataByNode( randMonsterData.m_xmlMonsterNode );
			worldMonster.m_goInfo.SetActive( false );

			worldMonster.m_roomData = randMonsterData.m_roomData;

			worldRaidMonster = goMonsterSpr.GetComponent<WorldRaidMonster>();
			worldRaidMonster.m_iRaidKey = ++m_iRaidKey;

			m_listMonster.Add( goMonsterSpr );

			// A boss is also stored on its room so room code can reach it.
			if( monsterData.m_bBoss )
			{
				m_goBossSpr = goMonsterSpr;
				randMonsterData.m_roomData.m_goBossSpr = m_goBossSpr;
			}

			if( monsterData.m_bSBoss )
			{
				goCopy = Instantiate( m_goSBossSprPrefab, new Vector3(0, 0, 0), Quaternion.identity ) as GameObject;
				goCopy.transform.parent = worldMonster.m_goBotEffect.transform;
				goCopy.transform.localPosition = new Vector3(0, 0, 0);
				goCopy.transform.localScale = new Vector3(1, 1, 1);
			}

			// Counts monsters per room; the account total below is the number of records
			// processed.
			randMonsterData.m_roomData.m_iMonsterNum++;
		}

		AccData.getInstance().m_iMonsterNum = n;
	}

	/// <summary>
	/// Entry y is negated when placed in collider space, and the radius is half a cell minus 2
	/// (cell 32 gives 14). The body has no gravity or drag and a fixed angle, and WorldColliderHit
	/// points back to the sprite object.
	/// </summary>
	protected GameObject createMonsterCollider( GameObject goMonsterSpr, Vector3 vEntryPos )
	{
		GameObject colliderSpr = new GameObject( "MonsterCollider" );
		colliderSpr.layer = LayerMask.NameToLayer( "WorldMonster" );

		colliderSpr.transform.parent = m_goColliderScene.transform;
		colliderSpr.transform.localPosition = new Vector3( vEntryPos.x, -vEntryPos.y, 0 );
		colliderSpr.transform.localScale = new Vector3( 1, 1, 1 );

		CircleCollider2D circleColl2d = colliderSpr.AddComponent<CircleCollider2D>();
		circleColl2d.center = new Vector2(0, 0);
		circleColl2d.radius = ( m_fCellSize / 2f ) - 2f;

		Rigidbody2D rigid2d = colliderSpr.AddComponent<Rigidbody2D>();
		rigid2d.drag = 0;
		rigid2d.angularDrag = 0;
		rigid2d.fixedAngle = true;
		rigid2d.gravityScale = 0;

		WorldColliderHit worldColliderHit = colliderSpr.AddComponent<WorldColliderHit>();
		worldColliderHit.m_goParent = goMonsterSpr;
		worldColliderHit.m_collType = WorldColliderHit.ColliderType.Monster;

		return colliderSpr;
	}

	/// <summary>
	/// Gives each battle item from account data to a random monster. If that monster already holds
	/// an item, the item is skipped, not retried, so 5 items over 3 monsters assign at most 3.
	/// m_iDropId is the item's array index.
	/// </summary>
	protected void createMonsterDrop()
	{
		int n = m_listMonster.Count;

		if( n <= 0 )
		{
			return;
		}

		JSONArray jArrBattleItem = AccData.getInstance().m_jArrBattleItem;

		int i = 0;
		int iRand = 0;

		JSONObject obj = null;
		GameObject goMonster = null;
		WorldMonster worldMonster = null;

		for( i = 0 ; i < jArrBattleItem.Count ; ++i )
		{
			obj = jArrBattleItem.optJSONObject( i );

			iRand = UnityEngine.Random.Range( 0, n );
			goMonster = m_listMonster[ iRand ];
			worldMonster = goMonster.GetComponent<WorldMonster>();

			if( worldMonster.m_jDropItem != null )
			{
				continue;
			}

			worldMonster.m_jDropItem = obj;
			worldMonster.m_iDropId = i;
		}
	}

	/// <summary>
	/// Returns at once when no monsters were spawned. Money is split into a random number of piles
	/// between n/2 and n (at least 1), each worth floor(total ÷ piles): 1000 over 4 piles gives 250
	/// each, while 1000 over 3 gives 333 each with 1 left unassigned. Piles go to random monsters,
	/// and one monster can receive several.
	/// </summary>
	protected void createDropItem()
	{
		int n = m_listMonster.Count;

		if( n <= 0 )
		{
			return;
		}

		int i = 0;
		int j = 0;
		
		int iRand = 0;

		WorldMonster worldMonster = null;
		GameObject goMonster = null;

		GameObject goDropItemSpr = null;

		float fMoneyPers = AccData.getInstance().m_iDropMoney;
		if( fMoneyPers > 0 )
		{
			int iRand_0 = Mathf.RoundToInt( UnityEngine.Random.Range( n / 2f, n ) );
			iRand_0 = Mathf.Max( 1, iRand_0 );

			int iRand_0_Avg = Mathf.FloorToInt( fMoneyPers / iRand_0 );

			for( i = 0 ; i < iRand_0 ; ++i )
			{
				iRand = UnityEngine.Random.Range( 0, n );

				goMonster = m_listMonster[ iRand ];
				worldMonster = goMonster.GetComponent<WorldMonster>();
				
				if( worldMonster.m_listDropItem == null )
				{
					worldMonster.m_listDropItem = new List<GameObject>();
				}

				goDropItemSpr = getDropMoneySpr( iRand_0_Avg );

				worldMonster.m_listDropItem.Add( goDropItemSpr );
			}
		}

		// Makes num rolls from 1 to 100 against the cumulative percents; the first item whose
		// running total exceeds the roll wins. Percents 20 and 30 give rolls 1–19 the first item,
		// 20–49 the second and 50–100 nothing.
		XmlNode xmlMonsterRoot = XMLManager.getInstance().getElementById( m_xmlMap, "drop" );

		if( xmlMonsterRoot != null )
		{
			XmlNode xmlDropNode = null;

			int iNum = int.Parse( xmlMonsterRoot.Attributes[ "num" ].Value );

			// item and percent are read as parallel lists, so the percent at each position belongs
			// to the item at the same position.
			int[] arrItemId = getRangeId( xmlMonsterRoot.Attributes[ "item" ].Value );
			int[] arrPercent = getRangeId( xmlMonsterRoot.Attributes[ "percent" ].Value );

			int iT = 0;
			
			int iItemId = 0;

			WorldDropItem worldDropItem = null;
			int m = arrItemId.Length;

			for( i = 0 ; i < iNum ; ++i )
			{
				int iRand_0 = Mathf.RoundToInt( UnityEngine.Random.Range( 1f, 100f ) );

				iRand = UnityEngine.Random.Range( 0, n );

				goMonster = m_listMonster[ iRand ];
				worldMonster = goMonster.GetComponent<WorldMonster>();

				if( worldMonster.m_listDropItem == null )
				{
					worldMonster.m_listDropItem = new List<GameObject>();
				}

				iT = 0;
				int l = m;
				for( j = 0 ; j < l ; ++j )
				{
					iT += arrPercent[ j ];

					if( iRand_0 < iT )
					{
						iItemId = arrItemId[ j ];
						goDropItemSpr = getDropItemSpr( iItemId );

						xmlDropNode = XMLManager.getInstance().getElementById( "drop", iItemId.ToString() );
						worldDropItem = goDropItemSpr.GetComponent<WorldDropItem>();
						worldDropItem.m_iDropId = iItemId;
						worldDropItem.m_xmlDrop = xmlDropNode;
						worldDropItem.m_itemType = WorldDropItem.ItemType.Item;

						worldMonster.m_listDropItem.Add( goDropItemSpr );

						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Money drops are parked at 5000 on each axis under the world scene and are reached only
	/// through a monster's drop list.
	/// </summary>
	protected GameObject getDropMoneySpr( int iMoney )
	{
		GameObject goClone = Instantiate( m_goDropMoneySprPrefab, new Vector3( 0, 0, 0 ), Quaternion.identity ) as GameObject;

		goClone.transform.parent = m_goWorldScene.transform;
		goClone.transform.localPosition = new Vector3( 5000f, 5000f, 5000f );
		goClone.transform.localScale = new Vector3( 1, 1, 1 );

		WorldDropItem worldDropItem = goClone.GetComponent<WorldDropItem>();
		worldDropItem.m_itemType = WorldDropItem.ItemType.Money;
		worldDropItem.m_iMoney = iMoney;

		return goClone;
	}

	/// <summary>
	/// Same parking as getDropMoneySpr, plus a sprite built from the drop definition under
	/// m_xmlDropRoot and played on "still".
	/// </summary>
	protected GameObject getDropItemSpr( int iItemId )
	{
		XmlNode xmlDrop = XMLManager.getInstance().getElementById( m_xmlDropRoot, iItemId.ToString() );

		string strTexName = xmlDrop.Attributes[ "tex_name" ].Value;

		GameObject goClone = Instantiate( m_goDropItemSprPrefab, new Vector3( 0, 0, 0 ), Quaternion.identity ) as GameObject;

		goClone.transform.parent = m_goWorldScene.transform;
		goClone.transform.localPosition = new Vector3(5000f, 5000f, 5000f);
		goClone.transform.localScale = new Vector3(1, 1, 1);

		WorldDropItem worldDropItem = goClone.GetComponent<WorldDropItem>();

		GameSprite worldDropItemSpr = worldDropItem.m_goSpr.GetComponent<GameSprite>();
		worldDropItemSpr.m_strAction = "still";
		
		worldDropItemSpr.initSprite( xmlDrop, UpdateManager.getInstance().getSpriteAsset( strTexName ) );
		
		worldDropItemSpr.play();

		return goClone;
	}

	/// <summary>
	/// Parses comma-separated ids and inclusive ranges: "1,3-5,9" gives 1, 3, 4, 5, 9. A reversed
	/// range such as "5-3" adds nothing, and duplicates are kept.
	/// </summary>
	protected int[] getRangeId( string strRoomToken )
	{
		List<int> listResult = new List<int>();
		
		string[] arrStrToken = strRoomToken.Split( ',' );
		
		int i = 0;
		int j = 0;

		int iToken_0 = 0;
		int iToken_1 = 0;

		string[] arrStrToken_1 = null;
		
		int n = arrStrToken.Length;
		for( i = 0 ; i < n ; ++i )
		{
			arrStrToken_1 = arrStrToken[ i ].Split('-');
			
			if( arrStrToken_1.Length > 1 )
			{
				iToken_0 = int.Parse( arrStrToken_1[ 0 ] );
				iToken_1 = int.Parse( arrStrToken_1[ 1 ] );
				
				for( j = iToken_0 ; j <= iToken_1 ; ++j )
				{
					listResult.Add( j );
				}
			}else{
				listResult.Add( int.Parse( arrStrToken_1[ 0 ] ) );
			}
			
		}
		
		return listResult.ToArray();
	}
}
