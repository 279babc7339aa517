/*
 * Ordered JSON array backed by a list of objects. It forwards the IList operations to that list
 * and offers lenient opt accessors. These return a default rather than throwing when the index is
 * at or past Count or the value does not convert. Text parsing and output go through
 * JSONDeserializer and JSONSerializer.
 */
using System.Collections;
using System.Collections.Generic;

/**
 * A JSONArray is an ordered sequence of values. Its external text form is a
 * comma separated list of values enclosed in square brackets.
 */
public class  JSONArray : IList<object>
{
    private IList<object> _values = new List<object>();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return _values.GetEnumerator();
    }

    public JSONArray()
    {
	}

    /// <summary>
    /// Keeps a reference to the given list rather than copying it, so later changes through either
    /// one are seen by both.
    /// </summary>
    public JSONArray(List<object> listObject)
	{
		_values = listObject;
	}

    /// <summary>
    /// The deserializer's result must be a JSONArray for this cast to succeed.
    /// </summary>
    public static JSONArray Parse(string strJson)
    {
        JSONDeserializer jDeserializer = new JSONDeserializer();
        return (JSONArray)jDeserializer.Deserialize(strJson);
    }

    public object this[int key]
    {
        get 
        {
            return _values[key];
        }
        set
        {
            _values[key] = value;
        }
    }


    public int IndexOf(object item)
    {
        return _values.IndexOf(item);
    }
    public void Insert(int index, object item)
    {
        _values.Insert(index, item);
    }

    public void RemoveAt(int index)
    {
        _values.RemoveAt(index);
    }

    public void Add(object item)
    {
        _values.Add(item);
    }

    public void Clear()
    {
        _values.Clear();
    }

    public bool Contains(object item)
    {
        return _values.Contains(item);
    }

    public void CopyTo(object[] array, int arrayIndex)
    {
        _values.CopyTo(array, arrayIndex);
    }

    public bool IsReadOnly
    {
        get { return false; }
    }

    public bool Remove(object item)
    {
        return _values.Remove(item);
    }

    public int Count
    {
        get { return _values.Count; }
    }

    public IEnumerator<object> GetEnumerator()
    {
        return _values.GetEnumerator();
    }

    public override string ToString()
    {
        JSONSerializer jSerializer = new JSONSerializer();
        return jSerializer.Serialize(this);
    }

    /// <summary>
    /// Gives null for an index at or past Count; otherwise it returns the element's ToString text.
    /// </summary>
    public string optString(int key)
    {
		if (this.Count <= key) {
			return null;
		}
		return _values[key].ToString();
    }

    /// <summary>
    /// Converts through the element's text, so the string "12" and a stored number 12 both yield
    /// 12. A missing, null or unparsable value gives 0, and so does "1.5", because int.TryParse
    /// rejects decimals.
    /// </summary>
    public int optInt(int key)
    {
		if (this.Count <= key || _values[key] == null) {
			return 0;
		}
		int iResult = 0;
		if ( !int.TryParse( _values[key].ToString(), out iResult ) ) {
			return 0;
		}
		return iResult;
    }
	
	public long optLong(int key)
    {
        if (this.Count <= key || _values[key] == null)
        {
            return 0;
        }
        long lResult = 0;
        if (!long.TryParse(_values[key].ToString(), out lResult))
        {
            return 0;
        }
        return lResult;
    }

    /// <summary>
    /// float.TryParse follows the current culture, so the decimal separator it accepts depends on
    /// that culture.
    /// </summary>
    public float optFloat(int key)
    {
        if (this.Count <= key || _values[key] == null)
        {
			return 0;
        }
		float fResult = 0;
		if ( !float.TryParse( _values[key].ToString(), out fResult ) ) {
			return 0;
		}
		return fResult;
    }

    public double optDouble(int key)
    {
        if (this.Count <= key || _values[key] == null)
        {
            return 0;
        }
		double dResult = 0;
		if ( !double.TryParse( _values[key].ToString(), out dResult ) ) {
			return 0;
		}
		return dResult;
    }

    /// <summary>
    /// bool.TryParse accepts "true" and "false" in any case; other text such as "1" yields false.
    /// </summary>
    public bool optBoolean(int key)
    {
		if (this.Count <= key || _values[key] == null) {
			return false;
		}
		bool result = false;
		if ( !bool.TryParse( _values[key].ToString(), out result ) ) {
			return false;
		}
		return result;
    }

    /// <summary>
    /// Returns the element only when it already is a JSONObject; a string holding JSON text is not
    /// parsed and yields null.
    /// </summary>
    public JSONObject optJSONObject(int key)
    {
		if (this.Count <= key || !( _values[key] is JSONObject ) ) {
			return null;
		}
		return (JSONObject)_values[key];
    }

    public JSONArray optJSONArray(int key)
    {
		if (this.Count <= key || !( _values[key] is JSONArray ) ) {
			return null;
		}
		return (JSONArray)_values[key];
    }

    /// <summary>
    /// Lets an array be used where a string is expected, giving its serialized JSON text.
    /// </summary>
    public static implicit operator string(JSONArray jArray)
    {
        return jArray.ToString();
    }
}
