/*
 * Drives the bag, character, equipment, upgrade, prefix-shuffle and exchange pages, one fresh
 * account per test. Each test makes that account with BagHost.mainPage, whose setUp lambda changes
 * the server's Account before the main page loads it. The test then taps through the pages and
 * checks three things: the screen texts, the server's Account (the saved state) and AccData (the
 * client's copy). Several tests compare the last two, to tell a change only shown on screen from
 * one that was saved.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BagTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each Fact, so this constructor and Dispose give every test
    /// its own server start and stop.
    /// </summary>
    public BagTests() { GameHost.startServer(); }
    public void Dispose() { GameHost.stopServer(); }

    /// <summary>
    /// The character page shows an EquipPage inside it; the tests read the shown character id and
    /// stats from that component.
    /// </summary>
    static EquipPage equipPage() { return GameHost.find("EquipPage").GetComponent<EquipPage>(); }

    /// <summary>From the main page, a mission's Go, to the page it leads to.</summary>
    static void goMission(string strType, string strPage)
    {
        GameHost.tap("MainPage/m_goMissionBtn");
        GameHost.runUntil(() => Engine.find("MissionBar") != null);
        GameHost.closeTeach();
        // First throws when no bar has that type, which fails the test rather than tapping the
        // wrong mission.
        Engine.tap(GameHost.find("MissionPage").GetComponentsInChildren<MissionBar>().First(b => b.m_strType == strType).m_goGoBtn);
        BagHost.waitPage(strPage);
    }

    [Fact]
    public void CharacterPageCyclesTheUnlockedCharactersAndShowsStatsAndCost()
    {
        // With 1 at positions 0 and 2, characters 1 and 3 are the unlocked ones, as the cycling
        // asserts below show.
        BagHost.mainPage("bagger01", acc => acc.m_arrChar = new[] { 1, 0, 1, 0 });
        GameHost.openPage("UIMain/m_goCharBtn", "CharPage");
        Assert.Equal(1, equipPage().m_iCharId);
        Assert.Equal("70", GameHost.text("EquipPage/m_goAtkText"));
        Assert.Equal("負重:15/30", GameHost.text("EquipPage/m_goCostText"));

        // Next goes from 1 to 3, skipping locked character 2, and from 3 wraps back to 1; Prev
        // wraps the other way.
        GameHost.tap("CharPage/m_goNextBtn");
        Assert.Equal(3, equipPage().m_iCharId);
        Assert.Equal("35", GameHost.text("EquipPage/m_goAtkText"));
        Assert.Equal("負重:0/30", GameHost.text("EquipPage/m_goCostText"));
        GameHost.tap("CharPage/m_goNextBtn");
        Assert.Equal(1, equipPage().m_iCharId);
        GameHost.tap("CharPage/m_goPrevBtn");
        Assert.Equal(3, equipPage().m_iCharId);

        // With two unlocked characters, each swipe switches to the other one. The check on
        // AccData.m_iCharId shows the choice reaches the account data, not only the page.
        BagHost.swipe(GameHost.find("EquipPage/m_goCharBody"), 120);
        Assert.Equal(1, equipPage().m_iCharId);
        BagHost.swipe(GameHost.find("EquipPage/m_goCharBody"), -120);
        Assert.Equal(3, AccData.getInstance().m_iCharId);
        Assert.Equal(3, equipPage().m_iCharId);
    }

    [Fact]
    public void TheBagListsTheItemsAndALongPressShowsEachKindOfDetail()
    {
        // Item 1 gets some exp so that its detail's exp bar is wider than zero. The bag is then
        // filled with resource items up to m_iBagSize, giving ids 1 to 30 and "30/30".
        BagHost.mainPage("bagger03", acc => { acc.bagItem(1).m_item.m_iExp = 5; while (acc.bagItemNum < acc.m_iBagSize) acc.addBagItem(ItemRecord.create("RES", 1)); });
        GameHost.openPage("UIMain/m_goBagBtn", "BagPage");
        Assert.Equal(Enumerable.Range(1, 30), BagHost.bagIds());
        Assert.Equal("30/30", GameHost.text("BagPage/m_goNumText"));

        // Each item kind opens its own detail page: the weapon in slot 1 opens UIDetail, which
        // hides the bag page; item 2 opens UISkillDetail; resource item 30 opens UIResDetail.
        BagHost.longPress(BagHost.bagBtn(1));
        GameHost.runUntil(() => Engine.find("UIDetail/m_goInfo") != null);
        GameHost.closeTeach();
        Assert.Equal("新手之劍", GameHost.text("UIDetail/m_goNameText"));
        Assert.Equal("戰鬥力:16", GameHost.text("UIDetail/m_goBPText"));
        Assert.True(GameHost.find("UIDetail").GetComponent<UIDetail>().m_goExpBar.transform.localScale.x > 0);
        Assert.Null(Engine.find("BagPage"));
        GameHost.tap("UIDetail/m_goEnterBtn");
        Assert.Null(Engine.find("UIDetail"));

        BagHost.longPress(BagHost.bagBtn(2));
        Assert.Equal("元素衝擊", GameHost.text("UISkillDetail/m_goNameText"));
        GameHost.tap("UISkillDetail/m_goEnterBtn");
        // The last item of the full bag, once the list is dragged to its end.
        Engine.press(BagHost.bagBtn(13), new Vector2(0, 800), 0.2f);
        // Half a second of frames lets the dragged list settle before item 30 is pressed.
        Engine.runSeconds(0.5f);
        BagHost.longPress(BagHost.bagBtn(30));
        Assert.Equal("強化石", GameHost.text("UIResDetail/m_goNameText"));
        Assert.StartsWith("強化裝備時使用的素材", GameHost.text("UIResDetail/m_goDesText"));
        GameHost.tap("UIResDetail/m_goEnterBtn");
        Assert.Null(Engine.find("UIResDetail"));
    }

    [Fact]
    public void AnItemEquippedFromTheBagIsSavedWhenTheTeamPagesAreLeft()
    {
        // The two new items take bag ids 3 and 4 after the starting items 1 and 2. The weapon slot
        // lists only 3, so the bag page leaves out the head item.
        Account acc = BagHost.mainPage("bagger02", a => { a.addBagItem(ItemRecord.create("WEAP", 5, 2)); a.addBagItem(ItemRecord.create("HEAD", 1)); });
        GameHost.openPage("UIMain/m_goCharBtn", "CharPage");
        GameHost.openPage("EquipPage/m_goWeapBtn", "BagPage");
        Assert.Equal(new[] { 3 }, BagHost.bagIds());

        // Equipping item 3 raises the load from 15 to 17. The team change is held on the client
        // (m_bTeamChange set) while the server's slot still holds item 1.
        GameHost.tap("BagBtn");
        BagHost.waitPage("EquipPage");
        Assert.Equal(3, AccData.getInstance().m_listTeamData[0].m_weapData.m_iBagId);
        Assert.Equal("負重:17/30", GameHost.text("EquipPage/m_goCostText"));
        Assert.True(AccData.getInstance().m_bTeamChange);
        Assert.Equal(1, acc.team(1)[0][0]);

        // Leaving for home saves the team: the server slot becomes 3 and the flag is cleared.
        GameHost.tap("UIMain/m_goHomeBtn");
        GameHost.waitMainPage();
        Assert.Equal(3, acc.team(1)[0][0]);
        Assert.False(AccData.getInstance().m_bTeamChange);
    }

    [Fact]
    public void AnOverweightCharacterShowsItsMessageAndThePageStays()
    {
        // A max load of 16 with the new weapon gives 17/16. Both going home and switching
        // character are then refused with the overweight message.
        Account acc = BagHost.mainPage("bagger04", a => { a.m_iMaxCost = 16; a.addBagItem(ItemRecord.create("WEAP", 5, 2)); });
        GameHost.openPage("UIMain/m_goCharBtn", "CharPage");
        GameHost.openPage("EquipPage/m_goWeapBtn", "BagPage");
        GameHost.tap("BagBtn");
        BagHost.waitPage("EquipPage");
        Assert.Equal("負重:17/16", GameHost.text("EquipPage/m_goCostText"));

        GameHost.tap("UIMain/m_goHomeBtn");
        Assert.Equal("裝備過重，\n請返回修改！", GameHost.text("UIFail/m_goMsgText"));
        GameHost.tap("UIFail/EnterBtn");
        GameHost.tap("CharPage/m_goNextBtn");
        Assert.Equal("裝備過重，\n請返回修改！", GameHost.text("UIFail/m_goMsgText"));
        GameHost.tap("UIFail/EnterBtn");
        // After 60 frames, the main page is still absent and the server team is unchanged, so
        // nothing was saved.
        Engine.run(60);
        GameHost.find("CharPage");
        Assert.Null(Engine.find("MainPage"));
        Assert.Equal(1, acc.team(1)[0][0]);
    }

    [Fact]
    public void ALongPressOnAWornSlotOpensTheMenuForTheDetailOrTheChangeOfThatSlot()
    {
        BagHost.mainPage("bagger05");
        GameHost.openPage("UIMain/m_goCharBtn", "CharPage");
        BagHost.longPress(GameHost.find("EquipPage/m_goActiveBtn"));
        GameHost.tap("UIDetailMenu/m_goDetailBtn");
        Assert.Equal("元素衝擊", GameHost.text("UISkillDetail/m_goNameText"));
        Assert.Null(Engine.find("UIDetailMenu"));
        GameHost.tap("UISkillDetail/m_goEnterBtn");

        // On a worn slot, Detail shows the item and closes the menu, while Change opens the bag
        // page in that slot's equip state. The bag lists nothing because this account has no spare
        // weapon.
        BagHost.longPress(GameHost.find("EquipPage/m_goWeapBtn"));
        GameHost.tap("UIDetailMenu/m_goChangeBtn");
        BagHost.waitPage("BagPage");
        Assert.Equal(AccData.EquipState.Weap, AccData.getInstance().m_equipState);
        Assert.Empty(BagHost.bagIds());
    }

    [Fact]
    public void ShufflingPrefixesFromTheDetailSpendsPointsAndChangesThem()
    {
        Account acc = BagHost.mainPage("bagger06");
        goMission("SHUFFLE_PREFIX", "BagPage");
        BagHost.longPress(BagHost.bagBtn(1));
        GameHost.runUntil(() => Engine.find("UIDetail/m_goInfo") != null);
        GameHost.closeTeach();
        // The cost is read after Next on the detail page. It is 15 for the first shuffle; 35
        // points are left afterwards, and the next cost shows 30.
        GameHost.tap("UIDetail/m_goNextBtn");
        Assert.Equal("15", GameHost.text("UIDetail/m_goShuffleText"));
        Assert.Null(Engine.find("PrefixBar"));

        GameHost.tap("UIDetail/m_goShuffleBtn");
        GameHost.runUntil(() => Engine.find("PrefixBar") != null);
        Assert.Equal(35, acc.m_iPoint);
        Assert.Equal(35, AccData.getInstance().m_iPoint);
        Assert.NotEqual("0", acc.bagItem(1).m_item.m_strPrefix);
        // The prefix row must start with the name found under the new prefix id in the "prefix"
        // table.
        string strName = XMLManager.getInstance().getElementById("prefix", acc.bagItem(1).m_item.m_strPrefix).Attributes["name"].Value;
        Assert.StartsWith(strName, GameHost.text("PrefixBar/Text"));
        Assert.Equal("30", GameHost.text("UIDetail/m_goShuffleText"));
        Assert.Equal(1, acc.m_dictDone["SHUFFLE_PREFIX"]);

        // 29 points is one under the shown cost of 30, so the shuffle is refused and the prefix
        // stays the same.
        acc.m_iPoint = 29;
        string strPrefix = acc.bagItem(1).m_item.m_strPrefix;
        GameHost.tap("UIDetail/m_goShuffleBtn");
        Assert.Equal("所持靈石不足！", GameHost.text("UIFail/m_goMsgText"));
        Assert.Equal(strPrefix, acc.bagItem(1).m_item.m_strPrefix);
    }

    [Fact]
    public void UpgradingWithMaterialsRaisesLevelAndExpForMoneyAndTooLittleMoneyShowsItsMessage()
    {
        Account acc = BagHost.mainPage("bagger07", a => { a.addBagItem(ItemRecord.create("RES", 1)); a.addBagItem(ItemRecord.create("RES", 1)); });
        goMission("UPGRADE", "UpgradePage");
        GameHost.openPage("UpgradePage/m_goItemBtn", "BagPage");
        // The main-item list holds the starting items 1 and 2, and the material list holds the two
        // resources 3 and 4.
        Assert.Equal(new[] { 1, 2 }, BagHost.bagIds());
        Engine.tap(BagHost.bagBtn(1));
        BagHost.waitPage("UpgradePage");
        Assert.Equal(1, AccData.getInstance().m_upgradeMainData.m_iBagId);

        GameHost.openPage("UpgradePage/m_goSelectBtn", "BagPage");
        Assert.Equal(new[] { 3, 4 }, BagHost.bagIds());
        Engine.tap(BagHost.bagBtn(3));
        Engine.tap(BagHost.bagBtn(4));
        Assert.Equal(new[] { 3, 4 }, AccData.getInstance().m_listUpgradeData.Select(b => b.m_iBagId));
        GameHost.openPage("UIMain/m_goBackBtn", "UpgradePage");
        Assert.Equal("金錢:300", GameHost.text("UpgradePage/m_goUpgradeCostText"));

        int iMoney = acc.m_iMoney;
        // Only the client copy is lowered, to 299, one under the 300 cost. The refusal leaves the
        // server bag at 4 items.
        AccData.getInstance().m_iMoney = 299;
        GameHost.tap("UpgradePage/m_goUpgradeBtn");
        Assert.Equal("強化失敗，金錢不足！", GameHost.text("UIFail/m_goMsgText"));
        GameHost.tap("UIFail/EnterBtn");
        Assert.Equal(4, acc.bagItemNum);

        AccData.getInstance().m_iMoney = iMoney;
        GameHost.tap("UpgradePage/m_goUpgradeBtn");
        GameHost.runUntil(() => Engine.find("UIUpgrade") != null);
        // A real upgrade spends 300 on both sides, levels item 1 to 2 and consumes both materials,
        // so the bag holds 2 items.
        Assert.Equal(iMoney - 300, acc.m_iMoney);
        Assert.Equal(iMoney - 300, AccData.getInstance().m_iMoney);
        Assert.Equal(2, acc.bagItem(1).m_item.m_iLv);
        Assert.Equal(200 - 112, acc.bagItem(1).m_item.m_iExp);   // two materials of 100; level 1 needs 112
        Assert.Equal(2, acc.bagItemNum);
        Assert.Equal(2, AccData.getInstance().m_upgradeMainData.m_itemData.m_iLv);
        Assert.Equal(1, acc.m_dictDone["UPGRADE"]);
    }

    [Fact]
    public void ExchangingThreeItemsGivesOneNewItem()
    {
        // The three resources take ids 3, 4 and 5: 3 fills the first slot, and 4 and 5 are picked
        // as the other two.
        Account acc = BagHost.mainPage("bagger08", a => { for (int i = 0; i < 3; i++) a.addBagItem(ItemRecord.create("RES", 1)); });
        GameHost.openPage("UIMain/m_goGotchaBtn", "GotchaPage");
        GameHost.openPage("GotchaPage/m_goExchangeBtn", "ExchangePage");
        GameHost.openPage("ExchangePage/m_goResBtn1", "BagPage");
        Assert.Equal(new[] { 3, 4, 5 }, BagHost.bagIds());
        Engine.tap(BagHost.bagBtn(3));
        BagHost.waitPage("ExchangePage");
        GameHost.openPage("ExchangePage/m_goSelectBtn", "BagPage");
        Engine.tap(BagHost.bagBtn(4));
        Engine.tap(BagHost.bagBtn(5));
        GameHost.openPage("UIMain/m_goBackBtn", "ExchangePage");
        Assert.Equal("每日首次免費", GameHost.text("ExchangePage/m_goCostText"));

        // The first exchange of the day is free, so points stay at 50. Items 3 to 5 are replaced
        // by new item 6, and the next exchange shows a cost of 1.
        GameHost.tap("ExchangePage/m_goExchangeBtn");
        GameHost.runUntil(() => Engine.find("UIExchange") != null);
        Assert.Equal(new[] { 1, 2, 6 }, acc.m_listBag.Select(b => b.m_iBagId));
        Assert.Equal(2, acc.bagItem(6).m_item.m_iStar);
        Assert.Equal(50, acc.m_iPoint);
        Assert.Equal(1, acc.m_iExchangeNum);
        Assert.Equal("使用靈石 1", GameHost.text("ExchangePage/m_goCostText"));
        Assert.Equal(1, acc.m_dictDone["EXCHANGE"]);
    }
}
