/*
 * Unity component that stores one integer id on its game object.
 */
using UnityEngine;

public class UIBattleCharBtn : MonoBehaviour {
	public int m_iCharId;
}
