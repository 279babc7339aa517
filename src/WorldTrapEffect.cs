/*
 * Only holds a sprite object and a direction object, without behavior.
 */
using UnityEngine;

public class WorldTrapEffect : MonoBehaviour {

	public GameObject m_goSpr;
	public GameObject m_goDirect;

}
