/*
 * Plays an equipment upgrade result panel in stages. First, up to five resource icons from
 * m_listResData fly to one point and shrink. Next, a hammer strikes three times with a hit flash.
 * Then the upgraded item drops in with stars, a success label and an experience bar that can roll
 * over several levels. Start builds the item data from m_jItem and spawns six item buttons, and
 * tween end callbacks chain doShowRes, doHammerDown, doHammerUp, doShowItem and showNextItem.
 * Update, the tween callbacks and the touch handler share m_drawState and m_expState, so a tap can
 * skip to the reveal, then to the final experience, then close the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIUpgrade : MonoBehaviour
{
    //==========================================================
    public enum ExpState{
        None,
        Effect,
        End
    }

    /// <summary>
    /// Hammer lasts until the reveal starts; both doHammerUp and doTouchCallback move it to Item
    /// before calling doShowItem, so the reveal runs once. End is set after the item's drop tween.
    /// </summary>
    public enum DrawState{
        Hammer,
        Item,
        End
    }

    //==========================================================
    public GameObject m_goContainer;
    public GameObject m_goBG1;
    public GameObject m_goBG2;
    public GameObject m_goHammer;
    public GameObject m_goHitEffect;
    public GameObject m_goItemBtn;

    /// <summary>
    /// Created in Start and parked at 5000,5000,5000; doShowRes moves back only the slots that have
    /// list data.
    /// </summary>
    public GameObject m_goResBtn1;
    public GameObject m_goResBtn2;
    public GameObject m_goResBtn3;
    public GameObject m_goResBtn4;
    public GameObject m_goResBtn5;
    
    /// <summary>
    /// m_goStar is the row container that doStarEffect shifts by star parity; m_goStar1 to
    /// m_goStar5 are faded in one by one.
    /// </summary>
    public GameObject m_goStar;
    public GameObject m_goStar1;
    public GameObject m_goStar2;
    public GameObject m_goStar3;
    public GameObject m_goStar4;
    public GameObject m_goStar5;
    
    /// <summary>
    /// Text1 is faded in for a normal result, Text2 when m_bBigSuccess is true.
    /// </summary>
    public GameObject m_goSuccessText1;
    public GameObject m_goSuccessText2;

    /// <summary>
    /// Only the first five entries are shown; any further entries are ignored.
    /// </summary>
    public List<BagItemData> m_listResData;
    public JSONObject m_jItem;   // 该Item装备
    public bool m_bBigSuccess;
    /// <summary>
    /// Counts finished up-swings: the reveal is triggered on the second and the swing loop stops
    /// after the third.
    /// </summary>
    int m_iHitNum;
    BagItemData m_bagItemData;  // 该Item装备
    GameObject m_goItemBtnPrefab;

    // exp
    public GameObject m_goExp;
    public GameObject m_goExpBar;
    public GameObject m_goLvText;
    public GameObject m_goUpText;
    /// <summary>
    /// m_iCurTotalExp is subtracted from the item's m_fTotalExp to get the gain m_iExp. Start does
    /// not set m_iCurLv and m_iCurExp, so they keep whatever values were assigned before it runs.
    /// </summary>
    public int m_iCurTotalExp;
    public int m_iExp;
    public int m_iCurLv;
    public int m_iCurExp;
    /// <summary>
    /// Part of m_iExp already added to the bar; once it equals m_iExp, nothing more is added.
    /// </summary>
    int m_iExpAdd;
    public ExpState m_expState;
    public DrawState m_drawState;

    //==========================================================
    void Start()
    {
        // Stays hidden until showNextItem or a tap during the reveal turns it on.
        m_goExp.SetActive(false);
        JSONObject jObj = m_jItem;

        // m_jItem must be assigned before Start; bag_id, acc_id and item are read from it.
        BagItemData data = new BagItemData();
        data.m_iBagId = jObj.optInt("bag_id");
        data.m_iAccId = jObj.optInt("acc_id");
        data.m_itemData = ItemManager.getInstance().getItemDataByJson(jObj.optJSONObject("item"));
        m_bagItemData = data;

        m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");

        // 该Item装备
        GameObject go = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0, 0, 0),Quaternion.identity);
        // Each spawned button is reparented under m_goContainer before its local position and
        // scale are set, so the coordinates are container-relative. The main item sits at the top
        // at full scale, the same spot that resetItemEffect restores.
        go.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
        go.GetComponent<Transform>().localPosition = new Vector3(188, 456, -11);
        go.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
        m_goItemBtn = go;

        // res
        go = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0, 0, 0),Quaternion.identity);
        go.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
        // Resource buttons use 0.8 scale; their positions match the slot positions in doShowRes
        // and the start values of its tweens.
        go.GetComponent<Transform>().localPosition = new Vector3(216, -44, -1);
        go.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
        m_goResBtn1 = go;

        go = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0, 0, 0),Quaternion.identity);
        go.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
        go.GetComponent<Transform>().localPosition = new Vector3(30, -235, -1);
        go.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
        m_goResBtn2 = go;

        go = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0, 0, 0),Quaternion.identity);
        go.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
        go.GetComponent<Transform>().localPosition = new Vector3(409, -235, -1);
        go.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
        m_goResBtn3 = go;

        go = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0, 0, 0),Quaternion.identity);
        go.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
        go.GetComponent<Transform>().localPosition = new Vector3(100, -443, -1);
        go.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
        m_goResBtn4 = go;

        go = (GameObject)Instantiate(m_goItemBtnPrefab,new Vector3(0, 0, 0),Quaternion.identity);
        go.GetComponent<Transform>().parent = m_goContainer.GetComponent<Transform>();
        go.GetComponent<Transform>().localPosition = new Vector3(339, -443, -1);
        go.GetComponent<Transform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
        m_goResBtn5 = go;

        // The second background is moved away and made transparent until doShowItem brings it
        // forward.
        m_goBG2.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
        GeneralManager.getInstance().setColor(m_goBG2, 1, 1, 1, 0);

        // hammer
        resetItemEffect();
        // The hammer starts raised at -30 degrees, the start angle of the doHammerDown tween.
        m_goHammer.GetComponent<Transform>().Rotate(Vector3.forward, -30); // 挥起
        GeneralManager.getInstance().setColor(m_goHitEffect, 1, 1, 1, 0);

        // All five are parked first, so slots without data stay out of view after doShowRes.
        m_goResBtn1.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
        m_goResBtn2.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
        m_goResBtn3.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
        m_goResBtn4.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
        m_goResBtn5.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
        doShowRes();
        
        // listener
        gameObject.AddComponent<TouchEventListener>().
            setEventType(TouchEvent.EventType.Click).
            addCallback(doTouchCallback);
    }

    void Update()
    {
        // showNextItem sets Effect, and nothing before that moves the bar.
        if (m_expState == ExpState.None)
        {
            return;
        }

        // 动画计算
        if (m_expState == ExpState.Effect)
        {
            // Each frame adds a third of the level's need, taken from AccData, while the level-up
            // test below uses ItemManager. Example: need 300 and m_iExp 250 give frames of 100,
            // 100 and then 50, because the remaining 50 is below the step, which also switches the
            // state to End.
            int iNeed = AccData.getInstance().getExpNeedByLv(m_iCurLv) / 3;
            int iDis = m_iExp - m_iExpAdd;
            if (iDis < iNeed)
            {
                iNeed = iDis;
                m_expState = ExpState.End;
            }

            m_iExpAdd += iNeed;
            m_iCurExp += iNeed;
        }

        // Also reached by a tap; the rest of m_iExp is added in one go. In the frame where Effect
        // just switched to End, the difference is already zero.
        if (m_expState == ExpState.End)
        {
            m_iCurExp += m_iExp - m_iExpAdd;
            m_iExpAdd = m_iExp;
        }

        // 是否升级
        int iExpNeed = ItemManager.getInstance().getExpNeed(m_bagItemData.m_itemData, m_iCurLv);
        // The loop can cross several levels in one frame. Example: need 100 at every level and
        // m_iCurExp 250 give two level-ups with 50 left over, and the up text is replayed each
        // time.
        while (m_iCurExp >= iExpNeed)
        {
            m_iCurLv++;
            m_iCurExp -= iExpNeed;
            iExpNeed = ItemManager.getInstance().getExpNeed(m_bagItemData.m_itemData, m_iCurLv);

            // 升级特效
            showLvUpEffect();
        }

        // The bar's full width of 395 is scaled by the ratio of current experience to the next
        // level's need.
        GeneralManager.getInstance().scaleBar(m_goExpBar, 395f, m_iCurExp, iExpNeed);
        // The displayed level is capped at m_iMaxLv even when m_iCurLv counts past it.
        m_goLvText.GetComponent<TextMesh>().text = "等級:" + Mathf.Min(m_iCurLv, m_bagItemData.m_itemData.m_iMaxLv);
    }

    /// <summary>
    /// Returns the item button to its top position and sets the stars and both success texts to
    /// alpha 0. It is called in Start and again before each reveal, so the later fade-in tweens
    /// start from invisible.
    /// </summary>
    protected void resetItemEffect()
    {
        m_goItemBtn.GetComponent<Transform>().localPosition = new Vector3(188, 456, -11);
        GeneralManager.getInstance().setColor(m_goStar1, 1, 1, 1, 0);
        GeneralManager.getInstance().setColor(m_goStar2, 1, 1, 1, 0);
        GeneralManager.getInstance().setColor(m_goStar3, 1, 1, 1, 0);
        GeneralManager.getInstance().setColor(m_goStar4, 1, 1, 1, 0);
        GeneralManager.getInstance().setColor(m_goStar5, 1, 1, 1, 0);
        GeneralManager.getInstance().setColor(m_goSuccessText1, 1, 1, 1, 0);
        GeneralManager.getInstance().setColor(m_goSuccessText2, 1, 1, 1, 0);
    }

    /// <summary>
    /// A slot is filled only when the list has that many entries. The level, BP, cost and star
    /// sub-objects are hidden so only the sprite shows.
    /// </summary>
    protected void doShowRes()
    {
        BagItemData bagItemData = null;

        if (m_listResData.Count >= 1)
        {
            m_goResBtn1.GetComponent<Transform>().localPosition = new Vector3(216, -44, -1);
            bagItemData = m_listResData[0];
            ItemManager.getInstance().setItemSpr(m_goResBtn1, bagItemData);
            m_goResBtn1.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
            m_goResBtn1.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
            m_goResBtn1.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
            m_goResBtn1.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        }

        if (m_listResData.Count >= 2)
        {
            m_goResBtn2.GetComponent<Transform>().localPosition = new Vector3(30, -235, -1);
            bagItemData = m_listResData[1];
            ItemManager.getInstance().setItemSpr(m_goResBtn2, bagItemData);
            m_goResBtn2.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
            m_goResBtn2.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
            m_goResBtn2.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
            m_goResBtn2.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        }

        if (m_listResData.Count >= 3)
        {
            m_goResBtn3.GetComponent<Transform>().localPosition = new Vector3(409, -235, -1);
            bagItemData = m_listResData[2];
            ItemManager.getInstance().setItemSpr(m_goResBtn3, bagItemData);
            m_goResBtn3.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
            m_goResBtn3.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
            m_goResBtn3.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
            m_goResBtn3.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        }

        if (m_listResData.Count >= 4)
        {
            m_goResBtn4.GetComponent<Transform>().localPosition = new Vector3(100, -443, -1);
            bagItemData = m_listResData[3];
            ItemManager.getInstance().setItemSpr(m_goResBtn4, bagItemData);
            m_goResBtn4.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
            m_goResBtn4.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
            m_goResBtn4.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
            m_goResBtn4.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        }

        if (m_listResData.Count >= 5)
        {
            m_goResBtn5.GetComponent<Transform>().localPosition = new Vector3(339, -443, -1);
            bagItemData = m_listResData[4];
            ItemManager.getInstance().setItemSpr(m_goResBtn5, bagItemData);
            m_goResBtn5.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
            m_goResBtn5.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
            m_goResBtn5.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
            m_goResBtn5.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        }

        // Every button moves toward 316,-824 and shrinks to 0 in 0.5s, each starting 0.1s after
        // the previous one.
        m_goResBtn1.AddComponent<TweenNode>().
            addParams("posX", 216, 316)       .
            addParams("posY", -44, -824)       .
            addParams("scaleX", 0.8f, 0)       .
            addParams("scaleY", 0.8f, 0)       .
            setDuration(0.5f);

        m_goResBtn2.AddComponent<TweenNode>().
            setDelay(0.1f).                     
            addParams("posX", 30, 316).        
            addParams("posY", -235, -824).            
            addParams("scaleX", 0.8f, 0).             
            addParams("scaleY", 0.8f, 0).             
            setDuration(0.5f);

        m_goResBtn3.AddComponent<TweenNode>().
            setDelay(0.2f).                     
            addParams("posX", 409, 316).        
            addParams("posY", -235, -824).            
            addParams("scaleX", 0.8f, 0).             
            addParams("scaleY", 0.8f, 0).             
            setDuration(0.5f);

        m_goResBtn4.AddComponent<TweenNode>().
            setDelay(0.3f).                     
            addParams("posX", 100, 316).        
            addParams("posY", -443, -824).            
            addParams("scaleX", 0.8f, 0).             
            addParams("scaleY", 0.8f, 0).             
            setDuration(0.5f);

        // This tween is added even when the fifth slot has no data, and its end starts the hammer
        // about 0.9s in, whatever the list count.
        m_goResBtn5.AddComponent<TweenNode>().
            setDelay(0.4f).                     
            addParams("posX", 339, 316).        
            addParams("posY", -443, -824).            
            addParams("scaleX", 0.8f, 0).             
            addParams("scaleY", 0.8f, 0).             
            setDuration(0.5f).
            addEndCallback((gameObject)=>{
                    doHammerDown();
            });
    }

    protected void doHammerDown()
    {
        // One 0.25s downswing from -30 to 0; at impact the flash plays and the upswing starts.
        m_goHammer.AddComponent<TweenNode>().
            addParams("rotateZ", -30, 0).
            setDuration(0.25f).
            addEndCallback((gameObject)=>{
                doHitEffect();
                doHammerUp();
            });
    }

    protected void doHammerUp()
    {
        m_goHammer.AddComponent<TweenNode>().
            addParams("rotateZ", 0, -30).
            setDuration(0.25f).
            addEndCallback((gameObject)=>{
                // Trace: after swing 1 the hammer goes down again; after swing 2 the reveal fires
                // if no tap did it earlier, and the hammer goes down again; after swing 3 it
                // stops, so there are three strikes in all.
                m_iHitNum++;
                if(m_iHitNum >= 2 && m_drawState == DrawState.Hammer)
                {
                    m_drawState = DrawState.Item;
                    doShowItem();
                }
                if (m_iHitNum < 3)
                {
                    doHammerDown();
                }
            });
    }

    protected void doHitEffect()
    {
        // Alpha is set to 1 just before a tween that runs alpha 0 to 1 while the flash grows to
        // 1.7 by 1.5. The end callback sets alpha to 0, so each strike leaves no flash behind.
        GeneralManager.getInstance().setColor(m_goHitEffect, 1, 1, 1, 1);

        m_goHitEffect.AddComponent<TweenNode>().
            addParams("alpha", 0, 1).
            addParams("scaleX", 1, 1.7f).
            addParams("scaleY", 1, 1.5f).
            setDuration(0.2f).
            addEndCallback((gameObject)=>{
                GeneralManager.getInstance().setColor(m_goHitEffect, 1, 1, 1, 0);
            });
    }

    protected void doShowItem()
    {
        // TweenNode components on the panel's root object are removed through GeneralManager
        // before the reveal.
        GeneralManager.getInstance().clearComponent(gameObject, typeof(TweenNode));

        // z -10 brings the second background in front. Its 0.2s fade-in ends by calling
        // showNextItem.
        m_goBG2.GetComponent<Transform>().localPosition = new Vector3(0, 0, -10);
        m_goBG2.AddComponent<TweenNode>().
            addParams("alpha", 0, 1).
            setDuration(0.2f).
            addEndCallback((gameObject)=>{
                showNextItem();
            });
    }

    protected void showNextItem()
    {
        // The bar first shows the starting level and experience with the up text hidden, and then
        // the gain is set up.
        resetItemEffect();
        m_goExp.SetActive(true);
        GeneralManager.getInstance().setColor(m_goUpText, 1, 1, 1, 0);
        int iExpNeed = ItemManager.getInstance().getExpNeed(m_bagItemData.m_itemData, m_iCurLv);
        GeneralManager.getInstance().scaleBar(m_goExpBar, 395f, m_iCurExp, iExpNeed);

        // The gain is floored. Example: m_fTotalExp 1250.7 and m_iCurTotalExp 1000 give m_iExp
        // 250.
        m_iExp = Mathf.FloorToInt(m_bagItemData.m_itemData.m_fTotalExp - m_iCurTotalExp);
        ItemManager.getInstance().setItemSpr(m_goItemBtn,m_bagItemData);
        // From this point Update animates the bar while the item drops.
        m_expState = ExpState.Effect;
        m_goItemBtn.GetComponent<BagItemBtn>().m_goLvText.SetActive(false);
        m_goItemBtn.GetComponent<BagItemBtn>().m_goBPText.SetActive(false);
        m_goItemBtn.GetComponent<BagItemBtn>().m_goCostText.SetActive(false);
        m_goItemBtn.GetComponent<BagItemBtn>().m_goStar.SetActive(false);
        // The button is put back at the top so the drop tween from 456 to -308 starts where it
        // expects.
        m_goItemBtn.GetComponent<Transform>().localPosition = new Vector3(188, 456, -11);

        m_goItemBtn.AddComponent<TweenNode>().
            addParams("posY", 456, -308)       .
            setDuration(0.2f).
            addEndCallback((gameObject)=>{
                doStarEffect(m_bagItemData.m_itemData.m_iStar);
                // iColor is passed, but doSuccessEffect chooses the label only by m_bBigSuccess.
                doSuccessEffect(m_bagItemData.m_itemData.m_iColor);
                m_drawState = DrawState.End;
            });
    }

    protected void doStarEffect(int iStar)
    {
        // Even star counts place the row at x 370 and odd counts at 320. For example, 4 stars use
        // 370 and 3 stars use 320.
        if (iStar % 2 == 0 )
        {
            m_goStar.GetComponent<Transform>().localPosition = new Vector3(370, -140, -11);
        }
        else
        {
            m_goStar.GetComponent<Transform>().localPosition = new Vector3(320, -140, -11);
        }

        // The first iStar stars scale from 1.5 to 1 and fade in together. Zero or fewer stars
        // shows none, and more than five shows five.
        if (iStar >= 1)
        {
            m_goStar1.AddComponent<TweenNode>().
                addParams("scaleX", 1.5f, 1f).
                addParams("scaleY", 1.5f, 1f)       .
                addParams("alpha", 0, 1).
                setDuration(0.2f);
        }

        if (iStar >= 2)
        {
            m_goStar2.AddComponent<TweenNode>().
                addParams("scaleX", 1.5f, 1f).
                addParams("scaleY", 1.5f, 1f).
                addParams("alpha", 0, 1).
                setDuration(0.2f);
        }

        if (iStar >= 3)
        {
            m_goStar3.AddComponent<TweenNode>().
                addParams("scaleX", 1.5f, 1f).
                addParams("scaleY", 1.5f, 1f).
                addParams("alpha", 0, 1).
                setDuration(0.2f);
        }

        if (iStar >= 4)
        {
            m_goStar4.AddComponent<TweenNode>().
                addParams("scaleX", 1.5f, 1f).
                addParams("scaleY", 1.5f, 1f).
                addParams("alpha", 0, 1).
                setDuration(0.2f);
        }

        if (iStar >= 5)
        {
            m_goStar5.AddComponent<TweenNode>().
                addParams("scaleX", 1.5f, 1f).
                addParams("scaleY", 1.5f, 1f)       .
                addParams("alpha", 0, 1).
                setDuration(0.2f);
        }
    }

    protected void doSuccessEffect(int iColor)
    {
        // Both branches run the same 0.2s scale-and-fade tween; only the target label differs.
        if (!m_bBigSuccess)
        {
            m_goSuccessText1.AddComponent<TweenNode>().
                addParams("scaleX", 1.5f, 1f).
                addParams("scaleY", 1.5f, 1f).
                addParams("alpha", 0, 1).
                setDuration(0.2f);
        }
        else
        {
            m_goSuccessText2.AddComponent<TweenNode>().
                addParams("scaleX", 1.5f, 1f).
                addParams("scaleY", 1.5f, 1f).
                addParams("alpha", 0, 1).
                setDuration(0.2f);
        }
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        // A tap during the hammer phase jumps straight to the reveal. The hammer keeps swinging,
        // but doHammerUp no longer reveals because the state is no longer Hammer.
        if (m_drawState == DrawState.Hammer)
        {
            m_drawState = DrawState.Item;
            doShowItem();
        }
        else
        {
            // Later taps first force End, so the next Update applies all remaining experience. A
            // tap after that destroys the whole panel.
            if(m_expState != ExpState.End)
            {
                m_goExp.SetActive(true);
                m_expState = ExpState.End;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    protected void showLvUpEffect()
    {
        // Position and alpha are reset before each tween, so back-to-back level-ups restart the
        // text instead of stacking offsets. The text rises 33 units while fading in and is hidden
        // when the tween ends.
        m_goUpText.GetComponent<Transform>().localPosition = new Vector3(320, -680, -13);
        GeneralManager.getInstance().setColor(m_goUpText, 1, 1, 1, 0);

        m_goUpText.AddComponent<TweenNode>().
            addParams("posY", -680, -647).
            addParams("alpha", 0, 1).
            setDuration(0.2f).
            addEndCallback((gameObject)=>{
                GeneralManager.getInstance().setColor(m_goUpText, 1, 1, 1, 0);
            });
    }
}
