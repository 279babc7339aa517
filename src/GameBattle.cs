/*
 * Runs one battle from loading to win or loss. Start requests the team's equipment from the server
 * and caches the sibling map and handler components. Update waits until the game map, player map,
 * monster map and the fetched team data all report Ready. The first ready frame copies exit,
 * player and story references from the maps and opens the buff UI, an optional story and the rule
 * panel; only the rule panel's close callback unpauses play. Each unpaused frame then advances
 * time, runs traps, buffs and handlers, and checks the stage's XML rules. A win or loss plays an
 * effect whose callback ends, resets or revives the battle.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class GameBattle : MonoBehaviour {
	/// <summary>
	/// m_state goes from Init to Ready on the first fully loaded frame, to End in chkBattleEnd, and
	/// back to Ready in continueGame.
	/// </summary>
	public enum State {
		Init = 1, Ready, End, Sync
	}
	/// <summary>
	/// Becomes Ready only inside getTeamEquip's server callback when is_equip is true; until then
	/// Update returns before doing anything.
	/// </summary>
	public enum DataState {
		Init = 1,  Ready
	}
	public enum SyncState {
		Init = 0, Ready
	}

	public SyncState m_syncState;
	public DataState m_dataState = DataState.Init;
	public State m_state = State.Init;
	/// <summary>
	/// Starts true, so no battle logic runs until the rule panel closes in showRule; while it is
	/// true, Update calls doPause on both handlers every frame instead.
	/// </summary>
	public bool m_bPause = true;

	protected RoomData m_lastRoomData;

	protected GameMain m_gameMain;
	protected UIMain m_uiMain;
	protected MapView m_mapView;
	protected GameObject m_goExitSpr;
	protected MonsterMap m_monsterMap;
	protected GameMap m_gameMap;
	protected PlayerMap m_playerMap;
	
	protected PlayerHandler m_playerHandler;
	protected MonsterHandler m_monsterHandler;
	protected TrapHandler m_trapHandler;
	/// <summary>
	/// Zero means the battle opens without a story.
	/// </summary>
	protected int m_iStartStoryId;
	public GameObject m_goUIBattle;
	/// <summary>
	/// Set when the rule panel closes; together with m_bEnterTeach it makes doEnterTeach fire
	/// exactly once.
	/// </summary>
	protected bool m_bRuleEnd;
	protected bool m_bEnterTeach;
	/// <summary>
	/// Holds only this frame's Time.deltaTime; the running total is AccData.m_fBattleTime.
	/// </summary>
	protected float m_fElapseTime;

	protected int m_iEndStoryId;
	protected GameObject m_goPlayerSpr;

	void Start() {
		// Parks the battle UI far off-screen until showRule's callback moves it back to (0, 0,
		// -500).
		m_goUIBattle.GetComponent<Transform>().localPosition = new Vector3(5000, 5000, 5000);

		// Cleared before the battle so the CLEAR_BOSS rule reflects only kills made in this
		// battle.
		AccData.getInstance().m_bKillBoss = false;
		// Asynchronous: the response sets m_dataState to Ready later, and Update waits for it.
		getTeamEquip();

		m_gameMain = GameConfig.getInstance().Stage.GetComponent<GameMain>();
		m_uiMain = m_gameMain.m_goUIMain.GetComponent<UIMain>();
		m_monsterMap = gameObject.GetComponent<MonsterMap>();
		m_gameMap = gameObject.GetComponent<GameMap>();
		m_playerMap = gameObject.GetComponent<PlayerMap>();
		m_mapView = gameObject.GetComponent<MapView>();
		m_playerHandler = gameObject.GetComponent<PlayerHandler>();
		m_monsterHandler = gameObject.GetComponent<MonsterHandler>();
		m_trapHandler = gameObject.GetComponent<TrapHandler>();
	}

	public bool doPageIn(bool bMain) {
		return true;
	}

	void Update() {
		// Each guard returns early, so nothing advances until all four data sources are ready; the
		// components cached in Start must exist on this GameObject.
		if(m_gameMap.m_state != GameMap.State.Ready) {
			return;
		}

		if(m_dataState != DataState.Ready) {
			return;
		}

		if(m_playerMap.m_state != PlayerMap.State.Ready) {
			return;
		}

		if(m_monsterMap.m_state != MonsterMap.State.Ready) {
			return;
		}

		// Runs once, because the branch ends by setting m_state to Ready.
		if(m_state == State.Init) {
			m_iEndStoryId = m_gameMap.m_iEndStoryId;
			m_goExitSpr = m_gameMap.m_goExitSpr;
			m_goPlayerSpr = m_playerMap.m_goPlayerSpr;
			m_lastRoomData = m_gameMap.m_lastRoomData;
			m_mapView.doProcess();
			m_iStartStoryId = m_gameMap.m_iStartStoryId;
			// Chains the callbacks: buff UI closes, then the start story if one is set, then the
			// rule panel. doPageInEnd below runs at once, without waiting for this chain.
			m_gameMain.showBattleBuffUI(delegate(GameObject gameObject2) {
				if(m_iStartStoryId != 0) {
					showStory(m_iStartStoryId, delegate(GameObject gameObject3) {
						showRule();
					});
				} else {
					showRule();
				}
			});

			m_uiMain.doPageInEnd();

			m_state = State.Ready;
		}

		if(m_state == State.Ready) {
			if(!m_bPause) {
				m_fElapseTime = Time.deltaTime;
				calcRuleTime();
				// The map view refreshes only on every 20th frame; at 60 fps that is three times a
				// second.
				if(Time.frameCount % 20 == 0) {
					m_mapView.doProcess();
				}
				// Order per frame: traps, then status resets for both sides, then each side's
				// buffs on the other, then each side's processing. The end check runs last, so it
				// sees this frame's results.
				m_trapHandler.doProcess(m_fElapseTime);
				m_monsterHandler.resetStatus(m_fElapseTime);
				m_playerHandler.resetStatus(m_fElapseTime);
				m_monsterHandler.doPlayerBuff(m_fElapseTime);
				m_playerHandler.doMonsterBuff(m_fElapseTime);
				m_playerHandler.doProcess(m_fElapseTime);
				m_monsterHandler.doProcess(m_fElapseTime);
				// Once chkBattleEnd sets End, this whole Ready block stops running on later
				// frames.
				chkBattleEnd();

				// Shows the entry tutorial on the first unpaused frame after the rule panel
				// closed, and never again.
				if(!m_bEnterTeach) {
					if(m_bRuleEnd) {
						doEnterTeach();
						m_bEnterTeach = true;
					}
				}
			} else {
				m_playerHandler.doPause();
				m_monsterHandler.doPause();
			}
		}
	}
	
	public void doDoorTeach() {
		// Shows tutorial 14 only in STAGE battles at chapter 1, section 1, stage 1.
		if(AccData.getInstance().m_strBattleType.Equals("STAGE") && 
			AccData.getInstance().m_iChapterId == 1 &&
			AccData.getInstance().m_iSectionId == 1 &&
			AccData.getInstance().m_iStageId == 1) {
			m_gameMain.showTeach(14);
		}
	}

	/// <summary>
	/// Maps STAGE battles in chapter 1, section 1, stages 1 to 4, to fixed tutorial ids; any other
	/// stage or battle type shows nothing.
	/// </summary>
	protected void doEnterTeach() {
		if(AccData.getInstance().m_strBattleType.Equals("STAGE")) {
			if(AccData.getInstance().m_iChapterId == 1 &&
			   AccData.getInstance().m_iSectionId == 1 &&
			   AccData.getInstance().m_iStageId == 1) {
				m_gameMain.showTeach(10);
			} else if(AccData.getInstance().m_iChapterId == 1 &&
				  AccData.getInstance().m_iSectionId == 1 &&
				  AccData.getInstance().m_iStageId == 2) {
				m_gameMain.showTeach(17);
			} else if(AccData.getInstance().m_iChapterId == 1 &&
				  AccData.getInstance().m_iSectionId == 1 &&
				  AccData.getInstance().m_iStageId == 3) {
				m_gameMain.showTeach(19);
			} else if(AccData.getInstance().m_iChapterId == 1 &&
				  AccData.getInstance().m_iSectionId == 1 &&
				  AccData.getInstance().m_iStageId == 4) {
				m_gameMain.showTeach(20);
			}
		}
	}

	/// <summary>
	/// Runs after every story ends (see showStory); only the listed story ids in stages 1-1-1 and
	/// 1-1-2 trigger a tutorial.
	/// </summary>
	protected void doStoryTeach(int iStoryId) {
		if(AccData.getInstance().m_strBattleType.Equals("STAGE")) {
			if(AccData.getInstance().m_iChapterId == 1 &&
			   AccData.getInstance().m_iSectionId == 1 &&
			   AccData.getInstance().m_iStageId == 1) {
				if(iStoryId == 500) {
					m_gameMain.showTeach(11);
				} else if(iStoryId == 501) {
					m_gameMain.showTeach(12);
				} else if(iStoryId == 502) {
					m_gameMain.showTeach(13);
				}
			} else if(AccData.getInstance().m_iChapterId == 1 &&
				AccData.getInstance().m_iSectionId == 1 &&
				AccData.getInstance().m_iStageId == 2) {
				if(iStoryId == 504) {
					m_gameMain.showTeach(18);
				}
			}
		}
	}

	protected void calcRuleTime() {
		// Accumulates across frames; within this class only continueGame sets it back to zero.
		AccData.getInstance().m_fBattleTime += m_fElapseTime;
	}

	/// <summary>
	/// The type attribute is upper-cased, so matching ignores case; an unknown type, an EXIT rule
	/// with no exit sprite, or an unmet condition falls through to false. Example for EXIT: player
	/// at (100, -30) and exit at (130, 10) become (100, 30) and (130, -10), difference (-30, 40),
	/// distance 50, which is within 50 and passes.
	/// </summary>
	public bool isBattleRule(XmlNode xmlRule) {
		string strRuleType = xmlRule.Attributes["type"].Value.ToUpper();

		if(strRuleType.Equals("CLEAR_BOSS")) {
			return AccData.getInstance().m_bKillBoss;
		} else if(strRuleType.Equals("CLEAR_ENEMY")) {
			return AccData.getInstance().m_iMonsterNum <= 0;
		} else if(strRuleType.Equals("CLEAR_BOX")) {
			// Also true when the stage has no boxes, since 0 >= 0.
			return AccData.getInstance().m_iBoxOpen >= AccData.getInstance().m_iBoxNum;
		} else if(strRuleType.Equals("ON_TIME")) {
			// Reaching exactly the limit still passes, because the comparison is <=.
			return AccData.getInstance().m_fBattleTime <= getMaxBattleTime(xmlRule);
		} else if(strRuleType.Equals("HP_OVER")) {
			return isHpOver(xmlRule.Attributes["hp"].Value);
		} else if(strRuleType.Equals("NO_HARM_BUFF")) {
			return !AccData.getInstance().m_bHarmBuff;
		} else if(strRuleType.Equals("EXIT")) {
			if(m_goExitSpr != null) {
				Vector3 p1 = m_goPlayerSpr.GetComponent<Transform>().localPosition;
				p1 = new Vector3(p1.x, -p1.y, 0);
				Vector3 p2 = m_goExitSpr.GetComponent<Transform>().localPosition;
				p2 = new Vector3(p2.x, -p2.y, 0);
				Vector3 vDist = VectorMath.getInstance().minus(p1, p2);
				float fDist = VectorMath.getInstance().magnitude(vDist);
				if(fDist <= 50) {
					return true;
				}
			}
		} else if(strRuleType.Equals("CLEAR_LAST_ROOM")) {
			if(m_lastRoomData.m_iMonsterNum <= 0) {
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Adds every support entry of type BATTLE_TIME to the node's time attribute. For example,
	/// time="120" with supports of 15 and 30 gives 165. The node must carry a time attribute;
	/// chkBattleEnd checks for it before calling this on the rule root.
	/// </summary>
	public float getMaxBattleTime(XmlNode xmlRule) {
		float fTime = float.Parse(xmlRule.Attributes["time"].Value);
		int ii = 0;
		int iCount = AccData.getInstance().m_listSupportData.Count;
		SupportData supportData = null;
		for(ii=0; ii<iCount; ii++) {
			supportData = AccData.getInstance().m_listSupportData[ii];
			if(supportData.m_strType.Equals("BATTLE_TIME")) {
				fTime += supportData.m_fTime;
			}
		}

		return fTime;
	}

	/// <summary>
	/// A plain number is an absolute HP threshold, and a value containing % is a share of each
	/// member's max HP. Every team member must be strictly above the threshold; an empty team
	/// returns true.
	/// </summary>
	protected bool isHpOver(string strHp) {
		bool bHpPer = strHp.IndexOf("%") != -1;
		TeamData baseTeamData = null;
		TeamData curTeamData = null;
		bool bIsHPOver = false;
		

		int ii = 0;
		int iCount = AccData.getInstance().m_listTeamData.Count;
		for(ii=0; ii<iCount; ii++) {
			baseTeamData = AccData.getInstance().m_listTeamData[ii];
			curTeamData = baseTeamData.m_curData;
			// Example: "30%" with max HP 200 gives a threshold of 60, so a member at exactly 60 HP
			// fails the rule.
			bIsHPOver = curTeamData.m_fHp > (!bHpPer ? float.Parse(strHp) : curTeamData.m_fMaxHp * (float.Parse(strHp.Replace("%", string.Empty)) / 100));
			if(!bIsHPOver) return false;
		}

		return true;
	}

	/// <summary>
	/// Reads the rule children with ids 0, 1 and 2 from the stage XML; all three must exist,
	/// because isBattleRule reads their attributes. Rule 0 alone decides the win; rules 1 and 2 are
	/// only stored as clear flags at that moment. The battle is lost when the controlled player's
	/// HP reaches zero, or when a time attribute on the rule root is exceeded. A win takes
	/// precedence over death in the same frame.
	/// </summary>
	protected void chkBattleEnd() {
		XmlNode xmlStage = AccData.getInstance().m_xmlStage;
		
		XmlNode xmlRoot = XMLManager.getInstance().getElementById(xmlStage, "rule");
		XmlNode xmlRule1 = XMLManager.getInstance().getElementById(xmlRoot, "0");
		XmlNode xmlRule2 = XMLManager.getInstance().getElementById(xmlRoot, "1");
		XmlNode xmlRule3 = XMLManager.getInstance().getElementById(xmlRoot, "2");
		bool bClear1 = isBattleRule(xmlRule1);
		bool bClear2 = isBattleRule(xmlRule2);
		bool bClear3 = isBattleRule(xmlRule3);

		if(bClear1) {
			// Win
			m_state = State.End;
			AccData.getInstance().m_bBattleClear1 = bClear1;
			AccData.getInstance().m_bBattleClear2 = bClear2;
			AccData.getInstance().m_bBattleClear3 = bClear3;
			if(m_iEndStoryId != 0) {
				showStory(m_iEndStoryId, delegate(GameObject gameObject2) { 
					showWinEffect();
				});
			} else {
				showWinEffect();
			}
		} else {
			if(isPlayerDead()) {
				// Lose
				m_state = State.End;
				showLoseEffect();
			} else {
				// Without a time attribute on the rule root, the battle has no timeout; with one,
				// the same BATTLE_TIME supports extend the deadline.
				if(xmlRoot.Attributes["time"] != null) {
					float fTime = getMaxBattleTime(xmlRoot);
					if(AccData.getInstance().m_fBattleTime > fTime) {
						// Lose
						m_state = State.End;
						showLoseEffect();
					}
				}
			}
		}
	}

	/// <summary>
	/// The battle ends as a win only in the effect's end callback, after the animation has played.
	/// </summary>
	protected void showWinEffect() {
		GameObject goWinEffect = Resources.Load<GameObject>("Prefabs/UIEnd/WinEffect"); 			
		GameObject goEffect = (GameObject)Instantiate(goWinEffect, new Vector3(0, 0, 0), Quaternion.identity);
		m_gameMain.addUIScene(goEffect);
		
		WinEffect winEffect = goEffect.GetComponent<WinEffect>();
		winEffect.addEndCallback(delegate(GameObject gameObject2) {
			m_gameMain.endBattle(true);
		});
	}

	/// <summary>
	/// After the lose animation, the revive choice is offered rather than ending the battle
	/// directly.
	/// </summary>
	protected void showLoseEffect() {
		GameObject goLoseEffect = Resources.Load<GameObject>("Prefabs/UIEnd/LoseEffect");
		GameObject goEffect = (GameObject)Instantiate(goLoseEffect, new Vector3(0, 0, 0), Quaternion.identity);
		m_gameMain.addUIScene(goEffect);
		
		LoseEffect loseEffect = goEffect.GetComponent<LoseEffect>();
		loseEffect.addEndCallback(delegate(GameObject gameObject2) {
			showLoseUI();
		});
	}

	/// <summary>
	/// RAID battles hide the buff option. If the player declines, the battle ends as a loss.
	/// iReborn 1 resets the whole battle. Value 2 clears all support data, which also removes
	/// BATTLE_TIME extensions, and then revives; any other value revives with supports kept.
	/// </summary>
	protected void showLoseUI() {
		bool bHideBuff = AccData.getInstance().m_strBattleType.Equals("RAID");
		m_gameMain.showRebornUI(bHideBuff, delegate(GameObject gameObject2, bool bReborn, int iReborn) {
			if(bReborn) {
				if(iReborn == 1) {
					m_gameMain.resetBattle();
				} else {
					if(iReborn == 2) {
						AccData.getInstance().m_listSupportData.Clear();
					}

					continueGame();
				}
			} else {
				m_gameMain.endBattle(false);
			}
		});
	}

	/// <summary>
	/// Checks only the controlled player sprite's team data, not the whole team list.
	/// </summary>
	protected bool isPlayerDead() {
		WorldPlayer player = m_goPlayerSpr.GetComponent<WorldPlayer>();
		TeamData baseTeamData = player.m_baseTeamData;
		TeamData curTeamData = baseTeamData.m_curData;
		if(curTeamData.m_fHp <= 0) {
			return true;
		}

		return false;
	}

	protected bool isAllPlayerDead() {
		int iCount = AccData.getInstance().m_listTeamData.Count;
		int ii = 0;
		TeamData curTeamData = null;
		TeamData baseTeamData = null;
		
		for(ii=0; ii<iCount; ii++) {
			baseTeamData = AccData.getInstance().m_listTeamData[ii];
			curTeamData = baseTeamData.m_curData;
			if(curTeamData.m_fHp > 0) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Revives every team member: stats are rebased from the base copy, HP and MP are refilled, SP,
	/// RP, TP and cooldown are zeroed, buffs are emptied and battle time restarts. It then clears
	/// the player sprite's combat timers and WorldEffect children, shows the stand action, resets
	/// the handler's HP and returns to Ready. m_bPause is left unchanged.
	/// </summary>
	protected void continueGame() {
		int iCount = AccData.getInstance().m_listTeamData.Count;
		int ii = 0;
		TeamData curTeamData = null;
		TeamData baseTeamData = null;
		
		for(ii=0; ii<iCount; ii++) {
			baseTeamData = AccData.getInstance().m_listTeamData[ii];
			curTeamData = baseTeamData.m_curData;
			curTeamData.rebaseStatus(baseTeamData);
			curTeamData.m_fHp = curTeamData.m_fMaxHp;
			curTeamData.m_fMp = curTeamData.m_fMaxMp;
			curTeamData.m_fSp = 0;
			curTeamData.m_fRp = 0;
			curTeamData.m_fTp = 0;
			curTeamData.m_fCDRemainTime = 0;
			curTeamData.m_dictBuff = new Dictionary<BuffData, GameObject>();
			curTeamData.m_listBuff = new List<BuffData>();
			curTeamData.m_skillState = TeamData.SkillState.None;
			AccData.getInstance().m_fBattleTime = 0;
		}

		WorldPlayer player = m_goPlayerSpr.GetComponent<WorldPlayer>();
		player.m_bDead = false;
		player.m_goAttackMonsterSpr = null;
		player.m_fRecoverElapseTime = 0;
		player.m_iNormalAtk = 0;
		player.m_fMpElapseTime = 0;
		player.m_fRpElapseTime = 0;
		player.m_fSpElapseTime = 0;
		player.m_fMoveDistance = 0;
		GeneralManager.getInstance().clearChild(player.m_goEffect, typeof(WorldEffect));
		player.m_goSpr.SetActive(true);
		GameSprite sprite = player.m_goSpr.GetComponent<GameSprite>();
		sprite.changeAction("stand");

		m_playerHandler.resetPlayerHp();

		m_state = State.Ready;
	}

	/// <summary>
	/// Sends the account id, token and team id to Equip.getTeamEquip. When the response has
	/// is_equip set, it builds the team list, replaces AccData's list and marks the data Ready.
	/// </summary>
	protected void getTeamEquip() {
		JSONObject jParam = new JSONObject();
		jParam.Add("acc_id", AccData.getInstance().m_iAccId);
		jParam.Add("token", AccData.getInstance().m_strToken);
		jParam.Add("team_id", AccData.getInstance().m_iTeamId);
		
		
		JSGateway.getInstance().addRequest("Equip.getTeamEquip", jParam, delegate(JSONObject jResult) {
			if(jResult.optBoolean("is_equip")) {
				List<TeamData> listTeamData = new List<TeamData>();

				JSONArray jEquipArr = jResult.optJSONArray("equip");
				int ii = 0;
				JSONObject jTeam = null;
				TeamData teamData = null;
				TeamData baseTeamData = null;
				int iCount = jEquipArr.Count;
				for(ii=0; ii<iCount; ii++) {
					jTeam = jEquipArr.optJSONObject(ii);
					// Each member is built twice from the same JSON: the base copy keeps the
					// computed stats, and the current copy, linked through m_curData, starts with
					// full HP and MP and takes battle changes. continueGame rebases from the base
					// copy.
					baseTeamData = getTeamData(jTeam);
					baseTeamData.calcStatus();
					teamData = getTeamData(jTeam);
					teamData.calcStatus();
					teamData.m_fHp = teamData.m_fMaxHp;
					teamData.m_fMp = teamData.m_fMaxMp;
					teamData.m_fSp = 0;
					teamData.m_fRp = 0;
					teamData.m_fTp = 0;
					baseTeamData.m_curData = teamData;

					listTeamData.Add(baseTeamData);
				}

				AccData.getInstance().m_listTeamData = listTeamData;

				m_dataState = DataState.Ready;
			}
		});
	}

	protected BagItemData getBagItemData(JSONObject jItem) {
		BagItemData bagData = new BagItemData();
		bagData.m_iAccId = jItem.optInt("acc_id");
		bagData.m_iBagId = jItem.optInt("bag_id");
		bagData.m_itemData = ItemManager.getInstance().getItemDataByJson(jItem.optJSONObject("item"));

		return bagData;
	}

	/// <summary>
	/// Builds one member from the JSON. Each present slot is stored and absent slots stay unset.
	/// Prefix ids are collected from the six gear slots but not from the active slot. The passive
	/// slot's item is added as a passive skill, and every prefix is then turned into another
	/// passive skill.
	/// </summary>
	protected TeamData getTeamData(JSONObject jTeam) {
		TeamData teamData = new TeamData();
		teamData.m_iCharId = jTeam.optInt("char_id");

		JSONObject jItem = null;

		List<string> listPrefix = new List<string>();
		jItem = jTeam.optJSONObject("weap_data");
		if(jItem != null) {
			teamData.m_weapData = getBagItemData(jItem);
			listPrefix.AddRange(teamData.m_weapData.m_itemData.m_arrPrefix);
		}
		jItem = jTeam.optJSONObject("head_data");
		if(jItem != null) {
			teamData.m_headData = getBagItemData(jItem);
			listPrefix.AddRange(teamData.m_headData.m_itemData.m_arrPrefix);
		}
		jItem = jTeam.optJSONObject("hand_data");
		if(jItem != null) {
			teamData.m_handData = getBagItemData(jItem);
			listPrefix.AddRange(teamData.m_handData.m_itemData.m_arrPrefix);
		}
		jItem = jTeam.optJSONObject("body_data");
		if(jItem != null) {
			teamData.m_bodyData = getBagItemData(jItem);
			listPrefix.AddRange(teamData.m_bodyData.m_itemData.m_arrPrefix);
		}
		jItem = jTeam.optJSONObject("leg_data");
		if(jItem != null) {
			teamData.m_legData = getBagItemData(jItem);
			listPrefix.AddRange(teamData.m_legData.m_itemData.m_arrPrefix);
		}
		jItem = jTeam.optJSONObject("ornament_data");
		if(jItem != null) {
			teamData.m_ornamentData = getBagItemData(jItem);
			listPrefix.AddRange(teamData.m_ornamentData.m_itemData.m_arrPrefix);
		}
		jItem = jTeam.optJSONObject("active_data");
		if(jItem != null) {
			teamData.m_activeData = getBagItemData(jItem);
		}
		jItem = jTeam.optJSONObject("passive_data");
		if(jItem != null) {
			teamData.m_passiveData = getBagItemData(jItem);
			// The passive slot's item must be a SkillData, or this cast throws.
			SkillData skillData = (SkillData)teamData.m_passiveData.m_itemData;
			teamData.m_listPassiveSkill.Add(skillData);
		}

		doTeamPrefix(teamData, listPrefix);

		return teamData;
	}

	/// <summary>
	/// Each prefix must parse as an int, or int.Parse throws. Its canonical text is looked up in
	/// the prefix table, so "007" is found as id "7". Unknown ids are skipped, and duplicate
	/// prefixes add duplicate skills.
	/// </summary>
	protected void doTeamPrefix(TeamData teamData, List<string> listPrefix) {
		SkillData skillData = null;
		XmlNode xmlPrefix = null;
		int iId = 0;
		
		int ii=0;
		int iCount = listPrefix.Count;
		for(ii=0; ii<iCount; ii++) {
			iId = int.Parse(listPrefix[ii]);
			xmlPrefix = XMLManager.getInstance().getElementById("prefix", iId.ToString());
			if(xmlPrefix == null) {
				continue;
			}
			skillData = SkillManager.getInstance().getSkillDataByPrefix(xmlPrefix);

			teamData.m_listPassiveSkill.Add(skillData);
		}
	}

	/// <summary>
	/// On close, the caller's callback runs first and the story tutorial check runs after it.
	/// </summary>
	public void showStory(int iStoryId, UIStory.doStoryEndCallback callback) {
		GameObject goStory = Resources.Load<GameObject>("Prefabs/UIStory/UIStory");
		GameObject goSpr = (GameObject)Instantiate(goStory, new Vector3(0, 0, 0), Quaternion.identity);
		m_gameMain.addUIScene(goSpr);
		UIStory story = goSpr.GetComponent<UIStory>();
		story.m_iStoryId = iStoryId;
		story.addEndCallback(delegate (GameObject gameObject2) {
			callback(gameObject2);
			doStoryTeach(iStoryId);
		});
	}

	/// <summary>
	/// Closing the panel moves the battle UI into view, unpauses the battle and arms the one-time
	/// entry tutorial.
	/// </summary>
	protected void showRule() {
		GameObject goRulePanel = Resources.Load<GameObject>("Prefabs/UIBattle/UIRule");
		GameObject goSpr = (GameObject)Instantiate(goRulePanel, new Vector3(0, 0, 0), Quaternion.identity);
		m_gameMain.addUIScene(goSpr);
		UIRule uiRule = goSpr.GetComponent<UIRule>();
		uiRule.addEndCallback(delegate(GameObject gameObject2) {
			m_goUIBattle.GetComponent<Transform>().localPosition = new Vector3(0, 0, -500);
			m_bPause = false;
			m_bRuleEnd = true;
		});
	}
}
