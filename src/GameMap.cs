using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Map of a dungeon battle, on the battle prefab.
/// The handlers and map views on the same object wait for m_state == Ready, then copy what they
/// need from here.
/// </summary>
public class GameMap : MonoBehaviour
{
	public enum State
	{
		Init,
		Ready
	}

	public State m_state = State.Init;

	public float m_fCellSize;

	public GameObject m_goWorldScene;
	public GameObject m_goColliderScene;
	public GameObject m_goEffectScene;
	public GameObject m_goFloorScene;
	// Set by UIMain when the battle page is created.
	public GameObject m_goWorldCamera;
	public GameObject m_goExitSpr;

	public XmlNode m_xmlMap;
	public XmlNode m_xmlBulletRoot;
	public XmlNode m_xmlDropRoot;
	public XmlNode m_xmlCharRoot;
	public XmlNode m_xmlBuffRoot;
	public XmlNode m_xmlDoorRoot;
	public XmlNode m_xmlEffectRoot;
	public XmlNode m_xmlTrapRoot;

	public List<RoomData> m_listRoom;
	// Rooms and traps near the player, refreshed by the map view.
	public List<RoomData> m_listCurRoom;
	public List<RoomData> m_listVisitedRoom;
	public List<GameObject> m_listTrap;
	public List<GameObject> m_listCurTrap;
	// Rooms by monster weight.
	public Dictionary<int, List<RoomData>> m_dictWeightRoom;

	public RoomData m_firstRoomData;
	public RoomData m_lastRoomData;

	// Story shown before and after the stage; 0 = none.
	public int m_iStartStoryId;
	public int m_iEndStoryId;

	// Asset bundles of this map, unloaded by GameMain.clearBattle.
	public string[] m_arrAsset;
}
