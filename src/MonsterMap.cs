/*
 * Spawns the map's monsters once battle data and the map are ready, and gives them drops and
 * bullet pools. Update runs a small state machine. In Init it copies shared references from
 * GameMap and fills m_listRandMonster with pending spawn entries from the room_monster and
 * static_monster sections. It then requests the sprite bundles those entries need. In Asset it
 * waits for UpdateManager to report Done, then builds every monster, clears the pending list,
 * assigns drops and builds bullet pools. m_listMonster holds the created monsters that the drop
 * and bullet steps read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
public class MonsterMap : MonoBehaviour {
	/// <summary>
	/// Init waits for both dependencies, Asset means bundles were requested, and Ready means
	/// everything is built; in Ready neither branch of Update matches, so Update does nothing more.
	/// </summary>
	public enum State 
	{
		Init,
		Asset,
		Ready
	}
	private GameBattle m_gameBattle;
	private GameMap m_gameMap;
	private XmlNode m_xmlMap;
	private GameObject m_goMonsterSprPrefab;
	private GameObject m_goDropItemSprPrefab;
	private GameObject m_goSBossSprPrefab;
	private GameObject m_goDropMoneySprPrefab;
	private GameObject m_goWorldScene;
	private GameObject m_goColliderScene;
	private float m_fCellSize;
	/// <summary>
	/// Pending spawn entries filled by the parse methods, consumed by createRandMonster and then
	/// cleared.
	/// </summary>
	public List<RandMonsterData> m_listRandMonster = null;
	/// <summary>
	/// One collider object per created monster, parented under the collider scene.
	/// </summary>
	public List<GameObject> m_listMonsterCollider = null;
	/// <summary>
	/// Sprite objects of every created monster; the drop and bullet pool steps pick from this list.
	/// </summary>
	public List<GameObject> m_listMonster = null;
	public List<GameObject> m_listCurMonster = null;
	private XmlNode m_xmlBulletRoot;
	private XmlNode m_xmlDropRoot;
	/// <summary>
	/// Deduplicated bundle names of the form "MonsterSpr" plus sprite id, built from the pending
	/// entries.
	/// </summary>
	public string[] m_arrAsset;
	/// <summary>
	/// Holds the last created monster flagged as boss; a later boss overwrites an earlier one.
	/// </summary>
	public GameObject m_goBossSpr = null;
	public State m_state = State.Init;
	/// <summary>
	/// GameBattle and GameMap are fetched with GetComponent, so both must sit on this same
	/// GameObject.
	/// </summary>
	void Start () 
	{
		m_goSBossSprPrefab = Resources.Load<GameObject>("Prefabs/World/SBossSpr");
		m_goMonsterSprPrefab = Resources.Load<GameObject>("Prefabs/World/MonsterSpr");
		m_goDropItemSprPrefab = Resources.Load<GameObject>("Prefabs/World/DropItemSpr");
		m_goDropMoneySprPrefab = Resources.Load<GameObject>("Prefabs/World/DropMoneySpr");
		m_listMonster = new List<GameObject> ();
		m_listRandMonster = new List<RandMonsterData> ();
		m_gameBattle = this.gameObject.GetComponent <GameBattle>();
		m_gameMap = this.gameObject.GetComponent <GameMap>();
		m_listMonsterCollider = new List<GameObject> ();
	}
	void Update () 
	{
		// Both checks run every frame, so nothing is parsed or created until battle data and the
		// map each report Ready.
		if(m_gameBattle.m_dataState!=GameBattle.DataState.Ready)
		{
			return;
		}
		if(m_gameMap.m_state!=GameMap.State.Ready)
		{
			return;
		}
		if(m_state==State.Init)
		{
			// These references are copied only once, because Init is left right after this block.
			m_fCellSize = m_gameMap.m_fCellSize;
			m_goWorldScene = m_gameMap.m_goWorldScene;
			m_goColliderScene = m_gameMap.m_goColliderScene;
			m_xmlMap = m_gameMap.m_xmlMap;
			m_xmlBulletRoot = m_gameMap.m_xmlBulletRoot;
			m_xmlDropRoot = m_gameMap.m_xmlDropRoot;
			//解析移动类怪物怪物地图数据信息
			parseRoomMonster (m_xmlMap);
			//解析静止类怪物地图数据信息
			parseStaticMonster (m_xmlMap);
			//怪物素材包
			m_arrAsset = getMonsterAssetBundle(m_listRandMonster);
			//下载地图素材包
			UpdateManager.getInstance().loadAssetBundle(m_arrAsset);
			// Moving to Asset keeps the parsing from running again on the next frame.
			m_state = State.Asset;
		}
		//创建怪物
		if(m_state==State.Asset&&UpdateManager.getInstance().m_updateState==UpdateManager.UpdateState.Done)
		{
			// This check also runs in the same frame as Init, so creation happens at once if
			// UpdateManager already reports Done.
			createRandMonster(m_listRandMonster);
			// Clearing keeps the entries from being spawned twice.
			m_listRandMonster.Clear();
			//掉落物品在怪物创建之后掉出来
			createMonsterDrop();
			// createMonsterDrop and createDropItem pick random monsters from m_listMonster, and
			// createBulletPool reads each monster's m_curData, so all three need createRandMonster
			// to have run first.
			createDropItem();
			createBulletPool();
			m_state = State.Ready;
			return;
		}
	}
	/// <returns>The monster asset bundle.</returns>
	/// <param name="listRandMonster">List rand monster.</param>
	protected string[] getMonsterAssetBundle(List<RandMonsterData> listRandMonster)
	{
		// For each pending entry, base_id is looked up in the global monster table and its spr_id
		// becomes a bundle name. Duplicates are dropped with Contains. Example: sprite ids 4, 4
		// and 7 give ["MonsterSpr4", "MonsterSpr7"]. An empty list gives an empty array.
		List<string> listText = new List<string> ();
		RandMonsterData randMonsterData = null;
		XmlNode xmlMonsterRoot = null ;
		int iMonsterId =0;
		int iSprId = 0;
		int iLen = 0;
		int i = 0;
		iLen = listRandMonster.Count;
		for(i=0;i<iLen;i++)
		{
			randMonsterData = listRandMonster[i];
			iMonsterId = int.Parse(randMonsterData.m_xmlMonsterNode.Attributes["base_id"].Value);
			xmlMonsterRoot = XMLManager.getInstance().getElementById("monster",iMonsterId.ToString());
			iSprId =  int.Parse(xmlMonsterRoot.Attributes ["spr_id"].Value);
			if(!listText.Contains("MonsterSpr"+iSprId))
			{
				listText.Add("MonsterSpr"+iSprId);
			}
		}
		return listText.ToArray();
	}
	/// <summary>
	/// 从配置表随机出来一只怪物. 通过权重数值
	/// </summary>
	/// <returns>The monster node.</returns>
	/// <param name="xmlMap">Xml map.</param>
	/// <param name="iClusterId">I cluster identifier.</param>
	protected XmlNode getMonsterClusterById(XmlNode xmlMap,int iClusterId)
	{
		// Finds the cluster under the map's monster element, then makes a weighted pick among its
		// children. The children must have ids "0" to count-1. Each child index is added to
		// listRand percent times, so percents 30 and 70 give 100 slots, 30 of them index 0. After
		// shuffling, a rounded random index picks one slot. If every percent is zero the array is
		// empty and the indexing throws.
		XmlNode xmlClusterRoot = XMLManager.getInstance().getElementById(xmlMap,"monster");
		XmlNode xmlClusterManager = XMLManager.getInstance ().getElementById (xmlClusterRoot,iClusterId.ToString());
		XmlNode xmlMonsterNode = null;
		List<int> listRand = new List<int> ();
		int i=0;
		int j=0;
		int iLen=xmlClusterManager.ChildNodes.Count;
		int iPercent=0;
		for (i=0; i < iLen ; i++) {
			xmlMonsterNode = XMLManager.getInstance().getElementById(xmlClusterManager,i.ToString());
			iPercent = int.Parse(xmlMonsterNode.Attributes ["percent"].Value);
			for(j=0;j<iPercent;j++)
			{
				listRand.Add(i);
			}
		}
		int listRandLen = listRand.Count;
		int[] arrI = listRand.ToArray ();
		GeneralManager.getInstance ().ArrayShuffle (new System.Random (), arrI);
		int k = Mathf.RoundToInt(UnityEngine.Random.Range(0f,listRandLen-1f));
		int iIndex= arrI[k];
		xmlMonsterNode = XMLManager.getInstance().getElementById(xmlClusterManager,iIndex.ToString());
		return xmlMonsterNode;
	}
	/// <summary>
	/// 通过怪物簇权重算出那只怪
	/// </summary>
	/// <returns>The monster cluster identifier.</returns>
	/// <param name="xmlCluster">Xml cluster.</param>
	protected int getMonsterClusterId(XmlNode xmlCluster)
	{
		// Uses the same weighted scheme as getMonsterClusterById, but it fills the slots with each
		// child's monster_id and returns the chosen id instead of a node.
		XmlNode xmlMonsterNode = null;
		List<int> listRand = new List<int> ();
		int i=0;
		int j=0;
		int iLen=xmlCluster.ChildNodes.Count;
		int iMonsterId=0;
		int iPercent=0;
		for (i=0; i < iLen ; i++) {
			xmlMonsterNode = XMLManager.getInstance().getElementById(xmlCluster,i.ToString());
			iMonsterId = int.Parse(xmlMonsterNode.Attributes ["monster_id"].Value);
			iPercent = int.Parse(xmlMonsterNode.Attributes ["percent"].Value);
			for(j=0;j<iPercent;j++)
			{
				listRand.Add(iMonsterId);
			}
		}
		int listRandLen = listRand.Count;
		int[] arrI = listRand.ToArray ();
		GeneralManager.getInstance ().ArrayShuffle (new System.Random (), arrI);
		int k = Mathf.RoundToInt(UnityEngine.Random.Range(0f,listRandLen-1f));
		iMonsterId= arrI[k];
		return iMonsterId;
	}
	/// <summary>
	/// Builds stats from the global monster entry named by base_id, scaled by the level, then lets
	/// attributes on the placement node replace them. The global entry must have state and skill
	/// children, or the loops below throw on a null node.
	/// </summary>
	protected MonsterData getMonsterDataByNode(XmlNode xmlMonsterNode)
	{
		int iMonsterId = int.Parse (xmlMonsterNode.Attributes ["base_id"].Value);
		// A missing lv means level 1, where every scaling factor below is exactly 1.
		int iMonsterLv = xmlMonsterNode.Attributes["lv"]!=null? int.Parse(xmlMonsterNode.Attributes ["lv"].Value):1;
		XmlNode xmlNodeMonster = XMLManager.getInstance().getElementById("monster",iMonsterId.ToString());
		MonsterData monsterData = new MonsterData ();
		monsterData.m_iId = iMonsterId;
		monsterData.m_iLv = iMonsterLv;
		monsterData.m_iSprId = int.Parse (xmlNodeMonster.Attributes ["spr_id"].Value);
		monsterData.m_strName = xmlNodeMonster.Attributes ["name"].Value;
		// The factor is 1 plus (lv minus 1) times the step: hp at level 3 is 100 * 1.4 = 140, and
		// atk, ats use 1.5 and def, adf use 1.2.
		monsterData.m_fHp = float.Parse(xmlNodeMonster.Attributes ["hp"].Value)*(1+monsterData.m_iLv*0.2f-0.2f);
		monsterData.m_fAtk = float.Parse(xmlNodeMonster.Attributes ["atk"].Value)*(1+monsterData.m_iLv*0.25f-0.25f);
		monsterData.m_fAts = float.Parse(xmlNodeMonster.Attributes ["ats"].Value)*(1+monsterData.m_iLv*0.25f-0.25f);
		monsterData.m_fDef = float.Parse(xmlNodeMonster.Attributes ["def"].Value)*(1+monsterData.m_iLv*0.1f-0.1f);
		monsterData.m_fAdf = float.Parse(xmlNodeMonster.Attributes ["adf"].Value)*(1+monsterData.m_iLv*0.1f-0.1f);
		monsterData.m_fSpd = float.Parse(xmlNodeMonster.Attributes ["spd"].Value);
		monsterData.m_fAtkDis = float.Parse(xmlNodeMonster.Attributes ["atk_dis"].Value);
		monsterData.m_fAtkSpd = float.Parse(xmlNodeMonster.Attributes ["atk_spd"].Value);
		monsterData.m_fFireEle = float.Parse(xmlNodeMonster.Attributes ["fire_ele"].Value);
		monsterData.m_fWaterEle = float.Parse(xmlNodeMonster.Attributes ["water_ele"].Value);
		monsterData.m_fWindEle = float.Parse(xmlNodeMonster.Attributes ["wind_ele"].Value);
		monsterData.m_fEarthEle = float.Parse(xmlNodeMonster.Attributes ["earth_ele"].Value);
		// Agility gains one point per full five levels, so level 7 adds 1 and level 4 adds 0.
		monsterData.m_fAgi = float.Parse(xmlNodeMonster.Attributes ["agi"].Value)+Mathf.FloorToInt(monsterData.m_iLv/5f);
		monsterData.m_fHit = float.Parse(xmlNodeMonster.Attributes ["hit"].Value);
		monsterData.m_fViewAngle = float.Parse(xmlNodeMonster.Attributes ["view_angle"].Value);
		monsterData.m_fViewDis = float.Parse(xmlNodeMonster.Attributes ["view_dis"].Value);
		// When push or push_dis is absent, the field keeps whatever MonsterData gives it by
		// default.
		if(xmlNodeMonster.Attributes["push"]!=null)
		{
			monsterData.m_fPush = float.Parse(xmlNodeMonster.Attributes ["push"].Value);
		}
		if(xmlNodeMonster.Attributes["push_dis"]!=null)
		{
			monsterData.m_fPushDis = float.Parse(xmlNodeMonster.Attributes ["push_dis"].Value);
		}
		// The boss flags are read only from the placement node, not the global monster table.
		if (xmlMonsterNode.Attributes ["is_boss"] != null) {
			monsterData.m_bBoss = int.Parse (xmlMonsterNode.Attributes ["is_boss"].Value)==1;
		}
		if (xmlMonsterNode.Attributes ["is_sboss"] != null) {
			monsterData.m_bSBoss = int.Parse (xmlMonsterNode.Attributes ["is_sboss"].Value)==1;
		}
		// Overrides replace the level-scaled value outright; an hp of 500 here stays 500 at any
		// level.
		if (xmlMonsterNode.Attributes ["hp"]!=null) {
			monsterData.m_fHp = float.Parse(xmlMonsterNode.Attributes ["hp"].Value);
		}
		if (xmlMonsterNode.Attributes ["atk"]!=null) {
			monsterData.m_fAtk = float.Parse(xmlMonsterNode.Attributes ["atk"].Value);
		}
		if (xmlMonsterNode.Attributes ["def"]!=null) {
			monsterData.m_fDef = float.Parse(xmlMonsterNode.Attributes ["def"].Value);
		}
		if (xmlMonsterNode.Attributes ["ats"]!=null) {
			monsterData.m_fAts = float.Parse(xmlMonsterNode.Attributes ["ats"].Value);
		}
		if (xmlMonsterNode.Attributes ["adf"]!=null) {
			monsterData.m_fAdf = float.Parse(xmlMonsterNode.Attributes ["adf"].Value);
		}
		if (xmlMonsterNode.Attributes ["spd"]!=null) {
			monsterData.m_fSpd = float.Parse(xmlMonsterNode.Attributes ["spd"].Value);
		}
		if (xmlMonsterNode.Attributes ["atk_dis"]!=null) {
			monsterData.m_fAtkDis = float.Parse(xmlMonsterNode.Attributes ["atk_dis"].Value);
		}
		if (xmlMonsterNode.Attributes ["atk_spd"]!=null) {
			monsterData.m_fAtkSpd = float.Parse(xmlMonsterNode.Attributes ["atk_spd"].Value);
		}
		if (xmlMonsterNode.Attributes ["fire_ele"]!=null) {
			monsterData.m_fFireEle = float.Parse(xmlMonsterNode.Attributes ["fire_ele"].Value);
		}
		if (xmlMonsterNode.Attributes ["water_ele"]!=null) {
			monsterData.m_fWaterEle = float.Parse(xmlMonsterNode.Attributes ["water_ele"].Value);
		}
		if (xmlMonsterNode.Attributes ["wind_ele"]!=null) {
			monsterData.m_fWindEle = float.Parse(xmlMonsterNode.Attributes ["wind_ele"].Value);
		}
		if (xmlMonsterNode.Attributes ["earth_ele"]!=null) {
			monsterData.m_fEarthEle = float.Parse(xmlMonsterNode.Attributes ["earth_ele"].Value);
		}
		if (xmlMonsterNode.Attributes ["agi"]!=null) {
			monsterData.m_fAgi = float.Parse(xmlMonsterNode.Attributes ["agi"].Value);
		}
		if (xmlMonsterNode.Attributes ["hit"]!=null) {
			monsterData.m_fHit = float.Parse(xmlMonsterNode.Attributes ["hit"].Value);
		}
		if (xmlMonsterNode.Attributes ["view_angle"]!=null) {
			monsterData.m_fViewAngle = float.Parse(xmlMonsterNode.Attributes ["view_angle"].Value);
		}
		if (xmlMonsterNode.Attributes ["view_dis"]!=null) {
			monsterData.m_fViewDis = float.Parse(xmlMonsterNode.Attributes ["view_dis"].Value);
		}
		if (xmlMonsterNode.Attributes ["push"]!=null) {
			monsterData.m_fPush = float.Parse(xmlMonsterNode.Attributes ["push"].Value);
		}
		if (xmlMonsterNode.Attributes ["push_dis"]!=null) {
			monsterData.m_fPushDis = float.Parse(xmlMonsterNode.Attributes ["push_dis"].Value);
		}
		// Max hp is taken after the overrides, so it matches the final starting hp.
		monsterData.m_fMaxHp = monsterData.m_fHp;
		XmlNode xmlState = XMLManager.getInstance().getElementById(xmlNodeMonster,"state");
		XmlNode xmlSkill = XMLManager.getInstance().getElementById(xmlNodeMonster,"skill");
		int i = 0;
		XmlNode xmlState2 = null;
		int iStateLen = xmlState.ChildNodes.Count;
		// State and skill children are looked up by ids "1" to count; skills are keyed by those
		// same numbers.
		for (i=1; i <= iStateLen; i++) {
			xmlState2 = XMLManager.getInstance().getElementById(xmlState,i.ToString());
			monsterData.m_listState.Add (xmlState2);
		}
		XmlNode xmlSkill2 = null;
		int iSkillLen = xmlSkill.ChildNodes.Count;
		for (i=1; i <= iSkillLen; i++) {
			xmlSkill2 = XMLManager.getInstance().getElementById(xmlSkill,i.ToString());
			monsterData.m_dictSkill.Add(i,xmlSkill2);
		}
		return monsterData;
	}
	/// <summary>
	/// Scans the states in each monster's m_curData. The state children have ids starting at "0",
	/// and each must carry a type attribute. Every distinct bullet id used by a CHASE_SHOOT entry
	/// is collected; the type check ignores case because of ToUpper. One pool is then built per id.
	/// </summary>
	protected void createBulletPool()
	{
		int i=0;
		int j=0;
		int k=0;
		int iMonsterLen = 0;
		int iBulletStateLen = 0;
		int iBulletNodeLen = 0;
		GameObject goMonster=null;
		WorldMonster worldMonster=null;
		MonsterData monsterData = null;
		MonsterData monsterCurData = null;
		XmlNode xmlState = null;
		XmlNode xmlStateBullet = null;
		int iBulletId = 0;
		List<int> listBullet= new List<int>();
		iMonsterLen = m_listMonster.Count;
		//计算出怪物需要的子弹id
		for (i=0; i < iMonsterLen; i++) {
			goMonster = m_listMonster[i];
			worldMonster =  goMonster.GetComponent<WorldMonster>();
			monsterData = worldMonster.m_baseMonsterData;
			monsterCurData = monsterData.m_curData;
			iBulletStateLen = monsterCurData.m_listState.Count;
			for(j=0;j<iBulletStateLen;j++)
			{
				xmlState = monsterCurData.m_listState[j];
				iBulletNodeLen = xmlState.ChildNodes.Count;
				//追击射击
				for(k=0;k<iBulletNodeLen;k++)
				{
					xmlStateBullet = XMLManager.getInstance().getElementById(xmlState,k.ToString());
					if(xmlStateBullet.Attributes["type"].Value.ToUpper().Equals("CHASE_SHOOT"))
					{
						iBulletId = int.Parse(xmlStateBullet.Attributes["bullet"].Value);
						if(!listBullet.Contains(iBulletId))
						{
							listBullet.Add(iBulletId);
						}

					}
				}

			}
		}
		int iBulletArrLen = listBullet.Count;
		for(i=0;i<iBulletArrLen;i++)
		{
			iBulletId = listBullet[i];
			// Each distinct bullet id gets a pool of 20 objects.
			initBulletPool(iBulletId,20);
		}
	}
	protected void initBulletPool(int iBulletId,int iNum)
	{
		XmlNode xmlBullet = XMLManager.getInstance().getElementById(m_xmlBulletRoot,iBulletId.ToString());
		string strTexName = xmlBullet.Attributes["tex_name"].Value;
		// The pool is keyed "MBullet" plus the bullet id. The callback captures the bullet node
		// and texture name, adds a GameSprite to the clone's m_goSpr, starts its still animation
		// and returns the clone.
		ObjectPool.getInstance().initPool("MBullet"+iBulletId,"Prefabs/World/BulletSpr",iNum,(GameObject goClone)=> {
			WorldBullet worldBullet = goClone.GetComponent<WorldBullet>();
			GameSprite gameSprite = worldBullet.m_goSpr.AddComponent<GameSprite>();
			gameSprite.m_strAction = "still";
			gameSprite.initSprite(xmlBullet,UpdateManager.getInstance().getSpriteAsset(strTexName));
			gameSprite.play();
			return goClone;
		});
	}
	protected GameObject getMonsterSpr(int iMonsterId)
	{
		// The argument passed here is a sprite id. The TextAsset is read through UpdateManager, so
		// the sprite bundle must already be loaded, which is why creation waits for Done. Only
		// element "1" of the sprite description is used.
		XmlNode xmlRoot = XMLManager.getInstance().loadAndGetElement(UpdateManager.getInstance().getAsset<TextAsset>("World/monster_spr"+iMonsterId));
		XmlNode xmlElement = XMLManager.getInstance().getElementById(xmlRoot,"1");
		string strTexName = xmlElement.Attributes ["tex_name"].Value;
		// The instance is created at the world origin; createRandMonster reparents and positions
		// it.
		GameObject monster = (GameObject)Instantiate (m_goMonsterSprPrefab, new Vector3 (0,0,0), Quaternion.identity);
		WorldMonster worldMonster = monster.GetComponent<WorldMonster>();
		GameSprite gameSprite = worldMonster.m_goSpr.GetComponent<GameSprite> ();
		gameSprite.m_strAction = "stand";
		gameSprite.initSprite (xmlElement, UpdateManager.getInstance().getSpriteAsset(strTexName));
		gameSprite.play ();
		return monster;
	}
	protected void parseStaticMonster(XmlNode xmlMap)
	{
		// The static_monster section is optional; without it no static monsters are added.
		XmlNode xmlStaticMonster = XMLManager.getInstance().getElementById(xmlMap,"static_monster");
		if(xmlStaticMonster==null)
		{
			return ;
		}
		int i=0;
		int j=0;
		int iWeight=0;
		int iRoomLen=0;
		RoomData roomData=null;
		List<RoomData> listRoomData = null;
		XmlNode xmlMonsterNode = null;
		RandMonsterData randMonsterData =null;
		int iMonsterLen = xmlStaticMonster.ChildNodes.Count;
		for(i=0;i<iMonsterLen;i++)
		{
			// Children are looked up by ids "0" to count-1. A weight with no rooms in GameMap is
			// skipped.
			xmlMonsterNode =  XMLManager.getInstance().getElementById(xmlStaticMonster,i.ToString());
			iWeight = int.Parse(xmlMonsterNode.Attributes["weight"].Value);
			if(!m_gameMap.m_dictWeightRoom.ContainsKey(iWeight))
			{
				continue;
			}
			listRoomData = m_gameMap.m_dictWeightRoom[iWeight];
			iRoomLen = listRoomData.Count;
			for(j=0;j<iRoomLen;j++)
			{
				roomData = listRoomData[j];
				randMonsterData = new RandMonsterData();
				randMonsterData.m_xmlMonsterNode = xmlMonsterNode;
				randMonsterData.m_roomData = roomData;
				// The position is the room origin plus the node's x and y, in cells, times the
				// cell size: room (10,4), offset (2,3) and cell size 32 give (384,224).
				randMonsterData.m_v2EntryPos = new Vector2((roomData.m_iRoomX +int.Parse(xmlMonsterNode.Attributes["x"].Value))*m_fCellSize,(roomData.m_iRoomY+int.Parse(xmlMonsterNode.Attributes["y"].Value))*m_fCellSize);
				m_listRandMonster.Add(randMonsterData);
			}
		}
	}
	/// <summary>
	/// 解析怪物生成在地图区域
	/// </summary>
	/// <param name="xmlMap">Xml map.</param>
	protected void parseRoomMonster(XmlNode xmlMap)
	{
		//获取怪物数量节点
		XmlNode xmlMonsterRoom = XMLManager.getInstance().getElementById(xmlMap,"room_monster");
		XmlNode xmlWeightRoom = null;
		XmlNode xmlMonsterSet  = null;
		int i=0;
		int j=0;
		int k=0;
		int iLen = 0;
		int iWeightID = 0;
		int iMonsterId = 0;
		RoomData roomData=null;
		List<RoomData> listRoomData = null;
		int[] iRangeWeightArr;
		int iRangeWeightRomLen;
		// Unlike static_monster, room_monster is required; a missing node throws here. Each
		// child's weight_range is expanded by getRangeId. Every room with a listed weight, and at
		// least one monster zone, then rolls the child's monster set.
		iLen = xmlMonsterRoom.ChildNodes.Count;
		for(i=0;i<iLen;i++)
		{
			xmlWeightRoom = XMLManager.getInstance().getElementById(xmlMonsterRoom,i.ToString());
			iRangeWeightArr = getRangeId(xmlWeightRoom.Attributes["weight_range"].Value);
			iRangeWeightRomLen = iRangeWeightArr.Length;
			xmlMonsterSet  = XMLManager.getInstance().getElementById(xmlWeightRoom,"monster");
			for(j=0;j<iRangeWeightRomLen;j++)
			{
				iWeightID = iRangeWeightArr[j];
				if(!m_gameMap.m_dictWeightRoom.ContainsKey(iWeightID))
				{
					continue;
				}
				listRoomData = m_gameMap.m_dictWeightRoom[iWeightID];
				int iMonsterRoomNum = listRoomData.Count;
				for(k=0;k<iMonsterRoomNum;k++)
				{
					roomData = listRoomData[k];
					int iChildRoomLen = roomData.m_listMonsterZone.Count;
					// Rooms without zones are skipped because createClusterMonster indexes into
					// the zone list.
					if(iChildRoomLen<=0)
					{
						continue;
					}
					randClusterShow(roomData,xmlMap,xmlMonsterSet);
				}
			}
		}
	}
	/// <summary>
	/// 随机怪物簇
	/// </summary>
	/// <param name="roomData">Room data.1级权重下的房间id logic和data</param>
	/// <param name="xmlMap">Xml map.地图的配置表xml 移动房间id怪合集</param>
	/// <param name="xmlMonster">Xml monster. xml monster</param>
	protected void randClusterShow(RoomData roomData,XmlNode xmlMap,XmlNode xmlMonster)
	{
		//怪物簇个数
		int i=0;
		// Each cluster child rolls on its own, so a room can receive several clusters or none. The
		// roll is a float from 1 to 100, and the cluster spawns when the roll is at most percent.
		// Percent 30 passes about 29 percent of the time, 100 always, and 0 never.
		int iClusterId=0;
		float fRand=0;
		XmlNode xmlClusterNode = null;
		int iClusterLen = xmlMonster.ChildNodes.Count;
		for(i=0;i<iClusterLen;i++)
		{
			fRand =UnityEngine.Random.Range(1f,100f);
			xmlClusterNode= XMLManager.getInstance().getElementById(xmlMonster,i.ToString()); 
			if(fRand>int.Parse(xmlClusterNode.Attributes ["percent"].Value))
			{
				continue;
			}
			iClusterId = int.Parse (xmlClusterNode.Attributes ["cluster_id"].Value);
			createClusterMonster(roomData,xmlMap,xmlMonster,iClusterId);
		}
	}
	/// <summary>
	/// 创建怪物簇. 根据怪物聚集的id 
	/// </summary>
	/// <param name="roomData">Room data. 怪物所在房间的位置和房间逻辑数据</param>
	/// <param name="xmlMap">Xml map. 地图的配置表xml 移动房间id怪合集</param>
	/// <param name="iClusterId">I cluster identifier.怪物聚集的id</param>
	protected void createClusterMonster(RoomData roomData,XmlNode xmlMap,XmlNode xmlMonster,int iClusterId)
	{
		//怪物簇配置节点
		XmlNode xmlMonsterNode = getMonsterClusterById(xmlMap,iClusterId);
		// The cluster is resolved under the map's monster element, where getMonsterClusterById
		// picks one variant by weight. Each child of that variant becomes one pending entry. The
		// entry is placed at a random point of a randomly chosen zone in the room.
		XmlNode xmlMosterPosNode = null;
		//获取怪物生成的点
		ZoneData zoneData = null;
		//随机出来的怪物数据
		RandMonsterData randMonster = null;
		int iZoneIndex = 0;
		int iZoneLen = roomData.m_listMonsterZone.Count ;
		int iMonsterLen= xmlMonsterNode.ChildNodes.Count;
		int i=0;
		for(i=0;i<iMonsterLen;i++)
		{
			xmlMosterPosNode = XMLManager.getInstance().getElementById(xmlMonsterNode,i.ToString());
			// With 3 zones, Range(0,2) rounded gives index 0, 1 or 2 with chances of about 25, 50
			// and 25 percent.
			iZoneIndex = Mathf.RoundToInt(UnityEngine.Random.Range(0f,iZoneLen-1f));
			zoneData = roomData.m_listMonsterZone[iZoneIndex];
			randMonster = new RandMonsterData(); 
			randMonster.m_xmlMonsterNode = xmlMosterPosNode;
			randMonster.m_roomData = roomData;
			randMonster.m_v2EntryPos = zoneData.getRandPos();
			m_listRandMonster.Add(randMonster);
		}
	}
	protected void createRandMonster(List<RandMonsterData> listRandMonster)
	{
		MonsterData monsterData = null;
		GameObject monsterSpr = null;
		GameObject monsterCollider = null;
		WorldCollider worldCollider = null;
		WorldMonster worldMonster = null;
		//头上boss特效
		GameObject goSBoss = null;
		Vector3 v2;
		RandMonsterData randMonsterData = null;
		int i=0;
		int  iLen= listRandMonster.Count;
		for(i=0;i<iLen;i++)
		{
			// For each entry this builds the data, instantiates the sprite, creates its collider
			// and links the two through WorldCollider. It also records the monster in the room and
			// in m_listMonster.
			randMonsterData = listRandMonster[i];
			monsterData = getMonsterDataByNode (randMonsterData.m_xmlMonsterNode);
			monsterSpr = getMonsterSpr (monsterData.m_iSprId);
			monsterSpr.transform.parent = m_goWorldScene.transform; 
			monsterSpr.transform.localPosition = new Vector3 (0,0,0);
			monsterSpr.transform.localScale = new Vector3 (1,1,1);
			monsterCollider = createMonsterCollider(monsterSpr,randMonsterData.m_v2EntryPos);
			m_listMonsterCollider.Add(monsterCollider);
			worldCollider = monsterSpr.AddComponent<WorldCollider>();
			worldCollider.m_goColliderSpr = monsterCollider;
			v2 = monsterCollider.transform.localPosition ;
			// The sprite takes the collider's x and y, and its z comes from y: a collider y of
			// -224 with cell size 32 gives z = -224/1024 = -0.21875, so lower sprites get a
			// different depth.
			monsterSpr.transform.localPosition = new Vector3(v2.x,v2.y,v2.y/Mathf.Pow(m_fCellSize,2));
			worldMonster = monsterSpr.GetComponent<WorldMonster> ();
			worldMonster.m_baseMonsterData = monsterData;
			// A second call builds a separate MonsterData from the same node, so changes to the
			// current data leave the base values intact.
			worldMonster.m_baseMonsterData.m_curData = getMonsterDataByNode (randMonsterData.m_xmlMonsterNode);
			worldMonster.m_goInfo.SetActive (false);
			worldMonster.m_roomData = randMonsterData.m_roomData;
			m_listMonster.Add (monsterSpr);
			//怪物boss特效创建
			if(monsterData.m_bBoss)
			{
				m_goBossSpr = monsterSpr;
				randMonsterData.m_roomData.m_goBossSpr = m_goBossSpr;
			}
			//怪物头上小boss特效创建
			if(monsterData.m_bSBoss)
			{
				goSBoss =  (GameObject)Instantiate (m_goSBossSprPrefab, new Vector3 (0,0,0), Quaternion.identity);
				goSBoss.transform.parent = worldMonster.m_goBotEffect.transform; 
				goSBoss.transform.localPosition = new Vector3 (0,0,0);
				goSBoss.transform.localScale = new Vector3 (1,1,1);
			}
			// The room's monster count grows by one per spawned monster, bosses included.
			randMonsterData.m_roomData.m_iMonsterNum++;
		}
		//怪物数量

		AccData.getInstance ().m_iMonsterNum =  iLen;
	}
	/// <summary>
	/// 创建怪物碰撞对象
	/// </summary>
	/// <returns>The monster collider.</returns>
	protected GameObject createMonsterCollider(GameObject goMonsterSpr,Vector3 v2EntryPos)
	{
		// The collider object goes into the WorldMonster layer under the collider scene at the
		// entry position with y negated. Its circle radius is half a cell minus 2, so 14 for a
		// cell of 32. The body has no drag, no gravity and no rotation. WorldColliderHit points
		// back to the sprite.
		GameObject monsterCollider = new GameObject ("MonsterCollider");
		monsterCollider.layer = LayerMask.NameToLayer ("WorldMonster");
		monsterCollider.transform.parent = m_goColliderScene.transform; 
		monsterCollider.transform.localPosition = new Vector3(v2EntryPos.x,-v2EntryPos.y,0);
		monsterCollider.transform.localScale = new Vector3 (1,1,1);
		CircleCollider2D circleCollider = monsterCollider.AddComponent<CircleCollider2D>();
		circleCollider.center = new Vector2 (0,0);
		circleCollider.radius = m_fCellSize/2-2;
		Rigidbody2D rigidBody=monsterCollider.AddComponent<Rigidbody2D>();
		rigidBody.drag = 0;
		rigidBody.angularDrag = 0;
		rigidBody.fixedAngle = true;
		rigidBody.gravityScale = 0;
		WorldColliderHit worldColliderHit = monsterCollider.AddComponent<WorldColliderHit>();
		worldColliderHit.m_goParent = goMonsterSpr;
		worldColliderHit.m_collType = WorldColliderHit.ColliderType.Monster;
		return monsterCollider;
	}
	protected void createMonsterDrop()
	{
		int i=0;
		int iDropLen=0;
		int  r=0;
		int iMonsterLen = m_listMonster.Count;
		// With no monsters, there is nothing to attach items to, so the method returns.
		if(iMonsterLen<=0)
		{
			return ;
		}
		JSONArray jsonArr  = AccData.getInstance().m_jArrBattleItem;
		iDropLen = jsonArr.Count;
		JSONObject dropItem = null;
		GameObject goMonster = null;
		WorldMonster worldMonster = null;
		for(i=0;i<iDropLen;i++)
		{
			dropItem = jsonArr.optJSONObject(i);
			// The integer Range excludes its upper bound, so r is always a valid index.
			r= UnityEngine.Random.Range(0,iMonsterLen);
			goMonster = m_listMonster[r];
			worldMonster= goMonster.GetComponent<WorldMonster>();
			// A monster holds at most one such item; if the random pick already has one, the item
			// at this index is passed over and no other monster is tried.
			if(worldMonster.m_jDropItem!=null)
			{
				continue;
			}
			worldMonster.m_jDropItem = dropItem;
			// The drop id stored is the item's index in the account's battle item array.
			worldMonster.m_iDropId = i;
		}
	}
	protected void createDropItem()
	{
		int j=0;
		int x=0;
		int r =0;
		int iMonsterLen = m_listMonster.Count;
		if(iMonsterLen<=0)
		{
			return ;
		}
		//添加掉落的钱
		WorldMonster worldMonster = null;
		GameObject goDrop = null;
		GameObject goMonster = null;
		// The integer money amount is read into a float so the division below is not integer
		// division.
		float fMoney =AccData.getInstance ().m_iDropMoney;
		if(fMoney>0)
		{

			//添加掉落的钱
			int iMonsterNum = Mathf.RoundToInt(UnityEngine.Random.Range(iMonsterLen/2f,iMonsterLen));
			iMonsterNum = Mathf.Max(1,iMonsterNum);
			int iMoney = Mathf.FloorToInt(fMoney/iMonsterNum);
			for(j=0;j<iMonsterNum;j++)
			{
				r =UnityEngine.Random.Range(0,iMonsterLen);
				goMonster = m_listMonster[r];
				worldMonster = goMonster.GetComponent<WorldMonster>();
				if(worldMonster.m_listDropItem==null)
				{
					worldMonster.m_listDropItem = new List<GameObject>();
				}
				goDrop = getDropMoneySpr(iMoney);
				worldMonster.m_listDropItem.Add(goDrop);
			}
		}
		//创建掉落的物品
		XmlNode xmlDropItem = XMLManager.getInstance().getElementById (m_xmlMap,"drop");
		if(xmlDropItem!=null)
		{
			XmlNode xmlDrop = null;
			// Item and percent lists are parallel and read in the same order, so the percent list
			// must be at least as long as the item list.
			int  iDropNum = int.Parse(xmlDropItem.Attributes["num"].Value);
			int[] iRangeDropIdArr= getRangeId(xmlDropItem.Attributes["item"].Value);
			int[]iRangeDropIdPercentArr = getRangeId(xmlDropItem.Attributes["percent"].Value);
			int iRandPercent=0;
			int iPercentSum=0;
			int iDropId=0;
			WorldDropItem worldDropItem = null;
			int iRangeDropItemLen = iRangeDropIdArr.Length;
			for(j=0;j<iDropNum;j++)
			{
				// The roll is an integer from 1 to 100 checked against running sums. With items
				// "5,7" and percents "30,50", a roll of 1 to 29 gives 5, 30 to 79 gives 7, and 80
				// to 100 drops nothing.
				iRandPercent =Mathf.RoundToInt(UnityEngine.Random.Range(1f,100f));
				r =UnityEngine.Random.Range(0,iMonsterLen);
				goMonster = m_listMonster[r];
				worldMonster = goMonster.GetComponent<WorldMonster>();
				if(worldMonster.m_listDropItem==null)
				{
					// The chosen monster's list is created even when the roll yields no item.
					worldMonster.m_listDropItem = new List<GameObject>();
				}
				iPercentSum = 0;
				for(x=0;x<iRangeDropItemLen;x++)
				{
					iPercentSum += iRangeDropIdPercentArr[x];
					//从最小一项开始
					if(iRandPercent<iPercentSum)
					{
						iDropId  = iRangeDropIdArr[x];
						goDrop = getDropItemSpr (iDropId);
						xmlDrop = XMLManager.getInstance().getElementById("drop",iDropId.ToString());
						worldDropItem = goDrop.GetComponent <WorldDropItem>();
						worldDropItem.m_iDropId = iDropId;
						worldDropItem.m_xmlDrop =  xmlDrop;
						worldDropItem.m_itemType = WorldDropItem.ItemType.Item;
						worldMonster.m_listDropItem.Add(goDrop);
						break;
					}
				}

			}
		}
	}
	protected GameObject getDropMoneySpr(int iMoney)
	{
		// The pile starts at local (5000,5000,5000) rather than at any monster, and carries its
		// amount in WorldDropItem.
		GameObject dropItem = (GameObject)Instantiate (m_goDropMoneySprPrefab, new Vector3 (0,0,0), Quaternion.identity);
		dropItem.transform.parent =m_goWorldScene.transform; 
		dropItem .transform.localPosition =new Vector3 (5000,5000,5000);
		dropItem.transform.localScale = new Vector3 (1,1,1);
		WorldDropItem worldDropItem = dropItem.GetComponent<WorldDropItem> ();
		worldDropItem.m_itemType = WorldDropItem.ItemType.Money;
		worldDropItem.m_iMoney = iMoney;
		return dropItem;
	}

	protected GameObject getDropItemSpr(int iItemId)
	{
		// The texture name comes from the drop entry with this id; the sprite is set to its still
		// animation.
		XmlNode xmlDrop = XMLManager.getInstance().getElementById(m_xmlDropRoot,iItemId.ToString());
		string strTexName = xmlDrop.Attributes["tex_name"].Value;
		GameObject dropItem = (GameObject)Instantiate (m_goDropItemSprPrefab, new Vector3 (0,0,0), Quaternion.identity);
		dropItem.transform.parent =m_goWorldScene.transform; 
		dropItem .transform.localPosition =new Vector3 (5000,5000,5000);
		dropItem.transform.localScale = new Vector3 (1,1,1);
		WorldDropItem worldDropItem = dropItem.GetComponent<WorldDropItem> ();
		GameSprite gameSprite = worldDropItem.m_goSpr.GetComponent<GameSprite> ();
		gameSprite.m_strAction = "still";
		gameSprite.initSprite (xmlDrop, UpdateManager.getInstance().getSpriteAsset(strTexName));
		gameSprite.play ();
		return dropItem;
	}
	/// <summary>
	/// 解析id，id可能是一个范围。可能是一个躺着id的list
	/// </summary>
	/// <returns>The range identifier.</returns>
	/// <param name="strRoomToken">String room token.</param>
	protected int[] getRangeId(string strRoomToken) 
	{
		// Splits on commas; each token is either one integer or an inclusive range "a-b". Example:
		// "1-3,7" gives [1,2,3,7]. A range whose start exceeds its end adds nothing, and
		// duplicates are kept. Negative numbers cannot be written because '-' always splits. An
		// empty token throws FormatException.
		List<int> listRoom = new List<int>();
		string[] tokens = strRoomToken.Split(',');
		int i=0;
		int j=0;
		int iStart=0;
		int iEnd=0;
		string[] children = null;
		int iRoomIdLen = tokens.Length ;
		for (i=0; i <iRoomIdLen ; i++) {
			children = tokens[i].Split('-');
			if(children.Length>1)
			{
				iStart = int.Parse(children[0]);
				iEnd = int.Parse(children[1]);
				for(j=iStart;j<=iEnd;j++)
				{
					listRoom.Add(j);
				}
			}else
			{
				listRoom.Add(int.Parse(children[0]));
			}
		}
		return listRoom.ToArray();
	}
}
