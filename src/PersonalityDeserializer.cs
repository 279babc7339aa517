/// <summary>
/// Parses plain-text definition blocks into a JSONObject keyed by id, reading whitespace-separated
/// tokens through one shared cursor. A block starts with #DEF and its id, holds SET name value
/// triples, and ends with #ENDDEF. Keywords match case-insensitively, and property names and values
/// are uppercased. Example: "#def a1 SET hp 10 #enddef" gives {a1: {id: a1, def: {HP: 10}}}.
/// </summary>
public class PersonalityDeserializer
{
    private string m_strPersonality;
    private int m_i;
    private int m_iStrLen;

    public PersonalityDeserializer()
    {
    }

    public JSONObject deserialize(string strPersonality)
    {
        m_strPersonality = strPersonality;
        m_i = 0;
        m_iStrLen = strPersonality.Length;

        JSONObject jPersonality = new JSONObject();

        JSONObject jPersonalityData = null;

        string strToken = null;
        
        while (true)
        {
            strToken = readNextToken();
            // Null means the text is used up, and an empty token means only delimiters remained;
            // either one ends parsing.
            if (string.IsNullOrEmpty(strToken))
            {
                break;
            }

            strToken = strToken.ToUpper();

            //#DEF
            if (strToken.Equals("#DEF"))
            {
                // Tokens outside a block other than #DEF are skipped.
                jPersonalityData = readPersonality();
                jPersonality.Add(jPersonalityData.optString("id"), jPersonalityData);
            }
        }

        return jPersonality;
    }

    protected JSONObject readPersonality()
    {       
        // The id token keeps its original case, unlike property names and values.
        JSONObject jPersonality = new JSONObject();

        //id
        jPersonality.Add("id", readNextToken());

        JSONObject jDef = new JSONObject();

        string strToken = null;
        string strPropertyName = null;
        string strPropertyValue = null;

        while (true)
        {
            // A block must end with #ENDDEF: at the end of the text readNextToken returns null,
            // and ToUpper then throws NullReferenceException.
            strToken = readNextToken().ToUpper();

            if (strToken.Equals("#ENDDEF"))
                break;

            //#Set
            if (strToken.Equals("SET"))
            {
                //property name
                strPropertyName = readNextToken().ToUpper();

                //property value
                strPropertyValue = readNextToken().ToUpper();

                jDef.Add(strPropertyName, strPropertyValue);
            }
        }

        jPersonality.Add("def", jDef);

        return jPersonality;
    }

    protected bool isDelimiter(char c)
    {
        if (c.Equals(' '))
            return true;
        if (c.Equals('\n'))
            return true;
        if (c.Equals('\r'))
            return true;
        if (c.Equals('\t'))
            return true;
        return false;
    }

    protected string readNextToken()
    {

        if (m_i >= m_iStrLen)
            return null;

        string result = string.Empty;

        char c = m_strPersonality[m_i];
        // Skips leading spaces, tabs, CR and LF, and stops at the end of the string.
        while (isDelimiter(c) && m_i < m_iStrLen)
        {
            m_i++;
            if (m_i >= m_iStrLen)
                break;
            c = m_strPersonality[m_i];
        }

        // Only delimiters remained, so an empty token is returned and the cursor stays at the end.
        if (m_i >= m_iStrLen)
            return result;

        c = m_strPersonality[m_i];
        while (!isDelimiter(c) && m_i < m_iStrLen)
        {
            result += c;
            m_i++;
            if (m_i >= m_iStrLen)
                break;
            c = m_strPersonality[m_i];
        }

        return result;

    }
}
