/*
 * Links a page prefab back to the UIGSApp object; UIGSApp.changePage sets it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GSAPage : MonoBehaviour{

    public GameObject m_goGSApp;

}
