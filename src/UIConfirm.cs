/*
 * A confirmation dialog: Start lays out the message, raising the text for each extra line and
 * placing a point icon where a [P] marker appears. A click on the enter or cancel button passes
 * true or false to every callback added with addCallback, then destroys the dialog. Text is
 * measured by temporarily writing it into the message TextMesh and reading the combined renderer
 * bounds.
 */
using UnityEngine;

/// <summary>
/// UI確認物件。
/// </summary>
public class UIConfirm:MonoBehaviour
{ 
	public string m_strMsg;
	public GameObject m_goPointIcon;
	public GameObject m_goMsgText;
	public GameObject m_goEnterBtn;
	public GameObject m_goCancelBtn;
	public delegate void doConfirmCallback(GameObject gameObject, bool bConfirm);
	/// <summary>
	/// Multicast delegate: addCallback appends with +=, so every added handler is invoked.
	/// </summary>
	private doConfirmCallback m_callback;

	void Start()
	{
		m_goPointIcon.SetActive(false);
		// A null message leaves the text empty and the point icon hidden.
		if (m_strMsg != null) {
			m_strMsg = GeneralManager.getInstance().breakLine(m_strMsg, 12);
			string[] arrStrMsg = m_strMsg.Split(new char[]{'\n'});
			// Raises the text 18 units for each line after the first; three lines give y = -68 +
			// 36 = -32.
			m_goMsgText.transform.localPosition = new Vector3(242, -68 + (arrStrMsg.Length - 1) * 18, -1f);
			if (m_strMsg.Contains("[P]")) {
				// Only the text before the first [P] decides where the icon goes.
				string[] arrStr = m_strMsg.Split(new string[]{"[P]"}, System.StringSplitOptions.None);
				string strStart = arrStr[0];
				Vector2 vStartSize = this.getStartSize(strStart);
				// Each marker becomes four spaces, which leaves a gap where the icon is drawn.
				m_strMsg = m_strMsg.Replace("[P]", "    ");
				// getStartSize overwrote the TextMesh while measuring, so the full text is
				// restored before the rectangle is read.
				m_goMsgText.GetComponent<TextMesh>().text = m_strMsg;
				Rect rcMsgView = this.get2DRenderRect(m_goMsgText);
				m_goPointIcon.SetActive(true);
				// The icon's x is the text's left edge plus the width of the last line before the
				// marker, and its y is the text's top minus the height of all lines up to the
				// marker.
				m_goPointIcon.transform.localPosition = new Vector3(rcMsgView.x + vStartSize.x, rcMsgView.y - vStartSize.y, -3);
			}
			m_goMsgText.GetComponent<TextMesh>().text = m_strMsg;
		} else {
			m_goMsgText.GetComponent<TextMesh>().text = string.Empty;
		}
		gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(this.doTouchCallback);
	}

	protected Vector2 getStartSize(string strStart)
	{
		Rect rcSize = new Rect();
		// Each line is rendered alone to measure it: heights add up, while the width comes from
		// the last line only. Two lines of height 20 give a height of 40 and the second line's
		// width.
		string[] arrLine = strStart.Split(new char[]{'\n'});
		int i = 0;
		float fHeight = 0;
		string strLine = null;
		int l = arrLine.Length;
		for (i = 0; i < l; i ++) {
			strLine = arrLine[i];
			m_goMsgText.GetComponent<TextMesh>().text = strLine;
			rcSize = this.get2DRenderRect(m_goMsgText);
			fHeight += rcSize.height;
		}
		return new Vector2(rcSize.width, fHeight);
	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Merges the bounds of all child renderers, drops z and converts the corners into the parent's
	/// local space; x is the left edge and y the top edge. With no renderers it returns an empty
	/// Rect.
	/// </summary>
	public Rect get2DRenderRect(GameObject gameObject)
	{    
		Renderer[] arrRenderers = gameObject.GetComponentsInChildren<Renderer>();
		int iLength = arrRenderers.Length;
		Rect rcRect = new Rect();
		if (iLength > 0) {
			Bounds rcBounds = arrRenderers[0].bounds;
			int i = 0;
			for (i = 1; i < iLength; i++) {
				rcBounds.Encapsulate(arrRenderers[i].bounds);
			}
			Transform transParent = gameObject.transform.parent;
			Vector3 vMin = new Vector3(rcBounds.min.x, rcBounds.min.y, 0);
			Vector3 vMax = new Vector3(rcBounds.max.x, rcBounds.max.y, 0);
			vMin = transParent.InverseTransformPoint(vMin);
			vMax = transParent.InverseTransformPoint(vMax);
			rcRect = new Rect(vMin.x, vMax.y, vMax.x - vMin.x, vMax.y - vMin.y);
		}
		return rcRect;
	}

	/**
	 * Bounds 轉 Rect (移除 z 座標資訊)
	 */
	protected Rect getBoundsWidth(Transform transform, Bounds rcBounds)
	{
		// Same corner conversion as get2DRenderRect, but against the given transform, with the
		// width and height taken as absolute values.
		Vector3 vMin = transform.InverseTransformPoint(new Vector3(rcBounds.min.x, rcBounds.min.y, 0));
		Vector3 vMax = transform.InverseTransformPoint(new Vector3(rcBounds.max.x, rcBounds.max.y, 0));
		Rect brRect = new Rect();
    	brRect.x = vMin.x;
		brRect.y = vMax.y;
    	brRect.width = Mathf.Abs(vMax.x - vMin.x);
    	brRect.height = Mathf.Abs(vMax.y - vMin.y);
		return brRect;
	}

	/// <summary>
	/// 觸擊事件處理。
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="evt">Evt.</param>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		// While no callback is registered a click does nothing and the dialog stays open;
		// otherwise the callbacks run before the dialog is destroyed.
		if (evt.Target == m_goEnterBtn) {
			if (m_callback != null) {
				m_callback(gameObject, true);
				Destroy(gameObject);
			}
		} else if (evt.Target == m_goCancelBtn) {
			if (m_callback != null) {
				m_callback(gameObject, false);
				Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// 加入回呼。
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void addCallback(doConfirmCallback callback)
	{
		m_callback += callback;
	}
}
