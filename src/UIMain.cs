/*
 * Runs the main menu shell: the info bar, the bottom menu, the back menu, and one page prefab at a
 * time inside a page container. A change request goes through changePage and startChangePage,
 * which record history and may wait for the old page. doChangePage then tweens the shell out, and
 * the end of that tween runs doNextPage. doNextPage instantiates the new page and either shows it
 * at once or shows a loading page until doPageInEnd is called and 0.5 s have passed.
 * changeNextPage then tweens the shell back in, or hands a battle page to the main scene and
 * destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIMain : MonoBehaviour {
	public GameObject m_goHomeBtn;
	public GameObject m_goBattleBtn;
	public GameObject m_goCharBtn;
	public GameObject m_goGotchaBtn;
	public GameObject m_goShopBtn;
	public GameObject m_goBagBtn;

	public GameObject m_goInfo;
	public GameObject m_goMenu;
	public GameObject m_goBackMenu;
	public GameObject m_goTouchMask;
	public GameObject m_goPageContain;
	public GameObject m_goBackBtn;

	public enum LoadingState
	{
		Loading,
		End,
	}

	public enum UIPage
	{
		None,
		Main,
		Chapter,
		Section,
		Stage,
		Char,
		Bag,
		Shop,
		Upgrade,
		Gotcha,
		Friend,
		Mission,
		Mail,
		Battle,
		Purchase,
		Exchange,
		Event,
		DrawWeap,
		DrawEquip,
		DrawSkill,
		Raid,
		RaidStage,
		RaidRoom,
		RaidBattle,
		MyCard,
	}

	public enum UIState
	{
		Out,
		In,
		Loading,
	}
	
	private GameMain m_gameMain;
	/// <summary>
	/// The page to build on the next doNextPage. It starts at Main so that Start opens the main
	/// page, and UIPage.None makes doNextPage do nothing.
	/// </summary>
	public UIPage m_nextPage = UIPage.Main;
	/// <summary>
	/// History stack for the back button: startChangePage pushes the page being left, and
	/// changeLastPage pops the newest entry.
	/// </summary>
	private List<UIPage> m_listPage;
	public UIPage m_curPage;

	/// <summary>
	/// Flag from the latest page change, passed to the page hooks. It is true only for changes made
	/// from the bottom menu buttons.
	/// </summary>
	private bool m_bMain = true;

	private GameObject m_goLoadingPage;

	private GameObject m_goCurPage;

	/// <summary>
	/// Time.time when the loading page appeared. Update uses it to keep the loading page up for at
	/// least 0.5 s.
	/// </summary>
	private float m_fLastTime = 0;

	public GameObject m_goNameText;
	public GameObject m_goPointText;
	public GameObject m_goMoneyText;
	public GameObject m_goExpBar;
	public GameObject m_goLvText;
	public GameObject m_goEpBar;
	public GameObject m_goEpText;
	public GameObject m_goEpTimeText;

	/// <summary>
	/// Out while the shell tweens away, Loading while a loading page waits, and In once the new
	/// page starts tweening in.
	/// </summary>
	public UIState m_uiState;
	public LoadingState m_loadingState;
	
	void Start () {
		m_listPage = new List<UIPage> ();
		// Parks the three menus off screen so the first doPageIn can tween them into view.
		m_goBackMenu.GetComponent<Transform>().localPosition = new Vector3 (-640, 220, 0);
		m_goInfo.GetComponent<Transform>().localPosition = new Vector3 (0, 640, 0);
		m_goMenu.GetComponent<Transform>().localPosition = new Vector3 (0, -640, 0);

		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain> ();

		// A single click listener on this object routes every menu and back button tap to
		// doTouchCallback.
		this.gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);

		// Builds the first page, Main by default, without a page-out tween.
		doNextPage ();
	}

	void Update ()
	{
		if( m_uiState == UIState.Loading )
		{
			// Both conditions are required: the page must have reported ready through doPageInEnd,
			// and the loading page must have shown for 0.5 s. For example, ready at 0.2 s waits
			// until 0.5 s, while ready at 1.3 s goes on at once.
			if( m_loadingState == LoadingState.End )
			{
				float fDif = Time.time - m_fLastTime;
				if( fDif >= 0.5f )
				{
					if( m_goLoadingPage != null )
					{
						GameObject.Destroy( m_goLoadingPage );
						m_goLoadingPage = null;
					}
					
					changeNextPage();
				}
			}
		}

		// Runs every frame in every state, so energy keeps regenerating during transitions.
		updateInfo ();
	}

	/// <summary>
	/// Writes the account figures to the shell and applies energy regeneration directly to AccData
	/// as a side effect.
	/// </summary>
	protected void updateInfo()
	{
		m_goNameText.GetComponent<TextMesh>().text = AccData.getInstance().m_strName;
		m_goPointText.GetComponent<TextMesh>().text = ""+AccData.getInstance().m_iPoint;
		m_goMoneyText.GetComponent<TextMesh>().text = ""+AccData.getInstance().m_iMoney;

		GeneralManager.getInstance().setChildText(m_goEpText, AccData.getInstance().m_iEnergy+"/"+AccData.getInstance().m_iMaxEnergy);

		long lNowTime = GeneralManager.getInstance ().getNowTime ();
		long lOldTime = AccData.getInstance ().m_lEnergyTime;

		// Seconds since the last regeneration point, corrected by the account's time offset.
		long lDifSec = lNowTime + AccData.getInstance ().m_lTimeDiff - lOldTime;
		int iInterSec = 5 * 60;
		// lDifSec / iInterSec is integer division on long, so the fraction is dropped before
		// FloorToInt. For example, 700 s gives 2 points.
		int iChangeEnergy = Mathf.FloorToInt( lDifSec / iInterSec );
		AccData.getInstance ().m_iEnergy += iChangeEnergy;
		// Energy is capped at the max, but the stored time below still advances by every whole
		// interval, so points beyond the cap are not carried over.
		if (AccData.getInstance ().m_iEnergy > AccData.getInstance ().m_iMaxEnergy) {
			AccData.getInstance ().m_iEnergy = AccData.getInstance ().m_iMaxEnergy;
		}

		// Keeps only the remainder: 700 s becomes 100 s, and m_lEnergyTime moves forward 600 s so
		// the same points are not granted again next frame.
		lDifSec -= iChangeEnergy * iInterSec;
		AccData.getInstance ().m_lEnergyTime += iChangeEnergy * iInterSec;

		// Seconds left until the next point, split into two-digit parts. For example, 300 - 100 =
		// 200 gives iShowHour 3 and iShowMin 20, shown as "03:20": whole minutes, then leftover
		// seconds.
		long lShowSec = iInterSec - lDifSec;
		int iShowMin = Mathf.FloorToInt(lShowSec);
		int iShowHour = Mathf.FloorToInt(iShowMin/60);
		iShowMin -= iShowHour * 60;

		// The countdown is shown only while energy is below the max.
		if (AccData.getInstance ().m_iEnergy < AccData.getInstance ().m_iMaxEnergy) 
		{
			m_goEpTimeText.SetActive (true);
			GeneralManager.getInstance ().setChildText(m_goEpTimeText, string.Format( "{0,0:D2}{1}{2,0:D2}", iShowHour, ":", iShowMin ) );
		} 
		else
		{
			m_goEpTimeText.SetActive (false);
		}

		// The exp bar fills against the exp needed for the current rank; both bars pass the same
		// 245.0f to scaleBar.
		int iLvExp = AccData.getInstance ().getExpNeedByLv (AccData.getInstance ().m_iRank);

		GeneralManager.getInstance ().setChildText(m_goLvText, "等級\n"+AccData.getInstance ().m_iRank);
		GeneralManager.getInstance ().scaleBar (m_goExpBar, 245.0f, AccData.getInstance ().m_iExp, iLvExp);
		GeneralManager.getInstance ().scaleBar (m_goEpBar, 245.0f, AccData.getInstance ().m_iEnergy, AccData.getInstance ().m_iMaxEnergy);
	}

	/// <summary>
	/// Moves the mask along z instead of deactivating it: -500 when enabled and 99999 otherwise.
	/// doPageOut and clearPage turn it on, and only the end of doPageIn turns it off, so it stays
	/// on for a whole transition.
	/// </summary>
	protected void enableTouchMask(bool bEnable)
	{
		Vector3 vecPos = m_goTouchMask.GetComponent<Transform> ().localPosition;
		vecPos.z = bEnable ? -500 : 99999;
		m_goTouchMask.GetComponent<Transform>().localPosition = vecPos;
	}

	/// <summary>
	/// Tweens the info bar and menu away like doPageOut and calls back when the menu tween ends,
	/// but starts no next page. The current page object is destroyed right away, not after the
	/// tween.
	/// </summary>
	public void clearPage(TweenNode.doTweenCallback callback)
	{
		enableTouchMask (true);
		m_goInfo.AddComponent<TweenNode> ().addParams ("posY", 0, 640).setDuration (0.5f);
		m_goMenu.AddComponent<TweenNode> ().addParams ("posY", 0, -640).setDuration (0.5f).addEndCallback(callback);

		if( m_goCurPage != null )
		{
			GameObject.Destroy( m_goCurPage );
		}
	}

	/// <summary>
	/// Tweens the shell off screen over 0.5 s. Only the menu tween carries the end callback that
	/// builds the next page, so all the tweens share one duration.
	/// </summary>
	protected void doPageOut(bool bBackMenu)
	{
		m_uiState = UIState.Out;
		
		enableTouchMask (true);
		m_goInfo.AddComponent<TweenNode> ().addParams ("posY", 0, 640).setDuration (0.5f);
		if (bBackMenu) {
			m_goBackMenu.AddComponent<TweenNode> ().addParams ("posX", 25, -640).setDuration (0.5f);

		}
		m_goMenu.AddComponent<TweenNode> ().addParams ("posY", 0, -640).setDuration (0.5f).addEndCallback(delegate(GameObject gameObject)
		{
			doNextPage();
		});
	}

	/// <summary>
	/// Mirrors doPageOut with ease-out. The back menu slides to x 25 only for Bag and Raid, and the
	/// touch mask is released when the menu tween ends.
	/// </summary>
	protected void doPageIn(bool bBackMenu)
	{
		m_uiState = UIState.In;
		m_goInfo.AddComponent<TweenNode> ().addParams ("posY", 640, 0).setTransition (TweenEquations.easeOutSine).setDuration (0.5f);
		if (bBackMenu) {
			m_goBackMenu.AddComponent<TweenNode> ().addParams ("posX", -640, 25).setDuration (0.5f);
		}

		m_goMenu.AddComponent<TweenNode> ().addParams ("posY", -640, 0).setTransition (TweenEquations.easeOutSine).setDuration (0.5f).addEndCallback(delegate(GameObject gameObject)
		{
			enableTouchMask (false);
		});
	}

	/// <summary>
	/// Public entry that resumes a page-out that isDelayPageOut held back.
	/// </summary>
	public void doPageOutEnd()
	{
		doChangePage ();
	}

	/// <summary>
	/// Marks the pending page as ready, letting Update drop the loading page once 0.5 s have
	/// passed.
	/// </summary>
	public void doPageInEnd()
	{
		m_loadingState = LoadingState.End;
	}

	/// <summary>
	/// Puts the loading page in the container and enters the Loading state that Update polls. The
	/// new page stays parked at 5000 until changeNextPage.
	/// </summary>
	protected void doPageLoading()
	{
		GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UILoading/LoadingPage");
		GameObject goPage = (GameObject)GameObject.Instantiate (goPagePrefab, new Vector3 (0, 0, 0), Quaternion.identity);
		goPage.GetComponent<Transform> ().parent = m_goPageContain.GetComponent<Transform> ();
		goPage.GetComponent<Transform> ().localPosition = new Vector3 (0, 0, 0);
		goPage.GetComponent<Transform> ().localScale = new Vector3 (1, 1, 1);

		m_fLastTime = Time.time;

		m_uiState = UIState.Loading;
		m_loadingState = LoadingState.Loading;

		m_goLoadingPage = goPage;
	}

	/// <summary>
	/// Public page change with bMain false, so the equip and exchange states are kept.
	/// </summary>
	public void changePage(UIPage nextPage)
	{
		changePage (nextPage, false);
	}

	protected void resetEquipState()
	{
		AccData.getInstance ().m_equipState = AccData.EquipState.None;
		AccData.getInstance ().m_exchangeState = AccData.ExchangeState.None;
	}

	protected void changePage(UIPage nextPage, bool bMain)
	{
		// Leaving for any page other than Char or Bag while a team change is unsaved saves it
		// first through GameMain. The change goes on only if the save reports success; otherwise
		// it is dropped.
		if (nextPage != UIPage.Char && nextPage != UIPage.Bag && AccData.getInstance ().m_bTeamChange) {
			m_gameMain.saveTeamEquip (delegate(bool bSave)
                {
				    if (bSave) {
					    startChangePage (nextPage, bMain);
				    }
			    });

			return;
		}

		startChangePage (nextPage, bMain);
	}

	protected void startChangePage(UIPage nextPage, bool bMain)
    {
		// Changes made from the bottom menu clear the equip and exchange states.
		if (bMain) {
			resetEquipState ();
		}

		// The page being left is pushed unless it is the target or RaidRoom, so back never returns
		// to RaidRoom. A back step also pushes the page it leaves.
		if (m_curPage != nextPage && m_curPage != UIPage.RaidRoom) {
			m_listPage.Add (m_curPage);
		}
		
		m_bMain = bMain;
		m_nextPage = nextPage;
		
		// When the current page holds its exit, the change continues only when doPageOutEnd is
		// called.
		if (!isDelayPageOut (m_bMain)) {
			doChangePage ();
		}
	}

	protected void doChangePage()
	{
		bool bBackMenu = false;
		// The back menu is shown on Bag and Raid, so it must also be tweened out when leaving
		// them.
		if( m_curPage == UIPage.Bag || m_curPage == UIPage.Raid )
		{
			bBackMenu = true;
		}
		
		doPageOut (bBackMenu);
	}

	/// <summary>
	/// Asks the page being left whether to hold its exit. Only Char, Exchange and Upgrade are
	/// asked; every other page leaves at once.
	/// </summary>
	protected bool isDelayPageOut(bool bMain)
	{
		if( m_curPage == UIPage.Char )
		{
			return m_goCurPage.GetComponent<CharPage> ().doPageOut(bMain);
		} 
		else if( m_curPage == UIPage.Exchange )
		{
			return m_goCurPage.GetComponent<ExchangePage> ().doPageOut(bMain);
		}
		else if( m_curPage == UIPage.Upgrade )
		{
			return m_goCurPage.GetComponent<UpgradePage> ().doPageOut(bMain);
		}
		return false;
	}

	protected void doNextPage()
	{
		if (m_nextPage == UIPage.None) {
			return;
		}

		createNextPage ();

		// createNextPage has already set m_curPage to the new page, so this asks the incoming
		// page, not the outgoing one.
		if (isDelayPageIn (m_bMain)) {
			doPageLoading();
		} else {
			changeNextPage();
		}
	}

	/// <summary>
	/// A true result puts up the loading page until doPageInEnd is called. Pages not listed here
	/// never wait.
	/// </summary>
	protected bool isDelayPageIn(bool bMain)
	{
		if( m_curPage == UIPage.Char )
		{
			return m_goCurPage.GetComponent<CharPage> ().doPageIn (bMain);
		} 
		else if( m_curPage == UIPage.Section )
		{
			return m_goCurPage.GetComponent<SectionPage> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.Stage )
		{
			return m_goCurPage.GetComponent<StagePage> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.Main )
		{
			return m_goCurPage.GetComponent<MainPage> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.Battle )
		{
			return m_goCurPage.GetComponent<GameBattle> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.RaidBattle )
		{
			return m_goCurPage.GetComponent<RaidGameBattle> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.Event )
		{
			return m_goCurPage.GetComponent<EventPage> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.Bag )
		{
			return m_goCurPage.GetComponent<BagPage> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.RaidStage )
		{
			return m_goCurPage.GetComponent<RaidStagePage> ().doPageIn(bMain);
		}
		else if( m_curPage == UIPage.RaidRoom )
		{
			return m_goCurPage.GetComponent<RaidRoomPage> ().doPageIn(bMain);
		}
		return false;
	}

	/// <summary>
	/// Replaces the current page object and makes m_curPage the new page. The new instance is
	/// spawned at 5000,5000,5000 until changeNextPage places it. For a battle page, the map gets
	/// GameMain's world camera, and GameMain keeps the page as m_goBattle.
	/// </summary>
	protected void createNextPage()
	{
		if (m_goCurPage != null) {
			GameObject.Destroy (m_goCurPage);
			m_goCurPage = null;
		}

		GameObject goPagePrefab = getPagePrefab(m_nextPage);
		GameObject goPage = (GameObject)GameObject.Instantiate (goPagePrefab, new Vector3 (5000, 5000, 5000), Quaternion.identity);

		m_goCurPage = goPage;
		m_curPage = m_nextPage;

		if (m_nextPage == UIPage.Battle || m_nextPage == UIPage.RaidBattle) {
			if (m_nextPage == UIPage.Battle) {
				m_goCurPage.GetComponent<GameMap> ().m_goWorldCamera = m_gameMain.m_goWorldCamera;
			} 
			else if( m_nextPage == UIPage.RaidBattle )
			{
				m_goCurPage.GetComponent<RaidGameMap> ().m_goWorldCamera = m_gameMain.m_goWorldCamera;
			}
				
			
			m_gameMain.m_goBattle = m_goCurPage;
		}
	}

	protected void enableCamera(GameObject goPage, bool bEnable)
	{
		Camera[] cames = goPage.GetComponentsInChildren<Camera> ();
		int i = 0;
		Camera came = null;
		int iCount = cames.Length;
		for (i = 0; i < iCount; i++) {
			came = cames [i];
			came.enabled = bEnable;
		}
	}

	/// <summary>
	/// Drops any loading page, then places the prepared page under the container at the origin with
	/// unit scale and tweens the shell in. Battle pages go to doChangeBattle instead.
	/// </summary>
	protected void changeNextPage()
	{
		if (m_goLoadingPage != null) {
			GameObject.Destroy( m_goLoadingPage );
			m_goLoadingPage = null;
		}

		if (m_nextPage == UIPage.Battle || m_nextPage == UIPage.RaidBattle) {
			doChangeBattle();
		}
		else{
			m_goCurPage.GetComponent<Transform> ().parent = m_goPageContain.GetComponent<Transform> ();
		m_goCurPage.GetComponent<Transform> ().localPosition = new Vector3 (0, 0, 0);
		m_goCurPage.GetComponent<Transform> ().localScale = new Vector3 (1, 1, 1);

		bool bBackMenu = false;
		if( m_nextPage == UIPage.Bag || m_nextPage == UIPage.Raid )
		{
			bBackMenu = true;
		}
		
		doPageIn (bBackMenu);
		}

		Resources.UnloadUnusedAssets ();
	}

	/// <summary>
	/// Moves the battle page under GameMain's main scene and destroys this shell object, so its
	/// Update, updateInfo and transitions stop running.
	/// </summary>
	protected void doChangeBattle()
	{
		m_goCurPage.GetComponent<Transform> ().parent = m_gameMain.m_goMainScene.GetComponent<Transform> ();
		m_goCurPage.GetComponent<Transform> ().localPosition = new Vector3 (0, 0, 0);
		m_goCurPage.GetComponent<Transform> ().localScale = new Vector3 (1, 1, 1);

		GameObject.Destroy (this.gameObject);
	}

	/// <summary>
	/// Maps each page to its prefab path under Resources. Every page except None has a branch; None
	/// returns null.
	/// </summary>
	protected GameObject getPagePrefab(UIPage nextPage)
	{
		if (nextPage == UIPage.Main) {
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIMain/MainPage");
			return goPagePrefab;
		} 
		else if (nextPage == UIPage.Chapter) {
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIChapter/ChapterPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Section )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UISection/SectionPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Stage )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIStage/StagePage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Char )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIChar/CharPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Bag )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIBag/BagPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Shop )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIShop/ShopPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Upgrade )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIUpgrade/UpgradePage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Gotcha )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIGotcha/GotchaPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Friend )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIFriend/FriendPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Mail )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIMail/MailPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Mission )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIMission/MissionPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.RaidBattle )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/World/RaidGameBattle");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Battle )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/World/GameBattle");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Purchase )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIShop/PurchasePage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Exchange )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIExchange/ExchangePage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Event )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIEvent/EventPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.DrawWeap )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIGotcha/DrawWeapPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.DrawEquip )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIGotcha/DrawEquipPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.DrawSkill )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIGotcha/DrawSkillPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.Raid )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIRaid/RaidPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.RaidStage )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIRaid/RaidStagePage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.RaidRoom )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIRaid/RaidRoomPage");
			return goPagePrefab;
		}
		else if( nextPage == UIPage.MyCard )
		{
			GameObject goPagePrefab = Resources.Load<GameObject> ("Prefabs/UIShop/MyCardPage");
			return goPagePrefab;
		}
		return null;
	}

	/// <summary>
	/// Bottom menu buttons change pages with bMain true, and the back button steps back with bMain
	/// false. Taps on anything else do nothing.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == m_goBattleBtn) {
			changePage(UIPage.Stage, true);
		}
		else if (evt.Target == m_goCharBtn) {
			changePage(UIPage.Char, true);
		}
		else if (evt.Target == m_goGotchaBtn) {
			changePage(UIPage.Gotcha, true);
		}
		else if (evt.Target == m_goShopBtn) {
			changePage(UIPage.Shop, true);
		}
		else if (evt.Target == m_goBagBtn) {
			changePage(UIPage.Bag, true);
		}
		else if (evt.Target == m_goHomeBtn) {
			changePage(UIPage.Main, true);
		}
		else if( evt.Target == m_goBackBtn )
		{
			changeLastPage(false);
		}
	}

	public void changeLastPage()
	{
		changeLastPage (false);
	}

	/// <summary>
	/// Pops the newest history entry and changes to it; nothing happens if the history is empty.
	/// The entry stays removed even if a team save blocks the change.
	/// </summary>
	protected void changeLastPage(bool bMain)
	{
		if (m_listPage.Count > 0) {
			UIPage lastPage = m_listPage [m_listPage.Count - 1];
			m_listPage.RemoveAt (m_listPage.Count - 1);
			changePage (lastPage, bMain);
		}
	}
}
