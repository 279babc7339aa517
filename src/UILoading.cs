/*
 * Runs the same once-per-second "LOADING" dot cycle as the other loading screens, with one to
 * three dots.
 */
using UnityEngine;

public class UILoading : MonoBehaviour
{
    public GameObject m_goLoadingText;

    /// <summary>
    /// Public, and never read inside this class.
    /// </summary>
    public string m_strMethod;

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
            if (++m_iStep > 3)
            {
                m_iStep = 1;
            }

            string strShow = "LOADING";
            for (int i=0; i<m_iStep; i++)
            {
                strShow += ".";
            }

            m_goLoadingText.GetComponent<TextMesh>().text = strShow;
        }
    }
}
