/*
 * Exposes one GameObject reference, m_goBar, which can be assigned in the Unity inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterInfo : MonoBehaviour
{
    public GameObject m_goBar;
}
