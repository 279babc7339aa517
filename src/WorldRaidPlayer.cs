/*
 * Component storing a raid player's name text object, key, damage array, and lists of attack, buff
 * and player data; it defines no methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldRaidPlayer : MonoBehaviour {
	public GameObject m_goNameText;
	
	public int m_iRaidKey = 0;
	
	public JSONArray m_jArrDamage = new JSONArray (); // for ui test
	
	public List<RaidAttackData> m_listAttackData = new List<RaidAttackData> ();
	
	public List<RaidBuffData> m_listRaidBuffData = new List<RaidBuffData> ();

	public List<RaidPlayerData> m_listRaidPlayerData = new List<RaidPlayerData> ();

}
