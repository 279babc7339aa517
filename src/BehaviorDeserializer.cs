/*
 * Parses a whitespace-separated behavior script into JSONObjects. deserialize finds #DEF blocks,
 * and readBehavior turns each into an id plus a process list of if-chains. Each chain holds an
 * "if" array of conditions and an optional "else". A condition is a header of param/operator/value
 * triples, AND/OR words and parenthesised groups, ended by "{". Its body of SET pairs and nested
 * if-chains is ended by "}". All readers advance the shared cursor m_i, so they consume the text
 * strictly in call order.
 */
using UnityEngine;

public class BehaviorDeserializer {
	protected int m_i;
	protected int m_iStrLen;
	protected string m_strBehavior;

	public BehaviorDeserializer() {
	}

	public JSONObject deserialize(string strBehavior) {
		m_strBehavior = strBehavior;
		m_i = 0;
		m_iStrLen = strBehavior.Length;
		JSONObject retBehavior = new JSONObject ();
		JSONObject tempBehavior = null;
		string str = null;

		while (true) {
			str = readNextToken ();
			// readNextToken gives null at the end and an empty string when only whitespace is
			// left; both stop the scan, and top-level tokens other than #DEF are skipped.
			if (string.IsNullOrEmpty (str))
				break;
			str = str.ToUpper ();

			if (str.Equals ("#DEF")) {
				tempBehavior = readBehavior ();
				// The stored id is an int, so its key is its decimal text, matching
				// getBehaviorById; a repeated id replaces the earlier block.
				retBehavior.Add (tempBehavior.optString("id"), tempBehavior);
			}
		}
		return retBehavior;
	}

	protected object readData() {
		string str = readNextToken ().ToUpper ();
		if (str.Equals ("#DEF"))
			return readBehavior ();
		return null;
	}

	protected JSONObject readBehavior() {
		JSONObject retBehavior = new JSONObject ();
		// The token after #DEF must be an integer, or int.Parse throws.
		retBehavior.Add( "id",  int.Parse(readNextToken ()));

		JSONArray arrProcess = new JSONArray();
		JSONObject ifProcess = null;
		string str = null;
		
		while (true) {
			str = readNextToken().ToUpper();

			// Each #DEF must reach #ENDDEF; at the end of the text the token is null and ToUpper
			// throws.
			if (str.Equals("#ENDDEF")) {
				break;
			}
			
			// A new IF closes the current chain, while ELSEIF and ELSE extend it, so they must
			// follow an IF or ifProcess is null. Other tokens are ignored.
			if (str.Equals("IF")) {
				if (ifProcess != null) {
					arrProcess.Add(ifProcess);
				}
				ifProcess = new JSONObject();
				ifProcess.Add("if", new JSONArray());
				ifProcess.optJSONArray("if").Add(readCondition());
			}
			else if (str.Equals("ELSEIF")) {
				ifProcess.optJSONArray("if").Add(readCondition());
			}
			else if (str.Equals("ELSE")) {
				ifProcess.Add("else", readCondition());
			}
		}
		if (ifProcess != null) {
			arrProcess.Add (ifProcess);
		}
		retBehavior.Add ("process", arrProcess);

		return retBehavior;
	}

	protected JSONObject readCondition() {
		// Initializer entries run in order, so the header is read before the body. For example,
		// "HP < 30 { SET STATE RUN }" gives header [{HP,<,30}] and body {set:[{STATE,RUN}],
		// process:[]}.
		return new JSONObject {
			{"header", readConditionHeader()},
			{"body", readConditionBody()},
		};
	}

	/// <summary>
	/// Called after "(" is consumed; reads to the matching ")" and recurses for nested groups.
	/// Parentheses count only when they stand alone, since "(HP" is a single token.
	/// </summary>
	protected JSONArray readConditionGroup() {
		JSONObject conditionObject = null;
		JSONArray retCondition = new JSONArray ();
		string str = null;

		while(true) {
			str = readNextToken().ToUpper();
			if (str.Equals(")")) {
				break;
			}

			if (str.Equals("(")) {
				retCondition.Add(readConditionGroup());
			}
			else if (str.Equals("AND") || str.Equals("OR")) {
				retCondition.Add(str);
			}
			else {
				// Any other token starts a triple and takes the next two tokens as operator and
				// value.
				conditionObject = new JSONObject();
				conditionObject.Add("param", str.ToUpper());
				conditionObject.Add("operator", readNextToken().ToUpper());
				conditionObject.Add("value", readNextToken().ToUpper());
				retCondition.Add(conditionObject);
			}
		}
		return retCondition;
	}

	protected JSONArray readConditionHeader() {
		JSONObject conditionObject = null;
		JSONArray retCondition = new JSONArray ();
		string str = null;
		
		while(true) {
			str = readNextToken().ToUpper();
			if (str.Equals("{")) {
				break;
			}
			
			if (str.Equals("(")) {
				retCondition.Add(readConditionGroup());
			}
			else if (str.Equals("AND") || str.Equals("OR")) {
				retCondition.Add(str);
			}
			else {
				conditionObject = new JSONObject();
				conditionObject.Add("param", str.ToUpper());
				conditionObject.Add("operator", readNextToken().ToUpper());
				conditionObject.Add("value", readNextToken().ToUpper());
				retCondition.Add(conditionObject);
			}
		}
		return retCondition;
	}

	protected JSONObject readConditionBody() {
		JSONObject conditionObject = null;
		JSONObject retCondition = new JSONObject ();
		retCondition.Add ("set", new JSONArray ());

		string str = null;
		JSONArray arrProcess = new JSONArray();
		JSONObject ifProcess = null;

		while(true) {
			str = readNextToken().ToUpper();

			// Nested conditions consume their own "}", so the first one left here closes this
			// body.
			if (str.Equals("}")) {
				break;
			}

			if (str.Equals("SET")) {
				conditionObject = new JSONObject ();
				conditionObject.Add("param", readNextToken ().ToUpper());
				conditionObject.Add ("value", readNextToken ().ToUpper ());
				retCondition.optJSONArray ("set").Add (conditionObject);
			}
			else if (str.Equals("IF")) {
				if (ifProcess != null) {
					arrProcess.Add(ifProcess);
				}
				ifProcess = new JSONObject();
				ifProcess.Add("if", new JSONArray());
				ifProcess.optJSONArray("if").Add(readCondition());
			}
			else if (str.Equals("ELSEIF")) {
				ifProcess.optJSONArray("if").Add(readCondition());
			}
			else if (str.Equals("ELSE")) {
				ifProcess.Add("else", readCondition());
			}
		}
		if (ifProcess != null) {
			arrProcess.Add (ifProcess);
		}
		retCondition.Add ("process", arrProcess);
		return retCondition;
	}

	protected bool isBehaviorDelimiter(string strToken) {
		return ( strToken.Equals("#DEF") ||
		         strToken.Equals("#ENDDEF") );
	}
	
	protected bool isProcessDelimiter(string strToken) {
		return ( strToken.Equals("IF") ||
		         strToken.Equals("ELSEIF") ||
		         strToken.Equals("ELSE") );
	}
	
	protected bool isConditionGroupDelimiter(string strToken) {
		return ( strToken.Equals("(") ||
		         strToken.Equals(")") );
	}
	
	protected bool isConditionDelimiter(string strToken) {
		return ( strToken.Equals("{") ||
		         strToken.Equals("}") );
	}

	protected bool isDelimiter(char c) {
		return (c.Equals(' ') || 
		        c.Equals('\n') ||
		        c.Equals('\r') ||
		        c.Equals('\t') );
	}
	
	/// <summary>
	/// Skips whitespace, then gathers characters up to the next whitespace and leaves m_i on it;
	/// for example, "  IF HP" from 0 yields "IF" with m_i at 4.
	/// </summary>
	protected string readNextToken() {
		if (m_i >= m_iStrLen)
			return null;
		string str = string.Empty;
		char current = m_strBehavior [m_i];

		while (isDelimiter (current) && m_i < m_iStrLen) {
			m_i++;
			if (m_i >= m_iStrLen)
				break;
			current = m_strBehavior [m_i];
		}

		while (!isDelimiter(current) && m_i < m_iStrLen) {
			str += current;
			m_i++;
			if (m_i >= m_iStrLen)
				break;
			current = m_strBehavior[m_i];
		}
		return str;
	}
}
