/*
 * Pairs a monster's XML node with its entry position and owning room.
 */
using UnityEngine;
using System.Xml;

public class RandMonsterData
{
	public UnityEngine.Vector2 m_v2EntryPos = new UnityEngine.Vector2(0, 0);
	public XmlNode m_xmlMonsterNode;
	public RoomData m_roomData;
}
