// The "Game" scene's gacha, shop, point purchases, serial codes, mail, missions and events, played
// through their pages against the server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests : IDisposable
{
    public ShopTests() { GameHost.startServer(); }
    public void Dispose() { GameHost.stopServer(); }

    /// <summary>
    /// The client's singleton, as opposed to the server-side Account each test gets from startMain.
    /// </summary>
    static AccData accData { get { return AccData.getInstance(); } }

    /// <summary>
    /// Collects the components of type T on the root found by path and on its children.
    /// </summary>
    static T[] all<T>(string strRoot) where T : Component { return GameHost.find(strRoot).GetComponentsInChildren<T>(); }

    static string shown(GameObject go) { return go.GetComponent<TextMesh>().text; }

    /// <summary>
    /// Every draw page is reached through the gacha page and one of its buttons.
    /// </summary>
    static void openDrawPage(string strBtn, UIMain.UIPage page)
    {
        ShopHost.openPage("m_goGotchaBtn", UIMain.UIPage.Gotcha);
        GameHost.tap("GotchaPage/" + strBtn);
        ShopHost.waitPage(page);
    }

    // ---------------- Gacha ----------------

    [Fact]
    public void TenWeaponDrawsAreRevealedOneByOneThenListedAndGoIntoTheBag()
    {
        // The lambda edits the server-side account before the game starts with it. Here it sets
        // 12345 money, which affords 12 draws at 1000 each, so the 100-draw button shows 12.
        Account acc = ShopHost.startMain("gacha001", a => a.m_iMoney = 12345);
        openDrawPage("m_goWeapBtn", UIMain.UIPage.DrawWeap);
        Assert.Equal("12", GameHost.text("m_go100NDrawText"));

        GameHost.tap("m_go10NDrawBtn");
        GameHost.runUntil(() => Engine.find("UIDraw") != null);
        // Ten draws cost 10000, leaving 2345 on server and client, and the button then shows 2.
        // The bag holds the 2 starting items plus 10 weapons.
        Assert.Equal(2345, acc.m_iMoney);
        Assert.Equal(2345, accData.m_iMoney);
        Assert.Equal(12, accData.m_iBagItemNum);
        Assert.Equal(12, acc.bagItemNum);
        Assert.All(acc.m_listBag.Skip(2), b => Assert.Equal("WEAP", b.m_item.m_strType));
        Assert.Equal("2", GameHost.text("m_go100NDrawText"));

        // The hammer, then, once the first card has landed, a card a tap, then the list.
        GameHost.tap("UIDraw");
        // The first tap skips the hammer. Once the draw reaches End, the first card has landed.
        GameHost.runUntil(() => GameHost.find("UIDraw").GetComponent<UIDraw>().m_drawState == UIDraw.DrawState.End);
        // iTaps starts at 1 and counts one more per tap, so 11 means 10 taps: nine show cards 2 to
        // 10 and the tenth opens the list.
        int iTaps = 1;
        for (; Engine.find("UIDraw") != null && iTaps < 20; iTaps++) GameHost.tap("UIDraw");
        Assert.Equal(11, iTaps);
        Engine.run(2);
        DrawItemBar[] arrBar = all<DrawItemBar>("UIDrawDetail");
        Assert.Equal(10, arrBar.Length);
        // The list shows the ten drawn bag entries in bag order, each info text starting with its
        // star count. The main scene stays hidden while the list is open.
        Assert.Equal(acc.m_listBag.Skip(2).Select(b => b.m_iBagId), arrBar.Select(b => b.m_bagItemData.m_iBagId));
        Assert.All(arrBar, b => Assert.StartsWith("星數:" + b.m_bagItemData.m_itemData.m_iStar, shown(b.m_goInfoText)));
        Assert.False(GameHost.find("Stage").GetComponent<GameMain>().m_goMainScene.activeSelf);

        // Enter closes the list and returns to the weapon draw page.
        GameHost.tap("UIDrawDetail/m_goEnterBtn");
        Assert.Null(Engine.find("UIDrawDetail"));
        GameHost.find("DrawWeapPage");
    }

    [Fact]
    public void ATapWhileTheFirstCardComesInStillShowsTheFirstCard()
    {
        ShopHost.startMain("gacha004", a => a.m_iMoney = 12345);
        openDrawPage("m_goWeapBtn", UIMain.UIPage.DrawWeap);
        GameHost.tap("m_go10NDrawBtn");
        GameHost.runUntil(() => Engine.find("UIDraw") != null);
        UIDraw uiDraw = GameHost.find("UIDraw").GetComponent<UIDraw>();

        // The hammer skipped, and a second tap before the first card has landed.
        GameHost.tap("UIDraw");
        GameHost.tap("UIDraw");
        GameHost.runUntil(() => uiDraw.m_drawState == UIDraw.DrawState.End);
        // Half a second after End, the card shown must still be the first drawn item, matched by
        // bag id.
        Engine.runSeconds(0.5f);
        Assert.Equal(uiDraw.m_jArrItem.optJSONObject(0).optInt("bag_id"), uiDraw.m_goItemBtn.GetComponent<BagItemBtn>().m_itemData.m_iBagId);
    }

    [Fact]
    public void ASingleSkillDrawClosedAtOnceShowsTheSkillsDetail()
    {
        Account acc = ShopHost.startMain("gacha002");
        openDrawPage("m_goSkillBtn", UIMain.UIPage.DrawSkill);
        // The list dragged to its end eases back, its buttons still in the view.
        Engine.press(GameHost.find("m_go1NDrawBtn"), new Vector2(0, 600), 0.2f);
        Engine.runSeconds(0.5f);
        GameHost.tap("m_go1PDrawBtn");
        GameHost.runUntil(() => Engine.find("UIDraw") != null);
        // The single draw for points takes 10 of the 50 points, leaving 40 on both sides.
        Assert.Equal(40, acc.m_iPoint);
        Assert.Equal(40, accData.m_iPoint);

        // Closing the draw at once opens the skill detail for the last bag entry, the drawn skill.
        GameHost.tap("UIDraw/m_goCloseBtn");
        UISkillDetail detail = GameHost.find("UISkillDetail").GetComponent<UISkillDetail>();
        BagRecord drawn = acc.m_listBag.Last();
        Assert.Equal("SKILL", drawn.m_item.m_strType);
        Assert.Equal(drawn.m_iBagId, detail.m_bagItemData.m_iBagId);
        Assert.True(drawn.m_item.m_iStar >= 2, "a draw for points gives two stars or more");
    }

    /// <summary>Money 57,300 affords 57 draws; points 2,345 afford 234, capped at 100.</summary>
    [Theory]
    [InlineData("m_goEquipBtn", UIMain.UIPage.DrawEquip, "m_go10PDrawBtn", 10, 0, 100)]
    [InlineData("m_goWeapBtn", UIMain.UIPage.DrawWeap, "m_go100NDrawBtn", 57, 57000, 0)]
    [InlineData("m_goEquipBtn", UIMain.UIPage.DrawEquip, "m_go100PDrawBtn", 100, 0, 1000)]
    public void EachDrawButtonDrawsItsCountOfItsKindAndCharges(string strPageBtn, UIMain.UIPage page, string strDrawBtn, int iNum, int iMoney, int iPoint)
    {
        // Each row gets its own account name. The bag size is 200, so even 2 + 100 items fit.
        // Money 57300 shows 57 draws, and points 2345 would allow 234 but show 100.
        Account acc = ShopHost.startMain("gacha1" + strDrawBtn.Length + iNum, a => { a.m_iMoney = 57300; a.m_iPoint = 2345; a.m_iBagSize = 200; });
        openDrawPage(strPageBtn, page);
        Assert.Equal("57", GameHost.text("m_go100NDrawText"));
        Assert.Equal("100", GameHost.text("m_go100PDrawText"));

        GameHost.tap(strDrawBtn);
        GameHost.runUntil(() => Engine.find("UIDraw") != null);
        // Allowed item types per page. Equipment draws may give any of the five armour and
        // ornament kinds.
        string[] arrType = page == UIMain.UIPage.DrawWeap ? new[] { "WEAP" } : page == UIMain.UIPage.DrawSkill ? new[] { "SKILL" }
            : new[] { "HEAD", "HAND", "BODY", "LEG", "ORNAMENT" };
        Assert.Equal(2 + iNum, acc.bagItemNum);
        Assert.All(acc.m_listBag.Skip(2), b => Assert.Contains(b.m_item.m_strType, arrType));
        Assert.Equal(iNum, GameHost.find("UIDraw").GetComponent<UIDraw>().m_jArrItem.Count);
        // The charges are 1000 money or 10 points per draw: 57 draws cost 57000, and 10 or 100
        // point draws cost 100 or 1000. Server and client must agree on money, points and bag
        // count.
        Assert.Equal(57300 - iMoney, acc.m_iMoney);
        Assert.Equal(2345 - iPoint, acc.m_iPoint);
        Assert.Equal(new[] { acc.m_iMoney, acc.m_iPoint, acc.bagItemNum }, new[] { accData.m_iMoney, accData.m_iPoint, accData.m_iBagItemNum });
        // N_GOTCHA counts draws paid with money and P_GOTCHA draws paid with points, each by
        // number of draws.
        Assert.Equal(iMoney > 0 ? iNum : 0, acc.m_dictDone.GetValueOrDefault("N_GOTCHA"));
        Assert.Equal(iPoint > 0 ? iNum : 0, acc.m_dictDone.GetValueOrDefault("P_GOTCHA"));
    }

    /// <summary>The page's own checks: nothing is sent, the server's account stays as it was.</summary>
    [Theory]
    [InlineData("m_go10NDrawBtn", 5000, 50, 2, "鍛造失敗，金錢不足！")]
    [InlineData("m_go10PDrawBtn", 5000, 50, 2, "鍛造失敗，靈石不足！")]
    [InlineData("m_go100NDrawBtn", 999, 50, 2, null)]
    [InlineData("m_go1NDrawBtn", 5000, 50, 31, "背包空間不足，\n使用    3可擴充背包5格，\n是否使用?")]
    public void ShortOfMoneyOrPointsOrOverTheBagSizeADrawShowsItsMessage(string strDrawBtn, int iMoney, int iPoint, int iBagItems, string strMsg)
    {
        // The lambda fills the bag with resource items up to iBagItems before the game starts.
        Account acc = ShopHost.startMain("gacha2" + strDrawBtn.Length + iMoney + iBagItems, a =>
        {
            a.m_iMoney = iMoney;
            a.m_iPoint = iPoint;
            while (a.bagItemNum < iBagItems) a.addBagItem(ItemRecord.create("RES", 1));
        });
        // The rows run as follows. 5000 money cannot pay for ten draws at 10000, and 50 points
        // cannot pay for ten at 100. 999 money affords no draw, so that button does nothing and
        // shows no message. A bag of 31 over a size of 30 asks to buy slots.
        openDrawPage("m_goWeapBtn", UIMain.UIPage.DrawWeap);
        GameHost.tap(strDrawBtn);
        Engine.runSeconds(0.5f);
        Assert.Null(Engine.find("UIDraw"));
        Assert.Equal(new[] { iMoney, iPoint, iBagItems }, new[] { acc.m_iMoney, acc.m_iPoint, acc.bagItemNum });
        if (strMsg == null) Assert.Null(Engine.find("UIFail"));
        else if (iBagItems <= 30) Assert.Equal(strMsg, ShopHost.closeFail());
        else
        {
            // Yes buys five bag slots for 3 points.
            Assert.Equal(strMsg, ShopHost.confirm(true));
            // Yes adds five slots for 3 points: the size goes from 30 to 35 and the points from 50
            // to 47.
            GameHost.runUntil(() => accData.m_iBagSize == 35);
            Assert.Equal(new[] { 35, 47 }, new[] { acc.m_iBagSize, acc.m_iPoint });
            Assert.Equal(47, accData.m_iPoint);
        }
    }

    [Fact]
    public void DrawingPastTheBagSizeIsAllowedOnceThenTheNextDrawAsksForSlots()
    {
        // Three ten-draws cost 30000 of the 31000 and take the bag from 2 to 12, 22 and then 32.
        // The third starts at 22, within the size of 30, so it is allowed even though it ends over
        // the size.
        Account acc = ShopHost.startMain("gacha003", a => a.m_iMoney = 31000);
        openDrawPage("m_goWeapBtn", UIMain.UIPage.DrawWeap);
        for (int i = 0; i < 3; i++)
        {
            GameHost.tap("m_go10NDrawBtn");
            GameHost.runUntil(() => Engine.find("UIDraw") != null);
            GameHost.tap("UIDraw/m_goCloseBtn");
            GameHost.tap("UIDrawDetail/m_goEnterBtn");
        }
        Assert.Equal(32, acc.bagItemNum);
        // With 32 items the next draw asks for slots. Declining leaves the bag, the size of 30 and
        // the 1000 money unchanged.
        GameHost.tap("m_go1NDrawBtn");
        Assert.StartsWith("背包空間不足", ShopHost.confirm(false));
        Assert.Equal(new[] { 32, 30, 1000 }, new[] { acc.bagItemNum, acc.m_iBagSize, acc.m_iMoney });
    }

    // ---------------- Shop ----------------

    [Fact]
    public void TheShopBuysBagSlotsAndAnEventBuysEnergyWithPoints()
    {
        // Energy 2 with its regeneration time set to now, so energy cannot refill on its own
        // during the test.
        Account acc = ShopHost.startMain("shop0001", a => { a.m_iEnergy = 2; a.m_dtEnergy = Account.wholeSeconds(GameHost.server.now); });
        ShopHost.openPage("m_goShopBtn", UIMain.UIPage.Shop);
        GameHost.closeTeach();

        GameHost.tap("ShopPage/m_goBagBtn");
        // Buying bag slots takes 3 of the 50 points (giving 47), raises the size to 35 and counts
        // one EXPAND_BAG.
        Assert.Equal("使用    3擴充背包5格，\n是否使用?", ShopHost.confirm(true));   // [P] is the point icon
        GameHost.runUntil(() => accData.m_iBagSize == 35);
        Assert.Equal(new[] { 35, 47 }, new[] { acc.m_iBagSize, acc.m_iPoint });
        Assert.Equal(47, accData.m_iPoint);
        Assert.Equal(1, acc.m_dictDone["EXPAND_BAG"]);

        GameHost.tap("UIMain/m_goMenu/m_goHomeBtn");
        ShopHost.waitPage(UIMain.UIPage.Main);
        GameHost.tap("MainPage/m_goEventBtn");
        ShopHost.waitPage(UIMain.UIPage.Event);
        // Event 2 needs more energy than the 2 on hand. Yes on the buy-energy confirm fills energy
        // to 30 for 3 points, so 47 becomes 44.
        Engine.tap(all<EventBtn>("EventPage").First(b => b.m_iEventId == 2).gameObject);   // ep 5
        Assert.StartsWith("行動力不足", ShopHost.confirm(true));
        GameHost.runUntil(() => accData.m_iEnergy == 30);
        Assert.Equal(new[] { 30, 44 }, new[] { acc.m_iEnergy, acc.m_iPoint });
        Assert.Equal(44, accData.m_iPoint);
        Assert.Equal("30/30", GameHost.text("m_goInfo/m_goEpText"));
    }

    /// <summary>Login resets m_bMyCard and nothing sets it: GameMain does not set MyCard up and the shop hides its button.</summary>
    [Fact]
    public void MyCardTopUpStaysOffAsTheCodeGatesIt()
    {
        ShopHost.startMain("mycard01");
        Assert.False(accData.m_bMyCard);
        ShopHost.openPage("m_goShopBtn", UIMain.UIPage.Shop);
        GameHost.closeTeach();
        // Finding the purchase button proves the shop page is up, so the null check on the other
        // button means something.
        GameHost.find("ShopPage/m_goPurchaseBtn");
        Assert.Null(Engine.find("ShopPage/m_goMyCardBtn"));
    }

    [Fact]
    public void WithTooFewPointsBagSlotsAndEnergyEndAsTheServerAnswers()
    {
        // With 2 points, both confirms are accepted on the client. The server refuses each one,
        // and bag size, energy and points stay unchanged.
        Account acc = ShopHost.startMain("shop0002", a => { a.m_iPoint = 2; a.m_iEnergy = 2; a.m_dtEnergy = Account.wholeSeconds(GameHost.server.now); });
        ShopHost.openPage("m_goShopBtn", UIMain.UIPage.Shop);
        GameHost.closeTeach();
        GameHost.tap("ShopPage/m_goBagBtn");
        ShopHost.confirm(true);
        Assert.Equal("所持靈石不足！", ShopHost.closeFail());
        Assert.Equal(new[] { 30, 2 }, new[] { acc.m_iBagSize, acc.m_iPoint });
        Assert.Equal(30, accData.m_iBagSize);

        GameHost.tap("UIMain/m_goMenu/m_goHomeBtn");
        ShopHost.waitPage(UIMain.UIPage.Main);
        GameHost.tap("MainPage/m_goEventBtn");
        ShopHost.waitPage(UIMain.UIPage.Event);
        Engine.tap(all<EventBtn>("EventPage").First(b => b.m_iEventId == 2).gameObject);
        ShopHost.confirm(true);
        Assert.Equal("所持靈石不足！", ShopHost.closeFail());
        Assert.Equal(new[] { 2, 2 }, new[] { acc.m_iEnergy, acc.m_iPoint });
        Assert.Equal(2, accData.m_iEnergy);
    }

    // ---------------- Buy points ----------------

    static void openPurchasePage()
    {
        // The purchase page opens from the shop after its teaching popup is closed.
        ShopHost.openPage("m_goShopBtn", UIMain.UIPage.Shop);
        GameHost.closeTeach();
        GameHost.tap("ShopPage/m_goPurchaseBtn");
        ShopHost.waitPage(UIMain.UIPage.Purchase);
    }

    /// <summary>
    /// Finds the purchase row offering exactly iPoint points. First throws if no such row exists.
    /// </summary>
    static PointBtn pointBtn(int iPoint) { return all<PointBtn>("PurchasePage").First(b => b.m_iPoint == iPoint); }

    [Fact]
    public void BuyingPointsFailsUnpaidAndCreditsThemOnceTheBillingStandInPays()
    {
        Account acc = ShopHost.startMain("buy00001");
        openPurchasePage();
        // The seven offers appear in this order.
        Assert.Equal(new[] { 5, 25, 75, 150, 300, 450, 700 }, all<PointBtn>("PurchasePage").Select(b => b.m_iPoint));

        // Without a test purchase switched on, the payment fails: the failure popup shows, no
        // loading overlay remains and points stay at 50.
        Engine.tap(pointBtn(5).gameObject);
        Assert.Equal("購買失敗！", ShopHost.closeFail());
        Assert.Null(Engine.find("UILoading"));
        // Dragged to its end, the list's last row takes a tap too.
        Engine.press(pointBtn(150).gameObject, new Vector2(0, 800), 0.2f);
        // After the drag, the 700 row is reached and fails the same way.
        Engine.runSeconds(0.5f);
        Engine.tap(pointBtn(700).gameObject);
        Assert.Equal("購買失敗！", ShopHost.closeFail());
        Assert.Equal(50, acc.m_iPoint);

        // setTestPurchase(true) on the GSIAP object makes the next payment succeed. 50 + 450 = 500
        // on server and client. PURCHASE_POINT counts one purchase and BUY_POINT adds the 450
        // points bought.
        GameHost.find("GSIAP").GetComponent<GSIAP>().setTestPurchase(true);
        Engine.tap(pointBtn(450).gameObject);
        Assert.Equal("購買成功！", ShopHost.closeFail());
        Assert.Null(Engine.find("UILoading"));
        Assert.Equal(500, acc.m_iPoint);
        Assert.Equal(500, accData.m_iPoint);
        Assert.Equal(new[] { 1, 450 }, new[] { acc.m_dictDone["PURCHASE_POINT"], acc.m_dictDone["BUY_POINT"] });
    }

    // ---------------- Serial codes ----------------

    static void openSerial()
    {
        // The serial popup opens from the shop.
        ShopHost.openPage("m_goShopBtn", UIMain.UIPage.Shop);
        GameHost.closeTeach();
        GameHost.tap("ShopPage/m_goSerialBtn");
        GameHost.find("UISerial");
    }

    [Fact]
    public void AKnownSerialCodeSendsItsItemsToTheMail()
    {
        Account acc = ShopHost.startMain("serial01");
        openSerial();
        Assert.True(Engine.type("gift-2024-0002"));   // the keyboard opened with the page
        Engine.run(2);
        // The typed lowercase code is shown in capitals.
        Assert.Equal("GIFT-2024-0002", GameHost.text("UISerial/m_goTextBtn/m_goSerialText"));
        GameHost.tap("UISerial/m_goEnterBtn");
        // The success message closes the popup. The code's three items, a weapon, a skill and a
        // resource, go to the mail, and the bag keeps only its 2 starting items.
        Assert.Equal("虛寶物品已寄至你的郵箱，\n請查收！", ShopHost.closeFail());
        Assert.Null(Engine.find("UISerial"));
        Assert.Equal(new[] { "WEAP", "SKILL", "RES" }, acc.m_listMail.Select(m => m.m_item.m_strType));
        Assert.Equal(2, acc.bagItemNum);
    }

    [Theory]
    [InlineData("abcd-efgh-ijkl", "序號錯誤，請重新輸入！")]
    [InlineData("GIFT-2024-0001", "此序號已使用過！")]        // used before by this account
    public void AnUnknownOrUsedSerialCodeIsRefusedAndThePopupStays(string strCode, string strMsg)
    {
        // The account has already used GIFT-2024-0001, so the second row is refused as used and
        // the first as unknown. In both cases the popup stays open and no mail is sent.
        Account acc = ShopHost.startMain("serial0" + (strCode[0] == 'a' ? 3 : 4), a => a.m_setSerial.Add("GIFT-2024-0001"));
        openSerial();
        Assert.True(Engine.type(strCode));
        GameHost.tap("UISerial/m_goEnterBtn");
        Assert.Equal(strMsg, ShopHost.closeFail());
        GameHost.find("UISerial");
        Assert.Empty(acc.m_listMail);
        GameHost.tap("UISerial/m_goCloseBtn");
        Assert.Null(Engine.find("UISerial"));
    }

    // ---------------- Mail ----------------

    static MailBar[] mailBars() { return all<MailBar>("UIMail"); }

    /// <summary>
    /// Waits until loading is over and exactly iBars mail bars exist, then runs one more frame
    /// before bar texts are read.
    /// </summary>
    static void waitMail(int iBars)
    {
        GameHost.runUntil(() => Engine.find("UILoading") == null && Engine.find("UIMail") != null && mailBars().Length == iBars);
        Engine.run(1);
    }

    [Fact]
    public void MailListsTenAPageAndClaimsOneThenAPageUntilItIsEmpty()
    {
        Account acc = ShopHost.startMain("mail0001", a =>
        {
            // Mail i holds 100 × i money and was sent i − 13 minutes ago. Mail 12 is therefore 1
            // minute old and mail 1 is 12 minutes old.
            for (int i = 1; i <= 12; i++) a.addMail(ItemRecord.amount("MONEY", 100 * i), "郵件" + i, GameHost.server.now.AddMinutes(i - 13));
        });
        // The mail hint shows on the main page while mail is waiting.
        GameHost.find("MainPage/m_goMailBtn/m_goMailHint");
        GameHost.tap("MainPage/m_goMailBtn");
        waitMail(10);
        Assert.False(GameHost.find("Stage").GetComponent<GameMain>().m_goMainScene.activeSelf);
        // Ten bars per page over 12 mails gives 2 pages, and the main scene is hidden while the
        // mailbox is open.
        Assert.Equal("1/2", GameHost.text("UIMail/m_goPageText"));
        Assert.Equal(Enumerable.Range(3, 10).Reverse(), mailBars().Select(b => b.m_iMailId));   // newest first
        Assert.Equal("1分鐘前", shown(mailBars()[0].m_goTimeText));
        // Next from 2/2 goes back to 1/2 and Prev from 1/2 goes to 2/2, so paging wraps both ways.
        GameHost.tap("UIMail/m_goNextBtn");
        Assert.Equal("2/2", GameHost.text("UIMail/m_goPageText"));
        Assert.Equal(new[] { 2, 1 }, mailBars().Select(b => b.m_iMailId));
        GameHost.tap("UIMail/m_goNextBtn");
        Assert.Equal("1/2", GameHost.text("UIMail/m_goPageText"));
        GameHost.tap("UIMail/m_goPrevBtn");
        Assert.Equal("2/2", GameHost.text("UIMail/m_goPageText"));

        // Claiming mail 1 adds 100 to the starting 5000. The list reloads on page 1 with the 10
        // newest of the 11 left.
        Engine.tap(mailBars().First(b => b.m_iMailId == 1).gameObject);
        waitMail(10);
        Assert.Equal(5100, acc.m_iMoney);
        Assert.Equal(5100, accData.m_iMoney);
        Assert.Equal("1/2", GameHost.text("UIMail/m_goPageText"));

        GameHost.tap("UIMail/m_goGetAllBtn");   // the page shown: mails 12 .. 3
        waitMail(1);
        // Claiming the shown page takes mails 12 down to 3: 100 × (3 + … + 12) = 100 × 75 = 7500.
        // Only mail 2 remains, on page 1/1.
        Assert.Equal(5100 + 7500, acc.m_iMoney);
        Assert.Equal("1/1", GameHost.text("UIMail/m_goPageText"));

        // Mail 2 adds 200, giving 12800. The empty view shows, the mail flags clear on both sides,
        // and a further claim-all starts no request.
        Engine.tap(mailBars()[0].gameObject);
        GameHost.runUntil(() => GameHost.find("UIMail").GetComponent<UIMail>().m_goEmpty.activeSelf);
        Assert.Equal(12800, accData.m_iMoney);
        Assert.False(accData.m_bMail);
        Assert.False(acc.hasMail);
        GameHost.tap("UIMail/m_goGetAllBtn");
        Assert.Null(Engine.find("UILoading"));

        // Cancel closes the mailbox, and the main page's mail hint is gone.
        GameHost.tap("UIMail/m_goCancelBtn");
        Assert.Null(Engine.find("UIMail"));
        Assert.Null(Engine.find("MainPage/m_goMailBtn/m_goMailHint"));
    }

    [Fact]
    public void AnEmptyMailboxShowsSoAndClaimAllSendsNothing()
    {
        Account acc = ShopHost.startMain("mail0002");
        GameHost.tap("MainPage/m_goMailBtn");
        // An empty mailbox shows its empty view with no Next button. Claim-all shows neither
        // loading nor a failure.
        GameHost.runUntil(() => GameHost.find("UIMail").GetComponent<UIMail>().m_goEmpty.activeSelf);
        Assert.Null(Engine.find("UIMail/m_goNextBtn"));
        GameHost.tap("UIMail/m_goGetAllBtn");
        Assert.Null(Engine.find("UILoading"));
        Assert.Null(Engine.find("UIFail"));
    }

    [Fact]
    public void AMailedItemWaitsInTheMailWhileTheBagIsFull()
    {
        // The lambda fills the bag to its size of 30 and then mails one weapon.
        Account acc = ShopHost.startMain("mail0003", a =>
        {
            while (a.bagItemNum < a.m_iBagSize) a.addBagItem(ItemRecord.create("RES", 1));
            a.addMail(ItemRecord.create("WEAP", 3), "背包已滿，物品已寄到信箱", GameHost.server.now);
        });
        GameHost.tap("MainPage/m_goMailBtn");
        waitMail(1);
        // Claiming while the bag is full is refused with a bag-full message. The mail stays and
        // the bag stays at 30.
        Engine.tap(mailBars()[0].gameObject);
        Assert.Equal("背包空間不足！", ShopHost.closeFail());
        Assert.Null(Engine.find("UILoading"));
        Assert.True(acc.hasMail);
        Assert.Equal(30, acc.bagItemNum);
    }

    // ---------------- Missions ----------------

    static MissionBar missionBar(string strType) { return all<MissionBar>("MissionPage").First(b => b.m_strType == strType); }

    [Fact]
    public void MissionsShowProgressAFinishedOneIsClaimedOnceAndGoJumpsToItsPage()
    {
        // The lambda records one UPGRADE and four N_GOTCHA draws as done before the game starts.
        Account acc = ShopHost.startMain("mission1", a => { a.did("UPGRADE"); a.did("N_GOTCHA", 4); });
        GameHost.tap("MainPage/m_goMissionBtn");
        ShopHost.waitPage(UIMain.UIPage.Mission);
        GameHost.closeTeach();
        // The mission bars arrive after the page opens, so the test waits until there is one bar
        // per mission the server defines.
        GameHost.runUntil(() => all<MissionBar>("MissionPage").Length == GameServer.MISSIONS.Length);
        MissionBar gotcha = missionBar("N_GOTCHA"), upgrade = missionBar("UPGRADE");
        // The draw mission shows 4 of 10 with a Go button and a 3000 reward. UPGRADE shows 1 of 1
        // with a claim button. CLEAR_MISSION has no Go button.
        Assert.Equal("4/10", shown(gotcha.m_goNumText));
        Assert.True(gotcha.m_goGoBtn.activeSelf);
        Assert.Equal("3000", shown(gotcha.m_goMoneyText));
        Assert.Equal("1/1", shown(upgrade.m_goNumText));
        Assert.True(upgrade.m_goGetBtn.activeSelf);
        Assert.False(missionBar("CLEAR_MISSION").m_goGoBtn.activeSelf);

        // Claiming marks UPGRADE done and hides its button. The server's money becomes 6000 and
        // the client follows. The claim counts 1 of 5 toward CLEAR_MISSION.
        Engine.tap(upgrade.m_goGetBtn);
        GameHost.runUntil(() => missionBar("UPGRADE").m_goDone.activeSelf);
        Assert.False(missionBar("UPGRADE").m_goGetBtn.activeSelf);
        Assert.Equal(6000, acc.m_iMoney);
        GameHost.runUntil(() => accData.m_iMoney == 6000);
        Assert.Equal("1/5", shown(missionBar("CLEAR_MISSION").m_goNumText));

        // Go on the draw mission jumps to the gacha page.
        Engine.tap(missionBar("N_GOTCHA").m_goGoBtn);
        ShopHost.waitPage(UIMain.UIPage.Gotcha);
    }

    // ---------------- Events ----------------

    /// <summary>The server's clock moved on to the next such day of the week, 30 s past that minute.</summary>
    static void setClock(DayOfWeek day, int iHour, int iMinute)
    {
        DateTime dtNow = DateTime.Now;
        // Starts from tomorrow, so the chosen day is never today. For Saturday, 20, 30 the server
        // clock reads the next Saturday at 20:30:30.
        DateTime dt = dtNow.Date.AddDays(1);
        while (dt.DayOfWeek != day) dt = dt.AddDays(1);
        GameHost.server.m_clockOffset = dt.AddHours(iHour).AddMinutes(iMinute).AddSeconds(30) - dtNow;
    }

    static EventBtn[] openEvents()
    {
        GameHost.tap("MainPage/m_goEventBtn");
        ShopHost.waitPage(UIMain.UIPage.Event);
        // Sorted by event id so the asserts do not depend on the order of the page's children.
        return all<EventBtn>("EventPage").OrderBy(b => b.m_iEventId).ToArray();
    }

    [Fact]
    public void EventsListTheirRemainingTimeStarsAndGoals()
    {
        // The clock is moved inside the setup, before the game reads the server time.
        ShopHost.startMain("event001", a =>
        {
            setClock(DayOfWeek.Saturday, 20, 30);
            a.m_dictEventRule[1] = new[] { true, false, true };
        });
        EventBtn[] arrEvent = openEvents();
        Assert.Equal(new[] { 1, 2 }, arrEvent.Select(b => b.m_iEventId));
        Assert.Equal(new[] { "週末金幣祭", "元素試煉" }, arrEvent.Select(b => shown(b.m_goNameText)));
        // At that moment event 1 shows 27 hours left and event 2 shows 1 hour.
        Assert.Equal(new[] { "剩餘:27小時", "剩餘:1小時" }, arrEvent.Select(b => shown(b.m_goTimeText)));
        // The first event's stars follow the rule set above. The second has none, and the first
        // shows no cost.
        Assert.Equal(new[] { true, false, true }, new[] { arrEvent[0].m_goStar1, arrEvent[0].m_goStar2, arrEvent[0].m_goStar3 }.Select(g => g.activeSelf));
        Assert.False(arrEvent[1].m_goStar1.activeSelf);
        Assert.False(arrEvent[0].m_goCost.activeSelf);

        // Flipping shows each card's back, where event 2 lists its three goals in order.
        GameHost.tap("EventPage/m_goFlipBtn");
        Assert.True(arrEvent[1].m_goBack.activeSelf);
        Assert.Equal(new[] { "擊敗所有敵人", "不受異常狀態影響", "300秒內通關" },
            new[] { arrEvent[1].m_goRuleText1, arrEvent[1].m_goRuleText2, arrEvent[1].m_goRuleText3 }.Select(shown));
    }
}
