using UnityEngine;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

/// <summary>
/// Writes JSONObject, JSONArray and strings with escaping; any other value goes out through its
/// ToString.
/// </summary>
public class JSONSerializer
{
    private bool m_bUTFEncode;
    private StringBuilder m_sb;
    /// <summary>
    /// Matches a quote or any char outside 0x20-0x7F. It is used only when m_bUTFEncode is set, and
    /// nothing shown ever sets it.
    /// </summary>
    private Regex m_utfRegex = new Regex(@"[""]|[^\x20-\x7f]");
    public JSONSerializer()
    {
    }

    /// <summary>
    /// Convert instance into json string
    /// </summary>
    /// <param name="oValue">instance that need to convert</param>
    /// <returns>Converted json string</returns>
    public string Serialize(object oValue)
    {
        this.m_sb = new StringBuilder();

        writeJsonData(oValue);
        
        return this.m_sb.ToString();
    }

    /// <summary>
    /// Convert instance of one of supported type into json string
    /// </summary>
    /// <param name="oValue">instance that need to convert</param>
    protected void writeJsonData(object oValue)
    {
        if (oValue == null)
        {
            this.m_sb.Append("null");
        }
        else if (oValue is JSONObject)
        {
            this.writeJsonObject((JSONObject)oValue);
        }
		else if (oValue is JSONArray)
		{
			this.writeJsonArray((JSONArray)oValue);
		}
		else if (oValue is string)
        {
            this.writeString(oValue.ToString());
        }
        else
        {
            // Numbers and bools go through an invariant-culture ToString, so a bool becomes "True";
            // it reads back through JSONDeserializer, which takes true/false case-insensitively.
            this.writeOther(oValue);
        }
    }

    /// <summary>
    /// Convert UTF8 character into UTF16 character
    /// </summary>
    /// <param name="m">Match character expression</param>
    /// <returns></returns>
    protected string encodeUTF(Match m)
    {
        return @"\u" + char.ConvertToUtf32(m.Value, 0)
                .ToString("x4");
    }

    /// <summary>
    /// Convert instance of string into json string
    /// </summary>
    /// <param name="_str">string instance</param>
    protected void writeString(string _str)
    {
        // The backslash must be escaped first; otherwise the backslashes added by later
        // replacements would be doubled.
        _str = _str.Replace(@"\", @"\\");
        _str = _str.Replace(@"""", @"\""");
        // Also escapes '/', which JSON permits; the reader turns "\/" back into "/".
        _str = _str.Replace(@"/", @"\/");
        _str = _str.Replace("\b", @"\b");
        _str = _str.Replace("\t", @"\t");
        _str = _str.Replace("\n", @"\n");
        _str = _str.Replace("\f", @"\f");
        _str = _str.Replace("\r", @"\r");
		
        if (!this.m_bUTFEncode)
        {
			this.m_sb.Append("\"" + _str + "\"");
        }
        else
        {
            string strUTF = m_utfRegex.Replace(_str, new MatchEvaluator(encodeUTF));

            this.m_sb.Append(@"""" + strUTF + @"""");
        }
    }

    /// <summary>
    /// Convert instance of one of supported type exception JSONObject, JSONArray, string into json string
    /// </summary>
    /// <param name="_other"></param>
    protected void writeOther(object _other)
    {
        this.m_sb.Append(Convert.ToString(_other, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// convert JSONObject instance into json string with same hierarchy
    /// </summary>
    /// <param name="oJson">JSONObject instance</param>
    protected void writeJsonObject(JSONObject oJson)
    {
        bool bPreAdded = false;
        object oData = null;

        this.m_sb.Append("{");
		foreach (String strKey in oJson.Keys)
        {
			oData = oJson[strKey];
			// Entries with null values are skipped, so a null written here never survives a round
			// trip.
			if (oData != null)
			{
            	if (bPreAdded)
                	this.m_sb.Append(",");
            
				bPreAdded = true;

				this.writeString(strKey);
				this.m_sb.Append(":");
				this.writeJsonData(oData);
			}
        }
        this.m_sb.Append("}");
    }

    /// <summary>
    /// convert JSONArray instance into json string with same hierarchy
    /// </summary>
    /// <param name="arrJson">JSONArray instance</param>
    protected void writeJsonArray(JSONArray arrJson)
    {
        bool bPreAdded = false;
        object oData = null;
		int i = 0;
		int iLength = arrJson.Count;

        this.m_sb.Append("[");
		for (i = 0; i < iLength; i++)
        {
			oData = arrJson[i];
			if (oData != null)
			{
	            if (bPreAdded)
	                this.m_sb.Append(",");
	
	            bPreAdded = true;
	
	            this.writeJsonData(oData);
			}
        }
        this.m_sb.Append("]");
    }
}
