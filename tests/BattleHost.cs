// Helpers of the battle tests: reach the main page or the tutorial battle by signing up, open the
// stage list, enter a stage, get past the overlays a battle opens (rule panel, tutorial steps,
// stories), steer the joystick and look at the battle's state.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public static class BattleHost
{
    static int s_iAcc;

    public static GameMain gameMain { get { GameObject go = Engine.find("Stage"); return go == null ? null : go.GetComponent<GameMain>(); } }
    /// <summary>The battle object (GameMain.m_goBattle starts as a blank object, see Player), or null.</summary>
    public static GameObject battle { get { return gameMain == null || gameMain.m_goBattle == null || gameMain.m_goBattle.GetComponent<GameBattle>() == null ? null : gameMain.m_goBattle; } }
    public static GameBattle gameBattle { get { return battle.GetComponent<GameBattle>(); } }
    public static GameMap gameMap { get { return battle.GetComponent<GameMap>(); } }
    public static GameObject player { get { return battle.GetComponent<PlayerMap>().m_goPlayerSpr; } }
    public static WorldPlayer worldPlayer { get { return player.GetComponent<WorldPlayer>(); } }
    public static TeamData curTeam { get { return worldPlayer.m_baseTeamData.m_curData; } }
    public static Account account { get { return GameHost.server.findAccount(AccData.getInstance().m_iAccId); } }

    /// <summary>The player's cell (x, y with y down), from its world position.</summary>
    public static Vector2 playerCell
    {
        get { Vector3 v = player.transform.localPosition; return new Vector2(v.x / 64f, -v.y / 64f); }
    }

    /// <summary>Signs a new account up; with bTutorial false the phone already played the tutorial battle, so the main page shows.</summary>
    public static void signUp(bool bTutorial = false)
    {
        GameHost.start("Start");
        if (!bTutorial)
        {
            PlayerPrefs.SetInt("is_teach_battle", 1);
            PlayerPrefs.SetInt("is_teach", 1);
        }
        string strAcc = "battle" + (++s_iAcc).ToString("D2") + Guid.NewGuid().ToString("N").Substring(0, 6);
        GameHost.fillSignUp(strAcc, "secret123", "secret123");
        GameHost.tap("RegPage/m_goRegBtn");
        GameHost.runUntil(() => Engine.loadedScene == "Game");
        if (!bTutorial) GameHost.runUntil(() => mainPageShown());
    }

    public static bool mainPageShown()
    {
        GameObject go = Engine.find("MainPage");
        UIMain uiMain = Engine.find("UIMain") == null ? null : Engine.find("UIMain").GetComponent<UIMain>();
        return go != null && uiMain != null && uiMain.m_curPage == UIMain.UIPage.Main && uiMain.m_uiState != UIMain.UIState.Loading;
    }

    /// <summary>Home again: the main page reloads the account from the server.</summary>
    public static void refreshMainPage()
    {
        GameHost.tap("UIMain/m_goMenu/m_goHomeBtn");
        GameHost.runUntil(() => Engine.find("MainPage") == null || !mainPageShown());
        GameHost.runUntil(() => mainPageShown());
    }

    /// <summary>A new account (past the tutorial) in stage 1-1-N of the stage list, N unlocked on the server first.</summary>
    public static void startStage(int iStageId)
    {
        signUp();
        for (int i = 2; i <= iStageId; i++) account.m_dictLocation["1-1-" + i] = new bool[3];
        openStagePage();
        enterStage(iStageId);
    }

    /// <summary>An RPC request of the signed-in account: acc_id, token and the given key, value pairs.</summary>
    public static JSONObject request(params object[] arrKeyValue)
    {
        JSONObject j = GameServer.reply(arrKeyValue);
        j.Add("acc_id", AccData.getInstance().m_iAccId);
        j.Add("token", AccData.getInstance().m_strToken);
        return j;
    }

    /// <summary>The stage page of the account's chapter, once the locations are in.</summary>
    public static StagePage openStagePage()
    {
        GameHost.tap("UIMain/m_goMenu/m_goBattleBtn");
        GameHost.runUntil(() => Engine.find("StagePage") != null && Engine.find("Stage/StageBtn1") != null
            && Engine.find("UIMain").GetComponent<UIMain>().m_uiState != UIMain.UIState.Loading);
        return Engine.find("StagePage").GetComponent<StagePage>();
    }

    /// <summary>Taps the stage on the stage page and waits until the battle runs (rule panel closed), getting past overlays.</summary>
    public static void enterStage(int iStageId)
    {
        GameHost.tap("Stage/StageBtn" + iStageId);
        waitBattle();
    }

    public static void waitBattle()
    {
        GameHost.runUntil(() => battle != null && gameBattle.m_state != GameBattle.State.Init, 15f);
        // The entry tutorial opens the frame after the rule panel closes.
        Func<bool> running = () => !gameBattle.m_bPause && Engine.find("UIRule") == null && !overlay();
        run(running, 10f);
        Engine.step();
        Engine.step();
        run(running, 10f);
    }

    /// <summary>An overlay is open that pauses the battle until the player answers it.</summary>
    public static bool overlay()
    {
        return Engine.find("UITeach") != null || Engine.find("UIStory") != null || Engine.find("UIBattleBuff") != null || Engine.find("UIBuffDetail") != null;
    }

    /// <summary>
    /// Answers the open overlays: each tutorial step, a story (skipped), the support-buff draw
    /// (entered as it is), a buff's detail (closed). True when there was one.
    /// </summary>
    public static bool dismiss()
    {
        GameObject go;
        if ((go = Engine.find("UITeach")) != null)
        {
            UITeach uiTeach = go.GetComponent<UITeach>();
            if (uiTeach.m_state == UITeach.State.Step) Engine.tap(AccData.getInstance().m_goLockBtn);
            else Engine.step();
            return true;
        }
        if ((go = Engine.find("UIStory")) != null)
        {
            UIStory uiStory = go.GetComponent<UIStory>();
            // Skipping stops at a choice: the first option is taken.
            if (uiStory.m_state == UIStory.State.Ready && uiStory.m_goUISelect.activeSelf) Engine.tap(uiStory.m_goSelectContain.GetComponentInChildren<SelectBtn>().gameObject);
            else if (uiStory.m_state == UIStory.State.Ready) GameHost.tap("UIStory/m_goSkipBtn");
            else Engine.step();
            return true;
        }
        if (Engine.find("UIBuffDetail") != null)
        {
            GameHost.tap("UIBuffDetail");
            return true;
        }
        if (Engine.find("UIBattleBuff") != null)
        {
            // The free first support is drawn before it can be entered.
            if (Engine.find("UILoading") != null || AccData.getInstance().m_listSupportData.Count == 0) { Engine.step(); return true; }
            GameHost.tap("UIBattleBuff/m_goEnterBtn");
            return true;
        }
        return false;
    }

    /// <summary>Runs frames (a millisecond apart) until the condition holds, answering overlays on the way; false if it never did.</summary>
    public static bool runFor(Func<bool> cond, float fMaxSeconds)
    {
        for (int i = 0; i < fMaxSeconds * 60 && !cond(); i++)
        {
            if (!dismiss()) Engine.step();
            Thread.Sleep(1);
        }
        return cond();
    }

    /// <summary>runFor, failing with the screen when the condition never held.</summary>
    public static void run(Func<bool> cond, float fMaxSeconds = 20f)
    {
        Assert.True(runFor(cond, fMaxSeconds), "condition not met; screen:\n" + Engine.describe());
    }

    /// <summary>
    /// Holds the joystick and steers toward the cell until the player is within 0.3 cells of it or
    /// the condition holds; overlays are answered and the stick pressed again. False when the
    /// time runs out.
    /// </summary>
    public static bool walkTo(float fCellX, float fCellY, float fMaxSeconds = 10f, Func<bool> until = null)
    {
        GameObject goJoystick = battle.GetComponentInChildren<UIBattle>().m_goJoystick;
        Vector2 vDown = goJoystick.transform.position;
        Func<bool> done = () => (until != null && until()) || (new Vector2(fCellX, fCellY) - playerCell).magnitude < 0.3f;
        int iTouch = -1;
        for (int i = 0; i < fMaxSeconds * 60 && !done(); i++)
        {
            if (overlay())
            {
                if (iTouch >= 0) { Input.endTouch(iTouch); Engine.step(); iTouch = -1; }
                dismiss();
                continue;
            }
            if (iTouch < 0) { iTouch = Input.beginTouch(goJoystick, vDown); Engine.step(); }
            // Screen y is up, cells count down.
            Vector2 vDelta = new Vector2(fCellX, fCellY) - playerCell;
            Input.moveTouch(iTouch, vDown + new Vector2(vDelta.x, -vDelta.y).normalized * 40f);
            Engine.step();
        }
        if (iTouch >= 0) { Input.endTouch(iTouch); Engine.step(); Engine.step(); }
        return done();
    }

    static bool monsterLeft() { return AccData.getInstance().m_iMonsterNum > 0 && battle != null; }

    /// <summary>The cell of a monster (x, y with y down).</summary>
    public static Vector2 cellOf(GameObject go)
    {
        Vector3 v = go.transform.localPosition;
        return new Vector2(v.x / 64f, -v.y / 64f);
    }

    /// <summary>
    /// Walks into the monsters' room, then closes in on the nearest monster alive until every
    /// monster is dead; the attacks fall by themselves.
    /// </summary>
    public static void clearMonsters(float fCellX, float fCellY)
    {
        walkTo(fCellX, fCellY, 15f, () => !monsterLeft());
        for (int i = 0; i < 30 && monsterLeft(); i++)
        {
            GameObject goMonster = battle.GetComponent<MonsterMap>().m_listMonster.Where(go => go != null && !go.GetComponent<WorldMonster>().m_bDead)
                .OrderBy(go => (cellOf(go) - playerCell).magnitude).FirstOrDefault();
            if (goMonster == null) break;
            walkTo(cellOf(goMonster).x, cellOf(goMonster).y, 3f, () => !monsterLeft() || goMonster == null || (cellOf(goMonster) - playerCell).magnitude < 2f);
            runFor(() => !monsterLeft() || goMonster == null || goMonster.GetComponent<WorldMonster>().m_bDead, 3f);
        }
        run(() => AccData.getInstance().m_iMonsterNum <= 0, 10f);
    }

    /// <summary>The card draw after the win screen, past its tutorial step, with the free first box open.</summary>
    public static void waitCardDraw()
    {
        GameHost.runUntil(() => Engine.find("UIBattleDraw") != null);
        run(() => Engine.find("UITeach") == null && GameHost.find("UIBattleDraw/m_goItemBtn1").GetComponent<BattleDrawItem>().m_goGetIcon.activeSelf, 5f);
    }

    /// <summary>Waits through the win effect to the win screen.</summary>
    public static UIWin waitWin()
    {
        run(() => Engine.find("UIWin") != null && Engine.find("UILoading") == null, 15f);
        Engine.step();
        return Engine.find("UIWin").GetComponent<UIWin>();
    }
}
