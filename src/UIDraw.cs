/*
 * Plays the card-draw reveal for the items in m_jArrItem. A hammer strikes three times, and after
 * the second strike (or an earlier tap) a second background fades in and the first item drops into
 * view with its star and rarity effects. m_drawState moves Hammer → Item → End, and a tap in End
 * advances m_iItemNum to the next item. After the last item, or on the close button, control
 * passes to GameMain's detail screens and this object destroys itself. Each animation step is
 * chained through TweenNode end callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDraw : MonoBehaviour
{
	public enum DrawState
	{
		Hammer=0,
		Item,
		End,
	}

	/// <summary>
	/// Hammer means strikes are still running and nothing is shown. Item means a reveal is in
	/// progress and taps are ignored. End means the current item is fully shown and a tap advances.
	/// </summary>
	public DrawState m_drawState;

	public GameObject m_goContainer;
	public GameObject m_goBG1;
	public GameObject m_goBG2;

	public GameObject m_goHammer;
	private int m_iHitNum;
	public GameObject m_goHitEffect;
	public GameObject m_goItemBtn;

	public GameObject m_goCloseBtn;

	public GameObject m_goStar; // 星星容器
	public GameObject m_goStar1;
	public GameObject m_goStar2;
	public GameObject m_goStar3;
	public GameObject m_goStar4;
	public GameObject m_goStar5;

	public GameObject m_goSuccessText1;
	public GameObject m_goSuccessText2;


	public JSONArray m_jArrItem;
	/// <summary>
	/// Index into m_jArrItem of the item currently shown; it starts at 0 and only grows in
	/// doTouchCallback.
	/// </summary>
	private int m_iItemNum;

	private GameObject m_goItemBtnPrefab;

	// 遊戲主控件
	private GameMain m_gameMain;

	private void Start () {
		// 遊戲主控件
		m_gameMain = GameConfig.getInstance ().Stage.GetComponent<GameMain> ();

		m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");

		GameObject goItemBtn = (GameObject)Instantiate(m_goItemBtnPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		goItemBtn.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
		goItemBtn.GetComponent<Transform>().localPosition = new Vector3 (188, 456f ,-11);
		goItemBtn.GetComponent<Transform>().localScale = new Vector3 (1f,1f,1f);
		m_goItemBtn = goItemBtn;

		// 初始化第二BG
		m_goBG2.GetComponent<Transform> ().localPosition = new Vector3 (5000f, 5000f, 5000f);
		// BG2 starts parked far off-screen and fully transparent; doShowItem moves it to the
		// origin and fades it in.
		GeneralManager.getInstance ().setColor (m_goBG2, 1, 1, 1, 0);

		// 物品先隱藏
		resetItemEffect();

		// 抽卡機先打開抽匣
		m_goHammer.GetComponent<Transform>().Rotate(Vector3.forward, -30f);
		GeneralManager.getInstance ().setColor (m_goHitEffect, 1, 1, 1, 0);

		doHammerDown ();

		if (!AccData.getInstance ().m_bClearTeach) {
			// Until AccData's m_bClearTeach is set the close button is hidden, so the only way out
			// is tapping through every item.
			m_goCloseBtn.SetActive (false);
		}

		gameObject.AddComponent<TouchEventListener> ().setEventType(TouchEvent.EventType.Click).addCallback (doTouchCallback);
	}


	// 物品相關效果
	protected void resetItemEffect(){
		// 物品
		m_goItemBtn.GetComponent<Transform>().localPosition = new Vector3 (188, 456f, -11);

		// 星星效果
		GeneralManager.getInstance ().setColor (m_goStar1, 1, 1, 1, 0);
		GeneralManager.getInstance ().setColor (m_goStar2, 1, 1, 1, 0);
		GeneralManager.getInstance ().setColor (m_goStar3, 1, 1, 1, 0);
		GeneralManager.getInstance ().setColor (m_goStar4, 1, 1, 1, 0);
		GeneralManager.getInstance ().setColor (m_goStar5, 1, 1, 1, 0);

		// 抽取成功效果
		GeneralManager.getInstance ().setColor (m_goSuccessText1, 1, 1, 1, 0);
		// These resets let showNextItem light only what matches the new item; without them a
		// 5-star item followed by a 2-star one would keep stars 3–5 visible.
		GeneralManager.getInstance ().setColor (m_goSuccessText2, 1, 1, 1, 0);
	}

	// 鐵槌
	protected void doHammerDown(){
		// 趕緊鐵槌震動
		m_goHammer.AddComponent<TweenNode> ().addParams ("rotateZ", -30f, 0f).setDuration (0.25f).addEndCallback ((GameObject gameObject2) => {
			doHitEffect();
			doHammerUp();
		});
	}

	// 鐵槌回去
	protected void doHammerUp(){
		m_goHammer.AddComponent<TweenNode> ().addParams ("rotateZ", 0f, -30f).setDuration (0.25f).addEndCallback ((GameObject gameObject2) => {
			// Trace: the first upswing ends with 1 hit and another downswing follows. The second
			// ends with 2 and starts the reveal if no tap already did. The third ends with 3 and
			// the chain stops.
			m_iHitNum ++;
			// 打三下 
			// 第二下就可以抽一次
			if(m_iHitNum >= 2 && m_drawState == DrawState.Hammer){
				// The state check keeps the reveal from starting twice after a tap has already
				// moved past Hammer; the hammer keeps swinging to its third hit either way.
				m_drawState = DrawState.Item;
				doShowItem();
			} 

			// 超過3下不再打
			if(m_iHitNum < 3){
				doHammerDown();
			}
		});
	}

	// 鐵槌效果
	protected void doHitEffect(){
		GeneralManager.getInstance ().setColor (m_goHitEffect, 1, 1, 1, 1);
		m_goHitEffect.AddComponent<TweenNode> ().addParams ("alpha", 0f, 1f).addParams ("scaleX", 1f, 1.7f).addParams ("scaleY", 1f, 1.5f).setDuration (0.2f).addEndCallback ((GameObject gameObject2) => {
			GeneralManager.getInstance ().setColor (m_goHitEffect, 1, 1, 1, 0);
		});
	}

	// 顯示物品 
	// 此為第二道BG
	protected void doShowItem(){
		// 先清除上個TweenNode
		GeneralManager.getInstance ().clearComponent (gameObject, typeof(TweenNode));

		// 第二個bg顯示
		m_goBG2.GetComponent<Transform> ().localPosition = new Vector3 (0, 0, -10);
		m_goBG2.AddComponent<TweenNode> ().addParams ("alpha", 0f, 1f).setDuration (0.2f).addEndCallback ((GameObject gameObject2) => {
			// 顯示物品
			showNextItem();
		});
	}

	// 顯示下個物品
	protected void showNextItem(){
		// 物品效果重製
		resetItemEffect ();

		// On the first reveal m_iItemNum is 0; later values are checked against the array length
		// in doTouchCallback before this runs.
		JSONObject jItem = m_jArrItem.optJSONObject (m_iItemNum);

		BagItemData bagItemData = new BagItemData ();
		bagItemData.m_iBagId = jItem.optInt ("bag_id");
		bagItemData.m_iAccId = jItem.optInt ("acc_id");
		bagItemData.m_itemData = ItemManager.getInstance ().getItemDataByJson( jItem.optJSONObject("item"));

		ItemManager.getInstance().setItemSpr (m_goItemBtn, bagItemData);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goCostText.SetActive (false);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goLvText.SetActive (false);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goStar.SetActive (false);
		m_goItemBtn.GetComponent<BagItemBtn> ().m_goBPText.SetActive (false);

		m_goItemBtn.GetComponent<Transform>().localPosition = new Vector3 (188, 456f ,-11);
		// The icon restarts at y 456 each time and slides to -308. Only when it lands do the stars
		// and success text play and taps start to count again.
		m_goItemBtn.AddComponent<TweenNode> ().addParams ("posY", 456f , -308f).setDuration (0.2f).addEndCallback ((GameObject gameObject3) => {

			doStarEffect(bagItemData.m_itemData.m_iStar);
			doSuccessEffect(bagItemData.m_itemData.m_iColor);
			m_drawState = DrawState.End;

		});


	}

	// 星星
	protected void doStarEffect(int iStar){
		// 置中計算
		if (iStar % 2 == 0) {
			// Even and odd star counts use different x so the row stays centred: 4 stars puts the
			// container at 370, 3 stars at 320.
			m_goStar.GetComponent<Transform> ().localPosition = new Vector3 (370, -140, -11);
		} else {
			m_goStar.GetComponent<Transform> ().localPosition = new Vector3 (320, -140, -11);
		}

		// Star k animates only when iStar ≥ k. For example, iStar 3 lights stars 1–3 and leaves
		// 4–5 at the alpha 0 set by resetItemEffect. Values above 5 show five stars; 0 or less
		// shows none.
		if (iStar >= 1) {
			m_goStar1.AddComponent<TweenNode> ().addParams ("scaleX", 1.5f, 1f).addParams ("scaleY", 1.5f, 1f).addParams ("alpha", 0f, 1f).setDuration (0.2f);
		}

		if (iStar >= 2) {
			m_goStar2.AddComponent<TweenNode> ().addParams ("scaleX", 1.5f, 1f).addParams ("scaleY", 1.5f, 1f).addParams ("alpha", 0f, 1f).setDuration (0.2f);
		}

		if (iStar >= 3) {
			m_goStar3.AddComponent<TweenNode> ().addParams ("scaleX", 1.5f, 1f).addParams ("scaleY", 1.5f, 1f).addParams ("alpha", 0f, 1f).setDuration (0.2f);
		}

		if (iStar >= 4) {
			m_goStar4.AddComponent<TweenNode> ().addParams ("scaleX", 1.5f, 1f).addParams ("scaleY", 1.5f, 1f).addParams ("alpha", 0f, 1f).setDuration (0.2f);
		}

		if (iStar >= 5) {
			m_goStar5.AddComponent<TweenNode> ().addParams ("scaleX", 1.5f, 1f).addParams ("scaleY", 1.5f, 1f).addParams ("alpha", 0f, 1f).setDuration (0.2f);
		}

	}

	// 抽取成功
	protected void doSuccessEffect(int iColor){
		// 一般卡
		if (iColor <= 3) {
			// Colors up to 3 show the common-card text; 4 and above show the rare-card text.
			m_goSuccessText1.AddComponent<TweenNode> ().addParams ("scaleX", 1.5f, 1f).addParams ("scaleY", 1.5f, 1f).addParams ("alpha", 0f, 1f).setDuration (0.2f);
		}
		// 稀有卡
		else {
			m_goSuccessText2.AddComponent<TweenNode> ().addParams ("scaleX", 1.5f, 1f).addParams ("scaleY", 1.5f, 1f).addParams ("alpha", 0f, 1f).setDuration (0.2f);
		}
	}

	/// <summary>
	/// Handles every tap on the draw screen. The close button exits at once, a tap during Hammer
	/// skips ahead to the reveal, and a tap during End advances; taps during Item are ignored.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt){

		// 離開UIDraw
		if (evt.Target == m_goCloseBtn) {

			// 10抽 
			if (m_jArrItem.Count > 1){
				// More than one item goes to the multi-draw summary; a single item goes straight
				// to its detail view, built from index 0.
				m_gameMain.showDrawDetailUI (m_jArrItem);
			} 
			// 1抽
			else {
				JSONObject jItem = m_jArrItem.optJSONObject (0);

				BagItemData bagItemData = new BagItemData ();
				bagItemData.m_iBagId = jItem.optInt ("bag_id");
				bagItemData.m_iAccId = jItem.optInt ("acc_id");
				bagItemData.m_itemData = ItemManager.getInstance ().getItemDataByJson( jItem.optJSONObject("item"));

				m_gameMain.showDetailUI(bagItemData);
			}

			// 離開Draw UILayerL
			Destroy (gameObject);
		}
		// 按槌動作未結束
		else if(m_drawState == DrawState.Hammer){
			m_drawState = DrawState.Item;
			doShowItem();
		} 
		// 按物品出現
		else if(m_drawState == DrawState.End){
			// 下個一物品出現
			if ((m_iItemNum += 1) <= m_jArrItem.Count - 1) {
				// The index is bumped before the test. With 10 items, the tap after index 9 makes
				// it 10, which fails ≤ 9 and exits; a single item exits on the first tap in End.
				showNextItem ();
			} 
			// 無下個物品 跳轉場景
			else {
				// 10抽 
				if (m_jArrItem.Count > 1){
					m_gameMain.showDrawDetailUI (m_jArrItem);
				} 
				// 1抽
				else {
					JSONObject jItem = m_jArrItem.optJSONObject (0);

					BagItemData bagItemData = new BagItemData ();
					bagItemData.m_iBagId = jItem.optInt ("bag_id");
					bagItemData.m_iAccId = jItem.optInt ("acc_id");
					bagItemData.m_itemData = ItemManager.getInstance ().getItemDataByJson( jItem.optJSONObject("item"));

					m_gameMain.showDetailUI(bagItemData);
				}

				// 離開Draw UILayerL
				Destroy (gameObject);
			}
		}
	}

}
