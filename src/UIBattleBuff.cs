/*
 * Runs a five-slot support-buff draw screen backed by server requests. Start hides every slot's
 * markers, asks Draw.getBuffData for the buff ids that fill the slot icons and descriptions, and
 * then issues one Draw.getBuffItem draw. Each successful draw updates money and points in AccData,
 * marks the next slot as obtained and appends a SupportData built from the support XML to
 * AccData's support list. Slots are claimed strictly in order through m_iItemNum, and the enter
 * button fires the end callback and destroys the screen.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using UnityEngine;

/// <summary>
/// Per-slot component holding the buff id filled in from the server and the child objects toggled
/// as the slot is revealed and claimed.
/// </summary>
public class BattleBuffItem : MonoBehaviour
{
	public int m_iBuffId;
	public GameObject m_goBuffSpr;
	public GameObject m_goItemBtn;
	public GameObject m_goGetBtn;
	public GameObject m_goCost;
	public GameObject m_goDesText;
	public GameObject m_goGetIcon;
}

/// <summary>
/// Support buff handed to AccData; m_fTime is filled only for BATTLE_TIME entries and m_xmlEffect
/// only for P_STATUS entries.
/// </summary>
public class SupportData
{
	public int m_iBuffId;
	public string m_strType;
	public float m_fTime;
	public XmlNode m_xmlEffect;
}

public class UIBattleBuff : MonoBehaviour
{
	public GameObject m_goEnterBtn;
	public GameObject m_goItemBtn1;
	public GameObject m_goItemBtn2;
	public GameObject m_goItemBtn3;
	public GameObject m_goItemBtn4;
	public GameObject m_goItemBtn5;
	public GameObject m_goNpcSpr;
	
	private GameMain m_gameMain;
	
	/// <summary>
	/// Number of slots claimed so far, from 0 to 5; it is also the index of the slot showNextItem
	/// claims next.
	/// </summary>
	private int m_iItemNum;
	
	public delegate void doDrawEndCallback(GameObject gameObject);
	
	private doDrawEndCallback m_callback;

	void Start()
	{
		this.resetGetBtn();

		this.m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		
		this.getBuffData();
		this.getBuffItem();

		if (this.m_gameMain.hasTeach(16) == false)
		{
			this.m_gameMain.showTeach(16);
		}

		this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}

	protected void resetGetBtn()
	{
		GameObject[] goItems = { this.m_goItemBtn1, this.m_goItemBtn2, this.m_goItemBtn3, this.m_goItemBtn4, this.m_goItemBtn5 };
		int i = 0;
		BattleBuffItem bbItem = null;
		GameObject goItem = null;
		int iItemLength = goItems.Length;
		for (i = 0; i < iItemLength; i++)
		{
			goItem = goItems[i];
			bbItem = goItem.GetComponent<BattleBuffItem>();
			bbItem.m_goGetBtn.SetActive(false);
			bbItem.m_goBuffSpr.SetActive(false);
			bbItem.m_goGetIcon.SetActive(false);
		}
	}

	/// <summary>
	/// A slot button draws only when it is the next unclaimed slot: button 2 needs m_iItemNum 1,
	/// button 3 needs 2, and so on; button 1 has no branch because Start draws the first slot
	/// itself.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == this.m_goItemBtn2)
		{
			if (this.m_iItemNum == 1)
			{
				this.getBuffItem();
			}
		}
		else if (evt.Target == this.m_goItemBtn3)
		{
			if (this.m_iItemNum == 2)
			{
				this.getBuffItem();
			}
		}
		else if (evt.Target == this.m_goItemBtn4)
		{
			if (this.m_iItemNum == 3)
			{
				this.getBuffItem();
			}
		}
		else if (evt.Target == this.m_goItemBtn5)
		{
			if (this.m_iItemNum == 4)
			{
				this.getBuffItem();
			}
		}
		else if (evt.Target == this.m_goEnterBtn)
		{
			if (this.m_callback != null)
			{
				this.m_callback(this.gameObject);
			}
			
			GameObject.Destroy(this.gameObject);
		}
	}

	protected void getBuffData()
	{
		this.m_gameMain.showJSLoadingUI("Draw.getBuffData");

		JSONObject jParams = new JSONObject();
		jParams.Add("acc_id", AccData.getInstance().m_iAccId);
		jParams.Add("token", AccData.getInstance().m_strToken);

		// Slot i gets the i-th buff id, and nothing happens when is_draw is false; showNextItem
		// later reads the m_iBuffId set here, so this response must be handled before the first
		// Draw.getBuffItem response.
		JSGateway.getInstance().addRequest("Draw.getBuffData", jParams, delegate(JSONObject jResult) {
			if (jResult.optBoolean("is_draw") == true)
			{
				GameObject[] goItems = { this.m_goItemBtn1, this.m_goItemBtn2, this.m_goItemBtn3, this.m_goItemBtn4, this.m_goItemBtn5 };
				JSONArray jArrBuff = jResult.optJSONArray("buff");
				int i = 0;
				int iBuff = 0;
				XmlNode xmlSupport = null;
				GameObject goItem = null;
				BattleBuffItem bbItem = null;
				int iBuffLength = jArrBuff.Count;
				for (i = 0; i < iBuffLength; i++)
				{
					iBuff = jArrBuff.optInt(i);
					xmlSupport = XMLManager.getInstance().getElementById("support", iBuff.ToString());

					goItem = goItems[i];
					bbItem = goItem.GetComponent<BattleBuffItem>();
					bbItem.m_iBuffId = iBuff;
					bbItem.m_goBuffSpr.SetActive(true);
					// The icon path is the fixed prefix plus the buff id, e.g. id 7 loads
					// Textures/UIBattleBuff/support_spr7, and the text comes from the support
					// element's des attribute.
					bbItem.m_goBuffSpr.GetComponentInChildren<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattleBuff/support_spr" + iBuff);
					bbItem.m_goDesText.GetComponent<TextMesh>().text = xmlSupport.Attributes["des"].Value;
				}
			}
		});		
	}

	protected void getBuffItem()
	{
		this.m_gameMain.showJSLoadingUI("Draw.getBuffItem");

		JSONObject jParams = new JSONObject();
		jParams.Add("acc_id", AccData.getInstance().m_iAccId);
		jParams.Add("token", AccData.getInstance().m_strToken);
		
		// Only a response with is_draw true advances the slot counter; otherwise m_iItemNum stays
		// put and the same button can be pressed again.
		JSGateway.getInstance().addRequest("Draw.getBuffItem", jParams, delegate(JSONObject jResult) {
			if (jResult.optBoolean("is_draw") == true)
			{
				AccData.getInstance().m_iMoney = jResult.optInt("money");
				AccData.getInstance().m_iPoint = jResult.optInt("point");

				this.showNextItem();
			}
		});
	}

	protected void showNextItem()
	{
		GameObject[] goItems = { this.m_goItemBtn1, this.m_goItemBtn2, this.m_goItemBtn3, this.m_goItemBtn4, this.m_goItemBtn5 };
		// The slot is read before the increment: with m_iItemNum 0, slot 1 is claimed and the
		// counter becomes 1, which enables button 2 in doTouchCallback.
		GameObject goItem = goItems[this.m_iItemNum];
		
		this.m_iItemNum++;

		BattleBuffItem bbItem = goItem.GetComponent<BattleBuffItem>();
		bbItem.m_goGetBtn.SetActive(true);
		bbItem.m_goGetIcon.SetActive(true);

		SupportData supportData = this.createSupportData(bbItem.m_iBuffId);

		AccData.getInstance().m_listSupportData.Add(supportData);
	}

	protected SupportData createSupportData(int iBuffId)
	{
		// The type is upper-cased before comparing; any type other than BATTLE_TIME or P_STATUS
		// yields a SupportData with only the id and type set.
		XmlNode xmlSupport = XMLManager.getInstance().getElementById("support", iBuffId.ToString());

		SupportData supportData = new SupportData();
		supportData.m_strType = xmlSupport.Attributes["type"].Value.ToUpper();
		supportData.m_iBuffId = iBuffId;
		if (supportData.m_strType.Equals("BATTLE_TIME") == true)
		{
			// float.Parse uses the invariant culture, so the "time" attribute must use a dot as
			// its decimal separator.
			supportData.m_fTime = float.Parse(xmlSupport.Attributes["time"].Value, CultureInfo.InvariantCulture);
		}
		else if (supportData.m_strType.Equals("P_STATUS") == true)
		{
			supportData.m_xmlEffect = xmlSupport;
		}

		return supportData;
	}

	/// <summary>
	/// Uses += so several callbacks can be registered; all of them run when the enter button is
	/// pressed.
	/// </summary>
	public void addEndCallback(doDrawEndCallback callback)
	{
		this.m_callback += callback;
	}
}
