/*
 * Waits until the sibling battle and map components both report ready, then in a single Update
 * pass copies the map's camera, cell size, scene roots, first room and XML roots. It then spawns a
 * sprite for each raid team member at the first room's entry, centers the camera on the local
 * player and fills the bullet pools. Each player sprite is paired with a separate physics object
 * under the collider scene, and the sprite's position is derived from that object's position, with
 * depth taken from y. Start must run before Update, because it fills the list and the component
 * references that Update reads.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class RaidPlayerMap : MonoBehaviour
{
    /// <summary>
    /// Init lasts until the first Update after battle data and map are ready; Ready afterwards, so
    /// setup runs only once.
    /// </summary>
    public enum State
    {
        Init = 1,
        Ready = 2,
    }  

    private RaidGameMap m_gameMap;
    private RaidGameBattle m_gameBattle;
    /// <summary>
    /// Copied from the map during initialisation; world units per grid cell, used for entry
    /// scaling, collider radius and depth.
    /// </summary>
    private float m_fCellSize;

    private GameObject m_goWorldScene;
    private GameObject m_goColliderScene;

    private RoomData m_firstRoomData;

    private GameObject m_goCharSpr;
    /// <summary>
    /// Set by drawRaidPlayer to the sprite whose raid key matches the local account id;
    /// centerOnChar and updateCharPos read it, so a matching team member is required.
    /// </summary>
    public GameObject m_goPlayerSpr;
    public GameObject m_goView;

    private XmlNode m_xmlCharRoot;
    private XmlNode m_xmlBulletRoot;

    public State m_state = State.Init;
    public List<GameObject> m_listRaidPlayer;

    private GameObject m_goWorldCamera;

    //*[Unity calls]*---------------------------------

    private void Start()
    {
        m_listRaidPlayer = new List<GameObject>();

        m_gameBattle = gameObject.GetComponent<RaidGameBattle>();
        m_gameMap = gameObject.GetComponent<RaidGameMap>();

        m_goCharSpr = Resources.Load<GameObject>("Prefabs/World/PlayerSpr");
    }

    #region creat sprite

    /// <summary>
    /// Looks up the character's XML node by id, clones the player prefab at the origin and starts
    /// its sprite playing the "stand" action with the texture named by tex_name.
    /// </summary>
    protected GameObject getCharSpr(int iCharId)
    {
        XmlNode xmlChar = XMLManager.getInstance().getElementById(m_xmlCharRoot, iCharId.ToString());

        string strTexName = xmlChar.Attributes["tex_name"].Value;

        GameObject goClone = (GameObject)Instantiate(m_goCharSpr, new Vector3(0f, 0f, 0f), Quaternion.identity);
        WorldPlayer v2Player = goClone.GetComponent<WorldPlayer>();

        GameSprite gameSpr = v2Player.m_goSpr.GetComponent<GameSprite>();
        gameSpr.m_strAction = "stand";
        gameSpr.initSprite(xmlChar, UpdateManager.getInstance().getSpriteAsset(strTexName));
        gameSpr.play();

        return goClone;
    }

    #endregion

    //*[Update]*---------------------------------

    private void Update()
    {
        // Both gates are checked every frame; the fields copied from the map below are only read
        // once the map is Ready.
        if (m_gameBattle.m_dataState != RaidGameBattle.DataState.Ready)
        {
            return;
        }    

        if (m_gameMap.m_state != RaidGameMap.State.Ready)
        {
            return;
        }

        // 初始化
        if (m_state == State.Init)
        {
            m_goWorldCamera = m_gameMap.m_goWorldCamera;
            m_fCellSize = m_gameMap.m_fCellSize;

            m_goWorldScene = m_gameMap.m_goWorldScene;
            m_goColliderScene = m_gameMap.m_goColliderScene;

            m_firstRoomData = m_gameMap.m_firstRoomData;

            m_xmlCharRoot = m_gameMap.m_xmlCharRoot;
            m_xmlBulletRoot = m_gameMap.m_xmlBulletRoot;

            // Order matters: drawRaidPlayer sets m_goPlayerSpr, which centerOnChar reads.
            drawRaidPlayer();
            centerOnChar();
            createBulletPool();
            // Switching to Ready stops players being spawned again on later frames.
            m_state = State.Ready;
        }
    }

    /// <summary>
    /// Builds pools of 20 objects each for bullet ids 3 and 5.
    /// </summary>
    protected void createBulletPool()
    {
        List<int> listBulletId = new List<int>();

        listBulletId.Add(3);
        listBulletId.Add(5);

        int iBulletId = 0;

        int iNum = 0;
        iNum = listBulletId.Count;

        for (int i = 0; i < iNum; i++)
        {
            iBulletId = listBulletId[i];
            initBulletPool(iBulletId, 20);
        }
    }

    /// <summary>
    /// The pool key is "PBullet" plus the id, so id 3 gives "PBullet3"; xmlBullet and strTexName
    /// are captured once and reused by the delegate for every clone, which gets a GameSprite in the
    /// "still" action.
    /// </summary>
    protected void initBulletPool(int iBulletId, int iNum)
    {
        XmlNode xmlBullet = XMLManager.getInstance().getElementById(m_xmlBulletRoot, iBulletId.ToString());


        string strTexName = xmlBullet.Attributes["tex_name"].Value;        

        ObjectPool.getInstance().initPool("PBullet" + iBulletId, "Prefabs/World/BulletSpr", iNum, delegate(GameObject goClone)
        {
            WorldBullet worldBullet = goClone.GetComponent<WorldBullet>();

            GameSprite gameSpr = worldBullet.m_goSpr.AddComponent<GameSprite>();
            gameSpr.m_strAction = "still";
            gameSpr.initSprite(xmlBullet, UpdateManager.getInstance().getSpriteAsset(strTexName));
            gameSpr.play();

            return goClone;
        });
    }

    #region player controller

    protected void drawRaidPlayer()
    {

        int i = 0;
        int iCount = AccData.getInstance().m_listRaidTeamData.Count;

        GameObject goPlayer = null;
        TeamData data = null;

        WorldPlayer v2Player = null;

        for (i = 0; i < iCount; i++)
        {
            data = AccData.getInstance().m_listRaidTeamData[i];

            goPlayer = getCharSpr(data.m_iCharId);

            // Parent to the world scene first, then reset local position and scale so they are
            // relative to that scene.
            goPlayer.GetComponent<Transform>().parent = m_goWorldScene.GetComponent<Transform>();
            goPlayer.GetComponent<Transform>().localPosition = new Vector3(0f, 0f, 0f);
            goPlayer.GetComponent<Transform>().localScale = new Vector3(1f, 1f, 1f);

            v2Player = goPlayer.GetComponent<WorldPlayer>();
            v2Player.m_baseTeamData = data;

            // The entry is stored in cells; for example, entry (2, 3) with a cell size of 32 gives
            // (64, 96, 0).
            Vector3 vEntry = new Vector3(m_firstRoomData.m_v2Entry.x * m_fCellSize, m_firstRoomData.m_v2Entry.y * m_fCellSize, 0f);
            GameObject goCollider = createPlayerCollider(goPlayer, vEntry);

            WorldCollider worldCollider = goPlayer.AddComponent<WorldCollider>();
            worldCollider.m_goColliderSpr = goCollider;

            Vector3 vPos = goCollider.GetComponent<Transform>().localPosition;
            // The sprite takes the collider's local x and y, and z is y divided by the cell size
            // squared; for example, y -96 with cell size 32 gives z -0.09375, so depth follows
            // vertical position.
            goPlayer.GetComponent<Transform>().localPosition = new Vector3(vPos.x, vPos.y, vPos.y / Mathf.Pow(m_fCellSize, 2));

            WorldRaidPlayer raidPlayer = goPlayer.GetComponent<WorldRaidPlayer>();
            raidPlayer.m_iRaidKey = data.m_iAccId;
            raidPlayer.m_goNameText.GetComponent<TextMesh>().text = data.m_strName;

            // Only the local account's team member becomes the controlled sprite and sets the
            // account's character id.
            if (raidPlayer.m_iRaidKey == AccData.getInstance().m_iAccId)
            {
                AccData.getInstance().m_iCharId = data.m_iCharId;
                m_goPlayerSpr = goPlayer;
            }

            m_listRaidPlayer.Add(goPlayer);
        }
    }

    protected GameObject createPlayerCollider(GameObject goPlayerSpr, Vector3 vEntryPos)
    {
        GameObject goColliderSpr = new GameObject("PlayerCollider");
        goColliderSpr.layer = LayerMask.NameToLayer("WorldPlayer");

        goColliderSpr.GetComponent<Transform>().parent = m_goColliderScene.GetComponent<Transform>();
        // The entry y is negated here, so (64, 96) becomes (64, -96).
        goColliderSpr.GetComponent<Transform>().localPosition = new Vector3(vEntryPos.x, -vEntryPos.y, 0f);
        goColliderSpr.GetComponent<Transform>().localScale = new Vector3(1f, 1f, 1f);

        CircleCollider2D worldCollider = goColliderSpr.AddComponent<CircleCollider2D>();
        worldCollider.center = new Vector2(0f, 0f);
        // Half a cell minus 2; a cell size of 32 gives a radius of 14.
        worldCollider.radius = m_fCellSize / 2 - 2;

        // Zero gravity and drag with a fixed angle, so the body moves only under applied forces
        // and never rotates.
        Rigidbody2D worldRigidbody = goColliderSpr.AddComponent<Rigidbody2D>();
        worldRigidbody.drag = 0f;
        worldRigidbody.angularDrag = 0f;
        worldRigidbody.fixedAngle = true;
        worldRigidbody.gravityScale = 0f;

        // The hit handler links back to the visible sprite and tags the collider as a player.
        WorldColliderHit worldHit = goColliderSpr.AddComponent<WorldColliderHit>();

        worldHit.m_goParent = goPlayerSpr;
        worldHit.m_collType = WorldColliderHit.ColliderType.Player;

        return goColliderSpr;
    }

    protected void centerOnChar()
    {
        Vector3 vWorldPos = m_goPlayerSpr.GetComponent<Transform>().position;
        // Converts the player's world position into this object's local space; z is set to -999 so
        // the camera sits in front of the scene.
        Vector3 vCamera = gameObject.GetComponent<Transform>().InverseTransformPoint(vWorldPos);
        m_goWorldCamera.GetComponent<Transform>().localPosition = new Vector3(vCamera.x, vCamera.y, -999f);
    }

    protected void updateCharPos()
    {
        // Repeats the mapping from drawRaidPlayer for the local player only, so its sprite follows
        // the physics object's current position and depth.
        GameObject goColliderSpr = m_goPlayerSpr.GetComponent<WorldCollider>().m_goColliderSpr;
        Vector3 vPos = goColliderSpr.GetComponent<Transform>().localPosition;
        m_goPlayerSpr.GetComponent<Transform>().localPosition = new Vector3(vPos.x, vPos.y, vPos.y / Mathf.Pow(m_fCellSize, 2));
    }

    #endregion
}
