/*
 * Runs a tutorial from a "teach" XML element as steps that each name a target the player must tap.
 * setNextStep loads a step and enters State.Find; Update then polls each frame until the target
 * exists, or uses the full-screen touch mask for "Stage", locks input to it through AccData, draws
 * the quote, cursor, mask and sprites, and enters State.Step. A click listener on the GameMain
 * object advances only in State.Step and only on the target unless the target is "Stage". After
 * the last step the listener is removed, the tutorial is recorded, callbacks run and the object
 * destroys itself.
 */
using UnityEngine;
using System;
using System.Xml;
public class UITeach : MonoBehaviour {
	public int m_iTeachId = 1;
	public GameObject m_goMsgText;
	public GameObject m_goQuote;
	public GameObject m_goCursor;
	public GameObject m_goSprContain;
	public GameObject m_goTouchMask;
	public GameObject m_goButtonMask;
	public GameObject m_goBlackMask;
	
	/// <summary>
	/// Starts at 0, so the first setNextStep loads step "1".
	/// </summary>
	int m_iCurStep;
	/// <summary>
	/// Counts every child node, so step ids must run from 1 to that count.
	/// </summary>
	int m_iTotalStep;
	
	XmlNode m_xmlStep;
	XmlNode m_xmlTeach;
	string m_strTarget;
	
	GameObject m_goTarget;
	
	/// <summary>
	/// True when the step's target is "Stage", where any tap advances.
	/// </summary>
	bool m_bStage = false;
	
	GameMain m_gameMain;
	
	doTeachEndCallback m_callback;
	
	TouchEventListener m_touchEventListener;
	
	public State m_state = State.Find;
	
	public enum State
	{
		None,
		Find,
		Step
	}
	// Use this for initialization
	void Start () {
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain> ();
		
		m_goCursor.SetActive (false);
		m_goQuote.SetActive (false);
		
		m_xmlTeach = XMLManager.getInstance().getElementById ("teach", m_iTeachId.ToString ());
		
		// Attached to GameMain so taps anywhere reach this tutorial; endTeach removes it.
		m_touchEventListener = m_gameMain.gameObject.AddComponent<TouchEventListener> ().setEventType (TouchEvent.EventType.Click).addCallback (doTouchCallback);
	
		m_iTotalStep = m_xmlTeach.ChildNodes.Count;
		
		setNextStep ();
	}
	
	public delegate void doTeachEndCallback(GameObject gameObject2);
	public void addEndCallback(doTeachEndCallback callback)
	{
		m_callback += callback;
	}
			
	/// <summary>
	/// With 3 steps, calls load ids 1, 2 and 3 and the fourth ends the tutorial; each step needs a
	/// target attribute.
	/// </summary>
	protected void setNextStep()
	{		
		m_iCurStep++;
		
		if (m_iCurStep <= m_iTotalStep) {
			m_xmlStep = XMLManager.getInstance().getElementById (m_xmlTeach, m_iCurStep.ToString ());	
			m_strTarget = m_xmlStep.Attributes["target"].Value;
			
			m_goCursor.SetActive(false);
			m_goQuote.SetActive(false);
			m_goTouchMask.SetActive (true);
			
			m_state = State.Find;
		} else {
			endTeach ();
		}

	}
	
	/// <summary>
	/// Saves the tutorial only when GameMain does not already have it.
	/// </summary>
	protected void endTeach()
	{
		
		if (m_touchEventListener != null) {
			Destroy(m_touchEventListener);
			m_touchEventListener = null; 
		}
		
		if (!m_gameMain.hasTeach (m_iTeachId)) {
			m_gameMain.saveTeach(m_iTeachId);
		}
		
		if(m_callback != null)
			m_callback(this.gameObject);
		
		Destroy (this.gameObject);
	}
	
	/// <summary>
	/// Draws the step: pos is "x,y" for the quote, cursor_pos "x,y" with cursor_rotate in degrees
	/// about z, and mask "x,y,scaleX,scaleY" for the button mask; without a mask the black mask is
	/// hidden.
	/// </summary>
	protected void setStep()
	{				
		if (m_xmlStep.Attributes["pos"] != null) {
			m_goQuote.SetActive(true);
			
			string strMsg = m_xmlStep.Attributes["msg"].Value.Replace("\\n", "\n");
			m_goMsgText.GetComponent<TextMesh>().text = strMsg;
			
			string[] arrPos = m_xmlStep.Attributes["pos"].Value.Split(',');
			m_goQuote.transform.localPosition = new Vector3(float.Parse(arrPos[0]), float.Parse(arrPos[1]), -1);
		}
		
		if (m_xmlStep.Attributes["cursor_pos"] != null) {
			m_goCursor.SetActive(true);
			
			float fRotate = float.Parse(m_xmlStep.Attributes["cursor_rotate"].Value);
			string[] arrPos = m_xmlStep.Attributes["cursor_pos"].Value.Split(',');
			
			m_goCursor.transform.rotation = Quaternion.AngleAxis(fRotate, Vector3.forward);
			m_goCursor.transform.localPosition = new Vector3(float.Parse(arrPos[0]), float.Parse(arrPos[1]), -1);
		}
		
		if (m_xmlStep.Attributes["mask"] != null) {
			m_goBlackMask.SetActive (true);
			
			string[] arrPos = m_xmlStep.Attributes["mask"].Value.Split(',');
			m_goButtonMask.transform.localPosition = new Vector3 (float.Parse(arrPos[0]), float.Parse(arrPos[1]), -1);
			m_goButtonMask.transform.localScale = new Vector3(float.Parse(arrPos[2]), float.Parse(arrPos[3]), 1);
		} else {
			m_goBlackMask.SetActive (false);
		}
		
		setSprite ();
	}
	
	/// <summary>
	/// Rebuilds the step's sprites from its child nodes, each needing name, type and pos; the z of
	/// -1, -2 and so on gives each child its own depth.
	/// </summary>
	protected void setSprite()
	{
		GeneralManager.getInstance().clearChild (m_goSprContain, typeof(TeachSprite));

		string strType = null;
		string strName = null;
		XmlNode xmlSprite = null;
		GameObject goSprite = null;
		string[] arrPos;
		
		int m;
		int n = m_xmlStep.ChildNodes.Count;
		for (m = 0; m < n; m++) {
			xmlSprite = m_xmlStep.ChildNodes.Item(m);
			
			strName = xmlSprite.Attributes["name"].Value;		
			strType = xmlSprite.Attributes["type"].Value.ToUpper ();
			arrPos = xmlSprite.Attributes["pos"].Value.Split (',');
	
			if (strType.Equals ("SPRITE")) {
				goSprite = getSpr (strName);
			} else if (strType.Equals ("TEXTURE")) {
				goSprite = getTex (strName);
			}

			goSprite.AddComponent <TeachSprite>();
			goSprite.transform.parent = m_goSprContain.transform;
			goSprite.transform.localScale = new Vector3(1, 1, 1);
			goSprite.transform.localPosition = new Vector3(float.Parse(arrPos[0]), float.Parse(arrPos[1]), -(m+1));
		}
	}
	
	/// <summary>
	/// Loads the sprite from Resources under Textures/UIStory.
	/// </summary>
	protected GameObject getTex(string strName)
	{
		GameObject goObj = new GameObject (strName);
		goObj.layer = LayerMask.NameToLayer ("Teach");
		goObj.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite> ("Textures/UIStory/" + strName);
		
		return goObj;
	}
	
	/// <summary>
	/// Wraps a child named "Sprite" whose GameSprite gets the name and the "still" action.
	/// </summary>
	protected GameObject getSpr(string strName)
	{		
		GameObject goObj = new GameObject (strName);
		goObj.layer = LayerMask.NameToLayer ("Teach");
		
		GameObject goSprite = new GameObject ("Sprite");	
		goSprite.layer = LayerMask.NameToLayer ("Teach");
		goSprite.AddComponent<SpriteRenderer> ().sprite = null;	
		GameSprite gameSprite = goSprite.AddComponent<GameSprite>();
		gameSprite.m_strName = strName;
		gameSprite.m_strAction = "still";
		goSprite.transform.parent = goObj.transform;
		goSprite.transform.localScale = new Vector3(1, 1, 1);
		goSprite.transform.localPosition = new Vector3(0, 0, 0);
		
		return goObj;
	}
	// Update is called once per frame
	void Update () {
		
		// GameObject.Find is retried every frame until the target exists, so a step can wait for
		// its object to appear.
		if (m_state == State.Find) {
			m_bStage = m_strTarget.Equals ("Stage");
			if (m_bStage) {
				m_goTarget = m_goTouchMask;			
			} else {
				m_goTarget = GameObject.Find (m_strTarget);
				
				if (m_goTarget == null) {
					return;
				}
				
				m_goTouchMask.SetActive (false);
			}

			// Passes the target to AccData as its lock button.
			AccData.getInstance ().m_goLockBtn = m_goTarget;
			
			setStep ();
			m_state = State.Step;
		}

		
	}
	
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (m_state != State.Step)
			return;

		// Taps on these confirm and fail buttons never advance a step.
		if (evt.Target.name.Equals ("UIConfirm/EnterBtn") || 
		evt.Target.name.Equals ("UIConfirm/CancelBtn") || 
		evt.Target.name.Equals ("UIFail/EnterBtn")) {
			return;	
		}
		
		if (m_bStage || evt.Target == m_goTarget) {
			setNextStep ();
		}
		
	}
	
}
