/*
 * Runs the game's top-level flow from one scene component. At startup it sets the frame rate,
 * registers the network gateway callbacks and loads the first data tables. It then polls an update
 * manager each frame until that finishes, loads the remaining XML tables and builds the main UI.
 * Overlay screens are instantiated from Resources prefabs and stacked by addUIScene, which keeps
 * them in a list that Update prunes. Server calls go through the JS gateway singleton with the
 * account id and token, and their replies write into the shared AccData singleton. The battle and
 * purchase flows read and write AccData in a fixed sequence: initBattle or initEventBattle, then
 * getBattleData, then endBattle(bool), which ends with clearBattle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Expects its public GameObject fields to be assigned in the scene. Several methods also find a
/// GameObject named GSIAP by name and call its component without checking for null.
/// </summary>
public class GameMain : MonoBehaviour {

    /// <summary>
    /// Two-step lifecycle. Update lasts while the startup asset update is pending; Done is set once
    /// Update has loaded the data tables and shown the main UI. Update is the enum's zero value, so
    /// a fresh component starts there.
    /// </summary>
    public enum State {
        Update,
        Done
    }

    //ゲームメインオブジェクト
    private GameObject m_goUILoading;   //ロードUI
    public GameObject m_goMainScene;    //メイン画面シーン
    public GameObject m_goUIScene;      //UIシーン
    /// <summary>
    /// Replaced by changeMainUI and resetBattle, which instantiate a new UIMain under the main
    /// scene on each call. selectRaidStage and getBattleData change pages through whichever
    /// instance was created last.
    /// </summary>
    public GameObject m_goUIMain;       //メインUI
    public GameObject m_goBGCamera;     //背景カメラ
    public GameObject m_goWorldCamera;  //世界カメラ
    public GameObject m_goMaskCamera;   //マスクカメラ
    public GameObject m_goUICamera;     //UIカメラ
    public GameObject m_goTeachCamera;  //教学用カメラ
    public GameObject m_goNewsCamera;   //NEWSカメラ
    public GameObject m_goPopupCamera;  //打ち上げカメラ
    /// <summary>
    /// The current battle object. destroyBattle destroys it and sets it to null. clearBattle reads
    /// its map components to find asset bundles, so it must be set before clearBattle runs.
    /// </summary>
    public GameObject m_goBattle;       //バトル
    public GameObject m_goBGBtn;        //背景ボタン
	/// <summary>
	/// Parent object for every audio object that playAudio creates.
	/// </summary>
	public GameObject m_goAudioListen;	//リスニング
    /// <summary>
    /// Overlays in the order they were added. Start re-creates it empty, so anything assigned in
    /// the inspector is dropped, and chkUIScene removes destroyed entries every frame.
    /// </summary>
    public List<GameObject> m_listUI;   //UIリスト
    /// <summary>
    /// Non-null while a buff detail popup is open. doShowBuffDetailUI waits on it so that only one
    /// such popup shows at a time.
    /// </summary>
    private GameObject m_goUIBuffDetail;    //バフ詳細
    /// <summary>
    /// The startup update overlay. Start creates it and Update destroys it once the update manager
    /// reports Done.
    /// </summary>
    private GameObject m_goUIUpdate;    //アップデートUI
    private GameObject m_goAudioFxPrefab;   //サウド動画プレハブ
    /// <summary>
    /// Set by showNewsUI. While this object exists, Update ignores Escape and Menu, so the exit
    /// prompt cannot open over the news screen.
    /// </summary>
    private GameObject m_goUINews;      //NEWSUI

    //状態
    public State m_state;   //状態

    /// <summary>
    /// Runs before Start. It turns off vertical sync so the 60 fps target takes effect, since
    /// targetFrameRate is ignored while vSyncCount is non-zero. It then publishes this object and
    /// the UI camera through GameConfig, registers the three gateway callbacks, and loads the
    /// tables that do not depend on the asset update.
    /// </summary>
    protected void Awake() {
		//Vシンク
        QualitySettings.vSyncCount = 0;
        //フレームレート
        Application.targetFrameRate = 60;
        //ステージ
        GameConfig.getInstance().m_goStage = this.gameObject;
        // Needs m_goUICamera assigned; the UI camera, not the world camera, becomes the config's
        // main camera.
        GameConfig.getInstance().m_mainCamera = m_goUICamera.GetComponent<Camera>();
        //JSゲートウェイ
        JSGateway.getInstance().addJSFailCallback(new JSGateway.doJSFailCallback(doJSFailCallback));
        JSGateway.getInstance().addJSErrorCallback(new JSGateway.doJSErrorCallback(doJSErrorCallback));
        JSGateway.getInstance().addJSLoadingCallback(new JSGateway.doJSLoadingCallback(doJSLoadingCallback));
        //書体データロード
        XMLManager.getInstance().loadXml("sprite");
        //教学データロード
        XMLManager.getInstance().loadXml("teach");
        //指揮官ロード
        XMLManager.getInstance().loadXml("conductor");
    }

    /// <summary>
    /// Order matters here. m_listUI must exist before showUpdateUI calls addUIScene, and the audio
    /// prefab must be loaded before playBmg instantiates it. UpdateManager.doUpdate only starts the
    /// update; Update polls each frame until it is Done.
    /// </summary>
    protected void Start() {
        //リスト
        m_listUI = new List<GameObject>();
        //サウド動画プレハブ
        m_goAudioFxPrefab = Resources.Load<GameObject>("Prefabs/Audio/AudioFx");
        //開始
        UpdateManager.getInstance().doUpdate();
        //更新UI
        showUpdateUI();
        //セットアップ
        setupGIAB();
        //マイカード
        if (AccData.getInstance().m_bMyCard) {
            // Runs only when AccData flags it; the GIAB setup above runs in every case.
            setupMyCard();
        }

        // Starts looping background music at priority 0 unless sound is muted.
        playBmg("battle");
    }

    /**
     * マイカードセットアップ
     */
    protected void setupMyCard() {
        // Looks up the store object by name on every call. GameObject.Find returns null when no
        // active object has that name, and the next line would then throw.
        GameObject goGSIAP = GameObject.Find("GSIAP");
        GSIAP gsIAP = goGSIAP.GetComponent<GSIAP>();
        // Passes no completion callback, so nothing here reacts to the result.
        gsIAP.setupMyCard(null);
    }

    /**
     * GIABセットアップ
     */
    protected void setupGIAB() {
        GameObject goGSIAP = GameObject.Find("GSIAP");
        GSIAP gsIAP = goGSIAP.GetComponent<GSIAP>();
        // When the store setup succeeds and its result lists purchases, each one goes through
        // doGIABPurchaseItem in array order. Each starts its own server-verify-then-consume chain.
        // With no "purchase" key, or a failed setup, nothing is done.
        gsIAP.setupGIAB(delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_setup")) {   //GIABのセットアップが成功
                if (jResult.ContainsKey("purchase")) {  //未消費のチケット有り
                    JSONArray jArrPurchase = jResult.optJSONArray("purchase");
                    int i = 0;
                    JSONObject jPurchase = null;
                    int iLen = jArrPurchase.Count;
                    for (i = 0; i < iLen; i++) {
                        jPurchase = jArrPurchase.optJSONObject(i);
                        //未消費のチケットを消込み
                        doGIABPurchaseItem(jPurchase.optString("item_type"), jPurchase.optString("signature"), jPurchase.optString("signed_data"));
                    }
                }
            }
        });
    }

    /**
     * 最も手前にあるUIの深さを取得
     */
    protected float getMaxDepth() {
        // Returns the smallest local z among overlays that are non-null and active in the
        // hierarchy. It starts from 0, so the result is never above 0. Example: active overlays at
        // -10 and -30 plus an inactive one at -50 give -30. With no active overlays it returns 0.
        GameObject goUI = null;
        int i = 0;
        float fLocalPositionZ = 0;
        float fMinLocalPositionZ = 0;
        int iLen = m_listUI.Count;
        for (i = 0; i < iLen; i++) {
            goUI = m_listUI[i];
            if (goUI == null || goUI.activeInHierarchy == false) {
                continue;
            }
            fLocalPositionZ = goUI.transform.localPosition.z;
            if (fLocalPositionZ < fMinLocalPositionZ) {
                fMinLocalPositionZ = fLocalPositionZ;
            }
        }
        return fMinLocalPositionZ;
    }

    /**
     * UIプレハブをUIシーンに移動
     */
    public void addUIScene(GameObject goPrefab) {
        //UIの深さをずらす
        float fLocalPositionZ = this.getMaxDepth();
        // Each new overlay goes 10 units beyond the frontmost active one. From -30 it lands at
        // -40, and the first overlay on an empty list lands at -10. Inactive overlays are ignored,
        // so a new overlay can share a depth with a hidden one.
        fLocalPositionZ += -10;
        // Setting transform.parent keeps the world transform. The local position and scale are
        // therefore reset right after, centring the overlay in the UI scene at unit scale.
        goPrefab.transform.parent = this.m_goUIScene.transform;
        goPrefab.transform.localPosition = new Vector3(
            0,
            0,
            fLocalPositionZ
        );
        goPrefab.transform.localScale = new Vector3(
            1,
            1,
            1
        );
        //管理リストに追加
        m_listUI.Add(goPrefab);
    }

    /**
     * パーチェス結果を処理
     */
    public void doGIABPurchaseItem(string strType, string strSignature, string strSignedData) {
        // First server step of a purchase. It sends the store receipt to GIAP.purchaseItem and, on
        // success, asks the store to consume it. The overlay name "LOOP" is not a gateway method,
        // so the overlay stays until a branch of this chain calls clearLoadingUI or a reply
        // flagged is_fail reaches doJSLoadingCallback.
        showJSLoadingUI("LOOP");
        //JSゲートウェイ
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        jData.Add("type", strType);
        jData.Add("signature", strSignature);
        jData.Add("signed_data", strSignedData);
        // The callback captures the arguments, so the consume step reuses the same item type and
        // receipt.
        JSGateway.getInstance().addRequest("GIAP.purchaseItem", jData, delegate (JSONObject jResult) {
            // On success the captured values go to startGIABConsume, which takes signed data
            // before signature, the reverse of this method's parameter order.
            if (jResult.optBoolean("is_purchase")) {    //購入成功
                //チケットを消込み
                startGIABConsume(strType, strSignedData, strSignature);
            } else {    //購入失敗
                // A rejected receipt ends the chain here: the overlay is removed, a message is
                // shown, and no consume is started.
                clearLoadingUI();
                showFailUI("購買失敗！");
            }
        });
    }

    /**
     * ２回目消費開始
     */
    protected void startGIABConsume(string strType, string strSignedData, string strSignature) {
        // Second step. It asks the store component to consume the purchase, then forwards the
        // values the store returns, not the ones passed in, to the server for crediting.
        GameObject goGSIAP = GameObject.Find("GSIAP");
        GSIAP gsIAP = goGSIAP.GetComponent<GSIAP>();
        gsIAP.startGIABConsume(strType, strSignedData, strSignature, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_consume")) { //取り出し成功
                //２回目消費
                doGIABConsumeItem(jResult.optString("item_type"), jResult.optString("signature"), jResult.optString("signed_data"));
            } else {    //取り出し失敗
                // If the consume fails, the overlay is cleared and a message shown; the server is
                // not contacted.
                clearLoadingUI();
                showFailUI("購買失敗！");
            }
        });
    }

    /**
     * ２回目消費結果を処理
     */
    protected void doGIABConsumeItem(string strType, string strSignature, string strSignedData) {
        //JSゲートウェイ
        JSONObject jData = new JSONObject();
        // Final step. GIAP.consumeItem credits the account, and on success the local point balance
        // is replaced by the server's total rather than incremented.
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        jData.Add("type", strType);
        jData.Add("signature", strSignature);
        jData.Add("signed_data", strSignedData);
        JSGateway.getInstance().addRequest("GIAP.consumeItem", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_consume")) { //ポイント結算成功
                //Pを更新
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                //UI
                clearLoadingUI();
                // showFailUI serves here as a plain message popup and shows the success text.
                showFailUI("購買成功！");
            } else {    //ポイント結算失敗
                clearLoadingUI();
                showFailUI("購買失敗！");
            }
        });
    }

    /**
     * 書体UIを表示
     */
    public void showSerialUI() {
        //画面イン
        GameObject goUISerial = Resources.Load<GameObject>("Prefabs/UIShop/UISerial");
        // Like the other show methods, instantiates the prefab at the origin and hands it to
        // addUIScene, which reparents and stacks it.
        GameObject goUISerialPrefab = (GameObject) Instantiate(goUISerial, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(goUISerialPrefab);
    }

    /**
     * 入場UI表示
     */
    public void showDailyUI(JSONObject jDaily, int iDailyNum) {
        GameObject goUIDailyPrefab = Resources.Load<GameObject>("Prefabs/UIDaily/UIDaily");
        // The reward data is assigned after instantiation, so the overlay's Awake and OnEnable run
        // before these two fields are set.
        GameObject goUIDaily = (GameObject)GameObject.Instantiate(goUIDailyPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(goUIDaily);
        UIDaily uiDaily = goUIDaily.GetComponent<UIDaily>();
        uiDaily.m_jDailyReward = jDaily;
        uiDaily.m_iDailyNum = iDailyNum;
    }

    /**
     * ドローマネーUI表示
     */
    public void showDrawMoneyUI() {
        GameObject goUIDrawMoney = Resources.Load<GameObject>("Prefabs/UIDrawMoney/UIDrawMoney");
        GameObject goUIDrawMoneyPrefab = (GameObject)GameObject.Instantiate(goUIDrawMoney, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(goUIDrawMoneyPrefab);
    }

    /**
     * 更新UIを表示
     */
    protected void showUpdateUI() {
        //UI生成
        GameObject goUIUpdate = Resources.Load<GameObject>("Prefabs/UILoading/UIUpdate");
        // Kept in a field so Update can destroy it once the update completes.
        m_goUIUpdate = (GameObject)GameObject.Instantiate(goUIUpdate, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(m_goUIUpdate);
    }

    /**
     * UI管理処理
     */
    protected void chkUIScene() {
        // Removes list entries whose object has been destroyed; Unity's overloaded == makes a
        // destroyed object compare equal to null. After each removal, i steps back so the element
        // that moved into slot i is still checked. With [A, destroyed, B], B moves to index 1 and
        // is still visited.
        bool bRes = false;
        GameObject goUI = null;
        int i = 0;
        for (i = 0; i < m_listUI.Count; i++) {
            goUI = m_listUI[i];
            if (goUI == null || goUI.gameObject == null) {
                m_listUI.Remove(goUI);
                i--;
                bRes = true;
            }
        }
        //リソース管理
        if (bRes) {
            //アセットバンドリソースのクリア
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Each frame this prunes the overlay list, handles the exit key and polls the startup update.
    /// The table-loading block runs only once because it sets m_state to Done at its end.
    /// </summary>
    protected void Update() {
        //UI管理処理
        this.chkUIScene();
        //終ーボタン
        if (m_goUINews == null || m_goUINews.gameObject == null) {
            // On Android the back button is reported as Escape. The game quits only on confirm.
            // Each key release opens a new confirm overlay, even when one is already showing.
            if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu)) {
                this.showConfirmUI("確認要退出遊戲？", delegate (GameObject gameObject, bool bConfirm) {
                    if (bConfirm) {
                        Application.Quit();
                    }
                });
            }
        }
        //アプリ更新チェック終了
        if (m_state == State.Update && UpdateManager.getInstance().m_updateState == UpdateManager.UpdateState.Done) {
            //アセットデータロード
            if (GameConfig.getInstance().m_bAssetBundle) {
                // With asset bundles enabled, these tables come from the downloaded bundle assets.
                // Otherwise the one-argument loadXml is used, as for the tables loaded in Awake.
                XMLManager.getInstance().loadXml("weap", UpdateManager.getInstance().getAsset<TextAsset>("weap"));
                XMLManager.getInstance().loadXml("head", UpdateManager.getInstance().getAsset<TextAsset>("head"));
                XMLManager.getInstance().loadXml("hand", UpdateManager.getInstance().getAsset<TextAsset>("hand"));
                XMLManager.getInstance().loadXml("body", UpdateManager.getInstance().getAsset<TextAsset>("body"));
                XMLManager.getInstance().loadXml("leg", UpdateManager.getInstance().getAsset<TextAsset>("leg"));
                XMLManager.getInstance().loadXml("ornament", UpdateManager.getInstance().getAsset<TextAsset>("ornament"));
                XMLManager.getInstance().loadXml("res", UpdateManager.getInstance().getAsset<TextAsset>("res"));
                XMLManager.getInstance().loadXml("skill", UpdateManager.getInstance().getAsset<TextAsset>("skill"));
                XMLManager.getInstance().loadXml("buff", UpdateManager.getInstance().getAsset<TextAsset>("buff"));
                XMLManager.getInstance().loadXml("prefix", UpdateManager.getInstance().getAsset<TextAsset>("prefix"));
                XMLManager.getInstance().loadXml("char", UpdateManager.getInstance().getAsset<TextAsset>("char"));
                XMLManager.getInstance().loadXml("monster", UpdateManager.getInstance().getAsset<TextAsset>("monster"));
                XMLManager.getInstance().loadXml("chapter", UpdateManager.getInstance().getAsset<TextAsset>("chapter"));
                XMLManager.getInstance().loadXml("story", UpdateManager.getInstance().getAsset<TextAsset>("story"));
                XMLManager.getInstance().loadXml("event", UpdateManager.getInstance().getAsset<TextAsset>("event"));
                XMLManager.getInstance().loadXml("trap", UpdateManager.getInstance().getAsset<TextAsset>("trap"));
                XMLManager.getInstance().loadXml("drop", UpdateManager.getInstance().getAsset<TextAsset>("drop"));
                XMLManager.getInstance().loadXml("raid", UpdateManager.getInstance().getAsset<TextAsset>("raid"));
                XMLManager.getInstance().loadXml("support", UpdateManager.getInstance().getAsset<TextAsset>("support"));
            } else {
                XMLManager.getInstance().loadXml("weap");
                XMLManager.getInstance().loadXml("head");
                XMLManager.getInstance().loadXml("hand");
                XMLManager.getInstance().loadXml("body");
                XMLManager.getInstance().loadXml("leg");
                XMLManager.getInstance().loadXml("ornament");
                XMLManager.getInstance().loadXml("res");
                XMLManager.getInstance().loadXml("skill");
                XMLManager.getInstance().loadXml("buff");
                XMLManager.getInstance().loadXml("prefix");
                XMLManager.getInstance().loadXml("char");
                XMLManager.getInstance().loadXml("monster");
                XMLManager.getInstance().loadXml("chapter");
                XMLManager.getInstance().loadXml("story");
                XMLManager.getInstance().loadXml("event");
                XMLManager.getInstance().loadXml("trap");
                XMLManager.getInstance().loadXml("drop");
                XMLManager.getInstance().loadXml("raid");
                XMLManager.getInstance().loadXml("support");
            }

            // The World tables always come from getAsset, whichever branch ran above.
            XMLManager.getInstance().loadXml("World/weap", UpdateManager.getInstance().getAsset<TextAsset>("World/weap"));
            XMLManager.getInstance().loadXml("World/head", UpdateManager.getInstance().getAsset<TextAsset>("World/head"));
            XMLManager.getInstance().loadXml("World/hand", UpdateManager.getInstance().getAsset<TextAsset>("World/hand"));
            XMLManager.getInstance().loadXml("World/body", UpdateManager.getInstance().getAsset<TextAsset>("World/body"));
            XMLManager.getInstance().loadXml("World/leg", UpdateManager.getInstance().getAsset<TextAsset>("World/leg"));
            XMLManager.getInstance().loadXml("World/ornament", UpdateManager.getInstance().getAsset<TextAsset>("World/ornament"));
            XMLManager.getInstance().loadXml("World/res", UpdateManager.getInstance().getAsset<TextAsset>("World/res"));
            XMLManager.getInstance().loadXml("World/skill", UpdateManager.getInstance().getAsset<TextAsset>("World/skill"));
            XMLManager.getInstance().loadXml("World/stage_bg", UpdateManager.getInstance().getAsset<TextAsset>("World/stage_bg"));

            //更新UIを削除
            if (m_goUIUpdate != null) {
                // Destroy takes effect at the end of the frame, so chkUIScene drops this entry and
                // unloads assets on the next frame.
                Destroy(m_goUIUpdate);
                m_goUIUpdate = null;
            }
            
            //メインUIに切換
            this.changeMainUI();

            // Set last, so the whole block, including changeMainUI, runs only once.
            m_state = State.Done;
        }
    }

    /**
     * バトル終了
     */
    public void endBattle() {
        // Parameterless overload. It shows the end-of-content message when the server has said
        // there is no next location. After stage 1-1-2 it shows the rank screen unless the rank
        // score is already 5. It always rebuilds the main UI last, under the main scene rather
        // than in the overlay list.
        if (!AccData.getInstance().m_bNextLocation) {
            this.showFailUI("你已完成第" + AccData.getInstance().m_iChapterId + "章，\n下一章節快將推出，\n敬請期待！");
        }
        if (AccData.getInstance().m_iRankScore != 5 && AccData.getInstance().m_iChapterId == 1 &&
            AccData.getInstance().m_iSectionId == 1 && AccData.getInstance().m_iStageId == 2) {
            this.showUIRank();
        }
        this.changeMainUI();
    }

    /**
     * メインUIに切換
     */
    public void changeMainUI() {
        //画面イン
        GameObject goUIMain = Resources.Load<GameObject>("Prefabs/UIMain/UIMain");
        // Overwrites m_goUIMain with a new instance; this method does not destroy a previous
        // instance.
        m_goUIMain = (GameObject) Instantiate(goUIMain);
        m_goUIMain.transform.parent = m_goMainScene.transform;
        m_goUIMain.transform.localPosition = new Vector3(0, 0, 0);
        m_goUIMain.transform.localScale = new Vector3(1, 1, 1);
    }

    /**
     * エネルギーを購入
     */
    public void buyEnergy() {
        // The server decides the outcome. On is_buy the local points, energy and energy timestamp
        // are overwritten with the returned values. A failed purchase changes nothing locally, and
        // no loading overlay is shown for this request.
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        JSGateway.getInstance().addRequest("Point.buyEnergy", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_buy")) {
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                AccData.getInstance().m_iEnergy = jResult.optInt("energy");
                string strEnergyTime = jResult.optString("energy_time");
                AccData.getInstance().m_lEnergyTime = GeneralManager.getInstance().getTimeBySqlDate(strEnergyTime);
            }
        });
    }

    /**
     * バック拡張を購入
     */
    public void buyBagSize() {
        // Same pattern as buyEnergy. A successful reply replaces the local points and bag size
        // with the server's values.
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        JSGateway.getInstance().addRequest("Point.buyBagSize", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_buy")) {
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                AccData.getInstance().m_iBagSize = jResult.optInt("bag_size");
            }
        });
    }

    /**
     * チャプターランク
     */
    public void showUIRank() {
        // Shown from endBattle() after stage 1-1-2 when the rank score is not 5.
        GameObject goUIRank = Resources.Load<GameObject>("Prefabs/UIRank/UIRank");
        GameObject goUIRankPrefab = (GameObject) Instantiate(goUIRank);
        this.addUIScene(goUIRankPrefab);
    }

    /**
     * イベントバトルを初期化
     */
    public void initEventBattle(int iEventId) {
        // Reads the event's "ep" energy cost. int.Parse throws if the attribute text is not an
        // integer. The checks below stop the launch and offer a purchase instead. With energy 4
        // and ep 5 the energy prompt opens and the battle does not start, even if the purchase is
        // confirmed.
        XmlNode xmlEvent = XMLManager.getInstance().getElementById("event", iEventId.ToString());
        int iEp = int.Parse(xmlEvent.Attributes["ep"].Value);
        //エネルギー
        if (AccData.getInstance().m_iEnergy < iEp) {
            this.showConfirmUI("行動力不足，\n使用[P]3可回復行動力，\n是否使用?", delegate (GameObject gameObject, bool bConfirm) {
                if (bConfirm) {
                    this.buyEnergy();
                }
            });
            return;
        }
        //バック
        if (AccData.getInstance().m_iBagItemNum > AccData.getInstance().m_iBagSize) {
            // The bag check uses strictly greater: 30 items in a 30-slot bag passes, 31 blocks.
            this.showConfirmUI("背包空間不足，\n使用[P]3可擴充背包5格，\n是否使用?", delegate (GameObject gameObject, bool bConfirm) {
                if (bConfirm) {
                    this.buyBagSize();
                }
            });
            return;
        }
        //JSローディング
        showJSLoadingUI("Battle.getBattleData");
        //バトルデータ初期化
        AccData.getInstance().m_strBattleType = "EVENT";
        // The type and id are stored before the request so that getBattleData, called from the
        // reply, sends the same type. The overlay opened above is registered under
        // "Battle.getBattleData". doJSLoadingCallback therefore leaves it up for an initBattle
        // success and removes it for the getBattleData reply or any failure.
        AccData.getInstance().m_iEventId = iEventId;
        //JSゲートウェイ
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        jData.Add("type", AccData.getInstance().m_strBattleType);
        jData.Add("event_id", iEventId);
        // On success the battle data is fetched. On failure only the overlay is cleared, and
        // m_strBattleType keeps its new value.
        JSGateway.getInstance().addRequest("Battle.initBattle", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_battle")) {
                //バトルデータ取得
                getBattleData();
            } else { //ステージ初期化失敗
                this.clearLoadingUI();
            }
        });
    }

    /**
     * マップのアセットを破棄
     */
    public void unloadMapAsset(string strMapAsset) {
        // Unloads the bundle named after the map plus a fixed set of nine shared battle bundles. A
        // map asset name "Map1" unloads "Map1Asset" and the shared ones.
        string[] arrAsset = new string[] {
            strMapAsset + "Asset",
            "CharAsset",
            "BulletAsset",
            "EffectAsset",
            "DropAsset",
            "BuffAsset",
            "FragileAsset",
            "BoxAsset",
            "DoorAsset",
            "TrapAsset"
        };
        UpdateManager.getInstance().unloadAssetBundle(arrAsset);
    }

    /**
     * リセットバトル
     */
    public void resetBattle() {
        //画面イン
        GameObject goUIMain = Resources.Load<GameObject>("Prefabs/UIMain/UIMain");
        // Restarts the current battle. It builds a new main UI with no pending page, destroys the
        // old battle and its object pool, then refetches battle data with the battle type already
        // in AccData. Battle.initBattle and the energy and bag checks are not run again.
        m_goUIMain = (GameObject) Instantiate(goUIMain);
        m_goUIMain.transform.parent = m_goMainScene.transform;
        m_goUIMain.transform.localPosition = new Vector3(0, 0, 0);
        m_goUIMain.transform.localScale = new Vector3(1, 1, 1);
        // The page is set to None right after instantiation; getBattleData's reply later switches
        // it to Battle or RaidBattle.
        m_goUIMain.GetComponent<UIMain>().m_nextPage = UIMain.UIPage.None;
        
        destroyBattle();
        getBattleData();
    }

    private void destroyBattle() {
        //以前のm_goBattle	
        if (m_goBattle != null) {
            // The pool is cleared before the battle object is destroyed, and both happen only when
            // a battle exists; with a null field this does nothing.
            ObjectPool.getInstance().clearPool();            
            GameObject.Destroy(this.m_goBattle);
            m_goBattle = null;
        }
    }

    /**
     * バトルのアセットクリア
     */
    public void clearBattle() {
        // Chooses the raid or normal map components by battle type and unloads each component's
        // m_arrAsset bundles before destroying the battle. m_goBattle must be set, since
        // GetComponent is called on it directly.
        string[] arrAsset = null;
        string[] arrAsset2 = null;
        if (AccData.getInstance().m_strBattleType.Equals("RAID")) {
            RaidGameMap raidGameMap = m_goBattle.GetComponent<RaidGameMap>();
            arrAsset = raidGameMap.m_arrAsset;
            RaidMonsterMap raidMonsterMap = m_goBattle.GetComponent<RaidMonsterMap>();
            arrAsset2 = raidMonsterMap.m_arrAsset;
        } else {
            GameMap gameMap = m_goBattle.GetComponent<GameMap>();
            arrAsset = gameMap.m_arrAsset;
            MonsterMap monsterMap = m_goBattle.GetComponent<MonsterMap>();
            arrAsset2 = monsterMap.m_arrAsset;
        }
        UpdateManager.getInstance().unloadAssetBundle(arrAsset);
        UpdateManager.getInstance().unloadAssetBundle(arrAsset2);
        destroyBattle();
    }

    /**
     * レイドステージを選択
     */
    public void selectRaidStage(int iRaidId) {
        // Applies the same energy and bag gates as initBattle. On passing, it only records the
        // raid id and opens the raid page; no server call or loading overlay happens here.
        XmlNode xmlRaid = XMLManager.getInstance().getElementById("raid", iRaidId.ToString());
        int iEp = int.Parse(xmlRaid.Attributes["ep"].Value);
        //エネルギー
        if (AccData.getInstance().m_iEnergy < iEp) {
            this.showConfirmUI("行動力不足，\n使用[P]3可回復行動力，\n是否使用?", delegate (GameObject gameObject, bool bConfirm) {
                if (bConfirm) {
                    this.buyEnergy();
                }
            });
            return;
        }
        //バック
        if (AccData.getInstance().m_iBagItemNum > AccData.getInstance().m_iBagSize) {
            this.showConfirmUI("背包空間不足，\n使用[P]3可擴充背包5格，\n是否使用?", delegate (GameObject gameObject, bool bConfirm) {
                if (bConfirm) {
                    this.buyBagSize();
                }
            });
            return;
        }
        AccData.getInstance().m_iRaidId = iRaidId;
        // Requires m_goUIMain, which exists once Update has run changeMainUI.
        m_goUIMain.GetComponent<UIMain>().changePage(UIMain.UIPage.Raid);
    }

    /**
     * ステージを初期化
     */
    public void initBattle(int iChapterId, int iSectionId, int iStageId) {
        // Finds the stage node by walking three levels: the chapter, the section inside it, then
        // the stage inside that. Its "ep" attribute is the energy cost checked below.
        XmlNode chapter = XMLManager.getInstance().getElementById("chapter", iChapterId.ToString());
        XmlNode section = XMLManager.getInstance().getElementById(chapter, iSectionId.ToString());
        XmlNode stage = XMLManager.getInstance().getElementById(section, iStageId.ToString());
        int iEp = int.Parse(stage.Attributes["ep"].Value);
        //エネルギー
        if (AccData.getInstance().m_iEnergy < iEp) {
            this.showConfirmUI("行動力不足，\n使用[P]3可回復行動力，\n是否使用?", delegate (GameObject gameObject, bool bConfirm) {
                if (bConfirm) {
                    this.buyEnergy();
                }
            });
            return;
        }
        //バック
        if (AccData.getInstance().m_iBagItemNum > AccData.getInstance().m_iBagSize) {
            this.showConfirmUI("背包空間不足，\n使用[P]3可擴充背包5格，\n是否使用?", delegate (GameObject gameObject, bool bConfirm) {
                if (bConfirm) {
                    this.buyBagSize();
                }
            });
            return;
        }
        //JSローディング
        showJSLoadingUI("Battle.getBattleData");
        //バトルデータ初期化
        AccData.getInstance().m_strBattleType = "STAGE";
        // The ids are stored locally before the request; getBattleData later overwrites them with
        // the server's values.
        AccData.getInstance().m_iChapterId = iChapterId;
        AccData.getInstance().m_iSectionId = iSectionId;
        AccData.getInstance().m_iStageId = iStageId;
        //JSゲートウェイ
        JSONObject jData = new JSONObject();;
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        jData.Add("type", AccData.getInstance().m_strBattleType);
        jData.Add("chapter_id", iChapterId);
        jData.Add("section_id", iSectionId);
        jData.Add("stage_id", iStageId);
        // Reply handling mirrors initEventBattle: fetch battle data on success, clear the overlay
        // on failure.
        JSGateway.getInstance().addRequest("Battle.initBattle", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_battle")) {    //ステージ初期化成功
                //バトルデータ取得
                getBattleData();
            } else { //ステージ初期化失敗
                this.clearLoadingUI();
            }
        });
    }

    /**
     * バトルデータを取得
     */
    public void getBattleData() {
        //JSゲートウェイ
        JSONObject jData = new JSONObject();
        // Sends only the account, token and battle type; the server decides which stage, event or
        // raid is active. The reply fills AccData before the battle page opens. A reply without
        // is_battle changes nothing here, and its overlay is left to the loading callback.
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        jData.Add("type", AccData.getInstance().m_strBattleType);
        JSGateway.getInstance().addRequest("Battle.getBattleData", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_battle")) {    //バトルデータ取得成功
                AccData.getInstance().m_iDropMoney = jResult.optInt("drop_money");
                AccData.getInstance().m_jArrBattleItem = jResult.optJSONArray("item");
                AccData.getInstance().m_iChapterId = jResult.optInt("chapter_id");
                AccData.getInstance().m_iSectionId = jResult.optInt("section_id");
                AccData.getInstance().m_iStageId = jResult.optInt("stage_id");
                AccData.getInstance().m_iEventId = jResult.optInt("event_id");
                AccData.getInstance().m_iRaidId = jResult.optInt("raid_id");
                AccData.getInstance().m_bRuleClear1 = jResult.optBoolean("is_clear1");
                AccData.getInstance().m_bRuleClear2 = jResult.optBoolean("is_clear2");
                AccData.getInstance().m_bRuleClear3 = jResult.optBoolean("is_clear3");
                XmlNode xmlStage = null;
                // The stage node is chosen by battle type. For STAGE it walks chapter, section and
                // stage using the ids just returned.
                if (AccData.getInstance().m_strBattleType.Equals("EVENT")) {
                    xmlStage = XMLManager.getInstance().getElementById("event", AccData.getInstance().m_iEventId.ToString());
                } else if (AccData.getInstance().m_strBattleType.Equals("RAID")) {
                    xmlStage = XMLManager.getInstance().getElementById("raid", AccData.getInstance().m_iRaidId.ToString());
                } else if (AccData.getInstance().m_strBattleType.Equals("STAGE")) {
                    XmlNode xmlChapter = XMLManager.getInstance().getElementById("chapter", AccData.getInstance().m_iChapterId.ToString());
                    XmlNode xmlSection = XMLManager.getInstance().getElementById(xmlChapter, AccData.getInstance().m_iSectionId.ToString());
                    xmlStage = XMLManager.getInstance().getElementById(xmlSection, AccData.getInstance().m_iStageId.ToString());
                }
                AccData.getInstance().m_xmlStage = xmlStage;
                // Per-battle counters and clear flags are reset after the node lookup.
                // parseStageRule, called below, may set the box and exit values again, so it has
                // to come after this reset.
                AccData.getInstance().m_iBattleGetMoney = 0;
                AccData.getInstance().m_iMapId = int.Parse(xmlStage.Attributes["map_id"].Value);
                AccData.getInstance().m_jArrBattleDropId = new JSONArray();  //ドロップアイテムクリア
                AccData.getInstance().m_listSupportData = new List<SupportData>();   //サポートデータクリア
                AccData.getInstance().m_bBattleClear1 = false;
                AccData.getInstance().m_bBattleClear2 = false;
                AccData.getInstance().m_bBattleClear3 = false;
                AccData.getInstance().m_iCopperNum = 0;
                AccData.getInstance().m_iSilverNum = 0;
                AccData.getInstance().m_iGoldNum = 0;
                AccData.getInstance().m_fBattleTime = 0;
                AccData.getInstance().m_bHarmBuff = false;
                AccData.getInstance().m_iBoxNum = 0;
                AccData.getInstance().m_iTotalBoxNum = 0;
                AccData.getInstance().m_iBoxOpen = 0;
                AccData.getInstance().m_bExit = false;
                AccData.getInstance().m_bClearLastRoom = false;
                // All four characters start available; the "char" attribute, when present, narrows
                // the set.
                AccData.getInstance().m_bChar1Available = true;
                AccData.getInstance().m_bChar2Available = true;
                AccData.getInstance().m_bChar3Available = true;
                AccData.getInstance().m_bChar4Available = true;
                //キャラ制限
                if (xmlStage.Attributes["char"] != null) {
                    string strChar = xmlStage.Attributes["char"].Value;
                    // The list is matched by substring search. The current character is replaced
                    // by the first listed one when its id does not occur. Example: char "2,3" with
                    // current id 1 switches to 2 and leaves characters 2 and 3 available, 1 and 4
                    // not.
                    if (strChar.IndexOf(AccData.getInstance().m_iCharId.ToString()) == -1) {
                        AccData.getInstance().m_iCharId = int.Parse(strChar.Split(',')[0]);
                    }
                    AccData.getInstance().m_bChar1Available = (strChar.IndexOf("1") == -1) ? false : true;
                    AccData.getInstance().m_bChar2Available = (strChar.IndexOf("2") == -1) ? false : true;
                    AccData.getInstance().m_bChar3Available = (strChar.IndexOf("3") == -1) ? false : true;
                    AccData.getInstance().m_bChar4Available = (strChar.IndexOf("4") == -1) ? false : true;
                }
                //ステージのルール解析
                XmlNode xmlRuleRoot = XMLManager.getInstance().getElementById(xmlStage, "rule");
                // The rule node is the stage's "rule" child; parseStageRule reads exactly three
                // entries from it.
                parseStageRule(xmlRuleRoot);

                //バトルUIを表示
                if (AccData.getInstance().m_strBattleType.Equals("RAID")) {
                    // Switching the page starts the battle UI; it uses the last UIMain created.
                    m_goUIMain.GetComponent<UIMain>().changePage(UIMain.UIPage.RaidBattle);
                } else {
                    m_goUIMain.GetComponent<UIMain>().changePage(UIMain.UIPage.Battle);
                }
            }
        });
    }

    /**
     * ステージルールを解析
     */
    protected void parseStageRule(XmlNode xmlRuleRoot) {
        // Reads the rule children with ids "0", "1" and "2" in that order and compares each type
        // case-insensitively through ToUpper. CLEAR_BOX sets the box goal and total, EXIT and
        // CLEAR_LAST_ROOM set their flags, and other types are skipped. If two rules are
        // CLEAR_BOX, the later one's numbers win.
        int i = 0;
        string strRuleType = null;
        XmlNode xmlRule = null;
        for (i = 0; i < 3; i++) {
            xmlRule = XMLManager.getInstance().getElementById(xmlRuleRoot, i.ToString());
            strRuleType = xmlRule.Attributes["type"].Value.ToUpper();
            //クリアボックス
            if (strRuleType.Equals("CLEAR_BOX")) {
                AccData.getInstance().m_iBoxNum = int.Parse(xmlRule.Attributes["num"].Value);
                AccData.getInstance().m_iTotalBoxNum = int.Parse(xmlRule.Attributes["total"].Value);
                AccData.getInstance().m_iBoxOpen = 0;
            } else if (strRuleType.Equals("EXIT")) {   //脱出口
                AccData.getInstance().m_bExit = true;
            } else if (strRuleType.Equals("CLEAR_LAST_ROOM")) {    //最後の部屋をクリア
                AccData.getInstance().m_bClearLastRoom = true;
            }
        }
    }

    /**
     * バトル終了
     */
    public void endBattle(bool bWin) {
        // On a loss the drop list and clear flags are emptied first, so the server receives no
        // drops and 0 for all three clear values. The money collected is sent in either case.
        if (!bWin) {
            AccData.getInstance().m_jArrBattleDropId = new JSONArray();  //ドロップアイテムクリア
            AccData.getInstance().m_bBattleClear1 = false;
            AccData.getInstance().m_bBattleClear2 = false;
            AccData.getInstance().m_bBattleClear3 = false;
        }
        //Jsローディング開始
        this.showJSLoadingUI("Battle.endBattle");
        //バトル結果を送信
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        jData.Add("type", AccData.getInstance().m_strBattleType);
        jData.Add("drop_id", AccData.getInstance().m_jArrBattleDropId);
        jData.Add("drop_money", AccData.getInstance().m_iBattleGetMoney);
        // The clear flags go to the server as 1 or 0 rather than booleans.
        jData.Add("is_clear1", AccData.getInstance().m_bBattleClear1 ? 1 : 0);
        jData.Add("is_clear2", AccData.getInstance().m_bBattleClear2 ? 1 : 0);
        jData.Add("is_clear3", AccData.getInstance().m_bBattleClear3 ? 1 : 0);
        JSGateway.getInstance().addRequest("Battle.endBattle", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_battle")) {
                //教学進行指定
                PlayerPrefs.SetInt("is_teach_battle", 1);
                PlayerPrefs.Save();
                JSONArray jArrItem = jResult.optJSONArray("item");
                //金銭
                int iNowMoney = jResult.optInt("money");
                int iDropMoney = jResult.optInt("drop_money");
                //経験値
                int iNowTotalExp = jResult.optInt("total_exp");
                //最大体力
                int iMaxEnergy = jResult.optInt("max_energy");
                //最大コスト
                int iMaxCost = jResult.optInt("max_cost");
                //今回分を計算
                int iGetMoney = iNowMoney - AccData.getInstance().m_iMoney;
                // Gains are differences between the server's new totals and the values held
                // locally. Returned money 1500 against a stored 1200 gives 300, and total
                // experience works the same way.
                int iGetExp = iNowTotalExp - AccData.getInstance().m_iTotalExp;
                AccData.getInstance().m_bNextLocation = jResult.optBoolean("is_next");
                int iNextChar = 0;
                //レイドはキャラ開放なし
                if (AccData.getInstance().m_strBattleType.Equals("STAGE")) {
                    // Only STAGE battles can unlock characters. The first character whose stored
                    // flag differs from the reply becomes iNextChar: stored char2 false with reply
                    // is_char2 1 gives 2, and with no change it stays 0. The flags are stored only
                    // after the comparison, so the difference is still visible to it.
                    bool bChar1 = (jResult.optInt("is_char1") == 1) ? true : false;
                    bool bChar2 = (jResult.optInt("is_char2") == 1) ? true : false;
                    bool bChar3 = (jResult.optInt("is_char3") == 1) ? true : false;
                    bool bChar4 = (jResult.optInt("is_char4") == 1) ? true : false;
                    if (AccData.getInstance().m_bChar1 != bChar1) {
                        iNextChar = 1;
                    } else if (AccData.getInstance().m_bChar2 != bChar2) {
                        iNextChar = 2;
                    } else if (AccData.getInstance().m_bChar3 != bChar3) {
                        iNextChar = 3;
                    } else if (AccData.getInstance().m_bChar4 != bChar4) {
                        iNextChar = 4;
                    }
                    AccData.getInstance().m_bChar1 = bChar1;
                    AccData.getInstance().m_bChar2 = bChar2;
                    AccData.getInstance().m_bChar3 = bChar3;
                    AccData.getInstance().m_bChar4 = bChar4;
                }
                // A win shows the result overlay and a loss goes straight to a new main UI. In
                // both cases, and on a failed reply, the battle's assets are unloaded and the
                // battle destroyed.
                if (bWin) {
                    //勝利
                    this.showWinUI(iGetMoney, iGetExp, iMaxEnergy, iMaxCost, jArrItem, iDropMoney, iNextChar);
                } else {
                    //画面アウト
                    this.changeMainUI();
                }
                //バトルのアセットクリア
                this.clearBattle();
            } else {   //バトル終了失敗
                //画面アウト
                this.changeMainUI();
                //バトルのアセットクリア
                this.clearBattle();
            }
        });
    }

    /**
     * キャラが解放しているか
     */
    protected bool isCharAvailable() {
        // Returns false only when the selected id is 1 to 4 and that character is locked; any
        // other id counts as available.
        int iCharId = AccData.getInstance().m_iCharId;
        if (iCharId == 1 && !AccData.getInstance().m_bChar1) {
            return false;
        }
        if (iCharId == 2 && !AccData.getInstance().m_bChar2) {
            return false;
        }
        if (iCharId == 3 && !AccData.getInstance().m_bChar3) {
            return false;
        }
        if (iCharId == 4 && !AccData.getInstance().m_bChar4) {
            return false;
        }
        return true;
    }

    /**
     * 開放したキャラクターイDにセット
     */
    protected void setAvailableCharId() {
        //キャラが解放しているか
        if (this.isCharAvailable()) {
            return;
        }
        // Falls back to the lowest unlocked character. If none of the four is unlocked, the id is
        // left unchanged.
        if (AccData.getInstance().m_bChar1) {
            AccData.getInstance().m_iCharId = 1;
        } else if (AccData.getInstance().m_bChar2) {
            AccData.getInstance().m_iCharId = 2;
        } else if (AccData.getInstance().m_bChar3) {
            AccData.getInstance().m_iCharId = 3;
        } else if (AccData.getInstance().m_bChar4) {
            AccData.getInstance().m_iCharId = 4;
        }
    }

    /**
     * メールUIを表示
     */
    public void showMailUI() {
        GameObject goUIMail = Resources.Load<GameObject>("Prefabs/UIMail/UIMail");
        GameObject goUIMailPrefab = (GameObject) Instantiate(goUIMail, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(goUIMailPrefab);
    }

    /**
     * 負けUIを表示
     */
    public void showLoseUI(UILose.doContinueCallback callback) {
        GameObject goUILose = Resources.Load<GameObject>("Prefabs/UIEnd/UILose");
        GameObject goUILosePrefab = (GameObject) Instantiate(goUILose, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(goUILosePrefab);
        UILose uiLose = goUILosePrefab.GetComponent<UILose>();
        // The callback is attached after addUIScene, so the overlay's Awake runs without it.
        uiLose.addCallback(callback);
    }

    /**
     * 勝利UIを表示
     */
    protected void showWinUI(int iMoney, int iExp, int iMaxEnergy, int iMaxCost, JSONArray jArrItem, int iDropMoney, int iNextChar) {
        // Receives the gains computed in endBattle, not account totals. iNextChar is 0 when no
        // character was unlocked.
        GameObject goUIWin = Resources.Load<GameObject>("Prefabs/UIEnd/UIWin");
        GameObject goUIWinPrefab = (GameObject) Instantiate(goUIWin, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(goUIWinPrefab);
        UIWin uiWin = goUIWinPrefab.GetComponent<UIWin>();
        uiWin.m_iMoney = iMoney;
        uiWin.m_iDropMoney = iDropMoney;
        uiWin.m_iExp = iExp;
        uiWin.m_jArrItem = jArrItem;
        uiWin.m_iMaxEnergy = iMaxEnergy;
        uiWin.m_iMaxCost = iMaxCost;
        uiWin.m_iNextChar = iNextChar;
    }

    /**
     * 勝利UIを表示
     */
    public void showWinUI2(int iMoney, int iDropMoney, JSONArray jArrItem, int iNextChar) {
        // A reduced result screen that takes money, drops and an unlocked character but no
        // experience or caps.
        GameObject goUIWin2 = Resources.Load<GameObject>("Prefabs/UIEnd/UIWin2");
        GameObject goUIWin2Prefab = (GameObject) Instantiate(goUIWin2, new Vector3(0, 0, 0), Quaternion.identity);
        this.addUIScene(goUIWin2Prefab);
        UIWin2 uiWin2 = goUIWin2Prefab.GetComponent<UIWin2>();
        uiWin2.m_iMoney = iMoney;
        uiWin2.m_iDropMoney = iDropMoney;
        uiWin2.m_jArrItem = jArrItem;
        uiWin2.m_iNextChar = iNextChar;
    }

    /**
     * ネーム設定UIを表示
     */
    public void showSetNameUI(UICreate.doCreateCallback callback) {
        GameObject goUICreate = Resources.Load<GameObject>("Prefabs/UICreate/UICreate");
        GameObject goUICreatePrefab = (GameObject) Instantiate(goUICreate);
        this.addUIScene(goUICreatePrefab);
        UICreate uiCreate = goUICreatePrefab.GetComponent<UICreate>();
        uiCreate.addCallback(callback);
    }

    /**
     * 教学済か
     */
    public bool hasTeach(int iTeachId) {
        // Completed tutorial ids are kept in PlayerPrefs as one comma-joined string. Each entry
        // must match exactly, so "12" does not match id 1. With no key saved, nothing counts as
        // completed.
        string[] arrTeachId = new string[0];
        if (PlayerPrefs.HasKey("teach_id")) {
            arrTeachId = PlayerPrefs.GetString("teach_id").Split(',');
        }
        int i = 0;
        string strTeachId;
        for (i = 0; i < arrTeachId.Length; i++) {
            strTeachId = arrTeachId[i];
            if (strTeachId.Equals(iTeachId.ToString())) {
                return true;
            }
        }
        return false;
    }

    /**
     * 教学済保存
     */
    public void saveTeach(int iTeachId) {
        // Appends without checking for an existing entry. "3,7" plus 9 becomes "3,7,9", and saving
        // 7 again gives "3,7,9,7". Save writes the prefs to disk at once.
        List<string> listTeachId = new List<string>();
        string strTeachId;
        if (PlayerPrefs.HasKey("teach_id")) {
            string[] arrTeachId = PlayerPrefs.GetString("teach_id").Split(',');
            int i = 0;
            for (i = 0; i < arrTeachId.Length; i++) {
                strTeachId = arrTeachId[i];
                listTeachId.Add(strTeachId);
            }
        }
        listTeachId.Add(iTeachId.ToString());
        strTeachId = string.Join(",", listTeachId.ToArray());
        PlayerPrefs.SetString("teach_id", strTeachId);
        PlayerPrefs.Save();
    }
    
    /**
     * 教学を表示
     */
    public void showTeach(int iTeachId) {
        // m_bTeach lets only one tutorial show at a time; a call made while one is open is
        // dropped, not queued. Any running battle stays paused until the tutorial's end callback,
        // which also clears m_goLockBtn.
        if (AccData.getInstance().m_bTeach) {
            return;
        }
        //ゲームポーズ
        GameBattle gameBattle = null;
        if (m_goBattle != null) {
            gameBattle = m_goBattle.GetComponent<GameBattle>();
        }
        if (gameBattle != null) {
            gameBattle.m_bPause = true;
        }
        GameObject goUITeach = Resources.Load<GameObject>("Prefabs/UIStory/UITeach");
        GameObject goUITeachPrefab = (GameObject) Instantiate(goUITeach);
        this.addUIScene(goUITeachPrefab);
        UITeach uiTeach = goUITeachPrefab.GetComponent<UITeach>();
        uiTeach.m_iTeachId = iTeachId;
        AccData.getInstance().m_bTeach = true;
        // The callback captures gameBattle, so it unpauses the same battle that was paused here,
        // or nothing if there was none.
        uiTeach.addEndCallback(delegate (GameObject gameObject) {
            AccData.getInstance().m_goLockBtn = null;
            AccData.getInstance().m_bTeach = false;
            if (gameBattle != null) {
                gameBattle.m_bPause = false;
            }
        });
    }

    /**
     * バックグラウンドミュージック再生
     */
    public void playBmg(string strBmg) {
        // Mute is checked only when a sound starts. Music is requested at priority 0 with looping
        // on.
        if (!GameConfig.getInstance().m_bMute) {
            this.playAudio(strBmg, 0, true);
        }
    }

    /**
     * サウドエフェクト再生
     */
    public void playAudioFx(string strAudio) {
        // Sound effects get a random priority from playAudio and never loop.
        if (!GameConfig.getInstance().m_bMute) {
            this.playAudio(strAudio, -1, false);
        }
    }

    /**
     * オーディオ動画再生
     */
    public void playAudio(string strAudio, int iPriority, bool bLoop) {
        // Priority -1 asks for a random value. Random.Range(0f, 255f) floored gives 0 to 254, and
        // 255 only when the range returns its inclusive maximum. For an AudioSource, 0 is the most
        // important priority, so music at 0 outranks every effect.
        if (iPriority == -1) {
            iPriority = Mathf.FloorToInt(Random.Range(0f, 255f));
        }
        // Each call creates a new audio object under the listener; this method does not destroy
        // it.
        GameObject goAudioFx = (GameObject)Instantiate(m_goAudioFxPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        goAudioFx.transform.parent = m_goAudioListen.transform;
        goAudioFx.transform.localPosition = new Vector3(0, 0, 0);
        goAudioFx.transform.localScale = new Vector3(1, 1, 1);
        AudioSource asSource = goAudioFx.GetComponent<AudioSource>();
        // The clip is loaded by name from Resources under Sounds; Resources.Load returns null for
        // a name it cannot find.
        asSource.clip = (AudioClip)Resources.Load("Sounds/" + strAudio, typeof(AudioClip));
        asSource.priority = iPriority;
        asSource.loop = bLoop;
    }

    /**
     * パーチェス画面を表示
     */
    public void showPurchaseUI() {
        GameObject goUIPurchase = Resources.Load<GameObject>("Prefabs/UIConfirm/UIPurchase");
        GameObject goUIPurchasePrefab = (GameObject) Instantiate(goUIPurchase);
        this.addUIScene(goUIPurchasePrefab);
    }

    /**
     * ドロー画面を表示
     */
    public void showDrawDetailUI(JSONArray jArrItem) {
        GameObject goUIDraw = Resources.Load<GameObject>("Prefabs/UIDraw/UIDrawDetail");
        GameObject goUIDrawPrefab = (GameObject) Instantiate(goUIDraw);
        this.addUIScene(goUIDrawPrefab);
        UIDrawDetail uiDraw = goUIDrawPrefab.GetComponent<UIDrawDetail>();
        // The item array is assigned after instantiation, so the overlay's Awake runs before it is
        // set.
        uiDraw.m_jArrItem = jArrItem;
    }
    
    /**
     * アイテム詳細メニューUIを表示
     */
    public void showDetailMenuUI(BagItemData bagItemData) {
        GameObject goUIDetailMenu = Resources.Load<GameObject>("Prefabs/UIBag/UIDetailMenu");
        GameObject goUIDetailMenuPrefab = (GameObject) Instantiate(goUIDetailMenu);
        this.addUIScene(goUIDetailMenuPrefab);
        UIDetailMenu uiDetailMenu = goUIDetailMenuPrefab.GetComponent<UIDetailMenu>();
        // Receives the whole bag item, unlike the plain detail screen in showDetailUI, which gets
        // only its bag id.
        uiDetailMenu.m_bagItemData = bagItemData;
    }
    
    /**
     * アイテム詳細UIを表示
     */
    public void showDetailUI(BagItemData bagItemData) {
        // Point and Money items have no detail screen. Skill and Res items get their own screens
        // with the whole bag item; every other type gets the generic screen with just the bag id.
        // Here the overlay is added to the scene after its component is set up, unlike most show
        // methods.
        if (bagItemData.m_itemData.m_itemType == ItemData.ItemType.Point || bagItemData.m_itemData.m_itemType == ItemData.ItemType.Money) {
            return;
        }
        GameObject goUIDetailPrefab = null;
        //スキル詳細
        if (bagItemData.m_itemData.m_itemType == ItemData.ItemType.Skill) {
            GameObject goUISkillDetail = Resources.Load<GameObject>("Prefabs/UIDetail/UISkillDetail");
            goUIDetailPrefab = (GameObject) Instantiate(goUISkillDetail);
            UISkillDetail uiSkillDetail = goUIDetailPrefab.GetComponent<UISkillDetail>();
            uiSkillDetail.m_bagItemData = bagItemData;
        } else if (bagItemData.m_itemData.m_itemType == ItemData.ItemType.Res) {
            //研究詳細
            GameObject goUIResDetail = Resources.Load<GameObject>("Prefabs/UIDetail/UIResDetail");
            goUIDetailPrefab = (GameObject) Instantiate(goUIResDetail);
            UIResDetail uiResDetail = goUIDetailPrefab.GetComponent<UIResDetail>();
            uiResDetail.m_bagItemData = bagItemData;
        } else {
            //通常詳細
            GameObject goUIDetail = Resources.Load<GameObject>("Prefabs/UIDetail/UIDetail");
            goUIDetailPrefab = (GameObject) Instantiate(goUIDetail);
            UIDetail uiDetail = goUIDetailPrefab.GetComponent<UIDetail>();
            uiDetail.m_iBagId = bagItemData.m_iBagId;
        }
        this.addUIScene(goUIDetailPrefab);
    }
    
    /**
     * レイド報酬UIを表示
     */
    public void showRaidRewardUI(int iRaidId) {
        //画面イン
        GameObject goUIStageReward = Resources.Load<GameObject>("Prefabs/UIStage/UIStageReward");
        // One prefab serves raid, event and stage rewards; m_stageState tells it which of the id
        // fields were set.
        GameObject goUIStageRewardPrefab = (GameObject) Instantiate(goUIStageReward);
        this.addUIScene(goUIStageRewardPrefab);
        UIStageReward uiStageReward = goUIStageRewardPrefab.GetComponent<UIStageReward>();
        uiStageReward.m_iRaidId = iRaidId;
        uiStageReward.m_stageState = UIStageReward.StageState.Raid;
    }

    /**
     * イベント報酬UIを表示
     */
    public void showEventRewardUI(int iEventId) {
        //画面イン
        GameObject goUIStageReward = Resources.Load<GameObject>("Prefabs/UIStage/UIStageReward");
        GameObject goUIStageRewardPrefab = (GameObject) Instantiate(goUIStageReward);
        this.addUIScene(goUIStageRewardPrefab);
        UIStageReward uiStageReward = goUIStageRewardPrefab.GetComponent<UIStageReward>();
        uiStageReward.m_iEventId = iEventId;
        uiStageReward.m_stageState = UIStageReward.StageState.Event;
    }
    
    /**
     * ステージ報酬UIを表示
     */
    public void showStageRewardUI(int iChapterId, int iSectionId, int iStageId) {
        //画面イン
        GameObject goUIStageReward = Resources.Load<GameObject>("Prefabs/UIStage/UIStageReward");
        GameObject goUIStageRewardPrefab = (GameObject) Instantiate(goUIStageReward);
        this.addUIScene(goUIStageRewardPrefab);
        UIStageReward uiStageReward = goUIStageRewardPrefab.GetComponent<UIStageReward>();
        uiStageReward.m_iChapterId = iChapterId;
        uiStageReward.m_iSectionId = iSectionId;
        uiStageReward.m_iStageId = iStageId;
        // All three ids are needed because stage nodes are nested by chapter and section.
        uiStageReward.m_stageState = UIStageReward.StageState.Stage;
    }

    /**
     * メニューUIを表示
     */
    public void showMenuUI(UIMenu.doContinueCallback callback) {
        GameObject goUIMenu = Resources.Load<GameObject>("Prefabs/UIBattle/UIMenu");
        GameObject goUIMenuPrefab = (GameObject) Instantiate(goUIMenu);
        this.addUIScene(goUIMenuPrefab);
        UIMenu uiMenu = goUIMenuPrefab.GetComponent<UIMenu>();
        // The continue callback belongs to the battle menu; this class does not handle its result.
        uiMenu.addCallback(callback);
    }

    /**
     * 確認UIを表示
     */
    public void showConfirmUI(string strMsg, UIConfirm.doConfirmCallback callback) {
        // The callback receives the sender object and whether the user confirmed. Every confirm
        // prompt in this class goes through here.
        GameObject goUIConfirm = Resources.Load<GameObject>("Prefabs/UIConfirm/UIConfirm");
        GameObject goUIConfirmPrefab = (GameObject) Instantiate(goUIConfirm);
        this.addUIScene(goUIConfirmPrefab);
        UIConfirm uiConfirm = goUIConfirmPrefab.GetComponent<UIConfirm>();
        uiConfirm.m_strMsg = strMsg;
        uiConfirm.addCallback(callback);
    }

    /**
     * 失敗UIを表示
     */
    public void showFailUI(string strMsg) {
        // Message-only overload; it passes a null callback to the full version.
        this.showFailUI(strMsg, null);
    }
    
    /**
     * 失敗UIを表示
     */
    public void showFailUI(string strMsg, UIFail.doFailCallback callback) {
        GameObject goUIFail = Resources.Load<GameObject>("Prefabs/UIConfirm/UIFail");
        GameObject goUIFailPrefab = (GameObject) Instantiate(goUIFail);
        this.addUIScene(goUIFailPrefab);
        UIFail uiFail = goUIFailPrefab.GetComponent<UIFail>();
        uiFail.m_strMsg = strMsg;
        uiFail.addCallback(callback);
    }

    /**
     * 開发中表示
     */
    public void showSoonUI() {
        GameObject goUISoon = Resources.Load<GameObject>("Prefabs/UIConfirm/UISoon");
        GameObject goUISoonPrefab = (GameObject) Instantiate(goUISoon);
        this.addUIScene(goUISoonPrefab);
    }

    /**
     * 履歴UIを表示
     */
    public void showLogUI(List<string> listLog) {
        GameObject goUILog = Resources.Load<GameObject>("Prefabs/UIStory/UILog");
        GameObject goUILogPrefab = (GameObject) Instantiate(goUILog);
        this.addUIScene(goUILogPrefab);
        UILog uiLog = goUILogPrefab.GetComponent<UILog>();
        // The list is handed over as is, not copied.
        uiLog.m_listLog = listLog;
    }
    
    /**
     * レイド参加UIを表示
     */
    public void showRaidJoinUI(UIRaidJoin.doRaidJoinCallback callback) {
        GameObject goUIRaidJoin = Resources.Load<GameObject>("Prefabs/UIRaid/UIRaidJoin");
        GameObject goUIRaidJoinPrefab = (GameObject) Instantiate(goUIRaidJoin);
        this.addUIScene(goUIRaidJoinPrefab);
        UIRaidJoin uiRaidJoin = goUIRaidJoinPrefab.GetComponent<UIRaidJoin>();
        uiRaidJoin.addCallback(callback);
    }

    /**
     * レイド複数人フルマップUIを表示
     */
    public void showRaidFullMapUI(GameObject goBattle, RaidUIFullMap.doMapEndCallback callback) {
        GameObject goUIFullMap = Resources.Load<GameObject>("Prefabs/UIBattle/RaidUIFullMap");
        GameObject goUIFullMapPrefab = (GameObject) Instantiate(goUIFullMap);
        this.addUIScene(goUIFullMapPrefab);
        RaidUIFullMap uiFullMap = goUIFullMapPrefab.GetComponent<RaidUIFullMap>();
        // The raid and normal full maps are separate prefabs and components, but both get the
        // battle object and an end callback.
        uiFullMap.m_goBattle = goBattle;
        uiFullMap.addEndCallback(callback);
    }

    /**
     * フルマップUIを表示
     */
    public void showFullMapUI(GameObject goBattle, UIFullMap.doMapEndCallback callback) {
        GameObject goUIFullMap = Resources.Load<GameObject>("Prefabs/UIBattle/UIFullMap");
        GameObject goUIFullMapPrefab = (GameObject) Instantiate(goUIFullMap);
        this.addUIScene(goUIFullMapPrefab);
        UIFullMap uiFullMap = goUIFullMapPrefab.GetComponent<UIFullMap>();
        uiFullMap.m_goBattle = goBattle;
        uiFullMap.addEndCallback(callback);
    }

    /**
     * ドロー画面を表示
     */
    public void showBattleDrawUI(UIBattleDraw.doDrawEndCallback callback) {
        // Raid battles get no draw screen, and the callback is not called.
        if (AccData.getInstance().m_strBattleType.Equals("RAID")) {
            return;
        }
        //画面イン
        GameObject goUIBattleDraw = Resources.Load<GameObject>("Prefabs/UIBattleDraw/UIBattleDraw");
        GameObject goUIBattleDrawPrefab = (GameObject) Instantiate(goUIBattleDraw);
        this.addUIScene(goUIBattleDrawPrefab);
        UIBattleDraw uiBattleDraw = goUIBattleDrawPrefab.GetComponent<UIBattleDraw>();
        uiBattleDraw.addEndCallback(callback);
    }

    /**
     * バフドロー画面を表示
     */
    public void showBattleBuffUI(UIBattleBuff.doDrawEndCallback callback) {
        //チャプター１ステージ１はドローしない
        if (AccData.getInstance().m_strBattleType.Equals("STAGE") && AccData.getInstance().m_iChapterId == 1 && 
            AccData.getInstance().m_iSectionId == 1 && AccData.getInstance().m_iStageId == 1) {
            // Stage 1-1-1 skips the buff draw and calls the callback at once with this object as
            // sender, so callers carry on as if the screen had closed.
            callback.Invoke(this.gameObject);
        } else {
            //画面イン
            GameObject goUIBattleDraw = Resources.Load<GameObject>("Prefabs/UIBattleBuff/UIBattleBuff");
            GameObject goUIBattleDrawPrefab = (GameObject) Instantiate(goUIBattleDraw);
            this.addUIScene(goUIBattleDrawPrefab);
            UIBattleBuff uiBattleDraw = goUIBattleDrawPrefab.GetComponent<UIBattleBuff>();
            uiBattleDraw.addEndCallback(callback);
        }
    }

    /**
     * リボンUIを表示
     */
    public void showRebornUI(bool bRaid, UIReborn.doRebornCallback callback) {
        //UI生成
        GameObject goUIReborn = Resources.Load<GameObject>("Prefabs/UIReborn/UIReborn");
        GameObject goUIRebornPrefab = (GameObject) Instantiate(goUIReborn);
        this.addUIScene(goUIRebornPrefab);
        UIReborn uiReborn = goUIRebornPrefab.GetComponent<UIReborn>();
        uiReborn.addRebornCallback(callback);
        // Both the callback and the raid flag are set after Awake of the new overlay has run.
        uiReborn.m_bRaid = bRaid;
    }

    /**
     * JSローディングUIを表示
     */
    public void showJSLoadingUI(string strMethod) {
        // Creates at most one loading overlay. While one exists, later calls keep the first method
        // name, so only that method's reply, or a failure, clears it through doJSLoadingCallback.
        if (m_goUILoading == null) {
            //UI生成
            GameObject goUILoading = Resources.Load<GameObject>("Prefabs/UILoading/UILoading");
            GameObject goUILoadingPrefab = (GameObject) Instantiate(goUILoading, new Vector3(0, 0, 0), Quaternion.identity);
            this.addUIScene(goUILoadingPrefab);
            UILoading uiLoading = goUILoadingPrefab.GetComponent<UILoading>();
            uiLoading.m_strMethod = strMethod;
            this.m_goUILoading = goUILoadingPrefab;
        }
    }

    /**
     * ローディングUIをクリア
     */
    public void clearLoadingUI() {
        // Does nothing when no overlay exists. After destruction, chkUIScene drops the list entry
        // on a later frame.
        if (m_goUILoading != null) {
            GameObject.Destroy(m_goUILoading);
            m_goUILoading = null;
        }
    }

    /**
     * バフ詳細を表示したか
     */
    protected bool isBuffDetail(int iBuffId) {
        // Same comma-joined PlayerPrefs scheme as hasTeach, stored under its own key for buff ids
        // already shown.
        if (PlayerPrefs.HasKey("buff_detail_id")) {
            string[] arrBuffDetailId = PlayerPrefs.GetString("buff_detail_id").Split(',');
            int i = 0;
            string strBuffDetailId;
            for (i = 0; i < arrBuffDetailId.Length; i++) {
                strBuffDetailId = arrBuffDetailId[i];
                if (strBuffDetailId.Equals(iBuffId.ToString())) {
                    return true;
                }
            }
        }
        return false;
    }

    /**
     * バフ詳細済保存
     */
    protected void saveBuffDetail(int iBuffId) {
        // Appends without a duplicate check, like saveTeach, and writes the prefs to disk at once.
        List<string> listBuffId = new List<string>();
        string strDetailId;
        if (PlayerPrefs.HasKey("buff_detail_id")) {
            string[] arrBuffDetailId = PlayerPrefs.GetString("buff_detail_id").Split(',');
            int i = 0;
            for (i = 0; i < arrBuffDetailId.Length; i++) {
                strDetailId = arrBuffDetailId[i];
                listBuffId.Add(strDetailId);
            }
        }
        listBuffId.Add(iBuffId.ToString());
        strDetailId = string.Join(",", listBuffId.ToArray());
        PlayerPrefs.SetString("buff_detail_id", strDetailId);
        PlayerPrefs.Save();
    }

    /**
     * バフ詳細を表示
     */
    public void showBuffDetailUI(BuffData buffData, int iDropId) {
        // Shows each buff's detail once per device. Ids already recorded and buffs without a
        // BuffIcon asset are skipped. The id is recorded before the coroutine starts, so it counts
        // as shown even if the coroutine finds no battle.
        if (isBuffDetail(buffData.m_iBuffId)) {
            return;
        }
        //アイコンがない場合表示しない
        if (!UpdateManager.getInstance().hasAsset(
                "BuffIcon/buff_spr" + buffData.m_iSprId
            )
        ) {
            return;
        }
        this.saveBuffDetail(buffData.m_iBuffId);
        StartCoroutine(doShowBuffDetailUI(buffData, iDropId));
    }

    /**
     * バフ詳細を表示
     */
    protected IEnumerator doShowBuffDetailUI(BuffData buffData, int iDropId) {
        //前のバフUIが閉じるまで待つ
        while (m_goUIBuffDetail != null) {
            // Polls every half second until the previous popup's callback clears the field. Each
            // pending buff waits in its own coroutine and rechecks after every wait, so popups
            // open one at a time.
            yield return new WaitForSeconds(0.5f);
        }
        //バトル
        GameBattle gameBattle = null;
        if (m_goBattle != null) {
            gameBattle = m_goBattle.GetComponent<GameBattle>();
        }
        // The popup opens only during a battle; without one the coroutine ends and the buff is not
        // shown.
        if (gameBattle != null) {
            gameBattle.m_bPause = true;
            GameObject goUIBuffDetailPrefab = Resources.Load<GameObject>("Prefabs/UIBuffDetail/UIBuffDetail");
            GameObject goUIBuffDetail = (GameObject) Instantiate(goUIBuffDetailPrefab);
            this.addUIScene(goUIBuffDetail);
            m_goUIBuffDetail = goUIBuffDetail;
            UIBuffDetail uiBuffDetail = goUIBuffDetail.GetComponent<UIBuffDetail>();
            uiBuffDetail.m_buffData = buffData;
            uiBuffDetail.m_iDropId = iDropId;
            // Closing the popup unpauses the captured battle and frees the slot for the next
            // waiting popup.
            uiBuffDetail.addCallback(delegate (GameObject gameObject) {
                if (gameBattle != null) {
                    gameBattle.m_bPause = false;
                }
                m_goUIBuffDetail = null;
            });
        }
        yield break;
    }

    /**
     * 次キャラUIを表示
     */
    public void showNextCharUI(int iCharId, UINextChar.doNextCharCallback callback) {
        GameObject goUINextChar = Resources.Load<GameObject>("Prefabs/UINextChar/UINextChar");
        GameObject goUINextCharPrefab = (GameObject)Instantiate(goUINextChar);
        this.addUIScene(goUINextCharPrefab);
        UINextChar uiNextChar = goUINextCharPrefab.GetComponent<UINextChar>();
        uiNextChar.m_iCharId = iCharId;
        uiNextChar.addCallback(callback);
    }

    /**
     * NEWUIを表示
     */
    public void showNewsUI() {
        GameObject goUINews = Resources.Load<GameObject>("Prefabs/UIMain/UINews");
        GameObject goUINewsPrefab = (GameObject) Instantiate(goUINews);
        this.addUIScene(goUINewsPrefab);
        // Stored so Update can suppress the exit prompt while the news screen is open.
        this.m_goUINews = goUINewsPrefab;
    }

	/**
	 * JSローディング
	 */
	protected void doJSLoadingCallback(string strMethod, JSONObject jResult){
		// Called by the gateway with a method name and a result. The overlay is removed when the
		// result flags is_fail or the name equals the one the overlay was opened with. Example: an
		// overlay opened for "Battle.getBattleData" stays up for a "Battle.initBattle" success and
		// is removed by the "Battle.getBattleData" callback.
		if (m_goUILoading != null) {
			UILoading uiLoading = m_goUILoading.GetComponent<UILoading> ();
			if (jResult.optBoolean ("is_fail") || uiLoading.m_strMethod.Equals (strMethod)) {
				clearLoadingUI ();
			}
		}
	}

    /**
     * JSエラー
     */
    protected void doJSErrorCallback(string strErrorCode) {
        // Maps the gateway's error code to a message and asks whether to retry. Confirming calls
        // retryRequest; declining loads the "Start" scene asynchronously and leaves this scene.
        string strMsg = null;
		if (strErrorCode.Equals("NO_NETWORK")) {	//インターネットに接続していません
            strMsg = "無法連接網絡，\n請檢查網絡設定！";
		}else if (strErrorCode.Equals("ERROR")) {	//接続エラー
			strMsg = "伺服器連接失敗，\n是否重試？";
		}else if (strErrorCode.Equals("TIMEOUT")) {	//接続タイムアウト
			strMsg = "伺服器連接逾時，\n是否重試？";
		}
        this.showConfirmUI(strMsg, delegate (GameObject goSender, bool bConfirm) {
            if (bConfirm) {
                JSGateway.getInstance().retryRequest();
            } else {
                //アプリ起動をStartに戻る
                Application.LoadLevelAsync("Start");
            }
        });
    }

    /**
     * JSフェール
     */
    protected void doJSFailCallback(JSONObject jFail) {
        // Server-side failures carry their own text in "msg", which is shown as is.
        this.showFailUI(jFail.optString("msg"));
    }

    /**
     * 口座データを取得
     */
    public void getAccData() {
        //JSゲートウェイ
        JSONObject jData = new JSONObject();
        // Refreshes the account snapshot from Login.getAccData; each listed AccData field is
        // overwritten from the reply only when is_acc is set.
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        JSGateway.getInstance().addRequest("Login.getAccData", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_acc")) {
                //ユーザ情報更新
                AccData.getInstance().m_strName = jResult.optString("name");
                AccData.getInstance().m_iPoint = jResult.optInt("point");
                AccData.getInstance().m_iFPoint = jResult.optInt("fpoint");
                AccData.getInstance().m_iMoney = jResult.optInt("money");
                AccData.getInstance().m_iEnergy = jResult.optInt("energy");
                AccData.getInstance().m_iMaxEnergy = jResult.optInt("max_energy");
                AccData.getInstance().m_iBagItemNum = jResult.optInt("bag_item_num");
                AccData.getInstance().m_iBagSize = jResult.optInt("bag_size");
                AccData.getInstance().m_iMaxCost = jResult.optInt("max_cost");
                AccData.getInstance().m_iRankScore = jResult.optInt("rank_score");
                AccData.getInstance().m_iExp = jResult.optInt("exp");
                AccData.getInstance().m_iRank = jResult.optInt("rank");
                AccData.getInstance().m_iBattleId = jResult.optInt("battle_id");
                AccData.getInstance().m_iChapterId = jResult.optInt("chapter_id");
                // The reply's chapter_id fills both the current and the maximum chapter.
                AccData.getInstance().m_iMaxChapterId = jResult.optInt("chapter_id");
                AccData.getInstance().m_iTeamId = jResult.optInt("team_id");
                AccData.getInstance().m_bClearTeach = (jResult.optInt("is_teach") == 1) ? true : false;
                AccData.getInstance().m_iExchangeNum = jResult.optInt("exchange_num");
                AccData.getInstance().m_bMail = jResult.optBoolean("is_mail");
                AccData.getInstance().m_jArrCGId = jResult.optJSONArray("cg_book");
                AccData.getInstance().m_iDrawMoneyNum = jResult.optInt("draw_money_num");
                AccData.getInstance().m_bChar1 = (jResult.optInt("is_char1") == 1) ? true : false; ;
                AccData.getInstance().m_bChar2 = (jResult.optInt("is_char2") == 1) ? true : false; ;
                AccData.getInstance().m_bChar3 = (jResult.optInt("is_char3") == 1) ? true : false; ;
                AccData.getInstance().m_bChar4 = (jResult.optInt("is_char4") == 1) ? true : false; ;
                AccData.getInstance().m_bName = (jResult.optInt("is_name") == 1) ? true : false; ;
                //ログイン時間
                string strLoginTime = jResult.optString("login_time");
                AccData.getInstance().m_lLoginTime = GeneralManager.getInstance().getTimeBySqlDate(strLoginTime);
                //エネルギー時間を更新
                string strEnergyTime = jResult.optString("energy_time");
                AccData.getInstance().m_lEnergyTime = GeneralManager.getInstance().getTimeBySqlDate(strEnergyTime);
                //エネルギー経過時間を更新
                long lEnergyTime = GeneralManager.getInstance().getTimeBySqlDate(strEnergyTime);
                string strNowTime = jResult.optString("now_time");
                long lNowTime = GeneralManager.getInstance().getTimeBySqlDate(strNowTime);
                AccData.getInstance().m_lElapseEnergyTime = (lNowTime - lEnergyTime);
                //ゲームサーバの時刻更新
                AccData.getInstance().m_lServerTime = lNowTime;
                //ゲームサーバとの時差を更新
                long lNowTimeGame = GeneralManager.getInstance().getNowTime();
                AccData.getInstance().m_lTimeDiff = lNowTime - lNowTimeGame;
                //開放しているキャラにセット
                this.setAvailableCharId();
            }
        });
    }

    /**
     * アイテムコストチェック
     */
    protected bool chkTeamCost() {
        // Passes only when every team member's cost is at most the max cost. Equal is allowed:
        // cost 20 with max 20 passes, 21 fails. An empty team passes.
        int i = 0;
        TeamData teamData = null;
        int iLen = AccData.getInstance().m_listTeamData.Count;
        for (i = 0; i < iLen; i++) {
            teamData = AccData.getInstance().m_listTeamData[i];
            if (teamData.m_iCost > AccData.getInstance().m_iMaxCost) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Called with true after a successful save; it is not called when the save reply lacks
    /// is_save.
    /// </summary>
    public delegate void doSaveEquipCallback(bool bSave);

    /**
     * チームの装備を保存
     */
    public void saveTeamEquip(doSaveEquipCallback callback) {
        // Over-cost teams are rejected locally, before any request or loading overlay.
        if (!chkTeamCost()) {
            this.showFailUI("裝備過重，\n請返回修改！");
            return;
        }
        // The overlay is registered under the same method name as the request, so
        // doJSLoadingCallback removes it when that reply arrives.
        this.showJSLoadingUI("Equip.saveTeamEquip");
        int i = 0;
        JSONArray teams = new JSONArray();
        JSONObject jTeam = null;
        TeamData teamData = null;
        int iLen = AccData.getInstance().m_listTeamData.Count;
        for (i = 0; i < iLen; i++) {
            teamData = AccData.getInstance().m_listTeamData[i];
            jTeam = new JSONObject();
            jTeam.Add("char_id", teamData.m_iCharId);
            // Empty slots are sent as bag id 0; each filled slot sends its bag item's id.
            jTeam.Add("weap_id", (teamData.m_weapData == null) ? 0 : teamData.m_weapData.m_iBagId);
            jTeam.Add("head_id", (teamData.m_headData == null) ? 0 : teamData.m_headData.m_iBagId);
            jTeam.Add("hand_id", (teamData.m_handData == null) ? 0 : teamData.m_handData.m_iBagId);
            jTeam.Add("body_id", (teamData.m_bodyData == null) ? 0 : teamData.m_bodyData.m_iBagId);
            jTeam.Add("leg_id", (teamData.m_legData == null) ? 0 : teamData.m_legData.m_iBagId);
            jTeam.Add("ornament_id", (teamData.m_ornamentData == null) ? 0 : teamData.m_ornamentData.m_iBagId);
            jTeam.Add("active_id", (teamData.m_activeData == null) ? 0 : teamData.m_activeData.m_iBagId);
            jTeam.Add("passive_id", (teamData.m_passiveData == null) ? 0 : teamData.m_passiveData.m_iBagId);
            teams.Add(jTeam);
        }
        //JSゲートウェイ
        JSONObject jData = new JSONObject();
        jData.Add("acc_id", AccData.getInstance().m_iAccId);
        jData.Add("token", AccData.getInstance().m_strToken);
        jData.Add("team_id", AccData.getInstance().m_iTeamId);
        jData.Add("team", teams);
        JSGateway.getInstance().addRequest("Equip.saveTeamEquip", jData, delegate (JSONObject jResult) {
            if (jResult.optBoolean("is_save")) {   //チーム装備保存成功
                //チーム装備変化なし
                AccData.getInstance().m_bTeamChange = false;
                callback(true);
            }
        });
    }
	
}
