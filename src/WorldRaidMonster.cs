/*
 * Component storing a raid monster's key, hit points, damage array, buff list and monster data
 * list; it has no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldRaidMonster : MonoBehaviour {
	public int m_iRaidKey = 0;

	public float m_fHp = 0f;

	public JSONArray m_jArrDamage = new JSONArray (); // for ui test
	
	public List<RaidBuffData> m_listRaidBuffData = new List<RaidBuffData> ();

	public List<RaidMonsterData> m_listRaidMonsterData = new List<RaidMonsterData> ();
}
