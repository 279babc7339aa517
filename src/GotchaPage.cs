/*
 * Gacha menu page. Start places four buttons to the right, registers a click listener on the page
 * object and then slides the buttons in. Clicks go to UIMain.changePage for the weapon, equipment
 * or skill draw page, or for the exchange page. GameMain and UIMain are looked up once in Start.
 */
using UnityEngine;

public class GotchaPage : MonoBehaviour
{
    public GameObject m_goWeapBtn;
    public GameObject m_goEquipBtn;
    public GameObject m_goSkillBtn;
    public GameObject m_goExchangeBtn;

    private GameMain m_gameMain;
    private UIMain m_uiMain;

    void Start ()
    {
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
        m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();

        // x = 700 is also the first value given to each posX tween in doPageIn. The buttons are
        // spaced 150 apart in y, from 750 down to 300.
        m_goWeapBtn.transform.localPosition = new Vector3(700, 750, -2);
        m_goEquipBtn.transform.localPosition = new Vector3(700, 600, -2);
        m_goSkillBtn.transform.localPosition = new Vector3(700, 450, -2);
        m_goExchangeBtn.transform.localPosition = new Vector3(700, 300, -2);

        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(new TouchEventListener.doEventCallback(doTouchCallback));

        doPageIn();
    }
	
	void Update ()
    {
		
	}


    protected void doTouchCallback (GameObject sender, TouchEvent evt)
    {
        if (evt.Target == m_goWeapBtn)
        {
            m_uiMain.changePage(UIMain.UIPage.DrawWeap);
        }
        else if (evt.Target == m_goEquipBtn)
        {
            m_uiMain.changePage(UIMain.UIPage.DrawEquip);
        }
        else if (evt.Target == m_goSkillBtn)
        {
            m_uiMain.changePage(UIMain.UIPage.DrawSkill);
        }
        else if (evt.Target == m_goExchangeBtn)
        {
            m_uiMain.changePage(UIMain.UIPage.Exchange);
        }
    }

    protected void doPageIn ()
    {
        // Each button gets a posX tween between 700 and 67 over 0.2 s with easeOutSine. Delays of
        // 0, 0.1, 0.2 and 0.3 s stagger them from top to bottom.
        m_goWeapBtn.AddComponent<TweenNode>().addParams("posX", 700, 67).setDuration(0.2f).setTransition(TweenEquations.easeOutSine);
        m_goEquipBtn.AddComponent<TweenNode>().setDelay(0.1f).addParams("posX", 700, 67).setDuration(0.2f).setTransition(TweenEquations.easeOutSine);
        m_goSkillBtn.AddComponent<TweenNode>().setDelay(0.2f).addParams("posX", 700, 67).setDuration(0.2f).setTransition(TweenEquations.easeOutSine);
        m_goExchangeBtn.AddComponent<TweenNode>().setDelay(0.3f).addParams("posX", 700, 67).setDuration(0.2f).setTransition(TweenEquations.easeOutSine);
    }



}
