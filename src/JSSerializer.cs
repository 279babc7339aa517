/*
 * Encodes a JSONObject into the tagged binary format that JSDeserializer reads, appending every
 * piece to one MemoryStream. serialize writes version byte 1, then the wrapper's "target" string
 * and its "data" object. serializeData and testData write a single tagged value. Each of these
 * disposes the stream after copying it out, so an instance serves one call and each message needs
 * a new one, as JSClient.Send creates.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;

public class JSSerializer
{
    private MemoryStream m_memoryStream;
    private JSONObject m_jBody;

    public JSSerializer()
    {             
        m_memoryStream = new MemoryStream();
    }

    public byte[] serialize(JSONObject jBody)
    {
        m_jBody = jBody;

        // The protocol version byte, which JSDeserializer.deserialize skips.
        writeByte(1);

        writeBody();

        byte[] ba = m_memoryStream.ToArray();
        m_memoryStream.Dispose();
        m_memoryStream.Close();

        return ba;
    }

    protected void writeBody()
    {
        // Expects the {target, data} wrapper that JSClient.Send builds.
        writeUTF(m_jBody.optString("target"));
        writeData(m_jBody.optJSONObject("data"));
    }

    public byte[] testData(object _val)
    {
        writeData(_val);

        byte[] ba = m_memoryStream.ToArray();
        m_memoryStream.Dispose();
        m_memoryStream.Close();

        return ba;
    }

    public byte[] serializeData(JSONObject jBody)
    {
        m_jBody = jBody;

        writeData(jBody);

        byte[] ba = m_memoryStream.ToArray();
        m_memoryStream.Dispose();
        m_memoryStream.Close();

        return ba;
    }

    protected void writeByte(int _byte)
    {
        m_memoryStream.WriteByte((byte)_byte);
    }

    protected void writeByteArray(byte[] ba)
    {
        m_memoryStream.Write(ba, 0, ba.Length);
    }

    protected void writeInt(int _int)
    {
        // Copies bit 31, the sign, into bit 28 and keeps the low 29 bits. The result is a 29-bit
        // two's-complement value that is never negative as an int. Example: -1 becomes 0x1FFFFFFF.
        int flagBit = (_int >> 3) & 0x10000000;
        _int = (_int & 0x1fffffff) | flagBit;

        byte[] ba = null;

        // Values under 2^7, 2^14 and 2^21 take one, two and three bytes, with the top bit marking
        // continuation. Larger values take four bytes, and the last carries 8 bits. Example: 200
        // is written as 0x81 0x48, and -1 as four 0xFF bytes.
        if (_int < 0x80)
        {
            ba = new byte[] { (byte)(_int & 0x7F) };
        }
        else if (_int < 0x4000)
        {
            ba = new byte[] { (byte)(_int >> 7 & 0x7F | 0x80), (byte)(_int & 0x7F) };
        }
        else if (_int < 0x200000)
        {
            ba = new  byte[] { (byte)(_int >> 14 & 0x7F | 0x80), (byte)(_int >> 7 & 0x7F | 0x80), (byte)(_int & 0x7F) };
        }
        else
        {
            ba = new byte[] { (byte)(_int >> 22 & 0x7F | 0x80), (byte)(_int >> 15 & 0x7F | 0x80), (byte)(_int >> 8 & 0x7F | 0x80), (byte)(_int & 0xff) };
        }

        m_memoryStream.Write(ba, 0, ba.Length);
    }

    protected void writeDouble(double _double)
    {
        byte[] ba = BitConverter.GetBytes(_double);

        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(ba);
        }

        writeByteArray(ba);
    }

    protected void write16Int(int _int)
    {
        // The low 16 bits are written little-endian, matching read16Int.
        short _short = (short)_int;
        byte[] ba = BitConverter.GetBytes(_short);

        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(ba);
        }

        writeByteArray(ba);
    }

    protected void writeUTF(string _str)
    {
        byte[] ba = Encoding.UTF8.GetBytes(_str);
        int iLength = ba.Length;
        // The prefix is the UTF-8 byte count, not the character count, so "é" is written with
        // length 2.
        writeInt(iLength);
        writeByteArray(ba);
    }

    protected void writeData(object _val)
    {
        if (_val == null)
        {
            writeByte(1);
        }
        else if (_val is bool)
        {
            writeByte((bool)_val ? 2 : 3);
        }
        else if (_val is int)
        {
            int num = (int)_val;

            // Only the range from -2^28 to 2^28-1 fits the variable-length int. Other ints go out
            // as doubles under tag 7, so they decode as doubles.
            if (num >= -(0x10000000) && num <= 268435455)
            {
                writeByte(4);
                writeInt(num);
            }
            else
            {
                writeByte(7);   //javascript는 숫자형에 int나 double 타입이 구분이 없다
                writeDouble(num);
            }
        }
        else if (_val is float || _val is double)
        {
            double doubleVal = 0;

            if (_val is float)
            {
                doubleVal = Convert.ToDouble((float)_val);
            }
            else
            {
                doubleVal = (double)_val;
            }

            writeByte(7);
            writeDouble(doubleVal);
        }
        else if (_val is long)
        {
            //double로 형변환...
            double doubleVal = Convert.ToDouble((long)_val);
            // Longs always go out as doubles, so magnitudes beyond 2^53 lose precision.
            writeByte(7);
            writeDouble(doubleVal);
        }
        else if (_val is string)
        {
            writeByte(8);
            writeUTF(_val.ToString());
        }
        else if (_val is JSONArray)
        {
            writeByte(9);
            writeArray((JSONArray)_val);
        }
        else if (_val is JSONObject)
        {
            writeByte(10);
            writeObject((JSONObject)_val);
        }
    }

    protected void writeArray(JSONArray _arr)
    {
        int length = _arr.Count;
        // Array layout: a 16-bit count, then each element as a tagged value.
        write16Int(length);

        for (int i = 0; i < length; i++)
        {
            writeData(_arr[i]);
        }
    }

    protected void writeObject(JSONObject _obj)
    {
        foreach (string key in _obj.Keys)
        {
            writeUTF(key);
            writeData(_obj[key]);
        }

        // The empty key marks the end of the object for readObject.
        writeUTF(string.Empty);
    }

    /// <summary>
    /// Returns the bytes as uppercase hex pairs with no separators, so {0x0A, 0xFF} gives "0AFF".
    /// </summary>
    public string getHexString(byte[] ba)
    {
        return BitConverter.ToString(ba).Replace("-", string.Empty);
    }
}
