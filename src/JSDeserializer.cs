/*
 * Decodes the tagged binary format that JSSerializer writes back into JSONObject trees, reading
 * one byte array through a cursor that every read helper advances. deserialize expects a
 * protocol-version byte, a target string and one tagged value, and returns them as a {target,
 * data} object. deserializeData and testData decode a single tagged value. Each entry point resets
 * the cursor, so one instance can be reused for sequential calls but not shared between threads.
 */
using System;
using System.Text;


public class JSDeserializer
{
    /// <summary>
    /// The input bytes and the read position; readByte is the only code that moves m_curByte, and
    /// reading past the end throws IndexOutOfRangeException.
    /// </summary>
    protected byte[] m_ba;
    protected int m_curByte;

    protected JSONObject m_jBody;

    public JSDeserializer()
    {

    }

    public JSONObject deserialize(byte[] ba)
    {
        m_ba = ba;
        m_curByte = 0;

        // The version byte is skipped without checking its value; JSSerializer writes 1 here.
        readByte(); //protocol_version

        readBody();

        return m_jBody;
    }



    public JSONObject deserializeData(byte[] ba)
    {
        m_ba = ba;
        m_curByte = 0;

        // A top-level null tag returns null, and any other non-object value makes the cast throw
        // InvalidCastException.
        JSONObject jResult = (JSONObject)readData();

        return jResult;
    }


    public object testData(byte[] ba)
    {
        m_ba = ba;
        m_curByte = 0;

        return readData();
    }




    protected void readBody()
    {
        m_jBody = new JSONObject();
        m_jBody.Add("target", readUTF());
        m_jBody.Add("data", readData());
    }

    protected byte readByte()
    {
        return m_ba[m_curByte++];
    }

    protected byte[] readByteArray(int len)
    {
        // Negative lengths and lengths beyond the remaining bytes are rejected before allocating,
        // so a corrupt length prefix fails with FormatException instead of a huge allocation.
        if (len < 0 || len > m_ba.Length - m_curByte)
        {
            throw new FormatException("Invalid length: " + len);
        }

        byte[] ba = new byte[len];

        for (int i = 0; i < len; i++)
        {
            ba[i] = readByte();
        }

        return ba;
    }

    protected int read16Int()
    {
        byte[] ba = readByteArray(2);

        // The wire order is little-endian, so on big-endian machines the bytes are flipped before
        // BitConverter reads them.
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(ba);
        }

        int result = BitConverter.ToInt16(ba, 0);

        return result;
    }

    protected string readUTF()
    {
        int iLength = readInt();

        byte[] ba = readByteArray(iLength);
        string result = Encoding.UTF8.GetString(ba, 0, iLength);

        return result;
    }

    /// <summary>
    /// Reads a variable-length signed 29-bit integer: each of up to three bytes gives 7 bits while
    /// its top bit is set, and a fourth byte gives a full 8 bits. Example: 0x81 0x48 gives (1
    /// &lt;&lt; 7) | 72 = 200.
    /// </summary>
    protected int readInt()
    {
        int result = 0;

        int val = readByte();

        if (val < 128)
        {
            return val;
        }

        val = (val & 0x7F) << 7;
        result = readByte();

        if (result < 128)
        {
            return val | result;
        }

        val = (val | result & 0x7F) << 7;
        result = readByte();

        if (result < 128)
        {
            return val | result;
        }

        val = (val | result & 0x7F) << 8;
        result = readByte();

        val |= result;

        // Bit 28 is the sign of the 29-bit value, so it is extended into the top three bits.
        // Example: 0xFF 0xFF 0xFF 0xFF builds 0x1FFFFFFF, which becomes -1.
        if ((val & 0x10000000) != 0)
        {
            val |= unchecked((int)0xE0000000);
        }

        return val;
    }

    protected double readDouble()
    {
        byte[] ba = readByteArray(8);

        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(ba);
        }

        double result = BitConverter.ToDouble(ba, 0);

        return result;
    }

    protected JSONArray readArray()
    {
        JSONArray jResult = new JSONArray();

        // The element count is a little-endian 16-bit integer, followed by that many tagged
        // values.
        int length = read16Int();
        for (var i = 0; i < length; i++)
        {
            jResult.Add(readData());
        }

        return jResult;
    }

    protected JSONObject readObject()
    {
        JSONObject jResult = new JSONObject();

        // Keys and values alternate until an empty key, which ends the object.
        for (string name = readUTF(); !name.Equals(string.Empty); name = readUTF())
        {
            jResult.Add(name, readData());
        }

        return jResult;
    }

    protected object readData()
    {
        // Tags: 1 null, 2 true, 3 false, 4 variable-length int, 5 to 7 eight-byte double, 8
        // string, 9 array, 10 object. Any other tag yields null and consumes nothing more.
        var vType = readByte();

        object val = null;

        if (vType == 1)
        {
            val = null;
        }
        else if (vType == 2)
        {
            val = true;
        }
        else if (vType == 3)
        {
            val = false;
        }
        else if (vType == 4)
        {
            val = readInt();
        }
        else if (vType == 5)
        {
            val = readDouble();
        }
        else if (vType == 6)
        {
            val = readDouble();
        }
        else if (vType == 7)
        {
            val = readDouble();
        }
        else if (vType == 8)
        {
            val = readUTF();
        }
        else if (vType == 9)
        {
            val = readArray();
        }
        else if (vType == 10)
        {
            val = readObject();
        }


        return val;
    }

    /// <summary>
    /// Turns a hex string into bytes at two digits per byte, so "0AFF" becomes {0x0A, 0xFF}.
    /// </summary>
    public byte[] getByteArray(string strRaw)
    {
        int len = strRaw.Length;
        int realLen = len / 2;
        byte[] ba = new byte[realLen];

        for (int i = 0; i < len; i = i + 2)
        {
            ba[i / 2] = Convert.ToByte(strRaw.Substring(i, 2), 16);
        }

        return ba;
    }
}
