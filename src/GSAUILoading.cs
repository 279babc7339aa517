/*
 * Spinner that turns the loading sprite in 45-degree steps every 0.1 seconds, eight steps per full
 * turn.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSAUILoading : MonoBehaviour{

    private float m_fPeriod = 0.1f;        // 0.1秒
    private float m_fLoadingElapseTime = 0f;
    private float m_fAngle = 0f;
    public GameObject m_goLoadingSpr;

    // Use this for initialization
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {
        float fDelta = Time.deltaTime;

        this.m_fLoadingElapseTime += fDelta;

        // Time past the period is dropped, so a 0.25 s frame still advances only one 45-degree
        // step.
        if (this.m_fLoadingElapseTime >= this.m_fPeriod)
        {
            this.m_fLoadingElapseTime = 0f;
            this.m_fAngle += 45f;

            // Wrapping at 360 keeps the angle within 0 to 315.
            if (this.m_fAngle >= 360f)
            {
                this.m_fAngle = 0f;
            }

            this.m_goLoadingSpr.GetComponent<Transform>().localRotation = Quaternion.AngleAxis(-this.m_fAngle, Vector3.forward);
        }
    }

}
