/*
 * Serial-code entry dialog. OnGUI opens the touch keyboard whenever m_state is Type, and Update
 * mirrors m_strSerial onto the text object every frame. Tapping the field reopens the keyboard,
 * and the enter button sends the code to the server. A successful reply or the close button
 * destroys the dialog.
 */
using UnityEngine;

/// <summary>
/// 序號兌換介面
/// </summary>
public class UISerial : MonoBehaviour
{
	#region 宣告區
	//==================== 宣告區 =======================

	public enum State
	{
		None,
		Type
	};
	
	public GameObject m_goCloseBtn; //關閉鈕
	public GameObject m_goEnterBtn; //輸入鈕
	public GameObject m_goTextBtn; //輸入欄按鈕
	public GameObject m_goSerialText; //序號文字
	
	public string m_strSerial = string.Empty; //序號
	/// <summary>
	/// The state starts as Type, so the keyboard opens on the first OnGUI without a tap.
	/// </summary>
	public State m_state = State.Type; //當前狀態
	
	private TouchScreenKeyboard m_keyboard = null; //輸入鍵盤
	private GameMain m_gameMain; //遊戲主程式
	
	#endregion
	
	#region 生命週期
	//==================== 生命週期 =======================
	
	// Use this for initialization
	void Start()
	{
		m_strSerial = "____-____-____";
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		
		//點擊穿透
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
	}
	
	// Update is called once per frame
	void Update()
	{
		m_goSerialText.GetComponent<TextMesh>().text = m_strSerial;
	}
	
	void OnGUI()
	{
		//需要輸入
		if (m_state == State.Type)
		{
			m_keyboard = TouchScreenKeyboard.Open(m_strSerial, TouchScreenKeyboardType.Default
			, false, false);
			// Switching to None at once stops OnGUI, which can run several times per frame, from
			// opening the keyboard again.
			m_state = State.None;
		}
		
		//是否輸入完成
		if (m_keyboard != null && m_keyboard.done)
		{
			// The typed text replaces the placeholder and is upper-cased, so "ab12" is sent as
			// "AB12".
			m_strSerial = m_keyboard.text.ToUpper();
			m_keyboard = null;
		}
	}
	
	#endregion
	
	#region 觸控邏輯
	//==================== 觸控統一邏輯 =======================
	
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (evt.Target == m_goTextBtn)
		{
			m_state = State.Type;
		}
		else if (evt.Target == m_goEnterBtn)
		{
			getSerialItem();
		}
		else if (evt.Target == m_goCloseBtn)
		{
			//刪除自己
			Destroy(gameObject);
		}
	}
	
	#endregion
	
	#region 後端邏輯
	//==================== 後端邏輯 =======================
	
	/// <summary>
	/// 取得序號物品（後端）
	/// </summary>
	protected void getSerialItem()
	{
		m_gameMain.showJSLoadingUI("Serial.getSerialItem");
		
		//明文
		JSONObject jObj = new JSONObject();
		jObj.Add("acc_id", AccData.getInstance().m_iAccId);
		jObj.Add("token", AccData.getInstance().m_strToken);
		jObj.Add("serial", m_strSerial);

		JSGateway.getInstance().addRequest("Serial.getSerialItem", jObj
		, (jResult) =>
		{
			//正常回覆
			if (jResult.optBoolean("is_get"))
			{
				// Only a reply with is_get closes the dialog. Any other reply leaves it open with
				// the code kept.
				m_gameMain.showFailUI("虛寶物品已寄至你的郵箱，\n請查收！");
				
				Destroy(gameObject);
			}
		});
	}
	
	#endregion
}
