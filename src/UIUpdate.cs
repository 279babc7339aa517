/*
 * Update-download screen that uses the same dot cycle as UIObb but reads progress from
 * UpdateManager. In the Download state with a positive total, it reveals the bar, writes a
 * progress/total label and scales the bar through GeneralManager.scaleBar with 499.
 */
using UnityEngine;

public class UIUpdate : MonoBehaviour
{
    public GameObject m_goLoadingBar;
    public GameObject m_goUpdateText;
    public GameObject m_goBar;
    public GameObject m_goLoadingText;


    private float m_fLastTime;
    private int m_iStep;

    void Start ()
    {
        m_goLoadingBar.SetActive(false);

        m_fLastTime = Time.time;
        // The label starts empty and is written only once a positive total appears.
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

        if (UpdateManager.getInstance().m_updateState == UpdateManager.UpdateState.Download)
        {
            int iNum = UpdateManager.getInstance().getTotalNum();
            // The check on the total keeps the bar and label unchanged until the manager reports a
            // total above 0.
            if (iNum > 0)
            {
                m_goLoadingBar.SetActive(true);

                int iProgress = UpdateManager.getInstance().getProgress();

                m_goUpdateText.GetComponent<TextMesh>().text = "資料更新中..." + iProgress + "/" + iNum;
                GeneralManager.getInstance().scaleBar(m_goBar, 499, iProgress, iNum);
            }
        }
    }
}
