/*
 * Lazily created singleton that caches the root elements of parsed XML documents by name, from
 * Resources/Values/<name> or from a given TextAsset. Lookups scan the direct children of a cached
 * or given node for an exact attribute match.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class XMLManager {
	protected static XMLManager s_oInstance = null;
	
	public static XMLManager getInstance() {
		if (s_oInstance == null) {
			s_oInstance = new XMLManager();
		}
		
		return s_oInstance;
	}

	protected Dictionary<string, XmlNode> m_dictXML;

	public XMLManager() : base(){
		// Setting the static here means any newly constructed instance replaces the shared one.
		s_oInstance = this;
		
		m_dictXML = new Dictionary<string, XmlNode>();
	}

	public void unloadXml(string strName) {
		if(m_dictXML.ContainsKey(strName)) {
			m_dictXML.Remove(strName);
		}
	}

	/// <summary>
	/// Parses even when the name is already cached; the earlier entry is kept, so the first load
	/// wins.
	/// </summary>
	public void loadXml(string strName, TextAsset xmlAsset) {
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(xmlAsset.text);
		
		if(!m_dictXML.ContainsKey(strName)) {
			m_dictXML.Add(strName, xmlDoc.DocumentElement);
		}
	}

	public void loadXml(string strName) {
		if(!m_dictXML.ContainsKey(strName)) {
			m_dictXML.Add(strName, loadAndGetElement(strName));
		}
	}

	public XmlNode loadAndGetElement(string strName) {
		TextAsset xmlAsset = Resources.Load<TextAsset>("Values/" + strName);
		return loadAndGetElement(xmlAsset);
	}

	public XmlNode loadAndGetElement(TextAsset xmlAsset) {
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(xmlAsset.text);
		return xmlDoc.DocumentElement;
	}

	public XmlNode getElement(string strName) {
		// Throws KeyNotFoundException if the name was never loaded.
		return m_dictXML[strName];
	}
	
	public XmlNode getElementById(string strName, string strId) {
		return getElementById(m_dictXML[strName], strId);
	}

	public XmlNode getElementById(XmlNode xmlNode, string strId) {
		return getElementByAttr(xmlNode, "id", strId);
	}

	public XmlNode getElementByAttr(string strName, string strAttr, string strId) {
		return getElementByAttr(m_dictXML[strName], strAttr, strId);
	}

	/// <summary>
	/// Searches only direct children and returns the first match, or null if none match; the
	/// comparison is exact and case-sensitive.
	/// </summary>
	public XmlNode getElementByAttr(XmlNode xmlNode, string strAttr, string strId) {
		foreach(XmlNode node in xmlNode.ChildNodes) {
			// Attributes is null for non-element nodes such as text or comments, so those are
			// skipped.
			if(node.Attributes == null) {
				continue;
			}

			if(node.Attributes[strAttr].Value.Equals(strId)) {
				return node;
			}
		}

		return null;
	}
}
