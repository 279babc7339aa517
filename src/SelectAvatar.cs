/*
 * Avatar picker that steps through avatar ids 1 to 4, skipping characters the account lacks, and
 * stores each change in AccData.m_iCharId. A tap anywhere other than prev and next reports the
 * current id to the registered callbacks once, then drops them.
 */
using UnityEngine;

public class SelectAvatar : MonoBehaviour {
	
	public delegate void doAvatarCallback( GameObject gameObject2, int iAvatarId );
	
	public int m_iAvatarId;
	
	public GameObject m_goPrevBtn;
	public GameObject m_goNextBtn;
	public GameObject m_goAvatar;
	
	protected doAvatarCallback m_callback;
	
	void Start(){
		
		this.gameObject.AddComponent<TouchEventListener>()
						.setEventType(TouchEvent.EventType.Click)
						.addCallback(doTouchCallback);
	}
	
	public void setAvatar( int iAvatarId ){
		
		changeAvatar( iAvatarId );
	}
	
	public void addAvatarCallback(doAvatarCallback callback) {
		m_callback += callback;
	}
	
	void Update() {
		
	}
	
	protected void changePrev(){

		// Steps backward with wraparound, skipping ids whose character flag is false; for example
		// from 1, 0 wraps to 4, and without character 4 it becomes 3.
		int iPrevAvatarId = m_iAvatarId - 1;
		
		if(iPrevAvatarId < 1) iPrevAvatarId = 4;
		if(iPrevAvatarId == 4 && !AccData.getInstance().m_bChar4) iPrevAvatarId = 3;
		if(iPrevAvatarId == 3 && !AccData.getInstance().m_bChar3) iPrevAvatarId = 2;
		if(iPrevAvatarId == 2 && !AccData.getInstance().m_bChar2) iPrevAvatarId = 1;
		if(iPrevAvatarId == 1 && !AccData.getInstance().m_bChar1) iPrevAvatarId = 4;
		
		changeAvatar( iPrevAvatarId );
	}
	
	protected void changeNext(){
			
		// Steps forward with wraparound; for example from 4, 5 wraps to 1, and without character 1
		// it becomes 2.
		int iNextAvatarId = m_iAvatarId + 1;
		
		if(iNextAvatarId > 4) iNextAvatarId = 1;
		if(iNextAvatarId == 1 && !AccData.getInstance().m_bChar1) iNextAvatarId = 2;
		if(iNextAvatarId == 2 && !AccData.getInstance().m_bChar2) iNextAvatarId = 3;
		if(iNextAvatarId == 3 && !AccData.getInstance().m_bChar3) iNextAvatarId = 4;
		if(iNextAvatarId == 4 && !AccData.getInstance().m_bChar4) iNextAvatarId = 1;
		
		changeAvatar( iNextAvatarId );
	}
	
	protected void changeAvatar(int iNextAvatarId){
		
		m_iAvatarId = iNextAvatarId;
		AccData.getInstance().m_iCharId = m_iAvatarId;
		
		m_goAvatar.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIRaid/avatar" + m_iAvatarId);
	}
	
	protected void doTouchCallback( GameObject sender, TouchEvent evt) {
		
		if(evt.Target == m_goPrevBtn){
			changePrev();
		}else if(evt.Target == m_goNextBtn){
			changeNext();
		}else {
			if (m_callback != null) {
				m_callback(this.gameObject, m_iAvatarId);
			}
			// Cleared after firing, so each callback added runs for one confirm only.
			m_callback = null;
		}
	}
}
