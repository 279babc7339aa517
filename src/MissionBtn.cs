/*
 * Component that only stores a reference to a parent object.
 */
using UnityEngine;

public class MissionBtn : MonoBehaviour {
	public GameObject m_goParent;
}
