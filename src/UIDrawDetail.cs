/*
 * Lists every drawn card in m_jArrItem as a DrawItemBar row while the main scene is hidden. Rows
 * are stacked 120 units apart, so index 3 sits at y -360. Tapping a row opens that card's detail
 * through GameMain; the enter button shows the main scene again and destroys this screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDrawDetail : MonoBehaviour
{
	public JSONArray m_jArrItem; // 10張卡
	public GameObject m_goContain; // 容器
	public GameObject m_goEnterBtn;// 離開按鈕

	private GameObject m_goDrawItemBarPrefab; // Prefab

	// 遊戲主控件
	private GameMain m_gameMain;

	private void Start () {
		// 遊戲主控件
		m_gameMain = GameConfig.getInstance ().Stage.GetComponent<GameMain> ();

		// 關閉場景
		m_gameMain.m_goMainScene.SetActive (false);


		// Prefab
		m_goDrawItemBarPrefab = Resources.Load<GameObject>("Prefabs/UIDraw/DrawItemBar");

		GameObject goDrawItemBar = null;
		DrawItemBar pDrawItemBar = null;
		JSONObject jItem = null;
		for (int i = 0,iMax=m_jArrItem.Count; i < iMax; ++i) {

			jItem = m_jArrItem.optJSONObject (i);
			goDrawItemBar = (GameObject)Instantiate(m_goDrawItemBarPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			goDrawItemBar.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
			goDrawItemBar.GetComponent<Transform>().localPosition = new Vector3 (60f, i * -120f , 0f);
			goDrawItemBar.GetComponent<Transform>().localScale = new Vector3 (1f,1f,1f);
			pDrawItemBar = goDrawItemBar.GetComponent<DrawItemBar> ();
			// This is set right after Instantiate, before the bar's Start runs and reads it.
			pDrawItemBar.m_jItem = jItem;
		}


		gameObject.AddComponent<TouchEventListener> ().setEventType(TouchEvent.EventType.Click).addCallback (doTouchCallback);
	}
		
	protected void doTouchCallback(GameObject sender, TouchEvent evt){
		if (evt.Target == m_goEnterBtn) {
			// 開啟場景
			m_gameMain.m_goMainScene.SetActive (true);

			// 離開DrawDetail UILayerL
			Destroy (gameObject);
		} else {
			DrawItemBar pDrawItemBar = evt.Target.GetComponent<DrawItemBar> ();
			// Taps on anything without a DrawItemBar, such as the background, do nothing.
			if (pDrawItemBar != null) {
				m_gameMain.showDetailUI (pDrawItemBar.m_bagItemData);

			}
		}
	}

}
