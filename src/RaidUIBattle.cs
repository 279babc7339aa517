/*
 * Drives the raid battle HUD. Start loads prefabs, hides the overlays, finds the battle, map,
 * player-map and monster-map components under m_goBattle and registers the click handler. Update
 * does nothing until all four components report Ready. On the first ready frame it caches the
 * player, boss and exit sprites and the last-room data, creates one direction tag and selects the
 * stored character. On every frame after that it refreshes status bars, team buttons, cooldown
 * overlays, rule and timer text, boss HP, buff icons and the monster count. The back and map
 * buttons pause RaidGameBattle and hand control to GameMain dialogs, whose callbacks undo the
 * pause.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class RaidUIBattle : MonoBehaviour
{

	public GameObject m_goBattle;
	public GameObject m_goJoystick;
	public GameObject m_goStick;
	public GameObject m_goBackBtn;
	public GameObject m_goCharBtn1;
	public GameObject m_goCharBtn2;
	public GameObject m_goCharBtn3;
	public GameObject m_goCharBtn4;
	public GameObject m_goCharHpBar2;
	public GameObject m_goCharHpBar3;
	public GameObject m_goCharHpBar4;
	public GameObject m_goCharMpBar2;
	public GameObject m_goCharMpBar3;
	public GameObject m_goCharMpBar4;
	public GameObject m_goCharBG1;
	public GameObject m_goCharBG2;
	public GameObject m_goCharBG3;
	public GameObject m_goCharBG4;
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
	public GameObject m_goUIQuote;
    public GameObject m_goQuoteText;
	/// <summary>
	/// Copied from the game map on the first ready frame; doTraceBossTag aims at the centre of this
	/// room when there is no boss sprite but the last room is cleared.
	/// </summary>
	protected RoomData m_lastRoomData;
    
	protected GameMain m_gameMain;
	protected RaidGameBattle m_gameBattle;
	protected RaidGameMap m_gameMap;
	protected RaidPlayerMap m_playerMap;
	protected RaidMonsterMap m_monsterMap;

	protected GameObject m_goPlayerSpr;
	protected GameObject m_goBossSpr;
	protected GameObject m_goExitSpr;

	protected GameObject m_goBossTagSpr;
	protected GameObject m_goBossTagSprPrefab;
	protected GameObject m_goExitTagSpr;
	protected GameObject m_goExitTagSprPrefab;
	protected GameObject m_goBuffIconSprPrefab;
	/// <summary>
	/// Grid cell size taken from the game map; it converts the room's cell coordinates into scene
	/// units.
	/// </summary>
	protected float m_fCellSize;

	public enum BossState
	{
		Init,
		Effect,
		Ready
	}

	public BossState m_bossState = BossState.Init;

	/// <summary>
	/// Init until all four battle components are ready and the one-time setup in Update has run;
	/// the per-frame refresh only happens in Ready.
	/// </summary>
	public enum State
	{
		Init,
		Ready
	}

	public State m_state = State.Init;

	// Use this for initialization
	void Start()
	{	
		// Loaded once here; Update instantiates the tag prefabs and showBuffIcon instantiates the
		// icon prefab, so Start must run before either.
		m_goExitTagSprPrefab = Resources.Load<GameObject>("Prefabs/World/ExitTagSpr");
		m_goBossTagSprPrefab = Resources.Load<GameObject>("Prefabs/World/BossTagSpr");
		m_goBuffIconSprPrefab = Resources.Load<GameObject>("Prefabs/World/BuffIconSpr");
		m_goRuleDone1.SetActive(false);
		m_goRuleDone2.SetActive(false);
		m_goRuleDone3.SetActive(false);
		m_goSubRule.SetActive(false);
		m_goUIQuote.SetActive(false);

		// Cooldown overlays are parked far off screen rather than deactivated; updateStatusText
		// shows one by moving it to (73, -81, -5) and hides it by moving it back to (5000, 5000,
		// 5000).
		m_goCD1.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
		m_goCD2.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
		m_goCD3.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
		m_goCD4.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);
		
		m_goBossHp.SetActive(false);
		
		// Searched among the children of m_goBattle; Update reads the state of all four every
		// frame, so each must be present.
		m_gameBattle = m_goBattle.GetComponentInChildren<RaidGameBattle>();
		m_monsterMap = m_goBattle.GetComponentInChildren<RaidMonsterMap>();
		m_gameMap = m_goBattle.GetComponentInChildren<RaidGameMap>();
		m_playerMap = m_goBattle.GetComponentInChildren<RaidPlayerMap>();
		
		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		
		// Click events on this object are routed to doTouchCallback, which tells the buttons apart
		// by comparing evt.Target.
		gameObject.AddComponent<TouchEventListener>().
			setEventType(TouchEvent.EventType.Click).
			addCallback(new TouchEventListener.doEventCallback(this.doTouchCallback));
        
	}
	// Update is called once per frame
	void Update()
	{
		// The battle may be Ready or End, so the HUD keeps updating after the battle has ended,
		// but only once the map, player map and monster map are also ready.
		if (m_gameBattle.m_state != RaidGameBattle.State.Ready &&
			m_gameBattle.m_state != RaidGameBattle.State.End)
		{
			return;
		}
		if (m_gameMap.m_state != RaidGameMap.State.Ready)
		{
			return;
		}
		if (m_playerMap.m_state != RaidPlayerMap.State.Ready)
		{
			return;
		}
		if (m_monsterMap.m_state != RaidMonsterMap.State.Ready)
		{
			return;
		}

		// One-time setup: these references are read only here, so a sprite created later is not
		// picked up.
		if (m_state == State.Init)
		{
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_goBossSpr = m_monsterMap.m_goBossSpr;
			m_goExitSpr = m_gameMap.m_goExitSpr;
			m_lastRoomData = m_gameMap.m_lastRoomData;
			m_fCellSize = m_gameMap.m_fCellSize;
			
			// The boss arrow takes priority over the exit arrow. Only one of the two tags is ever
			// created, so the exit trace method returns early when its tag was not created.
			if (m_goBossSpr != null || AccData.getInstance().m_bClearLastRoom)
			{
				GameObject goBossTagSpr = (GameObject)GameObject.Instantiate(m_goBossTagSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
				goBossTagSpr.GetComponent<Transform>().parent = m_goTagScene.GetComponent<Transform>();
				goBossTagSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
				goBossTagSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
				m_goBossTagSpr = goBossTagSpr;
			}
			else if(m_goExitSpr != null)
			{
				GameObject goExitTagSpr = (GameObject)GameObject.Instantiate(m_goExitTagSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
				goExitTagSpr.GetComponent<Transform>().parent = m_goTagScene.GetComponent<Transform>();
				goExitTagSpr.GetComponent<Transform>().localPosition = new Vector3(0, 0, 0);
				goExitTagSpr.GetComponent<Transform>().localScale = new Vector3(1, 1, 1);
				updateTagBGSpr(goExitTagSpr.GetComponent<WorldTag>().m_goBGSpr, false);
				m_goExitTagSpr = goExitTagSpr;
			}
            
			// changeChar stores the id in AccData and runs the first status refresh before the
			// state flips to Ready.
			changeChar(AccData.getInstance().m_iCharId);
			m_state = State.Ready;
		}
        
		if (m_state == State.Ready)
		{
			updateStatusText();
			doTraceBossTag();
			doTraceExitTag();
			updateMonsterNum();
			
		}
        
	}

	/// <summary>
	/// Fades the tag background's alpha from 1.0 to 0.3 (or 0.3 to 1.0 when bVisible is true) over
	/// 0.8 seconds, then calls itself with the flag flipped, so the pulse repeats for as long as
	/// the object lives. Each half-cycle adds another TweenNode component to the same object. Only
	/// the exit tag gets this pulse.
	/// </summary>
	protected void updateTagBGSpr(GameObject goTagBGSpr, bool bVisible)
	{
		goTagBGSpr.AddComponent<TweenNode>().
			addParams("alpha", bVisible ? 0.3f : 1.0f, bVisible ? 1.0f : 0.3f).
			setDuration(0.8f).
            addEndCallback(delegate(GameObject gameObject2)
            {
            
				this.updateTagBGSpr(goTagBGSpr, !bVisible);
            
                
            });
	}

	protected void updateMonsterNum()
	{
		// Read from AccData on every frame, so the text follows whatever count the battle code
		// keeps there.
		int iMonsterNum = AccData.getInstance().m_iMonsterNum;
		m_goMonsterNumText.GetComponent<TextMesh>().text = iMonsterNum.ToString();
	}

	/// <summary>
	/// Places the exit arrow on a ring around the joystick, pointing from the player toward the
	/// exit, and hides it when the exit is near.
	/// </summary>
	protected void doTraceExitTag()
	{
		
		if (m_goExitSpr == null || m_goExitTagSpr == null)
		{
			return;
		}
		

		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		// Both points get their y negated, so the path is built in flipped y; the placement below
		// subtracts path.y to bring the offset back into the tag scene's orientation.
		vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0);
		Vector3 vExitPos = new Vector3();
        
		if (m_goExitSpr != null)
		{
			vExitPos = m_goExitSpr.GetComponent<Transform>().localPosition;
			vExitPos = new Vector3(vExitPos.x, -vExitPos.y, 0);
		}
        
		Vector3 path = VectorMath.getInstance().minus(vExitPos, vPlayerPos);
		float fMag = VectorMath.getInstance().magnitude(path);
		
		// Within 512 units the arrow is hidden. Example: player at (0,0) and exit at (300,-600)
		// flip to a path of (300,600) with length about 670.8, so the tag shows, offset by (31.3,
		// -62.6) from the joystick.
		if (fMag > 512)
		{
			m_goExitTagSpr.SetActive(true);
            
			Vector3 STAND_VECTOR = new Vector3(0, -1, 0);
			// The angle to the (0,-1) reference has no sign, so it is negated when the path points
			// left, which lets the arrow turn either way.
			float fAng = VectorMath.getInstance().angle(path, STAND_VECTOR);
			if (path.x < 0)
			{
				fAng = -fAng;
			}
            
            
			path = VectorMath.getInstance().normalize(path);
			Vector3 vJoystickPos;
			
			// The joystick's world position is converted into the tag scene's local space so the
			// 70-unit offset below is measured in that space.
			vJoystickPos = m_goTagScene.GetComponent<Transform>().InverseTransformPoint(m_goJoystick.GetComponent<Transform>().position);
			Vector3 vJoystickPos2D = new Vector3(vJoystickPos.x, vJoystickPos.y, 0);
            
            
			vJoystickPos2D.x = vJoystickPos2D.x + path.x * 70.0f;
			vJoystickPos2D.y = vJoystickPos2D.y - path.y * 70.0f;
            
            
			m_goExitTagSpr.GetComponent<Transform>().localPosition = new Vector3(vJoystickPos2D.x, vJoystickPos2D.y, 0);

			WorldTag worldTag = m_goExitTagSpr.GetComponent<WorldTag>();
			worldTag.m_goArrowSpr.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-fAng, Vector3.forward);
            
		}
		else
		{
			m_goExitTagSpr.SetActive(false);
		}
        
	}
    
        
	/// <summary>
	/// Same placement as doTraceExitTag, but the target is the boss sprite or, when that is absent
	/// and the last room is cleared, the centre of the last room.
	/// </summary>
	protected void doTraceBossTag()
	{
		// This check is the negation of the condition under which Update created m_goBossTagSpr.
		if (m_goBossSpr == null && ! AccData.getInstance().m_bClearLastRoom)
		{
			return;
		}


		Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
		vPlayerPos = new Vector3(vPlayerPos.x, -vPlayerPos.y, 0);
		Vector3 vBossPos = new Vector3();
		if (m_goBossSpr != null)
		{
			vBossPos = m_goBossSpr.GetComponent<Transform>().localPosition;
			vBossPos = new Vector3(vBossPos.x, -vBossPos.y, 0);
		}
		else if(AccData.getInstance().m_bClearLastRoom)
		{
			// Room centre in scene units. Example: m_iRoomX 10, m_iRoomW 4 and cell size 64 give
			// (10 + 2) * 64 = 768. Unlike the sprite positions, this point is used without
			// negating y.
			vBossPos = new Vector3((m_lastRoomData.m_iRoomX + m_lastRoomData.m_iRoomW/2f) * m_fCellSize,
			                       (m_lastRoomData.m_iRoomY + m_lastRoomData.m_iRoomH/2f) * m_fCellSize,
			                       0);
		}

		Vector3 path = VectorMath.getInstance().minus(vBossPos, vPlayerPos);
		float fMag = VectorMath.getInstance().magnitude(path);


		if (fMag > 512)
		{
			m_goBossTagSpr.SetActive(true);

			Vector3 STAND_VECTOR = new Vector3(0, -1, 0);
			float fAng = VectorMath.getInstance().angle(path, STAND_VECTOR);
			if (path.x < 0)
			{
				fAng = -fAng;
			}


			path = VectorMath.getInstance().normalize(path);
			Vector3 vJoystickPos;
			
			vJoystickPos = m_goTagScene.GetComponent<Transform>().InverseTransformPoint(m_goJoystick.GetComponent<Transform>().position);
			Vector3 vBossPos2D = new Vector3(vJoystickPos.x, vJoystickPos.y, 0);

			
			vBossPos2D.x = vBossPos2D.x + path.x * 70.0f;
			vBossPos2D.y = vBossPos2D.y - path.y * 70.0f;


			m_goBossTagSpr.GetComponent<Transform>().localPosition = new Vector3(vBossPos2D.x, vBossPos2D.y, 0);

			WorldTag worldTag = m_goBossTagSpr.GetComponent<WorldTag>();
			worldTag.m_goArrowSpr.GetComponent<Transform>().rotation = Quaternion.AngleAxis(-fAng, Vector3.forward);
		}
		else
		{
			m_goBossTagSpr.SetActive(false);
		}
		
	}

	/// <summary>
	/// Chooses the resource by character id: 1 uses SP, 2 uses TP, 3 uses MP and 4 uses RP; any
	/// other id leaves the bar untouched.
	/// </summary>
	protected void updateCharMpBar(TeamData curTeamData, GameObject goMpBar, float fMaxWidth)
	{
		if (curTeamData.m_iCharId == 1)
		{
			GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fSp, curTeamData.m_fMaxSp);
		}
		else if (curTeamData.m_iCharId == 2)
		{
			GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fTp, curTeamData.m_fMaxTp);
		}
		else if (curTeamData.m_iCharId == 3)
		{
			GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fMp, curTeamData.m_fMaxMp);
		}
		else if (curTeamData.m_iCharId == 4)
		{
			GeneralManager.getInstance().scaleBar(goMpBar, fMaxWidth, curTeamData.m_fRp, curTeamData.m_fMaxRp);
		}
	}

	/// <summary>
	/// Rebuilds the buff grid from scratch on each call: it clears the existing WorldBuffIcon
	/// children, then adds support icons marked with an infinity sign, followed by timed buffs
	/// showing their remaining seconds. Entries whose sprite asset is missing are skipped without
	/// using up a slot.
	/// </summary>
	protected void showBuffIcon()
	{
		GeneralManager.getInstance().clearChild(m_goBuffContain, typeof(WorldBuffIcon));

        
		GameObject goBuffIcon = null;
		WorldBuffIcon worldBuffIcon = null;
		int i, j;
		int iRow;
		int iCol;
		// The grid is five columns wide at 70-unit spacing and grows downward. Example: slot 7
		// gives row 1 and column 2, which places the icon at (140, -70).
		int COL_COUNT = 5;

		// Shared by both loops, so timed buffs continue in the grid right after the support icons.
		int iCount = 0;

		int iSupportCount = AccData.getInstance().m_listSupportData.Count;
		SupportData supportData = null;
		for (i = 0; i < iSupportCount; i++)
		{
			supportData = AccData.getInstance().m_listSupportData[i];
			if (! UpdateManager.getInstance().hasAsset("BuffIcon/support_spr" + supportData.m_iBuffId))
			{
				continue;
			}

			iRow = Mathf.FloorToInt(iCount / COL_COUNT);
			iCol = iCount - Mathf.FloorToInt(iRow * COL_COUNT);
            
			++iCount;
			goBuffIcon = (GameObject)GameObject.Instantiate(m_goBuffIconSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			goBuffIcon.GetComponentInChildren<SpriteRenderer>().sprite = UpdateManager.getInstance().getSpriteAsset("BuffIcon/support_spr" + supportData.m_iBuffId)[0];
			goBuffIcon.GetComponent<Transform>().parent = m_goBuffContain.GetComponent<Transform>();
			goBuffIcon.GetComponent<Transform>().localPosition = new Vector3(iCol * 70.0f, iRow * -70.0f, 0.0f);
			goBuffIcon.GetComponent<Transform>().localScale = new Vector3(0.5f, 0.5f, 1.0f);
			worldBuffIcon = goBuffIcon.GetComponent<WorldBuffIcon>();
			worldBuffIcon.m_goRemainText.GetComponent<TextMesh>().text = "∞";
		}
        

		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData baseTeamData = worldPlayer.m_baseTeamData;
		TeamData curTeamData = baseTeamData.m_curData;
		int iBuffCount = curTeamData.m_listBuff.Count;
		
		BuffData buffData = null;
		float fRemainTime = 0;
		for (i = 0; i < iBuffCount; i++)
		{
			buffData = curTeamData.m_listBuff[i];
			if (! UpdateManager.getInstance().hasAsset("BuffIcon/buff_spr" + buffData.m_iSprId))
			{
				continue;
			}
			
			
			iRow = Mathf.FloorToInt(iCount / COL_COUNT);
			iCol = iCount - Mathf.FloorToInt(iRow * COL_COUNT);
			
			++iCount;
			
			goBuffIcon = (GameObject)GameObject.Instantiate(m_goBuffIconSprPrefab, new Vector3(0, 0, 0), Quaternion.identity);
			goBuffIcon.GetComponentInChildren<SpriteRenderer>().sprite = UpdateManager.getInstance().getSpriteAsset("BuffIcon/buff_spr" + buffData.m_iSprId)[0];
			goBuffIcon.GetComponent<Transform>().parent = m_goBuffContain.GetComponent<Transform>();
			goBuffIcon.GetComponent<Transform>().localPosition = new Vector3(iCol * 70.0f, iRow * -70.0f, 0.0f);
			goBuffIcon.GetComponent<Transform>().localScale = new Vector3(0.5f, 0.5f, 1.0f);
			
			// Remaining time is clamped at zero and rounded up. Example: a duration of 10 with 7.2
			// elapsed leaves 2.8, shown as "3".
			fRemainTime = buffData.m_fDuration - buffData.m_fDurationElapseTime;
			fRemainTime = Mathf.Max(0, fRemainTime);
			
			worldBuffIcon = goBuffIcon.GetComponent<WorldBuffIcon>();
			worldBuffIcon.m_goRemainText.GetComponent<TextMesh>().text = Mathf.CeilToInt(fRemainTime).ToString(); 
		}
        
	}
    
	/// <summary>
	/// Returns the raid team members, in AccData order, whose character id differs from the active
	/// player's; this list fills team buttons 2 to 4. Every entry that shares the active id is left
	/// out.
	/// </summary>
	protected List<TeamData> getAvailableTeamData()
	{
		List<TeamData> listTeamData = new List<TeamData>();
        
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData baseTeamData = worldPlayer.m_baseTeamData;
		int iCurPlayerCharId = baseTeamData.m_iCharId;
        
		int i;
		int iCount = AccData.getInstance().m_listRaidTeamData.Count;
		for (i = 0; i < iCount; i++)
		{
			baseTeamData = AccData.getInstance().m_listRaidTeamData[i];
			if (baseTeamData.m_iCharId == iCurPlayerCharId)
			{
				continue;
			}
			
			listTeamData.Add(baseTeamData);
		}
        
		return listTeamData;
	}
    
	/// <summary>
	/// Runs on every ready frame and also from changeChar, redrawing the whole panel each time.
	/// </summary>
	protected void updateStatusText()
	{

	
		XmlNode xmlRaidData = AccData.getInstance().m_xmlStage;
		
		// The child with id "0" under the "rule" node supplies the first rule's name, wrapped by
		// breakLine with 7 as its argument. Once the rule is met, the marker shows and the text
		// turns green; nothing here turns them back.
		XmlNode xmlRuleNode = XMLManager.getInstance().getElementById(xmlRaidData, "rule");
		XmlNode xmlRuleNode1 = XMLManager.getInstance().getElementById(xmlRuleNode, "0");
		m_goRuleText1.GetComponent<TextMesh>().text = GeneralManager.getInstance().breakLine(xmlRuleNode1.Attributes["name"].Value, 7);

		if (m_gameBattle.isBattleRule(xmlRuleNode1))
		{
			m_goRuleDone1.SetActive(true);
            GeneralManager.getInstance().setTextColor(m_goRuleText1, 0, 1.0f, 0, 1.0f);
		}

		TeamData curTeamData = null;
		TeamData baseTeamData = null;
		
		List<TeamData> listTeamData = getAvailableTeamData();
		// The character-select panel appears only when at least one other team member exists.
		m_goSelectChar.SetActive(listTeamData.Count > 0);

		// List entries 0, 1 and 2 fill buttons 2, 3 and 4; entries beyond the third are not shown,
		// and a button with no entry is hidden.
		if (listTeamData.Count >= 1)
		{
			m_goCharBtn2.SetActive(true);
			baseTeamData = listTeamData[0];
			curTeamData = baseTeamData.m_curData;
			// The button records the character id it shows, and its background sprite is loaded by
			// that id.
			m_goCharBtn2.GetComponent<UIBattleCharBtn>().m_iCharId = curTeamData.m_iCharId;
			m_goCharBG2.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
			GeneralManager.getInstance().scaleBar(m_goCharHpBar2, 82.0f, Mathf.Max(0, curTeamData.m_fHp), curTeamData.m_fMaxHp);
			updateCharMpBar(curTeamData, m_goCharMpBar2, 82.0f);
			
			// A member with HP at or below zero is drawn at half alpha.
			GeneralManager.getInstance().setColor(m_goCharBtn2, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);
			
			if (curTeamData.m_fCDRemainTime > 0)
			{
				// Both values are fractions of the cooldown, not seconds. Example: 3 remaining out
				// of 8 gives a ratio of 0.375, so the text shows ceil(3.75) = 4 and the sprite
				// uses frame ceil(4.875) = 5. Both are kept at 1 or more.
				int iCDRemainTime = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10);
				
				int iCDFrame = Mathf.CeilToInt((curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime) * 13);
				iCDFrame = Mathf.Max(1, iCDFrame);
				iCDRemainTime = Mathf.Max(1, iCDRemainTime);
				
				m_goCDSpr2.GetComponent<GameSprite>().changeAction(iCDFrame.ToString());
				m_goCDText2.GetComponent<TextMesh>().text = iCDRemainTime.ToString();
				
				m_goCD2.GetComponent<Transform>().localPosition = new Vector3(73.0f, -81.0f, -5.0f);
			}
			else
			{
				m_goCD2.GetComponent<Transform>().localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
			}
		}
		else
		{
			m_goCharBtn2.SetActive(false);
		}
		
		if (listTeamData.Count >= 2)
		{
			m_goCharBtn3.SetActive(true);
			baseTeamData = listTeamData[1];
			curTeamData = baseTeamData.m_curData;
			m_goCharBtn3.GetComponent<UIBattleCharBtn>().m_iCharId = curTeamData.m_iCharId;
			m_goCharBG3.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
			GeneralManager.getInstance().scaleBar(m_goCharHpBar3, 82.0f, Mathf.Max(0, curTeamData.m_fHp), curTeamData.m_fMaxHp);
			updateCharMpBar(curTeamData, m_goCharMpBar3, 82.0f);
			GeneralManager.getInstance().setColor(m_goCharBtn3, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);
			
			if (curTeamData.m_fCDRemainTime > 0)
			{
				int iCDRemainTime = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10);
				
				int iCDFrame = Mathf.CeilToInt((curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime) * 13);
				iCDFrame = Mathf.Max(1, iCDFrame);
				iCDRemainTime = Mathf.Max(1, iCDRemainTime);
				
				m_goCDSpr3.GetComponent<GameSprite>().changeAction(iCDFrame.ToString());
				m_goCDText3.GetComponent<TextMesh>().text = iCDRemainTime.ToString();
				
				m_goCD3.GetComponent<Transform>().localPosition = new Vector3(73.0f, -81.0f, -5.0f);
			}
			else
			{
				m_goCD3.GetComponent<Transform>().localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
			}
		}
		else
		{
			m_goCharBtn3.SetActive(false);
		}
		
		if (listTeamData.Count >= 3)
		{
			m_goCharBtn4.SetActive(true);
			baseTeamData = listTeamData[2];
			curTeamData = baseTeamData.m_curData;
			m_goCharBtn4.GetComponent<UIBattleCharBtn>().m_iCharId = curTeamData.m_iCharId;
			m_goCharBG4.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
			GeneralManager.getInstance().scaleBar(m_goCharHpBar4, 82.0f, Mathf.Max(0, curTeamData.m_fHp), curTeamData.m_fMaxHp);
			updateCharMpBar(curTeamData, m_goCharMpBar4, 82.0f);
			GeneralManager.getInstance().setColor(m_goCharBtn4, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);
			
			
			if (curTeamData.m_fCDRemainTime > 0)
			{
				int iCDRemainTime = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10);
				
				int iCDFrame = Mathf.CeilToInt((curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime) * 13);
				iCDFrame = Mathf.Max(1, iCDFrame);
				iCDRemainTime = Mathf.Max(1, iCDRemainTime);
				
				m_goCDSpr4.GetComponent<GameSprite>().changeAction(iCDFrame.ToString());
				m_goCDText4.GetComponent<TextMesh>().text = iCDRemainTime.ToString();
				
				m_goCD4.GetComponent<Transform>().localPosition = new Vector3(73.0f, -81.0f, -5.0f);
			}
			else
			{
				m_goCD4.GetComponent<Transform>().localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
			}
		}
		else
		{
			m_goCharBtn4.SetActive(false);
		}
        
        
		// The main panel always reflects the active player's current data, which is separate from
		// the other team members listed on buttons 2 to 4.
		WorldPlayer worldPlayer = m_goPlayerSpr.GetComponent<WorldPlayer>();
		baseTeamData = worldPlayer.m_baseTeamData;
		
		curTeamData = baseTeamData.m_curData;

		m_goCharBG1.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/UIBattle/char_btn" + curTeamData.m_iCharId);
		GeneralManager.getInstance().setColor(m_goCharBtn1, 1.0f, 1.0f, 1.0f, (curTeamData.m_fHp <= 0) ? 0.5f : 1.0f);
        
		if (curTeamData.m_fCDRemainTime > 0)
		{
			int iCDRemainTime = Mathf.CeilToInt(curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime * 10);

			int iCDFrame = Mathf.CeilToInt((curTeamData.m_fCDRemainTime / curTeamData.m_fTotalCDTime ) * 13);
			iCDFrame = Mathf.Max(1, iCDFrame);
			iCDRemainTime = Mathf.Max(1, iCDRemainTime);

			m_goCDSpr1.GetComponent<GameSprite>().changeAction(iCDFrame.ToString());
			m_goCDText1.GetComponent<TextMesh>().text = iCDRemainTime.ToString();
            
			m_goCD1.GetComponent<Transform>().localPosition = new Vector3(73.0f, -81.0f, -5.0f);
		}
		else
		{
			m_goCD1.GetComponent<Transform>().localPosition = new Vector3(5000.0f, 5000.0f, 5000.0f);
		}
        
		// Negative HP is clamped to zero for both the 266-wide bar and the "current/max" text.
		GeneralManager.getInstance().scaleBar(m_goHpBar, 266.0f, Mathf.Max(0, curTeamData.m_fHp), curTeamData.m_fMaxHp);
		m_goStatusText1.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0, curTeamData.m_fHp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxHp);
		
		// The second bar's label and resource depend on the character id, using the same mapping
		// as updateCharMpBar, with a 238-unit bar width.
		if (curTeamData.m_iCharId == 1)
		{
			m_goStaticText2.GetComponent<TextMesh>().text = "SP:";
			GeneralManager.getInstance().scaleBar(m_goMpBar, 238.0f, curTeamData.m_fSp, curTeamData.m_fMaxSp);
			m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0, curTeamData.m_fSp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxSp);
		}
		else if (curTeamData.m_iCharId == 2)
		{
			m_goStaticText2.GetComponent<TextMesh>().text = "TP:";
			GeneralManager.getInstance().scaleBar(m_goMpBar, 238.0f, curTeamData.m_fTp, curTeamData.m_fMaxTp);
			m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0, curTeamData.m_fTp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxTp);
		}
		else if (curTeamData.m_iCharId == 3)
		{
			m_goStaticText2.GetComponent<TextMesh>().text = "MP:";
			GeneralManager.getInstance().scaleBar(m_goMpBar, 238.0f, curTeamData.m_fMp, curTeamData.m_fMaxMp);
			m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0, curTeamData.m_fMp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxMp);
		}
		else if (curTeamData.m_iCharId == 4)
		{
			m_goStaticText2.GetComponent<TextMesh>().text = "RP:";
			GeneralManager.getInstance().scaleBar(m_goMpBar, 238.0f, curTeamData.m_fRp, curTeamData.m_fMaxRp);
			m_goStatusText2.GetComponent<TextMesh>().text = Mathf.FloorToInt(Mathf.Max(0, curTeamData.m_fRp)) + "/" + Mathf.FloorToInt(curTeamData.m_fMaxRp);
		}
        
		// The card count is the sum of the copper, gold and silver counts.
		m_goCardText.GetComponent<TextMesh>().text = (AccData.getInstance().m_iCopperNum + AccData.getInstance().m_iGoldNum + AccData.getInstance().m_iSilverNum).ToString();
		m_goMoneyText.GetComponent<TextMesh>().text = AccData.getInstance().m_iBattleGetMoney.ToString();
		// The timer is updated only when the rule node has a time attribute. Example: time 300
		// with 125.6 elapsed leaves 174, which is 2 minutes and 54 seconds and shows as "02:54";
		// overtime shows "00:00".
		if (xmlRuleNode.Attributes["time"] != null)
		{
			float fRuleTime = float.Parse(xmlRuleNode.Attributes["time"].Value);
			float fRemainTime = fRuleTime - AccData.getInstance().m_fBattleTime;
			int iRemainTime = Mathf.FloorToInt(fRemainTime);
			iRemainTime = Mathf.Max(0, iRemainTime);
			int iMin = Mathf.FloorToInt(iRemainTime / 60);
			iRemainTime -= iMin * 60;
			
			m_goTimerText.GetComponent<TextMesh>().text = string.Format("{0,0:D2}{1}{2,0:D2}", iMin, ":", iRemainTime);
		}
        
		
		// The boss bar shows only while a living boss is within 600 units of the player; once the
		// boss is dead, the bar is left in its last state.
		if (m_goBossSpr != null)
		{
			WorldMonster worldMonster = m_goBossSpr.GetComponent<WorldMonster>();
			if (! worldMonster.m_bDead)
			{
				MonsterData baseMonsterData = worldMonster.m_baseMonsterData;
				MonsterData curMonsterData = baseMonsterData.m_curData;
				
				Vector3 vBossPos = m_goBossSpr.GetComponent<Transform>().localPosition;
				Vector3 vPlayerPos = m_goPlayerSpr.GetComponent<Transform>().localPosition;
            
				Vector3 targetPath = VectorMath.getInstance().minus(vBossPos, vPlayerPos);
				float fMag = VectorMath.getInstance().magnitude(targetPath);
				if (fMag <= 600)
				{
					m_goBossHp.SetActive(true);
					// The base data's HP serves as the maximum against which the current HP is
					// scaled.
					GeneralManager.getInstance().scaleBar(m_goBossBar, 566, curMonsterData.m_fHp, baseMonsterData.m_fHp);
				}
				else
				{
					m_goBossHp.SetActive(false);
				}
			}
		}
		// Buff icons are rebuilt last, after the player's current data has been read above.
		showBuffIcon();

	}

	/// <summary>
	/// Stores the chosen id in AccData and redraws the panel right away instead of waiting for the
	/// next Update.
	/// </summary>
	public void changeChar(int iCharId)
	{
		AccData.getInstance().m_iCharId = iCharId;
		updateStatusText();
	}

	/// <summary>
	/// Clicks are ignored while the battle is paused, so a second dialog cannot open over one
	/// already showing. Both buttons pause first. Confirming the menu clears the battle and returns
	/// to the main UI, while cancelling it unpauses. Closing the full map unpauses as well.
	/// </summary>
	protected void doTouchCallback(GameObject sender, TouchEvent evt)
	{
		if (m_goBattle.GetComponent<RaidGameBattle>().m_bPause)
		{
			return;
		}
		
		
		if (evt.Target == m_goBackBtn)
		{
			m_goBattle.GetComponent<RaidGameBattle>().m_bPause = true;
			
			m_gameMain.showMenuUI(delegate(GameObject gameObject2, bool bConfirm)
			                      {
				if(bConfirm)
				{
					m_gameMain.clearBattle();
					m_gameMain.changeMainUI(); 
				}
				else
				{
					m_goBattle.GetComponent<RaidGameBattle>().m_bPause = false;
				}
			                      });
		}
		else if(evt.Target == m_goMapBtn)
		{
			m_goBattle.GetComponent<RaidGameBattle>().m_bPause = true;
			m_gameMain.showRaidFullMapUI(m_goBattle, delegate(GameObject gameObject2)
              {
				m_goBattle.GetComponent<RaidGameBattle>().m_bPause = false;
			});
		}
	}
}
