using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// String-keyed dictionary wrapper with lenient typed getters (opt*) that return a default instead
/// of throwing on missing or bad values.
/// </summary>
public class JSONObject : ICollection<KeyValuePair<string, object>>, IDictionary<string, object>
{
	private IDictionary<string, object> _values = new Dictionary<string, object>();

	/// <summary>
    /// Construtor of JSONObject
    /// </summary>
	public JSONObject()
    { }

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
        return this._values.GetEnumerator();
    }

	/// <summary>
    /// Static method that create JSONObject instance from json string
    /// </summary>
    /// <param name="strJson">json string that provide data</param>
    /// <returns>if it converted successfully success, otherwise return null</returns>
	public static JSONObject Parse(string strJson)
	{
		JSONDeserializer jSerializer = new JSONDeserializer();
		
		// Throws an InvalidCastException if the top-level value is not an object, for example an
		// array or a bare value.
		return (JSONObject)jSerializer.Deserialize(strJson);
	}
	
	/// <summary>
    /// Indexed default propertie of JSONObject
    /// </summary>
    /// <param name="key">key that provide index of value</param>
    /// <returns>Object instance that specified in key</returns>
    public object this[string key]
    {
        // Unlike the opt* getters, this indexer throws KeyNotFoundException for a missing key.
        get { return this._values[key]; }
        set
        {
            this._values[key] = value;
        }
    }

    /// <summary>
    /// Add overwrites an existing key instead of throwing, which differs from Dictionary.Add. The
    /// behaviour parser relies on this when a later ELSE replaces "else".
    /// </summary>
    public void Add(string strKey, object item)
    {
        if (this._values.ContainsKey(strKey))
        {
            this._values.Remove(strKey);
        }
        this._values.Add(strKey, item);
    }

    public bool ContainsKey(string strKey)
    {
        return this._values.ContainsKey(strKey);
    }

    public bool Remove(string strKey)
    {
        return this._values.Remove(strKey);
    }

    public bool TryGetValue(string strKey, out object val)
    {
        return this._values.TryGetValue(strKey, out val);
    }

    public void Add(KeyValuePair<string, object> item)
    {
		this.Add(item.Key, item.Value);
    }

    public bool IsReadOnly
    {
        get { return false; }
    }

	public int Count
    {
        get { return this._values.Count; }
    }

    public void Clear()
    {
        this._values.Clear();
    }

    public bool Contains(KeyValuePair<string, object> item)
    {
        return this._values.Contains(item);
    }

    public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
    {
        this._values.CopyTo(array, arrayIndex);
    }

    public bool Remove(KeyValuePair<string, object> item)
    {
        return this._values.Remove(item);
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
        return this._values.GetEnumerator();
    }

    public ICollection<string> Keys
    {
        get { return this._values.Keys; }
    }

    public ICollection<object> Values
    {
        get { return this._values.Values; }
    }
	
	/// <summary>
    /// Converting from JSONObject instance into json string
    /// </summary>
    /// <returns>Converted json string</returns>
    public override string ToString()
    {
        JSONSerializer jSerializer = new JSONSerializer();

        return jSerializer.Serialize(this);
    }

    /// <summary>
    /// Get string data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>string value if successed, otherwise null.</returns>
    public string optString(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || this._values[strKey] == null)
        {
            return null;
        }
        else
        {
            return this._values[strKey].ToString();
        }
    }

    /// <summary>
    /// Get Integer data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>Integer value if successed, otherwise 0</returns>
    public Int32 optInt(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || this._values[strKey] == null)
        {
            return 0;
        }
        else
        {
            Int32 nValue = 0;

            if (!Int32.TryParse(this._values[strKey].ToString(), out nValue))
            {
                return 0;
            }
            else
            {
                return nValue;
            }
        }
    }

    /// <summary>
    /// Get Integer data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>Integer value if successed, otherwise 0</returns>
    public Int64 optLong(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || this._values[strKey] == null)
        {
            return 0;
        }
        else
        {
            Int64 nValue = 0;

            if (!Int64.TryParse(this._values[strKey].ToString(), out nValue))
            {
                return 0;
            }
            else
            {
                return nValue;
            }
        }
    }

    /// <summary>
    /// Get float data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>float value if successed, otherwise 0.0</returns>
    public float optFloat(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || this._values[strKey] == null)
        {
            return 0.0f;
        }
        else
        {
            float fValue = 0.0f;

            if (!float.TryParse(this._values[strKey].ToString(), out fValue))
            {
                return 0.0f;
            }
            else
            {
                return fValue;
            }
        }
    }

    /// <summary>
    /// Get double data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>double value if successed, otherwise 0.0</returns>
    public double optDouble(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || this._values[strKey] == null)
        {
            return 0.0;
        }
        else
        {
            double fValue = 0.0;

            if (!double.TryParse(this._values[strKey].ToString(), out fValue))
            {
                return 0.0;
            }
            else
            {
                return fValue;
            }
        }
    }

    /// <summary>
    /// Get boolean data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>boolean value if successed, otherwise false</returns>
    public bool optBoolean(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || this._values[strKey] == null)
        {
            return false;
        }
        else
        {
            bool bValue = false;

            if (!bool.TryParse(this._values[strKey].ToString(), out bValue))
            {
                return false;
            }
            else
            {
                return bValue;
            }
        }
    }
    /// <summary>
    /// Get JSONObject data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>JSONObject value if successed, otherwise null</returns>
    public JSONObject optJSONObject(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || !(this._values[strKey] is JSONObject))
        {
            return null;
        }
        else
        {
            return (JSONObject)this._values[strKey];
        }
    }

    /// <summary>
    /// Get JSONArray data from JSONObject safely
    /// </summary>
    /// <param name="strKey">string value key</param>
    /// <returns>JSONArray value if successed, otherwise null</returns>
    public JSONArray optJSONArray(string strKey)
    {
        if (!this._values.ContainsKey(strKey) || !(this._values[strKey] is JSONArray))
        {
            return null;
        }
        else
        {
            return (JSONArray)this._values[strKey];
        }
    }

 

    /// <summary>
    /// Implicit conversion lets an object be passed where a string is expected; a null reference
    /// throws here.
    /// </summary>
    public static implicit operator string(JSONObject jObject)
    {
        return jObject.ToString();
    }

}
