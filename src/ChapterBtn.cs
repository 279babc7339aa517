/*
 * Component holding a chapter's id, display name and open flag; it has no behaviour of its own.
 */
using System.Xml.XPath;
using UnityEngine;

public class ChapterBtn : MonoBehaviour
{
	public int m_iChapterId;
	public string m_strName;
	public bool m_bOpen;
}
