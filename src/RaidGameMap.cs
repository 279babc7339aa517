/// <summary>
/// Map of a co-op raid battle, on the raid battle prefab: GameMap's building, from the raid map
/// ("World/raid_map" + AccData.m_iMapId, bundle "RaidMap" + id + "Asset").
/// Every client of the team builds the same layout: rooms, zones and traps come in the order the
/// map lists them and nothing is random, since RaidMonsterMap numbers the monsters (m_iRaidKey)
/// in the order of m_dictWeightRoom and the relay matches them by that number.
/// The handlers and map views on the same object wait for m_state == Ready, then copy what they
/// need from here.
/// </summary>
public class RaidGameMap : GameMap
{
	public RaidGameMap()
	{
		m_strMapXml = "World/raid_map";
		m_strMapAsset = "RaidMap";
	}
}
