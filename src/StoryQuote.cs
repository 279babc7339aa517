/*
 * Holds quote text, a character index, a message object and three quote objects.
 */
using UnityEngine;

public class StoryQuote : MonoBehaviour
{
    public string m_strText;
    public int m_iCurChar;

    public GameObject m_goMsgText;

    public GameObject m_goQuoteBot;
    public GameObject m_goQuoteLeft;
    public GameObject m_goQuoteRight;
}
