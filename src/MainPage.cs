/*
 * Drives the main lobby screen. Start hides the hint markers and picks a day or evening background
 * by comparing the current time with 18:00 today. It also requests the online-box data and shows a
 * greeting quote, and it reloads account data and team equipment if doPageIn(true) ran beforehand.
 * Each frame, Update copies account flags into hint icons, counts down the online-box timer as
 * HH:MM:SS, and rotates the conductor sprite every 5 seconds. Touches go through doTouchCallback
 * to page changes, popups, the conductor or the box claim. Server replies arrive in JSGateway
 * callbacks that write into the shared AccData singleton, and getTeamEquip leads into doAccReady.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using Facebook.MiniJSON;

public class MainPage : MonoBehaviour
{

	/// <summary>
	/// Set only by doPageIn(true) and read once in Start, so doPageIn must run before Start for the
	/// account reload to happen.
	/// </summary>
	private bool m_bInit;

	private GameMain m_gameMain;

	private UIMain m_uiMain;

	public GameObject m_goBGSpr;

	public GameObject m_goConductorBtn;
	public GameObject m_goConductorSpr;
	public GameObject m_goQuoteText;

	public GameObject m_goQuote;

	public GameObject m_goEventBtn;
	public GameObject m_goMailBtn;
	public GameObject m_goRaidBtn;
	public GameObject m_goDrawMoneyBtn;

	public GameObject m_goHintIcon;

	public GameObject m_goCGBtn;

	public GameObject m_goMissionBtn;

	public GameObject m_goOnlineBoxBtn;
	public GameObject m_goOnlineBoxText;
	public GameObject m_goOnlineBoxItem;

	public GameObject m_goNewsBtn;

	public GameObject m_goEventHint;
	public GameObject m_goMissionHint;
	public GameObject m_goMailHint;
	public GameObject m_goOnlineBoxHint;
	public GameObject m_goDrawMoneyHint;

	/// <summary>
	/// Cycles 1, 2, 3 and back to 1 in changeConductor, and is appended to the
	/// "Textures/UIMain/conductor" path to pick the sprite.
	/// </summary>
	private int m_iConductorId = 1;

	/// <summary>
	/// Seconds left before the box can be claimed. It is seeded from the server's "remain_time" and
	/// reduced in Update by the Time.time elapsed since m_fOnlineBoxLastTime.
	/// </summary>
	private float m_fOnlineBoxRemainTime;
	private float m_fOnlineBoxLastTime;

	/// <summary>
	/// The item icon built under m_goOnlineBoxItem; it is destroyed before any replacement, so at
	/// most one icon stays attached.
	/// </summary>
	private GameObject m_goOnlineBoxItemSpr;

	/// <summary>
	/// True while a press on the box button has moved the item preview forward to z -5.
	/// </summary>
	private bool m_bShowOnlineBox;

	private GameObject m_goItemBtnPrefab;

	/// <summary>
	/// Accumulates Time.deltaTime; reaching 5 triggers an automatic conductor change, and a
	/// conductor tap resets it so the next automatic change waits a full 5 seconds.
	/// </summary>
	private float m_fConductorTime;

	void Start ()
	{
		m_goItemBtnPrefab = Resources.Load<GameObject> ("Prefabs/UIBag/ItemBtn");

		m_gameMain = GameConfig.getInstance ().Stage.GetComponent<GameMain> ();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain> ();

		m_goHintIcon.SetActive (false);
		m_goCGBtn.SetActive (false);
		if (AccData.getInstance ().m_strNewsLink == null)
		{
			m_goNewsBtn.SetActive (false);
		}
		m_goOnlineBoxBtn.SetActive (false);
		m_goOnlineBoxText.SetActive (false);

		GeneralManager.getInstance ().setColor (m_goQuote, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance ().setColor (m_goQuoteText, 0f, 0f, 0f, 1f);

		m_goMailHint.SetActive (false);
		m_goEventHint.SetActive (false);
		m_goMissionHint.SetActive (false);
		m_goOnlineBoxHint.SetActive (false);
		m_goDrawMoneyHint.SetActive (false);

		// The preview starts at z 5000; a press on the box button moves it to z -5, and any other
		// touch event moves it to (5000, 5000, 5000).
		m_goOnlineBoxItem.transform.localPosition = new Vector3 (124f, -209f, 5000f);

		// Reloads only when doPageIn(true) set m_bInit and an account id other than 0 exists; the
		// getTeamEquip reply then leads to doAccReady.
		if (m_bInit && AccData.getInstance ().m_iAccId != 0)
		{
			m_gameMain.getAccData ();

			getTeamEquip ();
		}

		long lNowTime = GeneralManager.getInstance ().getNowTime ();
		// Builds today's 18:00 as a "yyyy-MM-dd HH:mm:ss" string for getTimeBySqlDate; at 19:30
		// the current time is past it and bg2 is used, while at 17:59 bg1 is used.
		string strSqlDate = System.DateTime.Now.ToString ("yyyy-MM-dd") + " 18:00:00";
		long lStageEndTime = GeneralManager.getInstance ().getTimeBySqlDate (strSqlDate);
		if (lNowTime > lStageEndTime)
		{
			m_goBGSpr.GetComponent<SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Textures/UIMain/bg2");
		}
		else
		{
			m_goBGSpr.GetComponent<SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Textures/UIMain/bg1");
		}

		getOnlineBoxData ();

		showStartMsg ();

		// Four listeners, one per event type, all share doTouchCallback, which branches on
		// evt.Type.
		gameObject.AddComponent<TouchEventListener> ().setEventType (TouchEvent.EventType.Click).addCallback (doTouchCallback);
		gameObject.AddComponent<TouchEventListener> ().setEventType (TouchEvent.EventType.Down).addCallback (doTouchCallback);
		gameObject.AddComponent<TouchEventListener> ().setEventType (TouchEvent.EventType.Move).addCallback (doTouchCallback);
		gameObject.AddComponent<TouchEventListener> ().setEventType (TouchEvent.EventType.Up).addCallback (doTouchCallback);
	}

	/// <summary>
	/// Flags the page for a data reload and returns true only when called as the main page; with
	/// false, m_bInit is left as it was and false is returned.
	/// </summary>
	public bool doPageIn (bool bMain)
	{
		if (bMain)
		{
			m_bInit = true;

			return true;
		}

		return false;
	}

	void Update ()
	{
		// Rechecked every frame so the hints follow AccData changes made by popups or server
		// replies; the draw-money hint shows when m_iDrawMoneyNum is zero or below.
		m_goHintIcon.SetActive (AccData.getInstance ().m_bMail);
		m_goMailHint.SetActive (AccData.getInstance ().m_bMail);
		m_goDrawMoneyHint.SetActive (AccData.getInstance ().m_iDrawMoneyNum <= 0);

		if (m_goOnlineBoxBtn != null && m_goOnlineBoxBtn.activeInHierarchy)
		{
			// Because this uses Time.time against the stored last time rather than deltaTime, time
			// that passed while the button was inactive is still subtracted on the next active
			// frame.
			float fPassTime = Time.time - m_fOnlineBoxLastTime;
			m_fOnlineBoxLastTime = Time.time;

			m_fOnlineBoxRemainTime -= fPassTime;
			if (m_fOnlineBoxRemainTime <= 0)
			{
				m_goOnlineBoxHint.SetActive (true);

				m_goOnlineBoxText.SetActive (false);
			}
			else
			{
				m_goOnlineBoxHint.SetActive (false);

				m_goOnlineBoxText.SetActive (true);

				// With 3725.6 seconds left, this floors to 3725, giving iH 1 with 125 left over,
				// then iM 2 and iS 5, which displays as "01:02:05".
				int iRemainSecond = Mathf.FloorToInt (m_fOnlineBoxRemainTime);
				int iH = Mathf.FloorToInt (iRemainSecond / 3600);
				iRemainSecond -= iH * 3600;
				int iM = Mathf.FloorToInt (iRemainSecond / 60);
				iRemainSecond -= iM * 60;
				int iS = iRemainSecond;

				// D2 pads each part to two digits, so single-digit values get a leading zero.
				m_goOnlineBoxText.GetComponent<TextMesh> ().text = string.Format ("{0,0:D2}{1}{2,0:D2}{3}{4,0:D2}", iH, ":", iM, ":", iS);
			}
		}

		// conductor
		m_fConductorTime += Time.deltaTime;
		if (m_fConductorTime >= 5f)
		{
			m_fConductorTime = 0;

			changeConductor (false);
		}
	}

	/// <summary>
	/// Advances the id and fades the sprite out over 0.2s. At the end of that fade it swaps the
	/// sprite and fades it back in over 0.2s, then shows a touch quote if bTouch is true and an
	/// automatic quote otherwise. Every call adds new TweenNode components.
	/// </summary>
	protected void changeConductor (bool bTouch)
	{
		m_iConductorId++;
		if (m_iConductorId > 3)
		{
			m_iConductorId = 1;
		}
		m_goConductorSpr.AddComponent<TweenNode> ().addParams ("alpha", 1f, 0f).setDuration (0.2f).addEndCallback ((GameObject gameObject2) => {
			// change conductor
			m_goConductorSpr.GetComponent<SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Textures/UIMain/conductor" + m_iConductorId);

			// conductor in
			m_goConductorSpr.AddComponent<TweenNode> ().addParams ("alpha", 0f, 1f).setDuration (0.2f).addEndCallback ((GameObject gameObject3) => {
				if (bTouch)
				{
					// show touch hello
					showTouchMsg ();
				}
				else
				{
					// show auto
					showAutoMsg ();
				}
			});
		});
	}

	/// <summary>
	/// Resets the bubble to transparent and the text to opaque black, then reads the msg of the
	/// "start" conductor element. The message is wrapped with breakLine(…, 10) before the bubble
	/// fades in.
	/// </summary>
	protected void showStartMsg ()
	{
		GeneralManager.getInstance ().setColor (m_goQuote, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance ().setColor (m_goQuoteText, 0f, 0f, 0f, 1f);

		// conductor msg
		XmlNode xnConductor = XMLManager.getInstance ().getElementById ("conductor", "start");

		string strMsg = xnConductor.Attributes ["msg"].Value;
		strMsg = GeneralManager.getInstance ().breakLine (strMsg, 10);
		// Wrapped text that contains a newline is placed at y -52 instead of -74, leaving room for
		// the second line.
		if (strMsg.IndexOf ("\n") != -1)
		{
			m_goQuoteText.GetComponent<TextMesh> ().GetComponent<Transform> ().localPosition = new Vector3 (255f, -52f, -1f);
		}
		else
		{
			m_goQuoteText.GetComponent<TextMesh> ().GetComponent<Transform> ().localPosition = new Vector3 (255f, -74f, -1f);
		}
		m_goQuoteText.GetComponent<TextMesh> ().text = strMsg;

		// quote in
		m_goQuote.AddComponent<TweenNode> ().addParams ("alpha", 0f, 1f).setDuration (0.2f);
	}

	protected void showAutoMsg ()
	{
		GeneralManager.getInstance ().setColor (m_goQuote, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance ().setColor (m_goQuoteText, 0f, 0f, 0f, 1f);

		// conductor msg
		XmlNode xnConductor = XMLManager.getInstance ().getElementById ("conductor", "auto");
		// Picks one child by id; the integer Random.Range excludes its upper bound, so with 4
		// children iRand is 1 to 4, which assumes child ids run consecutively from 1.
		int iConductor = xnConductor.ChildNodes.Count;
		int iRand = Random.Range (1, iConductor + 1);
		XmlNode xnAuto = XMLManager.getInstance ().getElementById (xnConductor, iRand.ToString ());

		// random msg
		string strMsg = xnAuto.Attributes ["msg"].Value;
		strMsg = GeneralManager.getInstance ().breakLine (strMsg, 10);
		if (strMsg.IndexOf ("\n") != -1)
		{
			m_goQuoteText.GetComponent<TextMesh> ().GetComponent<Transform> ().localPosition = new Vector3 (255f, -52f, -1f);
		}
		else
		{
			m_goQuoteText.GetComponent<TextMesh> ().GetComponent<Transform> ().localPosition = new Vector3 (255f, -74f, -1f);
		}
		m_goQuoteText.GetComponent<TextMesh> ().text = strMsg;

		// quote in
		m_goQuote.AddComponent<TweenNode> ().addParams ("alpha", 0f, 1f).setDuration (0.2f);
	}

	protected void showTouchMsg ()
	{
		GeneralManager.getInstance ().setColor (m_goQuote, 1f, 1f, 1f, 0f);
		GeneralManager.getInstance ().setColor (m_goQuoteText, 0f, 0f, 0f, 1f);

		// conductor msg
		XmlNode xnConductor = XMLManager.getInstance ().getElementById ("conductor", "touch");
		XmlNode xnAuto = XMLManager.getInstance ().getElementById ("conductor", "auto");

		string strMsg = null;
		// Random.Range(0, 2) returns 0 or 1, so the touch pool and the auto pool each have an even
		// chance.
		bool bTouch = (Random.Range (0, 2) == 0) ? true : false;
		if (bTouch)
		{
			// touch msg
			int iConductor = xnConductor.ChildNodes.Count;
			int iRand = Random.Range (1, iConductor + 1);
			XmlNode xnTouch = XMLManager.getInstance ().getElementById (xnConductor, iRand.ToString ());
			strMsg = xnTouch.Attributes ["msg"].Value;
		}
		else
		{
			// auto msg
			int iAuto = xnAuto.ChildNodes.Count;
			int iRand = Random.Range (1, iAuto + 1);
			XmlNode xnAuto2 = XMLManager.getInstance ().getElementById (xnAuto, iRand.ToString ());
			strMsg = xnAuto2.Attributes ["msg"].Value;
		}

		strMsg = GeneralManager.getInstance ().breakLine (strMsg, 10);
		if (strMsg.IndexOf ("\n") != -1)
		{
			m_goQuoteText.GetComponent<TextMesh> ().GetComponent<Transform> ().localPosition = new Vector3 (255f, -52f, -1f);
		}
		else
		{
			m_goQuoteText.GetComponent<TextMesh> ().GetComponent<Transform> ().localPosition = new Vector3 (255f, -74f, -1f);
		}
		m_goQuoteText.GetComponent<TextMesh> ().text = strMsg;

		// quote in
		m_goQuote.AddComponent<TweenNode> ().addParams ("alpha", 0f, 1f).setDuration (0.2f);
	}

	/// <summary>
	/// Posts the account id and token. Only when the reply has is_daily set does it overwrite
	/// point, money and bag item count in AccData and open the daily UI with the reward data.
	/// </summary>
	protected void chkDailyReward ()
	{
		// data
		JSONObject jPost = new JSONObject ();
		jPost.Add ("acc_id", AccData.getInstance ().m_iAccId);
		jPost.Add ("token", AccData.getInstance ().m_strToken);

		// request
		JSGateway.getInstance ().addRequest ("Daily.chkDailyReward", jPost, (JSONObject jResult) => {

			if (jResult.optBoolean ("is_daily"))
			{
				AccData.getInstance ().m_iPoint = jResult.optInt ("point");
				AccData.getInstance ().m_iMoney = jResult.optInt ("money");
				AccData.getInstance ().m_iBagItemNum = jResult.optInt ("bag_item_num");

				JSONObject jDaily = jResult.optJSONObject ("daily");
				int iDailyNum = jResult.optInt ("daily_num");

				m_gameMain.showDailyUI (jDaily, iDailyNum);
			}
		});
	}

	/// <summary>
	/// Shows the loading UI keyed by the request name and posts the account, token and team id.
	/// When the reply has is_equip, it builds one TeamData per entry with its status calculated and
	/// moves on to doAccReady; otherwise doAccReady is not reached from here.
	/// </summary>
	protected void getTeamEquip ()
	{
		m_gameMain.showJSLoadingUI ("Equip.getTeamEquip");

		// data
		JSONObject jPost = new JSONObject ();
		jPost.Add ("acc_id", AccData.getInstance ().m_iAccId);
		jPost.Add ("token", AccData.getInstance ().m_strToken);
		jPost.Add ("team_id", AccData.getInstance ().m_iTeamId);

		// request
		JSGateway.getInstance ().addRequest ("Equip.getTeamEquip", jPost, (JSONObject jResult) => {
			if (jResult.optBoolean ("is_equip"))
			{
				List<TeamData> listTeamData = new List<TeamData> ();

				JSONArray jEquip = jResult.optJSONArray ("equip");
				for (int i = 0; i < jEquip.Count; i++)
				{
					JSONObject jTeam = jEquip.optJSONObject (i);
					TeamData teamData = getTeamData (jTeam);
					teamData.calcStatus ();
					listTeamData.Add (teamData);
				}

				// The list is swapped in whole, after every entry is parsed, so other readers of
				// AccData never see a partly filled list.
				AccData.getInstance ().m_listTeamData = listTeamData;

				doAccReady ();
			}
		});
	}

	/// <summary>
	/// With the teaching flag cleared, this checks the daily reward and ends the page transition.
	/// Otherwise, a missing "is_teach_battle" PlayerPrefs key starts battle (1, 1, 1) without
	/// calling doPageInEnd here. If that key exists, teach step 1 is shown when "is_teach" is
	/// missing, and the page transition ends either way.
	/// </summary>
	protected void doAccReady ()
	{
		if (AccData.getInstance ().m_bClearTeach)
		{
			// chk daily
			chkDailyReward ();

			m_uiMain.doPageInEnd ();
		}
		else
		{
			if (!PlayerPrefs.HasKey ("is_teach_battle"))
			{
				m_gameMain.initBattle (1, 1, 1);
			}
			else
			{
				if (!PlayerPrefs.HasKey ("is_teach"))
				{
					m_gameMain.showTeach (1);
				}

				m_uiMain.doPageInEnd ();
			}
		}
	}

	/// <summary>
	/// Wraps one server item object with its account and bag ids; the item details are parsed by
	/// ItemManager.
	/// </summary>
	protected BagItemData getBagItemData (JSONObject jItem)
	{
		BagItemData bagItemData = new BagItemData ()
		{
			m_iAccId = jItem.optInt ("acc_id"),
			m_iBagId = jItem.optInt ("bag_id"),
			m_itemData = ItemManager.getInstance ().getItemDataByJson (jItem.optJSONObject ("item"))
		};
		return bagItemData;
	}

	/// <summary>
	/// Each of the eight equipment slots is filled only when its key holds an object, so absent
	/// slots keep the TeamData default.
	/// </summary>
	protected TeamData getTeamData (JSONObject jTeam)
	{
		TeamData teamData = new TeamData ();

		// base data
		teamData.m_iCharId = jTeam.optInt ("char_id");

		// equip
		JSONObject jEquip;

		jEquip = jTeam.optJSONObject ("weap_data");
		if (jEquip != null)
		{
			teamData.m_weapData = getBagItemData (jEquip);
		}

		jEquip = jTeam.optJSONObject ("head_data");
		if (jEquip != null)
		{
			teamData.m_headData = getBagItemData (jEquip);
		}

		jEquip = jTeam.optJSONObject ("hand_data");
		if (jEquip != null)
		{
			teamData.m_handData = getBagItemData (jEquip);
		}

		jEquip = jTeam.optJSONObject ("body_data");
		if (jEquip != null)
		{
			teamData.m_bodyData = getBagItemData (jEquip);
		}

		jEquip = jTeam.optJSONObject ("leg_data");
		if (jEquip != null)
		{
			teamData.m_legData = getBagItemData (jEquip);
		}

		jEquip = jTeam.optJSONObject ("ornament_data");
		if (jEquip != null)
		{
			teamData.m_ornamentData = getBagItemData (jEquip);
		}

		jEquip = jTeam.optJSONObject ("active_data");
		if (jEquip != null)
		{
			teamData.m_activeData = getBagItemData (jEquip);
		}

		jEquip = jTeam.optJSONObject ("passive_data");
		if (jEquip != null)
		{
			teamData.m_passiveData = getBagItemData (jEquip);
		}

		return teamData;
	}

	/// <summary>
	/// Click events pick an action by target. After that, every event also settles whether the
	/// online-box preview stays shown.
	/// </summary>
	protected void doTouchCallback (GameObject sender, TouchEvent evt)
	{
		if (evt.Type == TouchEvent.EventType.Click)
		{
			if (evt.Target == m_goConductorBtn)
			{
				m_fConductorTime = 0;

				changeConductor (true);
			}
			else if (evt.Target == m_goEventBtn)
			{
				m_uiMain.changePage (UIMain.UIPage.Event);
			}
			else if (evt.Target == m_goMailBtn)
			{
				m_gameMain.showMailUI ();
			}
			else if (evt.Target == m_goRaidBtn)
			{
				// Raid needs a set name; without one, the name UI opens and the page change
				// happens in its callback.
				if (!AccData.getInstance ().m_bName)
				{
					m_gameMain.showSetNameUI ((GameObject gameObject2) => {
						m_uiMain.changePage (UIMain.UIPage.RaidStage);
					});
				}
				else
				{
					m_uiMain.changePage (UIMain.UIPage.RaidStage);
				}
			}
			else if (evt.Target == m_goMissionBtn)
			{
				m_uiMain.changePage (UIMain.UIPage.Mission);
			}
			else if (evt.Target == m_goDrawMoneyBtn)
			{
				m_gameMain.showDrawMoneyUI ();
			}
			else if (evt.Target == m_goOnlineBoxBtn)
			{
				// Clicking before the countdown reaches zero does nothing.
				if (m_fOnlineBoxRemainTime <= 0)
				{
					getOnlineBoxItem ();
				}
			}
			else if (evt.Target == m_goNewsBtn)
			{
				m_gameMain.showNewsUI ();
			}
		}

		// Only a Down or Move on the box button keeps the preview up; Up, Click, or a touch
		// anywhere else hides it again.
		bool bShowOnlineBox = false;

		if (evt.Type == TouchEvent.EventType.Down || evt.Type == TouchEvent.EventType.Move)
		{
			if (evt.Target == m_goOnlineBoxBtn)
			{
				if (!m_bShowOnlineBox)
				{
					m_goOnlineBoxItem.transform.localPosition = new Vector3 (124f, -209f, -5f);
					m_bShowOnlineBox = true;
				}
				bShowOnlineBox = true;
			}
		}

		if (!bShowOnlineBox && m_bShowOnlineBox)
		{
			m_goOnlineBoxItem.transform.localPosition = new Vector3 (5000f, 5000f, 5000f);
			m_bShowOnlineBox = false;
		}
	}

	/// <summary>
	/// Posts the account id and token. If the reply has is_onlinebox, it shows the box button,
	/// restarts the countdown from "remain_time" and replaces the preview icon with the reply's
	/// item.
	/// </summary>
	protected void getOnlineBoxData ()
	{
		// data
		JSONObject jPost = new JSONObject ();
		jPost.Add ("acc_id", AccData.getInstance ().m_iAccId);
		jPost.Add ("token", AccData.getInstance ().m_strToken);

		// request
		JSGateway.getInstance ().addRequest ("OnlineBox.getOnlineBoxData", jPost, (JSONObject jResult) => {
			if (jResult.optBoolean ("is_onlinebox"))
			{
				if (m_goOnlineBoxItemSpr != null)
				{
					Object.Destroy (m_goOnlineBoxItemSpr);
					m_goOnlineBoxItemSpr = null;
				}

				m_goOnlineBoxBtn.SetActive (true);

				JSONObject jItem = jResult.optJSONObject ("item");
				// remain_time is read as an int, so the countdown always starts on a whole second.
				m_fOnlineBoxRemainTime = jResult.optInt ("remain_time");
				m_fOnlineBoxLastTime = Time.time;

				BagItemData bagItemData = new BagItemData ();
				bagItemData.m_itemData = ItemManager.getInstance ().getItemDataByJson (jItem);
				GameObject goItemSpr = getItemSpr (bagItemData);
				// Parenting is set before the local position and scale, so those values are
				// relative to the preview holder.
				goItemSpr.transform.parent = m_goOnlineBoxItem.transform;
				goItemSpr.transform.localPosition = new Vector3 (0, 0, -1f);
				goItemSpr.transform.localScale = new Vector3 (0.24f, 0.24f, 0.24f);
				m_goOnlineBoxItemSpr = goItemSpr;
			}
		});
	}

	/// <summary>
	/// On success, hides the box button and preview and updates point and money. Whether or not it
	/// succeeds, it then calls getOnlineBoxData, which shows the next box if the server reports
	/// one.
	/// </summary>
	protected void getOnlineBoxItem ()
	{
		m_gameMain.showJSLoadingUI ("OnlineBox.getOnlineBoxItem");

		// data
		JSONObject jPost = new JSONObject ();
		jPost.Add ("acc_id", AccData.getInstance ().m_iAccId);
		jPost.Add ("token", AccData.getInstance ().m_strToken);

		// request
		JSGateway.getInstance ().addRequest ("OnlineBox.getOnlineBoxItem", jPost, (JSONObject jResult) => {
			if (jResult.optBoolean ("is_onlinebox"))
			{
				if (m_goOnlineBoxItemSpr != null)
				{
					Object.Destroy (m_goOnlineBoxItemSpr);
					m_goOnlineBoxItemSpr = null;
				}

				m_goOnlineBoxBtn.SetActive (false);

				m_goOnlineBoxItem.transform.localPosition = new Vector3 (5000f, 5000f, 5000f);

				AccData.getInstance ().m_iPoint = jResult.optInt ("point");
				AccData.getInstance ().m_iMoney = jResult.optInt ("money");
			}

			getOnlineBoxData ();
		});
	}

	/// <summary>
	/// Instantiates the item button prefab at the origin and sets its sprite. It hides the cost,
	/// level, star and BP labels, and turns the count label on only when the item count is above 1.
	/// </summary>
	protected GameObject getItemSpr (BagItemData bagItemData)
	{
		GameObject goItemBtn = (GameObject)Instantiate (m_goItemBtnPrefab, new Vector3 (0, 0, 0), Quaternion.identity);

		ItemManager.getInstance ().setItemSpr (goItemBtn, bagItemData);

		goItemBtn.GetComponent<BagItemBtn> ().m_goCostText.SetActive (false);
		goItemBtn.GetComponent<BagItemBtn> ().m_goLvText.SetActive (false);
		goItemBtn.GetComponent<BagItemBtn> ().m_goStar.SetActive (false);
		goItemBtn.GetComponent<BagItemBtn> ().m_goBPText.SetActive (false);

		if (bagItemData.m_itemData.m_iNum > 1)
		{
			goItemBtn.GetComponent<BagItemBtn> ().m_goNumText.SetActive (true);
		}

		return goItemBtn;
	}

}
