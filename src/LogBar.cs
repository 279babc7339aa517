/*
 * Holds the object whose TextMesh shows one log line.
 */
using UnityEngine;

public class LogBar : MonoBehaviour
{
    public GameObject m_goMsgText;
}
