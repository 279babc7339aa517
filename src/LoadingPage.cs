/*
 * Animates a "LOADING" label once per second with one, two, then three dots, wrapping back to one.
 */
using UnityEngine;

public class LoadingPage : MonoBehaviour
{
    public GameObject m_goLoadingText;

    private float m_fLastTime;
    private int m_iStep;

    void Start ()
    {
        m_fLastTime = Time.time;
    }
	
	void Update ()
    {
        float fNow = Time.time;
        float fDiff = fNow - m_fLastTime;

        if (fDiff >= 1.0f)
        {
            m_fLastTime = Time.time;

            // The step starts at 0, so the first tick, a second after Start, shows one dot.
            if (++m_iStep > 3)
            {
                m_iStep = 1;
            }

            string strShow = "LOADING";
            for (int i = 0; i < m_iStep; i++)
            {
                strShow += ".";
            }

            m_goLoadingText.GetComponent<TextMesh>().text = strShow;
        }
    }
}
