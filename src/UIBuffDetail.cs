/*
 * Shows a buff's icon and line-broken description, plus an animated drop item sprite when
 * m_iDropId is non-zero, and closes after five seconds or on any tap. Closing runs the registered
 * callback once and destroys the popup.
 */
using System.Xml;
using System.Xml.XPath;
using UnityEngine;

public class UIBuffDetail : MonoBehaviour
{
	public GameObject m_goItemSpr;
	public GameObject m_goBuffSpr;
	public GameObject m_goDesText;
	
	/// <summary>
	/// 0 means no drop item; any other value must match an element id in the World/drop XML.
	/// </summary>
	public int m_iDropId;
	public BuffData m_buffData;

	public delegate void doBuffDetailCallback(GameObject gameObject);

	private doBuffDetailCallback m_callback;

	private float m_fElapseTime;

	void Start()
	{
		if (this.m_iDropId != 0)
		{
			this.m_goItemSpr.SetActive(true);
			
			XmlNode xmlDrop = XMLManager.getInstance().loadAndGetElement(UpdateManager.getInstance().getAsset<TextAsset>("World/drop"));
			
			XmlNode xmlDropItem = XMLManager.getInstance().getElementById(xmlDrop, this.m_iDropId.ToString());
			string strTexName = xmlDropItem.Attributes["tex_name"].Value;
			
			GameSprite gameSpr = this.m_goItemSpr.AddComponent<GameSprite>();
			gameSpr.m_strAction = "still";
			gameSpr.initSprite(xmlDropItem, UpdateManager.getInstance().getSpriteAsset(strTexName));
			gameSpr.play();
		}
		else
		{
			this.m_goItemSpr.SetActive(false);
		}
		// m_buffData must be set before Start; its sprite id selects the BuffIcon sprite asset,
		// and the first sprite in it is used.
		this.m_goBuffSpr.GetComponentInChildren<SpriteRenderer>().sprite = UpdateManager.getInstance().getSpriteAsset("BuffIcon/buff_spr" + this.m_buffData.m_iSprId)[0];
		this.m_goDesText.GetComponent<TextMesh>().text = GeneralManager.getInstance().breakLine(this.m_buffData.m_strDes, 10);

		this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}

	public void addCallback(doBuffDetailCallback callback)
	{
		this.m_callback += callback;
	}

	void Update()
	{
		this.m_fElapseTime += Time.deltaTime;
		if (this.m_fElapseTime >= 5f)
		{
			this.endBuffDetail();
		}
	}

	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		this.endBuffDetail();
	}

	protected void endBuffDetail()
	{
		if (this.m_callback != null)
		{
			this.m_callback(this.gameObject);
			// Cleared after the call because Destroy takes effect only at the end of the frame, so
			// a tap and the timeout in the same frame would otherwise run the callback twice.
			this.m_callback = null;
		}
		GameObject.Destroy(this.gameObject);
	}
}
