/*
 * Holds a section button's chapter, section number and open state.
 */
using UnityEngine;

public class SectionBtn : MonoBehaviour
{
    public int m_iChapterId;
    public int m_iSectionId;
    public bool m_bOpen;

}
