/*
 * Buff icon component that holds a reference to its remaining text object.
 */
using UnityEngine;

public class WorldBuffIcon : MonoBehaviour {
	public GameObject m_goRemainText;
}
