/*
 * Pairs a choice button's text object with its XML node.
 */
using UnityEngine;
using System.Xml;

public class SelectBtn : MonoBehaviour
{
    public GameObject m_goSelectText;
    public XmlNode m_xmlSelectNode;
}
