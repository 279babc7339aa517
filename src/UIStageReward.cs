/*
 * Builds a grid of item buttons for the drop list of one stage, event or raid, all read from XML,
 * and destroys itself on any click. Start picks the XML node by m_stageState and finds its drop
 * child. It turns each drop entry into item data through ItemManager and lays out one half-scale
 * button per entry, three to a row. The id fields that match the chosen state must be set before
 * Start runs.
 */
using UnityEngine;

public class UIStageReward : MonoBehaviour
{
    public GameObject m_goContain;
    GameObject m_goItemBtnPrefab;

    public int m_iChapterId;
    public int m_iSectionId;
    public int m_iStageId;

    public int m_iEventId;

    public int m_iRaidId;

    public enum StageState
    {
        Stage, Event, Raid
    }

    public StageState m_stageState;

    // Use this for initialization
    void Start()
    {
        m_goItemBtnPrefab = Resources.Load<GameObject>("Prefabs/UIBag/ItemBtn");
        System.Xml.XmlNode xmlStage = null;
        // The Stage case is the fallback for any value other than Event or Raid.
        if (m_stageState == StageState.Event)
        {
            xmlStage = XMLManager.getInstance().getElementById( "event", m_iEventId.ToString() );
        }
        else if (m_stageState == StageState.Raid)
        {
            xmlStage = XMLManager.getInstance().getElementById( "raid", m_iRaidId.ToString() );
        }
        else
        {
            // Normal stages are nested, so the chapter node comes first, then the section inside
            // it, then the stage inside the section.
            System.Xml.XmlNode xmlChapter = XMLManager.getInstance().getElementById( "chapter", m_iChapterId.ToString() );
            System.Xml.XmlNode xmlSection = XMLManager.getInstance().getElementById( xmlChapter, m_iSectionId.ToString() );
            xmlStage = XMLManager.getInstance().getElementById( xmlSection, m_iStageId.ToString() );
        }
        System.Xml.XmlNode xmlDrop = XMLManager.getInstance().getElementById( xmlStage, "drop" );
        
        System.Xml.XmlNode xmlDropNode = null;
        
        int iDropCount = xmlDrop.ChildNodes.Count;

        int iDropIdx = 0;

        GameObject goItemBtn= null;
        int iY = 0;

        int iX = 0;
        
        BagItemData bagItemData = null;
        ItemData itemData = null;

        for (iDropIdx =  0; iDropIdx < iDropCount; iDropIdx++)
        {
            // Three buttons per row: drop index 4 gives iY = floor(4/3) = 1 and iX = 4 - 3 = 1, so
            // it is placed at (156, -190).
            iY = Mathf.FloorToInt( ( iDropIdx /3f ) );
            iX = iDropIdx - iY * 3;
            // Each drop child is fetched by its loop index used as an id.
            xmlDropNode = XMLManager.getInstance().getElementById( xmlDrop, iDropIdx.ToString() );

            // Only type and item_id go to ItemManager, and color is applied afterwards to the
            // returned data.
            JSONObject dicDropData = new JSONObject();
            dicDropData.Add( "type", xmlDropNode.Attributes[ "type" ].Value );
            dicDropData.Add( "item_id", xmlDropNode.Attributes["item_id"].Value);
            itemData = ItemManager.getInstance().getItemDataByJson( dicDropData );

            // Color is optional, and without the attribute the item keeps whatever color
            // getItemDataByJson gave it.
            if (xmlDropNode.Attributes["color"] != null)
            {
                itemData.m_iColor = int.Parse(xmlDropNode.Attributes["color"].Value);
            }

            bagItemData = new BagItemData();
            bagItemData.m_itemData = itemData;

            goItemBtn = (GameObject)Instantiate( m_goItemBtnPrefab, new Vector3( 0f, 0f, 0f ), Quaternion.identity );
            goItemBtn.GetComponent<Transform>().parent = m_goContain.GetComponent<Transform>();
            goItemBtn.GetComponent<Transform>().localPosition = new Vector3(iX * 156, -iY * 190, -1.0f );
            // Buttons are drawn at half size on x and y.
            goItemBtn.GetComponent<Transform>().localScale = new Vector3(.5f, .5f, 1);

            ItemManager.getInstance().setItemSpr(goItemBtn, bagItemData);
            // The count label is switched on only for stacks above one, and is otherwise left as
            // the prefab has it.
            if (bagItemData.m_itemData.m_iNum > 1)
            {
                goItemBtn.GetComponent<BagItemBtn>().m_goNumText.SetActive( true );
            }
        }

        // The listener is added after the grid is built, and any click on this object closes it
        // whatever the target.
        gameObject.AddComponent<TouchEventListener>().setEventType( TouchEvent.EventType.Click ).addCallback( doTouchCallback );
    }

    protected void doTouchCallback( GameObject sender, TouchEvent evt )
    {
        Destroy( gameObject );
    }
}
