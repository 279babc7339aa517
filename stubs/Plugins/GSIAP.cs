// Stand-in for the GSIAP billing plug-in (Google Play In-App Billing and MyCard payments through a
// native plug-in; its script is compiled into Assembly-CSharp). It lives on the "Game" scene's
// object named "GSIAP" and is reached as GameObject.Find("GSIAP").GetComponent<GSIAP>()
// (GameMain.cs, PurchasePage.cs, MyCardPage.cs).
// There is no store here, so nothing is ever paid: setup succeeds with no pending purchases,
// a purchase answers unpaid and a MyCard purchase does nothing. A test's own call to
// setTestPurchase(true) lets purchases through: then a purchase answers paid with a signed_data
// JSON text (orderId, productId = the SKU, purchaseToken, ...) and a signature over it, and
// only such an issued, unconsumed purchase can be consumed.
// Every answer is given at once, through the callback, as a JSONObject with real bools.

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class GSIAP : MonoBehaviour
{
    public delegate void doGSIAPCallback(JSONObject jResult);

    /// <summary>
    /// A purchase issued by this stand-in (only while a test has armed purchases).
    /// </summary>
    private class IssuedPurchase
    {
        public string m_strOrderId;
        public string m_strSku;
        public string m_strToken;
        public string m_strSignedData;
        public string m_strSignature;
    }

    // Key of the stand-in's signature (HMAC-SHA256, Base64). Not a store key: it exists only so
    // that a signature can be checked against the signed data (see verifySignature).
    private static readonly byte[] s_signKey = Encoding.UTF8.GetBytes("GSIAP stand-in signing key");
    private static readonly string s_strSession = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
    private static int s_iOrderNo;

    /// <summary>True once setupGIAB has succeeded (PurchasePage.cs checks it).</summary>
    public bool m_bGIABSetup;

    /// <summary>Debug billing setup; sent to the server as "is_test" (MyCardPage.cs).</summary>
    public bool m_bDebug;

    private bool m_bTestPurchase;
    private readonly Dictionary<string, IssuedPurchase> m_dicIssued = new Dictionary<string, IssuedPurchase>();

    /**
     * GIABセットアップ: {"is_setup":true}, no pending purchases.
     */
    public void setupGIAB(doGSIAPCallback cb)
    {
        this.m_bGIABSetup = true;
        JSONObject jResult = new JSONObject();
        jResult.Add("is_setup", true);
        send(cb, jResult);
    }

    /**
     * マイカードセットアップ: {"is_setup":true}. GameMain passes no callback.
     */
    public void setupMyCard(doGSIAPCallback cb)
    {
        JSONObject jResult = new JSONObject();
        jResult.Add("is_setup", true);
        send(cb, jResult);
    }

    /**
     * 購入開始: {"is_purchase":false} unless a test armed purchases (setTestPurchase); then
     * {"is_purchase":true, "item_type":sku, "signed_data":..., "signature":...}.
     */
    public void startGIABPurchase(string strSku, doGSIAPCallback cb)
    {
        JSONObject jResult = new JSONObject();
        if (!this.m_bTestPurchase || !this.m_bGIABSetup || string.IsNullOrEmpty(strSku))
        {
            jResult.Add("is_purchase", false);
            send(cb, jResult);
            return;
        }

        s_iOrderNo++;
        IssuedPurchase purchase = new IssuedPurchase();
        purchase.m_strOrderId = "GPA.STANDIN-" + s_strSession + "-" + s_iOrderNo.ToString("D4");
        purchase.m_strSku = strSku;
        purchase.m_strToken = "token." + s_strSession.ToLowerInvariant() + "." + s_iOrderNo;

        JSONObject jData = new JSONObject();
        jData.Add("orderId", purchase.m_strOrderId);
        jData.Add("productId", strSku);
        jData.Add("purchaseToken", purchase.m_strToken);
        jData.Add("purchaseState", 0);
        purchase.m_strSignedData = jData.ToString();
        purchase.m_strSignature = sign(purchase.m_strSignedData);
        this.m_dicIssued[purchase.m_strSignedData] = purchase;

        jResult.Add("is_purchase", true);
        jResult.Add("item_type", strSku);
        jResult.Add("signed_data", purchase.m_strSignedData);
        jResult.Add("signature", purchase.m_strSignature);
        send(cb, jResult);
    }

    /**
     * 消費開始 (note the order: type, signed data, signature). {"is_consume":true} with fresh
     * "item_type", "signed_data" and "signature" for a purchase this stand-in issued and has not
     * consumed yet; {"is_consume":false} for anything else.
     */
    public void startGIABConsume(string strType, string strSignedData, string strSignature, doGSIAPCallback cb)
    {
        JSONObject jResult = new JSONObject();
        IssuedPurchase purchase = null;
        if (strSignedData == null || !this.m_dicIssued.TryGetValue(strSignedData, out purchase)
            || purchase.m_strSku != strType || purchase.m_strSignature != strSignature)
        {
            jResult.Add("is_consume", false);
            send(cb, jResult);
            return;
        }
        this.m_dicIssued.Remove(strSignedData);

        JSONObject jData = new JSONObject();
        jData.Add("orderId", purchase.m_strOrderId);
        jData.Add("productId", purchase.m_strSku);
        jData.Add("purchaseToken", purchase.m_strToken);
        jData.Add("purchaseState", 0);
        jData.Add("consumeState", 1);
        string strConsumed = jData.ToString();

        jResult.Add("is_consume", true);
        jResult.Add("item_type", purchase.m_strSku);
        jResult.Add("signed_data", strConsumed);
        jResult.Add("signature", sign(strConsumed));
        send(cb, jResult);
    }

    /**
     * マイカード購入: would open MyCard's payment screen. The stand-in pays nothing.
     */
    public void startMyCardPurchase(int iAmount, string strCPTransId, string strItemName)
    {
    }

    /// <summary>
    /// Test hook (nothing in the game calls it): while true, startGIABPurchase answers paid.
    /// </summary>
    public void setTestPurchase(bool bPurchase)
    {
        this.m_bTestPurchase = bPurchase;
    }

    /// <summary>
    /// True if signature is this stand-in's signature of signedData (for the server stand-in's
    /// GIAP.purchaseItem / GIAP.consumeItem check).
    /// </summary>
    public static bool verifySignature(string strSignedData, string strSignature)
    {
        if (strSignedData == null || strSignature == null)
        {
            return false;
        }
        byte[] expected = Encoding.ASCII.GetBytes(sign(strSignedData));
        byte[] given = Encoding.ASCII.GetBytes(strSignature);
        return expected.Length == given.Length && CryptographicOperations.FixedTimeEquals(expected, given);
    }

    private static string sign(string strData)
    {
        using (HMACSHA256 hmac = new HMACSHA256(s_signKey))
        {
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(strData)));
        }
    }

    private static void send(doGSIAPCallback cb, JSONObject jResult)
    {
        if (cb != null)
        {
            cb(jResult);
        }
    }
}
