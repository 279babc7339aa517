/*
 * Animates a LOADING label, adding one more dot each second and cycling through one, two and three
 * dots.
 */
using UnityEngine;

public class RaidLoadingPage : MonoBehaviour {
	public GameObject m_goLoadingText;
	
	private float m_fLastTime;
	private int m_iStep;
	
	// Use this for initialization
	void Start () {
		m_fLastTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		float fElapsedTime = Time.time - m_fLastTime;
		if (fElapsedTime >= 1.0f) {
			m_fLastTime = Time.time;
			
			// m_iStep starts at 0, so the first tick shows one dot; after three dots it wraps back
			// to one.
			if (++m_iStep > 3) {
				m_iStep = 1;
			}
			
			string strText = "LOADING";
			for (int i = 0 ; i < m_iStep ; i++) {
				strText += ".";
			}
			
			m_goLoadingText.GetComponent<TextMesh>().text = strText;
		}
	}
}
