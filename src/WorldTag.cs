/*
 * Component holding references to an arrow sprite object and a background sprite object.
 */
using System.Xml.XPath;
using UnityEngine;

public class WorldTag : MonoBehaviour
{
	public GameObject m_goArrowSpr;
	public GameObject m_goBGSpr;
}
