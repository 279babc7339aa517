/*
 * Holds one purchase button's display objects, point count and price amount, filled in by the
 * purchase pages.
 */
using UnityEngine;

public class PointBtn : MonoBehaviour
{
    public GameObject m_goNumText;
    public GameObject m_goPriceText;
    public GameObject m_goBuyBtn;
    public GameObject m_goIconSpr;
    public int m_iPoint;
    public int m_iAmount;

    private void Start()
    {

    }

    private void Update()
    {

    }
}
