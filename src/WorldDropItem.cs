/*
 * Component state for a dropped item or money pickup: its drop id, XML node, sprite, money amount,
 * drop phase and kind.
 */
using UnityEngine;
using System.Xml;

public class WorldDropItem : MonoBehaviour
{
	public enum DropState
	{
		None = 0,
		Drop,
		Chase,
	}
	
	public enum ItemType
	{
		Item = 0,
		Money,
	}
	
	public int m_iDropId;
	public XmlNode m_xmlDrop;
	public GameObject m_goSpr;
	public int m_iMoney;
	public DropState m_dropState;
	public ItemType m_itemType;
}
