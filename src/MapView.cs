/*
 * Culls rooms, monsters and traps to those near the player sprite on each doProcess call, and
 * writes the results back into the map components. It waits until the GameMap, PlayerMap and
 * MonsterMap components on the same object all report Ready. It then copies their room list and
 * player objects once and switches to Ready. After that, every call rebuilds the current room,
 * monster and trap lists: rooms by rectangle overlap, monsters and traps by planar distance.
 */
using UnityEngine;
using System.Collections.Generic;


public class MapView : MonoBehaviour {

	MonsterMap m_monsterMap;
	GameMap m_gameMap;
	PlayerMap m_playerMap;

	// background Room
	List<RoomData> m_listRoom;

	//Player actor Graphic...
	GameObject m_goView;
	GameObject m_goPlayerSpr;

	public enum State
	{
		Init = 1,
		Ready
	}
	public State m_state = State.Init;

	/// <summary>
	/// Half-width of the room culling square; monsters and traps use half of it, 1500 units, as a
	/// radius.
	/// </summary>
	protected int m_iCullSize = 3000;

	// Use this for initialization
	void Start () {
		m_gameMap = this.gameObject.GetComponent<GameMap>();
		m_playerMap = this.gameObject.GetComponent<PlayerMap>();
		m_monsterMap = this.gameObject.GetComponent<MonsterMap>();
	}
	
	// Update is called once per frame
	void Update () {}

	public void doProcess()
	{
		if(m_gameMap.m_state != GameMap.State.Ready) return;
		if(m_playerMap.m_state != PlayerMap.State.Ready) return;
		if(m_monsterMap.m_state != MonsterMap.State.Ready) return;

		if(m_state == State.Init)
		{
			m_listRoom = m_gameMap.m_listRoom;
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_goView = m_playerMap.m_goView;

			m_state = State.Ready;
		}

		if(m_state == State.Ready)
		{
			sliceAndDrawRoomInView();
			sliceMonsterInView();
			sliceTrapInView();
		}
	}

	protected void sliceAndDrawRoomInView()
	{
		List<RoomData> listSlice = new List<RoomData>();
		Vector3 tPos = m_goPlayerSpr.GetComponent<Transform>().position;
		// The player position is moved into the view's local space and y is negated for the rect,
		// so a player at local (100, -200) gives a 6000-wide square starting at (-2900, -2800).
		Vector3 tLocalPos = m_goView.GetComponent<Transform>().InverseTransformPoint(tPos);
		// View layer direct culling
		Rect rcView = new Rect(tLocalPos.x - m_iCullSize, -tLocalPos.y - m_iCullSize
							   , m_iCullSize*2, m_iCullSize*2);
		RoomData curData = null;
		int i, cnt;
		cnt = m_listRoom.Count;
		for(i=0; i<cnt; ++i)
		{
			curData = m_listRoom[i];
			if(curData.m_rcWorldBounds.Overlaps(rcView))
			{
				listSlice.Add(curData);
			}
		}
		// The list is replaced rather than edited, so each call keeps only rooms overlapping the
		// current square.
		m_gameMap.m_listCurRoom = listSlice;
	}

	protected void sliceTrapInView()
	{
		List<GameObject> listSliced = new List<GameObject>();
		List<GameObject> tempList = m_gameMap.m_listTrap;
		int i = 0;

		Vector3 tElfPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		// Z is zeroed on both points so distance is measured in the XY plane only.
		tElfPos.z = 0;
		Vector3 tTargetPos, tDiff;
		float tResult = 0;
		GameObject curObj = null;
		for(i=0; i<tempList.Count; i++)
		{
			curObj = tempList[i];
			tTargetPos = curObj.GetComponent<Transform>().localPosition;
			tTargetPos.z = 0;

			tDiff = VectorMath.getInstance().minus(tTargetPos,tElfPos);
			tResult = VectorMath.getInstance().magnitude(tDiff);

			if(tResult <= m_iCullSize/2f)
			{	
				listSliced.Add(curObj);
			}
		}
		m_gameMap.m_listCurTrap = listSliced;
	}

	protected void sliceMonsterInView()
	{
		List<GameObject> listSliced = new List<GameObject>();
		Vector3 tElfPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		// Local position
		List<GameObject> tMonsterCollider = m_monsterMap.m_listMonsterCollider;
		List<GameObject> tMonster = m_monsterMap.m_listMonster;
		int i = 0;

		Vector3 tTargetPos, tDiff;
		GameObject curObj = null;
		WorldMonster curMonsterMgr = null;
		GameObject tColliderObj = null;
		WorldColliderHit colliderMgr = null;
		for(i=0; i<tMonsterCollider.Count; i++)
		{
			tColliderObj = tMonsterCollider[i];
			colliderMgr = tColliderObj.GetComponent<WorldColliderHit>();
			curObj = colliderMgr.m_goParent;
			// Colliders whose parent is gone or dead are removed from both lists and destroyed; i
			// steps back because Remove shifts later entries down one slot.
			if(curObj == null)
			{
				tMonster.Remove(curObj);
				tMonsterCollider.Remove(tColliderObj);
				Destroy(tColliderObj);
				i--;
				continue;
			}

			curMonsterMgr = curObj.GetComponent<WorldMonster>();
			if(curMonsterMgr.m_bDead)
			{
				tMonster.Remove(curObj);
				tMonsterCollider.Remove(tColliderObj);
				Destroy(tColliderObj);
				i--;
				continue;
			}

			tTargetPos = tColliderObj.GetComponent<Transform>().localPosition;
			// Z is dropped from the difference, matching the trap check.
			tDiff = new Vector3(tTargetPos.x - tElfPos.x, tTargetPos.y - tElfPos.y, 0);

			if(tDiff.magnitude <= m_iCullSize/2f)
			{	
				listSliced.Add(curObj);
			}
		}

		m_monsterMap.m_listCurMonster = listSliced;
	}
}
