/*
 * Star-rating popup: tapping one of five star buttons lights that many stars and sends the score
 * to the gateway. A five-star score also opens the link stored in AccData. Whatever the reply, the
 * popup's container fades out over half a second and the popup is then destroyed.
 */
using UnityEngine;

public class UIRank : MonoBehaviour
{
    public GameObject m_goContain;
    public GameObject m_goStarBtn1;
    public GameObject m_goStarBtn2;
    public GameObject m_goStarBtn3;
    public GameObject m_goStarBtn4;
    public GameObject m_goStarBtn5;
    public GameObject m_goStar1;
    public GameObject m_goStar2;
    public GameObject m_goStar3;
    public GameObject m_goStar4;
    public GameObject m_goStar5;

    private void Start()
    {
        // All stars start hidden until a score is chosen.
        m_goStar1.SetActive(false);
        m_goStar2.SetActive(false);
        m_goStar3.SetActive(false);
        m_goStar4.SetActive(false);
        m_goStar5.SetActive(false);

        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
    }

    private void Update()
    {
    }

    /// <summary>
    /// Hides all five stars and then lights the first iStarNum of them; a value of 3 lights stars 1
    /// to 3. iStarNum must be from 0 to 5.
    /// </summary>
    protected void showStar(int iStarNum)
    {
        GameObject[] goStars = { m_goStar1, m_goStar2, m_goStar3, m_goStar4, m_goStar5 };
        int iRepeat = 0;
        GameObject goStar = null;

        for (iRepeat = 0; iRepeat < goStars.Length; iRepeat++)
        {
            goStar = goStars[iRepeat];
            goStar.SetActive(false);
        }

        for (iRepeat = 0; iRepeat < iStarNum; iRepeat++)
        {
            goStar = goStars[iRepeat];
            goStar.SetActive(true);
        }
    }

    protected void fadeOut()
    {
        // Tweens the container's alpha from 1 to 0 in 0.5 seconds; the end callback destroys this
        // popup's own object, not the tweened container passed in as gameObject2.
        m_goContain.AddComponent<TweenNode>().addParams("alpha", 1f, 0f).setDuration(0.5f).addEndCallback(delegate(GameObject gameObject2)
        {
            Destroy(gameObject);
        });
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_goStarBtn1)
        {
            rankScore(1);
        }
        else if (evt.Target == m_goStarBtn2)
        {
            rankScore(2);
        }
        else if (evt.Target == m_goStarBtn3)
        {
            rankScore(3);
        }
        else if (evt.Target == m_goStarBtn4)
        {
            rankScore(4);
        }
        else if (evt.Target == m_goStarBtn5)
        {
            rankScore(5);
        }
    }

    protected void rankScore(int iScore)
	{
		showStar(iScore);
		if ( iScore == 5 )
		{
			// Only a full five-star score opens the stored link, and this happens before the score
			// is sent.
			Application.OpenURL(AccData.getInstance().m_strLink);
		}
        JSONObject jPost = new JSONObject();
        jPost.Add("acc_id", AccData.getInstance().m_iAccId);
        jPost.Add("token", AccData.getInstance().m_strToken);
        jPost.Add("score", iScore);

        // The reply is not checked; any reply closes the popup.
        JSGateway.getInstance().addRequest("Login.rankScore", jPost, delegate(JSONObject jResult)
        {
            fadeOut();
        });
	}
}
