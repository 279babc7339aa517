/*
 * Drives the battle screen's overlay: hit-point and resource bars, a switcher for the other team
 * members, cooldown dials, the stage rule and timer, money and card counts, buff icons, and an
 * edge arrow that points to the boss or exit. Update stays idle until the battle, map, player and
 * monster components all report Ready. It then caches their sprites once, creates a single pulsing
 * tag, and after that refreshes every display each frame. Nearly all data is read from the AccData
 * singleton. Clicks on the back and map buttons pause GameBattle while a menu is open.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Expects every public GameObject to be assigned in the scene, since Start and updateStatusText
/// dereference them without checks.
/// </summary>
public class UIBattle : MonoBehaviour {
	/// <summary>
	/// Init means the cached sprites and tag have not been set up yet. Update switches to Ready
	/// once, after the other battle components are ready.
	/// </summary>
	public enum State {
		Init,
		Ready,
	}

	public enum BossState {
		Init,
		Effect,
		Ready,
	}

    public GameObject m_goBattle;
    public GameObject m_goJoystick;
    public GameObject m_goStick;

    public GameObject m_goBackBtn;

    public GameObject m_goCharBtn1;
    public GameObject m_goCharBtn2;
    public GameObject m_goCharBtn3;
    public GameObject m_goCharBtn4;

    public GameObject m_goCharBG1;
    public GameObject m_goCharBG2;
    public GameObject m_goCharBG3;
    public GameObject m_goCharBG4;

    public GameObject m_goCharHpBar2;
    public GameObject m_goCharHpBar3;
    public GameObject m_goCharHpBar4;
    public GameObject m_goCharMpBar2;
    public GameObject m_goCharMpBar3;
    public GameObject m_goCharMpBar4;

    public GameObject m_goMapBtn;
    public GameObject m_goTimerText;

    public GameObject m_goHpBar;
    public GameObject m_goMpBar;
    public GameObject m_goBossHp;
    public GameObject m_goBossBar;

    public GameObject m_goCardText;
    public GameObject m_goMoneyText;

    public GameObject m_goSelectChar;
    
    public GameObject m_goStaticText1;
    public GameObject m_goStaticText2;
    public GameObject m_goStatusText1;
    public GameObject m_goStatusText2;

    public GameObject m_goCD1;
    public GameObject m_goCD2;
    public GameObject m_goCD3;
    public GameObject m_goCD4;

    public GameObject m_goCDText1;
    public GameObject m_goCDText2;
    public GameObject m_goCDText3;
    public GameObject m_goCDText4;

    public GameObject m_goCDSpr1;
    public GameObject m_goCDSpr2;
    public GameObject m_goCDSpr3;
    public GameObject m_goCDSpr4;

    public GameObject m_goTagScene;

    /// <summary>
    /// Copied from GameMap during the first ready frame. doTraceBossTag uses it to aim at the
    /// centre of the last room when that room is cleared and no boss sprite exists.
    /// </summary>
    protected RoomData m_lastRoomData;

    protected GameMain m_gameMain; 
    protected GameBattle m_gameBattle;
    protected GameMap m_gameMap;
    protected PlayerMap m_playerMap;
    protected MonsterMap m_monsterMap;

    /// <summary>
    /// These three sprite references are copied once in Update's Init branch. The boss and exit
    /// ones may stay null, and the trace methods test for that.
    /// </summary>
    protected GameObject m_goPlayerSpr;
    protected GameObject m_goBossSpr;
    protected GameObject m_goExitSpr;
    
    protected GameObject m_goBossTagSpr;
    protected GameObject m_goBossTagSprPrefab;

    protected GameObject m_goExitTagSpr;
    protected GameObject m_goExitTagSprPrefab;

    protected GameObject m_goBuffIconSprPrefab; 

    public GameObject m_goBuffContain;
    public GameObject m_goMonsterNumText;

    public GameObject m_goMainRule;
    public GameObject m_goSubRule;
    public GameObject m_goRuleText1;
    public GameObject m_goRuleText2;
    public GameObject m_goRuleText3;
    public GameObject m_goRuleDone1;
    public GameObject m_goRuleDone2;
    public GameObject m_goRuleDone3;

    /// <summary>
    /// Copied from GameMap once. It converts room cell coordinates to positions in the boss-tag
    /// calculation.
    /// </summary>
    protected float m_fCellSize;
    public BossState m_bossState = BossState.Init;

    public GameObject m_goUIQuote;
    public GameObject m_goQuoteText;

    public State m_state = State.Init;

    /// <summary>
    /// Loads the tag and buff-icon prefabs from Resources and hides the rule-done markers, sub
    /// rule, quote and boss HP bar. It parks the four cooldown overlays at the far offset that
    /// updateStatusText also uses when no cooldown runs, and looks up the battle components under
    /// m_goBattle. The click listener is attached to this object, so doTouchCallback receives every
    /// click and tells buttons apart by evt.Target.
    /// </summary>
    void Start () {
        m_goExitTagSprPrefab = (GameObject)Resources.Load("Prefabs/World/ExitTagSpr", typeof(GameObject));
        m_goBossTagSprPrefab = (GameObject)Resources.Load("Prefabs/World/BossTagSpr", typeof(GameObject));
  
        m_goBuffIconSprPrefab = (GameObject)Resources.Load("Prefabs/World/BuffIconSpr", typeof(GameObject));

        m_goRuleDone1.SetActive(false);
        m_goRuleDone2.SetActive(false);
        m_goRuleDone3.SetActive(false);
        m_goSubRule.SetActive(false);
        m_goUIQuote.SetActive(false);
        m_goCD1.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
        m_goCD2.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
        m_goCD3.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
        m_goCD4.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
        m_goBossHp.SetActive(false);
        m_gameBattle = m_goBattle.GetComponentInChildren<GameBattle>();
        m_monsterMap = m_goBattle.GetComponentInChildren<MonsterMap>();
        m_gameMap = m_goBattle.GetComponentInChildren<GameMap>();
        m_playerMap = m_goBattle.GetComponentInChildren<PlayerMap>();
        // The GameMain comes from the Stage object held by the GameConfig singleton, not from
        // m_goBattle.
        m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();

        gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Click).addCallback(doTouchCallback);
    }

    /// <summary>
    /// GameBattle may be Ready or End, but GameMap, PlayerMap and MonsterMap must each be Ready.
    /// Until then this method returns early, so none of the displays change.
    /// </summary>
    void Update () {
        if (m_gameBattle.m_state != GameBattle.State.Ready && m_gameBattle.m_state != GameBattle.State.End) {
            return;
        }
        if (m_gameMap.m_state != GameMap.State.Ready) {
            return;
        }
        if (m_playerMap.m_state != PlayerMap.State.Ready) {
            return;
        }
        if (m_monsterMap.m_state != MonsterMap.State.Ready) {
            return;
        }
        // Runs once. It caches the sprites, creates at most one tag, and selects the current
        // character so the bars are filled before the per-frame refresh starts.
        if (m_state == State.Init) {
            m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
            m_goBossSpr = m_monsterMap.m_goBossSpr;
            m_goExitSpr = m_gameMap.m_goExitSpr;
            m_lastRoomData = m_gameMap.m_lastRoomData;
            m_fCellSize = m_gameMap.m_fCellSize;
            // The boss tag has priority: it is made when a boss sprite exists or the last room is
            // cleared. The exit tag is made only when neither holds. If no exit sprite exists
            // either, no tag is created, and both trace methods then return early.
            if (m_goBossSpr != null || AccData.getInstance().m_bClearLastRoom) {
                GameObject goBossTagSpr = (GameObject)Instantiate(m_goBossTagSprPrefab, new Vector3(
                    0,
                    0,
                    0
                ), Quaternion.identity);
                goBossTagSpr.transform.parent = m_goTagScene.transform;
                goBossTagSpr.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                goBossTagSpr.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                updateTagBGSpr(goBossTagSpr, false);
                m_goBossTagSpr = goBossTagSpr;
            } else if (m_goExitSpr != null) {
                GameObject goExitTagSpr = (GameObject)Instantiate(m_goExitTagSprPrefab, new Vector3(
                    0,
                    0,
                    0
                ), Quaternion.identity);
                goExitTagSpr.transform.parent = m_goTagScene.transform;
                goExitTagSpr.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                goExitTagSpr.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                updateTagBGSpr(goExitTagSpr, false);
                m_goExitTagSpr = goExitTagSpr;
            }
            // changeChar writes the id back to AccData and runs updateStatusText, so the first
            // frame is already drawn for the stored character.
            changeChar(AccData.getInstance().m_iCharId);
            m_state = State.Ready;
        }
        if (m_state == State.Ready) {
            updateStatusText();
            doTraceBossTag();
            doTraceExitTag();
            updateMonsterNum();
        }
	}
    
    /// <summary>
    /// Fades the tag's alpha between 1 and 0.3 over 0.8 seconds. The end callback calls this method
    /// again with the flag flipped, which gives an endless pulse: false fades 1 to 0.3, then true
    /// fades 0.3 to 1, and so on. Each leg adds a new TweenNode component to the tag.
    /// </summary>
    protected void updateTagBGSpr (GameObject goTagBGSpr, bool bVisible) {
        goTagBGSpr.AddComponent<TweenNode>().addParams(
            "alpha", (bVisible) ? 0.3f : 1f, (bVisible) ? 1f : 0.3f
        ).setDuration(0.8f).addEndCallback((GameObject gameObject2) => {
            updateTagBGSpr(goTagBGSpr, !bVisible);
        });
    }

    /// <summary>
    /// Reads the count from AccData each frame and writes it to the label.
    /// </summary>
    protected void updateMonsterNum () {
        int iMonsterNum = AccData.getInstance().m_iMonsterNum;
        m_goMonsterNumText.GetComponent<TextMesh>().text = iMonsterNum.ToString();
        
    }

    /// <summary>
    /// Shows the exit tag only when the exit is more than 512 units from the player. It then places
    /// the tag 70 units from the joystick in the exit's direction and rotates its arrow to match. Y
    /// is negated on both positions before subtracting. For example, player (0,0) and exit (600,0)
    /// give vec3 (600,0) with magnitude 600, so the tag is shown at the joystick plus (70,0).
    /// </summary>
    protected void doTraceExitTag () {
        if (m_goExitSpr == null || m_goExitTagSpr == null) {
            return;
        }

        Vector3 vec3CenterPos = m_goPlayerSpr.transform.localPosition;
        vec3CenterPos = new Vector3(vec3CenterPos.x, -vec3CenterPos.y, 0.0f);
        Vector3 vec3WorldPos = Vector3.zero;
        if (m_goExitSpr != null) {
            vec3WorldPos = m_goExitSpr.transform.localPosition;
            vec3WorldPos = new Vector3(vec3WorldPos.x, -vec3WorldPos.y, 0.0f);
        }

        // The offset runs from the player to the exit. The 512 threshold below is compared against
        // this distance in the same local units.
        Vector3 vec3 = VectorMath.getInstance().minus(vec3WorldPos, vec3CenterPos);
        float fMagnitude = VectorMath.getInstance().magnitude(vec3);
        bool bIsSide = false;
        if (fMagnitude > 512.0f) {
            bIsSide = true;
        }
        if (bIsSide) {
            m_goExitTagSpr.SetActive(true);
            Vector3 vec3Y = new Vector3(0.0f, -1.0f, 0.0f);
            // The angle is measured against (0,-1). Its sign is taken from x, so targets on the
            // left and right rotate the arrow in opposite directions.
            float fAngle = VectorMath.getInstance().angle(vec3, vec3Y);
            if (vec3.x < 0.0f) {
                fAngle = -fAngle;
            }
            vec3 = VectorMath.getInstance().normalize(vec3);
                        
            // The joystick's world position is converted into the tag scene's local space, because
            // the tag's localPosition is set relative to that parent.
            Vector3 vec3JoystickPos = m_goTagScene.transform.InverseTransformPoint(m_goJoystick.transform.position);
            vec3JoystickPos = new Vector3(vec3JoystickPos.x, vec3JoystickPos.y, 0.0f);

            Vector3 vec3TagPos = new Vector3(vec3JoystickPos.x, vec3JoystickPos.y, 0.0f);
            vec3TagPos.x += vec3.x * 70.0f;
            // y is subtracted because vec3 was built from y-negated positions. This turns the
            // direction back into the tag scene's y orientation.
            vec3TagPos.y -= vec3.y * 70.0f;
            m_goExitTagSpr.transform.localPosition = new Vector3(
                vec3TagPos.x,
                vec3TagPos.y,
                0.0f
            );

            WorldTag worldTag = m_goExitTagSpr.GetComponent<WorldTag>();
            worldTag.m_goArrowSpr.transform.rotation = Quaternion.AngleAxis(-fAngle, Vector3.forward);
        } else {
            m_goExitTagSpr.SetActive(false);
        }
    }

    /// <summary>
    /// Works the same way as doTraceExitTag, but the target is either the boss sprite or the centre
    /// of the last room when that room is cleared. When neither exists it returns before touching
    /// m_goBossTagSpr.
    /// </summary>
    protected void doTraceBossTag () {
        if (m_goBossSpr == null && !AccData.getInstance().m_bClearLastRoom) {
            return;
        }

        Vector3 vec3CenterPos = m_goPlayerSpr.transform.localPosition;
        vec3CenterPos = new Vector3(vec3CenterPos.x, -vec3CenterPos.y, 0.0f);
        Vector3 vec3WorldPos = Vector3.zero;

        if (m_goBossSpr != null) {
            vec3WorldPos = m_goBossSpr.transform.localPosition;
            vec3WorldPos = new Vector3(vec3WorldPos.x, -vec3WorldPos.y, 0.0f);
        } else if (AccData.getInstance().m_bClearLastRoom) {
            // The room centre is found in cells and then scaled. For example, X=10, W=4, Y=5, H=2
            // with a cell size of 32 gives (12*32, 6*32) = (384, 192). Unlike the boss branch, y
            // is not negated here, while the player's y above is.
            vec3WorldPos = new Vector3(
                (m_lastRoomData.m_iRoomX + m_lastRoomData.m_iRoomW / 2.0f) * m_fCellSize,
                (m_lastRoomData.m_iRoomY + m_lastRoomData.m_iRoomH / 2.0f) * m_fCellSize,
                0.0f
            );
        }

        Vector3 vec3 = VectorMath.getInstance().minus(vec3WorldPos, vec3CenterPos);
        float fMagnitude = VectorMath.getInstance().magnitude(vec3);

        bool bIsSide = false;
        if (fMagnitude > 512.0f) {
            bIsSide = true;
        }
        if (bIsSide) {
            m_goBossTagSpr.SetActive(true);
            Vector3 vec3Y = new Vector3(0.0f, -1.0f, 0.0f);
            float fAngle = VectorMath.getInstance().angle(vec3, vec3Y);
            if (vec3.x < 0.0f) {
                fAngle = -fAngle;
            }
            vec3 = VectorMath.getInstance().normalize(vec3);
                        
            Vector3 vec3JoystickPos = m_goTagScene.transform.InverseTransformPoint(m_goJoystick.transform.position);
            vec3JoystickPos = new Vector3(vec3JoystickPos.x, vec3JoystickPos.y, 0.0f);

            Vector3 vec3TagPos = new Vector3(vec3JoystickPos.x, vec3JoystickPos.y, 0.0f);
            vec3TagPos.x += vec3.x * 70.0f;
            vec3TagPos.y -= vec3.y * 70.0f;
            m_goBossTagSpr.transform.localPosition = new Vector3(
                vec3TagPos.x,
                vec3TagPos.y,
                0.0f
            );

            WorldTag worldTag = m_goBossTagSpr.GetComponent<WorldTag>();
            worldTag.m_goArrowSpr.transform.rotation = Quaternion.AngleAxis(-fAngle, Vector3.forward);
        } else {
            m_goBossTagSpr.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the buff row from scratch on every call. It first removes the existing
    /// WorldBuffIcon children, then adds support buffs followed by the current player's buffs. Both
    /// loops share iBuffCount, so the icons fill one grid five wide. Entries without a matching
    /// sprite asset are skipped and do not use a grid slot.
    /// </summary>
    protected void showBuffIcon () {
        GeneralManager.getInstance().clearChild(m_goBuffContain, typeof(WorldBuffIcon));

        GameObject goBuffIcon;
        WorldBuffIcon worldBuffIcon = null;
        int i = 0;
        int iBuffCount = 0;
        int row = 0;
        int col = 0;
        // Used as the column count of the icon grid, not as a pixel size. The pixel step is the 70
        // in the localPosition calls.
        float fCellSize = 5.0f;
        int iLength = AccData.getInstance().m_listSupportData.Count;
        SupportData supportData = null;
        for (i = 0; i < iLength; i++) {
            supportData = AccData.getInstance().m_listSupportData[i];
            if (!UpdateManager.getInstance().hasAsset("BuffIcon/support_spr" + supportData.m_iBuffId)) {
                continue;
            }
            // Slot index to grid position. For example, iBuffCount 7 gives row floor(7/5) = 1 and
            // col 7-5 = 2, so the icon is placed at (140, -70).
            row = Mathf.FloorToInt((float)iBuffCount / fCellSize);
            col = iBuffCount - Mathf.FloorToInt(row * fCellSize);

            iBuffCount++;

            goBuffIcon = (GameObject)Instantiate(m_goBuffIconSprPrefab, new Vector3(
                0,
                0,
                0
            ), Quaternion.identity);
            goBuffIcon.GetComponentInChildren<SpriteRenderer>().sprite = 
                UpdateManager.getInstance().getSpriteAsset(
                    "BuffIcon/support_spr" + supportData.m_iBuffId
                )[0];
            goBuffIcon.transform.parent = m_goBuffContain.transform;
            goBuffIcon.transform.localPosition = new Vector3(col * 70.0f, row * -70.0f, 0.0f);
            goBuffIcon.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);

            worldBuffIcon = goBuffIcon.GetComponent<WorldBuffIcon>();
            // Support buffs have no running duration, so their label shows the infinity sign
            // instead of a countdown.
            worldBuffIcon.m_goRemainText.GetComponent<TextMesh>().text = "∞";
        }

        // The player's buffs are read from the current data of the WorldPlayer's base TeamData, so
        // the player sprite must already be cached. This method only runs after Update's Init
        // branch has set it.
        WorldPlayer worldPlayerSpr = m_goPlayerSpr.GetComponent<WorldPlayer>();
        TeamData baseTeamData = worldPlayerSpr.m_baseTeamData;
        TeamData curTeamData = baseTeamData.m_curData;

        int iTempLeght = curTeamData.m_listBuff.Count;
        BuffData buffData = null;
        float fRemainDuration = 0.0f;

        for (i = 0; i < iTempLeght; i++) {
            buffData = curTeamData.m_listBuff[i];
            if (!UpdateManager.getInstance().hasAsset("BuffIcon/buff_spr" + buffData.m_iSprId)) {
                continue;
            }
            row = Mathf.FloorToInt((float)iBuffCount / fCellSize);
            col = iBuffCount - Mathf.FloorToInt(row * fCellSize);

            iBuffCount++;

            goBuffIcon = (GameObject)Instantiate(m_goBuffIconSprPrefab, new Vector3(
                0,
                0,
                0
            ), Quaternion.identity);
            goBuffIcon.GetComponentInChildren<SpriteRenderer>().sprite = 
                UpdateManager.getInstance().getSpriteAsset(
                    "BuffIcon/buff_spr" + buffData.m_iSprId
                )[0];
            goBuffIcon.transform.parent = m_goBuffContain.transform;
            goBuffIcon.transform.localPosition = new Vector3(col * 70.0f, row * -70.0f, 0.0f);
            goBuffIcon.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);

            // Remaining seconds are clamped at 0 and rounded up. For example, 4.2 remaining shows
            // "5" and an expired buff shows "0".
            fRemainDuration = buffData.m_fDuration - buffData.m_fDurationElapseTime;
            fRemainDuration = Mathf.Max(0.0f, fRemainDuration);

            worldBuffIcon = goBuffIcon.GetComponent<WorldBuffIcon>();
            worldBuffIcon.m_goRemainText.GetComponent<TextMesh>().text = Mathf.CeilToInt(fRemainDuration).ToString();
        }
    }

    /// <summary>
    /// Returns the TeamData of each character that is both available and enabled, excluding the one
    /// currently controlled. The ids are checked in the order 1 to 4, and id n maps to
    /// m_listTeamData[n-1]. For example, if characters 1, 2 and 4 qualify and 2 is active, the
    /// result is [team 1, team 4]. The list has at most three entries, which matches the three side
    /// buttons.
    /// </summary>
    protected List<TeamData> getAvailableTeamData () {
        List<TeamData> listTeamData = new List<TeamData>();

        List<int> listCharId = new List<int>();
        if (AccData.getInstance().m_bChar1Available && AccData.getInstance().m_bChar1) {
            listCharId.Add(1);
        } if (AccData.getInstance().m_bChar2Available && AccData.getInstance().m_bChar2) {
            listCharId.Add(2);
        } if (AccData.getInstance().m_bChar3Available && AccData.getInstance().m_bChar3) {
            listCharId.Add(3);
        } if (AccData.getInstance().m_bChar4Available && AccData.getInstance().m_bChar4) {
            listCharId.Add(4);
        }
        int i = 0;
        int iCharId = 0;
        TeamData teamData = null;
        int iLength = listCharId.Count;
        for (i = 0; i < iLength; i++) {
            iCharId = listCharId[i];
            if (iCharId == AccData.getInstance().m_iCharId) {
                continue;
            }
            teamData = AccData.getInstance().m_listTeamData[iCharId - 1];
            listTeamData.Add(teamData);
        }
        return listTeamData;
    }

    /// <summary>
    /// Picks the resource that matches the character id: 1 uses Sp, 2 uses Tp, 3 uses Mp and 4 uses
    /// Rp. Any other id leaves the bar as it was.
    /// </summary>
    protected void updateCharMpBar (TeamData curTeamData, GameObject goMpBar, float fMaxWidth) {
        if (curTeamData.m_iCharId == 1) {
            GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fSp, curTeamData.m_fMaxSp);
        } else if (curTeamData.m_iCharId == 2) {
            GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fTp, curTeamData.m_fMaxTp);
        } else if (curTeamData.m_iCharId == 3) {
            GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fMp, curTeamData.m_fMaxMp);
        } else if (curTeamData.m_iCharId == 4) {
            GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fRp, curTeamData.m_fMaxRp);
        }
    }

    /// <summary>
    /// Called every frame in the Ready state and from changeChar. It refreshes the rule text, the
    /// three side character buttons, the main character's bars and cooldown, the counters, the
    /// timer and the boss HP bar, and finally rebuilds the buff icons.
    /// </summary>
    protected void updateStatusText () {
        // The rule shown is the element with id "0" under the stage's "rule" element. Its name
        // attribute is wrapped by breakLine using the argument 7.
        XmlNode nodeRule = XMLManager.getInstance().getElementById(AccData.getInstance().m_xmlStage, "rule");
        XmlNode nextRule = XMLManager.getInstance().getElementById(nodeRule, "0");
        m_goRuleText1.GetComponent<TextMesh>().text = GeneralManager.getInstance().breakLine(nextRule.Attributes["name"].Value, 7);
        // Once the rule counts as met, the done marker is shown and the text turns green. This
        // method never sets them back.
        if (m_gameBattle.isBattleRule(nextRule)) {
            m_goRuleDone1.SetActive(true);
            GeneralManager.getInstance().setTextColor(m_goRuleText1, 0.0f, 1.0f, 0.0f, 1.0f);
        }

        TeamData baseTeamData = null;
        TeamData curTeamData = null;

        List<TeamData> listTeamData = getAvailableTeamData();
        // The switcher is hidden when no other character can be selected. Buttons 2 to 4 are
        // filled from list entries 0 to 2 and hidden when the list is shorter.
        m_goSelectChar.SetActive(listTeamData.Count > 0);
        if (listTeamData.Count >= 1) {
            m_goCharBtn2.SetActive(true);
            
            baseTeamData = listTeamData[0];
            curTeamData = baseTeamData.m_curData;

            // The button stores the id of the character it now stands for, so the same button can
            // represent a different character from one frame to the next.
            m_goCharBtn2.GetComponent<UIBattleCharBtn>().m_iCharId = curTeamData.m_iCharId;
            m_goCharBG2.GetComponent<SpriteRenderer>().sprite = 
            Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
            GeneralManager.getInstance().scaleBar(m_goCharHpBar2, 82.0f, Mathf.Max(0.0f, curTeamData.m_fHp), curTeamData.m_fMaxHp); 
            updateCharMpBar(curTeamData, m_goCharMpBar2, 82.0f);

            // A defeated character, with HP at or below 0, has its button drawn at half alpha.
            GeneralManager.getInstance().setColor(m_goCharBtn2, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);

            if (curTeamData.m_fCDRemainTime > 0.0f) {
                // Both values come from the fraction of cooldown left. For example, 3 of 10
                // seconds remaining gives ceil(0.3*10) = 3 for the label and ceil(0.3*13) = 4 for
                // the dial frame "4". The Max calls keep tiny remainders at 1, so the overlay
                // never shows 0 while it is on screen. When remain does not exceed total, the
                // label ranges from 1 to 10 and the frame from 1 to 13.
                int iSec1 = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10.0f);
                int iSprId = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 13.0f);
                iSprId = Mathf.Max(1, iSprId);
                iSec1 = Mathf.Max(1, iSec1);

                m_goCDSpr2.GetComponent<GameSprite>().changeAction(iSprId.ToString());
                m_goCDText2.GetComponent<TextMesh>().text = iSec1.ToString();
                // The overlay is moved into place while the cooldown runs and sent back to the far
                // offset once it ends. It is never deactivated.
                m_goCD2.transform.localPosition = new Vector3(73.0f, -81.0f, -5.0f);
            } else {
                m_goCD2.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
            }
        } else {
            m_goCharBtn2.SetActive(false);
        } if (listTeamData.Count >= 2) {
            m_goCharBtn3.SetActive(true);
            
            baseTeamData = listTeamData[1];
            curTeamData = baseTeamData.m_curData;

            m_goCharBtn3.GetComponent<UIBattleCharBtn>().m_iCharId = curTeamData.m_iCharId;
            m_goCharBG3.GetComponent<SpriteRenderer>().sprite = 
            Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
            GeneralManager.getInstance().scaleBar(m_goCharHpBar3, 82.0f, Mathf.Max(0.0f, curTeamData.m_fHp), curTeamData.m_fMaxHp);
            updateCharMpBar(curTeamData, m_goCharMpBar3, 82.0f);

            GeneralManager.getInstance().setColor(m_goCharBtn3, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);

            if (curTeamData.m_fCDRemainTime > 0.0f) {
                int iSec2 = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10.0f);
                int iSprId = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 13.0f);
                iSprId = Mathf.Max(1, iSprId);
                iSec2 = Mathf.Max(1, iSec2);

                m_goCDSpr3.GetComponent<GameSprite>().changeAction(iSprId.ToString());
                m_goCDText3.GetComponent<TextMesh>().text = iSec2.ToString();
                m_goCD3.transform.localPosition = new Vector3(73.0f, -81.0f, -5.0f);
            } else {
                m_goCD3.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
            }
        } else {
            m_goCharBtn3.SetActive(false);
        } if (listTeamData.Count >= 3) {
            m_goCharBtn4.SetActive(true);
            
            baseTeamData = listTeamData[2];
            curTeamData = baseTeamData.m_curData;

            m_goCharBtn4.GetComponent<UIBattleCharBtn>().m_iCharId = curTeamData.m_iCharId;
            m_goCharBG4.GetComponent<SpriteRenderer>().sprite = 
            Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
            GeneralManager.getInstance().scaleBar(m_goCharHpBar4, 82.0f, Mathf.Max(0.0f, curTeamData.m_fHp), curTeamData.m_fMaxHp);
            updateCharMpBar(curTeamData, m_goCharMpBar4, 82.0f);

            GeneralManager.getInstance().setColor(m_goCharBtn4, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);
            
            if (curTeamData.m_fCDRemainTime > 0.0f) {
                int iSec3 = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10.0f);
                int iSprId = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 13.0f);
                iSprId = Mathf.Max(1, iSprId);
                iSec3 = Mathf.Max(1, iSec3);

                m_goCDSpr4.GetComponent<GameSprite>().changeAction(iSprId.ToString());
                m_goCDText4.GetComponent<TextMesh>().text = iSec3.ToString();
                m_goCD4.transform.localPosition = new Vector3(73.0f, -81.0f, -5.0f);
            } else {
                m_goCD4.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
            }
        } else {
            m_goCharBtn4.SetActive(false);
        }

        // The main character's data is indexed by its id minus 1, so m_iCharId must be between 1
        // and the length of m_listTeamData.
        baseTeamData = AccData.getInstance().m_listTeamData[AccData.getInstance().m_iCharId - 1];
        curTeamData = baseTeamData.m_curData;

        m_goCharBG1.GetComponent<SpriteRenderer>().sprite = 
            Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
        GeneralManager.getInstance().setColor(m_goCharBtn1, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);

        if (curTeamData.m_fCDRemainTime > 0.0f) {
            int iSec = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10.0f);
            int iSprId = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 13.0f);
            iSprId = Mathf.Max(1, iSprId);
            iSec = Mathf.Max(1, iSec);

            m_goCDSpr1.GetComponent<GameSprite>().changeAction(iSprId.ToString());
            m_goCDText1.GetComponent<TextMesh>().text = iSec.ToString();
            m_goCD1.transform.localPosition = new Vector3(73.0f, -81.0f, -5.0f);
        } else {
            m_goCD1.transform.localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
        }

        // HP is clamped at 0 for both the bar and the text, so overkill damage never shows a
        // negative value.
        GeneralManager.getInstance().scaleBar(m_goHpBar, 334, Mathf.Max(0.0f, curTeamData.m_fHp), curTeamData.m_fMaxHp);   
        m_goStatusText1.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0.0f, curTeamData.m_fHp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxHp);

        // The label, the bar and the numbers follow the same id-to-resource mapping as
        // updateCharMpBar. The bar receives the raw value, while the text is clamped at 0.
        if (AccData.getInstance().m_iCharId == 1) {
            m_goStaticText2.GetComponent<TextMesh>().text = "SP:";
            GeneralManager.getInstance().scaleBar(m_goMpBar, 390, curTeamData.m_fSp, curTeamData.m_fMaxSp);   
            m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0.0f, curTeamData.m_fSp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxSp);
        } else if (AccData.getInstance().m_iCharId == 2) {
            m_goStaticText2.GetComponent<TextMesh>().text = "TP:";
            GeneralManager.getInstance().scaleBar(m_goMpBar, 390, curTeamData.m_fTp, curTeamData.m_fMaxTp);   
            m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0.0f, curTeamData.m_fTp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxTp);
        } else if (AccData.getInstance().m_iCharId == 3) {
            m_goStaticText2.GetComponent<TextMesh>().text = "MP:";
            GeneralManager.getInstance().scaleBar(m_goMpBar, 390, curTeamData.m_fMp, curTeamData.m_fMaxMp);   
            m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0.0f, curTeamData.m_fMp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxMp);
        } else if (AccData.getInstance().m_iCharId == 4) {
            m_goStaticText2.GetComponent<TextMesh>().text = "RP:";
            GeneralManager.getInstance().scaleBar(m_goMpBar, 390, curTeamData.m_fRp, curTeamData.m_fMaxRp);   
            m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0.0f, curTeamData.m_fRp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxRp);
        }

        // The card count is the sum of the copper, gold and silver counts.
        m_goCardText.GetComponent<TextMesh>().text = (
            AccData.getInstance().m_iCopperNum + AccData.getInstance().m_iGoldNum + AccData.getInstance().m_iSilverNum
        ).ToString();
        m_goMoneyText.GetComponent<TextMesh>().text = (AccData.getInstance().m_iBattleGetMoney).ToString();

        // The timer is only updated when the stage rule has a time attribute. Otherwise the label
        // keeps whatever it last showed.
        if (nodeRule.Attributes["time"] != null) {
            float fMaxTime = m_goBattle.GetComponent<GameBattle>().getMaxBattleTime(nodeRule);
            // Time left is rounded down and clamped at 0, then split into minutes and seconds. For
            // example, 125.7 seconds left gives 125, which is 2 minutes and 5 seconds, shown as
            // "02:05". An overrun shows "00:00".
            float fTime = fMaxTime - AccData.getInstance().m_fBattleTime;
            int iTime = Mathf.FloorToInt(fTime);
            iTime = Mathf.Max(0, iTime);

            int iMin = Mathf.FloorToInt(iTime / 60);
            iTime -= iMin * 60;
    
            m_goTimerText.GetComponent<TextMesh>().text = string.Format(
                "{0,0:D2}{1}{2,0:D2}", iMin, ":", iTime
            ); 
        }

        // The boss bar is shown only while the boss is alive and within 600 units of the player,
        // measured on the unflipped local positions. It is scaled as current HP against the base
        // data's HP. When the boss is dead, the bar keeps its last visibility.
        if (m_goBossSpr != null) {
            WorldMonster worldMonster = m_goBossSpr.GetComponent<WorldMonster>();
            if (!worldMonster.m_bDead) {
                MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
                MonsterData curMonsterData = baseMonsterData.m_curData;

                Vector3 vec3 = m_goBossSpr.transform.localPosition;
                Vector3 vec3Player = m_goPlayerSpr.transform.localPosition;
                Vector3 vec3Minus = VectorMath.getInstance().minus(vec3, vec3Player);
                float fMagnitude = VectorMath.getInstance().magnitude(vec3Minus);

                if (fMagnitude <= 600.0f) {
                    m_goBossHp.SetActive(true);
                    GeneralManager.getInstance().scaleBar(m_goBossBar, 566, curMonsterData.m_fHp, baseMonsterData.m_fHp);   
                } else {
                    m_goBossHp.SetActive(false);
                }
            }
        }
        // Because this method runs every frame, the buff icons are destroyed and recreated every
        // frame too.
        showBuffIcon();
    }
    
    /// <summary>
    /// Stores the new active character in AccData before redrawing. Every later read of m_iCharId,
    /// including the exclusion in getAvailableTeamData, therefore sees the new value.
    /// </summary>
    public void changeChar (int iCharId) {
        AccData.getInstance().m_iCharId = iCharId;
        updateStatusText();
    }

    /// <summary>
    /// Both buttons pause GameBattle before opening their UI, and the callbacks decide when to
    /// resume. For the back button, confirming stores is_teach_battle = 1 in PlayerPrefs, clears
    /// the battle and returns to the main UI without unpausing. Cancelling just unpauses.
    /// </summary>
    protected void doTouchCallback (GameObject sender, TouchEvent evt) {
        if (evt.Target == m_goBackBtn) {
            m_goBattle.GetComponent<GameBattle>().m_bPause = true; 
            m_gameMain.showMenuUI(delegate (GameObject gameObject2, bool bConfirm){
                if (bConfirm) {
                    PlayerPrefs.SetInt("is_teach_battle", 1);
                    PlayerPrefs.Save();
                    
                    m_gameMain.clearBattle();
                    m_gameMain.changeMainUI();
                } else {
                    m_goBattle.GetComponent<GameBattle>().m_bPause = false; 
                }
            });
        } else if (evt.Target == m_goMapBtn) {
            // The full map receives the battle object. Closing the map unpauses the battle.
            m_goBattle.GetComponent<GameBattle>().m_bPause = true; 
            m_gameMain.showFullMapUI(m_goBattle, delegate (GameObject gameObject2) {
                m_goBattle.GetComponent<GameBattle>().m_bPause = false; 
            });
        }
    }
}
