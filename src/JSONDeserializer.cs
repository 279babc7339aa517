using UnityEngine;
using System;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Hand-written recursive reader that turns JSON text into JSONObject, JSONArray, string, long,
/// double or bool values. It is lenient: commas and colons count as whitespace, so separators are
/// never checked.
/// </summary>
public class JSONDeserializer
{
	private string m_strJson;
	private int m_curChar;

	private TokenType m_tokenType = TokenType.END;
	private string m_strToken = string.Empty;
	
	public JSONDeserializer()
	{
	}
	
	/// <summary>
	/// Resets the cursor, so one instance can be reused for several inputs, but it is not safe to
	/// share across threads since all state lives in fields.
	/// </summary>
	public object Deserialize(string strJson)
	{
		this.m_strJson = strJson;
        this.m_curChar = 0;
			
		return this.readJsonData();
	}
	
	/// <summary>
	/// Returns the next character as an int and advances, or -1 once the end is reached; -1 cannot
	/// collide with a real char value.
	/// </summary>
	protected Int32 readChar()
    {
        if (this.m_strJson.Length > this.m_curChar)
        {
			return this.m_strJson[this.m_curChar++];   
        }
		
		return -1;
    }
	
	/// <summary>
	/// Treating ',' and ':' as whitespace is what lets the tokenizer skip separators; KEY detection
	/// instead peeks at the character right after a string or number.
	/// </summary>
	protected bool isWhiteSpace(Int32 c)
    {
        return (c == ' ' ||
            c == '\n' ||
            c == '\r' ||
            c == '\t' ||
			c == ',' ||
			c == ':');
    }
	
	protected bool isDelimiter(Int32 c)
    {
        return (c == '{' ||
            c == '}' ||
            c == '[' ||
            c == ']');
    }
	
	protected string readUTF()
	{
        return string.Empty;
    }

	/// <summary>
	/// Classifies one token into m_tokenType and m_strToken. Returns false and sets END at end of
	/// input; callers mostly ignore the return value and check m_tokenType.
	/// </summary>
	protected bool readNextToken()
	{
		Int32 nChar = this.readChar();
		
		// ignore white spaces
		while (nChar != -1 && isWhiteSpace(nChar))
		{
			nChar = this.readChar();
		}
		
		// the position is end of the string.
		if (nChar == -1)
		{
			this.m_tokenType = TokenType.END;
			return false;
		}
		
		// divide string into tokens.
		StringBuilder sb = new StringBuilder();
		
		this.m_strToken = string.Empty;
		
		switch (nChar) // classify what is the token
		{
		case '[':
			this.m_tokenType = TokenType.START_ARRAY;
			break;
		case ']':
			this.m_tokenType = TokenType.END_ARRAY;
			break;
		case '{':
			this.m_tokenType = TokenType.START_OBJECT;
			break;
		case '}':
			this.m_tokenType = TokenType.END_OBJECT;
			break;
		case '\"': // string value
			this.m_tokenType = TokenType.STRING;
			
			// Tracks the previous char so an escaped quote does not end the string. Escapes are
			// kept raw here and only decoded in readJsonString.
			int nLastChar = 0;
			
			nChar = this.readChar();
			while (nChar != -1 && (nLastChar == '\\' || nChar != '\"'))
			{
				sb.Append((char)nChar);	
				nLastChar = (nLastChar == '\\' && nChar == '\\') ? 0 : nChar;
				nChar = this.readChar();
			}
			
			// A colon after the closing quote, with optional blanks between, turns the string into a
			// KEY; any other char is pushed back by stepping the cursor back one.
			if (nChar != -1)
			{
				do
				{
					nChar = this.readChar();
				}
				while (nChar == ' ' || nChar == '\t' || nChar == '\r' || nChar == '\n');
				
				if (nChar == ':')
				{
					this.m_tokenType = TokenType.KEY;
				}
				else
				{
					this.m_curChar--;
				}
			}
			
			break;
			
		default:
			// A number may carry exponent and f/F suffix chars, e.g. "1.5f" or "2e3"; the suffix
			// is stripped later in readJsonNumber.
			if (nChar == '-' || nChar == '.' ||(nChar >= '0' && nChar <= '9')) // number value
			{
				this.m_tokenType = TokenType.NUMBER;
				do
				{
					sb.Append((char)nChar);
					nChar = this.readChar();
				}
				while (nChar != -1 && 
					(
					 nChar == '-' || nChar == '.' ||(nChar >= '0' && nChar <= '9') ||
					 nChar == 'E' || nChar == 'e' || nChar == 'F' || nChar == 'f'
					)
				);
				
				// Steps back over the char that ended the number, then rereads it to test for a
				// trailing ':' so numeric keys such as 3: become KEY tokens.
				this.m_curChar--;
				
				nChar = this.readChar();
				if (nChar == ':')
				{
					this.m_tokenType = TokenType.KEY;
				}
				else
				{
					this.m_curChar--;
				}
			}
			else
			{
				// Bare words run until whitespace or a bracket; only true/false (any case) become
				// BOOL, everything else, including null, stays an OTHER string.
				do
				{
					sb.Append((char)nChar);

					nChar = this.readChar();
				}
				while (nChar != -1 && !(isWhiteSpace(nChar) || isDelimiter(nChar)));

				// Pushes the terminator back so a closing bracket is still seen as its own token.
				this.m_curChar--;
				
				if (sb.ToString().ToLower().Equals("true") || sb.ToString().ToLower().Equals("false"))
				{
					this.m_tokenType = TokenType.BOOL;
				}
				else
				{
					this.m_tokenType = TokenType.OTHER;
				}
			}
			break;
		}
		
		this.m_strToken = sb.ToString();
		return true;
	}
	
	/// <summary>
    /// Read json data from current string.
    /// </summary>
    /// <returns>json data (JSObject or JSArray)</returns>
    protected object readJsonData()
    {
		// Dispatches on the token just read. OTHER and END fall through to the raw token text, so
		// at end of input this returns an empty string; the bare word null is a null value.
		readNextToken();
    
		switch (this.m_tokenType)
        {
        case TokenType.START_OBJECT:
            return this.readJsonObject();
        case TokenType.START_ARRAY:
            return this.readJsonArray();
        case TokenType.STRING:
            return this.readJsonString();
        case TokenType.NUMBER:
            return this.readJsonNumber();
        case TokenType.BOOL:
			return bool.Parse(this.m_strToken);

		default:
            return this.m_strToken.Equals("null") ? null : this.m_strToken;
        }
    }
	
	/// <summary>
    /// Read json object from current string
    /// </summary>
    /// <returns>json object</returns>
    protected JSONObject readJsonObject()
    {
        JSONObject jsObj = new JSONObject();
		
        while (true)
		{
			readNextToken();

			if (this.m_tokenType == TokenType.END_OBJECT)
				break;

			if (this.m_tokenType != TokenType.KEY)
				throw new Exception("JsonObject Key Error: " + this.m_strToken);

			jsObj[readJsonString()] = readJsonData();
		}

        return jsObj;
    }
	
	/// <summary>
    /// Read json number from current string
    /// </summary>
    /// <returns></returns>
    protected object readJsonNumber()
    {
        // Any of . E e f F makes the value a double, otherwise Int64; e.g. "12" -> 12L, "12f" ->
        // 12.0. Doubles are parsed with the invariant culture.
        if (this.m_strToken.IndexOfAny(new char[] { '.', 'E', 'e', 'f', 'F' }) != -1)
        {
			this.m_strToken = this.m_strToken.Replace("f", string.Empty);
			this.m_strToken = this.m_strToken.Replace("F", string.Empty);
			
            return double.Parse(this.m_strToken, CultureInfo.InvariantCulture);
        }
        else
        {
			
			return System.Int64.Parse(m_strToken);
        }
    }
	
	/// <summary>
    /// Read json Array from current string
    /// </summary>
    /// <returns>json array</returns>
    protected JSONArray readJsonArray()
    {
        JSONArray jsArr = new JSONArray();
        object val = null;
        int idx = 0;

        while (true)
        {
            val = this.readJsonData();

            // The END_ARRAY check runs after readJsonData, because the closing bracket is only
            // recognised once it has been read as a token.
            if (this.m_tokenType == TokenType.END || (this.m_tokenType == TokenType.END_ARRAY && !(val is JSONArray)))
                break;

            if (this.m_tokenType == TokenType.KEY)
                jsArr.Insert(System.Int32.Parse(this.m_strToken), readJsonData());
            else
                jsArr.Insert(idx++, val);
        }

        return jsArr;
    }
	
	/// <summary>
    /// Read json string from the current token
    /// </summary>
    /// <returns>json string</returns>
    protected string readJsonString()
    {
        // Decodes escapes in sequence. Each escape only matches after an even run of backslashes,
        // so a text such as \\n stays a backslash plus n once "\\\\" is handled last.
        this.m_strToken = Regex.Replace(this.m_strToken, @"(?<!\\)((?:\\\\)*)\\/", "$1/");
        this.m_strToken = Regex.Replace(this.m_strToken, @"(?<!\\)((?:\\\\)*)\\b", "$1\b");
        this.m_strToken = Regex.Replace(this.m_strToken, @"(?<!\\)((?:\\\\)*)\\t", "$1\t");
        this.m_strToken = Regex.Replace(this.m_strToken, @"(?<!\\)((?:\\\\)*)\\n", "$1\n");
        this.m_strToken = Regex.Replace(this.m_strToken, @"(?<!\\)((?:\\\\)*)\\f", "$1\f");
        this.m_strToken = Regex.Replace(this.m_strToken, @"(?<!\\)((?:\\\\)*)\\r", "$1\r");
        this.m_strToken = Regex.Replace(this.m_strToken, @"(?<!\\)((?:\\\\)*)\\""", "$1\"");
        this.m_strToken = this.m_strToken.Replace("\\\\", "\\");
        return Regex.Replace(this.m_strToken,
            @"\\u(?<Value>[a-zA-Z0-9]{4})",
            new MatchEvaluator(utf162utf8));
    }
	
	/// <summary>
    /// Convert UTF16 character to UTF8 character
    /// </summary>
    /// <param name="m">Match character expression</param>
    /// <returns>converted character</returns>
    protected string utf162utf8(Match m)
    {
        return ((char)Int32.Parse(m.Groups["Value"].Value,NumberStyles.HexNumber)).ToString();
    }

	private enum TokenType
	{
		START_OBJECT = 1,
		END_OBJECT = 2,
		START_ARRAY = 3,
		END_ARRAY = 4,
		STRING = 5,
		KEY = 6,
		NUMBER = 7,
		BOOL = 8,
		OTHER = 9,
		END = 10
	}
}
