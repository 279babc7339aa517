/*
 * Loading screen for data downloads. Every second it cycles the "LOADING" dots. While ObbManager
 * is in the Download state with a positive total, it shows the bar, writes a progress/total label
 * and scales the bar through GeneralManager.scaleBar with 499.
 */
using UnityEngine;

public class UIObb : MonoBehaviour
{
    public GameObject m_goLoadingBar;
    public GameObject m_goUpdateText;
    public GameObject m_goBar;
    public GameObject m_goLoadingText;


    private float m_fLastTime;
    private int m_iStep;

    void Start ()
    {
        // The bar stays hidden until a positive total is reported, and nothing here hides it
        // again.
        m_goLoadingBar.SetActive(false);

        m_fLastTime = Time.time;
        m_goUpdateText.GetComponent<TextMesh>().text = string.Empty;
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

        if (ObbManager.getInstance().m_obbState == ObbManager.ObbState.Download)
        {
            int iNum = ObbManager.getInstance().getTotalNum();
            // A total of 0 or less leaves the bar and label untouched.
            if (iNum > 0)
            {
                m_goLoadingBar.SetActive(true);

                int iProgress = ObbManager.getInstance().getProgress();

                m_goUpdateText.GetComponent<TextMesh>().text = "資料載入中..." + iProgress + "/" + iNum;
                GeneralManager.getInstance().scaleBar(m_goBar, 499, iProgress, iNum);
            }
        }
    }
}
