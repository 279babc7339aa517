/*
 * Culls raid map content to what lies near the players. Once the game, player and monster map
 * components on this object all report Ready, doProcess copies their room, player and view
 * references. After that, each call rebuilds the current room, monster and trap lists and writes
 * them back into those components.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidMapView : MonoBehaviour {
	public enum State
	{
		Init	= 1,
		Ready	= 2,
	}
	
	private RaidMonsterMap m_monsterMap;
	private RaidGameMap m_gameMap;
	private RaidPlayerMap m_playerMap;
	
	public State m_state			= State.Init;
	/// <summary>
	/// Rooms use a square reaching this far on each side of the player sprite; traps and monsters
	/// use half of it as a radius, so 3000 gives 1500.
	/// </summary>
	private int m_iCullSize = 3000;
	
	// update
	// because used in between the update.
	private List<RoomData> m_listRoom;
	private GameObject m_goView;
	private GameObject m_goPlayerSpr;
	private List<GameObject> m_listPlayer;
	
	// Use this for initialization
	private void Start () 
	{
		m_gameMap		= (gameObject.GetComponent(typeof(RaidGameMap)) as RaidGameMap);
		m_playerMap		= (gameObject.GetComponent(typeof(RaidPlayerMap)) as RaidPlayerMap);
		m_monsterMap	= (gameObject.GetComponent(typeof(RaidMonsterMap)) as RaidMonsterMap);
	}
	
	// Update is called once per frame
	private void Update () 
	{
	}
	
	public void doProcess()
	{
		if (m_gameMap.m_state != RaidGameMap.State.Ready)
			return;
		
		if (m_playerMap.m_state != RaidPlayerMap.State.Ready)
			return;
		
		if (m_monsterMap.m_state != RaidMonsterMap.State.Ready)
			return;
		
		// References are fetched once, so later replacement of these lists by the other components
		// is not seen here.
		if (m_state == State.Init) {
			m_listRoom = m_gameMap.m_listRoom;
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_listPlayer = m_playerMap.m_listRaidPlayer;
			m_goView = m_playerMap.m_goView;
			
			m_state = State.Ready;
		}
		
		if (m_state == State.Ready) {
			sliceAndDrawRoomInView();
			
			sliceMonsterInView();

			sliceTrapInView();
			// view에 들어오는 trap object을 view draw list에 추가한다.
			
			return;
		}
	}

	protected void sliceAndDrawRoomInView()
	{
		List<RoomData> aListCurBlock = new List<RoomData>();
		RoomData roomData = null;
				
		Vector3 vCharPosWorld	= m_goPlayerSpr.transform.position; // must be world pos
		// Room bounds are compared in the view's local space, with y negated.
		Vector3 vCharPos		= m_goView.transform.InverseTransformPoint(vCharPosWorld);// local given local pos this.
		// For a player at local (100, 200), the rect starts at (-2900, -3200) and spans 6000 by
		// 6000.
		Rect rcRect				= new Rect(vCharPos.x - m_iCullSize, -vCharPos.y - m_iCullSize, m_iCullSize*2, m_iCullSize*2);

		int i = 0;
		int iCount = m_listRoom.Count;
		for (i = 0; i < iCount ; i++) {
			roomData = m_listRoom[i];
			// for local socket system modify reverse y
			if (roomData.m_rcWorldBounds.Overlaps(rcRect)) {
				aListCurBlock.Add(roomData);
			}
		}
		
		m_gameMap.m_listCurRoom = aListCurBlock;
	}
	
	protected void sliceTrapInView()
	{
		List<GameObject> aListCurTrap = new List<GameObject>();
		
		Vector3 vDir;
		List<GameObject> vListTrap	= m_gameMap.m_listTrap;
		
		Vector3 vCharPos		= m_goPlayerSpr.transform.localPosition;
		// Zeroing z leaves only planar distance.
		vCharPos.z				= 0;
		
		Vector3 vEnemyPos;
		float fDist				= 0;
		int i					= 0;
		GameObject goTrap		= null;
		for (i = 0; i < vListTrap.Count; i++) {
			goTrap = vListTrap[i];
			vEnemyPos = goTrap.transform.localPosition; // must be local
			vEnemyPos.z = 0;
			vDir = VectorMath.getInstance().minus(vEnemyPos, vCharPos);
			fDist = VectorMath.getInstance().magnitude(vDir);
			// Dividing by 2f avoids integer division.
			if (fDist <= m_iCullSize/2f) {
				aListCurTrap.Add(goTrap);
			}
		}
		
		m_gameMap.m_listCurTrap = aListCurTrap;
	}

	/// <summary>
	/// Returns true at the first player within half the cull size; an empty player list gives
	/// false. Unlike traps, z is not zeroed here.
	/// </summary>
	protected bool isInMonsterView(Vector3 vMonsterPos)
	{
		Vector3				vDir;
		Vector3 			vPlayerPos;
		float				fDist			= 0;
		
		int i				= 0;
		int iMaxCount		= m_listPlayer.Count;
		GameObject goPlayer	= null;
		for (i = 0; i < iMaxCount; i++) {
			goPlayer		= m_listPlayer[i];
			
			// use localPosition for object of GameScene root Child Layer.
			// because use the transform.position in shot, aEnemy don't move to near goChar in daemon call.
			vPlayerPos		= goPlayer.transform.localPosition;
			
			vDir			= VectorMath.getInstance().minus(vMonsterPos, vPlayerPos);
			fDist			= VectorMath.getInstance().magnitude(vDir);
			
			if (fDist <= m_iCullSize/2f) {
				// monster exist to next of  nearby
				return true;
			}
		}
		
		return false;
	}
	
	protected void sliceMonsterInView()
	{
		List<GameObject> aListCurMonster = new List<GameObject>();
		List<GameObject> aListMonster = m_monsterMap.m_listMonster;
		
		int i = 0;
		Vector3 vPos;
		WorldMonster	monster;
		GameObject goMonster = null;
		for (i = 0; i < aListMonster.Count; i++)
		{
			goMonster = aListMonster[i];
			// Null, inactive and dead monsters are removed from the monster map's own list.
			// Stepping i back keeps the element shifted into this slot from being skipped.
			if (null == goMonster || !goMonster.activeInHierarchy) {
				aListMonster.Remove(goMonster); // 자기자신이  remove되었다.
				i--;
				continue;
			}
		
			monster = goMonster.GetComponent<WorldMonster>();
			if (monster.m_bDead) {
				aListMonster.Remove(goMonster); // 자기자신이  remove되었다.
				i--;
				continue;
			}
			vPos = goMonster.transform.localPosition; // must be local.
			
				
			if (isInMonsterView(vPos)) {
				aListCurMonster.Add(goMonster);
			}
		}
		
		m_monsterMap.m_listCurMonster = aListCurMonster;
	}
}
