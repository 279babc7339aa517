/*
 * Shared helper object for time conversion, width-weighted line wrapping and common GameObject
 * chores such as parenting, progress bars, recoloring and destroying children. Time values are
 * whole seconds taken from DateTime ticks, so getNowTime, getTimeByDate and getTimeBySqlDate give
 * numbers that can be subtracted directly. breakLine measures text with getByteSize's weighting
 * and hands over-long lines to splitStringByByte, which uses the same weighting. Most scene
 * helpers act on a GameObject together with its active descendants.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneralManager {
    /// <summary>
    /// Created on the first getInstance call; the public constructor also overwrites it, so any
    /// later new GeneralManager() becomes the shared instance.
    /// </summary>
    private static GeneralManager s_oInstance = null;
    public static GeneralManager getInstance()
    {
        if(s_oInstance == null)
        {
            s_oInstance = new GeneralManager();
        }
        return s_oInstance;
    }

    public GeneralManager()
    {
        s_oInstance = this;
    }

    public float getGameTime()
    {
        return Time.time;
    }
    public long getTimeBySqlDate(string strSqlDate)
    {
        // Seconds since DateTime's year-one origin for a text timestamp, on the same scale as
        // getNowTime.
        return getTimeByDate(getDateBySqlDate(strSqlDate));
    }
    public System.DateTime getNowDate()
    {
        // The current local date and time.
        System.DateTime now = System.DateTime.Now;
        return now;
    }
    public System.DateTime getDateBySqlDate(string strSqlDate)
    {
        // Expects the date and time separated by one space, date parts split by '-' and time parts
        // by ':', in year-month-day and hour-minute-second order; a missing part throws
        // IndexOutOfRangeException and a non-integer part, such as fractional seconds, throws
        // FormatException.
        string[] arrTime = strSqlDate.Split(' ');
        string[] arrDate = arrTime[0].Split('-');
        string[] arrHour = arrTime[1].Split(':');
        return new System.DateTime(int.Parse(arrDate[0]),int.Parse(arrDate[1]),int.Parse(arrDate[2]),int.Parse(arrHour[0]),int.Parse(arrHour[1]),int.Parse(arrHour[2]));
    }
    public long getTimeByDate(System.DateTime dateTime)
    {
        // Ticks are 100-nanosecond units, so dividing by 10,000,000 gives whole seconds and
        // truncates the fraction.
        return dateTime.Ticks/10000000;
    }

    public string breakLine(string strMsg,int iCharNum)
    {
        // The limit becomes a width budget in getByteSize's units, where a non-ASCII character
        // counts 2, so iCharNum 5 allows 10 ASCII or 5 wide characters per line.
        iCharNum *= 2; // Mul 2 Byte
        string[] arrMsg = strMsg.Split('\n');
        int i = 0;
        List<string> listLine = new List<string>();
        string strLine = null;
        int iLineNum = arrMsg.Length;
        for(i=0;i<iLineNum;i++)
        {
            strLine = arrMsg[i];
            // Lines strictly under the budget pass through; a line exactly at the budget still
            // goes to splitStringByByte, which returns it as one piece because 10 is not greater
            // than 10.
            if(getByteSize(strLine) < iCharNum)
            {
                listLine.Add(strLine);
            }
            else
            {
                listLine.AddRange(splitStringByByte(strLine,0,iCharNum));
            }
        }
        strMsg = string.Join("\n",listLine.ToArray());
        return strMsg;
    }
    public string[] splitStringByByte(string strMsg,int iStart,int iByte)
    {
        List<string> listLine = new List<string>();
        string strLine = string.Empty;
        int iByteTmpSum = 0;
        int iByteTmp = 0;

        int i = 0;
        int iMsgLen = strMsg.Length;
        char c = '0';
        for(i=iStart;i<iMsgLen;i++)
        {
            c = strMsg[i];
            // A character whose UTF-8 form is a single byte (ASCII) weighs 1; every other
            // character weighs 2, whatever its real byte count.
            if(System.Text.Encoding.UTF8.GetBytes(c.ToString()).Length <= 1)
            {
                iByteTmp = 1;
            }
            else
            {
                iByteTmp = 2;
            }
            // Greedy wrap: when the next character would push past iByte, the current piece is
            // closed and the character opens the next one. With iByte 10 and a 12-character ASCII
            // line, the pieces are the first 10 characters and the last 2.
            if(iByteTmpSum + iByteTmp > iByte)
            {
                listLine.Add(strLine);
                // Board
                strLine = c.ToString();
                iByteTmpSum = iByteTmp;
            }
            else
            {
                // Add Tmp
                iByteTmpSum += iByteTmp;
                strLine+=c;
            }
        }
        // Flushes the last piece; if iStart is at or past the end, nothing is added and the array
        // is empty.
        if(iByteTmpSum > 0)
        {
            listLine.Add(strLine);
        }
        return listLine.ToArray();
    }
    public int getByteSize(string strMsg)
    {
        int iSum = 0;

        int i = 0;
        int iMsgLen = strMsg.Length;
        char c = '0';
        for(i=0;i<iMsgLen;i++)
        {
            c = strMsg[i];
            if(System.Text.Encoding.UTF8.GetBytes(c.ToString()).Length <= 1)
            {
                iSum += 1;
            }
            else
            {
                iSum += 2;
            }
        }
        return iSum;
    }
    public long getNowTime()
    {
        // Same seconds scale as getTimeByDate, taken from local time.
        return System.DateTime.Now.Ticks / 10000000;
    }
	/**
	 * Set parent of a gameObject and set position to (0,0,0)
	 */
	public void setParent(GameObject gameObject,Transform transParent)
	{
		gameObject.GetComponent<Transform>().parent = transParent;
		gameObject.GetComponent<Transform>().localPosition = new Vector3(0,0,0);
		// Local scale is also reset to one, so the child takes on the parent's scale.
		gameObject.GetComponent<Transform>().localScale = new Vector3(1,1,1);
	}
	public void scaleBar(GameObject goBar,float fWidth,float fCur,float fMax)
	{
		// Current is clamped to zero or more and max to at least one, which avoids division by
		// zero; current above max is not clamped, so the ratio can exceed 1. With fWidth 395, fCur
		// 50 and fMax 200, the x scale becomes 98.75.
		fCur = Mathf.Max(0,fCur);
		fMax = Mathf.Max(1,fMax);
		float fValue = fCur/fMax;
		Vector3 vScale = goBar.GetComponent<Transform>().localScale;
		goBar.GetComponent<Transform>().localScale = new Vector3(fWidth*fValue,vScale.y,vScale.z);
		// Texture tiling follows the same ratio, so the texture is cut off with the bar instead of
		// being squeezed; .material gives this renderer its own material instance.
		goBar.GetComponent<Renderer>().material.mainTextureScale = new Vector2(fValue,1);
	}
	public void setChildText(GameObject gameObject,string strText)
	{
		// GetComponentsInChildren includes the object itself but skips inactive children.
		TextMesh[] allTextMesh = gameObject.GetComponentsInChildren<TextMesh>();
		foreach(TextMesh textMesh in allTextMesh)
		{
			textMesh.text = strText;
		}
	}
	public Vector2 get2DRenderSize(GameObject gameObject)
	{
		Renderer[] arrRender = gameObject.GetComponentsInChildren<Renderer>();
		int iRenderLen = arrRender.Length;
		Vector2 vSize = new Vector2(0,0);
		if(iRenderLen > 0)
		{
			// Bounds of all renderers are merged in world space, then the min and max corners,
			// flattened to z 0, are mapped into the parent's local space. The object must have a
			// parent. A result of zero means no renderers were found.
			Bounds bounds = arrRender[0].bounds;
			int i = 0;
			for(i = 1;i<iRenderLen;i++)
			{
				bounds.Encapsulate(arrRender[i].bounds);
			}
			Transform transParent = gameObject.GetComponent<Transform>().parent;
			Vector3 vStart = new Vector3(bounds.min.x,bounds.min.y,0);
			Vector3 vEnd = new Vector3(bounds.max.x,bounds.max.y,0);
			vStart = transParent.InverseTransformPoint(vStart);
			vEnd = transParent.InverseTransformPoint(vEnd);
			vSize = (Vector2)new Vector3(vEnd.x-vStart.x,vEnd.y-vStart.y);
		}
		return vSize;
	}
	public void ArrayShuffle<T>(System.Random rng, T[] array){
		int n = array.Length;
		while (n > 1)
		{
			// Fisher–Yates: Next(n--) draws k from 0 to n-1 using the old n, then n drops so the
			// swap fills the last unshuffled slot. For length 3, index 2 swaps with one of 0..2,
			// then index 1 swaps with 0 or 1.
			int k = rng.Next(n--);
			T temp = array[n];
			array[n] = array[k];
			array[k] = temp;
		}
	}
	public T[] ArrayFill<T>(T fillValue, int len){
		T[] array = new T[len];
		for(int i=0;i<len;i++)
		{
			// For reference types, every slot holds the same instance.
			array[i] = fillValue;
		}
		return array;
	}
    /**
     * Set Object Color
     */
    public void setColor(GameObject gameObject,float r,float g,float b,float a)
    {
        Renderer[] arrRenderer = gameObject.GetComponentsInChildren<Renderer>();
        Color c;
        foreach(Renderer render in arrRenderer)
        {
			// Renderers that carry a TextMesh are skipped so labels keep their color; setTextColor
			// below has no such skip. Materials without _Color are skipped as well.
			if(render.GetComponent<TextMesh>() != null)
			{
				continue;
			}
			if(!render.material.HasProperty("_Color"))
			{
				continue;
			}
            // All four channels are overwritten, so reading the old color only supplies a Color
            // value; each render.material access works on that renderer's own material copy.
            c = render.material.GetColor("_Color");
            c.r = r;
            c.g = g;
            c.b = b;
            c.a = a;
            render.material.SetColor("_Color",c);
        }
    }
	public void setTextColor(GameObject gameObject,float r,float g,float b,float a)
	{
		Renderer[] arrRenderer = gameObject.GetComponentsInChildren<Renderer>();
		Color c;
		foreach(Renderer render in arrRenderer)
		{
			if(!render.material.HasProperty("_Color"))
			{
				continue;
			}
			c = render.material.GetColor("_Color");
			c.r = r;
			c.g = g;
			c.b = b;
			c.a = a;
			render.material.SetColor("_Color",c);
		}
	}
    public void clearComponent(GameObject goParent,System.Type componentType)
    {
        Component[] arrTarget = goParent.GetComponentsInChildren(componentType);
        int i = 0;
        int iNum = arrTarget.Length;
        for(i=0;i<iNum;i++)
        {
            // Object.Destroy takes effect at the end of the frame, so the components still exist
            // for the rest of this frame.
            Object.Destroy(arrTarget[i]);
        }
    }
    public void clearChild(GameObject goParent,System.Type componentType)
    {
        Component[] arrTarget = goParent.GetComponentsInChildren(componentType);
        int i = 0;
        int iNum = arrTarget.Length;
        for(i=0;i<iNum;i++)
        {
            // Destroys the whole GameObject holding each match, including goParent itself if it
            // has the component.
            Object.Destroy(arrTarget[i].gameObject);
        }
    }
}
