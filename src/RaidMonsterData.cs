/*
 * Holds a raid monster's key, hit points, damage entries and buffs.
 */
using System.Collections.Generic;

public class RaidMonsterData
{
	public int m_iMonsterKey;
	public float m_fHp;
	public JSONArray m_jArrDamage;
	
	public List<RaidBuffData> m_listBuffData;
}
